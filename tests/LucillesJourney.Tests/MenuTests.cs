/*
 * Drives the main menu through the test harness: each test builds a Game, sometimes writing a save
 * file into its data folder before booting, then sends text commands through Do and checks the
 * Screen text, the open overlay screen, the active scene and the manager and settings state.
 * WithSave, OpenScreen and Column are the shared helpers, and Column reads the visible button
 * labels in column order. Tests wait after boot before clicking, because the buttons stay hidden
 * while the menu's entrance plays. The settings and reduced-motion tests reuse one data folder
 * across two Game instances, so they can check what a second run reads back.
 */
using System.IO;
using System.Linq;
using LucillesJourney.Core;
using LucillesJourney.Gamification.UI;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace LucillesJourney.Tests
{
    public class MenuTests
    {
        /// <summary>
        /// The save file's name inside the game's data folder. WithSave writes it, and the New
        /// Journey test reads it back to see what the game wrote.
        /// </summary>
        private const string SaveFile = "lucillesjourney_save.json";

        /// <summary>A game booted on a hand-written save.</summary>
        private static Game WithSave(string json)
        {
            // Booting is held back so the hand-written save is on disk before the game starts and
            // reads its progress.
            var game = new Game(boot: false);
            File.WriteAllText(Path.Combine(game.DataPath, SaveFile), json);
            game.Host.Boot();
            // Do returns the game, so the booted game is handed back after the menu's entrance has
            // had time to finish.
            return game.Do("wait 2");
        }

        /// <summary>
        /// Null when no screen is open over the menu, so Assert.Null(OpenScreen) means the player
        /// is back on the bare menu.
        /// </summary>
        private static string OpenScreen => JourneyUI.Instance.CurrentScreen?.GetType().Name;

        /// <summary>The menu's own buttons, in column order, leaving out the AR entries.</summary>
        private static string[] Column() => GameObject.Find("ButtonColumn").transform.Cast<Transform>()
            .Where(t => t.gameObject.activeSelf && !t.name.StartsWith("PlayinAR"))
            .Select(t => t.GetComponentInChildren<TMP_Text>().text).ToArray();

        /// <summary>
        /// The chapter index is zero-based: index 3 is the fourth chapter, so Continue has to load
        /// Chapter4_Displacement.
        /// </summary>
        [Fact]
        public void ContinueLoadsTheHighestUnlockedChapter()
        {
            using var game = WithSave("{\"saveVersion\":2,\"highestUnlockedChapterIndex\":3}");
            Assert.DoesNotContain("[Begin Journey]", game.Screen());
            game.Do("click Continue", "wait 0.5");
            Assert.Equal("Chapter4_Displacement", SceneManager.GetActiveScene().name);
            Assert.Equal(ChapterId.Displacement, Game.Manager.CurrentChapterId);
        }

        /// <summary>
        /// Cases on what counts as progress: a play time of 1.0 does not but 1.5 does, an unlocked
        /// index above 0 does, and a completed ch1_garden does while a completed ch1_photo does
        /// not.
        /// </summary>
        [Theory]
        [InlineData("{\"saveVersion\":2}", false)]
        [InlineData("{\"saveVersion\":2,\"playTimeSeconds\":1.0}", false)]
        [InlineData("{\"saveVersion\":2,\"playTimeSeconds\":1.5}", true)]
        [InlineData("{\"saveVersion\":2,\"highestUnlockedChapterIndex\":1}", true)]
        [InlineData("{\"saveVersion\":2,\"completedObjectiveIds\":[\"ch1_garden\"]}", true)]
        [InlineData("{\"saveVersion\":2,\"completedObjectiveIds\":[\"ch1_photo\"]}", false)]
        public void ProgressTurnsBeginIntoContinueAndShowsNewJourneyAndOverview(string save, bool progress)
        {
            using var game = WithSave(save);
            string[] expected = progress
                ? new[] { "Continue", "New Journey", "Journey Overview", "Settings", "How To Play", "Credits", "Quit" }
                : new[] { "Begin Journey", "Settings", "How To Play", "Credits", "Quit" };
            // Column leaves out the AR entries, so the expected lists hold only the menu's own
            // buttons.
            Assert.Equal(expected, Column());
        }

        [Fact]
        public void NewJourneyCancelKeepsTheSaveAndStartOverClearsProgressButNotSettings()
        {
            using var game = WithSave("{\"saveVersion\":2,\"highestUnlockedChapterIndex\":2,\"completedObjectiveIds\":[\"ch1_garden\"]}");
            string path = Path.Combine(game.DataPath, SaveFile);
            // The volume changes before the snapshot is taken, so the comparison after Cancel
            // checks only that the dialog wrote nothing to disk.
            SettingsManager.SetMusicVolume(0.2f);
            string before = File.ReadAllText(path);

            // The first pass cancels the dialog: the save must stay byte for byte the same and the
            // unlocked chapter must stay at 2.
            game.Do("click New Journey");
            Assert.Contains("Start a new journey?", game.Screen());
            game.Do("click Cancel");
            Assert.Null(OpenScreen);
            Assert.Equal(before, File.ReadAllText(path));
            Assert.Equal(2, Game.Manager.HighestUnlockedChapterIndex);

            // The second pass confirms with Start over, which resets the save to chapter 1. The
            // checks that follow show the progress is gone from memory and from disk while the
            // music volume of 0.2 is kept.
            game.Do("click New Journey", "click Start over", "wait 0.5");
            Assert.Equal("Chapter1_OrdinaryLife", SceneManager.GetActiveScene().name);
            Assert.Equal(0, Game.Manager.HighestUnlockedChapterIndex);
            Assert.False(Game.Manager.IsObjectiveComplete("ch1_garden"));
            Assert.DoesNotContain("ch1_garden", File.ReadAllText(path));
            Assert.Equal(0.2f, SettingsManager.MusicVolume);
        }

        [Fact]
        public void JourneyOverviewOpensTheHubOnTheJourneyTabAndBackReturns()
        {
            using var game = WithSave("{\"saveVersion\":2,\"highestUnlockedChapterIndex\":1}");
            game.Do("click Journey Overview");
            var hub = Assert.IsType<HubScreen>(JourneyUI.Instance.CurrentScreen);
            Assert.Equal(HubTab.Journey, hub.CurrentTab);
            // The Journey tab numbers its chapters, so the second chapter is listed as "2. The
            // Market".
            Assert.Contains("2. The Market", game.Screen());
            game.Do("click Back");
            Assert.Null(OpenScreen);
            Assert.Contains("[Continue]", game.Screen());
        }

        [Fact]
        public void SettingsApplyAtOnceTextSizeOnReleaseAndAreKeptAcrossRuns()
        {
            string data;
            // The first run starts from empty data. Its folder is kept in data so the second Game
            // boots on the files the first run wrote.
            using (var game = new Game())
            {
                data = game.DataPath;
                game.Do("wait 2", "click Settings");
                Assert.Equal("SettingsScreen", OpenScreen);
                game.Do("slide Master volume 0.5", "slide Music volume 0.3", "slide Effects volume 0.25");
                AssertVolumes(0.5f, 0.3f, 0.25f);
                // The master volume also drives AudioListener.volume, checked to three decimal
                // places.
                Assert.Equal(0.5f, AudioListener.volume, 3);

                // Held down, the text size only moves its label; letting go applies it.
                Slider textSize = GameObject.Find("TextsizeRow").GetComponentInChildren<Slider>();
                var drag = textSize.GetComponent<SliderDragState>();
                // The drag handlers are called directly with no event data, so the slider counts
                // as held while its value is set.
                drag.OnPointerDown(null);
                textSize.value = 1.3f;
                Assert.Equal(1f, SettingsManager.TextScale);
                Assert.Contains("1.3x", game.Screen());
                // Releasing the slider is what moves the value into SettingsManager.
                drag.OnPointerUp(null);
                Assert.Equal(1.3f, SettingsManager.TextScale, 3);
                // A pointer drag applies it on release.
                game.Do("slide Text size 1.2");
                Assert.Equal(1.2f, SettingsManager.TextScale, 3);

                game.Do("click Reduced motion");
                Assert.True(SettingsManager.ReducedMotion);
                game.Do("click Back");
                Assert.Null(OpenScreen);
            }
            // The second run loads the same data folder, so each value below must have been
            // written by the first run.
            using (var again = new Game(data))
            {
                again.Do("wait 2", "click Settings");
                AssertVolumes(0.5f, 0.3f, 0.25f);
                Assert.True(SettingsManager.ReducedMotion);
                Assert.Equal(1.2f, SettingsManager.TextScale, 3);
                string screen = again.Screen();
                Assert.Contains("[x] Reduced motion", screen);
                // The Screen text shows the music slider's stored value of 0.3.
                Assert.Contains("<Slider: 0.3>", screen);
            }
        }

        /// <summary>
        /// The values are compared to three decimal places because sliders and settings hold
        /// floats.
        /// </summary>
        private static void AssertVolumes(float master, float music, float effects)
        {
            Assert.Equal(master, SettingsManager.MasterVolume, 3);
            Assert.Equal(music, SettingsManager.MusicVolume, 3);
            Assert.Equal(effects, SettingsManager.SfxVolume, 3);
        }

        /// <summary>
        /// Three ways to leave the controls screen: its Back button, the Escape key and the
        /// gamepad's east button.
        /// </summary>
        [Theory]
        [InlineData("click Back")]
        [InlineData("key escape")]
        [InlineData("key <Gamepad>/buttonEast")]
        public void HowToPlayShowsTheControlsAndGoesBack(string back)
        {
            using var game = new Game();
            game.Do("wait 2", "click How To Play");
            Assert.Equal("ControlsScreen", OpenScreen);
            string screen = game.Screen();
            Assert.Contains("W A S D, Arrow keys, or left stick", screen);
            Assert.Contains("Pause / go back", screen);
            game.Do(back);
            Assert.Null(OpenScreen);
            // Backing out of a menu screen must not leave the game paused.
            Assert.False(Game.Manager.IsPaused);
        }

        [Fact]
        public void CreditsShowsTheNamesAndGoesBack()
        {
            using var game = new Game();
            game.Do("wait 2", "click Credits");
            Assert.Equal("CreditsScreen", OpenScreen);
            Assert.Contains("Game Designer, Programmer and AR Developer", game.Screen());
            game.Do("click Back");
            Assert.Null(OpenScreen);
        }

        [Fact]
        public void QuitEndsTheProgram()
        {
            using var game = new Game();
            game.Do("wait 2", "click Quit");
            // The quit request shows up as the host's Quit flag.
            Assert.True(game.Host.Quit);
        }

        [Fact]
        public void QuitIsHiddenInABrowser()
        {
            // When the platform is set to WebGLPlayer, Quit is missing both from the screen text
            // and from the button column.
            using var game = new Game(platform: RuntimePlatform.WebGLPlayer);
            game.Do("wait 2");
            Assert.DoesNotContain("[Quit]", game.Screen());
            Assert.Equal(new[] { "Begin Journey", "Settings", "How To Play", "Credits" }, Column());
        }

        [Fact]
        public void ArrowsMoveTheSelectionAndEnterPressesIt()
        {
            using var game = new Game();
            game.Do("wait 2");
            Assert.Contains("selected: Begin Journey", game.Screen());
            game.Do("key down");
            Assert.DoesNotContain("selected: Begin Journey", game.Screen());
            // The loop presses down until Credits is selected, stopping after 8 presses at most.
            // Then up moves to How To Play, the entry above Credits, and enter opens
            // ControlsScreen.
            for (int i = 0; i < 8 && !game.Screen().Contains("selected: Credits"); i++) game.Do("key down");
            game.Do("key up", "key enter");
            Assert.Equal("ControlsScreen", OpenScreen);
            // Closing the screen gives the menu its selection back, so the keys go on working.
            game.Do("key escape", "key down");
            // From How To Play, one press of down lands on Credits again, which shows the menu got
            // its selection back.
            Assert.Contains("selected: Credits", game.Screen());
        }

        [Fact]
        public void TheEntranceFadesInTheButtonsWhileTheTitleBobs()
        {
            // Booted without the Player's entrance wait, to see the entrance from its first frame.
            using var game = new Game(boot: false);
            // The MainMenu scene is booted directly and stepped once, so the checks see the
            // entrance before any time has passed.
            Engine.Boot("MainMenu", typeof(GameManager).Assembly);
            Engine.Step();
            var text = (RectTransform)GameObject.Find("TitleBlock").transform.Find("Title");
            CanvasGroup begin = GameObject.Find("BeginButton").GetComponent<CanvasGroup>();
            Assert.Equal(0f, begin.alpha);
            Assert.DoesNotContain("[Begin Journey]", game.Screen());

            // The title's height is sampled 8 times, 0.5 s apart, for 4 s in all. If the title
            // bobs, at least two heights differ.
            var heights = Enumerable.Range(0, 8).Select(_ => { game.Do("wait 0.5"); return text.anchoredPosition.y; }).ToList();
            Assert.True(heights.Distinct().Count() > 1, "the title does not bob");
            Assert.Equal(1f, begin.alpha);
            // Unity overloads ==, so the comparison also holds once the entrance object has been
            // destroyed or can no longer be found.
            Assert.True(GameObject.Find("MenuEntrance") == null);
        }

        [Fact]
        public void BackdropLayersShiftAwayFromThePointerAndTheCloudsDrift()
        {
            using var game = new Game();
            Transform stage = GameObject.Find("Backdrop_Menu").transform.Find("Stage");
            var ground = (RectTransform)stage.Find("menu_ground");
            var cloud = (RectTransform)stage.Find("Clouds").GetChild(0);
            // The starting positions are recorded before the pointer moves, so each layer's shift
            // is measured against where it began.
            Vector2 groundAt = ground.anchoredPosition, cloudAt = cloud.anchoredPosition;
            game.Do("pointer 1900 540", "wait 2");
            // A parallax layer shifts away from the pointer; the clouds drift left on their own.
            Assert.True(ground.anchoredPosition.x < groundAt.x);
            Assert.True(cloud.anchoredPosition.x < cloudAt.x);
        }

        [Fact]
        public void ReducedMotionShowsTheMenuAtOnceAndHoldsTheTitleStill()
        {
            string data;
            using (var first = new Game())
            {
                data = first.DataPath;
                // Reduced motion is set during the first run so that the second boot starts with
                // it.
                SettingsManager.SetReducedMotion(true);
            }
            using var game = new Game(data);
            // After only 0.1 s the buttons are already listed, so no entrance played.
            game.Do("wait 0.1");
            Assert.Contains("[Begin Journey]", game.Screen());
            Assert.True(GameObject.Find("MenuEntrance") == null);
            var text = (RectTransform)GameObject.Find("TitleBlock").transform.Find("Title");
            float y = text.anchoredPosition.y;
            // Six samples over 3 s must all match the first height.
            for (int i = 0; i < 6; i++)
            {
                game.Do("wait 0.5");
                Assert.Equal(y, text.anchoredPosition.y);
            }
        }
    }
}
