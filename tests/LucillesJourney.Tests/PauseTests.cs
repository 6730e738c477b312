/*
 * Tests the pause screen inside a running chapter. InChapter boots the game, begins the journey
 * and waits so that chapter 1 is playing. Each test opens pause with Escape or the on-screen Esc
 * button and checks what pausing freezes, which screens open from it and come back to it, and that
 * settings changed there take effect straight away. OverlayText looks up texts by name under
 * JourneyUI, inactive ones included, so the HUD and the screens can be measured.
 */
using System.Linq;
using LucillesJourney.Core;
using LucillesJourney.Gamification.UI;
using LucillesJourney.Narrative;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace LucillesJourney.Tests
{
    public class PauseTests
    {
        private static string OpenScreen => JourneyUI.Instance.CurrentScreen?.GetType().Name;

        /// <summary>
        /// Begins a journey from a fresh game, so the scene is chapter 1 with the HUD showing.
        /// </summary>
        private static Game InChapter() => new Game().Do("wait 2", "click Begin Journey", "wait 1");

        /// <summary>
        /// The player object is looked up by name each time the property is read.
        /// </summary>
        private static Transform Player => GameObject.Find("Player").transform;

        /// <summary>A text of the game's own overlay (the HUD and the screens).</summary>
        private static TMP_Text OverlayText(string name) => JourneyUI.Instance.GetComponentsInChildren<TMP_Text>(true).First(t => t.name == name);

        /// <summary>
        /// The two cases pair the ways of opening and closing: Escape then Resume, and the
        /// on-screen Esc button then the Escape key.
        /// </summary>
        [Theory]
        [InlineData("key escape", "click Resume")]
        [InlineData("click Esc", "key escape")]
        public void PauseStopsTimeMovementInteractionAndPlayTimeUntilResumed(string open, string close)
        {
            using var game = InChapter();
            game.Do("hold w 1");
            game.Do(open);
            Assert.Equal("PauseScreen", OpenScreen);
            Assert.Contains("Chapter 1: Ordinary Life", game.Screen());
            Assert.True(Game.Manager.IsPaused);
            // Pausing sets the time scale to 0, which freezes anything driven by scaled time.
            Assert.Equal(0f, Time.timeScale);

            Vector3 at = Player.position;
            float played = Game.Manager.PlayTimeSeconds;
            // While paused, movement, the interact key and waiting change neither the player's
            // position nor the play time, and no narrative panel opens.
            game.Do("hold d 1", "key e", "wait 1");
            Assert.Equal(at, Player.position);
            Assert.Equal(played, Game.Manager.PlayTimeSeconds);
            Assert.False(NarrativePanelUI.Instance.IsShowing);

            game.Do(close);
            Assert.Null(OpenScreen);
            Assert.False(Game.Manager.IsPaused);
            Assert.Equal(1f, Time.timeScale);
            game.Do("wait 1", "key e");
            // Once resumed, at least the one second waited is added to the play time, and the
            // interact key opens the narrative panel again.
            Assert.True(Game.Manager.PlayTimeSeconds > played + 1f);
            Assert.True(NarrativePanelUI.Instance.IsShowing);
        }

        [Fact]
        public void PauseOpensTheHubOnItsTabAndBackReturnsToPause()
        {
            using var game = InChapter();
            // Opening Achievements from pause shows the hub on that tab. Back then returns to
            // pause with the game still paused.
            game.Do("key escape", "click Achievements");
            var hub = Assert.IsType<HubScreen>(JourneyUI.Instance.CurrentScreen);
            Assert.Equal(HubTab.Achievements, hub.CurrentTab);
            game.Do("click Back");
            Assert.Equal("PauseScreen", OpenScreen);
            Assert.True(Game.Manager.IsPaused);
        }

        [Theory]
        [InlineData("Settings", "SettingsScreen", "click Back")]
        [InlineData("Controls", "ControlsScreen", "key escape")]
        public void PauseOpensSettingsAndControlsAndBackReturnsToPause(string button, string screen, string back)
        {
            using var game = InChapter();
            game.Do("key escape", "click " + button);
            Assert.Equal(screen, OpenScreen);
            game.Do(back);
            Assert.Equal("PauseScreen", OpenScreen);
            // Coming back from a sub-screen puts the selection on Resume again.
            Assert.Contains("selected: Resume", game.Screen());
        }

        [Fact]
        public void PauseTurnsTheCameraModeOnAndOff()
        {
            using var game = InChapter();
            // Starting the camera AR mode closes the pause screen and switches the webcam tabletop
            // on.
            game.Do("key escape", "click Play in AR (Camera)", "wait 0.5");
            Assert.Null(OpenScreen);
            Assert.True(LucillesJourney.AR.WebcamTabletop.IsActive);
            // The board still floats, so the camera mode holds the pause the screen opens over.
            game.Do("key escape");
            // Opened during AR, the pause screen offers Leave AR instead of Play in AR.
            Assert.Contains("[Leave AR (Camera)]", game.Screen());
            game.Do("click Leave AR (Camera)");
            // Leaving clears both the active tabletop and the pending webcam request.
            Assert.False(LucillesJourney.AR.WebcamTabletop.IsActive || LucillesJourney.AR.ARMode.WebcamRequested);
            Assert.Equal("PauseScreen", OpenScreen);
            Assert.Contains("[Play in AR (Camera)]", game.Screen());
            Assert.True(Game.Manager.IsPaused);
        }

        [Fact]
        public void MainMenuFromPauseAsksCancelStaysConfirmLoadsTheMenuUnpaused()
        {
            using var game = InChapter();
            game.Do("key escape", "click Main Menu");
            Assert.Contains("Return to the main menu?", game.Screen());
            game.Do("click Cancel");
            Assert.Equal("PauseScreen", OpenScreen);
            Assert.Equal("Chapter1_OrdinaryLife", SceneManager.GetActiveScene().name);

            // The first Main Menu opens the confirm dialog, and the second is the dialog's own
            // button with the same label. Confirming leaves the game unpaused, at time scale 1,
            // with no current chapter.
            game.Do("click Main Menu", "click Main Menu", "wait 0.5");
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            Assert.Null(OpenScreen);
            Assert.False(Game.Manager.IsPaused);
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal(ChapterId.None, Game.Manager.CurrentChapterId);
        }

        [Fact]
        public void QuitFromPauseAsksAndConfirmingEndsTheProgram()
        {
            using var game = InChapter();
            game.Do("key escape", "click Quit");
            Assert.Contains("Quit the game?", game.Screen());
            game.Do("click Cancel");
            Assert.False(game.Host.Quit);
            // As with Main Menu, the first click asks and the second confirms.
            game.Do("click Quit", "click Quit");
            Assert.True(game.Host.Quit);
        }

        [Fact]
        public void TextSizeFromPauseSettingsResizesTheOpenScreenAndTheHudAtOnce()
        {
            using var game = InChapter();
            TMP_Text hud = OverlayText("Objective");
            float hudSize = hud.fontSize;
            game.Do("key escape", "click Settings");
            TMP_Text preview = OverlayText("Preview");
            float previewSize = preview.fontSize;
            game.Do("slide Text size 1.4");
            // Both the open screen's preview text and the HUD objective grow to 1.4 times the size
            // they had before, compared to two decimals.
            Assert.Equal(previewSize * 1.4f, preview.fontSize, 2);
            Assert.Equal(hudSize * 1.4f, hud.fontSize, 2);
        }

        [Fact]
        public void ReducedMotionFromPauseSettingsMakesTheHudSnapBack()
        {
            using var game = InChapter();
            CanvasGroup hud = JourneyUI.Instance.GetComponentsInChildren<CanvasGroup>(true).First(g => g.name == "HUD");
            // Pause is opened and closed, then checked after a very short wait: the HUD is still
            // under half alpha, so it is fading back in.
            game.Do("key escape", "wait 0.5", "key escape", "wait 0.0167");
            Assert.True(hud.alpha < 0.5f, "without reduced motion the HUD fades back in");

            // Reduced motion is turned on in the pause settings. The first Escape returns to pause
            // and the second closes it, after which the HUD is at full alpha with no fade.
            game.Do("key escape", "wait 0.5", "click Settings", "click Reduced motion", "key escape", "key escape", "wait 0.0167");
            Assert.Null(OpenScreen);
            Assert.Equal(1f, hud.alpha);
        }
    }
}
