/*
 * Declares two enumerations, one of hub tabs and one of button kinds.
 */
namespace LucillesJourney.Gamification.UI
{
    public enum HubTab { Quests, Memories, Keepsakes, Achievements, Journey, Statistics, Journal }

    public enum ButtonKind { Primary, Secondary, Tab, TabActive, Card }
}
