/*
 * Holds the single persisted GameProgressData for the session. Each Complete, Discover and Collect
 * call rejects empty or duplicate ids, changes a list, saves and raises the matching JourneyEvents
 * event. Changes wrapped in Batch defer their saves into one write, run
 * AchievementService.Evaluate once before that write, then raise ProgressChanged. Play time
 * accumulates in Update while a chapter is active and unpaused, and it is written every 30
 * seconds, on application pause or quit, and before scene loads. Pause state drives Time.timeScale
 * and is announced through PauseStateChanged. GameProgressData is the serialized save shape, and
 * GameSettingsData carries settings values with defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LucillesJourney.Gamification;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace LucillesJourney.Core
{
    public class GameManager : MonoBehaviour
    {
        public delegate void PauseStateHandler(bool isPaused);

        /// <summary>
        /// Backing field for the singleton; Awake sets it for a GameManager placed in a scene, and
        /// Instance sets it for one it creates.
        /// </summary>
        private static GameManager instance;

        private GameProgressData progress;
        /// <summary>
        /// Nesting depth of Batch calls; Save writes only at depth 0, so saves inside a batch are
        /// deferred.
        /// </summary>
        private int batchDepth;
        /// <summary>
        /// Records that a Save was requested inside a batch, so the outermost batch writes once
        /// when it closes.
        /// </summary>
        private bool dirty;
        /// <summary>
        /// Seconds added to playTimeSeconds since the last write; every write resets it because the
        /// write already includes that time.
        /// </summary>
        private float unsavedPlayTime;

        public ChapterId CurrentChapterId { get; set; } = ChapterId.None;

        public static GameManager Instance
        {
            get
            {
                // On first access with no instance, a new persistent GameObject is created; its
                // Awake runs during AddComponent, finds no instance yet, and loads progress.
                if (instance == null)
                {
                    GameObject go = new GameObject("GameManager");
                    instance = go.AddComponent<GameManager>();
                    DontDestroyOnLoad(go);
                }
                return instance;
            }
        }

        public bool IsPaused { get; private set; }

        public event PauseStateHandler PauseStateChanged;

        private void Awake()
        {
            // A second GameManager, such as one placed in a later scene, destroys itself so the
            // persistent one keeps its loaded progress.
            if (instance != null && instance != this)
            {
                Destroy(gameObject);
                return;
            }
            instance = this;
            DontDestroyOnLoad(gameObject);

            if (progress == null)
            {
                progress = SaveSystem.LoadProgress();
            }
        }

        private void Update()
        {
            // Counts time only inside a chapter and while unpaused; it uses unscaled time, so the
            // value of Time.timeScale does not change the count.
            if (CurrentChapterId == ChapterId.None || IsPaused) return;
            float delta = Time.unscaledDeltaTime;
            progress.playTimeSeconds += delta;
            unsavedPlayTime += delta;
            // Example: at 60 fps about 1800 frames pass before the accumulated 30 s triggers a
            // write.
            if (unsavedPlayTime >= 30f) FlushPlayTime();
        }

        private void OnApplicationPause(bool paused)
        {
            if (paused) FlushPlayTime();
        }

        private void OnApplicationQuit()
        {
            FlushPlayTime();
        }

        private void FlushPlayTime()
        {
            // Skips the write when no time has accumulated since the last save or when progress is
            // not loaded yet.
            if (unsavedPlayTime <= 0f || progress == null) return;
            unsavedPlayTime = 0f;
            SaveSystem.SaveProgress(progress);
        }

        private void Save()
        {
            // Inside a batch this only marks dirty; the outermost Batch calls Save again once the
            // depth is 0.
            if (batchDepth > 0)
            {
                dirty = true;
                return;
            }
            unsavedPlayTime = 0f;
            SaveSystem.SaveProgress(progress);
        }

        // Folds a burst of progress mutations into one evaluation and one write.
        // Callbacks observing individual writes (banner per achievement) can be
        // superseded; the persisted state is still complete.
        public void Batch(Action changes)
        {
            // Nested calls, such as CompleteObjective completing a composite, only deepen the
            // count; only the outermost batch evaluates, saves and raises ProgressChanged.
            batchDepth++;
            try
            {
                changes?.Invoke();
            }
            finally
            {
                // Evaluate before closing the batch so persisted achievements land
                // in the same write as the objectives that earned them.
                if (batchDepth == 1) AchievementService.Evaluate();
                // Because this sits in finally, the batch also closes when changes throws.
                batchDepth--;
                if (batchDepth == 0)
                {
                    if (dirty)
                    {
                        dirty = false;
                        // Depth is 0 now, so this Save writes, including any achievements Evaluate
                        // just granted.
                        Save();
                    }
                    JourneyEvents.RaiseProgressChanged();
                }
            }
        }

        public bool IsObjectiveComplete(string objectiveId)
        {
            return !string.IsNullOrEmpty(objectiveId) &&
                   progress.completedObjectiveIds.Contains(objectiveId);
        }

        public bool CompleteObjective(string objectiveId)
        {
            // Empty or already-complete ids return false without opening a batch, so duplicate
            // completions raise nothing.
            if (string.IsNullOrEmpty(objectiveId) || progress.completedObjectiveIds.Contains(objectiveId)) return false;
            Batch(() =>
            {
                progress.completedObjectiveIds.Add(objectiveId);
                Save();
                // Listeners run while the batch is still open, so progress they add, such as a
                // chapter completion, joins the same write.
                JourneyEvents.RaiseObjectiveCompleted(objectiveId);
                // A composite step may be the one a journal milestone waits on: completing
                // the final step closes the composite in the same batch, so the chapter
                // advances on a composite-only criterion without any special case.
                if (JourneyCatalog.TryGetObjective(objectiveId, out ObjectiveInfo step)
                    && !string.IsNullOrEmpty(step.ParentId)
                    && JourneyCatalog.TryGetObjective(step.ParentId, out ObjectiveInfo composite)
                    && composite.StepIds.All(IsObjectiveComplete))
                {
                    // The recursion nests inside the open batch, so the composite's id, event and
                    // save join the same write; a composite that has its own parent is checked the
                    // same way.
                    CompleteObjective(composite.Id);
                }
            });
            return true;
        }

        /// <summary>
        /// Wrapper that discards CompleteObjective's result.
        /// </summary>
        public void MarkObjectiveComplete(string objectiveId) => CompleteObjective(objectiveId);

        public bool IsMemoryDiscovered(string memoryId)
        {
            return !string.IsNullOrEmpty(memoryId) && progress.discoveredMemoryIds.Contains(memoryId);
        }

        public bool DiscoverMemory(string memoryId)
        {
            if (string.IsNullOrEmpty(memoryId) || progress.discoveredMemoryIds.Contains(memoryId)) return false;
            Batch(() =>
            {
                progress.discoveredMemoryIds.Add(memoryId);
                Save();
                JourneyEvents.RaiseMemoryDiscovered(memoryId);
            });
            return true;
        }

        public void MarkMemoryDiscovered(string memoryId) => DiscoverMemory(memoryId);

        public bool IsKeepsakeCollected(string keepsakeId)
        {
            return !string.IsNullOrEmpty(keepsakeId) && progress.discoveredKeepsakeIds.Contains(keepsakeId);
        }

        public bool CollectKeepsake(string keepsakeId)
        {
            if (string.IsNullOrEmpty(keepsakeId) || progress.discoveredKeepsakeIds.Contains(keepsakeId)) return false;
            Batch(() =>
            {
                progress.discoveredKeepsakeIds.Add(keepsakeId);
                Save();
                JourneyEvents.RaiseKeepsakeCollected(keepsakeId);
            });
            return true;
        }

        public bool IsEntryViewed(string entryKey)
        {
            return progress.viewedEntryIds.Contains(entryKey);
        }

        public void MarkEntryViewed(string entryKey)
        {
            if (string.IsNullOrEmpty(entryKey) || progress.viewedEntryIds.Contains(entryKey)) return;
            progress.viewedEntryIds.Add(entryKey);
            Save();
            // This method is not batched; ProgressChanged is raised here only at depth 0, because
            // an open batch raises it when it closes.
            if (batchDepth == 0) JourneyEvents.RaiseProgressChanged();
        }

        public bool IsChapterCompleted(ChapterId chapterId)
        {
            // Chapters are stored by enum name, so renaming an enum member no longer matches saved
            // entries.
            return progress.completedChapterIds.Contains(chapterId.ToString());
        }

        public bool CompleteChapter(ChapterId chapterId)
        {
            if (chapterId == ChapterId.None || IsChapterCompleted(chapterId)) return false;
            Batch(() =>
            {
                progress.completedChapterIds.Add(chapterId.ToString());
                // Unlocks the following index, capped at 5. Example: completing the chapter with
                // value 2 raises the highest index to 3 unless it is already higher, while
                // completing value 5 changes nothing.
                int next = (int)chapterId + 1;
                if (next <= 5 && next > progress.highestUnlockedChapterIndex)
                {
                    progress.highestUnlockedChapterIndex = next;
                }
                Save();
                JourneyEvents.RaiseChapterCompleted(chapterId);
            });
            return true;
        }

        public bool IsAchievementUnlocked(string achievementId)
        {
            return !string.IsNullOrEmpty(achievementId) && progress.unlockedAchievementIds.Contains(achievementId);
        }

        // Grants are the catalog service's job; it must not reenter its own pass.
        internal bool UnlockAchievement(string achievementId)
        {
            // When reached from Batch's evaluation the depth is still 1, so the Save below only
            // marks dirty and the outer batch writes.
            if (string.IsNullOrEmpty(achievementId) || progress.unlockedAchievementIds.Contains(achievementId)) return false;
            progress.unlockedAchievementIds.Add(achievementId);
            Save();
            JourneyEvents.RaiseAchievementUnlocked(achievementId);
            return true;
        }

        public bool IsEnvironmentState(string key)
        {
            return !string.IsNullOrEmpty(key) && progress.environmentStates.Contains(key);
        }

        public void SetEnvironmentState(string key, bool value = true)
        {
            // Returns early when the stored state already matches, so removing an absent key or
            // adding a present one raises no event.
            if (string.IsNullOrEmpty(key) || IsEnvironmentState(key) == value) return;
            if (value) progress.environmentStates.Add(key);
            else progress.environmentStates.Remove(key);
            Save();
            JourneyEvents.RaiseEnvironmentStateChanged(key, value);
        }

        public float PlayTimeSeconds => progress.playTimeSeconds;

        public bool HasChapterIntroPlayed(ChapterId chapterId)
        {
            return progress.introShownForChapter.Contains(chapterId.ToString());
        }

        public void MarkChapterIntroPlayed(ChapterId chapterId)
        {
            string key = chapterId.ToString();
            if (progress.introShownForChapter.Contains(key)) return;
            progress.introShownForChapter.Add(key);
            Save();
        }

        public int HighestUnlockedChapterIndex => progress.highestUnlockedChapterIndex;

        public void UnlockChapter(int chapterIndex)
        {
            // Only raises the index, and the stored value is capped at 5. Example: with 3 stored,
            // an index of 7 is saved as 5.
            if (chapterIndex <= progress.highestUnlockedChapterIndex) return;
            progress.highestUnlockedChapterIndex = Mathf.Min(chapterIndex, 5);
            Save();
            if (batchDepth == 0) JourneyEvents.RaiseProgressChanged();
        }

        public string FinalChoiceId => progress.finalChoiceId;
        public string FinalChoiceLabel => progress.finalChoiceLabel;
        public bool HasFinalChoice => !string.IsNullOrEmpty(progress.finalChoiceId);

        public void SetFinalChoice(string choiceId, string choiceLabel = "")
        {
            // There is no duplicate check, so each call overwrites the earlier choice, saves and
            // raises the event again.
            Batch(() =>
            {
                progress.finalChoiceId = choiceId;
                progress.finalChoiceLabel = choiceLabel;
                Save();
                JourneyEvents.RaiseFinalChoiceRecorded();
            });
        }

        public void StartNewGame()
        {
            // Only the in-memory progress is replaced here; the fresh data is written at the next
            // save.
            progress = new GameProgressData { saveVersion = GameProgressData.CurrentSaveVersion };
            SaveSystem.DeleteProgress();
            CurrentChapterId = ChapterId.None;
            JourneyEvents.RaiseProgressChanged();
        }

        // Swaps the real save aside so the full flow can run from an empty
        // state; RestoreProgressAfterTesting puts the player's save back.
        // Returns false if the backup could not be taken, in which case the
        // real save was left untouched.
        public bool ResetProgressForTesting()
        {
            if (!SaveSystem.BackupAndDeleteProgressForTesting()) return false;
            progress = new GameProgressData { saveVersion = GameProgressData.CurrentSaveVersion };
            CurrentChapterId = ChapterId.None;
            JourneyEvents.RaiseProgressChanged();
            return true;
        }

        public bool RestoreProgressAfterTesting()
        {
            if (!SaveSystem.RestoreTestBackup()) return false;
            // Reloads from disk after the backup is restored, which discards progress made during
            // testing.
            progress = SaveSystem.LoadProgress();
            JourneyEvents.RaiseProgressChanged();
            return true;
        }

        public void LoadScene(string sceneName)
        {
            if (string.IsNullOrEmpty(sceneName))
            {
                Debug.LogWarning("GameManager.LoadScene called with an empty scene name.");
                return;
            }
            // Unpauses, raising PauseStateChanged only if the game was paused, and forces
            // timeScale to 1 in either case. It then writes play time and clears the chapter, so
            // Update stops counting until a ChapterManager sets it again.
            SetPaused(false);
            Time.timeScale = 1f;
            FlushPlayTime();
            CurrentChapterId = ChapterId.None;
            SceneManager.LoadScene(sceneName);
        }

        public void ReturnToMainMenu()
        {
            LoadScene("MainMenu");
        }

        public void QuitGame()
        {
            Application.Quit();
        }

        public void SetPaused(bool paused)
        {
            // Returns when unchanged, so PauseStateChanged fires only on real transitions.
            if (IsPaused == paused) return;
            IsPaused = paused;
            Time.timeScale = paused ? 0f : 1f;
            PauseStateChanged?.Invoke(paused);
        }

        public void TogglePause()
        {
            SetPaused(!IsPaused);
        }
    }

    [Serializable]
    public class GameProgressData
    {
        /// <summary>
        /// Stamped into fresh progress by StartNewGame and ResetProgressForTesting.
        /// </summary>
        public const int CurrentSaveVersion = 2;

        public int saveVersion;
        /// <summary>
        /// Highest chapter enum value the player may enter; UnlockChapter and CompleteChapter cap
        /// it at 5.
        /// </summary>
        public int highestUnlockedChapterIndex;
        public float playTimeSeconds;
        /// <summary>
        /// These lists act as sets: the mutators check Contains before Add, so they never add a
        /// duplicate.
        /// </summary>
        public List<string> completedObjectiveIds = new List<string>();
        public List<string> discoveredMemoryIds = new List<string>();
        public List<string> introShownForChapter = new List<string>();
        public List<string> discoveredKeepsakeIds = new List<string>();
        /// <summary>
        /// Holds enum names, as does introShownForChapter.
        /// </summary>
        public List<string> completedChapterIds = new List<string>();
        public List<string> unlockedAchievementIds = new List<string>();
        /// <summary>
        /// Holds only the keys whose state is true; an absent key reads as false.
        /// </summary>
        public List<string> environmentStates = new List<string>();
        public List<string> viewedEntryIds = new List<string>();
        public string finalChoiceId = "";
        public string finalChoiceLabel = "";
    }

    [Serializable]
    public struct GameSettingsData
    {
        public float masterVolume;
        public float textScale;
        public float musicVolume;
        public float sfxVolume;
        public bool reducedMotion;

        /// <summary>
        /// Starting values: full master and effects volume, music at 0.7, normal text scale, and
        /// reduced motion off.
        /// </summary>
        public static GameSettingsData Default => new GameSettingsData
        {
            masterVolume = 1f,
            textScale = 1f,
            musicVolume = 0.7f,
            sfxVolume = 1f,
            reducedMotion = false
        };
    }
}
