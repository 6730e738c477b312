using System;

namespace LucillesJourney.Gamification
{
    /// <summary>
    /// A badge the player can earn through normal play.
    /// </summary>
    public sealed class AchievementInfo
    {
        public string Id;
        public string Title;
        public string Description;
        public string IconKey;

        /// <summary>Current progress as (achieved, total), e.g. (3, 5) when three of five steps are done.</summary>
        public Func<(int achieved, int total)> Measure;
    }
}
