using System;
using System.Globalization;
using LucillesJourney.AR;
using LucillesJourney.Interaction;
using LucillesJourney.Narrative;
using LucillesJourney.UI;
using LucillesJourney.World;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace LucillesJourney.Tests
{
    /// <summary>Phone AR on the stand-in's AR device: STANDIN_AR set by code, platform Android.</summary>
    public class ArTests : IDisposable
    {
        public void Dispose() => Devices.ArMode = "unsupported";

        private static Game Phone(string ar = "ready")
        {
            Devices.ArMode = ar;
            return new Game(platform: RuntimePlatform.Android).Do("wait 2");
        }

        /// <summary>
        /// The board root is looked up by name on every access, so each test finds the board of its
        /// own game.
        /// </summary>
        private static Transform Root => GameObject.Find("ARTabletopRoot").transform;

        /// <summary>Play in AR, the table found, PLACE pressed.</summary>
        private static Game Placed() => Phone().Do("click Play in AR", "wait 1.3", "click PLACE");

        [Theory]
        [InlineData(RuntimePlatform.Android, true)]
        [InlineData(RuntimePlatform.LinuxEditor, true)]
        [InlineData(RuntimePlatform.LinuxPlayer, false)]
        public void PlayInArIsThePhoneModeOnlyWhereSupported(RuntimePlatform platform, bool phone)
        {
            // AR is reported as ready on every platform, so only the platform decides which menu
            // entry appears and what it does.
            Devices.ArMode = "ready";
            using var game = new Game(platform: platform).Do("wait 2");
            // The editor has both entries; elsewhere the one entry is labelled "Play in AR".
            Assert.Equal(platform == RuntimePlatform.LinuxEditor, game.Screen().Contains("[Play in AR (Camera)]"));
            game.Do("click Play in AR", "wait 0.2");
            Assert.Equal(phone, ARMode.Requested);
            // The request is also stored in PlayerPrefs as 1 or 0, so it outlasts the scene
            // change.
            Assert.Equal(phone ? 1 : 0, PlayerPrefs.GetInt("lj_ar_requested", 0));
            // On LinuxPlayer it is the webcam entry, which asks first when there is no camera.
            Assert.Equal(phone ? "Chapter1_OrdinaryLife" : "MainMenu", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void SessionReadyShowsSurfaceHintThenPlaceUnpausesAndMoveLiftsTheBoard()
        {
            using var game = Phone().Do("click Play in AR", "wait 0.3");
            string searching = game.Screen();
            Assert.Contains("(surfaces found: 0)", searching);
            Assert.Contains("[PLACE] (disabled)", searching);
            Assert.True(Game.Manager.IsPaused);
            Assert.False(MobileControls.Visible);
            Camera gameCamera = UnityEngine.Object.FindFirstObjectByType<CameraFollow2D>().GetComponent<Camera>();
            // The game view is drawn into a 384 by 216 texture; the tap test divides by the same
            // two sizes to turn view pixels into board coordinates.
            Assert.Equal((384, 216), (gameCamera.targetTexture.width, gameCamera.targetTexture.height));

            // At 1.3 seconds after the click the device has reported one plane, which is why
            // Placed waits 1.3 before pressing PLACE.
            game.Do("wait 1");
            Assert.Contains("Aim at the table, then tap PLACE", game.Screen());
            Assert.Equal(1, ARTabletop.Instance.PlaneCount);
            // Finding the table does not unpause the game; only PLACE does.
            game.Do("wait 1");
            Assert.True(Game.Manager.IsPaused);

            game.Do("click PLACE");
            Assert.True(ARTabletop.Instance.IsPlaced);
            Assert.False(Game.Manager.IsPaused);
            Assert.True(MobileControls.Visible);
            Assert.Contains("[MOVE]", game.Screen());

            game.Do("click MOVE", "wait 0.1");
            Assert.False(ARTabletop.Instance.IsPlaced);
            Assert.True(Game.Manager.IsPaused);
            Assert.Contains("[PLACE]", game.Screen());
            Assert.False(MobileControls.Visible);
        }

        [Fact]
        public void UnsupportedSessionFallsBackToNormalPlayAndClearsTheRequest()
        {
            using var game = Phone("unsupported").Do("click Play in AR", "wait 0.5");
            Assert.Equal("Chapter1_OrdinaryLife", SceneManager.GetActiveScene().name);
            Assert.Contains("(Unsupported)", ARMode.FallbackReason);
            // A default of 1 means this passes only if the key was written back as 0, not if it is
            // merely absent.
            Assert.Equal(0, PlayerPrefs.GetInt("lj_ar_requested", 1));
            Assert.Null(UnityEngine.Object.FindFirstObjectByType<ARTabletop>());
            Assert.Null(GameObject.Find("XR Origin (AR)"));
            Assert.False(Game.Manager.IsPaused);
        }

        /// <summary>
        /// In the last row, finger 1 moves to (1106.41, 740), which is (346.41, 200) from finger 0
        /// at (760, 540). That offset is still 400 px long, so the scale stays 1, and atan(200 /
        /// 346.41) is 30 degrees. A counter-clockwise screen twist shows up as a yaw of -30, which
        /// eulerAngles reports as 330.
        /// </summary>
        [Theory]
        [InlineData(760, 1160, 1360, 540, 1.5f, 0f)]       // spread 400 -> 600 px
        [InlineData(900, 1000, 1900, 540, 3f, 0f)]         // x10, clamped
        [InlineData(560, 1360, 600, 540, 0.4f, 0f)]        // x0.05, clamped
        [InlineData(760, 1160, 1106.41f, 740, 1f, 330f)]   // 30 degrees counter-clockwise on screen
        public void TwoFingerPinchScalesAndTwistTurnsThePlacedBoard(float x0, float x1, float toX, float toY, float scale, float turn)
        {
            using var game = Placed();
            // Finger 0 stays still and only finger 1 moves, so the change in the spread and angle
            // between the two touches comes from that one move.
            game.Do(Cmd("touch 0 {0} 540", x0), Cmd("touch 1 {0} 540", x1), Cmd("touch 1 {0} {1}", toX, toY), "lift 1", "lift 0");
            Assert.Equal(scale, Root.localScale.x, 3);
            Assert.Equal(turn, Root.eulerAngles.y, 1);
        }

        [Fact]
        public void TapOnThePlacedBoardReachesTheGameWorldAndOffTheBoardDoesNothing()
        {
            // Walking for 1.5 seconds brings the player within reach of the photograph, so its
            // prompt is showing before any tap.
            using var game = Placed().Do("hold w 1.5");
            Assert.Contains("Look at Photograph", game.Screen());
            // A tap in the corner is off the board, so it opens nothing and the override gives no
            // world point.
            game.Do("tap 40 40", "wait 0.2");
            Assert.False(NarrativePanelUI.Instance.IsShowing);
            Assert.Null(InteractionDetector.ScreenToWorldOverride(new Vector2(40, 40)));

            // Where the photograph shows on the board: game view -> board quad -> AR camera.
            Camera gameCamera = UnityEngine.Object.FindFirstObjectByType<CameraFollow2D>().GetComponent<Camera>();
            Vector3 inView = gameCamera.WorldToScreenPoint(GameObject.Find("ch1_photo").transform.position);
            // The view pixel is divided by the texture size and shifted by 0.5, giving a point on
            // the board quad centred on zero; for example, the view centre (192, 108) maps to the
            // quad's centre (0, 0).
            Vector3 onBoard = GameObject.Find("Board").transform.TransformPoint(new Vector3(inView.x / 384f - 0.5f, inView.y / 216f - 0.5f, 0f));
            Vector3 onScreen = Camera.main.WorldToScreenPoint(onBoard);
            game.Do(Cmd("tap {0} {1}", onScreen.x, onScreen.y), "wait 0.2");
            Assert.True(NarrativePanelUI.Instance.IsShowing);
            Assert.Contains("A photograph", game.Screen());
        }

        [Fact]
        public void LeavingTheChapterRestoresTouchControlsAndBeginJourneyClearsTheRequest()
        {
            using var game = Phone().Do("click Play in AR", "wait 0.5");
            Assert.False(MobileControls.Visible);
            game.Do("click Esc", "click Main Menu", "click Main Menu", "wait 2");
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            Assert.True(MobileControls.Visible);
            // Going back to the menu keeps the AR request; only Begin Journey clears it.
            Assert.True(ARMode.Requested);

            game.Do("click Begin Journey", "wait 1");
            Assert.False(ARMode.Requested);
            Assert.Null(UnityEngine.Object.FindFirstObjectByType<ARTabletop>());
            Assert.Null(UnityEngine.Object.FindFirstObjectByType<ARRigBootstrap>());
            Assert.False(Game.Manager.IsPaused);
        }

        /// <summary>
        /// The invariant culture writes fractional coordinates such as 1106.41 with a dot on any
        /// machine locale, so the command parser reads them the same everywhere.
        /// </summary>
        private static string Cmd(string format, params object[] args) => string.Format(CultureInfo.InvariantCulture, format, args);
    }
}
