/*
 * Boots the game, checks that the main menu offers Begin Journey, and that clicking it loads the
 * Chapter1_OrdinaryLife scene with its title, first objective, and the player and garden at their
 * world positions in the screen text.
 */
using Xunit;

namespace LucillesJourney.Tests
{
    public class StartTests
    {
        [Fact]
        public void BootShowsTheMenuAndBeginJourneyLoadsChapterOne()
        {
            using var game = new Game();
            game.Do("wait 2");
            Assert.Contains("[Begin Journey]", game.Screen());
            game.Do("click Begin Journey", "wait 0.5");
            Assert.Equal("Chapter1_OrdinaryLife", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            string screen = game.Screen();
            Assert.Contains("Chapter 1: Ordinary Life", screen);
            Assert.Contains("Water the garden", screen);
            Assert.Contains("world: Player at (0.0, -2.0)", screen);
            Assert.Contains("world: ch1_garden at (-6.0, 2.0)", screen);
        }
    }
}
