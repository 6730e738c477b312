/*
 * Tests the on-screen touch controls on an Android game. Phone boots into chapter one; Tap presses
 * and releases touch id 2 at a control's screen point, while the stick is driven with touch id 1.
 * The cases cover walking, interacting, the screens LOG and MENU open, hiding while paused, and
 * when MobileControls is created at all.
 */
using LucillesJourney.Gamification.UI;
using LucillesJourney.Player;
using LucillesJourney.UI;
using UnityEngine;
using Xunit;

namespace LucillesJourney.Tests
{
    /// <summary>
    /// Where MobileControls puts its controls on the 1920x1080 screen (origin bottom-left): the stick
    /// ring at 90..420 with its knob centred at (255, 255), USE centred at (1735, 205), LOG at
    /// (1495, 215), MENU at (1815, 975).
    /// </summary>
    public class TouchTests
    {
        /// <summary>
        /// Screen points written as "x y" so they can be spliced straight into touch commands.
        /// </summary>
        private const string Use = "1735 205", Log = "1495 215", Menu = "1815 975";

        /// <summary>
        /// Three seconds after Begin Journey give the chapter and its controls time to load.
        /// </summary>
        private static Game Phone() => new Game(platform: RuntimePlatform.Android).Do("wait 2", "click Begin Journey", "wait 3");

        /// <summary>
        /// Finger 2 keeps taps separate from finger 1, which the tests use for the stick.
        /// </summary>
        private static void Tap(Game game, string at) => game.Do($"touch 2 {at}", "lift 2", "wait 0.3");

        private static Vector3 PlayerAt => Object.FindFirstObjectByType<PlayerController2D>().transform.position;

        private static GameObject Controls => GameObject.Find("Controls");

        [Fact]
        public void TheStickMovesThePlayer()
        {
            using var game = Phone();
            // Pressing at the knob centre and dragging 80 px right deflects the stick; after a
            // second she is past x = 2 from her start at x = 0.
            game.Do("touch 1 255 255", "touch 1 335 255", "wait 1", "lift 1", "wait 0.3");
            Assert.True(PlayerAt.x > 2f, "the player walked right: " + PlayerAt);
            // Letting go stops her.
            float x = PlayerAt.x;
            game.Do("wait 0.5");
            Assert.Equal(x, PlayerAt.x);
        }

        [Fact]
        public void UseInteractsAndAdvancesTheNarrative()
        {
            using var game = Phone();
            // Dragging up walks her toward the photograph; then the first two USE taps show its
            // two lines and the third completes ch1_photo.
            game.Do("touch 1 255 255", "touch 1 255 335", "wait 1", "lift 1");
            Tap(game, Use);
            Assert.Contains("A photograph, a little creased", game.Screen());
            Tap(game, Use);
            Assert.Contains("I keep meaning to find a frame", game.Screen());
            Tap(game, Use);
            Assert.True(Game.Manager.IsObjectiveComplete("ch1_photo"));
        }

        [Theory]
        [InlineData(Log, typeof(HubScreen), "Main objectives")]
        [InlineData(Menu, typeof(PauseScreen), "[Resume]")]
        public void LogAndMenuOpenTheirScreens(string at, System.Type screen, string shown)
        {
            using var game = Phone();
            Tap(game, at);
            Assert.IsType(screen, JourneyUI.Instance.CurrentScreen);
            Assert.Contains(shown, game.Screen());
        }

        [Fact]
        public void TheControlsHideWhilePausedAndComeBackOnResume()
        {
            using var game = Phone();
            Assert.True(Controls.activeInHierarchy);
            Tap(game, Menu);
            // While the pause screen shows, the USE label is absent from the screen text.
            Assert.DoesNotContain("USE", game.Screen());
            game.Do("click Resume", "wait 0.2");
            Assert.Contains("USE", game.Screen());
            Assert.True(Controls.activeInHierarchy);
        }

        [Theory]
        [InlineData(RuntimePlatform.Android, false, false, false)]
        [InlineData(RuntimePlatform.LinuxEditor, true, false, false)]
        [InlineData(RuntimePlatform.LinuxPlayer, true, true, false)]
        [InlineData(RuntimePlatform.LinuxEditor, true, true, true)]
        public void ControlsAreBuiltOnlyInChaptersOnMobileOrWhenTheEditorPrefAsks(RuntimePlatform platform, bool inChapter, bool pref, bool built)
        {
            // boot: false lets the PlayerPrefs key exist before boot reads it. In these cases the
            // pref counts in the editor but not in a Linux player, and nothing is built on the
            // menu.
            using var game = new Game(platform: platform, boot: false);
            if (pref) PlayerPrefs.SetInt("lj_touch_controls", 1);
            game.Host.Boot();
            game.Do("wait 3");
            if (inChapter) game.Do("click Begin Journey", "wait 3");
            Assert.Equal(built, Object.FindFirstObjectByType<MobileControls>() != null);
        }
    }
}
