/*
 * Derives read-only progress from the static journey catalog and the saved progress held by the
 * GameManager singleton. Objective checks feed GetChapter, which counts a chapter's items and
 * picks its ChapterState. AllChapters maps GetChapter over the catalog, and the totals either sum
 * those records or count catalog lists directly. Nothing is cached, so every read queries the
 * catalog and GameManager again and matches the latest save.
 */
namespace LucillesJourney.Gamification
{
    using System;
    using System.Linq;
    using LucillesJourney.Core;

    // =====================================================================
    // Derived, read-only journey state.
    //
    // Everything the gamification views show is derived here from the
    // catalog plus GameManager's saved progress.
    // =====================================================================
    public static class JourneyStats
    {
        /// <summary>
        /// Resolved on each access, so every call uses whatever GameManager.Instance returns at
        /// that moment.
        /// </summary>
        static GameManager Game => GameManager.Instance;

        // ---------------------------------------------------------------
        // Objective counting
        // ---------------------------------------------------------------

        /// <summary>
        /// An optional goal counts once it is complete, or once its memory
        /// has been discovered or its keepsake collected.
        /// </summary>
        public static bool IsOptionalDone(ObjectiveInfo o)
        {
            // An explicit completion flag wins. Otherwise the check falls through to the memory or
            // keepsake record that matches the objective's kind, and any other kind counts as not
            // done.
            if (Game.IsObjectiveComplete(o.Id))
            {
                return true;
            }
            return (o.Kind == ObjectiveKind.Memory && Game.IsMemoryDiscovered(o.Id))
                || (o.Kind == ObjectiveKind.Keepsake && Game.IsKeepsakeCollected(o.Id));
        }

        public static bool IsObjectiveDone(ObjectiveInfo o)
        {
            // Required objectives count only through their completion flag, so discovering a
            // memory does not finish a required one.
            return o.Optional ? IsOptionalDone(o) : Game.IsObjectiveComplete(o.Id);
        }

        // ---------------------------------------------------------------
        // Chapter state
        // ---------------------------------------------------------------

        public static bool IsChapterUnlocked(ChapterId id)
        {
            // Unlocking goes by index. With HighestUnlockedChapterIndex at 2, chapters whose enum
            // value is 0, 1 or 2 are open, and a completed chapter stays open even above that
            // index.
            return (int)id <= Game.HighestUnlockedChapterIndex || Game.IsChapterCompleted(id);
        }

        public static ChapterProgress GetChapter(ChapterId id)
        {
            var info = JourneyCatalog.GetChapter(id);
            var p = new ChapterProgress { Info = info };
            // A chapter missing from the catalog yields a record with Info null and every count
            // left at zero.
            if (info == null)
            {
                return p;
            }

            var required = JourneyCatalog.RequiredFor(id).ToList();
            var optional = JourneyCatalog.OptionalFor(id).ToList();

            p.RequiredTotal = required.Count;
            p.RequiredDone = required.Count(IsObjectiveDone);

            p.OptionalTotal = optional.Count;
            p.OptionalDone = optional.Count(IsOptionalDone);

            p.MemoriesTotal = JourneyCatalog.MemoriesFor(id).Count();
            p.MemoriesDone = JourneyCatalog.MemoriesFor(id).Count(m => Game.IsMemoryDiscovered(m.Id));

            p.KeepsakesTotal = JourneyCatalog.KeepsakesFor(id).Count();
            p.KeepsakesDone = JourneyCatalog.KeepsakesFor(id).Count(k => Game.IsKeepsakeCollected(k.Id));

            p.IsCurrent = Game.CurrentChapterId == id;

            var completed = Game.IsChapterCompleted(id);
            // Order matters: locked beats completed, and completed beats in progress. An unlocked
            // chapter with nothing done still counts as InProgress while it is the current one.
            // With 0 of 3 required done and the chapter not current, it ends as Available.
            if (!IsChapterUnlocked(id))
            {
                p.State = ChapterState.Locked;
            }
            else if (completed)
            {
                // Becomes FullyExplored only when OptionalRemaining is zero.
                p.State = p.OptionalRemaining > 0 ? ChapterState.Completed : ChapterState.FullyExplored;
            }
            else if (p.RequiredDone > 0 || p.OptionalDone > 0 || p.IsCurrent)
            {
                p.State = ChapterState.InProgress;
            }
            else
            {
                p.State = ChapterState.Available;
            }
            return p;
        }

        public static System.Collections.Generic.IEnumerable<ChapterProgress> AllChapters()
        {
            // Lazy, so each enumeration rebuilds every ChapterProgress. A total that reads it
            // twice does the whole pass twice.
            return JourneyCatalog.Chapters.Select(c => GetChapter(c.Id));
        }

        // ---------------------------------------------------------------
        // Totals
        // ---------------------------------------------------------------

        public static int ChaptersCompleted => JourneyCatalog.Chapters.Count(c => Game.IsChapterCompleted(c.Id));
        public static int ChaptersTotal => JourneyCatalog.Chapters.Count;

        public static int MainDone => AllChapters().Sum(c => c.RequiredDone);
        public static int MainTotal => AllChapters().Sum(c => c.RequiredTotal);

        public static int OptionalDone => AllChapters().Sum(c => c.OptionalDone);
        public static int OptionalTotal => AllChapters().Sum(c => c.OptionalTotal);

        public static int MemoriesDone => JourneyCatalog.Memories.Count(m => Game.IsMemoryDiscovered(m.Id));
        public static int MemoriesTotal => JourneyCatalog.Memories.Count;

        public static int KeepsakesDone => JourneyCatalog.Keepsakes.Count(k => Game.IsKeepsakeCollected(k.Id));
        public static int KeepsakesTotal => JourneyCatalog.Keepsakes.Count;

        public static int AchievementsDone => AchievementService.All.Count(a => Game.IsAchievementUnlocked(a.Id));
        public static int AchievementsTotal => AchievementService.All.Count;

        /// <summary>
        /// Returns 0 instead of dividing by zero when there are no objectives. With 6 of 8 main
        /// objectives done it returns 0.75.
        /// </summary>
        public static float StoryProgress => MainTotal == 0 ? 0f : (float)MainDone / MainTotal;
        public static float ExplorationProgress => OptionalTotal == 0 ? 0f : (float)OptionalDone / OptionalTotal;

        public static bool IsJourneyComplete => Game.IsChapterCompleted(ChapterId.SecondChance) && Game.HasFinalChoice;

        /// <summary>The next undone main objective of a chapter.</summary>
        public static ObjectiveInfo NextMainObjective(ChapterId chapter)
        {
            // Returns null once every required objective is complete. An objective with an empty
            // RequiresIds passes the prerequisite test, because All on an empty sequence is true.
            var undone = JourneyCatalog.RequiredFor(chapter).Where(o => !Game.IsObjectiveComplete(o.Id)).ToList();
            // Prefer one whose prerequisites are satisfied; otherwise the
            // first undone one.
            return undone.FirstOrDefault(o => o.RequiresIds.All(Game.IsObjectiveComplete)) ?? undone.FirstOrDefault();
        }

        public static (int done, int total) StepProgress(ObjectiveInfo objective)
        {
            if (objective == null || !objective.HasSteps)
            {
                // A zero total means there are no steps to show.
                return (0, 0);
            }
            // Each step is its own objective id, so 5 steps with 2 complete give (2, 5).
            return (objective.StepIds.Count(Game.IsObjectiveComplete), objective.StepIds.Length);
        }

        public static string FormatPlayTime(float seconds)
        {
            // Negative input is clamped to zero. Hours use TotalHours, so 3725 seconds gives "1h
            // 02m", 90000 gives "25h 00m" and 125 gives "2m 05s".
            var t = TimeSpan.FromSeconds(Math.Max(0f, seconds));
            return t.TotalHours >= 1 ? $"{(int)t.TotalHours}h {t.Minutes:00}m" : $"{t.Minutes}m {t.Seconds:00}s";
        }

        public static string Percent(float value)
        {
            // Expects a fraction from 0 to 1, so 0.456 gives "46%". Math.Round sends halves to the
            // even neighbour, so 0.125 gives "12%".
            return $"{(int)Math.Round(value * 100f)}%";
        }
    }
}
