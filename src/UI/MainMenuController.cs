using System.Linq;
using LucillesJourney.AR;
using LucillesJourney.Core;
using LucillesJourney.Gamification.UI;
using UnityEngine;
using UnityEngine.UI;

namespace LucillesJourney.UI
{
    /// <summary>
    /// Main menu scene: begin (or continue) the journey, view the guide,
    /// open settings, or quit (on platforms where quitting makes sense).
    /// </summary>
    public class MainMenuController : MonoBehaviour
    {
        [SerializeField] private Button beginButton;
        [SerializeField] private Button guideButton;
        [SerializeField] private Button settingsButton;
        [SerializeField] private Button quitButton;
        /// <summary>
        /// An empty default keeps Begin's lookups free of null unless Wire passes one.
        /// </summary>
        [SerializeField] private ChapterDataSO[] chapters = new ChapterDataSO[0];
        [SerializeField] private SettingsMenuController settingsMenu;
        [SerializeField] private InteractionGuideUI interactionGuide;

        private Button journeyButton;
        private Button newJourneyButton;
        private Button creditsButton;
        private Button arButton;
        private Button cameraButton;

        private void Awake()
        {
            WireListeners();
        }

        /// <summary>
        /// Lets an object-built menu assign its references at runtime and
        /// wires the button listeners.
        /// </summary>
        /// <param name="begin">The button that starts or continues the journey.</param>
        /// <param name="guide">Opens the controls guide.</param>
        /// <param name="settings">Opens the settings panel.</param>
        /// <param name="quit">Quits the game (hidden on platforms where that makes no sense).</param>
        /// <param name="settingsPanel">The shared settings panel.</param>
        /// <param name="guidePanel">The controls guide.</param>
        /// <param name="chapterList">The chapters the journey can begin from.</param>
        public void Wire(
            Button begin,
            Button guide,
            Button settings,
            Button quit,
            SettingsMenuController settingsPanel,
            InteractionGuideUI guidePanel,
            ChapterDataSO[] chapterList)
        {
            beginButton = begin;
            guideButton = guide;
            settingsButton = settings;
            quitButton = quit;
            settingsMenu = settingsPanel;
            interactionGuide = guidePanel;
            chapters = chapterList;
            WireListeners();
        }

        private void WireListeners()
        {
            // Begin always takes the flat path, with both AR flags cleared.
            if (beginButton != null)
                beginButton.onClick.AddListener(BeginFlat);

            if (guideButton != null)
                guideButton.onClick.AddListener(OpenControls);

            if (settingsButton != null)
                settingsButton.onClick.AddListener(OpenSettings);

            if (quitButton != null)
            {
                quitButton.onClick.AddListener(() => GameManager.Instance.QuitGame());
                // Quitting makes no sense in a browser.
                quitButton.gameObject.SetActive(Application.platform != RuntimePlatform.WebGLPlayer);
            }
        }

        private void OpenControls()
        {
            // The shared JourneyUI's panels take precedence over this scene's own.
            if (JourneyUI.Instance != null)
            {
                JourneyUI.Instance.OpenControls();
                return;
            }
            interactionGuide?.Show();
        }

        private void OpenSettings()
        {
            if (JourneyUI.Instance != null)
            {
                JourneyUI.Instance.OpenSettings();
                return;
            }
            settingsMenu?.Show();
        }

        private void Start()
        {
            // These buttons are clones of the guide button and their actions call JourneyUI, so
            // both must exist.
            if (JourneyUI.Instance != null && guideButton != null)
            {
                // The journey, credits and reset live here with the rest of
                // the menu instead of as cards in the middle of the screen.
                journeyButton = AddButton("Journey Overview", () => JourneyUI.Instance.OpenHub(HubTab.Journey));
                newJourneyButton = AddButton("New Journey", ConfirmNewGame);
                creditsButton = AddButton("Credits", () => JourneyUI.Instance.OpenCredits());
            }
            // Immersive entry points, each added only where it can run. Camera
            // mode is offered wherever a webcam path is supported; the
            // world-lock button needs a real AR subsystem.
            if (ARMode.Supported && guideButton != null)
                arButton = AddButton("Play in AR", BeginAR);
            // The label says "(Camera)" only when the world-lock AR button also exists, so the two
            // can be told apart.
            if (ARMode.WebcamSupported && guideButton != null)
                cameraButton = AddButton(ARMode.Supported ? "Play in AR (Camera)" : "Play in AR", BeginCamera);

            // Order matters: Decorate staggers buttons in hierarchy order, so the sibling indices
            // must already be final.
            ArrangeButtons();
            Decorate();
        }

        /// <summary>Whether the player has made any progress on the journey.</summary>
        private bool HasProgress => GameManager.Instance.HighestUnlockedChapterIndex > 0
            || GameManager.Instance.IsObjectiveComplete("ch1_garden")
            || GameManager.Instance.IsObjectiveComplete("ch1_breakfast")
            || GameManager.Instance.PlayTimeSeconds > 1f;

        /// <summary>
        /// Puts the everyday actions first, in a fixed order, by setting the
        /// sibling index of each button that exists.
        /// </summary>
        private void ArrangeButtons()
        {
            // Progress means a chapter past the first is unlocked, a chapter-one objective is
            // done, or more than one second has been played.
            bool hasProgress = HasProgress;

            // Continuing is the action a player mid-story means.
            SetLabel(beginButton, hasProgress ? "Continue" : "Begin Journey");

            // Starting over and the overview only make sense once there is progress.
            if (newJourneyButton != null) newJourneyButton.gameObject.SetActive(hasProgress);
            if (journeyButton != null) journeyButton.gameObject.SetActive(hasProgress);

            // Null entries are skipped, so the existing buttons take contiguous slots from 0.
            // Hidden buttons still take a slot.
            Button[] order =
            {
                beginButton, arButton, cameraButton, newJourneyButton, journeyButton,
                settingsButton, guideButton, creditsButton, quitButton
            };
            int slot = 0;
            foreach (Button button in order)
            {
                if (button == null) continue;
                button.transform.SetSiblingIndex(slot++);
            }

            // The clones already carry their own labels, so renaming the guide here does not reach
            // them.
            SetLabel(guideButton, "How To Play");
        }

        private static void SetLabel(Button button, string text)
        {
            if (button == null) return;
            TMPro.TMP_Text label = button.GetComponentInChildren<TMPro.TMP_Text>();
            if (label != null) label.text = text;
        }

        /// <summary>Adds the backdrop, title decoration and staggered entrance animation.</summary>
        private void Decorate()
        {
            MenuBackdrop.Create(BackdropKind.Menu);

            MenuEntrance entrance = MenuEntrance.Create();
            Transform title = transform.Find("TitleBlock");
            if (title != null)
            {
                TMPro.TMP_Text titleText = title.Find("Title")?.GetComponent<TMPro.TMP_Text>();
                TMPro.TMP_Text subtitleText = title.Find("Subtitle")?.GetComponent<TMPro.TMP_Text>();
                if (titleText != null)
                {
                    // The shadow sits 8 px right of and below the title and enters 0.05 s after
                    // it.
                    TMPro.TMP_Text shadow = MenuDecor.AddShadow(titleText, new Vector2(8f, -8f), new Color(0.10f, 0.07f, 0.06f, 0.9f));
                    if (shadow != null)
                    {
                        shadow.gameObject.AddComponent<TitleBob>();
                        entrance.Add(shadow, 0.05f);
                    }
                    titleText.gameObject.AddComponent<TitleBob>();
                    entrance.Add(titleText, 0f);
                }
                Image ornament = MenuDecor.AddOrnament(title, new Vector2(0f, -112f), 5f);
                if (ornament != null) entrance.Add(ornament, 0.15f);
                if (subtitleText != null) entrance.Add(subtitleText, 0.25f);
            }

            TMPro.TMP_Text footer = transform.Find("Footer")?.GetComponent<TMPro.TMP_Text>();
            if (footer != null)
            {
                TMPro.TMP_Text shadow = MenuDecor.AddShadow(footer, new Vector2(3f, -3f), new Color(0.07f, 0.05f, 0.04f));
                footer.fontStyle = TMPro.FontStyles.Bold;
                entrance.Add(footer, 1.6f);
                if (shadow != null) entrance.Add(shadow, 1.6f);
            }

            // Only active direct children of ButtonColumn are staggered. The first enters at 0.35
            // s and each later one 0.09 s after the last, so the fourth enters at 0.62 s. Hidden
            // buttons take no slot.
            float delay = 0.35f;
            foreach (Button button in GetComponentsInChildren<Button>(false))
            {
                if (button.transform.parent.name != "ButtonColumn") continue;
                entrance.Add(button, delay);
                delay += 0.09f;
            }
        }

        /// <summary>Adds a menu entry cloned from the existing guide button.</summary>
        private Button AddButton(string label, UnityEngine.Events.UnityAction action)
        {
            // Requires guideButton; every caller checks it first.
            GameObject copy = Instantiate(guideButton.gameObject, guideButton.transform.parent);
            // For example, "New Journey" becomes "NewJourneyButton".
            copy.name = label.Replace(" ", string.Empty) + "Button";
            Button button = copy.GetComponent<Button>();
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(action);
            TMPro.TMP_Text text = copy.GetComponentInChildren<TMPro.TMP_Text>();
            if (text != null) text.text = label;
            return button;
        }

        /// <summary>Starting over erases the whole save, so it asks first.</summary>
        private void ConfirmNewGame()
        {
            JourneyUI.Instance.Confirm(
                "Start a new journey?",
                "This clears your saved progress, memories and achievements and begins again at Chapter 1. Settings are kept.",
                "Start over",
                () =>
                {
                    // The reset must come first so Begin reads the reset chapter index.
                    GameManager.Instance.StartNewGame();
                    Begin();
                });
        }

        /// <summary>Loads the first chapter on the flat path (AR left off).</summary>
        private void BeginFlat()
        {
            // Clears both flags so an earlier AR or camera choice does not carry over.
            ARMode.Requested = false;
            ARMode.WebcamRequested = false;
            Begin();
        }

        /// <summary>
        /// Loads the first chapter over the webcam feed, asking first when no
        /// camera is available.
        /// </summary>
        private void BeginCamera()
        {
            // Camera mode needs a device to see. Without one, say so and let
            // the player choose to play on with a plain background.
            if (!ARMode.WebcamAvailable && JourneyUI.Instance != null)
            {
                JourneyUI.Instance.Confirm(
                    "No camera found",
                    "Plug in or enable a webcam to see the game in your room. You can also play on with a plain background.",
                    "Play anyway",
                    () =>
                    {
                        // The flag is set only on "Play anyway". Cancelling leaves the AR flags
                        // unchanged and stays on the menu.
                        ARMode.WebcamRequested = true;
                        Begin();
                    });
                return;
            }
            ARMode.WebcamRequested = true;
            Begin();
        }

        /// <summary>Loads the first chapter in device-driven world-locked AR.</summary>
        private void BeginAR()
        {
            ARMode.Requested = true;
            Begin();
        }

        private void Begin()
        {
            int targetIndex = GameManager.Instance.HighestUnlockedChapterIndex;
            // Picks the chapter whose id equals the highest unlocked index, else the first
            // non-null chapter. For example, index 2 with no chapter id 2 falls back to the first
            // listed.
            ChapterDataSO chapter = chapters.FirstOrDefault(c => c != null && (int)c.chapterId == targetIndex)
                                    ?? chapters.FirstOrDefault(c => c != null);

            // Logs and stays on the menu when no chapter or scene name is set.
            if (chapter == null || string.IsNullOrEmpty(chapter.sceneName))
            {
                Debug.LogError($"{nameof(MainMenuController)}: no chapter scene configured to begin with.", this);
                return;
            }

            GameManager.Instance.LoadScene(chapter.sceneName);
        }
    }
}
