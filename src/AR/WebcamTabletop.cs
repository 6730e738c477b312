using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using LucillesJourney.Core;
using LucillesJourney.Gamification.UI;
using LucillesJourney.Interaction;
using LucillesJourney.Narrative;
using LucillesJourney.UI;
using LucillesJourney.World;

namespace LucillesJourney.AR
{
    /// <summary>
    /// Shows the game on a scaled board over the live camera image.
    ///
    /// The player moves the board with the pointer and places it with a click; it can then be
    /// resized, turned and moved again. While anchored, each new camera frame is compared to the
    /// last and the board is moved by the same amount, so it keeps its place on the table. The
    /// game is paused while the board is being placed.
    /// </summary>
    [DefaultExecutionOrder(-50)]
    public partial class WebcamTabletop : MonoBehaviour
    {
        /// <summary>
        /// Set only once Start has decided to keep this overlay.
        /// </summary>
        public static WebcamTabletop Instance { get; private set; }

        const float BaseBoardWidth = 1152f;
        const float Border = 12f;
        /// <summary>
        /// These bounds apply to key, wheel and tracked resizing alike.
        /// </summary>
        const float MinScale = 0.3f, MaxScale = 2.5f;
        static readonly Vector2Int TextureSize = new Vector2Int(384, 216);

        readonly WebcamFeed feed = new WebcamFeed();
        readonly WebcamMotionTracker tracker = new WebcamMotionTracker();

        Camera gameCamera;
        RenderTexture texture;
        bool endingMode;
        RectTransform canvasRect, boardRoot, boardInner;
        RawImage background, boardImage;
        AspectRatioFitter backgroundFit;
        TextMeshProUGUI hint;
        GameObject hintStrip;
        bool placed, showHelp;
        float helpUntil, angle;
        bool anchorToScene = true;
        float scale = 1f;
        /// <summary>
        /// Holds the GameManager only when this overlay did the pausing, so releasing never lifts a
        /// pause set elsewhere.
        /// </summary>
        GameManager pauseOwner;

        public bool IsPlaced => placed;

        /// <summary>True once the player has requested the webcam mode.</summary>
        public static bool IsActive => ARMode.WebcamRequested;

        /// <summary>
        /// Requests the webcam mode and creates the overlay if there is none yet.
        /// </summary>
        public static void Enable()
        {
            if (!ARMode.WebcamSupported) return;
            ARMode.WebcamRequested = true;
            // At most one overlay is created.
            if (FindFirstObjectByType<WebcamTabletop>() == null)
                new GameObject("WebcamTabletop").AddComponent<WebcamTabletop>();
        }

        /// <summary>
        /// Clears the request and removes the overlay if it is up.
        /// </summary>
        public static void Disable()
        {
            ARMode.WebcamRequested = false;
            foreach (var existing in FindObjectsByType<WebcamTabletop>(FindObjectsSortMode.None))
                Destroy(existing.gameObject);
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Register()
        {
            // Removing before adding keeps the handler from being registered twice.
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        // The mode follows the player into each newly loaded scene, the ending included.
        static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // Nothing is created unless the webcam was requested, nor while ARMode.Requested is
            // set.
            if (!ARMode.WebcamRequested || ARMode.Requested) return;
            if (FindFirstObjectByType<WebcamTabletop>() != null) return;
            new GameObject("WebcamTabletop").AddComponent<WebcamTabletop>();
        }

        IEnumerator Start()
        {
            // The main menu gets no overlay.
            if (FindFirstObjectByType<MainMenuController>() != null)
            {
                Destroy(gameObject);
                yield break;
            }
            // The ending needs only the image behind it.
            if (FindFirstObjectByType<EndingUI>() != null)
            {
                endingMode = true;
                Instance = this;
                BuildUi();
                yield return StartCamera();
                yield break;
            }
            CameraFollow2D follow = null;
            // Waits up to 120 frames for CameraFollow2D to appear, then gives up and removes the
            // overlay.
            for (int i = 0; i < 120 && follow == null; i++)
            {
                follow = FindFirstObjectByType<CameraFollow2D>();
                if (follow == null) yield return null;
            }
            if (follow == null) { Destroy(gameObject); yield break; }

            Instance = this;
            gameCamera = follow.GetComponent<Camera>();
            SetUpGameView();
            BuildUi();

            // Pointer interactions are mapped through the board from here on.
            InteractionDetector.ScreenToWorldOverride = ScreenToGameWorld;
            ApplyBoardTransform();
            // Help is shown for the first 10 seconds.
            helpUntil = Time.unscaledTime + 10f;
            yield return StartCamera();
        }

        IEnumerator StartCamera()
        {
            // A restarted camera must not be compared against the old camera's last frame.
            feed.Restarted += tracker.Reset;
            // Permission is asked for only on mobile. The feed starts whatever the answer.
            if (Application.platform == RuntimePlatform.IPhonePlayer
                || Application.platform == RuntimePlatform.Android)
                yield return Application.RequestUserAuthorization(UserAuthorization.WebCam);
            feed.Begin(background);
        }

        /// <summary>
        /// Creates the overlay: the camera image and, outside the ending, the board.
        /// </summary>
        void BuildUi()
        {
            var go = new GameObject("WebcamTabletopCanvas");
            go.transform.SetParent(transform, false);
            var canvas = go.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Sorted beneath the other canvases on screen.
            canvas.sortingOrder = endingMode ? -99 : -200;
            var scaler = go.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            scaler.matchWidthOrHeight = 0.5f;
            canvasRect = (RectTransform)go.transform;

            var bgGo = new GameObject("Webcam", typeof(RectTransform));
            bgGo.transform.SetParent(canvasRect, false);
            background = bgGo.AddComponent<RawImage>();
            background.color = new Color(0.12f, 0.13f, 0.14f);
            background.raycastTarget = false;
            backgroundFit = bgGo.AddComponent<AspectRatioFitter>();
            // EnvelopeParent fills the screen and crops the overflow. 16:9 is only the starting
            // ratio, since backgroundFit goes to feed.Tick every frame.
            backgroundFit.aspectMode = AspectRatioFitter.AspectMode.EnvelopeParent;
            backgroundFit.aspectRatio = 16f / 9f;

            // The ending has none of the tabletop's controls: the image alone and the camera
            // hint are the whole of it.
            if (endingMode) { BuildHint(); return; }

            var boardGo = new GameObject("Board", typeof(RectTransform));
            boardGo.transform.SetParent(canvasRect, false);
            boardRoot = (RectTransform)boardGo.transform;
            boardRoot.anchorMin = boardRoot.anchorMax = new Vector2(0.5f, 0.5f);
            boardRoot.pivot = new Vector2(0.5f, 0.5f);
            var boardFrame = boardGo.AddComponent<Image>();
            boardFrame.color = new Color(0.1f, 0.13f, 0.14f);
            boardFrame.raycastTarget = false;

            var innerGo = new GameObject("Game", typeof(RectTransform));
            innerGo.transform.SetParent(boardRoot, false);
            boardInner = (RectTransform)innerGo.transform;
            boardInner.anchorMin = Vector2.zero;
            boardInner.anchorMax = Vector2.one;
            // The frame shows as a 12-point rim around the game image.
            boardInner.offsetMin = new Vector2(Border, Border);
            boardInner.offsetMax = new Vector2(-Border, -Border);
            boardImage = innerGo.AddComponent<RawImage>();
            boardImage.texture = texture;
            boardImage.raycastTarget = false;
            BuildHint();
        }

        /// <summary>Own canvas so its layering is independent of whatever else is on screen.</summary>
        void BuildHint()
        {
            var go = new GameObject("WebcamHintCanvas");
            go.transform.SetParent(transform, false);
            var canvas = go.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Sits above the board canvas and canvases at the default order.
            canvas.sortingOrder = 30;
            var scaler = go.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            scaler.matchWidthOrHeight = 0.5f;

            var stripGo = new GameObject("HintStrip", typeof(RectTransform));
            stripGo.transform.SetParent(go.transform, false);
            hintStrip = stripGo;
            var strip = stripGo.AddComponent<Image>();
            strip.color = new Color(0.1f, 0.13f, 0.14f, 0.78f);
            strip.raycastTarget = false;
            UIFactory.Anchor((RectTransform)stripGo.transform, new Vector2(0.5f, 0f), new Vector2(0.5f, 0f),
                             new Vector2(0, Border), new Vector2(1760f, 46f));

            hint = UIFactory.Text((RectTransform)stripGo.transform, "Hint", "", TextStyle.Label, PixelTheme.Cream,
                                  TextAlignmentOptions.Center);
            UIFactory.Stretch(hint.rectTransform);
            hint.fontSize *= 0.6f;
            hint.raycastTarget = false;
            // Stays hidden until SetHint gets some text.
            hintStrip.SetActive(false);
        }

        /// <summary>The strip is hidden while there is no text to show.</summary>
        void SetHint(string text)
        {
            if (hint == null) return;
            hint.text = text;
            bool show = !string.IsNullOrEmpty(text);
            if (hintStrip.activeSelf != show) hintStrip.SetActive(show);
        }

        void Update()
        {
            // The camera keys are read before the ending check, so they work there too.
            var keyboard = Keyboard.current;
            if (keyboard != null)
            {
                if (keyboard.fKey.wasPressedThisFrame) feed.ToggleMirror();
                if (keyboard.cKey.wasPressedThisFrame) feed.Next();
            }
            feed.Tick(backgroundFit);

            // Nothing here needs a game camera or a board: the image alone plus the hint to manage
            // it, until the player returns to the screen they came from.
            if (endingMode)
            {
                SetHint(HintBlocked ? "" : "C: next camera   F: mirror");
                return;
            }

            // Still null while Start is waiting for CameraFollow2D.
            if (gameCamera == null) return;

            var mouse = Mouse.current;
            var pointer = Pointer.current;
            // Unscaled time, so the control rates do not depend on the game's time scale.
            float dt = Time.unscaledDeltaTime;

            if (keyboard != null)
            {
                if (keyboard.zKey.isPressed) angle += 90f * dt;
                if (keyboard.xKey.isPressed) angle -= 90f * dt;
                if (keyboard.tKey.wasPressedThisFrame) anchorToScene = !anchorToScene;
                if (keyboard.hKey.wasPressedThisFrame) showHelp = !showHelp;

                float keyZoom = (keyboard.equalsKey.isPressed || keyboard.numpadPlusKey.isPressed ? 1f : 0f)
                              - (keyboard.minusKey.isPressed || keyboard.numpadMinusKey.isPressed ? 1f : 0f);
                // Exponential resizing. Holding the key for one second multiplies or divides the
                // scale by e^0.9, about 2.46, whatever the current size.
                if (keyZoom != 0f) scale = Mathf.Clamp(scale * Mathf.Exp(keyZoom * 0.9f * dt), MinScale, MaxScale);

                if (placed && keyboard.mKey.wasPressedThisFrame) BeginMove();
            }
            if (mouse != null)
            {
                // The wheel resizes the board.
                float wheel = mouse.scroll.ReadValue().y;
                if (Mathf.Abs(wheel) > 0.01f)
                {
                    // Each wheel event changes the size by 1.6% to 9.6%, since 20 to 120 times
                    // 0.0008. Small deltas are raised to 20.
                    float step = Mathf.Sign(wheel) * Mathf.Clamp(Mathf.Abs(wheel), 20f, 120f);
                    scale = Mathf.Clamp(scale * (1f + step * 0.0008f), MinScale, MaxScale);
                }
            }

            if (!placed)
            {
                if (pointer != null)
                {
                    // While a panel is open the pointer belongs to it.
                    bool panelOpen = JourneyUI.Instance != null && JourneyUI.Instance.IsAnyScreenOpen;
                    if (!panelOpen)
                    {
                        // Anchors sit at the canvas centre, so the local point serves directly as
                        // the board's position.
                        Vector2 screen = pointer.position.ReadValue();
                        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
                                canvasRect, screen, null, out var local))
                            boardRoot.anchoredPosition = local;

                        // A click on UI does not place the board.
                        bool overUi = EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
                        if (pointer.press.wasPressedThisFrame && !overUi) Place();
                    }
                }
                // The pause is reapplied every frame while unplaced. ApplyPause does nothing when
                // the game is already paused.
                if (!placed) ApplyPause();
            }

            ApplyBoardTransform();

            var cameraTexture = feed.Texture;
            // Outside tracking the reference frame is dropped, so resuming never compares against
            // a stale frame.
            if (placed && anchorToScene)
            {
                // Runs only on a new frame, so the tracker never compares a frame with itself.
                if (cameraTexture != null && cameraTexture.didUpdateThisFrame) FollowScene();
            }
            else
                tracker.Reset();

            UpdateHint();
        }

        static bool HintBlocked =>
            (NarrativePanelUI.Instance != null && NarrativePanelUI.Instance.IsShowing) ||
            (JourneyUI.Instance != null && JourneyUI.Instance.IsAnyScreenOpen);

        void UpdateHint()
        {
            if (HintBlocked) { SetHint(""); return; }

            string anchorHint = "T: anchor to scene " + (anchorToScene ? "ON" : "OFF");
            if (!placed)
            {
                SetHint("Click to place the board   Scroll or + / -: size   Z / X: rotate   C: camera   F: mirror   " + anchorHint);
                return;
            }
            if (showHelp || Time.unscaledTime < helpUntil)
            {
                SetHint("M: move board   " + anchorHint + "   Scroll or + / -: size   Z / X: rotate   C: camera   F: mirror   H: hide help");
                return;
            }
            SetHint("H: camera help");
        }

        /// <summary>
        /// Moves, scales and turns the board by the motion the tracker finds between the last two
        /// camera frames, so the board keeps its place on the table. Frames rotated by 90 or 270
        /// degrees are left alone.
        /// </summary>
        void FollowScene()
        {
            var cameraTexture = feed.Texture;
            if (cameraTexture.videoRotationAngle == 90 || cameraTexture.videoRotationAngle == 270) return;

            // The tracker's flips match the image as shown, so its motion is in screen directions.
            if (!tracker.Step(cameraTexture, feed.Mirrored, cameraTexture.videoVerticallyMirrored,
                              out float a, out float b, out Vector2 t)) return;

            // The tracker works in its own buffer's pixels and the board is moved in canvas
            // points; the factor is canvas points per tracker pixel.
            float pointsPerTexel = background.rectTransform.rect.width / WebcamMotionTracker.Width;
            // Guards against a layout that has no width yet.
            if (pointsPerTexel < 0.01f) return;
            // The board's position is measured from the canvas centre, which the enveloped image
            // shares, matching the tracker's centre origin.
            Vector2 p = boardRoot.anchoredPosition / pointsPerTexel;
            Vector2 q = new Vector2(a * p.x - b * p.y + t.x, b * p.x + a * p.y + t.y);
            boardRoot.anchoredPosition = q * pointsPerTexel;

            // sqrt(a² + b²) is the frame's scale and atan2(b, a) its turn. Example: a = 0.99, b =
            // 0.0175 turns the board by about 1°.
            scale = Mathf.Clamp(scale * Mathf.Sqrt(a * a + b * b), MinScale, MaxScale);
            angle += Mathf.Atan2(b, a) * Mathf.Rad2Deg;
        }

        void Place()
        {
            if (placed) return;
            placed = true;
            // Help is shown for 6 seconds after placing.
            helpUntil = Time.unscaledTime + 6f;
            ReleasePause();
        }

        /// <summary>
        /// The next Update moves the board with the pointer again and pauses the game.
        /// </summary>
        void BeginMove() => placed = false;

        /// <summary>
        /// Where a screen point on the placed board lands in the game world, or null when it
        /// misses the board.
        /// </summary>
        Vector2? ScreenToGameWorld(Vector2 screenPoint)
        {
            // The board takes no game input while it is being moved.
            if (!placed || boardInner == null || gameCamera == null) return null;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(boardInner, screenPoint, null, out var local))
                return null;
            Rect r = boardInner.rect;
            // The local point already undoes the board's turn and scale, so the centre gives u = v
            // = 0.5.
            float u = local.x / r.width + 0.5f;
            float v = local.y / r.height + 0.5f;
            // A point off the game image gives null rather than a clamped world point.
            if (u < 0 || u > 1 || v < 0 || v > 1) return null;
            Vector3 world = gameCamera.ViewportToWorldPoint(new Vector3(u, v, 0));
            return new Vector2(world.x, world.y);
        }

        void ApplyPause()
        {
            var gm = GameManager.Instance;
            // A pause that was already in place is not claimed.
            if (gm == null || gm.IsPaused) return;
            gm.SetPaused(true);
            pauseOwner = gm;
        }

        void ReleasePause()
        {
            var gm = pauseOwner;
            // Cleared first, so repeated calls do nothing.
            pauseOwner = null;
            if (gm != null && gm.IsPaused) gm.SetPaused(false);
        }

        void OnDestroy()
        {
            if (Instance == this) Instance = null;
            // Only clears the override if it is still this instance's own.
            if (InteractionDetector.ScreenToWorldOverride == (System.Func<Vector2, Vector2?>)ScreenToGameWorld)
                InteractionDetector.ScreenToWorldOverride = null;
            if (!endingMode) CameraFollow2D.OverrideScreenHeight = 0;
            if (gameCamera != null)
            {
                gameCamera.targetTexture = null;
                gameCamera.ResetAspect();
            }
            if (texture != null) { texture.Release(); Destroy(texture); }
            feed.Stop();
            tracker.Dispose();
            // Unpauses if this overlay paused the game, e.g. when it is destroyed while the board
            // is unplaced.
            ReleasePause();
        }
    }
}
