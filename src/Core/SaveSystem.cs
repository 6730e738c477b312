/*
 * Persists player settings in PlayerPrefs and journey progress as a JSON file, with a rolling
 * backup and a quarantine for unreadable files. Loading tries the primary file, then the backup,
 * then a fresh object, and every result passes through Sanitize, which cleans lists, clamps fields
 * and migrates old save versions. Saving writes a temp file, copies the existing primary to the
 * backup, then copies the temp over the primary. A path override and a stash-and-restore pair let
 * tests work against a separate or emptied save.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace LucillesJourney.Core
{
    public static class SaveSystem
    {
        private const string VolumeKey = "LJ_MasterVolume";
        private const string TextScaleKey = "LJ_TextScale";
        private const string ReducedMotionKey = "LJ_ReducedMotion";
        private const string MusicVolumeKey = "LJ_MusicVolume";
        private const string SfxVolumeKey = "LJ_SfxVolume";

        private static string progressPathOverride;
        /// <summary>
        /// Resolution order is a testing override, then a non-empty LJ_SAVE_PATH environment
        /// variable, then the default file in persistentDataPath. It is recomputed on each access,
        /// so the backup, temp and test paths follow it.
        /// </summary>
        private static string ProgressPath =>
            !string.IsNullOrEmpty(progressPathOverride)
                ? progressPathOverride
                : System.Environment.GetEnvironmentVariable("LJ_SAVE_PATH")
                    is { } overridden && !string.IsNullOrEmpty(overridden)
                        ? overridden
                        : Path.Combine(Application.persistentDataPath, "lucillesjourney_save.json");
        /// <summary>
        /// Holds the primary file as it stood before the last SaveProgress replaced it.
        /// </summary>
        private static string BackupPath => ProgressPath + ".bak";
        /// <summary>
        /// Kept apart from the .bak file so DeleteProgress does not remove a stashed test save.
        /// </summary>
        private static string TestBackupPath => ProgressPath + ".testbackup";

        public static string SaveFolder => Application.persistentDataPath;

        /// <summary>
        /// A null or empty path restores the normal resolution order.
        /// </summary>
        public static void UseProgressPathForTesting(string path) => progressPathOverride = path;

        public static GameSettingsData LoadSettings()
        {
            // Each key never written falls back to the matching default.
            var defaults = GameSettingsData.Default;
            return new GameSettingsData
            {
                masterVolume = PlayerPrefs.GetFloat(VolumeKey, defaults.masterVolume),
                textScale = PlayerPrefs.GetFloat(TextScaleKey, defaults.textScale),
                musicVolume = PlayerPrefs.GetFloat(MusicVolumeKey, defaults.musicVolume),
                sfxVolume = PlayerPrefs.GetFloat(SfxVolumeKey, defaults.sfxVolume),
                reducedMotion = PlayerPrefs.GetInt(ReducedMotionKey, defaults.reducedMotion ? 1 : 0) == 1,
            };
        }

        public static void SaveSettings(GameSettingsData data)
        {
            PlayerPrefs.SetFloat(VolumeKey, data.masterVolume);
            PlayerPrefs.SetFloat(TextScaleKey, data.textScale);
            PlayerPrefs.SetFloat(MusicVolumeKey, data.musicVolume);
            PlayerPrefs.SetFloat(SfxVolumeKey, data.sfxVolume);
            // The bool is stored as 1 or 0 because PlayerPrefs has no bool type.
            PlayerPrefs.SetInt(ReducedMotionKey, data.reducedMotion ? 1 : 0);
            PlayerPrefs.Save();
        }

        public static GameProgressData LoadProgress()
        {
            // A corrupt primary file falls back to the last good backup instead of resetting
            // the player to a blank journey — progress is precious and must fail soft.
            var progress = TryRead(ProgressPath, quarantineOnFailure: true)
                           ?? TryRead(BackupPath, quarantineOnFailure: false);
            if (progress == null)
            {
                progress = new GameProgressData();
            }

            return Sanitize(progress);
        }

        /// <summary>
        /// Returns null for a missing file, a read or parse exception, or JSON that yields null;
        /// only the last two cases reach the quarantine step.
        /// </summary>
        private static GameProgressData TryRead(string path, bool quarantineOnFailure)
        {
            if (!File.Exists(path))
            {
                return null;
            }

            try
            {
                var json = File.ReadAllText(path);
                var data = JsonUtility.FromJson<GameProgressData>(json);
                if (data != null)
                {
                    return data;
                }
            }
            catch (System.Exception exception)
            {
                Debug.LogWarning($"SaveSystem: failed to read '{Path.GetFileName(path)}'. {exception.Message}");
            }

            // Only the primary is renamed; the backup is read without quarantine and stays in
            // place.
            if (quarantineOnFailure)
            {
                // Keep the unreadable file for diagnosis instead of letting it be overwritten.
                try { File.Move(path, path + ".corrupt", overwrite: true); } catch (System.Exception) { }
            }

            return null;
        }

        public static void SaveProgress(GameProgressData data)
        {
            // Write to a temp file and promote it atomically, so a crash or power loss mid-write
            // leaves the last valid copy instead of destroying the only save.
            try
            {
                // Stamping the current version means Sanitize will not rerun the migration on this
                // file.
                data.saveVersion = GameProgressData.CurrentSaveVersion;
                var json = JsonUtility.ToJson(data, true);
                var temp = ProgressPath + ".tmp";
                File.WriteAllText(temp, json);

                if (File.Exists(ProgressPath))
                {
                    // Copies before the primary is overwritten, so the backup holds the save from
                    // before this call.
                    File.Copy(ProgressPath, BackupPath, overwrite: true);
                }

                File.Copy(temp, ProgressPath, overwrite: true);
                File.Delete(temp);
            }
            catch (System.Exception exception)
            {
                // Errors are logged and not rethrown, so the caller gets no signal that saving
                // failed.
                Debug.LogWarning($"SaveSystem: failed to save progress. {exception.Message}");
            }
        }

        /// <summary>
        /// Removes duplicate and blank entries and clamps numeric fields. Called on every load
        /// so a hand-edited or legacy file cannot put the journey into an unreachable state.
        /// </summary>
        public static GameProgressData Sanitize(GameProgressData data)
        {
            // Clean also turns a null list into an empty one.
            data.completedObjectiveIds = Clean(data.completedObjectiveIds);
            data.discoveredMemoryIds = Clean(data.discoveredMemoryIds);
            data.introShownForChapter = Clean(data.introShownForChapter);
            data.discoveredKeepsakeIds = Clean(data.discoveredKeepsakeIds);
            data.completedChapterIds = Clean(data.completedChapterIds);
            data.unlockedAchievementIds = Clean(data.unlockedAchievementIds);
            data.environmentStates = Clean(data.environmentStates);
            data.viewedEntryIds = Clean(data.viewedEntryIds);
            // Null strings from an older or edited file become empty.
            data.finalChoiceId ??= "";
            data.finalChoiceLabel ??= "";
            // Clamp to the last chapter so a stray value can never unlock chapters the
            // journey has not reached (or point past the end of the set).
            data.highestUnlockedChapterIndex =
                Mathf.Clamp(data.highestUnlockedChapterIndex, 0, 5);

            // A NaN or negative play time resets to 0.
            if (float.IsNaN(data.playTimeSeconds) || data.playTimeSeconds < 0f)
            {
                data.playTimeSeconds = 0f;
            }

            // Migrate saves written before chapter completion was tracked explicitly: everything
            // below the unlocked frontier had been cleared, so record it.
            if (data.saveVersion < 2)
            {
                // Example: an old save with highestUnlockedChapterIndex 3 gains the ChapterId
                // names for indices 0, 1 and 2, each added only if absent.
                for (var index = 0; index < data.highestUnlockedChapterIndex; index++)
                {
                    var id = ((ChapterId)index).ToString();
                    if (!data.completedChapterIds.Contains(id))
                    {
                        data.completedChapterIds.Add(id);
                    }
                }

                // The version bump is in memory only and reaches disk on the next SaveProgress.
                data.saveVersion = GameProgressData.CurrentSaveVersion;
            }

            return data;
        }

        /// <summary>
        /// Keeps the first occurrence of each trimmed id, in order; [" a", "a", "", "b"] becomes
        /// ["a", "b"].
        /// </summary>
        private static List<string> Clean(List<string> source)
        {
            var result = new List<string>();
            if (source == null)
            {
                return result;
            }

            var seen = new HashSet<string>();
            foreach (var id in source)
            {
                if (string.IsNullOrWhiteSpace(id))
                {
                    continue;
                }

                var trimmed = id.Trim();
                if (seen.Add(trimmed))
                {
                    result.Add(trimmed);
                }
            }

            return result;
        }

        /// <summary>
        /// Removes the primary and the backup so the next load starts fresh; .corrupt and
        /// .testbackup files are left.
        /// </summary>
        public static void DeleteProgress()
        {
            if (File.Exists(ProgressPath))
            {
                File.Delete(ProgressPath);
            }

            if (File.Exists(BackupPath))
            {
                File.Delete(BackupPath);
            }
        }

        /// <summary>
        /// Returns false when a stash already exists, so an earlier stash is never replaced.
        /// Returns true even when there was no save to stash.
        /// </summary>
        public static bool BackupAndDeleteProgressForTesting()
        {
            if (File.Exists(TestBackupPath))
            {
                return false;
            }

            if (File.Exists(ProgressPath))
            {
                File.Copy(ProgressPath, TestBackupPath, overwrite: false);
            }

            DeleteProgress();
            return true;
        }

        /// <summary>
        /// Copies the stash back over whatever the tests wrote, then deletes it; returns false when
        /// nothing was stashed.
        /// </summary>
        public static bool RestoreTestBackup()
        {
            if (!File.Exists(TestBackupPath))
            {
                return false;
            }

            File.Copy(TestBackupPath, ProgressPath, overwrite: true);
            File.Delete(TestBackupPath);
            return true;
        }
    }
}
