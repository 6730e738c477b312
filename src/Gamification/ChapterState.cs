namespace LucillesJourney.Gamification
{
    /// <summary>
    /// Progress state of a chapter.
    /// </summary>
    public enum ChapterState
    {
        /// <summary>
        /// Locked, as the first member, is the default value of a ChapterState.
        /// </summary>
        Locked,
        Available,
        InProgress,
        Completed,
        FullyExplored,
    }

    /// <summary>
    /// What a mission objective counts.
    /// </summary>
    public enum ObjectiveKind
    {
        Interaction,
        Step,
        Memory,
        Keepsake,
        Decision,
    }
}
