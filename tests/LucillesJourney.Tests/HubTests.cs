/*
 * Covers the hub and its pages, the achievement rules in AchievementService, and how JourneyUI
 * stacks screens and takes or gives back the game pause. OnMenu boots a Game to the main menu and
 * lets a test set progress straight through GameManager before play. Most tests then begin the
 * journey, open the hub by key or click, and read the rendered screen text. UiPart finds named
 * tiles, rows and cards under the JourneyUI canvas, ignoring inactive ones. The stack tests call
 * JourneyUI directly and check pause and time scale after each pop or close.
 */
using System;
using System.Linq;
using LucillesJourney.Core;
using LucillesJourney.Gamification;
using LucillesJourney.Gamification.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace LucillesJourney.Tests
{
    /// <summary>The hub and its seven pages, the achievements, and JourneyUI's screen stack.</summary>
    public class HubTests
    {
        /// <summary>A game on the menu, with progress prepared through the game's own API.</summary>
        private static Game OnMenu(Action<GameManager> prepare = null)
        {
            var game = new Game();
            game.Do("wait 2");
            // Runs after the two-second wait, when the menu and GameManager exist.
            prepare?.Invoke(GameManager.Instance);
            return game;
        }

        private static JourneyUI Ui => JourneyUI.Instance;

        /// <summary>
        /// Null when no screen is open or another screen is on top.
        /// </summary>
        private static HubScreen Hub => Ui.CurrentScreen as HubScreen;

        /// <summary>A tile, row or card of the JourneyUI canvas, by object name.</summary>
        private static Transform UiPart(string name) =>
            Ui.GetComponentsInChildren<Transform>().FirstOrDefault(t => t.name == name && t.gameObject.activeInHierarchy);

        private static void CompleteChapters(GameManager gm, int count)
        {
            // ChapterId values count up from chapter 1, so this completes the first count
            // chapters.
            for (int i = 0; i < count; i++) gm.CompleteChapter((ChapterId)i);
        }

        [Theory]
        [InlineData(HubTab.Quests, "key j")]
        [InlineData(HubTab.Memories, "key m")]
        [InlineData(HubTab.Keepsakes, "key k")]
        [InlineData(HubTab.Memories, "click M")]
        public void HubOpensOnItsTabFromKeysAndHudButtons(HubTab tab, params string[] commands)
        {
            // Each key opens the hub on its own tab, the HUD's M button does what the M key does,
            // and opening pauses the game.
            using var game = OnMenu();
            game.Do("click Begin Journey", "wait 1").Do(commands);
            Assert.Equal(tab, Hub.CurrentTab);
            Assert.True(GameManager.Instance.IsPaused);
        }

        [Fact]
        public void SidebarAndTabSwitchInPlaceAndBackClosesTheHub()
        {
            using var game = OnMenu();
            // Tab order puts Memories right after Quests, and Shift+Tab twice from there passes
            // Quests to Journal.
            game.Do("click Begin Journey", "wait 1", "key j", "key tab", "key tab", "key shift+tab");
            Assert.Equal(HubTab.Memories, Hub.CurrentTab);
            game.Do("key shift+tab", "key shift+tab");
            Assert.Equal(HubTab.Journal, Hub.CurrentTab);
            // A sidebar click and a tab key both switch the page without reopening the hub.
            game.Do("click Statistics", "key k");
            Assert.Equal(HubTab.Keepsakes, Hub.CurrentTab);
            // Back closes the whole hub and lifts the pause.
            game.Do("click Back");
            Assert.False(Ui.IsAnyScreenOpen);
            Assert.False(GameManager.Instance.IsPaused);
            // Escape closes a hub opened with M too.
            game.Do("key m", "key escape");
            Assert.False(Ui.IsAnyScreenOpen);
        }

        [Fact]
        public void QuestsPageShowsStepsAndPagesOverUnlockedChapters()
        {
            using var game = OnMenu(gm =>
            {
                // Three chapters done unlocks chapter 4; one packing step and chapter 1's optional
                // photograph are then done.
                CompleteChapters(gm, 3);
                gm.CompleteObjective("ch4_pack_food");
                gm.CompleteObjective("ch1_photo");
            });
            // The quests page opens on the latest unlocked chapter, with Next disabled past it.
            game.Do("click Begin Journey", "wait 1", "key j");
            string screen = game.Screen();
            Assert.Contains("Chapter 4: Displacement", screen);
            Assert.Contains("Pack only what can be carried", screen);
            Assert.Contains("1 of 3 steps", screen);
            Assert.Contains("Pack the documents", screen);
            Assert.Contains("[Next] (disabled)", screen);
            // Three Prev clicks step from chapter 4 back to chapter 1, where Prev disables.
            game.Do("click Prev", "click Prev", "click Prev");
            screen = game.Screen();
            Assert.Contains("Chapter 1: Ordinary Life", screen);
            Assert.Contains("[Prev] (disabled)", screen);
            // Chapter 1's only done objective is the optional photograph: main 0/2, optional 1/3.
            Assert.Contains("Main 0/2   Optional 1/3", screen);
            // Two Next clicks reach chapter 3; completing a chapter through the API completed none
            // of its objectives.
            Assert.Contains("Nothing completed yet.", game.Do("click Next", "click Next").Screen());
        }

        [Fact]
        public void MemoriesGridOpensAFoundEntryAndClearsItsNewBadge()
        {
            using var game = OnMenu(gm => gm.DiscoverMemory("ch1_photo"));
            game.Do("click Begin Journey", "wait 1", "key m");
            string screen = game.Screen();
            // One of twelve memories is found.
            Assert.Contains("Memories found: 1 of 12", screen);
            Assert.Contains("[The Family Photograph]", screen);
            Assert.Contains("Undiscovered", screen);
            // A found entry not yet viewed has a New badge child.
            Assert.NotNull(UiPart("ch1_photo").Find("New"));

            game.Do("click The Family Photograph");
            Assert.Contains("I keep meaning to find a frame for this one.", game.Screen());
            // Viewing marks the entry under 'memory:' plus its id.
            Assert.True(GameManager.Instance.IsEntryViewed("memory:ch1_photo"));
            // Escape returns from the entry to the grid: the badge is gone, focus is back on the
            // tile and the hub is still open.
            game.Do("key escape");
            Assert.Null(UiPart("ch1_photo").Find("New"));
            Assert.Equal("ch1_photo", EventSystem.current.currentSelectedGameObject.name);
            Assert.True(Ui.IsAnyScreenOpen);
        }

        [Theory]
        [InlineData("key m", "Ch 1", "Memories found: 0 of 12   Chapter 1: 0 of 2 (0%)", "Nothing found in this chapter yet.")]
        [InlineData("key m", "Ch 2", "Chapter 2: 0 of 2 (0%)", "This chapter has not been reached yet.")]
        [InlineData("key k", "Ch 1", "Keepsakes found: 1 of 6   Chapter 1: 1 of 1 (100%)", "[Watering Can]")]
        [InlineData("key k", "All", "Keepsakes found: 1 of 6", "[Watering Can]")]
        public void CollectionFiltersCountAndExplain(string open, string filter, string count, string message)
        {
            using var game = OnMenu(gm => gm.CollectKeepsake("ch1_ks_wateringcan"));
            // With one keepsake collected, each filter gives a per-chapter count and explains an
            // empty page: unreached chapter versus nothing found.
            game.Do("click Begin Journey", "wait 1", open, "click " + filter);
            string screen = game.Screen();
            Assert.Contains(count, screen);
            Assert.Contains(message, screen);
        }

        [Fact]
        public void AchievementsUnlockAsPlayReachesThemAndShowProgress()
        {
            using var game = OnMenu();
            // E and two Enters open and close the photograph's narrative, discovering the first
            // memory.
            game.Do("click Begin Journey", "wait 1", "hold w 0.9", "key e", "key enter", "key enter");
            Assert.True(GameManager.Instance.IsAchievementUnlocked("first_memory"));
            Assert.False(GameManager.Instance.IsAchievementUnlocked("keeper_of_memories"));
            game.Do("key j", "click Achievements", "click Curious Observer");
            string screen = game.Screen();
            // Curious Observer counts optional objects looked at; the photograph is the first of
            // six.
            Assert.Contains("Unlocked: 1 of 10", screen);
            Assert.Contains("Look closely at six optional objects or moments.", screen);
            Assert.Contains("Progress: 1 of 6", screen);
        }

        /// <summary>
        /// Memories from two chapters earn only first_memory, two from chapter 3 also earn
        /// keeper_of_memories, and the last row's six items, one a keepsake, reach Curious
        /// Observer's six.
        /// </summary>
        [Theory]
        [InlineData("m:ch1_photo m:ch2_rumor", "first_memory")]
        [InlineData("m:ch3_wait m:ch3_counting", "first_memory keeper_of_memories")]
        [InlineData("o:ch1_garden o:ch1_breakfast", "everyday_rituals")]
        [InlineData("o:ch4_pack_documents o:ch4_pack_food o:ch4_pack_photo", "ready_to_leave")]
        [InlineData("o:ch1_photo o:ch1_shelf o:ch2_rumor o:ch2_bread o:ch3_wait k:ch3_ks_blanket", "first_keepsake curious_observer")]
        public void EvaluateUnlocksExactlyWhatReachedItsTarget(string actions, string expected)
        {
            using var game = OnMenu();
            var raised = new System.Collections.Generic.List<string>();
            // The handler is removed in finally, so it goes even when an action throws.
            JourneyEvents.AchievementUnlocked += raised.Add;
            try
            {
                // Each action is a letter and a colon before an id: m discovers a memory, k
                // collects a keepsake, anything else completes an objective.
                foreach (string a in actions.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                {
                    string id = a.Substring(2);
                    if (a[0] == 'm') GameManager.Instance.DiscoverMemory(id);
                    else if (a[0] == 'k') GameManager.Instance.CollectKeepsake(id);
                    else GameManager.Instance.CompleteObjective(id);
                }
                // Events raised during the actions and this Evaluate, and the unlocked set
                // afterwards, must both equal the expected ids.
                AchievementService.Evaluate();
            }
            finally { JourneyEvents.AchievementUnlocked -= raised.Add; }
            string[] want = expected.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Sorted, since unlock order is not under test.
            Assert.Equal(want.OrderBy(s => s), raised.OrderBy(s => s));
            Assert.Equal(want.OrderBy(s => s),
                AchievementService.All.Where(x => GameManager.Instance.IsAchievementUnlocked(x.Id)).Select(x => x.Id).OrderBy(s => s));
        }

        [Theory]
        [InlineData("", 0, 1)]
        [InlineData("ch1_photo ch2_rumor ch3_wait", 1, 2)]
        [InlineData("ch1_photo ch5_share ch5_neighbours", 2, 2)]
        public void KeeperOfMemoriesMeasuresTheBestSingleChapter(string memories, int current, int target)
        {
            using var game = OnMenu();
            foreach (string id in memories.Split(' ', StringSplitOptions.RemoveEmptyEntries)) GameManager.Instance.DiscoverMemory(id);
            // Progress is the most memories in any one chapter against a target of 2: one each in
            // three chapters gives 1, two in chapter 5 give 2 and unlock it.
            Assert.Equal((current, target), AchievementService.Progress(AchievementService.Get("keeper_of_memories")));
            Assert.Equal(current == target, GameManager.Instance.IsAchievementUnlocked("keeper_of_memories"));
        }

        [Fact]
        public void JourneyPageMapsEveryChapterState()
        {
            using var game = OnMenu(gm =>
            {
                gm.CompleteObjective("ch1_garden");
                gm.CompleteChapter(ChapterId.OrdinaryLife);
                // With every listed chapter 2 object done, it shows as fully explored rather than
                // just completed.
                foreach (string id in new[] { "ch2_rumor", "ch2_bread", "ch2_ks_basket" }) gm.CompleteObjective(id);
                gm.CompleteChapter(ChapterId.TheMarket);
                gm.CompleteObjective("ch3_wait");
                // UnlockChapter takes a zero-based index: 3 is chapter 4, unlocked with nothing
                // done.
                gm.UnlockChapter(3);
                gm.SetFinalChoice("utilities", "Electricity and water");
            });
            game.Do("key j", "click Journey");
            string screen = game.Screen();
            // Two chapters were completed, and the saved label shows as the decision.
            Assert.Contains("Chapters: 2 of 6", screen);
            Assert.Contains("Decision: Electricity and water", screen);
            string[] order = { "1. Ordinary Life", "Completed", "2. The Market", "Fully explored", "3. Bombing and Hiding",
                "In progress", "4. Displacement", "Available", "5. Survival", "Locked", "6. A Second Chance", "Locked" };
            int at = 0;
            // Each search starts from the previous match, so the labels must appear in this order,
            // each state right after its chapter.
            foreach (string s in order) Assert.True((at = screen.IndexOf("  " + s + "\n", at, StringComparison.Ordinal)) >= 0, s);
        }

        [Fact]
        public void StatisticsPageShowsRowsPlayTimeAndDecision()
        {
            using var game = OnMenu(gm => gm.CollectKeepsake("ch1_ks_wateringcan"));
            game.Do("click Begin Journey", "wait 1");
            // About 126 s in the chapter render as 2m followed by a seconds part.
            game.Do("wait 125", "key j", "click Statistics");
            string screen = game.Screen();
            Assert.Contains("Keepsakes collected\n  1 of 6", screen);
            Assert.Contains("Time played\n  2m 0", screen);
            Assert.Contains("Final decision\n  Not yet made", screen);
        }

        [Fact]
        public void JournalListsFoundEntriesByChapterWithTheirLines()
        {
            using var game = OnMenu(gm =>
            {
                gm.DiscoverMemory("ch2_bread");
                gm.CollectKeepsake("ch1_ks_wateringcan");
            });
            // The hub opens from the main menu with J, without starting the journey.
            game.Do("key j", "click Journal");
            string screen = game.Screen();
            // Chapter 1's heading comes before its keepsake, and undiscovered entries such as the
            // photograph are left out.
            Assert.True(screen.IndexOf("Chapter 1: Ordinary Life", StringComparison.Ordinal) < screen.IndexOf("[Watering Can]", StringComparison.Ordinal));
            Assert.Contains("Chapter 2: The Market\n  [The Smell of Bread]", screen);
            Assert.DoesNotContain("The Family Photograph", screen);
            Assert.Contains("A dented watering can kept by the door", screen);
            // Clicking an entry shows its lines.
            game.Do("click The Smell of Bread");
            Assert.Contains("For a moment the market feels exactly the way it always has.", game.Screen());
        }

        // ---------------------------------------------------------------- JourneyUI's stack

        [Fact]
        public void BackLeavesAScreenThatCannotBeDismissedAndPopClosesIt()
        {
            using var game = OnMenu();
            game.Do("click Begin Journey", "wait 1");
            Ui.OpenPause();
            // The summary is pushed above the pause screen, and neither Escape nor the gamepad's
            // east button removes it.
            Ui.ShowChapterSummary(ChapterId.OrdinaryLife, null, null);
            game.Do("key escape", "key <Gamepad>/buttonEast");
            Assert.IsType<ChapterSummaryScreen>(Ui.CurrentScreen);
            // Pop removes the top screen and shows the one beneath again, with focus back on its
            // Resume button.
            Ui.Pop();
            Assert.IsType<PauseScreen>(Ui.CurrentScreen);
            Assert.True(Ui.CurrentScreen.Root.activeSelf);
            Assert.Equal("Resume", EventSystem.current.currentSelectedGameObject.GetComponentInChildren<TMPro.TMP_Text>().text);
            Assert.True(GameManager.Instance.IsPaused);
            // Popping the last screen lifts the pause and restores time scale 1.
            Ui.Pop();
            Assert.False(Ui.IsAnyScreenOpen);
            Assert.False(GameManager.Instance.IsPaused);
            Assert.Equal(1f, Time.timeScale);
        }

        [Theory]
        [InlineData(false, false)]
        [InlineData(true, true)]
        public void CloseAllReleasesOnlyThePauseItTook(bool pausedBefore, bool pausedAfter)
        {
            using var game = OnMenu();
            game.Do("click Begin Journey", "wait 1");
            // A pause taken before any screen opened is not the UI's to release.
            if (pausedBefore) GameManager.Instance.SetPaused(true);
            Ui.OpenHub(HubTab.Quests);
            Ui.OpenSettings();
            Assert.True(GameManager.Instance.IsPaused);
            // CloseAll closes both stacked screens in one call.
            Ui.CloseAll();
            Assert.False(Ui.IsAnyScreenOpen);
            Assert.False(UiPart("HubScreen") != null || UiPart("SettingsScreen") != null);
            Assert.Equal(pausedAfter, GameManager.Instance.IsPaused);
            // A second CloseAll with nothing open changes nothing.
            Ui.CloseAll();
            Assert.Equal(pausedAfter, GameManager.Instance.IsPaused);
        }
    }
}
