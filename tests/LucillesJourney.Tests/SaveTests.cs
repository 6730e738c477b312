/*
 * Tests save persistence: each progress change rewrites the JSON save and keeps the previous copy
 * as .bak. An unreadable primary is renamed .corrupt, and loading then falls back to the backup or
 * to a fresh journey. WithFiles places hand-written files in the game's data folder before
 * booting, so those cases run the real load path, and Read and Saved inspect what was written
 * afterwards. Other cases call SaveSystem.Sanitize directly, or check when play time is written,
 * the LJ_SAVE_PATH override, starting over and settings clamping, all through the static
 * Game.Manager and SettingsManager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LucillesJourney.Core;
using UnityEngine;
using Xunit;

namespace LucillesJourney.Tests
{
    public class SaveTests
    {
        /// <summary>
        /// Base name in game.DataPath; the backup, corrupt copy and staging file checked below are
        /// this name plus .bak, .corrupt and .tmp.
        /// </summary>
        private const string SaveFile = "lucillesjourney_save.json";

        /// <summary>A game booted on hand-written save files (null leaves one out).</summary>
        private static Game WithFiles(string save, string backup = null)
        {
            // boot: false lets the files exist before anything reads them; Host.Boot then runs the
            // load, and two seconds of waiting reach the menu as in the other tests.
            var game = new Game(boot: false);
            if (save != null) File.WriteAllText(Path.Combine(game.DataPath, SaveFile), save);
            if (backup != null) File.WriteAllText(Path.Combine(game.DataPath, SaveFile + ".bak"), backup);
            game.Host.Boot();
            return game.Do("wait 2");
        }

        private static string Read(Game game, string suffix = "") => File.ReadAllText(Path.Combine(game.DataPath, SaveFile + suffix));

        /// <summary>
        /// Parses the file back into GameProgressData so assertions compare fields rather than raw
        /// text.
        /// </summary>
        private static GameProgressData Saved(Game game, string suffix = "") => JsonUtility.FromJson<GameProgressData>(Read(game, suffix));

        [Fact]
        public void EveryChangeIsWrittenWithThePreviousCopyKeptAsBak()
        {
            using var game = new Game();
            // Beginning the journey records chapter one's intro as shown, which is the first
            // write; completing an objective is the second, so .bak must then hold the first
            // state, with the intro but without the objective.
            game.Do("wait 2", "click Begin Journey", "wait 1");
            Assert.Contains("OrdinaryLife", Saved(game).introShownForChapter);
            Game.Manager.CompleteObjective("ch1_garden");
            Assert.Contains("ch1_garden", Saved(game).completedObjectiveIds);
            Assert.DoesNotContain("ch1_garden", Saved(game, ".bak").completedObjectiveIds);
            Assert.Contains("OrdinaryLife", Saved(game, ".bak").introShownForChapter);
            // After a completed write no .tmp staging file remains next to the save.
            Assert.False(File.Exists(Path.Combine(game.DataPath, SaveFile + ".tmp")));
        }

        [Theory]
        [InlineData("not json at all")]
        [InlineData("null")]
        public void AnUnreadableSaveIsQuarantinedAndTheGameContinuesFromTheBak(string broken)
        {
            // The backup unlocks chapter 2; the primary is either plain text or the JSON literal
            // null, and both must count as unreadable.
            using var game = WithFiles(broken, "{\"saveVersion\":2,\"highestUnlockedChapterIndex\":2}");
            // The broken primary's exact text survives under .corrupt, and the primary name is
            // left free.
            Assert.Equal(broken, Read(game, ".corrupt"));
            Assert.False(File.Exists(Path.Combine(game.DataPath, SaveFile)));
            Assert.Equal(2, Game.Manager.HighestUnlockedChapterIndex);
            // Continue is offered because progress came from the backup rather than a fresh start.
            Assert.Contains("[Continue]", game.Screen());
            // The next write starts the primary again; the backup is left for a later fallback.
            game.Do("click Continue", "wait 1");
            // The first write after continuing recreates the primary with the backup's progress.
            Assert.Equal(2, Saved(game).highestUnlockedChapterIndex);
        }

        [Theory]
        [InlineData("garbage", "also garbage")]
        [InlineData("garbage", null)]
        [InlineData(null, null)]
        public void WithNoReadableCopyAFreshJourneyStarts(string save, string backup)
        {
            // Cases: both copies broken, only a broken primary, and no files at all.
            using var game = WithFiles(save, backup);
            // A fresh journey has index 0, zero play time and Begin Journey instead of Continue.
            Assert.Equal(0, Game.Manager.HighestUnlockedChapterIndex);
            Assert.Equal(0f, Game.Manager.PlayTimeSeconds);
            Assert.Contains("[Begin Journey]", game.Screen());
            // Only the primary is renamed; an unreadable backup stays where it is.
            Assert.Equal(save != null, File.Exists(Path.Combine(game.DataPath, SaveFile + ".corrupt")));
            Assert.Equal(backup != null, File.Exists(Path.Combine(game.DataPath, SaveFile + ".bak")));
        }

        [Fact]
        public void AHandEditedSaveIsCleanedOnLoad()
        {
            // Index 9 exceeds the highest chapter index 5, play time is negative, the objective
            // list mixes a duplicate, a padded copy, blanks and a null, and two fields are null.
            using var game = WithFiles("{\"saveVersion\":2,\"highestUnlockedChapterIndex\":9,\"playTimeSeconds\":-40," +
                                       "\"completedObjectiveIds\":[\"ch1_garden\",\" ch1_garden \",\"\",\"   \",null,\"ch1_breakfast\"]," +
                                       "\"discoveredMemoryIds\":null,\"finalChoiceId\":null}");
            // Loading clamps 9 to 5 and the negative play time to 0.
            Assert.Equal(5, Game.Manager.HighestUnlockedChapterIndex);
            Assert.Equal(0f, Game.Manager.PlayTimeSeconds);
            Assert.True(Game.Manager.IsObjectiveComplete("ch1_garden"));
            Assert.False(Game.Manager.HasFinalChoice);
            game.Do("click Continue", "wait 0.5");
            GameProgressData saved = Saved(game);
            // " ch1_garden " trims to a duplicate of the first entry and is dropped, blanks and
            // null are removed, and first-seen order is kept.
            Assert.Equal(new[] { "ch1_garden", "ch1_breakfast" }, saved.completedObjectiveIds);
            Assert.Empty(saved.discoveredMemoryIds);
            // A null string is written back as "", which is also why HasFinalChoice was false.
            Assert.Equal("", saved.finalChoiceId);
        }

        [Theory]
        [InlineData(float.NaN, 0f)]
        [InlineData(-0.5f, 0f)]
        [InlineData(12.5f, 12.5f)]
        public void SanitizeKeepsPlayTimeAtOrAboveZero(float playTime, float expected)
        {
            // NaN is reset to 0 like a negative value; 12.5 passes through unchanged.
            var data = SaveSystem.Sanitize(new GameProgressData { saveVersion = 2, playTimeSeconds = playTime });
            Assert.Equal(expected, data.playTimeSeconds);
        }

        [Theory]
        [InlineData(-3, 0)]
        [InlineData(5, 5)]
        [InlineData(6, 5)]
        public void SanitizeClampsTheUnlockedChapter(int index, int expected)
        {
            // The valid range is 0..5: -3 becomes 0 and 6 becomes 5.
            var data = SaveSystem.Sanitize(new GameProgressData { saveVersion = 2, highestUnlockedChapterIndex = index });
            Assert.Equal(expected, data.highestUnlockedChapterIndex);
        }

        [Fact]
        public void SanitizeCleansEveryListKeepingFirstSeenOrderAndCase()
        {
            // Keepsakes trace as: "b" kept, "a " trimmed to "a", "B" kept because matching is
            // case-sensitive, "a" duplicates it, " b" trims to a duplicate of "b"; result b, a, B.
            var data = SaveSystem.Sanitize(new GameProgressData
            {
                saveVersion = 2,
                discoveredKeepsakeIds = new List<string> { "b", "a ", "B", "a", " b" },
                environmentStates = null, viewedEntryIds = new List<string> { "", "x", "x" },
                unlockedAchievementIds = null, introShownForChapter = null, finalChoiceLabel = null,
            });
            Assert.Equal(new[] { "b", "a", "B" }, data.discoveredKeepsakeIds);
            Assert.Equal(new[] { "x" }, data.viewedEntryIds);
            Assert.Empty(data.environmentStates);
            Assert.Empty(data.unlockedAchievementIds);
            Assert.Empty(data.introShownForChapter);
            Assert.Equal("", data.finalChoiceLabel);
        }

        [Fact]
        public void AnOldSaveGetsTheChaptersBelowItsFrontierRecordedAsCompleted()
        {
            // A version 1 save with index 3 and TheMarket already listed as completed.
            using var game = WithFiles("{\"saveVersion\":1,\"highestUnlockedChapterIndex\":3,\"completedChapterIds\":[\"TheMarket\"]}");
            Assert.True(Game.Manager.IsChapterCompleted(ChapterId.OrdinaryLife));
            Assert.True(Game.Manager.IsChapterCompleted(ChapterId.BombingAndHiding));
            Assert.False(Game.Manager.IsChapterCompleted(ChapterId.Displacement));
            game.Do("click Continue", "wait 0.5");
            GameProgressData saved = Saved(game);
            Assert.Equal(2, saved.saveVersion);
            // The existing TheMarket entry stays first and is not repeated; the two added ids
            // follow it, and the save is rewritten as version 2.
            Assert.Equal(new[] { "TheMarket", "OrdinaryLife", "BombingAndHiding" }, saved.completedChapterIds);
        }

        [Theory]
        [InlineData(2, 3, 0)]
        [InlineData(1, 0, 0)]
        [InlineData(1, 9, 5)]
        public void OnlyAVersionOneSaveIsMigrated(int version, int index, int expectedCompleted)
        {
            // Version 2 is never migrated; version 1 at index 0 adds nothing; version 1 at 9 is
            // clamped to 5 and records five chapters. Every case ends at version 2.
            var data = SaveSystem.Sanitize(new GameProgressData { saveVersion = version, highestUnlockedChapterIndex = index });
            Assert.Equal(expectedCompleted, data.completedChapterIds.Count);
            Assert.Equal(2, data.saveVersion);
        }

        [Fact]
        public void PlayTimeIsWrittenEveryThirtySecondsOfPlayOnBackgroundAndOnQuit()
        {
            using var game = new Game();
            // Entering chapter one starts the clock and writes once.
            game.Do("wait 2", "click Begin Journey", "wait 1");
            float written = Saved(game).playTimeSeconds;
            // After 27 more seconds fewer than 30 have passed since that write, so the file is
            // unchanged; 3 more cross 30, and the saved time rises by at least 29.
            game.Do("wait 27");
            Assert.Equal(written, Saved(game).playTimeSeconds);
            game.Do("wait 3");
            Assert.True(Saved(game).playTimeSeconds >= written + 29f);

            // Backgrounding and quitting each force a write, so the saved time matches the
            // in-memory value to one decimal place.
            game.Do("wait 2", "background");
            Assert.Equal(Game.Manager.PlayTimeSeconds, Saved(game).playTimeSeconds, 1);
            game.Do("wait 2", "quit");
            Assert.Equal(Game.Manager.PlayTimeSeconds, Saved(game).playTimeSeconds, 1);
        }

        [Fact]
        public void PlayTimeIsCountedOnlyInChaptersAndNotWrittenOnTheMenu()
        {
            using var game = new Game();
            // Forty seconds on the menu, then backgrounding: the clock stays at 0 and no save file
            // is created.
            game.Do("wait 40", "background");
            Assert.Equal(0f, Game.Manager.PlayTimeSeconds);
            Assert.False(File.Exists(Path.Combine(game.DataPath, SaveFile)));
        }

        [Fact]
        public void LjSavePathNamesTheSaveFile()
        {
            // A unique path under the temp folder keeps runs apart; the variable is cleared in
            // finally because it is process-wide and would redirect later tests.
            string path = Path.Combine(Path.GetTempPath(), "lj-tests", Guid.NewGuid().ToString("N") + ".json");
            Environment.SetEnvironmentVariable("LJ_SAVE_PATH", path);
            try
            {
                using var game = new Game();
                game.Do("wait 2", "click Begin Journey", "wait 1");
                Game.Manager.CompleteObjective("ch1_garden");
                Assert.Contains("ch1_garden", File.ReadAllText(path));
                Assert.True(File.Exists(path + ".bak"));
                // With the override set, nothing is written to the default location.
                Assert.False(File.Exists(Path.Combine(game.DataPath, SaveFile)));
            }
            finally
            {
                Environment.SetEnvironmentVariable("LJ_SAVE_PATH", null);
            }
        }

        [Fact]
        public void StartingOverDeletesTheSaveAndBakButKeepsTheCorruptCopy()
        {
            // The broken primary is renamed .corrupt at boot and progress comes from .bak;
            // StartNewGame then removes the save and .bak but leaves .corrupt.
            using var game = WithFiles("broken", "{\"saveVersion\":2,\"highestUnlockedChapterIndex\":1}");
            Game.Manager.StartNewGame();
            Assert.False(File.Exists(Path.Combine(game.DataPath, SaveFile + ".bak")));
            Assert.True(File.Exists(Path.Combine(game.DataPath, SaveFile + ".corrupt")));
            Assert.Equal(0, Game.Manager.HighestUnlockedChapterIndex);
        }

        [Theory]
        [InlineData(-0.5f, 0f)]
        [InlineData(0.4f, 0.4f)]
        [InlineData(1.5f, 1f)]
        public void VolumesAreClampedToZeroToOne(float value, float expected)
        {
            using var game = new Game();
            // Each setter clamps into 0..1, e.g. 1.5 becomes 1 and -0.5 becomes 0; the listener
            // volume follows, and LoadSettings shows the value already persisted.
            SettingsManager.SetMasterVolume(value);
            SettingsManager.SetMusicVolume(value);
            SettingsManager.SetSfxVolume(value);
            Assert.Equal((expected, expected, expected), (SettingsManager.MasterVolume, SettingsManager.MusicVolume, SettingsManager.SfxVolume));
            Assert.Equal(expected, AudioListener.volume);
            Assert.Equal(expected, SaveSystem.LoadSettings().musicVolume);
        }

        [Theory]
        [InlineData(0.5f, 0.8f)]
        [InlineData(1.1f, 1.1f)]
        [InlineData(3f, 1.4f)]
        public void TextScaleIsClampedToItsRange(float value, float expected)
        {
            using var game = new Game();
            // Captures the SettingsChanged payload to show listeners receive the clamped value;
            // the range is 0.8..1.4, so 0.5 rises to 0.8 and 3 falls to 1.4.
            GameSettingsData? heard = null;
            SettingsManager.SettingsChanged += d => heard = d;
            SettingsManager.SetTextScale(value);
            Assert.Equal(expected, SettingsManager.TextScale);
            Assert.Equal(expected, heard?.textScale);
            Assert.Equal(expected, SaveSystem.LoadSettings().textScale);
        }
    }
}
