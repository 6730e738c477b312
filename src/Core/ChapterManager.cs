/*
 * Drives one chapter scene on top of GameManager's saved progress. Start records the current
 * chapter and snapshots the achievements already unlocked. It then marks finished interactables
 * consumed, plays the intro if it has not been shown, and checks completion in case the save
 * already satisfies it. Each ObjectiveCompleted event refreshes the HUD and rechecks completion
 * for required ids. Once every required objective is done, the outro plays, the chapter is saved
 * as completed, a summary lists achievements gained since Start, and the next scene loads after a
 * fade. The chapterAdvancing flag lets that sequence start at most once per scene.
 */
using System.Collections.Generic;
using System.Linq;
using LucillesJourney.Gamification;
using LucillesJourney.Gamification.UI;
using LucillesJourney.Interaction;
using LucillesJourney.Narrative;
using LucillesJourney.UI;
using UnityEngine;

namespace LucillesJourney.Core
{
    /// <summary>
    /// Runs the scene flow for one chapter: intro narrative → objective progress →
    /// outro narrative → next scene. Also restores persisted state for interactables
    /// that were already completed before this scene loaded.
    /// </summary>
    public class ChapterManager : MonoBehaviour
    {
        [SerializeField] private ChapterDataSO chapterData;
        [SerializeField] private HUDController hud;
        [SerializeField] private ChapterTransitionUI transition;

        /// <summary>
        /// Achievement ids unlocked before this scene began; FinishChapter subtracts these so the
        /// summary lists only achievements earned during this visit.
        /// </summary>
        private readonly HashSet<string> achievementsAtStart = new HashSet<string>();
        /// <summary>
        /// Set when all required objectives are done and never cleared, so later objective events
        /// in this scene cannot start the outro or scene load again.
        /// </summary>
        private bool chapterAdvancing;

        public ChapterDataSO ChapterData => chapterData;

        /// <summary>
        /// Assigns the references from code; it must run before Start, which reads chapterData once
        /// and searches the scene only for a null hud or transition.
        /// </summary>
        public void Wire(ChapterDataSO data, HUDController hudController, ChapterTransitionUI transitionUI)
        {
            chapterData = data;
            hud = hudController;
            transition = transitionUI;
        }

        /// <summary>
        /// The static event is removed again in OnDisable, so a manager from an unloaded scene is
        /// not called.
        /// </summary>
        private void OnEnable()
        {
            JourneyEvents.ObjectiveCompleted += HandleObjectiveCompleted;
        }

        private void OnDisable()
        {
            JourneyEvents.ObjectiveCompleted -= HandleObjectiveCompleted;
        }

        private void Start()
        {
            if (chapterData == null)
            {
                Debug.LogError("ChapterManager: no ChapterDataSO assigned.", this);
                return;
            }
            if (hud == null) hud = FindFirstObjectByType<HUDController>();
            if (transition == null) transition = FindFirstObjectByType<ChapterTransitionUI>();

            // Reading Instance creates a persistent GameManager if none exists yet.
            GameManager game = GameManager.Instance;
            game.CurrentChapterId = chapterData.chapterId;
            // UnlockChapter ignores an index at or below the highest already unlocked.
            game.UnlockChapter((int)chapterData.chapterId);

            foreach (AchievementInfo achievement in AchievementService.All)
            {
                if (game.IsAchievementUnlocked(achievement.Id)) achievementsAtStart.Add(achievement.Id);
            }

            RestoreCompletedInteractables();

            if (hud != null)
            {
                hud.SetChapterTitle(chapterData.displayName);
                hud.Refresh();
            }

            if (!game.HasChapterIntroPlayed(chapterData.chapterId))
            {
                NarrativeSequenceSO intro = chapterData.introNarrative;
                // With a narrative panel, the intro counts as played only when the panel invokes
                // this callback; without one it is marked at once on the next line.
                NarrativePanelUI.Instance?.Play(intro, () => game.MarkChapterIntroPlayed(chapterData.chapterId));
                if (NarrativePanelUI.Instance == null) game.MarkChapterIntroPlayed(chapterData.chapterId);
            }

            // Completions saved before this scene loaded raise no event here, so the check also
            // runs once at start.
            CheckChapterComplete();
        }

        private void RestoreCompletedInteractables()
        {
            Interactable[] interactables = FindObjectsByType<Interactable>(FindObjectsSortMode.None);
            foreach (Interactable interactable in interactables)
            {
                if (GameManager.Instance.IsObjectiveComplete(interactable.InteractionId))
                {
                    interactable.MarkConsumed();
                }
            }
        }

        /// <summary>
        /// Prefers JourneyCatalog's required list and falls back to the asset only when that list
        /// is empty. Example: catalog empty, asset has A (required) and B (optional), result is
        /// [A].
        /// </summary>
        private List<string> RequiredObjectiveIds()
        {
            List<string> required = JourneyCatalog.RequiredFor(chapterData.chapterId)
                .Select(o => o.Id).ToList();
            if (required.Count > 0) return required;
            return chapterData.objectives.Where(o => !o.isOptional).Select(o => o.objectiveId).ToList();
        }

        private void HandleObjectiveCompleted(string objectiveId)
        {
            if (chapterData == null) return;
            if (hud != null) hud.Refresh();
            // Optional objectives refresh the HUD but never trigger the completion check.
            if (RequiredObjectiveIds().Contains(objectiveId))
            {
                CheckChapterComplete();
            }
        }

        private void CheckChapterComplete()
        {
            if (chapterAdvancing || chapterData == null) return;
            List<string> required = RequiredObjectiveIds();
            // An empty required list never counts as complete, so a chapter with no objectives
            // defined never advances by itself.
            if (required.Count == 0) return;
            if (!required.All(GameManager.Instance.IsObjectiveComplete)) return;

            chapterAdvancing = true;

            // Returning to an already-completed chapter must not replay the outro.
            if (GameManager.Instance.IsChapterCompleted(chapterData.chapterId))
            {
                AdvanceToNextScene();
                return;
            }

            NarrativeSequenceSO outro = chapterData.outroNarrative;
            if (NarrativePanelUI.Instance != null)
            {
                // FinishChapter is the outro's completion callback, so the chapter is saved as
                // completed only after the panel calls back.
                NarrativePanelUI.Instance.Play(outro, FinishChapter);
            }
            else
            {
                FinishChapter();
            }
        }

        private void FinishChapter()
        {
            GameManager.Instance.CompleteChapter(chapterData.chapterId);
            // Reached straight from the last objective's event (no outro), its batch is still open
            // and evaluates only when it closes, so evaluation runs here too.
            AchievementService.Evaluate();
            JourneyUI journey = JourneyUI.Instance;
            if (journey != null)
            {
                // Diffs current unlocks against the Start snapshot. Example: three unlocked before
                // and four now yields the one new achievement.
                List<AchievementInfo> gained = AchievementService.All
                    .Where(a => GameManager.Instance.IsAchievementUnlocked(a.Id) && !achievementsAtStart.Contains(a.Id))
                    .ToList();
                // The summary receives AdvanceToNextScene as its callback, so the scene load waits
                // for it.
                journey.ShowChapterSummary(chapterData.chapterId, gained, AdvanceToNextScene);
            }
            else
            {
                AdvanceToNextScene();
            }
        }

        private void AdvanceToNextScene()
        {
            if (string.IsNullOrEmpty(chapterData.nextSceneName)) return;
            if (transition != null)
            {
                // The scene loads only after the fade-out calls back.
                transition.FadeOut(() => GameManager.Instance.LoadScene(chapterData.nextSceneName));
            }
            else
            {
                GameManager.Instance.LoadScene(chapterData.nextSceneName);
            }
        }
    }
}
