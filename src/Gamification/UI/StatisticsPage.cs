/*
 * Lists journey statistics in a scroll view, one labelled row per figure, and most rows carry a
 * progress bar. Build creates the host container once. Each Refresh clears it and rebuilds every
 * row from JourneyStats, GameManager and JourneyCatalog. Row treats a negative fill as having no
 * bar and puts a spacer in its place.
 */
using LucillesJourney.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LucillesJourney.Gamification.UI
{
    public class StatisticsPage : HubPage
    {
        /// <summary>
        /// Stays null until Build runs; Refresh returns early while it is null.
        /// </summary>
        private RectTransform host;

        public override HubTab Tab { get { return HubTab.Statistics; } }
        /// <summary>
        /// None of the rows are focusable, so the page offers no selection.
        /// </summary>
        public override Selectable DefaultSelection { get { return null; } }

        protected override void Build(RectTransform root)
        {
            UIFactory.VBox(root.gameObject, 9f, 0, TextAnchor.UpperLeft, true, false);
            host = UIFactory.ScrollView(root, "Rows", out _);
            UIFactory.VBox(host.gameObject, 9f, 6, TextAnchor.UpperLeft, true, false);
            UIFactory.FitHeight(host.gameObject);
        }

        public override void Refresh()
        {
            if (host == null) { return; }
            UIFactory.ClearChildren(host);

            Row("Chapters completed", string.Format("{0} of {1}", JourneyStats.ChaptersCompleted, JourneyStats.ChaptersTotal), (float)JourneyStats.ChaptersCompleted / JourneyStats.ChaptersTotal, PixelTheme.Orange);
            // The main and optional rows use the story and exploration progress values as their
            // bar fill, not a ratio of the counts shown.
            Row("Main objectives", string.Format("{0} of {1}", JourneyStats.MainDone, JourneyStats.MainTotal), JourneyStats.StoryProgress, PixelTheme.Orange);
            Row("Optional objectives", string.Format("{0} of {1}", JourneyStats.OptionalDone, JourneyStats.OptionalTotal), JourneyStats.ExplorationProgress, PixelTheme.Blue);
            Row("Memories discovered", string.Format("{0} of {1}", JourneyStats.MemoriesDone, JourneyStats.MemoriesTotal), Ratio(JourneyStats.MemoriesDone, JourneyStats.MemoriesTotal), PixelTheme.Gold);
            Row("Keepsakes collected", string.Format("{0} of {1}", JourneyStats.KeepsakesDone, JourneyStats.KeepsakesTotal), Ratio(JourneyStats.KeepsakesDone, JourneyStats.KeepsakesTotal), PixelTheme.Gold);
            Row("Achievements earned", string.Format("{0} of {1}", JourneyStats.AchievementsDone, JourneyStats.AchievementsTotal), Ratio(JourneyStats.AchievementsDone, JourneyStats.AchievementsTotal), PixelTheme.Teal);
            Row("Story progress", JourneyStats.Percent(JourneyStats.StoryProgress), JourneyStats.StoryProgress, PixelTheme.Orange);
            Row("Exploration progress", JourneyStats.Percent(JourneyStats.ExplorationProgress), JourneyStats.ExplorationProgress, PixelTheme.Blue);
            // A fill of -1 makes this a text-only row.
            Row("Time played", JourneyStats.FormatPlayTime(GameManager.Instance.PlayTimeSeconds), -1f, PixelTheme.Cream);

            ChoiceInfo final = JourneyCatalog.GetChoice(GameManager.Instance.FinalChoiceId);
            // A null choice from the catalog shows as not yet made.
            Row("Final decision", final != null ? final.Title : "Not yet made", -1f, PixelTheme.Cream);
        }

        /// <summary>
        /// Guards against a zero total by returning 0. For example, 3 of 4 gives 0.75, and 0 of 0
        /// gives 0.
        /// </summary>
        private static float Ratio(int done, int total) { return total != 0 ? (float)done / total : 0f; }

        private void Row(string label, string value, float fill, Color barColor)
        {
            // Each row object is named after its label.
            RectTransform row = UIFactory.Rect(host, label);
            UIFactory.Size(row.gameObject, height: 45f);
            UIFactory.HBox(row.gameObject, 12f, 0, TextAnchor.MiddleLeft, false, true);

            // Fixed widths of 330 for the label and 210 for the value line the bars up across
            // rows.
            UIFactory.Size(UIFactory.Text(row, "Label", label, TextStyle.Body, PixelTheme.Cream, TextAlignmentOptions.MidlineLeft).gameObject, 330f);
            UIFactory.Size(UIFactory.Text(row, "Value", value, TextStyle.Body, PixelTheme.Gold, TextAlignmentOptions.MidlineLeft).gameObject, 210f);
            if (fill >= 0f)
            {
                UIFactory.Bar(row, "Bar", barColor, height: 24f).SetValue(fill, false);
            }
            else
            {
                // Takes the place of the bar so rows without one keep the same layout.
                UIFactory.Spacer(row, 0f, 0f);
            }
        }
    }
}
