/*
 * Holds one chapter's progress as public done/total counters and derives completion ratios, an
 * unlock flag and a remaining count from them.
 */
namespace LucillesJourney.Gamification
{
    public sealed class ChapterProgress
    {
        public ChapterInfo Info;
        public ChapterState State;
        public bool IsCurrent;
        public int RequiredDone, RequiredTotal;
        public int OptionalDone, OptionalTotal;
        public int MemoriesDone, MemoriesTotal;
        public int KeepsakesDone, KeepsakesTotal;

        /// <summary>
        /// A zero total gives 0 instead of dividing by zero; otherwise the ratio is done over
        /// total, so 1 of 2 required objectives gives 0.5.
        /// </summary>
        public float Story => RequiredTotal == 0 ? 0f : (float)RequiredDone / RequiredTotal;
        public float Exploration => OptionalTotal == 0 ? 0f : (float)OptionalDone / OptionalTotal;
        public bool IsUnlocked => State != ChapterState.Locked;
        public int OptionalRemaining => OptionalTotal - OptionalDone;
    }
}
