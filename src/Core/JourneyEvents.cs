/*
 * Static hub between progress changes and their listeners: GameManager calls the Raise methods
 * after each change, and other code subscribes to the public events. The Raise methods are
 * internal, so only this assembly can fire them, and each does nothing without subscribers.
 * Because the events are static, subscribers must remove themselves, as ChapterManager does in
 * OnDisable.
 */
using System;

namespace LucillesJourney.Core
{
    public static class JourneyEvents
    {
        public static event Action<string> ObjectiveCompleted;
        public static event Action<string> MemoryDiscovered;
        public static event Action<string> KeepsakeCollected;
        public static event Action<string> AchievementUnlocked;
        public static event Action<ChapterId> ChapterCompleted;
        public static event Action<string, bool> EnvironmentStateChanged;
        public static event Action FinalChoiceRecorded;
        public static event Action ProgressChanged;

        internal static void RaiseObjectiveCompleted(string id) => ObjectiveCompleted?.Invoke(id);
        internal static void RaiseMemoryDiscovered(string id) => MemoryDiscovered?.Invoke(id);
        internal static void RaiseKeepsakeCollected(string id) => KeepsakeCollected?.Invoke(id);
        internal static void RaiseAchievementUnlocked(string id) => AchievementUnlocked?.Invoke(id);
        internal static void RaiseChapterCompleted(ChapterId id) => ChapterCompleted?.Invoke(id);
        internal static void RaiseEnvironmentStateChanged(string key, bool value) => EnvironmentStateChanged?.Invoke(key, value);
        internal static void RaiseFinalChoiceRecorded() => FinalChoiceRecorded?.Invoke();
        internal static void RaiseProgressChanged() => ProgressChanged?.Invoke();
    }
}
