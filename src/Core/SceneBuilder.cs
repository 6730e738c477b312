using System.Collections.Generic;
using System.Linq;
using LucillesJourney.Gamification;
using LucillesJourney.Gamification.UI;
using LucillesJourney.Interaction;
using LucillesJourney.Narrative;
using LucillesJourney.Player;
using LucillesJourney.UI;
using LucillesJourney.World;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace LucillesJourney.Core
{
    /// <summary>
    /// Builds each scene from code when it loads, since no scene assets exist: the main menu,
    /// the six chapters (from JourneyCatalog) and the ending. It creates the game's own
    /// components and hands them their references through their Wire/Configure methods.
    /// </summary>
    public static class SceneBuilder
    {
        private const int PlayerLayer = 8;
        private const int InteractableLayer = 9;
        private const int WallLayer = 10;

        private const int PixelsPerUnit = 16;
        private const float InteractionRadius = 1.25f;

        /// <summary>
        /// Interactables stand in a row this far apart, so the player never has two within the
        /// interaction radius at once.
        /// </summary>
        private const float Spacing = 3f;
        private const float RowY = 2f;

        /// <summary>
        /// Every chapter room is the same plain box, centred on the origin, wider than the 24-unit
        /// view at 1920x1080, so the camera follows the player sideways.
        /// </summary>
        private static readonly Rect Room = new Rect(-16f, -5f, 32f, 10f);

        /// <summary>Four units below the row, so nothing is in range at the start.</summary>
        private static readonly Vector2 PlayerStart = new Vector2(0f, -2f);

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Register()
        {
            // Removing the handler before adding it keeps exactly one subscription.
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (scene.name == "MainMenu")
            {
                BuildMainMenu();
                return;
            }
            if (scene.name == "Ending")
            {
                BuildEnding();
                return;
            }
            // Any other scene name that is no chapter is left empty.
            ChapterInfo chapter = JourneyCatalog.GetChapterBySceneName(scene.name);
            if (chapter != null) BuildChapter(chapter);
        }

        // ----- main menu -----

        private static void BuildMainMenu()
        {
            MakeCamera();
            RectTransform canvas = MakeCanvas("MainMenu");

            // MainMenuController finds these children by name to decorate them.
            RectTransform title = UIFactory.Rect(canvas, "TitleBlock");
            UIFactory.Anchor(title, new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0f, -80f), new Vector2(1400f, 260f));
            TMP_Text titleText = UIFactory.Text(title, "Title", "Lucille's Journey", TextStyle.Title, PixelTheme.Gold, TextAlignmentOptions.Center);
            UIFactory.Anchor(titleText.rectTransform, new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), Vector2.zero, new Vector2(1400f, 140f));
            TMP_Text subtitle = UIFactory.Text(title, "Subtitle", "A journey in six chapters", TextStyle.Heading, PixelTheme.Cream, TextAlignmentOptions.Center);
            UIFactory.Anchor(subtitle.rectTransform, new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0f, -150f), new Vector2(1400f, 80f));

            // AddButton clones the guide button into this column for the extra entries.
            RectTransform column = UIFactory.Rect(canvas, "ButtonColumn");
            UIFactory.Anchor(column, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 1f), new Vector2(0f, 120f), new Vector2(480f, 640f));
            UIFactory.VBox(column.gameObject, 12f, align: TextAnchor.UpperCenter);
            Button begin = UIFactory.MakeButton(column, "BeginButton", "Begin Journey", null, ButtonKind.Primary);
            Button guide = UIFactory.MakeButton(column, "GuideButton", "How To Play", null);
            Button settings = UIFactory.MakeButton(column, "SettingsButton", "Settings", null);
            Button quit = UIFactory.MakeButton(column, "QuitButton", "Quit", null);

            TMP_Text footer = UIFactory.Text(canvas, "Footer", "Your progress is saved automatically.", TextStyle.BodySmall, PixelTheme.Sand, TextAlignmentOptions.Center);
            UIFactory.Anchor(footer.rectTransform, new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(0f, 40f), new Vector2(1400f, 60f));

            // Added on the active canvas, so Awake runs with no buttons and only Wire adds the
            // listeners.
            canvas.gameObject.AddComponent<MainMenuController>().Wire(begin, guide, settings, quit,
                SettingsPanel(canvas), GuidePanel(canvas),
                JourneyCatalog.Chapters.Select(ChapterData).ToArray());
            // The scene's first selected control, so arrows and Enter work before any click.
            // Focus given by code is no hover, so its sound is held back.
            UISound.Suppress(0.1f);
            UnityEngine.EventSystems.EventSystem.current?.SetSelectedGameObject(begin.gameObject);
        }

        /// <summary>The controls guide the menu falls back to when no JourneyUI exists.</summary>
        private static InteractionGuideUI GuidePanel(Transform canvas)
        {
            RectTransform panel = Window(canvas, "GuidePanel");
            UIFactory.Text(panel, "Move", "Move: W A S D, Arrow keys, or left stick");
            UIFactory.Text(panel, "Interact", "Interact / examine: E, Space, gamepad A, or click a nearby object");
            Button close = UIFactory.MakeButton(panel, "CloseButton", "Close", null);
            InteractionGuideUI guide = panel.gameObject.AddComponent<InteractionGuideUI>();
            guide.Wire(panel.gameObject, close);
            return guide;
        }

        /// <summary>The settings panel the menu falls back to when no JourneyUI exists.</summary>
        private static SettingsMenuController SettingsPanel(Transform canvas)
        {
            RectTransform panel = Window(canvas, "SettingsPanel");
            UIFactory.Text(panel, "VolumeCaption", "Volume", TextStyle.Heading);
            TMP_Text volumeValue = UIFactory.Text(panel, "VolumeValue", "");
            // The sliders start at 0; Show syncs them from SettingsManager.
            Slider volume = UIFactory.MakeSlider(panel, "Volume", 0f, 1f, 0f, null);
            UIFactory.Text(panel, "TextSizeCaption", "Text size", TextStyle.Heading);
            TMP_Text textSizeValue = UIFactory.Text(panel, "TextSizeValue", "");
            Slider textSize = UIFactory.MakeSlider(panel, "TextSize", 0f, 1f, 0f, null);
            Button close = UIFactory.MakeButton(panel, "CloseButton", "Close", null);
            SettingsMenuController settings = panel.gameObject.AddComponent<SettingsMenuController>();
            settings.Wire(panel.gameObject, volume, volumeValue, textSize, textSizeValue, close);
            // Wire leaves the panel showing.
            settings.Hide();
            return settings;
        }

        // ----- chapters -----

        private static void BuildChapter(ChapterInfo chapter)
        {
            RectTransform canvas = MakeCanvas("ChapterUI");
            // Built before the player: Space and gamepad South drive both this panel's advance
            // action and the detector's interact action, and the one enabled first hears a press
            // first, so the press that opens a narrative does not also skip its first line.
            NarrativePanel(canvas);

            GameObject player = BuildPlayer(out InteractionDetector detector);
            MakeCamera().gameObject.AddComponent<CameraFollow2D>().Configure(player.transform, Room, PixelsPerUnit);

            // Walls sit just outside the room on every side.
            Wall("WallTop", new Vector2(Room.center.x, Room.yMax + 0.5f), new Vector2(Room.width + 2f, 1f));
            Wall("WallBottom", new Vector2(Room.center.x, Room.yMin - 0.5f), new Vector2(Room.width + 2f, 1f));
            Wall("WallLeft", new Vector2(Room.xMin - 0.5f, Room.center.y), new Vector2(1f, Room.height + 2f));
            Wall("WallRight", new Vector2(Room.xMax + 0.5f, Room.center.y), new Vector2(1f, Room.height + 2f));

            // A composite objective is played through its steps, one object each.
            List<ObjectiveInfo> objectives = JourneyCatalog.ObjectivesFor(chapter.Id)
                .SelectMany(o => o.HasSteps ? JourneyCatalog.StepsOf(o.Id) : new[] { o })
                .ToList();
            // The row is centred on x = 0, e.g. five objects stand at -6, -3, 0, 3 and 6.
            for (int i = 0; i < objectives.Count; i++)
            {
                BuildInteractable(objectives[i], new Vector2((i - (objectives.Count - 1) / 2f) * Spacing, RowY));
            }

            InteractionPrompt(canvas, detector);
            ChoicePanel(canvas);
            HUDController hud = Hud(canvas);
            // Built last, so the fade covers the rest of the chapter's UI.
            ChapterTransitionUI transition = Fade(canvas);

            new GameObject("ChapterManager").AddComponent<ChapterManager>().Wire(ChapterData(chapter), hud, transition);
        }

        /// <summary>The chapter's data asset, made from the catalog.</summary>
        private static ChapterDataSO ChapterData(ChapterInfo chapter)
        {
            ChapterDataSO data = ScriptableObject.CreateInstance<ChapterDataSO>();
            data.chapterId = chapter.Id;
            data.displayName = chapter.Title;
            data.sceneName = chapter.SceneName;
            data.objectives = JourneyCatalog.ObjectivesFor(chapter.Id).Select(o => new ObjectiveDefinition
            {
                objectiveId = o.Id,
                description = o.Title,
                isMemoryFragment = o.Kind == ObjectiveKind.Memory,
                isOptional = o.Optional
            }).ToArray();
            data.isFinalChapter = chapter.Id == ChapterId.SecondChance;
            // The last chapter leads to the ending.
            ChapterInfo next = JourneyCatalog.GetChapter(chapter.Index + 1);
            data.nextSceneName = next != null ? next.SceneName : "Ending";
            return data;
        }

        /// <summary>The objective's story beat, made from its catalog lines (none for some).</summary>
        private static NarrativeSequenceSO Sequence(ObjectiveInfo objective)
        {
            NarrativeSequenceSO sequence = ScriptableObject.CreateInstance<NarrativeSequenceSO>();
            sequence.sequenceName = objective.SequenceName;
            sequence.lines = objective.Lines
                .Select(l => new DialogueLine { speakerName = l.Speaker, text = l.Text })
                .ToArray();
            return sequence;
        }

        private static GameObject BuildPlayer(out InteractionDetector detector)
        {
            GameObject player = new GameObject("Player");
            player.layer = PlayerLayer;
            player.transform.position = PlayerStart;
            // PlayerController2D's Awake turns gravity off and freezes rotation.
            player.AddComponent<Rigidbody2D>();
            player.AddComponent<CircleCollider2D>().radius = 0.3f;
            player.AddComponent<SpriteRenderer>();
            player.AddComponent<PlayerController2D>();
            detector = player.AddComponent<InteractionDetector>();
            detector.Configure(1 << InteractableLayer, 1 << WallLayer, InteractionRadius);
            player.AddComponent<PlayerSpriteAnimator>();
            player.AddComponent<DepthSortedCharacter>().Configure(PixelsPerUnit);
            return player;
        }

        private static void Wall(string name, Vector2 position, Vector2 size)
        {
            GameObject wall = new GameObject(name);
            wall.layer = WallLayer;
            wall.transform.position = position;
            wall.AddComponent<BoxCollider2D>().size = size;
        }

        /// <summary>
        /// One object per objective: its Interactable, its narrative or choice, its prerequisite
        /// lock, its saved state (a grey tint and a decoration once done; packed steps vanish) and a
        /// marker above it.
        /// </summary>
        private static void BuildInteractable(ObjectiveInfo objective, Vector2 position)
        {
            GameObject go = new GameObject(objective.Id);
            // Kept inactive until configured: Interactable.Awake reads startsEnabled and
            // ObjectiveMarker.Awake keeps the position it has then.
            go.SetActive(false);
            go.layer = InteractableLayer;
            go.transform.position = position;
            go.AddComponent<BoxCollider2D>().isTrigger = true;
            // Sorts by its baseline, so the player passes in front of or behind it.
            int order = WorldDepthSort.OrderForBaseline(position.y * PixelsPerUnit);
            go.AddComponent<SpriteRenderer>().sortingOrder = order;
            go.AddComponent<Interactable>().Configure(objective.Id, objective.Prompt);

            if (objective.Kind == ObjectiveKind.Decision)
            {
                ChoiceOption[] options = JourneyCatalog.Choices
                    .Select(c => new ChoiceOption { id = c.Id, label = c.Title })
                    .ToArray();
                go.AddComponent<ChoiceInteractable>().Configure(objective.Title, Sequence(objective), options);
            }
            else
            {
                go.AddComponent<NarrativeInteractable>().Configure(Sequence(objective), objective.Kind == ObjectiveKind.Memory);
            }

            if (objective.RequiresIds.Length > 0) go.AddComponent<InteractionPrerequisite>();

            // For example, "ch1_garden" saves the state "ch1_garden_done".
            string stateKey = objective.Id + "_done";
            EnvironmentStateVisual visual = go.AddComponent<EnvironmentStateVisual>();
            visual.Configure(stateKey, "", null, true, Color.gray);
            if (objective.Kind == ObjectiveKind.Step) visual.ConfigureHideSelf();

            // The marker bobs one unit above the object and is gated off by the saved state.
            GameObject marker = new GameObject("Marker");
            marker.transform.SetParent(go.transform, false);
            marker.transform.localPosition = new Vector3(0f, 1f, 0f);
            marker.AddComponent<SpriteRenderer>().sortingOrder = WorldDepthSort.MarkerOrder;
            marker.AddComponent<ObjectiveMarker>().Configure(objective.Id);
            marker.AddComponent<EnvironmentStateGate>().Configure("!" + stateKey);

            // A decoration on the object that the saved state shows (e.g. the watered garden).
            GameObject decoration = new GameObject("Decoration");
            decoration.transform.SetParent(go.transform, false);
            decoration.AddComponent<SpriteRenderer>().sortingOrder = order;
            decoration.AddComponent<EnvironmentStateGate>().Configure(stateKey);

            go.SetActive(true);
        }

        private static void NarrativePanel(Transform canvas)
        {
            Image panel = UIFactory.Panel(canvas, "NarrativePanel");
            UIFactory.Anchor(panel.rectTransform, new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(0f, 40f), new Vector2(1400f, 320f));
            UIFactory.VBox(panel.gameObject, 12f, 30);
            // Added first, so the panel's Awake finds it.
            CanvasGroup group = panel.gameObject.AddComponent<CanvasGroup>();
            TMP_Text speaker = UIFactory.Text(panel.transform, "Speaker", "", TextStyle.Title, PixelTheme.Gold);
            TMP_Text body = UIFactory.Text(panel.transform, "Body", "");
            Button next = UIFactory.MakeButton(panel.transform, "ContinueButton", "Continue", null, ButtonKind.Primary, width: 300f);
            // Added on the active panel, so Awake runs before Wire and the button gets one
            // listener.
            panel.gameObject.AddComponent<NarrativePanelUI>()
                .Wire(group, speaker, body, next, next.GetComponentInChildren<TMP_Text>());
        }

        private static void InteractionPrompt(Transform canvas, InteractionDetector detector)
        {
            RectTransform prompt = UIFactory.Rect(canvas, "InteractionPrompt");
            // Kept inactive until wired, so its Awake sees the detector and label.
            prompt.gameObject.SetActive(false);
            UIFactory.Anchor(prompt, new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(0f, 400f), new Vector2(800f, 60f));
            TMP_Text label = UIFactory.Text(prompt, "Label", "", TextStyle.Heading, null, TextAlignmentOptions.Center);
            UIFactory.Stretch(label.rectTransform);
            prompt.gameObject.AddComponent<InteractionPromptUI>().Wire(detector, label);
            prompt.gameObject.SetActive(true);
        }

        /// <summary>The choice panel, with three option buttons for the catalog's three choices.</summary>
        private static void ChoicePanel(Transform canvas)
        {
            Image panel = UIFactory.Panel(canvas, "ChoicePanel");
            UIFactory.Anchor(panel.rectTransform, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(1000f, 520f));
            UIFactory.VBox(panel.gameObject, 12f, 30);
            CanvasGroup group = panel.gameObject.AddComponent<CanvasGroup>();
            TMP_Text prompt = UIFactory.Text(panel.transform, "Prompt", "", TextStyle.Heading);
            var buttons = new List<Button>();
            var labels = new List<TMP_Text>();
            for (int i = 1; i <= 3; i++)
            {
                // Show replaces the label with the option's own.
                Button option = UIFactory.MakeButton(panel.transform, "Option" + i, "Option " + i, null);
                buttons.Add(option);
                labels.Add(option.GetComponentInChildren<TMP_Text>());
            }
            panel.gameObject.AddComponent<ChoiceUI>().Wire(group, prompt, buttons, labels);
        }

        private static HUDController Hud(Transform canvas)
        {
            RectTransform root = UIFactory.Rect(canvas, "HUD");
            UIFactory.Anchor(root, new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(40f, -40f), new Vector2(800f, 200f));
            UIFactory.VBox(root.gameObject, 8f);
            HUDController hud = root.gameObject.AddComponent<HUDController>();
            hud.Wire(UIFactory.Text(root, "ChapterTitle", "", TextStyle.Heading),
                UIFactory.Text(root, "Objectives", "", TextStyle.BodySmall));
            return hud;
        }

        private static ChapterTransitionUI Fade(Transform canvas)
        {
            Image fade = UIFactory.Solid(canvas, "Fade", Color.black);
            UIFactory.Stretch(fade.rectTransform);
            ChapterTransitionUI transition = fade.gameObject.AddComponent<ChapterTransitionUI>();
            transition.Wire(fade.gameObject.AddComponent<CanvasGroup>());
            return transition;
        }

        // ----- ending -----

        private static void BuildEnding()
        {
            MakeCamera();
            RectTransform canvas = MakeCanvas("Ending");

            // EndingUI fades these three children in by name.
            Image titlePanel = UIFactory.Panel(canvas, "TitlePanel");
            UIFactory.Anchor(titlePanel.rectTransform, new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0f, -80f), new Vector2(1200f, 160f));
            UIFactory.Stretch(UIFactory.Text(titlePanel.transform, "Title", "Lucille's Journey", TextStyle.Title, PixelTheme.Gold, TextAlignmentOptions.Center).rectTransform, 30f);

            Image messagePanel = UIFactory.Panel(canvas, "MessagePanel");
            UIFactory.Anchor(messagePanel.rectTransform, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0f, 60f), new Vector2(1400f, 300f));
            TMP_Text summary = UIFactory.Text(messagePanel.transform, "Summary", "", TextStyle.Body, null, TextAlignmentOptions.Center);
            UIFactory.Stretch(summary.rectTransform, 30f);

            RectTransform column = UIFactory.Rect(canvas, "ButtonColumn");
            UIFactory.Anchor(column, new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(0f, 80f), new Vector2(480f, 200f));
            UIFactory.VBox(column.gameObject, 12f, align: TextAnchor.LowerCenter);
            Button mainMenu = UIFactory.MakeButton(column, "MainMenuButton", "Main Menu", null, ButtonKind.Primary);
            Button quit = UIFactory.MakeButton(column, "QuitButton", "Quit", null);

            canvas.gameObject.AddComponent<EndingUI>().Wire(summary, mainMenu, quit);
        }

        // ----- shared pieces -----

        /// <summary>An orthographic camera tagged MainCamera, with the scene's AudioListener.</summary>
        private static Camera MakeCamera()
        {
            GameObject go = new GameObject("Main Camera");
            go.tag = "MainCamera";
            go.transform.position = new Vector3(0f, 0f, -10f);
            Camera camera = go.AddComponent<Camera>();
            camera.orthographic = true;
            go.AddComponent<AudioListener>();
            return camera;
        }

        /// <summary>A screen-space overlay canvas scaled from 1920x1080.</summary>
        private static RectTransform MakeCanvas(string name)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            CanvasScaler scaler = go.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            go.AddComponent<GraphicRaycaster>();
            return (RectTransform)go.transform;
        }

        /// <summary>A centred framed panel whose children stack from the top.</summary>
        private static RectTransform Window(Transform canvas, string name)
        {
            RectTransform panel = UIFactory.Panel(canvas, name, raycast: true).rectTransform;
            UIFactory.Anchor(panel, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(1000f, 600f));
            UIFactory.VBox(panel.gameObject, 12f, 30);
            return panel;
        }
    }
}
