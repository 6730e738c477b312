/*
 * Takes chapter 6's final decision through to the ending. A test reviews and confirms one of three
 * options on the final choice screen, checks how the choice is saved, and then checks the ending
 * scene that shows the choice and offers Main Menu, Journey Overview and Quit. AtDecision sets
 * progress through GameManager before play starts, so each test opens with the choice screen up.
 * The last test sets a choice directly and loads the ending without play.
 */
using System.Linq;
using LucillesJourney.Core;
using LucillesJourney.Gamification.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace LucillesJourney.Tests
{
    /// <summary>Chapter 6's final choice, as ChoiceInteractable, ChoiceUI and JourneyUI join it, and the ending.</summary>
    public class EndingTests
    {
        /// <summary>
        /// Read on each use, since each Game resets statics.
        /// </summary>
        private static JourneyUI Ui => JourneyUI.Instance;

        /// <summary>Chapters 1-5 done and Lucille settled and working; then she walks to ch6_decision and presses E.</summary>
        private static Game AtDecision()
        {
            var game = new Game();
            game.Do("wait 2");
            GameManager gm = GameManager.Instance;
            // ChapterId 0-4 are the first five chapters, so Begin Journey lands in chapter 6.
            for (int i = 0; i < 5; i++) gm.CompleteChapter((ChapterId)i);
            gm.CompleteObjective("ch6_settle");
            gm.CompleteObjective("ch6_work");
            // 0.9 s up and 0.5 s left bring the player into range of the decision.
            game.Do("click Begin Journey", "wait 1", "hold w 0.9", "hold a 0.5", "key e");
            return game;
        }

        [Fact]
        public void FinalChoiceIsReviewedConfirmedAndSaved()
        {
            using var game = AtDecision();
            Assert.Equal("Chapter6_SecondChance", SceneManager.GetActiveScene().name);
            Assert.IsType<FinalChoiceScreen>(Ui.CurrentScreen);
            // The legacy choice UI stays hidden while this screen is used.
            Assert.False(Ui.IsLegacyChoiceVisible);
            string screen = game.Screen();
            Assert.Contains("[School fees]\n  [Electricity and water]\n  [Groceries]", screen);
            // Nothing is selected yet, so Confirm is disabled.
            Assert.Contains("[Confirm choice] (disabled)", screen);

            // Escape does not close this screen, before or after a pick; picking only stages the
            // option without saving it.
            game.Do("key escape", "click Groceries", "key escape");
            Assert.IsType<FinalChoiceScreen>(Ui.CurrentScreen);
            screen = game.Screen();
            // The review shows what the focused option covers and what it leaves less for.
            Assert.Contains("Groceries  (selected)\n  Covers: Food for the week.\n  Leaves less for: School fees, and electricity and water.", screen);
            Assert.False(GameManager.Instance.HasFinalChoice);

            // Confirm saves the option's id and label, completes the decision objective and with
            // it chapter 6, and opens the summary.
            game.Do("click Confirm choice");
            Assert.Equal("groceries", GameManager.Instance.FinalChoiceId);
            Assert.Equal("Groceries", GameManager.Instance.FinalChoiceLabel);
            Assert.True(GameManager.Instance.IsObjectiveComplete("ch6_decision"));
            Assert.True(GameManager.Instance.IsChapterCompleted(ChapterId.SecondChance));
            Assert.IsType<ChapterSummaryScreen>(Ui.CurrentScreen);
            screen = game.Screen();
            Assert.Contains("Achievements this chapter\n  Journey Complete", screen);
            Assert.Contains("[Continue to the ending]", screen);
        }

        [Theory]
        [InlineData("School fees", false)]
        [InlineData("Electricity and water", false, "key right")]
        [InlineData("Electricity and water", true, "click Groceries", "key left")]
        [InlineData("School fees  (selected)", true, "click Groceries", "click School fees")]
        public void FocusReviewsAnOptionAndOnlyASelectionEnablesConfirm(string review, bool confirm, params string[] commands)
        {
            // Focus alone fills the review; only a selection marks its option, shows one marker
            // and enables Confirm, even after focus moves on.
            using var game = AtDecision();
            game.Do(commands);
            string screen = game.Screen();
            // The review header carries '(selected)' only for the selected option.
            Assert.Contains("\n  " + review + "\n  Covers: ", screen);
            Assert.Contains(confirm ? "[Confirm choice]\n" : "[Confirm choice] (disabled)", screen);
            // Counts the active SelectedMarker objects on the whole canvas.
            int markers = Ui.GetComponentsInChildren<Transform>().Count(t => t.name == "SelectedMarker" && t.gameObject.activeInHierarchy);
            Assert.Equal(confirm ? 1 : 0, markers);
        }

        [Fact]
        public void EndingFadesInTheChoiceAndItsButtonsLeadOn()
        {
            using var game = AtDecision();
            // One second into the ending, the choice line has not faded in yet.
            game.Do("click Electricity and water", "click Confirm choice", "click Continue to the ending", "wait 1");
            Assert.Equal("Ending", SceneManager.GetActiveScene().name);
            Assert.DoesNotContain("Lucille chose to", game.Screen());
            Assert.True(GameManager.Instance.IsAchievementUnlocked("journey_complete"));

            // By two seconds more, the line and the three buttons show.
            game.Do("wait 2");
            Assert.Contains("Lucille chose to: Electricity and water\n  [Main Menu]\n  [Journey Overview]\n  [Quit]", game.Screen());
            // Journey Overview opens the hub straight on its Journey tab, which repeats the
            // decision.
            game.Do("click Journey Overview");
            Assert.Equal(HubTab.Journey, ((HubScreen)Ui.CurrentScreen).CurrentTab);
            Assert.Contains("Decision: Electricity and water", game.Screen());
            // Progress was saved, so the menu offers Continue.
            game.Do("key escape", "click Main Menu", "wait 2");
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            Assert.Contains("[Continue]", game.Screen());
        }

        [Theory]
        [InlineData("school_fees", "School fees", "Lucille chose to: School fees")]
        [InlineData("", "", "Lucille's journey continues, however she chose to spend what little she had.")]
        public void EndingReadsTheSavedChoiceAndQuitEnds(string id, string label, string line)
        {
            using var game = new Game();
            game.Do("wait 2");
            // Sets the choice and loads the ending directly, with no play; without an id or label
            // the general closing line shows.
            GameManager.Instance.SetFinalChoice(id, label);
            GameManager.Instance.LoadScene("Ending");
            // Escape on the ending opens no screen.
            game.Do("wait 3", "key escape");
            Assert.False(Ui.IsAnyScreenOpen);
            Assert.Contains(line, game.Screen());
            game.Do("click Quit");
            // Quit is checked through Engine.QuitRequested.
            Assert.True(Engine.QuitRequested);
        }
    }
}
