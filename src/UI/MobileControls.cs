using LucillesJourney.Core;
using LucillesJourney.Gamification.UI;
using LucillesJourney.World;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.OnScreen;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace LucillesJourney.UI
{
    /// <summary>
    /// On-screen joystick and buttons for touch play, built in code over playable
    /// levels. The circle sprite they use is generated at runtime.
    /// </summary>
    public class MobileControls : MonoBehaviour
    {
        // Re-read each time so flipping the pref takes effect without a rebuild.
        const string EditorPref = "lj_touch_controls";

        /// <summary>
        /// This is set only once Build has run. Before that, Visible just stores the flag, and
        /// Start applies it.
        /// </summary>
        static MobileControls instance;
        static Sprite circle;

        GameObject root;

        /// <summary>
        /// Whether to build the on-screen controls at all: always on mobile, and in
        /// the editor when the "lj_touch_controls" pref is set to 1.
        /// </summary>
        public static bool Wanted =>
            Application.isMobilePlatform
            || (Application.isEditor && PlayerPrefs.GetInt(EditorPref, 0) == 1);

        static bool visible = true;

        /// <summary>Shows or hides the on-screen controls.</summary>
        public static bool Visible
        {
            get => visible;
            set
            {
                visible = value;
                if (instance != null && instance.root != null) instance.root.SetActive(value);
            }
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void Register()
        {
            // Removing the handler before adding it keeps exactly one subscription, even if this
            // runs more than once.
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // At most one instance: a scene that already holds one gets no second set of controls.
            if (!Wanted || FindFirstObjectByType<MobileControls>() != null) return;

            var go = new GameObject("MobileControls");
            go.AddComponent<MobileControls>();
        }

        System.Collections.IEnumerator Start()
        {
            // Only show in playable levels, never over the menus.
            CameraFollow2D follow = null;
            // The camera may be created after this Start, so the search is retried for up to 120
            // frames. If it is still absent, the scene is treated as a menu and the controls are
            // removed.
            for (int i = 0; i < 120 && follow == null; i++)
            {
                follow = FindFirstObjectByType<CameraFollow2D>();
                if (follow == null) yield return null;
            }

            if (follow == null)
            {
                Destroy(gameObject);
                yield break;
            }

            EnsureEventSystem();
            Build();
            instance = this;
            // Applies a Visible value that was set before the controls existed.
            root.SetActive(visible);
        }

        void Update()
        {
            if (root == null) return;
            // Hidden while the game is paused.
            bool show = visible && !GameManager.Instance.IsPaused;
            if (root.activeSelf != show) root.SetActive(show);
        }

        void OnDestroy()
        {
            if (instance == this) instance = null;
        }

        internal static void EnsureEventSystem()
        {
            if (FindFirstObjectByType<EventSystem>() != null) return;

            var go = new GameObject("EventSystem",
                typeof(EventSystem), typeof(InputSystemUIInputModule));
            // Without the default actions, the new input module has no point or click actions, and
            // touches would not reach the controls.
            go.GetComponent<InputSystemUIInputModule>().AssignDefaultActions();
        }

        void Build()
        {
            var canvasGo = new GameObject("MobileControlsCanvas");
            canvasGo.transform.SetParent(transform, false);
            var canvas = canvasGo.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 10;

            var scaler = canvasGo.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            // 0.5 blends width and height matching, so the controls scale evenly on both tall and
            // wide screens.
            scaler.matchWidthOrHeight = 0.5f;

            canvasGo.AddComponent<GraphicRaycaster>();

            // --- JOYSTICK ---
            root = new GameObject("Controls", typeof(RectTransform));
            var rootRt = (RectTransform)root.transform;
            rootRt.SetParent(canvasGo.transform, false);
            UIFactory.Stretch(rootRt, 0f);

            BuildStick(rootRt);

            // --- BUTTONS ---
            // Interact and Journal sit at the bottom-right, Menu at the top-right.
            BuildButton(rootRt, "Interact", "USE", "<Gamepad>/buttonSouth",
                new Vector2(1f, 0f), new Vector2(-70f, 90f), 230f, PixelTheme.Gold);
            BuildButton(rootRt, "Journal", "LOG", "<Gamepad>/buttonNorth",
                new Vector2(1f, 0f), new Vector2(-360f, 150f), 130f, PixelTheme.Sand);
            BuildButton(rootRt, "Menu", "MENU", "<Gamepad>/start",
                new Vector2(1f, 1f), new Vector2(-40f, -40f), 130f, PixelTheme.Sand);
        }

        void BuildStick(RectTransform parent)
        {
            // Base ring - a drawn circle, so the control has a defined footprint.
            var baseImg = Circle(parent, "StickBase", new Color(0.1f, 0.13f, 0.14f, 0.45f));

            var baseRt = baseImg.rectTransform;
            UIFactory.Anchor(baseRt, new Vector2(0f, 0f), new Vector2(0f, 0f),
                new Vector2(90f, 90f), new Vector2(330f, 330f));

            // The knob. It stays inactive while it is set up and is switched on once
            // the stick is configured.
            var handle = new GameObject("StickHandle", typeof(RectTransform));
            // Components added to an inactive object don't run OnEnable until it is activated.
            // This way the stick first enables with its control path and range already set.
            handle.SetActive(false);
            var handleRt = (RectTransform)handle.transform;
            handleRt.SetParent(baseRt, false);
            UIFactory.Anchor(handleRt, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
                Vector2.zero, new Vector2(170f, 170f));
            var handleImg = handle.AddComponent<Image>();
            handleImg.sprite = CircleSprite();
            handleImg.color = new Color(0.96f, 0.92f, 0.82f, 0.85f);

            var stick = handle.AddComponent<OnScreenStick>();
            stick.controlPath = "<Gamepad>/leftStick";
            // The knob has a radius of 85 and travels up to 80 from centre. 80 + 85 = 165, exactly
            // the radius of the 330 base, so the knob never leaves the ring.
            stick.movementRange = 80f;

            handle.SetActive(true);
        }

        void BuildButton(RectTransform parent, string name, string label,
            string controlPath, Vector2 anchor, Vector2 position, float size, Color tint)
        {
            var go = new GameObject(name, typeof(RectTransform));
            // Inactive while it is set up - see BuildStick.
            go.SetActive(false);
            var rt = (RectTransform)go.transform;
            rt.SetParent(parent, false);
            UIFactory.Anchor(rt, anchor, anchor, position, new Vector2(size, size));

            var img = go.AddComponent<Image>();
            img.sprite = CircleSprite();
            // Opacity is fixed at 0.85 whatever the tint's own alpha is.
            img.color = new Color(tint.r, tint.g, tint.b, 0.85f);

            var button = go.AddComponent<OnScreenButton>();
            button.controlPath = controlPath;

            go.SetActive(true);

            // The label is added after activation. It doesn't affect the button's setup.
            var text = UIFactory.Text(rt, "Label", label, TextStyle.Label, PixelTheme.Ink,
                TextAlignmentOptions.Center);
            UIFactory.Stretch(text.rectTransform, 0f);
        }

        static Image Circle(RectTransform parent, string name, Color color)
        {
            var img = UIFactory.Rect(parent, name).gameObject.AddComponent<Image>();
            img.sprite = CircleSprite();
            img.color = color;
            // The ring takes no raycasts, so touches go to the knob it contains.
            img.raycastTarget = false;
            return img;
        }

        /// <summary>A plain white disc with a soft anti-aliased rim, tinted per control.</summary>
        static Sprite CircleSprite()
        {
            // Built once and shared by every control, because the texture is only generated on the
            // first call.
            if (circle != null) return circle;

            const int size = 128;
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false)
            {
                filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Clamp,
            };

            float centre = size * 0.5f;
            var pixels = new Color32[size * size];
            for (int y = 0; y < size; y++)
            for (int x = 0; x < size; x++)
            {
                float distance = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f),
                    new Vector2(centre, centre));
                // One pixel of feathering keeps the edge smooth at any DPI.
                float alpha = Mathf.Clamp01(centre - distance);
                // Alpha is the distance inside the rim: full from radius 63 inward, and 0 at 64.
                // For example, a pixel centre at 63.5 gets alpha 128.
                pixels[y * size + x] = new Color32(255, 255, 255, (byte)Mathf.RoundToInt(alpha * 255f));
            }

            tex.SetPixels32(pixels);
            tex.Apply();

            // 100 pixels per unit. UI Images are sized by their RectTransform, so only the shape
            // of this texture matters.
            circle = Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
            return circle;
        }
    }

    /// <summary>
    /// Legacy pause-menu component: it keeps its old panel hidden and hands opening
    /// the pause menu over to <see cref="LucillesJourney.Gamification.UI.JourneyUI"/>.
    /// </summary>
    public class PauseMenuController : MonoBehaviour
    {
        [SerializeField] GameObject panelRoot;
        [SerializeField] Button resumeButton;
        [SerializeField] Button settingsButton;
        [SerializeField] Button guideButton;
        [SerializeField] Button mainMenuButton;
        [SerializeField] Button quitButton;
        [SerializeField] SettingsMenuController settingsMenu;
        [SerializeField] InteractionGuideUI interactionGuide;

        /// <summary>
        /// Hidden at Awake and again on every Wire, so the legacy panel never appears. Opening the
        /// menu always goes through Open.
        /// </summary>
        void Awake() { HideLegacyPanel(); }

        /// <summary>Compatibility for scripts that re-wire an existing panel.</summary>
        public void Wire(GameObject root, Button resume, Button settings, Button guide,
            Button mainMenu, Button quit, SettingsMenuController settingsPanel,
            InteractionGuideUI guidePanel)
        {
            panelRoot = root;
            resumeButton = resume;
            settingsButton = settings;
            guideButton = guide;
            mainMenuButton = mainMenu;
            quitButton = quit;
            settingsMenu = settingsPanel;
            interactionGuide = guidePanel;
            HideLegacyPanel();
        }

        void HideLegacyPanel()
        { if (panelRoot != null) panelRoot.SetActive(false); }

        /// <summary>Opens the pause menu.</summary>
        public void Open()
        { JourneyUI.Instance?.OpenPause(); }
    }

    /// <summary>
    /// Registers a Text component so its size can be updated live when the player
    /// drags the "Text size" slider, without re-running the whole panel rebuild
    /// (which would wipe slider drag state mid-change).
    /// </summary>
    [RequireComponent(typeof(TMP_Text))]
    public class ScalableText : MonoBehaviour
    {
        TMP_Text label;
        float baseFontSize;

        void Awake()
        {
            label = GetComponent<TMP_Text>();
            // The base is read once, unless Rebase set it first. A later direct change to fontSize
            // is overwritten by the next scale event, so such edits should go through Rebase.
            if (baseFontSize <= 0) baseFontSize = label.fontSize;
        }

        void OnEnable()
        {
            SettingsManager.SettingsChanged += HandleSettingsChanged;
            // Applying on enable picks up scale changes made while this was disabled.
            ApplyScale(SettingsManager.TextScale);
        }

        void OnDisable()
        { SettingsManager.SettingsChanged -= HandleSettingsChanged; }

        void HandleSettingsChanged(GameSettingsData data) { ApplyScale(data.textScale); }

        void ApplyScale(float scale)
        {
            // Rebase or a settings event can arrive before Awake has run on an inactive object, so
            // the label is looked up here if needed.
            if (label == null) label = GetComponent<TMP_Text>();
            label.fontSize = baseFontSize * scale;
        }

        /// <summary>
        /// Captures the text's *intended* base size after an external scale edit,
        /// then re-applies the current player-chosen scale on top.
        /// </summary>
        public void Rebase(float factor)
        {
            if (label == null) label = GetComponent<TMP_Text>();
            // A base of 0 means Awake hasn't run, so the current size is used. For example, base
            // 24 with factor 1.5 gives 36, shown at 43.2 under a 1.2 text scale.
            baseFontSize = (baseFontSize <= 0 ? label.fontSize : baseFontSize) * factor;
            ApplyScale(SettingsManager.TextScale);
        }
    }

    /// <summary>
    /// Binds an existing settings panel to <see cref="SettingsManager"/>.
    /// Volume uses a true 0-1 slider mapping; text size uses a 0.8-1.4 multiplier.
    /// </summary>
    public class SettingsMenuController : MonoBehaviour
    {
        [SerializeField] GameObject panelRoot;
        [SerializeField] Slider volumeSlider;
        [SerializeField] TMP_Text volumeValueLabel;
        [SerializeField] Slider textScaleSlider;
        [SerializeField] TMP_Text textScaleValueLabel;
        [SerializeField] Button closeButton;

        /// <summary>
        /// Setting slider.value fires onValueChanged. While this flag is set, those callbacks don't
        /// write the same values back to SettingsManager.
        /// </summary>
        bool syncing;

        void Awake() { WireListeners(); }

        /// <summary>Compatibility for scripts that re-wire an existing panel.</summary>
        public void Wire(GameObject root, Slider volume, TMP_Text volumeLabel,
            Slider textScale, TMP_Text textScaleLabel, Button close)
        {
            panelRoot = root;
            volumeSlider = volume;
            volumeValueLabel = volumeLabel;
            textScaleSlider = textScale;
            textScaleValueLabel = textScaleLabel;
            closeButton = close;
            WireListeners();
        }

        void WireListeners()
        {
            if (closeButton != null)
                closeButton.onClick.AddListener(Hide);

            if (volumeSlider != null)
                volumeSlider.onValueChanged.AddListener(HandleVolumeChanged);
            if (textScaleSlider != null)
            {
                // Slider normalized 0-1 maps onto the 0.8-1.4 text multiplier range.
                textScaleSlider.minValue = 0f;
                textScaleSlider.maxValue = 1f;
                textScaleSlider.onValueChanged.AddListener(HandleTextScaleChanged);
            }
        }

        void OnEnable()
        {
            // Synced before subscribing, so the panel shows current values from the first frame.
            SyncFromSettings();
            SettingsManager.SettingsChanged += HandleSettingsChanged;
        }

        void OnDisable()
        { SettingsManager.SettingsChanged -= HandleSettingsChanged; }

        void HandleSettingsChanged(GameSettingsData data) { SyncFromSettings(); }

        void SyncFromSettings()
        {
            syncing = true;
            if (volumeSlider != null)
                volumeSlider.value = SettingsManager.MasterVolume;
            UpdateVolumeLabel(SettingsManager.MasterVolume);

            if (textScaleSlider != null)
                textScaleSlider.value = InverseLerpTextScale(SettingsManager.TextScale);
            UpdateTextScaleLabel(SettingsManager.TextScale);
            syncing = false;
        }

        void HandleVolumeChanged(float value)
        {
            if (syncing) return;
            SettingsManager.SetMasterVolume(value);
            UpdateVolumeLabel(value);
        }

        void HandleTextScaleChanged(float sliderValue)
        {
            if (syncing) return;
            // For example, a slider value of 0.5 gives a 1.1x text scale.
            float scale = Mathf.Lerp(0.8f, 1.4f, sliderValue);
            SettingsManager.SetTextScale(scale);
            UpdateTextScaleLabel(scale);
        }

        /// <summary>
        /// Scales outside 0.8 to 1.4 clamp, so the slider sits at an end.
        /// </summary>
        static float InverseLerpTextScale(float scale)
        { return Mathf.InverseLerp(0.8f, 1.4f, scale); }

        void UpdateVolumeLabel(float value)
        {
            if (volumeValueLabel != null)
                volumeValueLabel.text = string.Format("{0}%", Mathf.RoundToInt(value * 100f));
        }

        void UpdateTextScaleLabel(float scale)
        {
            if (textScaleValueLabel != null)
                textScaleValueLabel.text = string.Format("{0:0.0}x", scale);
        }

        public void Show()
        {
            if (panelRoot != null) panelRoot.SetActive(true);
            // panelRoot may be a different object from this one, so OnEnable's sync is not relied
            // on when showing it.
            SyncFromSettings();
        }

        public void Hide()
        { if (panelRoot != null) panelRoot.SetActive(false); }
    }
}
