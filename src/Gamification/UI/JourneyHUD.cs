/*
 * Drives the always-present HUD: the current chapter's name, its next main objective with step
 * progress and hint, a count of optional discoveries left, and shortcut buttons that open hub tabs
 * or the pause menu. Create builds everything hidden, Refresh fills the text from the catalog and
 * JourneyStats, and Tick eases the HUD's opacity toward visible or hidden on each call.
 * JourneyScreen supplies the common base for full-screen panels. Its Create wraps a subclass's
 * Build in a stretched, hidden root with a CanvasGroup, Focus moves controller focus to the
 * default control, and BuildFrame and AddHint build shared layout pieces.
 */
using LucillesJourney.Core;
using LucillesJourney.Narrative;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LucillesJourney.Gamification.UI
{
    /// <summary>The ever-present panel: which chapter the player is in, what to do now,
    /// and the shortcuts. It lives for the whole game.</summary>
    public class JourneyHUD
    {
        /// <summary>
        /// Pixel scale for the shortcut buttons: 44 * S = 132 and 64 * S = 192 for widths, and 18 *
        /// S = 54 for the second size.
        /// </summary>
        private const int S = 3;

        private JourneyUI    ui;
        private CanvasGroup  group;
        private TMP_Text     chapterLabel;
        private TMP_Text     objectiveLabel;
        private TMP_Text     hintLabel;
        private TMP_Text     optionalLabel;
        private Image        objectiveIcon;
        private GameObject   hintRow;
        private GameObject   optionalRow;

        /// <summary>
        /// Must run before Refresh or Tick, which both use the labels and the group it creates.
        /// </summary>
        public void Create(JourneyUI owner, Transform parent)
        {
            ui = owner;
            var root = UIFactory.Rect(parent, "HUD");
            UIFactory.Stretch(root, 0);

            group = root.gameObject.AddComponent<CanvasGroup>();
            // Starts fully transparent and lets clicks pass through; Tick fades it in once it is
            // allowed to show.
            group.alpha = 0;
            group.blocksRaycasts = false;

            BuildObjectivePanel(root);
            BuildShortcuts(root);
        }

        // ------------------------------------------------------------------ builders

        private void BuildObjectivePanel(RectTransform root)
        {
            var panel = UIFactory.Panel(root, "ObjectivePanel", "ui_panel", null, false);
            UIFactory.Anchor(panel.rectTransform, new Vector2(0, 1), new Vector2(0, 1),
                             new Vector2(32, -32), new Vector2(820, 0));
            // ClampSize gets the 820-wide design size with height clamping off, so the panel's
            // height still comes from its content through FitHeight.
            var clamp = panel.gameObject.AddComponent<ClampSize>();
            clamp.Design = new Vector2(820, 0);
            clamp.Margin = 250;
            clamp.ClampHeight = false;
            UIFactory.VBox(panel.gameObject, spacing: 9, padding: 18, align: TextAnchor.UpperLeft, expandWidth: true);
            UIFactory.FitHeight(panel.gameObject);

            chapterLabel = UIFactory.Text(panel.transform, "Chapter", "", TextStyle.Label, PixelTheme.Gold, TextAlignmentOptions.TopLeft);

            // a divider rule under the chapter name
            var rule = UIFactory.Solid(panel.transform, "Divider", PixelTheme.Tan);
            UIFactory.Size(rule.gameObject, minHeight: 3);

            var row = UIFactory.Rect(panel.transform, "ObjectiveRow");
            UIFactory.HBox(row.gameObject, 9, align: TextAnchor.UpperLeft, expandWidth: false, expandHeight: false);

            objectiveIcon = UIFactory.Icon(row, "Icon", "icon_objective", scale: 3);
            var texts = UIFactory.Rect(row, "Texts");
            UIFactory.VBox(texts.gameObject, spacing: 0, align: TextAnchor.UpperLeft, expandWidth: true);
            UIFactory.Size(texts.gameObject, flexWidth: 1);

            objectiveLabel = UIFactory.Text(texts, "Objective", "", TextStyle.Body, PixelTheme.Cream, TextAlignmentOptions.TopLeft);
            hintLabel      = UIFactory.Text(texts, "Hint", "", TextStyle.Meta, PixelTheme.Sand, TextAlignmentOptions.TopLeft);
            // The hint label is itself the toggled row, so hiding it takes the line out of the
            // vertical layout.
            hintRow        = hintLabel.gameObject;

            var optRow = UIFactory.Rect(panel.transform, "OptionalRow");
            UIFactory.HBox(optRow.gameObject, 6, align: TextAnchor.MiddleLeft, expandWidth: false, expandHeight: false);
            UIFactory.Icon(optRow, "Icon", "icon_optional", scale: 2);
            optionalLabel = UIFactory.Text(optRow, "Optional", "", TextStyle.Meta, PixelTheme.Muted, TextAlignmentOptions.MidlineLeft);
            optionalRow = optRow.gameObject;
        }

        private void BuildShortcuts(RectTransform root)
        {
            var row = UIFactory.Rect(root, "Shortcuts");
            UIFactory.Anchor(row, new Vector2(1, 1), new Vector2(1, 1), new Vector2(-32, -32), new Vector2(0, 60));
            UIFactory.HBox(row.gameObject, 9, align: TextAnchor.UpperRight, expandWidth: false, expandHeight: true);
            UIFactory.FitHeight(row.gameObject);
            // FitHeight leaves a ContentSizeFitter on the row; also setting its horizontal mode
            // makes the row exactly as wide as its buttons.
            row.gameObject.GetComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.PreferredSize;

            // The letters are only labels; this class wires clicks to JourneyUI and handles no
            // keys.
            UIFactory.MakeButton(row, "JournalButton", "J", () => ui.OpenHub(HubTab.Quests),
                                 ButtonKind.Secondary, IconKeys.Scroll, 44 * S, 18 * S);
            UIFactory.MakeButton(row, "AlbumButton", "M", () => ui.OpenHub(HubTab.Memories),
                                 ButtonKind.Secondary, IconKeys.Album, 44 * S, 18 * S);
            UIFactory.MakeButton(row, "PauseButton", "Esc", () => ui.OpenPause(),
                                 ButtonKind.Secondary, "icon_pause", 64 * S, 18 * S);
        }

        // ------------------------------------------------------------------

        public void Refresh()
        {
            var chapter = JourneyCatalog.GetChapter(GameManager.Instance.CurrentChapterId);
            // With no catalog chapter for the current id, the panel keeps whatever it last showed.
            if (chapter == null) return;

            chapterLabel.text = chapter.Title;

            var objective = JourneyStats.NextMainObjective(chapter.Id);
            // A null objective means no main objective is left, so a check icon and a completion
            // line take its place.
            if (objective == null)
            {
                objectiveLabel.text = "This chapter's tasks are complete.";
                hintLabel.text = "";
                hintRow.SetActive(false);
                objectiveIcon.sprite = PixelTheme.Sprite(IconKeys.Check);
            }
            else
            {
                var (done, total) = JourneyStats.StepProgress(objective);
                // An objective with 1 of 3 steps done reads "Title (1/3)"; when total is 0, only
                // the title is shown.
                objectiveLabel.text = total > 0 ? $"{objective.Title} ({done}/{total})" : objective.Title;
                hintLabel.text = objective.Hint;
                // A null or empty hint hides the hint line.
                hintRow.SetActive(!string.IsNullOrEmpty(objective.Hint));
                objectiveIcon.sprite = PixelTheme.Sprite("icon_objective");
            }

            // With 3 left, the text reads "3 optional discoveries here", and with 1 it uses the
            // singular. At 0 the row is hidden, so its text is never seen.
            int optional = JourneyStats.GetChapter(chapter.Id).OptionalRemaining;
            optionalRow.SetActive(optional > 0);
            optionalLabel.text = optional == 1 ? "1 optional discovery here" : $"{optional} optional discoveries here";
        }

        /// <summary>Fades the panel out whenever something else is on screen or a scene has
        /// no journey of its own.</summary>
        public void Tick()
        {
            // ChapterId.None marks a scene outside the journey, where the HUD stays hidden.
            bool hasJourney  = GameManager.Instance.CurrentChapterId != ChapterId.None;
            bool storyOn     = NarrativePanelUI.Instance != null && NarrativePanelUI.Instance.IsShowing;
            bool show        = hasJourney && !ui.IsAnyScreenOpen && !storyOn && !ui.IsLegacyChoiceVisible;

            float target = show ? 1 : 0;
            // At speed 6, a full fade takes about a sixth of a second; 100 makes it close to
            // instant for reduced motion.
            float speed  = SettingsManager.ReducedMotion ? 100 : 6;
            // Unscaled time keeps the fade moving even when timeScale is 0.
            group.alpha  = Mathf.MoveTowards(group.alpha, target, Time.unscaledDeltaTime * speed);
            // Input switches at once, while alpha is still catching up to its target.
            group.blocksRaycasts = show;
            group.interactable   = show;
        }
    }

    // ---------------------------------------------------------------------
    // Shared machinery
    // ---------------------------------------------------------------------

    /// <summary>A full-screen panel owned by <see cref="JourneyUI"/>. Screens are built on
    /// demand and simply hidden afterwards, so state survives between opens.</summary>
    public abstract class JourneyScreen
    {
        protected JourneyUI Ui { get; private set; }
        public  GameObject  Root  { get; private set; }
        public  CanvasGroup Group { get; private set; }

        /// <summary>Screens the player must act on instead of closing return false.</summary>
        public virtual bool CanDismiss => true;

        /// <summary>
        /// Ui, Root and Group are set before Build runs, so Build overrides can already use them;
        /// the root object is named after the concrete screen type.
        /// </summary>
        public void Create(JourneyUI owner, Transform parent)
        {
            Ui = owner;
            var root = UIFactory.Rect(parent, GetType().Name);
            UIFactory.Stretch(root, 0);
            Root = root.gameObject;
            Group = Root.AddComponent<CanvasGroup>();
            Build(root);
            // Screens are left hidden after building; showing them is up to the owner.
            Root.SetActive(false);
        }

        protected abstract void Build(RectTransform root);
        protected abstract Selectable DefaultSelection { get; }

        /// <summary>Called each time the screen is shown.</summary>
        public virtual void OnOpen() { }

        /// <summary>Rebuild anything that depends on game state.</summary>
        public virtual void Refresh() { }

        /// <summary>Escape handling; return true if the screen consumed it.</summary>
        public virtual bool HandleBack() => false;

        /// <summary>Puts keyboard/gamepad focus on the screen's first control.</summary>
        public void Focus()
        {
            var es = EventSystem.current;
            if (es == null) return;
            var target = DefaultSelection;
            // Clearing first means focus never stays on an old control when the default one is
            // null, inactive or not interactable.
            es.SetSelectedGameObject(null);
            if (target != null && target.gameObject.activeInHierarchy && target.IsInteractable())
                es.SetSelectedGameObject(target.gameObject);
        }

        // ------------------------------------------------------------------

        /// <summary>A centred parchment frame with a title bar; returns the body content.</summary>
        protected RectTransform BuildFrame(RectTransform root, string title, string iconName, Vector2 size, out RectTransform titleRow)
        {
            var frame = UIFactory.Panel(root, "Frame", "ui_panel", null, true);
            UIFactory.Anchor(frame.rectTransform, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, size);
            // ClampSize is given the requested size as its design size.
            frame.gameObject.AddComponent<ClampSize>().Design = size;

            UIFactory.VBox(frame.gameObject, spacing: 15, padding: 24, align: TextAnchor.UpperLeft, expandWidth: true);

            titleRow = UIFactory.Rect(frame.transform, "TitleRow");
            // Title bar is at least 20 * S = 60 units tall.
            UIFactory.Size(titleRow.gameObject, minHeight: 20 * UIFactory.S);
            UIFactory.HBox(titleRow.gameObject, 12, align: TextAnchor.MiddleLeft, expandWidth: false, expandHeight: true);
            if (!string.IsNullOrEmpty(iconName))
                UIFactory.Icon(titleRow, "Icon", iconName, scale: 3);
            var t = UIFactory.Text(titleRow, "Title", title, TextStyle.Heading, PixelTheme.Gold, TextAlignmentOptions.MidlineLeft);
            UIFactory.Size(t.gameObject, flexWidth: 1);

            var rule = UIFactory.Solid(frame.transform, "Divider", PixelTheme.Tan);
            UIFactory.Size(rule.gameObject, minHeight: 3);

            // The body takes the remaining flexible space under the divider, and callers fill it
            // with their own content.
            var body = UIFactory.Rect(frame.transform, "Body");
            UIFactory.Size(body.gameObject, flexWidth: 1, flexHeight: 1);
            return body;
        }

        protected static TMP_Text AddHint(Transform parent, string text)
        {
            var t = UIFactory.Text(parent, "Hint", text, TextStyle.Meta, PixelTheme.Sand, TextAlignmentOptions.MidlineLeft);
            // Hint line is at least 12 * S = 36 units tall.
            UIFactory.Size(t.gameObject, minHeight: 12 * UIFactory.S);
            return t;
        }
    }
}
