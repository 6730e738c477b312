using System;
using System.Collections.Generic;
using LucillesJourney.Core;
using LucillesJourney.Interaction;
using LucillesJourney.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace LucillesJourney.Gamification.UI
{
    /// <summary>
    /// The one owner of the game's UI: the HUD, the progress toasts and a stack of screens on a
    /// single overlay canvas that lives for the whole game. While any screen is open the game is
    /// paused.
    /// </summary>
    public class JourneyUI : MonoBehaviour
    {
        public static JourneyUI Instance { get; private set; }

        private readonly List<JourneyScreen> stack = new List<JourneyScreen>();
        private readonly Dictionary<Type, JourneyScreen> screens = new Dictionary<Type, JourneyScreen>();
        private readonly List<InputAction> actions = new List<InputAction>();
        private JourneyHUD hud;
        private ProgressNotificationUI toasts;
        private RectTransform screenLayer;
        /// <summary>Set only while a pause this component asked for is in place.</summary>
        private GameManager pauseOwner;
        /// <summary>The scene's own selection when the first screen opened, given back when the last closes.</summary>
        private GameObject sceneSelection;
        /// <summary>
        /// The frame the top screen opened in. Its first control is focused in the next frame, so the
        /// press that opened it (Space and gamepad South also interact) does not also submit it.
        /// </summary>
        private int openedFrame = -1;

        public bool IsAnyScreenOpen => stack.Count > 0;

        public bool IsLegacyChoiceVisible => ChoiceUI.Instance != null && ChoiceUI.Instance.IsVisible;

        /// <summary>The screen on top of the stack, or null when none is open.</summary>
        public JourneyScreen CurrentScreen => stack.Count > 0 ? stack[stack.Count - 1] : null;

        /// <summary>
        /// Created before the first scene loads, so Instance is already set for every Awake and
        /// Start in it.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Bootstrap()
        {
            if (Instance != null)
            {
                return;
            }

            new GameObject("JourneyUI").AddComponent<JourneyUI>();
        }

        private void Awake()
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            MobileControls.EnsureEventSystem();
            // Kept with this object across scene loads.
            FindFirstObjectByType<EventSystem>().transform.SetParent(transform, false);

            var canvasGo = new GameObject("JourneyCanvas", typeof(RectTransform));
            canvasGo.transform.SetParent(transform, false);
            var canvas = canvasGo.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Above the scenes' own canvases.
            canvas.sortingOrder = 50;
            var scaler = canvasGo.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            scaler.matchWidthOrHeight = 0.5f;
            canvasGo.AddComponent<GraphicRaycaster>();

            // Drawn in this order: the HUD, the screens over it, the toasts over everything.
            hud = new JourneyHUD();
            hud.Create(this, canvasGo.transform);
            screenLayer = UIFactory.Rect(canvasGo.transform, "Screens");
            UIFactory.Stretch(screenLayer, 0);
            toasts = new ProgressNotificationUI(this, canvasGo.transform);

            Bind(JourneyInput.Pause, OnPausePressed, "<Keyboard>/escape", "<Gamepad>/start");
            Bind("Back", Back, "<Gamepad>/buttonEast");
            Bind(JourneyInput.Journal, () => OpenHub(HubTab.Quests), "<Keyboard>/j", "<Gamepad>/buttonNorth");
            Bind(JourneyInput.Album, () => OpenHub(HubTab.Memories), "<Keyboard>/m");
            Bind(JourneyInput.Keepsakes, () => OpenHub(HubTab.Keepsakes), "<Keyboard>/k");
            // Shift+Tab steps back through the hub's tabs.
            Bind(JourneyInput.NextTab, () => CycleTab(Keyboard.current != null && Keyboard.current.shiftKey.isPressed ? -1 : 1),
                 "<Keyboard>/tab", "<Gamepad>/rightShoulder");
            Bind("PreviousTab", () => CycleTab(-1), "<Gamepad>/leftShoulder");
        }

        private void OnEnable()
        {
            JourneyEvents.ObjectiveCompleted += HandleObjectiveCompleted;
            JourneyEvents.MemoryDiscovered += HandleMemoryDiscovered;
            JourneyEvents.KeepsakeCollected += HandleKeepsakeCollected;
            JourneyEvents.AchievementUnlocked += HandleAchievementUnlocked;
            JourneyEvents.ProgressChanged += HandleProgressChanged;
            SceneManager.sceneLoaded += HandleSceneLoaded;
            foreach (InputAction action in actions) action.Enable();
        }

        private void OnDisable()
        {
            JourneyEvents.ObjectiveCompleted -= HandleObjectiveCompleted;
            JourneyEvents.MemoryDiscovered -= HandleMemoryDiscovered;
            JourneyEvents.KeepsakeCollected -= HandleKeepsakeCollected;
            JourneyEvents.AchievementUnlocked -= HandleAchievementUnlocked;
            JourneyEvents.ProgressChanged -= HandleProgressChanged;
            SceneManager.sceneLoaded -= HandleSceneLoaded;
            foreach (InputAction action in actions) action.Disable();
        }

        private void OnDestroy()
        {
            foreach (InputAction action in actions) action.Dispose();
            if (Instance == this)
            {
                Instance = null;
            }
        }

        private void Update()
        {
            // A pause that another owner held and let go (leaving the camera mode from the pause
            // screen) is taken over while a screen stays open.
            if (IsAnyScreenOpen) HoldPause();
            if (Time.frameCount == openedFrame + 1 && CurrentScreen != null) Focus(CurrentScreen);
            hud.Tick();
        }

        // ------------------------------------------------------------------ opening

        /// <summary>Opens the hub on the given tab.</summary>
        public void OpenHub(HubTab tab)
        {
            var hub = Get<HubScreen>();
            hub.SelectTab(tab);
            Show(hub);
        }

        public void OpenPause() => Show(Get<PauseScreen>());

        public void OpenSettings() => Show(Get<SettingsScreen>());

        public void OpenControls() => Show(Get<ControlsScreen>());

        public void OpenCredits() => Show(Get<CreditsScreen>());

        /// <summary>Asks a yes/no question; confirmed runs after the sheet has closed.</summary>
        public void Confirm(string heading, string text, string confirmText, Action confirmed)
        {
            var sheet = Get<ConfirmScreen>();
            sheet.Setup(heading, text, confirmText, confirmed);
            Show(sheet);
        }

        public void ShowChapterSummary(ChapterId chapter, List<AchievementInfo> achievements, Action continueAction)
        {
            var summary = Get<ChapterSummaryScreen>();
            summary.Setup(chapter, achievements, continueAction);
            Show(summary);
        }

        public void ShowFinalChoice(string prompt, IReadOnlyList<ChoiceOption> options, Action<ChoiceOption> chosen)
        {
            var choice = Get<FinalChoiceScreen>();
            choice.Setup(prompt, options, chosen);
            Show(choice);
        }

        // ------------------------------------------------------------------ closing

        /// <summary>
        /// Lets the top screen handle Back first; otherwise closes it if it may be dismissed.
        /// </summary>
        public void Back()
        {
            var top = CurrentScreen;
            if (top == null || top.HandleBack()) return;
            if (top.CanDismiss) Pop();
        }

        /// <summary>Closes the top screen whatever it is and refocuses the one beneath.</summary>
        public void Pop()
        {
            var top = CurrentScreen;
            if (top == null) return;
            stack.RemoveAt(stack.Count - 1);
            top.Root.SetActive(false);

            if (CurrentScreen != null)
            {
                CurrentScreen.Root.SetActive(true);
                Focus(CurrentScreen);
            }
            else
            {
                ReleasePause();
                // Only a control of the scene's own (such as a menu button) is selected again; the
                // HUD's buttons are left unselected, so Space and Enter do not press them.
                if (sceneSelection != null && sceneSelection.activeInHierarchy && !sceneSelection.transform.IsChildOf(transform))
                {
                    UISound.Suppress(0.1f);
                    EventSystem.current?.SetSelectedGameObject(sceneSelection);
                }
            }
        }

        public void CloseAll()
        {
            foreach (JourneyScreen screen in stack) screen.Root.SetActive(false);
            stack.Clear();
            ReleasePause();
        }

        public void RefreshHud() => hud.Refresh();

        // ------------------------------------------------------------------ internals

        /// <summary>Each screen is built the first time it is asked for and kept afterwards.</summary>
        private T Get<T>() where T : JourneyScreen, new()
        {
            if (!screens.TryGetValue(typeof(T), out JourneyScreen screen))
            {
                screen = new T();
                screen.Create(this, screenLayer);
                screens[typeof(T)] = screen;
            }
            return (T)screen;
        }

        /// <summary>
        /// Puts the screen on top (moving it there if it is already open) and hides the one it
        /// covers.
        /// </summary>
        private void Show(JourneyScreen screen)
        {
            if (CurrentScreen != null && CurrentScreen != screen) CurrentScreen.Root.SetActive(false);
            else if (CurrentScreen == null) sceneSelection = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            stack.Remove(screen);
            stack.Add(screen);
            HoldPause();

            screen.Root.SetActive(true);
            screen.OnOpen();
            screen.Refresh();
            EventSystem.current?.SetSelectedGameObject(null);
            openedFrame = Time.frameCount;
        }

        private static void Focus(JourneyScreen screen)
        {
            // Focus moved by code is not a hover, so the hover sound it would trigger is held
            // back.
            UISound.Suppress(0.1f);
            screen.Focus();
        }

        private void HoldPause()
        {
            var gm = GameManager.Instance;
            // A pause that was already in place is not claimed.
            if (gm.IsPaused) return;
            gm.SetPaused(true);
            pauseOwner = gm;
        }

        private void ReleasePause()
        {
            var gm = pauseOwner;
            // Cleared first, so repeated calls do nothing.
            pauseOwner = null;
            if (gm != null && gm.IsPaused) gm.SetPaused(false);
        }

        private void Bind(string name, Action performed, params string[] bindings)
        {
            var action = new InputAction(name, InputActionType.Button);
            foreach (string binding in bindings) action.AddBinding(binding);
            action.performed += _ => performed();
            actions.Add(action);
        }

        private void OnPausePressed()
        {
            if (IsAnyScreenOpen) Back();
            // Outside a chapter (menus, ending) there is nothing to pause.
            else if (GameManager.Instance.CurrentChapterId != ChapterId.None) OpenPause();
        }

        private void CycleTab(int direction)
        {
            (CurrentScreen as HubScreen)?.CycleIfOpen(direction, this);
        }

        // ------------------------------------------------------------------ events

        private void HandleObjectiveCompleted(string id)
        {
            if (JourneyCatalog.TryGetObjective(id, out ObjectiveInfo objective)) toasts.Objective(objective);
        }

        private void HandleMemoryDiscovered(string id)
        {
            if (JourneyCatalog.TryGetMemory(id, out MemoryInfo memory)) toasts.Memory(memory);
        }

        private void HandleKeepsakeCollected(string id)
        {
            if (JourneyCatalog.TryGetKeepsake(id, out KeepsakeInfo keepsake)) toasts.Keepsake(keepsake);
        }

        private void HandleAchievementUnlocked(string id)
        {
            AchievementInfo achievement = AchievementService.Get(id);
            if (achievement != null) toasts.Achievement(achievement);
        }

        private void HandleProgressChanged()
        {
            RefreshHud();
            CurrentScreen?.Refresh();
        }

        private void HandleSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            CloseAll();
        }
    }
}
