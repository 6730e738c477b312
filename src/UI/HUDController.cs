using System.Collections.Generic;
using System.Text;
using LucillesJourney.Gamification.UI;
using TMPro;
using UnityEngine;

namespace LucillesJourney.UI
{
    /// <summary>
    /// Keeps the <see cref="JourneyHUD"/> as the one place that shows chapter
    /// progress, so scenes never draw a second, contradicting hint box.
    /// </summary>
    public class HUDController : MonoBehaviour
    {
        [SerializeField] private TMP_Text chapterTitleLabel;
        [SerializeField] private TMP_Text objectivesLabel;

        /// <summary>Lets an object-built scene wire its HUD text at runtime.</summary>
        public void Wire(TMP_Text chapterTitle, TMP_Text objectives)
        {
            chapterTitleLabel = chapterTitle;
            objectivesLabel = objectives;
        }

        /// <summary>
        /// Start runs after every Awake, so JourneyUI.Instance is already set when it exists.
        /// </summary>
        private void Start()
        {
            // The shared HUD owns this information. Hide the scene's own
            // copy so the two can never disagree.
            if (JourneyUI.Instance != null) gameObject.SetActive(false);
        }

        /// <summary>Forces the shared HUD to re-read the journey state.</summary>
        public void Refresh() => JourneyUI.Instance?.RefreshHud();

        /// <summary>
        /// Writes only to this scene's own label, which Start hides whenever the shared HUD exists.
        /// </summary>
        public void SetChapterTitle(string title)
        {
            if (chapterTitleLabel != null) chapterTitleLabel.text = title;
        }

        /// <summary>
        /// One line per objective. For example, ("Water garden", true) and ("Eat", false) become
        /// "Done: Water garden\nTo do: Eat". An empty list gives empty text.
        /// </summary>
        public void SetObjectives(List<(string label, bool done)> objectives)
        {
            if (objectivesLabel == null) return;
            var sb = new StringBuilder();
            foreach ((string label, bool done) in objectives)
            {
                sb.Append(done ? "Done: " : "To do: ").Append(label).Append('\n');
            }
            // Drops the newline left after the last entry.
            objectivesLabel.text = sb.ToString().TrimEnd('\n');
        }
    }
}
