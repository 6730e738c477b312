/*
 * Checks GameManager's progress rules and the JourneyStats queries. Fresh boots a game and deletes
 * its saved progress, so each test starts with no save file and no backup. Apply turns a short
 * comma list of ids into calls on the manager. Results are read through the manager's queries,
 * JourneyEvents subscriptions, and the text of the save file and its .bak sibling.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LucillesJourney.Core;
using LucillesJourney.Gamification;
using Xunit;

namespace LucillesJourney.Tests
{
    /// <summary>The rules chapter play rests on: GameManager's progress writes and JourneyStats.</summary>
    public class RulesTests
    {
        private static GameManager Gm => GameManager.Instance;

        /// <summary>A game on the menu with no save file; a second write would leave a .bak.</summary>
        private static Game Fresh(out string save)
        {
            var game = new Game();
            save = Path.Combine(game.DataPath, "lucillesjourney_save.json");
            // With the save deleted, the first write creates the file and only a second write
            // leaves a .bak, so a missing .bak means exactly one write.
            SaveSystem.DeleteProgress();
            return game;
        }

        /// <summary>
        /// Progress given as ids: "#Chapter" completes a chapter, "m:id" discovers a memory,
        /// "@Chapter" makes it the current one, any other id completes an objective.
        /// </summary>
        private static void Apply(string progress)
        {
            // Empty entries are dropped, so "" applies nothing and p[0] is never read on an empty
            // id. Enum.Parse throws on a chapter name that does not exist.
            foreach (string p in progress.Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                if (p[0] == '#') Gm.CompleteChapter(Enum.Parse<ChapterId>(p.Substring(1)));
                else if (p[0] == '@') Gm.CurrentChapterId = Enum.Parse<ChapterId>(p.Substring(1));
                else if (p.StartsWith("m:")) Gm.DiscoverMemory(p.Substring(2));
                else Gm.CompleteObjective(p);
            }
        }

        [Fact]
        public void ABatchWritesOnceWithItsAchievementsAndRaisesProgressOnce()
        {
            using var game = Fresh(out string save);
            int changed = 0;
            Action count = () => changed++;
            JourneyEvents.ProgressChanged += count;
            // Inside the batch nothing is on disk yet. After it there is one ProgressChanged, no
            // .bak and one file holding the objective, the environment state and first_memory, so
            // the whole batch was written once.
            Gm.Batch(() =>
            {
                Gm.CompleteObjective("ch1_photo");
                Gm.DiscoverMemory("ch1_photo");
                Gm.SetEnvironmentState("ch1_photo_done");
                Assert.False(File.Exists(save));
            });
            // The handler is removed so later tests do not count against this one.
            JourneyEvents.ProgressChanged -= count;
            Assert.Equal(1, changed);
            Assert.False(File.Exists(save + ".bak"));
            string json = File.ReadAllText(save);
            foreach (string part in new[] { "ch1_photo", "ch1_photo_done", "first_memory" }) Assert.Contains(part, json);
        }

        [Fact]
        public void TheLastStepClosesItsCompositeInTheSameBatch()
        {
            using var game = Fresh(out string save);
            var completed = new List<string>();
            JourneyEvents.ObjectiveCompleted += completed.Add;
            Apply("ch4_pack_photo,ch4_pack_documents");
            Assert.False(Gm.IsObjectiveComplete("ch4_pack"));
            // The third pack step returns true and completes ch4_pack after itself, in the same
            // order as the events. Repeating it returns false and raises nothing.
            Assert.True(Gm.CompleteObjective("ch4_pack_food"));
            Assert.False(Gm.CompleteObjective("ch4_pack_food"));
            Assert.Equal(new[] { "ch4_pack_photo", "ch4_pack_documents", "ch4_pack_food", "ch4_pack" }, completed);
            Assert.True(Gm.IsAchievementUnlocked("ready_to_leave"));
            Assert.Contains("ready_to_leave", File.ReadAllText(save));
        }

        [Theory]
        [InlineData(ChapterId.OrdinaryLife, 1)]
        [InlineData(ChapterId.SecondChance, 0)]
        public void CompletingAChapterOnceUnlocksTheNextUpToTheLast(ChapterId chapter, int highest)
        {
            using var game = Fresh(out _);
            Assert.True(Gm.CompleteChapter(chapter));
            Assert.False(Gm.CompleteChapter(chapter));
            Assert.Equal(highest, Gm.HighestUnlockedChapterIndex);
        }

        [Fact]
        public void UnlockChapterIsCappedAtTheLastAndNeverLowers()
        {
            using var game = Fresh(out _);
            // ChapterId.None cannot be completed.
            Assert.False(Gm.CompleteChapter(ChapterId.None));
            // Asking for 9 is capped at index 5, and a later request for 2 does not lower it.
            Gm.UnlockChapter(9);
            Assert.Equal(5, Gm.HighestUnlockedChapterIndex);
            Gm.UnlockChapter(2);
            Assert.Equal(5, Gm.HighestUnlockedChapterIndex);
        }

        [Fact]
        public void AnEnvironmentStateWritesAndRaisesOnlyWhenItChanges()
        {
            using var game = Fresh(out string save);
            var changes = new List<string>();
            JourneyEvents.EnvironmentStateChanged += (key, value) => changes.Add(key + "=" + value);
            // The value defaults to true, and setting true again changes nothing. An empty key is
            // ignored, so the single write leaves no .bak. Then false changes it once and a second
            // false does nothing. The cleared key no longer appears in the file.
            Gm.SetEnvironmentState("gate");
            Gm.SetEnvironmentState("gate", true);
            Gm.SetEnvironmentState("");
            Assert.False(File.Exists(save + ".bak"));
            Assert.True(Gm.IsEnvironmentState("gate"));
            Assert.False(Gm.IsEnvironmentState(""));
            Gm.SetEnvironmentState("gate", false);
            Gm.SetEnvironmentState("gate", false);
            Assert.False(Gm.IsEnvironmentState("gate"));
            Assert.Equal(new[] { "gate=True", "gate=False" }, changes);
            Assert.DoesNotContain("\"gate\"", File.ReadAllText(save));
        }

        [Theory]
        [InlineData(ChapterId.OrdinaryLife, "", ChapterState.Available)]
        [InlineData(ChapterId.TheMarket, "", ChapterState.Locked)]
        [InlineData(ChapterId.OrdinaryLife, "@OrdinaryLife", ChapterState.InProgress)]
        [InlineData(ChapterId.OrdinaryLife, "m:ch1_shelf", ChapterState.InProgress)]
        [InlineData(ChapterId.OrdinaryLife, "ch1_photo,#OrdinaryLife", ChapterState.Completed)]
        [InlineData(ChapterId.OrdinaryLife, "ch1_photo,m:ch1_shelf,ch1_ks_wateringcan,#OrdinaryLife", ChapterState.FullyExplored)]
        [InlineData(ChapterId.SecondChance, "#SecondChance", ChapterState.Completed)]
        public void ChapterStatesFollowUnlockProgressAndCompletion(ChapterId chapter, string progress, ChapterState state)
        {
            using var game = Fresh(out _);
            Apply(progress);
            Assert.Equal(state, JourneyStats.GetChapter(chapter).State);
        }

        [Theory]
        [InlineData(ChapterId.Displacement, "", "ch4_pack")]
        [InlineData(ChapterId.Displacement, "ch4_pack_documents,ch4_pack_food,ch4_pack_photo", "ch4_depart")]
        [InlineData(ChapterId.SecondChance, "ch6_settle,ch6_work", "ch6_decision")]
        [InlineData(ChapterId.OrdinaryLife, "ch1_garden,ch1_breakfast", null)]
        public void NextMainObjectiveIsTheFirstUndoneOneWhoseRequirementsAreMet(ChapterId chapter, string progress, string next)
        {
            using var game = Fresh(out _);
            Apply(progress);
            Assert.Equal(next, JourneyStats.NextMainObjective(chapter)?.Id);
        }

        [Theory]
        [InlineData(125f, "2m 05s")]
        [InlineData(90061f, "25h 01m")]
        [InlineData(-5f, "0m 00s")]
        public void FormatPlayTime(float seconds, string text)
        {
            Assert.Equal(text, JourneyStats.FormatPlayTime(seconds));
        }

        [Fact]
        public void PercentRoundsHalvesToEven()
        {
            // 0.375 is 37.5%, a tie that rounds to the even 38.
            Assert.Equal("38%", JourneyStats.Percent(0.375f));
        }
    }
}
