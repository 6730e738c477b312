/*
 * Shows overall game progress as a summary panel above a map of chapter cards. Build creates the
 * summary (story, exploration and status blocks) and an empty scroll view. Refresh fills the
 * summary from JourneyStats and the final choice from JourneyCatalog. It then discards and
 * rebuilds the whole card grid. The grid reads chapters in the order JourneyStats.AllChapters
 * gives them: two rows of three, with a dotted connector between neighbours in a row. BuildCard
 * styles each card by its ChapterState, taking label, icon and colour from StateStyle.
 */
using System.Linq;
using LucillesJourney.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LucillesJourney.Gamification.UI
{
    /// <summary>
    /// The Journey tab body: how far along the game is, and where every chapter
    /// stands, laid out as a map.
    /// </summary>
    /// <remarks>
    /// The summary shows story and exploration progress as two bars, plus the
    /// chapter count and the final decision. The six chapters wrap as a two by
    /// three grid with dotted path connectors between them in their order.
    /// </remarks>
    public class JourneyPage : HubPage
    {
        public override HubTab Tab => HubTab.Journey;
        /// <summary>
        /// No card is chosen as the starting focus; the cards are made focusable in BuildCard but
        /// none is returned here.
        /// </summary>
        public override Selectable DefaultSelection => null;

        private PixelBar storyBar;
        private PixelBar exploreBar;
        private TMP_Text storyLabel;
        private TMP_Text exploreLabel;
        private TMP_Text decisionLabel;
        private TMP_Text statusLabel;
        private RectTransform cardsHost;

        protected override void Build(RectTransform root)
        {
            UIFactory.VBox(root.gameObject, 9f, 0, TextAnchor.UpperLeft, true, false);

            var summary = UIFactory.Panel(root, "Summary", PixelTheme.SlotOpen);
            UIFactory.HBox(summary.gameObject, 18f, 12, TextAnchor.MiddleLeft, true, false);
            UIFactory.Size(summary.gameObject, -1f, -1f, -1f, -1f, -1f, 156f);

            var story = UIFactory.Rect(summary.transform, "Story");
            UIFactory.VBox(story.gameObject, 3f, 0, TextAnchor.UpperLeft, true, false);
            UIFactory.Size(story.gameObject, flexWidth: 1f);
            storyLabel = UIFactory.Text(story, "Label", "", TextStyle.BodySmall, PixelTheme.DeepBrown,
                TextAlignmentOptions.TopLeft);
            storyBar = UIFactory.Bar(story, "Bar", PixelTheme.Orange, 24f);

            var explore = UIFactory.Rect(summary.transform, "Explore");
            UIFactory.VBox(explore.gameObject, 3f, 0, TextAnchor.UpperLeft, true, false);
            UIFactory.Size(explore.gameObject, flexWidth: 1f);
            exploreLabel = UIFactory.Text(explore, "Label", "", TextStyle.BodySmall, PixelTheme.DeepBrown,
                TextAlignmentOptions.TopLeft);
            exploreBar = UIFactory.Bar(explore, "Bar", PixelTheme.Blue, 24f);

            var status = UIFactory.Rect(summary.transform, "Status");
            UIFactory.VBox(status.gameObject, 3f, 0, TextAnchor.MiddleLeft, true, false);
            UIFactory.Size(status.gameObject, 420f);
            statusLabel = UIFactory.Text(status, "Journey", "", TextStyle.BodySmall, PixelTheme.DeepBrown,
                TextAlignmentOptions.TopLeft);
            decisionLabel = UIFactory.Text(status, "Decision", "", TextStyle.BodySmall, PixelTheme.MidBrown,
                TextAlignmentOptions.TopLeft);

            cardsHost = UIFactory.ScrollView(root, "Cards", out _);
            UIFactory.VBox(cardsHost.gameObject, 9f, 6, TextAnchor.UpperLeft, true, false);
            UIFactory.FitHeight(cardsHost.gameObject);
        }

        public override void Refresh()
        {
            // cardsHost is only assigned in Build, so this skips refreshes that come before the
            // page is built.
            if (cardsHost == null)
            {
                return;
            }

            // For example, 4 of 10 main steps reads "Story: 4/10 main (…)", with the bracket
            // filled by JourneyStats.Percent of StoryProgress.
            storyLabel.text = string.Format("Story: {0}/{1} main ({2})", JourneyStats.MainDone,
                JourneyStats.MainTotal, JourneyStats.Percent(JourneyStats.StoryProgress));
            storyBar.SetValue(JourneyStats.StoryProgress, true);

            exploreLabel.text = string.Format("Exploring: {0}/{1} optional ({2})", JourneyStats.OptionalDone,
                JourneyStats.OptionalTotal, JourneyStats.Percent(JourneyStats.ExplorationProgress));
            exploreBar.SetValue(JourneyStats.ExplorationProgress, true);

            // Once the journey counts as complete, this line replaces the chapter count rather
            // than adding to it.
            statusLabel.text = JourneyStats.IsJourneyComplete
                ? "Journey complete"
                : string.Format("Chapters: {0} of {1}", JourneyStats.ChaptersCompleted, JourneyStats.ChaptersTotal);

            // When GetChoice yields null for the stored id, the label reports that no decision has
            // been made.
            var choice = JourneyCatalog.GetChoice(GameManager.Instance.FinalChoiceId);
            decisionLabel.text = choice != null ? "Decision: " + choice.Title : "Decision: not yet made";

            // The cards are rebuilt from scratch on every Refresh, so a card never carries state
            // from an earlier refresh.
            UIFactory.ClearChildren(cardsHost);

            // Materialised as a list for index access. The grid reads exactly indexes 0 to 5, so
            // it needs at least six chapters, and any beyond the sixth are not shown.
            var all = JourneyStats.AllChapters().ToList();
            for (int r = 0; r < 2; r++)
            {
                var row = UIFactory.Rect(cardsHost, "Row" + r);
                UIFactory.Size(row.gameObject, -1f, -1f, 1f, -1f, -1f, 468f);
                UIFactory.HBox(row.gameObject, 0f, 0, TextAnchor.MiddleCenter, false, true);

                for (int c = 0; c < 3; c++)
                {
                    // Index r*3+c walks chapters in order; for example r=1, c=0 gives all[3], the
                    // fourth chapter, which opens the second row.
                    BuildCard(row, all[r * 3 + c]);
                    // Connectors go only between cards, so each row is card, connector, card,
                    // connector, card. Nothing links the end of the first row to the start of the
                    // second.
                    if (c < 2)
                    {
                        BuildConnector(row);
                    }
                }
            }
        }

        /// <summary>The dotted path between consecutive chapters in the same journey row.</summary>
        private static void BuildConnector(RectTransform row)
        {
            // A fixed-width holder keeps each gap between cards the same. It holds a single
            // centred strip of three path-dot icons.
            var holder = UIFactory.Rect(row, "Connector");
            UIFactory.Size(holder.gameObject, 66f);
            UIFactory.VBox(holder.gameObject, 0f, 0, TextAnchor.MiddleCenter, false, false);

            var top = UIFactory.Rect(holder, "Dots");
            UIFactory.HBox(top.gameObject, 6f, 0, TextAnchor.MiddleCenter, false, false);
            for (int i = 0; i < 3; i++)
            {
                UIFactory.Icon(top, "Dot", "ui_path_dot", 2);
            }
        }

        private void BuildCard(RectTransform row, ChapterProgress p)
        {
            // Locked drives the card background, the thumbnail tint, the text colours, the
            // description text and whether the progress bars appear.
            bool locked = p.State == ChapterState.Locked;
            var card = UIFactory.Panel(row, p.Info.ShortTitle,
                locked ? "ui_slot" : PixelTheme.SlotOpen);
            // The cards are a read-only map: focusable, but not buttons.
            UIFactory.MakeFocusable(card);
            UIFactory.Size(card.gameObject, 354f, -1f, 1f, 1f, 120f, -1f);
            UIFactory.VBox(card.gameObject, 6f, 9, TextAnchor.UpperCenter, true, false);

            var thumb = UIFactory.Icon(card.transform, "Thumb", p.Info.ThumbnailKey, 2);
            if (locked)
            {
                // Locked thumbnails are darkened to a near-black silhouette so the chapter art is
                // hidden until reached.
                thumb.color = new Color(0.1f, 0.1f, 0.12f, 1f);
            }

            var titleRow = UIFactory.Rect(card.transform, "TitleRow");
            UIFactory.HBox(titleRow.gameObject, 6f, 0, TextAnchor.MiddleCenter, false, false);
            // Only the current chapter gets a marker icon before its title.
            if (p.IsCurrent)
            {
                UIFactory.Icon(titleRow, "Here", "icon_objective", 2);
            }
            // Index is zero-based and shown one-based: Index 0 reads "1. " followed by the short
            // title.
            var title = UIFactory.Text(titleRow, "Title", string.Format("{0}. {1}", p.Info.Index + 1, p.Info.ShortTitle),
                TextStyle.Body, locked ? PixelTheme.Muted : PixelTheme.DeepBrown, TextAlignmentOptions.Center);
            UIFactory.Size(title.gameObject, flexWidth: 1f);

            var (stateText, iconKey, stateColor) = StateStyle(p.State);
            var stateRow = UIFactory.Rect(card.transform, "State");
            UIFactory.HBox(stateRow.gameObject, 6f, 0, TextAnchor.MiddleCenter, false, false);
            UIFactory.Icon(stateRow, "Icon", iconKey, 2);
            UIFactory.Text(stateRow, "Label", stateText, TextStyle.BodySmall, stateColor,
                TextAlignmentOptions.Center);

            var desc = UIFactory.Text(card.transform, "Description",
                locked ? "Not reached yet." : p.Info.Description, TextStyle.Meta,
                locked ? PixelTheme.Muted : PixelTheme.MidBrown, TextAlignmentOptions.Top);
            UIFactory.Size(desc.gameObject, flexWidth: 1f);

            // A flexible spacer pushes the bars toward the bottom of the card.
            UIFactory.Spacer(card.transform, 0f, 1f);

            // Only unlocked cards get progress labels and bars; locked cards end at the spacer.
            if (!locked)
            {
                var sl = UIFactory.Text(card.transform, "StoryLabel",
                    string.Format("Story {0}/{1}", p.RequiredDone, p.RequiredTotal), TextStyle.Meta,
                    PixelTheme.DeepBrown, TextAlignmentOptions.TopLeft);
                UIFactory.Size(sl.gameObject, -1f, 27f);
                UIFactory.Bar(card.transform, "StoryBar", PixelTheme.Orange, 24f)
                    .SetValue(p.Story, false);

                var el = UIFactory.Text(card.transform, "ExploreLabel",
                    string.Format("Optional {0}/{1}", p.OptionalDone, p.OptionalTotal), TextStyle.Meta,
                    PixelTheme.DeepBrown, TextAlignmentOptions.TopLeft);
                UIFactory.Size(el.gameObject, -1f, 27f);
                UIFactory.Bar(card.transform, "ExploreBar", PixelTheme.Blue, 24f)
                    .SetValue(p.Exploration, false);
            }
        }

        /// <summary>
        /// Maps a chapter state to its label, icon key and colour. Any state not named in a case
        /// falls to the default and is styled as fully explored.
        /// </summary>
        private static (string text, string icon, Color color) StateStyle(ChapterState state)
        {
            switch (state)
            {
                case ChapterState.Locked:
                    return ("Locked", "icon_lock", PixelTheme.Muted);
                case ChapterState.Available:
                    return ("Available", "icon_objective", PixelTheme.Hex("3E5A6E"));
                case ChapterState.InProgress:
                    return ("In progress", "icon_objective", PixelTheme.Hex("8A5A2B"));
                case ChapterState.Completed:
                    return ("Completed", IconKeys.Check, PixelTheme.Hex("3F6B45"));
                default:
                    return ("Fully explored", "icon_star", PixelTheme.Hex("8A6A12"));
            }
        }
    }
}
