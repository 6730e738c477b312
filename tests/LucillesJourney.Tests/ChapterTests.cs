/*
 * Plays single chapters through Player input commands and checks movement, walk animation, walls,
 * camera and sort order, interaction focus and prompts, narrative panels, objective locks, the
 * HUD, toasts, the chapter summary and saved progress. InChapter boots a Game and completes
 * earlier chapters straight through GameManager, so the menu's begin button starts the wanted
 * chapter. Each test then reaches objects by timed holds. Assertions read GameManager state, scene
 * objects found by name, the save file in the Game's data folder, or the text Game.Screen()
 * renders.
 */
using System.IO;
using System.Linq;
using LucillesJourney.Core;
using LucillesJourney.Interaction;
using LucillesJourney.Narrative;
using LucillesJourney.Player;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace LucillesJourney.Tests
{
    /// <summary>
    /// Chapter play from the Player. Each chapter lays its objects in a row at y = 2, three units
    /// apart; "hold w 0.8" walks from the start (0, -2) into range of the one at x = 0 and each
    /// further second of walking sideways reaches the next one.
    /// </summary>
    public class ChapterTests
    {
        /// <summary>
        /// Read on each use because every Game resets statics and creates a new instance.
        /// </summary>
        private static GameManager Gm => GameManager.Instance;

        /// <summary>A game inside a chapter (1-6); earlier chapters are completed through the game's API.</summary>
        private static Game InChapter(int chapter = 1, string dataPath = null)
        {
            // A given dataPath reuses an earlier game's save; null makes a fresh folder.
            var game = new Game(dataPath);
            game.Do("wait 2");
            // ChapterId values 0-5 follow chapter order, so chapter 4 completes ids 0, 1 and 2
            // here.
            for (int i = 0; i < chapter - 1; i++) Gm.CompleteChapter((ChapterId)i);
            // One second lets the chapter scene load after the begin button is clicked by object
            // name.
            return game.Do("click BeginButton", "wait 1");
        }

        /// <summary>
        /// Looked up each time so it finds the player of the current scene.
        /// </summary>
        private static Transform Player => Object.FindFirstObjectByType<PlayerController2D>().transform;

        private static SpriteRenderer Sprite(string objectName, string child = null)
        {
            Transform t = GameObject.Find(objectName).transform;
            // With a child name the renderer comes from that named child, otherwise from the
            // object itself.
            return (child == null ? t : t.Find(child)).GetComponent<SpriteRenderer>();
        }

        [Theory]
        [InlineData("hold d 1")]
        [InlineData("hold <Gamepad>/leftStick/x 1")]
        public void KeysAndStickWalkAndTurnThePlayer(string walk)
        {
            using var game = InChapter();
            game.Do(walk);
            // One second of walking covers about three units from x = 0.
            Assert.InRange(Player.position.x, 2.7f, 3.3f);
            Assert.Equal(-2f, Player.position.y, 2);
            // FacingDirection turns to +x whichever input did the walking.
            Assert.Equal(1f, Object.FindFirstObjectByType<PlayerController2D>().FacingDirection.x, 3);
        }

        [Fact]
        public void WalkingCyclesTheWalkFramesAndStoppingShowsTheIdlePose()
        {
            using var game = InChapter();
            // Before any input the player faces down and idles.
            Assert.Equal("lucille_down_idle", Sprite("Player").sprite.name);
            // A frame lasts 0.13 s and every walk starts from frame 0.
            game.Do("hold d 0.1");
            // 0.1 s is inside the first frame, so walk0 shows.
            Assert.Equal("lucille_right_walk0", Sprite("Player").sprite.name);
            game.Do("wait 0.2");
            // Once input stops, the idle pose for the last facing shows.
            Assert.Equal("lucille_right_idle", Sprite("Player").sprite.name);
            game.Do("hold d 0.3");
            // 0.3 s of a new walk passes frames 0 and 1 (0-0.26 s) and lands in frame 2, which
            // only holds if the cycle restarted at frame 0.
            Assert.Equal("lucille_right_walk2", Sprite("Player").sprite.name);
        }

        [Fact]
        public void AWallStopsThePlayerWhileTheCameraAndSortingOrderFollow()
        {
            using var game = InChapter();
            // Just below the row the player is drawn in front of its objects.
            game.Do("hold w 0.8");
            // Sorting order follows height on screen: lower draws in front.
            int objectOrder = Sprite("ch1_photo").sortingOrder;
            Assert.True(Sprite("Player").sortingOrder > objectOrder);
            // Seven seconds right would pass x = 16, so only the wall stops the player; two
            // seconds up takes it above the row at y = 2.
            game.Do("hold d 7", "hold w 2", "wait 1");
            // The right wall's inner face is at x = 16; the player's radius is 0.3.
            Assert.InRange(Player.position.x, 15.5f, 15.75f);
            // The view is 24 units wide, so the camera stops 12 units inside the room's edge.
            Assert.Equal(4f, Camera.main.transform.position.x, 2);
            // Above the row, behind them.
            Assert.True(Sprite("Player").sortingOrder < objectOrder);
        }

        [Fact]
        public void TheClosestClearObjectInRangeShowsThePromptAndWalkingAwayHidesIt()
        {
            using var game = InChapter();
            // 0.8 s up from (0, -2) brings the player into range of the photograph at (0, 2).
            game.Do("hold w 0.8");
            Assert.Contains("[E]  Look at Photograph", game.Screen());
            // A wall between the player and the photograph blocks it.
            Transform wall = GameObject.Find("WallTop").transform;
            // Shrunk to 2 × 0.2 so that, placed at y = 1.1, it covers just the gap between the
            // player and the photograph.
            wall.GetComponent<BoxCollider2D>().size = new Vector2(2f, 0.2f);
            wall.position = new Vector3(0f, 1.1f, 0f);
            // One short wait lets focus be chosen again.
            game.Do("wait 0.1");
            Assert.DoesNotContain("[E]", game.Screen());
            // Moved far off so it blocks nothing.
            wall.position = new Vector3(0f, 6f, 0f);
            // The shelf, brought nearer than the photograph, takes the focus.
            GameObject.Find("ch1_shelf").transform.position = new Vector3(1.2f, 1.3f, 0f);
            game.Do("wait 0.1");
            Assert.Contains("[E]  Look at Shelf", game.Screen());
            // One second down takes the player out of range of both objects.
            game.Do("hold s 1");
            Assert.DoesNotContain("[E]", game.Screen());
        }

        [Fact]
        public void AnObjectConfiguredDisabledAfterItsAwakeShowsNoPromptAndDoesNotOpen()
        {
            using var game = InChapter();
            // Reconfigured after Awake with its last flag false; the test expects this to leave
            // the object without focus or use.
            GameObject.Find("ch1_photo").GetComponent<Interactable>().Configure("ch1_photo", "Look at Photograph", true, false);
            game.Do("hold w 0.8");
            Assert.DoesNotContain("[E]", game.Screen());
            // Pressing E anyway must not open the panel.
            game.Do("key e");
            Assert.False(NarrativePanelUI.Instance.IsShowing);
        }

        [Theory]
        [InlineData("key e")]
        [InlineData("tap 960 700")]
        public void InteractingOpensTheNarrativeOnItsFirstLine(string use)
        {
            using var game = InChapter();
            // Either E or a tap at that screen point uses the focused photograph.
            game.Do("hold w 0.8", use);
            string screen = game.Screen();
            Assert.Contains("A photograph, a little creased at the corner.", screen);
            Assert.Contains("[Continue]", screen);
        }

        [Fact]
        public void ClosingTheNarrativeCompletesDiscoversCollectsAndSavesOnce()
        {
            using var game = InChapter();
            // While the panel is up, holding D and pressing E again must neither move the player
            // nor start another interaction.
            game.Do("hold w 0.8", "key e", "hold d 1", "key e");
            // Movement and interaction are off while the panel shows.
            Assert.Equal(0f, Player.position.x, 2);
            Assert.Contains("A photograph, a little creased", game.Screen());
            // Enter advances to the second and last line, whose button reads Close.
            game.Do("key enter");
            Assert.Contains("[Close]", game.Screen());
            Assert.Contains("I keep meaning to find a frame", game.Screen());
            // Closing, not opening, records the objective, the memory and the save.
            game.Do("click Close");
            Assert.False(NarrativePanelUI.Instance.IsShowing);
            Assert.True(Gm.IsObjectiveComplete("ch1_photo") && Gm.IsMemoryDiscovered("ch1_photo"));
            // Read from the file on disk to show the close wrote it.
            Assert.Contains("ch1_photo", File.ReadAllText(Path.Combine(game.DataPath, "lucillesjourney_save.json")));
            // One-time: the photograph neither takes the focus nor opens again.
            game.Do("key e");
            Assert.False(NarrativePanelUI.Instance.IsShowing);
            Assert.DoesNotContain("[E]", game.Screen());
            // Two seconds right reaches the watering can two objects over; after E one Space
            // closes its narrative and collects the keepsake.
            game.Do("hold d 2", "key e", "key space");
            Assert.True(Gm.IsKeepsakeCollected("ch1_ks_wateringcan"));
        }

        /// <summary>
        /// A clicked Continue stays selected, and the UI submits it on Enter and Space, which also
        /// interact and advance: each press must still move on one line.
        /// </summary>
        [Theory]
        [InlineData("key space")]
        [InlineData("key enter")]
        public void APressWithContinueSelectedMovesOnOneLine(string press)
        {
            using var game = InChapter();
            // The photograph's panel is clicked through; then Space, one second to the right,
            // opens the shelf, and the button chosen by the click stays selected in the new panel.
            game.Do("hold w 0.8", "key e", "click Continue", "click Close", "hold d 1", "key space");
            Assert.Contains("selected: Continue", game.Screen());
            Assert.Contains("Cups, a jar of spices", game.Screen());
            // The press is both a UI submit on the selected Continue and the game's own advance;
            // the panel must move exactly one line and stay open.
            game.Do(press);
            Assert.Contains("Ordinary things are what a home is made from.", game.Screen());
            Assert.True(NarrativePanelUI.Instance.IsShowing);
        }

        [Fact]
        public void TheDecisionIsDimAndLockedUntilSettlingAndWorkAreDone()
        {
            // Chapter 6 starts with nothing done, so the decision is locked.
            using var game = InChapter(6);
            game.Do("hold w 0.8", "hold a 0.5", "key e");
            // A locked object is drawn at 0.35 alpha and offers no prompt.
            Assert.Equal(0.35f, Sprite("ch6_decision").color.a, 2);
            Assert.DoesNotContain("[E]", game.Screen());
            Assert.False(Gm.IsObjectiveComplete("ch6_decision"));
            game.Do("hold a 1", "key e", "hold d 1");
            Assert.True(Gm.IsObjectiveComplete("ch6_work"));
            // With only the work objective done, the decision still offers no prompt.
            Assert.DoesNotContain("[E]", game.Screen());
            // After the second prerequisite the decision unlocks: alpha goes back to 1 and its
            // prompt shows.
            game.Do("hold a 2", "key e", "hold d 2");
            Assert.Equal(1f, Sprite("ch6_decision").color.a, 2);
            Assert.Contains("[E]  Decide", game.Screen());
        }

        [Fact]
        public void ThePackingStepsCloseThePackObjectiveAndUnlockDeparture()
        {
            // Chapter 4's departure, at x = 0, starts locked.
            using var game = InChapter(4);
            game.Do("hold w 0.8");
            Assert.False(GameObject.Find("ch4_depart").GetComponent<Interactable>().CanInteract);
            Assert.DoesNotContain("[E]", game.Screen());
            // Each packing step sits one object further left; E and two Spaces go through its
            // narrative, and the HUD counts steps done out of three.
            game.Do("hold a 1", "key e", "key space", "key space", "wait 0.5");
            Assert.Contains("Pack only what can be carried (1/3)", game.Screen());
            game.Do("hold a 1", "key e", "key space", "key space", "wait 0.5");
            Assert.Contains("Pack only what can be carried (2/3)", game.Screen());
            game.Do("hold a 1", "key e", "key space", "key space", "wait 0.5");
            // The third step completes the parent ch4_pack objective and the HUD moves on to the
            // next one.
            Assert.True(Gm.IsObjectiveComplete("ch4_pack"));
            Assert.Contains("Begin the journey away from danger", game.Screen());
            // Packed steps vanish.
            Assert.Null(GameObject.Find("ch4_pack_food"));
            // Three seconds right leads from x = -9 back to x = 0, where the departure now takes
            // focus.
            game.Do("hold d 3");
            Assert.Contains("[E]  Head Out", game.Screen());
        }

        [Fact]
        public void ACompletedObjectChangesLookAndItsStateOutlivesARestart()
        {
            string data;
            // The first game is disposed, then a second boots from the same folder, so the check
            // runs against what was saved.
            using (var game = InChapter())
            {
                // Two Spaces close the photograph's narrative; the wait lets its completion take
                // effect.
                game.Do("hold w 0.8", "key e", "key space", "key space", "wait 1");
                data = game.DataPath;
                AssertPhotographDone(game);
            }
            using (var game = InChapter(1, data)) AssertPhotographDone(game);
        }

        private static void AssertPhotographDone(Game game)
        {
            // Completion records an environment state named after the object plus _done.
            Assert.True(Gm.IsEnvironmentState("ch1_photo_done"));
            Assert.Equal(Color.gray, Sprite("ch1_photo").color);
            string screen = game.Screen();
            // The screen lists world objects by kind: the photograph now shows as Decoration, not
            // as a Marker, while the next object's marker stays.
            Assert.Contains("world: Decoration at (0.0, 2.0)", screen);
            Assert.DoesNotContain("world: Marker at (0.0,", screen);
            Assert.Contains("world: Marker at (3.0,", screen);
        }

        [Fact]
        public void TheHudShowsChapterObjectiveHintAndOptionalsAndHidesUnderThePanelAndScreens()
        {
            using var game = InChapter();
            string screen = game.Screen();
            // A fresh chapter 1 HUD shows the chapter title, the current objective and its hint,
            // the count of optional objects, and the key hints.
            foreach (string part in new[] { "Chapter 1: Ordinary Life", "Water the garden", "Find the planter in the garden.",
                         "3 optional discoveries here", "[J]", "[M]", "[Esc]" })
                Assert.Contains(part, screen);
            // While the narrative is open the optional count is hidden.
            game.Do("hold w 0.8", "key e", "wait 0.5");
            Assert.DoesNotContain("optional discoveries here", game.Screen());
            // After closing, the count drops from 3 to 2, since the photograph was optional.
            game.Do("key space", "key space", "wait 0.5");
            Assert.Contains("2 optional discoveries here", game.Screen());
            // Opening the hub hides the HUD too.
            game.Do("key j", "wait 0.5");
            Assert.DoesNotContain("2 optional discoveries here", game.Screen());
        }

        [Theory]
        [InlineData("hold w 0.8|key e|key space|key space", "Look at the family photograph", "Memory discovered", "First Memory")]
        [InlineData("hold w 0.8|hold d 2|key e|key space", "Pick up the watering can", "Keepsake found", "Something to Hold")]
        public void ToastsComeOneAtATimeInTurn(string play, string objective, string found, string achievement)
        {
            using var game = InChapter();
            // The play string splits on '|' into commands; half a second later the objective toast
            // is up.
            game.Do(play.Split('|')).Do("wait 0.5");
            Assert.Contains("Objective complete / " + objective, Toasts(game));
            // Two seconds on, the second toast leads the list.
            game.Do("wait 2");
            Assert.StartsWith(found, Toasts(game));
            // After a further 3.5 s the achievement toast is the only one left, which the exact
            // match checks.
            game.Do("wait 3.5");
            Assert.Equal("Achievement unlocked / " + achievement, Toasts(game));
        }

        /// <summary>The texts of the toasts on screen, one toast after another.</summary>
        private static string Toasts(Game game) => string.Join(" | ",
            Object.FindObjectsByType<RectTransform>(FindObjectsSortMode.None).Where(t => t.name == "Toast")
                .Select(t => string.Join(" / ", t.GetComponentsInChildren<TMPro.TMP_Text>().Select(x => x.text))));

        /// <summary>Space and South also submit: the press that opens the summary must not press its Continue.</summary>
        [Theory]
        [InlineData("key e")]
        [InlineData("key space")]
        public void TheLastRequiredObjectiveShowsTheSummaryAndContinueLoadsTheNextChapter(string use)
        {
            using var game = InChapter();
            // The two objects to the left of the start hold chapter 1's two required objectives;
            // the second use finishes the chapter and must not also press the summary's Continue.
            game.Do("hold w 0.8", "hold a 1", "key e", "hold a 1", use, "wait 0.5");
            string screen = game.Screen();
            Assert.Contains("screen ChapterSummaryScreen", screen);
            Assert.Contains("selected: Continue", screen);
            Assert.Contains("2 of 2", screen);
            // Earned by the chapter's last objective.
            Assert.Contains("Everyday Rituals", screen);
            Assert.True(Gm.IsChapterCompleted(ChapterId.OrdinaryLife));
            // Index 1 is chapter 2, now unlocked.
            Assert.Equal(1, Gm.HighestUnlockedChapterIndex);
            game.Do("click Continue", "wait 2");
            Assert.Equal("Chapter2_TheMarket", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void ContinueResumesTheChapterWithDoneObjectsSpentAndPlayTimeOnlyInPlay()
        {
            string data;
            using (var game = InChapter())
            {
                // Chapter time here is the one-second load wait plus 0.8 + 1 + 1 s of commands,
                // about 3.8 s, inside the 3-4.5 range checked later.
                game.Do("hold w 0.8", "hold a 1", "key e", "wait 1", "quit");
                data = game.DataPath;
            }
            // A second Game on the same folder acts as the restart.
            using (var game = new Game(data))
            {
                game.Do("wait 2");
                // About 4 s of chapter play were saved; the menu adds none.
                float saved = Gm.PlayTimeSeconds;
                Assert.InRange(saved, 3f, 4.5f);
                // Continue resumes chapter 1 with its intro marked played and the done object no
                // longer usable.
                game.Do("click Continue", "wait 1");
                Assert.Equal("Chapter1_OrdinaryLife", SceneManager.GetActiveScene().name);
                Assert.True(Gm.HasChapterIntroPlayed(ChapterId.OrdinaryLife));
                Assert.False(GameObject.Find("ch1_breakfast").GetComponent<Interactable>().CanInteract);
                Assert.True(GameObject.Find("ch1_garden").GetComponent<Interactable>().CanInteract);
                game.Do("key escape", "wait 0.5");
                float paused = Gm.PlayTimeSeconds;
                // Play time counts again in the chapter, so the total grows by about the second of
                // loading before Escape.
                Assert.InRange(paused, saved + 0.9f, saved + 1.7f);
                game.Do("wait 2");
                // Two paused seconds leave the total exactly where it was.
                Assert.Equal(paused, Gm.PlayTimeSeconds);
            }
        }
    }
}
