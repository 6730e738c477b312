/*
 * Keeps a fixed table of achievements, each with a Measure delegate that returns a (done, total)
 * pair read from JourneyStats, JourneyCatalog or the GameManager singleton. Evaluate walks the
 * table, skips achievements already unlocked, measures the rest and unlocks each one whose done
 * count reaches a positive total. Progress gives the same pair, clamped, for display, and Get
 * finds an entry by Id. Nothing is cached here: every measure is recomputed from game state on
 * each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LucillesJourney.Core;

namespace LucillesJourney.Gamification
{
    /// <summary>
    /// Evaluates and unlocks achievements from the player's recorded story.
    /// Every achievement is derived from story discovery (objectives, memories,
    /// keepsakes and optional findings).
    /// </summary>
    public static class AchievementService
    {
        /// <summary>
        /// Measures are delegates, so they run on each Evaluate or Progress call and always reflect
        /// current game state. Evaluate unlocks in the order of this list.
        /// </summary>
        public static readonly IReadOnlyList<AchievementInfo> All = new List<AchievementInfo>
        {
            new AchievementInfo
            {
                // A target of 1 means any positive count unlocks it. Progress clamps a count of 3
                // to (1, 1).
                Id = "first_memory", Title = "First Memory", IconKey = "ach_first_memory",
                Description = "Discover your first memory.",
                Measure = () => (JourneyStats.MemoriesDone, 1)
            },
            new AchievementInfo
            {
                Id = "first_keepsake", Title = "Something to Hold", IconKey = "ach_first_keepsake",
                Description = "Collect your first keepsake.",
                Measure = () => (JourneyStats.KeepsakesDone, 1)
            },
            new AchievementInfo
            {
                Id = "curious_observer", Title = "Curious Observer", IconKey = "ach_curious_observer",
                Description = "Look closely at six optional objects or moments.",
                Measure = () => (Math.Min(JourneyStats.OptionalDone, 6), 6)
            },
            new AchievementInfo
            {
                Id = "everyday_rituals", Title = "Everyday Rituals", IconKey = "ach_everyday_rituals",
                Description = "Water the garden and share breakfast.",
                Measure = () => (new[] { "ch1_garden", "ch1_breakfast" }.Count(Game.IsObjectiveComplete), 2)
            },
            new AchievementInfo
            {
                Id = "keeper_of_memories", Title = "Keeper of Memories", IconKey = "ach_keeper_of_memories",
                Description = "Discover every memory in a single chapter.",
                Measure = BestChapterMemories
            },
            new AchievementInfo
            {
                Id = "ready_to_leave", Title = "Ready to Leave", IconKey = "ach_ready_to_leave",
                Description = "Finish packing for the journey.",
                Measure = () => (Game.IsObjectiveComplete("ch4_pack") ? 1 : 0, 1)
            },
            new AchievementInfo
            {
                Id = "treasured_things", Title = "Treasured Things", IconKey = "ach_treasured",
                Description = "Collect every keepsake.",
                Measure = () => (JourneyStats.KeepsakesDone, JourneyStats.KeepsakesTotal)
            },
            new AchievementInfo
            {
                Id = "life_remembered", Title = "A Life Remembered", IconKey = "ach_life_remembered",
                Description = "Complete the Memory Album.",
                Measure = () => (JourneyStats.MemoriesDone, JourneyStats.MemoriesTotal)
            },
            new AchievementInfo
            {
                Id = "full_picture", Title = "The Full Picture", IconKey = "ach_full_picture",
                Description = "Complete every optional discovery.",
                Measure = () => (JourneyStats.OptionalDone, JourneyStats.OptionalTotal)
            },
            new AchievementInfo
            {
                Id = "journey_complete", Title = "Journey Complete", IconKey = "ach_journey_complete",
                Description = "Reach the end of Lucille's story.",
                Measure = () => (JourneyStats.IsJourneyComplete ? 1 : 0, 1)
            }
        };

        /// <summary>
        /// Resolved on every access, so GameManager.Instance must exist before any measure,
        /// Progress or Evaluate runs.
        /// </summary>
        static GameManager Game => GameManager.Instance;

        static (int done, int total) BestChapterMemories()
        {
            // The seed has ratio 0, so a chapter with no discoveries never replaces it. If no
            // chapter has memories, the result stays (0, 1) and never unlocks.
            var best = (done: 0, total: 1);
            foreach (var c in JourneyCatalog.Chapters)
            {
                int total = JourneyCatalog.MemoriesFor(c.Id).Count();
                // Skipping chapters with no memories avoids dividing by zero in the ratio below.
                if (total == 0) continue;
                int done = JourneyCatalog.MemoriesFor(c.Id).Count(m => Game.IsMemoryDiscovered(m.Id));
                // Compares completion fractions, not raw counts. With chapter A at 2/4 (0.5) and
                // chapter B at 3/3 (1.0), best becomes (3, 3) and unlocks. The strict comparison
                // keeps the earlier chapter on ties.
                if ((float)done / total > (float)best.done / best.total) best = (done, total);
            }
            return best;
        }

        /// <summary>
        /// Returns null when no entry has this id.
        /// </summary>
        public static AchievementInfo Get(string id) => All.FirstOrDefault(a => a.Id == id);

        /// <summary>(current, target) for display.</summary>
        public static (int current, int target) Progress(AchievementInfo info)
        {
            var (c, t) = info.Measure();
            // Only the current value is clamped. With 8 optional finds against a target of 6, this
            // returns (6, 6).
            return (Math.Min(c, t), t);
        }

        /// <summary>Unlocks anything that has reached its target.</summary>
        public static void Evaluate()
        {
            foreach (var info in All)
            {
                // Already-unlocked entries are not measured again, and UnlockAchievement is not
                // called twice.
                if (Game.IsAchievementUnlocked(info.Id)) continue;
                var (c, t) = info.Measure();
                // The t > 0 check stops a zero total, such as a KeepsakesTotal of 0, from
                // unlocking through 0 >= 0.
                if (t > 0 && c >= t) Game.UnlockAchievement(info.Id);
            }
        }
    }
}
