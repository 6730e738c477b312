using System.Linq;
using LucillesJourney.Core;
using LucillesJourney.Interaction;
using UnityEngine;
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
            Assert.NotNull(Object.FindFirstObjectByType<ChapterManager>());
            Assert.NotNull(Object.FindFirstObjectByType<LucillesJourney.Player.PlayerController2D>());
            Assert.NotEmpty(Object.FindObjectsByType<Interactable>(FindObjectsSortMode.None));
            Assert.Contains("Water the garden", game.Screen());
        }
    }
}
