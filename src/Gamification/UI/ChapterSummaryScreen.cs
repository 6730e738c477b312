/*
 * Shows the end-of-chapter summary: a left column with the chapter thumbnail, title and
 * description, and a right column with progress rows, the achievements earned and a note on the
 * optional content left. Build creates the widgets once, and Setup stores the chapter, achievement
 * list and continue callback that Refresh and Continue later read. Refresh pulls catalog data and
 * stats for the stored chapter and rebuilds the rows and achievement entries from scratch.
 * Continue disables its button, pops the screen and then runs the stored callback at most once.
 */
using System;
using System.Collections.Generic;
using LucillesJourney.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LucillesJourney.Gamification.UI
{
    /// <summary>
    /// Shown when a chapter is complete: the chapter's progress, the achievements earned in it,
    /// and how much optional content remains.
    /// </summary>
    public class ChapterSummaryScreen : JourneyScreen
    {
        /// <summary>
        /// Multiplier for the thumbnail's sprite size and for the fixed sizes passed for rows and
        /// the Continue button; for example, 24 * S gives 72.
        /// </summary>
        private const int S = 3;

        private Image thumb;
        private TMP_Text chapterTitle, subtitle, remaining, noAchievements;
        private RectTransform rows, achievementList;
        private Button continueButton;
        private TMP_Text continueLabel;

        private ChapterId chapter;
        /// <summary>
        /// Starts as an empty list so that Refresh can read Count and loop over it even if Setup
        /// was never called.
        /// </summary>
        private List<AchievementInfo> newAchievements = new List<AchievementInfo>();
        private Action onContinue;

        /// <summary>
        /// The screen reports that it cannot be dismissed, so Continue is its own way out.
        /// </summary>
        public override bool CanDismiss => false;

        /// <summary>
        /// Focus starts on Continue, the only control on the screen that acts.
        /// </summary>
        protected override Selectable DefaultSelection => continueButton;

        protected override void Build(RectTransform root)
        {
            RectTransform frame = BuildFrame(root, "Chapter complete", IconKeys.Check, new Vector2(1500, 900),
                out _);
            UIFactory.HBox(frame.gameObject, 24, 0, TextAnchor.UpperLeft);

            RectTransform left = UIFactory.ScrollView(frame, "Left", out _);
            // Sizes the element two levels above the content rect that ScrollView returned, not
            // the content rect itself.
            UIFactory.Size(left.parent.parent.gameObject, 384, -1, -1, 1, -1, -1);
            UIFactory.VBox(left.gameObject, 9, 0, TextAnchor.UpperCenter);
            UIFactory.FitHeight(left.gameObject);
            Image thumbFrame = UIFactory.Panel(left, "ThumbFrame", PixelTheme.SlotOpen);
            UIFactory.VBox(thumbFrame.gameObject, 0, 9, TextAnchor.MiddleCenter, false, false);
            // Refresh later fetches a LayoutElement from this image and sets its preferred size
            // from the assigned sprite.
            thumb = UIFactory.Icon(thumbFrame.transform, "Thumb", null, 3);
            chapterTitle = UIFactory.Text(left, "Title", "", TextStyle.Label, PixelTheme.Gold,
                TextAlignmentOptions.Top);
            subtitle = UIFactory.Text(left, "Subtitle", "", TextStyle.Body, PixelTheme.Sand,
                TextAlignmentOptions.Top);

            RectTransform right = UIFactory.Rect(frame, "Right");
            UIFactory.Size(right.gameObject, -1, -1, 1, 1, -1, -1);
            UIFactory.VBox(right.gameObject, 9, 0);
            RectTransform scroll = UIFactory.ScrollView(right, "Scroll", out _);
            UIFactory.VBox(scroll.gameObject, 9, 6);
            UIFactory.FitHeight(scroll.gameObject);
            rows = UIFactory.Rect(scroll, "Rows");
            UIFactory.VBox(rows.gameObject, 6, 0);
            TMP_Text heading = UIFactory.Text(scroll, "AchievementsHeading", "Achievements this chapter",
                TextStyle.Label, PixelTheme.Gold, TextAlignmentOptions.TopLeft);
            UIFactory.Size(heading.gameObject, -1, -1, 1, -1, -1, -1);
            achievementList = UIFactory.Rect(scroll, "Achievements");
            UIFactory.VBox(achievementList.gameObject, 6, 0);
            noAchievements = UIFactory.Text(scroll, "None", "None earned in this chapter.", TextStyle.BodySmall,
                PixelTheme.Muted, TextAlignmentOptions.TopLeft);
            remaining = UIFactory.Text(scroll, "Remaining", "", TextStyle.Body, PixelTheme.Sand,
                TextAlignmentOptions.TopLeft);

            continueButton = UIFactory.MakeButton(right, "Continue", "Continue", Continue, ButtonKind.Primary,
                IconKeys.ArrowRight, -1, 24 * S);
            // The label is cached so Refresh can relabel the button for the last chapter without
            // searching for it again.
            continueLabel = continueButton.GetComponentInChildren<TMP_Text>();
        }

        public void Setup(ChapterId chapterId, List<AchievementInfo> achievements, Action continueAction)
        {
            chapter = chapterId;
            // A null list becomes an empty one, so Refresh shows the "None earned" line instead of
            // failing on Count.
            newAchievements = achievements ?? new List<AchievementInfo>();
            onContinue = continueAction;
        }

        public override void OnOpen()
        {
            // Continue disables the button, so it is re-enabled on each open; without this, a
            // reopened instance would stay locked.
            if (continueButton != null) continueButton.interactable = true;
        }

        public override void Refresh()
        {
            ChapterInfo info = JourneyCatalog.GetChapter(chapter);
            // Progress is fetched before the catalog check, but it is only read after that check
            // passes.
            ChapterProgress progress = JourneyStats.GetChapter(chapter);
            // With no catalog entry, Refresh returns early and leaves whatever the widgets showed
            // last.
            if (info == null) return;

            Sprite sprite = PixelTheme.Sprite(info.ThumbnailKey);
            thumb.sprite = sprite;
            // A missing sprite leaves the previous preferred size in place. A 64x48 sprite gives a
            // preferred size of 192x144.
            if (sprite != null)
            {
                LayoutElement le = thumb.GetComponent<LayoutElement>();
                le.preferredWidth = sprite.rect.width * S;
                le.preferredHeight = sprite.rect.height * S;
            }
            chapterTitle.text = info.Title;
            subtitle.text = info.Description;
            // Only the SecondChance chapter gets the label that points to the ending.
            continueLabel.text = chapter == ChapterId.SecondChance ? "Continue to the ending" : "Continue";

            // The rows are cleared before being added, so each Refresh replaces the four rows
            // instead of adding a second set.
            UIFactory.ClearChildren(rows);
            Row("Main objectives completed", $"{progress.RequiredDone} of {progress.RequiredTotal}");
            Row("Optional objectives completed", $"{progress.OptionalDone} of {progress.OptionalTotal}");
            Row("Memories discovered", $"{progress.MemoriesDone} of {progress.MemoriesTotal}");
            Row("Keepsakes collected", $"{progress.KeepsakesDone} of {progress.KeepsakesTotal}");

            UIFactory.ClearChildren(achievementList);
            // The "None earned" text shows only when the list is empty and is hidden as soon as
            // any entry exists.
            noAchievements.gameObject.SetActive(newAchievements.Count == 0);
            foreach (AchievementInfo a in newAchievements)
            {
                // Each entry's object is named after the achievement's Id.
                RectTransform row = UIFactory.Rect(achievementList, a.Id);
                UIFactory.HBox(row.gameObject, 9, 0, TextAnchor.MiddleLeft);
                UIFactory.Icon(row, "Icon", a.IconKey, 2);
                UIFactory.Text(row, "Title", a.Title, TextStyle.Body, PixelTheme.Cream, TextAlignmentOptions.MidlineLeft);
            }

            int left = progress.OptionalRemaining;
            // Three cases: exactly 1 uses the singular sentence, 2 or more use the plural with the
            // count, and 0 or less reports everything found.
            remaining.text = left > 0
                ? left == 1
                    ? "1 optional discovery remains in this chapter. You do not need to find it to continue."
                    : $"{left} optional discoveries remain in this chapter. You do not need to find them to continue."
                : "Everything optional in this chapter has been found.";
        }

        /// <summary>
        /// Builds one label/value line in the rows container. The label is given the flexible width
        /// so the value is pushed to the right edge.
        /// </summary>
        private void Row(string label, string value)
        {
            RectTransform row = UIFactory.Rect(rows, label);
            UIFactory.Size(row.gameObject, -1, 12 * S, -1, -1, -1, -1);
            UIFactory.HBox(row.gameObject, 9, 0, TextAnchor.MiddleLeft);
            TMP_Text l = UIFactory.Text(row, "Label", label, TextStyle.Body, PixelTheme.Cream,
                TextAlignmentOptions.MidlineLeft);
            UIFactory.Size(l.gameObject, -1, -1, 1, -1, -1, -1);
            UIFactory.Text(row, "Value", value, TextStyle.Body, PixelTheme.Gold, TextAlignmentOptions.MidlineRight);
        }

        private void Continue()
        {
            // Disabling first means a second press before the pop cannot run the flow again.
            continueButton.interactable = false;
            Action then = onContinue;
            // The callback is copied and then cleared, so it runs at most once even if Continue is
            // reached again.
            onContinue = null;
            // The pop happens before the callback runs, so whatever the callback does happens
            // after this screen is gone.
            Ui.Pop();
            then?.Invoke();
        }
    }
}
