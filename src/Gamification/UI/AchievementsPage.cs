/*
 * Shows the achievements as a scrolling list of rows on the left and a detail panel on the right.
 * Build creates the layout once. Refresh then rebuilds every row from AchievementService.All and
 * counts how many GameManager reports as unlocked. It then shows the detail for the remembered
 * selection again. Each row shows its detail both on click and through its SelectNotifier
 * callback. ShowDetail records the shown id in selectedId, which the next Refresh uses to keep the
 * same achievement in the panel.
 */
using LucillesJourney.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LucillesJourney.Gamification.UI
{
    /// <summary>The Achievements tab body: the badge list against a detail panel.</summary>
    public class AchievementsPage : HubPage
    {
        public override HubTab Tab => HubTab.Achievements;
        /// <summary>
        /// Points at the first row built by the latest Refresh, so it stays null until Refresh has
        /// built at least one row.
        /// </summary>
        public override Selectable DefaultSelection => first;

        private TMP_Text countLabel;
        private TMP_Text detailTitle;
        private TMP_Text detailDescription;
        private TMP_Text detailStatus;
        private TMP_Text detailProgressLabel;
        private Image detailIcon;
        private PixelBar detailBar;

        private RectTransform list;
        private Selectable first;
        /// <summary>
        /// Id of the achievement last shown in the detail panel; it survives the row rebuild in
        /// Refresh so the panel keeps its subject.
        /// </summary>
        private string selectedId;

        protected override void Build(RectTransform root)
        {
            UIFactory.HBox(root.gameObject, 18f, 0, TextAnchor.UpperLeft, false, true);

            var left = UIFactory.Rect(root, "Left");
            UIFactory.Size(left.gameObject, 510f, -1f, 1.4f, 1f, 270f, -1f);
            UIFactory.VBox(left.gameObject, 9f, 0, TextAnchor.UpperLeft, true, false);
            countLabel = UIFactory.Text(left, "Count", "", TextStyle.Body, PixelTheme.Sand, TextAlignmentOptions.MidlineLeft);
            UIFactory.Size(countLabel.gameObject, -1f, 42f);

            list = UIFactory.ScrollView(left, "List", out _);
            UIFactory.VBox(list.gameObject, 9f, 6, TextAnchor.UpperLeft, true, false);
            UIFactory.FitHeight(list.gameObject);

            var detail = UIFactory.Panel(root, "Detail", PixelTheme.SlotOpen);
            UIFactory.Size(detail.gameObject, 330f, -1f, 1f, 1f, 210f, -1f);
            UIFactory.VBox(detail.gameObject, 9f, 18, TextAnchor.UpperCenter, true, false);
            detailIcon = UIFactory.Icon(detail.transform, "Icon", null, 6);
            detailTitle = UIFactory.Text(detail.transform, "Title", "", TextStyle.Heading, PixelTheme.DeepBrown, TextAlignmentOptions.Top);
            detailStatus = UIFactory.Text(detail.transform, "Status", "", TextStyle.Label, PixelTheme.Terracotta, TextAlignmentOptions.Top);
            detailDescription = UIFactory.Text(detail.transform, "Description", "", TextStyle.Body, PixelTheme.DeepBrown, TextAlignmentOptions.Top);
            UIFactory.Spacer(detail.transform, 0f, 1f);
            detailProgressLabel = UIFactory.Text(detail.transform, "Progress", "", TextStyle.Body, PixelTheme.MidBrown, TextAlignmentOptions.Top);
            detailBar = UIFactory.Bar(detail.transform, "Bar", PixelTheme.Teal, 24f);
        }

        public override void Refresh()
        {
            // list is only assigned in Build, so a null list means the page has not been built yet
            // and there is nothing to fill.
            if (list == null)
            {
                return;
            }
            // Clearing the rows and resetting first lets BuildRow pick the new first row, so
            // DefaultSelection never points at a destroyed button.
            UIFactory.ClearChildren(list);
            first = null;
            int unlocked = 0;
            foreach (var a in AchievementService.All)
            {
                // Unlock state is read fresh per row and handed to BuildRow, which styles the row
                // by it.
                bool got = GameManager.Instance.IsAchievementUnlocked(a.Id);
                if (got)
                {
                    unlocked++;
                }
                BuildRow(a, got);
            }
            // For example, 3 unlocked out of 12 entries reads "Unlocked: 3 of 12".
            countLabel.text = string.Format("Unlocked: {0} of {1}", unlocked, AchievementService.All.Count);
            // If Get finds nothing for selectedId, including before any row was shown, the first
            // achievement fills the panel.
            var shown = AchievementService.Get(selectedId) ?? AchievementService.All[0];
            ShowDetail(shown);
        }

        private void BuildRow(AchievementInfo a, bool unlocked)
        {
            // The click callback captures this row's achievement; locked rows get the "ui_slot"
            // background instead of the open slot.
            var b = UIFactory.MakeCardButton(list, a.Id, () => ShowDetail(a),
                unlocked ? PixelTheme.SlotOpen : "ui_slot");
            UIFactory.HBox(b.gameObject, 12f, 9, TextAnchor.MiddleLeft, false, true);
            if (first == null)
            {
                first = b;
            }

            // The notifier's callback runs the same ShowDetail as the click, so either path puts
            // this row in the panel.
            var notifier = b.gameObject.AddComponent<SelectNotifier>();
            notifier.OnSelected = () => ShowDetail(a);

            var icon = UIFactory.Icon(b.transform, "Icon", a.IconKey, 2);
            if (!unlocked)
            {
                // Locked icons are tinted almost black; ShowDetail applies the same colour to the
                // detail icon, so keep the two matched.
                icon.color = new Color(0.12f, 0.12f, 0.14f, 1f);
            }

            var texts = UIFactory.Rect(b.transform, "Texts");
            UIFactory.VBox(texts.gameObject, 3f, 0, TextAnchor.UpperLeft, true, false);
            UIFactory.Size(texts.gameObject, flexWidth: 1f);
            UIFactory.Text(texts, "Title", a.Title, TextStyle.Body,
                unlocked ? PixelTheme.DeepBrown : PixelTheme.Muted, TextAlignmentOptions.TopLeft);
            // Progress comes back as a pair. Locked rows show it as text, for example "2 / 5",
            // while unlocked rows just say "Unlocked".
            var (current, target) = AchievementService.Progress(a);
            var progress = UIFactory.Text(texts, "Progress",
                unlocked ? "Unlocked" : string.Format("{0} / {1}", current, target), TextStyle.Meta,
                unlocked ? PixelTheme.Hex("3F6B45") : PixelTheme.Muted, TextAlignmentOptions.TopLeft);
            UIFactory.Size(progress.gameObject, -1f, 27f);

            if (unlocked)
            {
                var star = UIFactory.Icon(b.transform, "Star", "icon_star", 2);
                // The star is decoration on top of the button, so it is kept from receiving
                // raycasts meant for the button.
                star.raycastTarget = false;
            }
        }

        private void ShowDetail(AchievementInfo a)
        {
            selectedId = a.Id;
            // Unlock state and progress are read again here rather than taken from the row, so the
            // panel reflects the state at the moment it is shown.
            bool unlocked = GameManager.Instance.IsAchievementUnlocked(a.Id);
            var (current, target) = AchievementService.Progress(a);
            detailIcon.sprite = PixelTheme.Sprite(a.IconKey);
            detailIcon.color = unlocked ? Color.white : new Color(0.12f, 0.12f, 0.14f, 1f);
            detailTitle.text = a.Title;
            detailStatus.text = unlocked ? "Unlocked" : "Locked";
            detailStatus.color = unlocked ? PixelTheme.Hex("3F6B45") : PixelTheme.Terracotta;
            detailDescription.text = a.Description;
            detailProgressLabel.text = string.Format("Progress: {0} of {1}", current, target);
            // A target of zero would divide by zero, so it shows an empty bar instead; 3 of 4
            // gives 0.75.
            detailBar.SetValue(target == 0 ? 0f : (float)current / target, true);
        }
    }
}
