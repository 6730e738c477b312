/*
 * Shows one chapter's objectives on a hub page, with arrow buttons to move between the chapters
 * the player can reach. Build lays out the header (previous button, chapter title, next button), a
 * summary line and a scrollable list. OnShow picks which chapter to show, and Step moves it. The
 * chapter field is the state they share: Step and OnShow set it, and Refresh clamps it to the
 * reachable range before reading it. Each Refresh clears the list and rebuilds three sections:
 * unfinished main objectives, unfinished optional objectives, and completed objectives.
 */
using System.Collections.Generic;
using System.Linq;
using LucillesJourney.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LucillesJourney.Gamification.UI
{
    public class QuestsPage : HubPage
    {
        /// <summary>
        /// Chapter being displayed, used as an index through int casts; Step and Refresh keep it
        /// between 0 and Highest().
        /// </summary>
        private ChapterId chapter;
        private TMP_Text chapterLabel;
        private TMP_Text summaryLabel;
        private Button prev;
        private Button next;
        private RectTransform content;

        public override HubTab Tab { get { return HubTab.Quests; } }
        /// <summary>
        /// Focus goes to the next button while it can be pressed; on the last reachable chapter it
        /// falls back to the previous button.
        /// </summary>
        public override Selectable DefaultSelection { get { return next != null && next.interactable ? next : prev; } }

        protected override void Build(RectTransform root)
        {
            // The root stacks the header, the summary and the list vertically, 9 units apart.
            UIFactory.VBox(root.gameObject, 9f, 0, TextAnchor.UpperLeft, true, false);

            RectTransform nav = UIFactory.Rect(root, "Header");
            UIFactory.Size(nav.gameObject, -1f, 60f);
            UIFactory.HBox(nav.gameObject, 9f, 0, TextAnchor.MiddleLeft, false, true);
            // The arrow buttons only move the chapter by one; Step does the clamping.
            prev = UIFactory.MakeButton(nav, "Prev", null, () => Step(-1), ButtonKind.Secondary, IconKeys.ArrowLeft, 78f, 60f, TextAlignmentOptions.Center);
            chapterLabel = UIFactory.Text(nav, "Chapter", string.Empty, TextStyle.Body, PixelTheme.Cream, TextAlignmentOptions.Midline);
            UIFactory.Size(chapterLabel.gameObject, flexWidth: 1f);
            next = UIFactory.MakeButton(nav, "Next", null, () => Step(+1), ButtonKind.Secondary, IconKeys.ArrowRight, 78f, 60f, TextAlignmentOptions.Center);

            summaryLabel = UIFactory.Text(root, "Summary", string.Empty, TextStyle.Meta, PixelTheme.Sand, TextAlignmentOptions.Midline);
            UIFactory.Size(summaryLabel.gameObject, -1f, 36f);

            // The scroll view's own out value is discarded; only its content rect is kept, and
            // rows are added to it.
            content = UIFactory.ScrollView(root, "List", out _);
            UIFactory.VBox(content.gameObject, 9f, 6, TextAnchor.UpperLeft, true, false);
            // Lets the content grow with its rows so the scroll view can scroll through them.
            UIFactory.FitHeight(content.gameObject);
        }

        public override void OnShow()
        {
            ChapterId current = GameManager.Instance.CurrentChapterId;
            // With no current chapter, it falls back to the highest unlocked index, clamped to
            // 0..5. For example, an index of 7 gives chapter 5.
            chapter = current != ChapterId.None ? current : (ChapterId)Mathf.Clamp(GameManager.Instance.HighestUnlockedChapterIndex, 0, 5);
        }

        private void Step(int direction)
        {
            int highest = Highest();
            // Clamped to the reachable range. From chapter 2 with highest 2, a step of +1 stays on
            // 2; from chapter 0, a step of -1 stays on 0.
            int target = Mathf.Clamp((int)chapter + direction, 0, highest);
            chapter = (ChapterId)target;
            Refresh();
        }

        /// <summary>
        /// The reachable limit is the larger of the highest unlocked index and the current chapter,
        /// clamped to 0..5. For example, unlocked 1 and current 3 give 3.
        /// </summary>
        private static int Highest()
        {
            int reachable = GameManager.Instance.HighestUnlockedChapterIndex;
            if (GameManager.Instance.CurrentChapterId != ChapterId.None)
            {
                reachable = Mathf.Max(reachable, (int)GameManager.Instance.CurrentChapterId);
            }
            return Mathf.Clamp(reachable, 0, 5);
        }

        public override void Refresh()
        {
            // Pulls the chapter back down if it lies past the reachable range, so the page never
            // shows a chapter the player cannot navigate to.
            if ((int)chapter > Highest()) { chapter = (ChapterId)Highest(); }

            ChapterInfo info = JourneyCatalog.GetChapter(chapter);
            ChapterProgress progress = JourneyStats.GetChapter(chapter);
            chapterLabel.text = info.Title;
            summaryLabel.text = string.Format("Main {0}/{1}   Optional {2}/{3}", progress.RequiredDone, progress.RequiredTotal, progress.OptionalDone, progress.OptionalTotal);

            // The buttons are disabled at each end of the range, which also decides
            // DefaultSelection.
            prev.interactable = (int)chapter > 0;
            next.interactable = (int)chapter < Highest();

            // Rows are recreated on every refresh, so the old ones must be removed first or they
            // would pile up.
            UIFactory.ClearChildren(content);

            List<ObjectiveInfo> all = JourneyCatalog.ObjectivesFor(chapter).ToList();
            // A finished objective goes only to the Completed list, whether it is optional or not,
            // so no objective appears twice.
            List<ObjectiveInfo> required = all.Where(o => !o.Optional && !JourneyStats.IsObjectiveDone(o)).ToList();
            List<ObjectiveInfo> optional = all.Where(o => o.Optional && !JourneyStats.IsObjectiveDone(o)).ToList();
            List<ObjectiveInfo> done = all.Where(JourneyStats.IsObjectiveDone).ToList();

            Section("Main objectives", required, "All main objectives are complete.");
            Section("Optional", optional, "No optional discoveries left here.");
            Section("Completed", done, "Nothing completed yet.");
        }

        private void Section(string heading, List<ObjectiveInfo> items, string emptyText)
        {
            // Each heading is added even when its section is empty, followed by the placeholder
            // text.
            UIFactory.Size(UIFactory.Text(content, heading + "Heading", heading, TextStyle.Label, PixelTheme.Gold, TextAlignmentOptions.TopLeft).gameObject, -1f, 36f);
            if (items.Count == 0)
            {
                TextMeshProUGUI empty = UIFactory.Text(content, "Empty", emptyText, TextStyle.BodySmall, PixelTheme.Muted, TextAlignmentOptions.TopLeft);
                UIFactory.Size(empty.gameObject, flexWidth: 1f);
                return;
            }
            foreach (ObjectiveInfo o in items)
            {
                ObjectiveRow(o);
            }
        }

        private void ObjectiveRow(ObjectiveInfo o)
        {
            bool complete = JourneyStats.IsObjectiveDone(o);
            // Completeness is checked again here so rows in the Completed section get a tint at
            // 0.72 alpha and lighter ink.
            Image card = UIFactory.Panel(content, o.Id, PixelTheme.SlotOpen, complete ? new Color(1f, 1f, 1f, 0.72f) : Color.white, false);
            UIFactory.MakeFocusable(card);
            UIFactory.HBox(card.gameObject, 12f, 12, TextAnchor.UpperLeft, false, false);

            UIFactory.Icon(card.transform, "State", complete ? IconKeys.Check : "icon_box", 3, null);

            RectTransform column = UIFactory.Rect(card.transform, "Texts");
            UIFactory.VBox(column.gameObject, 0f, 0, TextAnchor.UpperLeft, true, false);
            UIFactory.Size(column.gameObject, flexWidth: 1f);

            Color ink = complete ? PixelTheme.MidBrown : PixelTheme.DeepBrown;
            UIFactory.Text(column, "Title", o.Title, TextStyle.Body, ink, TextAlignmentOptions.TopLeft);

            // Objectives with steps show a step count and one line per step. A hint appears only
            // on an unfinished objective that has no steps.
            if (o.HasSteps)
            {
                (int doneSteps, int totalSteps) = JourneyStats.StepProgress(o);
                UIFactory.Text(column, "StepCount", string.Format("{0} of {1} steps", doneSteps, totalSteps), TextStyle.Meta, PixelTheme.MidBrown, TextAlignmentOptions.TopLeft);
                foreach (string stepId in o.StepIds)
                {
                    // A step id the catalog cannot resolve is skipped and gets no line.
                    if (!JourneyCatalog.TryGetObjective(stepId, out ObjectiveInfo step)) { continue; }
                    // Each step's state is read by id from GameManager rather than through
                    // JourneyStats.
                    bool stepDone = GameManager.Instance.IsObjectiveComplete(stepId);
                    RectTransform line = UIFactory.Rect(column, "Step");
                    UIFactory.HBox(line.gameObject, 6f, 0, TextAnchor.MiddleLeft, false, false);
                    UIFactory.Icon(line, "State", stepDone ? IconKeys.Check : "icon_box", 2, null);
                    UIFactory.Text(line, "Label", step.Title, TextStyle.BodySmall, stepDone ? PixelTheme.MidBrown : PixelTheme.DeepBrown, TextAlignmentOptions.MidlineLeft);
                }
            }
            else if (!complete && !string.IsNullOrEmpty(o.Hint))
            {
                UIFactory.Text(column, "Hint", o.Hint, TextStyle.Meta, PixelTheme.MidBrown, TextAlignmentOptions.TopLeft);
            }

            if (o.Optional)
            {
                // The tag goes on the card itself, to the right of the text column, at a fixed
                // width of 156.
                TextMeshProUGUI tag = UIFactory.Text(card.transform, "Tag", "Optional", TextStyle.Meta, PixelTheme.Hex("3E5A6E"), TextAlignmentOptions.TopRight);
                UIFactory.Size(tag.gameObject, 156f);
            }
        }
    }
}
