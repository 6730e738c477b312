/*
 * Tests the camera AR mode. Frames writes synthetic greyscale PGM frame sequences to temp folders,
 * and Devices.WebcamSpec maps camera names to those folders as Name=folder pairs separated by
 * semicolons. Started and Placed enter a chapter through the menu's Play in AR entry. Board,
 * Scale, Turn and Feed read the board's position, size and rotation and, by reflection,
 * WebcamTabletop's private feed. Dispose clears the spec and deletes the folders after each test.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using LucillesJourney.AR;
using LucillesJourney.Narrative;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace LucillesJourney.Tests
{
    /// <summary>Camera AR on the stand-in's webcams: frames written here, STANDIN_WEBCAMS set by code.</summary>
    public class WebcamTests : IDisposable
    {
        /// <summary>
        /// Static, so every test instance shares one root; Frames recreates it after a Dispose
        /// because CreateDirectory also makes missing parent folders.
        /// </summary>
        private static readonly string Root = Path.Combine(Path.GetTempPath(), "lj-tests", "cams-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // An empty spec means no cameras, which the no-camera test relies on.
            Devices.WebcamSpec = "";
            if (Directory.Exists(Root)) Directory.Delete(Root, true);
        }

        /// <summary>
        /// Writes `count` PGM frames of grey 8-pixel blocks (640x360 unless given); frame k is the
        /// pattern moved k times by dx pixels right, turn degrees clockwise and zoom.
        /// </summary>
        private static string Frames(int count, float dx = 0f, float turn = 0f, float zoom = 1f, bool flat = false, int w = 640, int h = 360)
        {
            string folder = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            for (int k = 0; k < count; k++)
            {
                var pixels = new byte[w * h];
                // a is the rotation in radians for frame k; s = zoom^-k shrinks the sampling
                // coordinates so the pattern looks zoom^k times larger, e.g. zoom 1.02 at k = 6
                // gives s ≈ 0.888.
                double a = -turn * k * Math.PI / 180, s = Math.Pow(zoom, -k);
                for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    // Coordinates relative to the image centre, shifted back by dx·k so the
                    // pattern appears moved dx pixels right each frame.
                    double u = x - w / 2 - dx * k, v = y - h / 2;
                    // Rotated and scaled coordinates are moved back from the centre and divided by
                    // 8 to get block indices.
                    int bx = (int)Math.Floor((s * (u * Math.Cos(a) - v * Math.Sin(a)) + w / 2) / 8);
                    int by = (int)Math.Floor((s * (u * Math.Sin(a) + v * Math.Cos(a)) + h / 2) / 8);
                    // Repeats every 16 blocks across, so a 16-pixel shift a frame loops seamlessly.
                    uint hash = unchecked((uint)(((bx & 15) * 73856093) ^ (by * 19349663)) * 2654435761u);
                    // flat gives every pixel 128, a picture with nothing to track.
                    pixels[y * w + x] = flat ? (byte)128 : (byte)(hash >> 13);
                }
                using var file = File.Create(Path.Combine(folder, $"f{k:00}-{w}.pgm"));
                // Binary PGM header: magic P5, width and height, maximum value 255, then one byte
                // per pixel row by row.
                file.Write(System.Text.Encoding.ASCII.GetBytes($"P5\n{w} {h}\n255\n"));
                file.Write(pixels);
            }
            return folder;
        }

        private static RectTransform Board => WebcamTabletop.Instance.GetComponentsInChildren<RectTransform>().First(t => t.name == "Board");
        /// <summary>
        /// Maps board width to scale: 1176 gives 1 and 2328 gives 2.
        /// </summary>
        private static float Scale => (Board.sizeDelta.x - 24f) / 1152f;
        /// <summary>
        /// DeltaAngle turns the 0..360 Euler angle into -180..180, so 350 reads as -10.
        /// </summary>
        private static float Turn => Mathf.DeltaAngle(0f, Board.localEulerAngles.z);
        /// <summary>
        /// Reads the private field "feed" by reflection; renaming that field breaks every test that
        /// uses Feed.
        /// </summary>
        private static WebcamFeed Feed => (WebcamFeed)typeof(WebcamTabletop).GetField("feed", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(WebcamTabletop.Instance);

        /// <summary>The menu's webcam entry (labelled "Play in AR" on a desktop), over a flat camera unless given.</summary>
        private static Game Started(string cameras = null)
        {
            // Without a spec, one camera named Flat with a single uniform frame.
            Devices.WebcamSpec = cameras ?? "Flat=" + Frames(1, flat: true);
            return new Game().Do("wait 2", "click Play in AR", "wait 1");
        }

        /// <summary>Started, then the board placed at the screen centre.</summary>
        private static Game Placed(string cameras = null) => Started(cameras).Do("pointer 960 540", "tap 960 540");

        [Fact]
        public void NoCameraAsksFirstCancelStaysAndPlayAnywayPlaysOnAPlainBackground()
        {
            // No spec is set, so no camera exists; Cancel keeps the menu with WebcamRequested
            // false, and Play anyway enters the chapter with no texture.
            using var game = new Game().Do("wait 2", "click Play in AR", "wait 0.3");
            Assert.Contains("No camera found", game.Screen());
            game.Do("click Cancel", "wait 0.3");
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            Assert.False(ARMode.WebcamRequested);

            game.Do("click Play in AR", "wait 0.3", "click Play anyway", "wait 1");
            Assert.Equal("Chapter1_OrdinaryLife", SceneManager.GetActiveScene().name);
            Assert.True(ARMode.WebcamRequested);
            Assert.Null(Feed.Texture);
            Assert.Contains("Click to place the board", game.Screen());
        }

        [Fact]
        public void FeedSkipsInfraredTakesTheSizeNearest720pMirrorsAndSwapsADeadCamera()
        {
            // One folder holds two 640x360 frames plus a 160x90 copy; Dead has no frames. The IR
            // camera is skipped, Dead is tried first and swapped after three seconds without a
            // picture, and the 640x360 size is chosen.
            string frames = Frames(2, w: 640, h: 360);
            File.Copy(Directory.GetFiles(Frames(1, w: 160, h: 90))[0], Path.Combine(frames, "a-small.pgm"));
            string empty = Frames(0);
            using var game = Placed($"Laptop IR Camera={frames};Dead={empty};Front={frames}");
            Assert.Equal("Dead", Feed.Texture.deviceName);
            Assert.False(Feed.HasPicture);

            game.Do("wait 3");
            Assert.Equal("Front", Feed.Texture.deviceName);
            Assert.Equal((640, 360), (Feed.Texture.width, Feed.Texture.height));
            Assert.True(Feed.Mirrored);
            RawImage background = WebcamTabletop.Instance.GetComponentsInChildren<RawImage>().First(r => r.name == "Webcam");
            // x = 1 with width -1 flips the image horizontally, which is how Mirrored shows on
            // screen.
            Assert.Equal(new Rect(1f, 0f, -1f, 1f), background.uvRect);
        }

        [Fact]
        public void BoardFollowsThePointerPausedUntilAClickPlacesItAndMMovesItAgain()
        {
            // Positions are offsets from the screen centre (960, 540): pointer (700, 400) gives
            // (-260, -140), and tap (1000, 600) gives (40, 60).
            using var game = Started().Do("pointer 700 400", "wait 0.5");
            Assert.False(WebcamTabletop.Instance.IsPlaced);
            Assert.True(Game.Manager.IsPaused);
            Assert.Equal(new Vector2(-260f, -140f), Board.anchoredPosition);

            game.Do("tap 1000 600");
            Assert.True(WebcamTabletop.Instance.IsPlaced);
            Assert.False(Game.Manager.IsPaused);
            Assert.Equal(new Vector2(40f, 60f), Board.anchoredPosition);

            // M also opens the Memory Album, which holds the pointer until it is closed.
            game.Do("key m", "click Back", "pointer 700 400");
            // Unplaced again, the game pauses and the board follows the pointer as before.
            Assert.False(WebcamTabletop.Instance.IsPlaced);
            Assert.True(Game.Manager.IsPaused);
            Assert.Equal(new Vector2(-260f, -140f), Board.anchoredPosition);
        }

        [Theory]
        [InlineData("hold z 1", 1f, 91.5f)]      // 90 degrees a second (and the key's own frames)
        [InlineData("hold x 0.5", 1f, -46.5f)]
        [InlineData("hold plus 1", 2.497f, 0f)]  // e^0.9 a second
        [InlineData("hold minus 2", 0.3f, 0f)]
        [InlineData("key <Mouse>/scroll/y", 1.016f, 0f)]
        public void KeysAndWheelTurnAndResizeTheBoardWithinLimits(string command, float scale, float turn)
        {
            // hold minus for 2 seconds stops at the lower limit 0.3, and one wheel notch scales by
            // about 1.016.
            using var game = Placed().Do(command);
            Assert.Equal(scale, Scale, 2);
            Assert.Equal(turn, Turn, 1);
        }

        [Fact]
        public void HelpAnchorMirrorAndCameraKeysChangeTheirSettings()
        {
            // Two cameras, A and B; T switches anchoring off, then seven seconds pass before the
            // hint is checked.
            using var game = Placed($"A={Frames(1)};B={Frames(1)}").Do("key t", "wait 7");
            Assert.Contains("H: camera help", game.Screen());
            game.Do("key h");
            Assert.Contains("H: hide help", game.Screen());
            Assert.Contains("T: anchor to scene OFF", game.Screen());
            // F turns mirroring off, which the default left on, and C switches to the next camera,
            // B.
            game.Do("key f");
            Assert.False(Feed.Mirrored);
            game.Do("key c");
            Assert.Equal("B", Feed.Texture.deviceName);
        }

        [Theory]
        [InlineData(16f, 0f, 1f, false)]
        [InlineData(0f, 1f, 1f, false)]
        [InlineData(0f, 0f, 1.02f, false)]
        [InlineData(0f, 0f, 1f, true)]
        public void AnchoredBoardFollowsTheCameraMotion(float dx, float turn, float zoom, bool flat)
        {
            using var game = Placed("Cam=" + Frames(8, dx, turn, zoom, flat));
            // C restarts the one camera at its first frame; then six new frames arrive at 30 a second.
            game.Do("key c", "wait 0.2");
            // 16 source px = 4 tracker px = 48 canvas points a frame; mirrored, a shift right moves the board left.
            Assert.InRange(Board.anchoredPosition.x, -18f * dx - 3f, -18f * dx + 3f);
            // No frame moves vertically, so y stays within 3 of 0.
            Assert.InRange(Board.anchoredPosition.y, -3f, 3f);
            // At 1 degree a frame, six frames allow a turn between about 4.7 and 6.1 degrees; with
            // no turn the range is about ±0.1.
            Assert.InRange(Turn, 6f * turn * 0.8f - 0.1f, 6f * turn + 0.1f);
            // At zoom 1.02, 1.02^6 ≈ 1.126, so the scale may fall between about 1.093 and 1.128;
            // the flat case must stay at 1.
            Assert.InRange(Scale, 1f + (Mathf.Pow(zoom, 6f) - 1f) * 0.75f - 0.002f, Mathf.Pow(zoom, 6f) + 0.002f);
        }

        [Fact]
        public void WithMirrorOffOrAnchorOffTheBoardMovesRightOrStays()
        {
            using var game = Placed("Cam=" + Frames(8, dx: 16f));
            // With mirroring off, six 48-point steps move the board right to +288; switching
            // anchoring off afterwards leaves it there.
            game.Do("key f", "key c", "wait 0.2");
            Assert.Equal(288f, Board.anchoredPosition.x, 0);
            game.Do("key t", "wait 0.2");
            Assert.Equal(288f, Board.anchoredPosition.x, 0);
        }

        [Fact]
        public void TapOnThePlacedBoardReachesTheGameWorld()
        {
            // She walks up for 1.5 seconds; a tap at the lower-left corner opens no panel.
            using var game = Placed().Do("hold w 1.5", "tap 40 40", "wait 0.2");
            Assert.False(NarrativePanelUI.Instance.IsShowing);
            // The photograph at (0, 2) with the game camera at (0, 0), 6.75 units high: 96 points above the centre.
            game.Do("tap 960 636", "wait 0.2");
            Assert.True(NarrativePanelUI.Instance.IsShowing);
        }

        [Fact]
        public void NoOverlayOnTheMainMenuAndOnlyTheFeedAndHintInTheEnding()
        {
            // Back on the menu the webcam request stays set, but no WebcamTabletop exists there.
            using var game = Placed("Cam=" + Frames(1)).Do("key escape", "click Main Menu", "click Main Menu", "wait 2");
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            Assert.True(ARMode.WebcamRequested);
            Assert.Null(UnityEngine.Object.FindFirstObjectByType<WebcamTabletop>());

            // In the Ending scene the feed still runs, but no board is built and only the camera
            // hint is shown.
            SceneManager.LoadScene("Ending");
            game.Do("wait 1");
            Assert.NotNull(Feed.Texture);
            Assert.DoesNotContain(WebcamTabletop.Instance.GetComponentsInChildren<RectTransform>(), t => t.name == "Board");
            Assert.Contains("C: next camera   F: mirror", game.Screen());
        }
    }
}
