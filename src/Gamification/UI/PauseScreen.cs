/*
 * Builds the pause menu once: a chapter caption, Resume, a two-column grid of journal and option
 * buttons, an optional camera AR toggle, and an exit row. Both exit buttons go through a
 * confirmation sheet. Refresh fills in what can change between openings, namely the current
 * chapter title and the AR button's wording. Resume and entering camera AR close all screens,
 * while leaving camera AR keeps the menu open and refreshes it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using LucillesJourney.Core;

namespace LucillesJourney.Gamification.UI
{
    /// <summary>The pause menu: resume, the journal pages, settings, controls, the camera AR mode, and leaving.</summary>
    public class PauseScreen : JourneyScreen
    {
        private const int S = 3;

        private Button resume;
        private TMP_Text chapterLabel;
        /// <summary>
        /// cameraLabel and cameraButton stay null when no webcam is supported, and Refresh checks
        /// cameraLabel for that case.
        /// </summary>
        private TMP_Text cameraLabel;
        private Button cameraButton;

        protected override Selectable DefaultSelection => resume;

        protected override void Build(RectTransform root)
        {
            var frame = BuildFrame(root, "Paused", "icon_pause", new Vector2(1040, 880), out _);
            UIFactory.VBox(frame.gameObject, 4 * S, align: TextAnchor.UpperLeft, expandWidth: true, expandHeight: false);

            chapterLabel = UIFactory.Text(frame, "Chapter", "", TextStyle.Body, PixelTheme.Sand, TextAlignmentOptions.MidlineLeft);
            UIFactory.Size(chapterLabel.gameObject, height: 14 * S);

            resume = UIFactory.MakeButton(frame, "Resume", "Resume", () => Ui.CloseAll(), ButtonKind.Primary, "icon_play", height: 22 * S);

            // The journal pages and options, in two columns.
            var grid = UIFactory.Rect(frame, "Grid");
            // Cells are 162 by 20 units (486 by 60) with 4 by 3 spacing, two per row. The eight
            // buttons fill four rows, so the grid height of 89 is 4 * 20 plus three gaps of 3.
            UIFactory.Grid(grid.gameObject, new Vector2(162, 20) * S, new Vector2(4, 3) * S, 2);
            UIFactory.Size(grid.gameObject, height: 89 * S);
            UIFactory.MakeButton(grid, "Quests", "Quest Journal", () => Ui.OpenHub(HubTab.Quests), ButtonKind.Secondary, IconKeys.Scroll, height: 18 * S);
            UIFactory.MakeButton(grid, "Memories", "Memory Album", () => Ui.OpenHub(HubTab.Memories), ButtonKind.Secondary, IconKeys.Album, height: 18 * S);
            UIFactory.MakeButton(grid, "Keepsakes", "Keepsakes", () => Ui.OpenHub(HubTab.Keepsakes), ButtonKind.Secondary, IconKeys.Keepsake, height: 18 * S);
            UIFactory.MakeButton(grid, "Achievements", "Achievements", () => Ui.OpenHub(HubTab.Achievements), ButtonKind.Secondary, IconKeys.Trophy, height: 18 * S);
            UIFactory.MakeButton(grid, "Journey", "Journey", () => Ui.OpenHub(HubTab.Journey), ButtonKind.Secondary, IconKeys.Journey, height: 18 * S);
            UIFactory.MakeButton(grid, "Statistics", "Statistics", () => Ui.OpenHub(HubTab.Statistics), ButtonKind.Secondary, IconKeys.Stats, height: 18 * S);
            UIFactory.MakeButton(grid, "Settings", "Settings", () => Ui.OpenSettings(), ButtonKind.Secondary, "icon_settings", height: 18 * S);
            UIFactory.MakeButton(grid, "Controls", "Controls", () => Ui.OpenControls(), ButtonKind.Secondary, "icon_help", height: 18 * S);

            // Where a webcam is available, the camera tabletop is switched on and off from here.
            if (LucillesJourney.AR.ARMode.WebcamSupported)
            {
                // The button toggles the mode. If the tabletop is active, it is disabled and the
                // menu stays open, with Refresh swapping the label. Otherwise it is enabled and
                // every screen closes, so play continues in AR.
                cameraButton = UIFactory.MakeButton(frame, "CameraAR", "Play in AR (Camera)", () =>
                {
                    if (LucillesJourney.AR.WebcamTabletop.IsActive) { LucillesJourney.AR.WebcamTabletop.Disable(); Refresh(); }
                    else { LucillesJourney.AR.WebcamTabletop.Enable(); Ui.CloseAll(); }
                }, ButtonKind.Secondary, "icon_play", height: 20 * S);
                cameraLabel = cameraButton.GetComponentInChildren<TMP_Text>();
            }

            // The spacer pushes the exit row toward the bottom of the frame.
            UIFactory.Spacer(frame);
            var exit = UIFactory.Rect(frame, "Exit");
            UIFactory.Size(exit.gameObject, height: 20 * S);
            UIFactory.HBox(exit.gameObject, 4 * S, align: TextAnchor.MiddleLeft, expandWidth: true, expandHeight: true);
            // Neither exit button acts directly. The GameManager call runs only from the confirm
            // sheet, after that sheet has popped itself.
            UIFactory.MakeButton(exit, "MainMenu", "Main Menu", () =>
                Ui.Confirm("Return to the main menu?", "Your progress is saved automatically. You can continue from your latest chapter.", "Main Menu", () => GameManager.Instance.ReturnToMainMenu()),
                ButtonKind.Secondary, "icon_door", height: 18 * S);
            // Quit is created on every platform but hidden on WebGL builds.
            UIFactory.MakeButton(exit, "Quit", "Quit", () =>
                Ui.Confirm("Quit the game?", "Your progress is saved automatically.", "Quit", () => GameManager.Instance.QuitGame()),
                ButtonKind.Secondary, "icon_close", height: 18 * S).gameObject.SetActive(Application.platform != RuntimePlatform.WebGLPlayer);
        }

        public override void Refresh()
        {
            var chapter = JourneyCatalog.GetChapter(GameManager.Instance.CurrentChapterId);
            // An unknown chapter id leaves the caption empty instead of failing.
            chapterLabel.text = chapter != null ? chapter.Title : "";
            if (cameraLabel != null) cameraLabel.text = LucillesJourney.AR.WebcamTabletop.IsActive ? "Leave AR (Camera)" : "Play in AR (Camera)";
        }
    }
}
