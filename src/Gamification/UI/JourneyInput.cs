/*
 * Holds one string constant per journey UI action, each naming the input key that action uses.
 */
namespace LucillesJourney.Gamification.UI
{
    /// <summary>Canonical input names.</summary>
    public static class JourneyInput
    {
        public const string Pause = "Esc";
        public const string Journal = "J";
        public const string Album = "M";
        public const string Keepsakes = "K";
        /// <summary>
        /// Tab is the key for moving to the next tab.
        /// </summary>
        public const string NextTab = "Tab";
    }
}
