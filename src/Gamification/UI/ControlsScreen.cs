/*
 * Shows a scrollable list of actions beside their inputs, then a tip line and a Back button. The
 * fixed rows are copied into a working list. A camera AR row is appended where a webcam is
 * supported, and a phone AR row only on mobile platforms with AR support. Each row pairs a gold
 * action label with its inputs in cream.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace LucillesJourney.Gamification.UI
{
    /// <summary>A reference card of the game's controls.</summary>
    public class ControlsScreen : JourneyScreen
    {
        private const int S = 3;

        /// <summary>
        /// This static table is shared by every instance. Build copies it before appending AR rows,
        /// so repeated builds never grow it.
        /// </summary>
        private static readonly (string action, string keys)[] Rows =
        {
            ("Move",                    "W A S D, Arrow keys, or left stick"),
            ("Interact / examine",      "E, Space, gamepad A, or click a nearby object"),
            ("Continue narrative",      "Space, Enter, gamepad A, or the Continue button"),
            ("Quest Journal",           "J or gamepad Y"),
            ("Memory Album",            "M"),
            ("Keepsakes",               "K"),
            ("Switch journal section",  "Tab / Shift+Tab, or bumpers"),
            ("Pause / go back",         "Esc, gamepad Start, or gamepad B to go back"),
            ("Move around menus",       "Arrow keys, W A S D, d-pad, or the mouse"),
        };

        private Button back;

        protected override Selectable DefaultSelection => back;

        protected override void Build(RectTransform root)
        {
            // The frame becomes a vertical stack in creation order, holding the scroll view first
            // and then the Back button.
            var frame = BuildFrame(root, "Controls", "icon_help", new Vector2(1500, 900), out _);
            UIFactory.VBox(frame.gameObject, 3 * S, align: TextAnchor.UpperLeft, expandWidth: true, expandHeight: false);

            var content = UIFactory.ScrollView(frame, "Scroll", out _);
            UIFactory.VBox(content.gameObject, 3 * S, 2 * S, align: TextAnchor.UpperLeft, expandWidth: true, expandHeight: false);
            UIFactory.FitHeight(content.gameObject);

            // Copying into a new list leaves the static Rows untouched when AR entries are added.
            var rows = new List<(string action, string keys)>(Rows);
            if (LucillesJourney.AR.ARMode.WebcamSupported)
                rows.Add(("Play in AR (camera)", "Main menu: Play in AR. In game: Pause menu > Play in AR (Camera), and the same button to leave. Click to place the board, Scroll or + / - to resize, Z / X to rotate, M to move it, T to anchor it to the scene, C for the next camera, F to mirror, H to show or hide help"));
            // This row needs both AR support and a mobile platform. A desktop with AR support but
            // no webcam therefore shows neither AR row.
            if (LucillesJourney.AR.ARMode.Supported && Application.isMobilePlatform)
                rows.Add(("Play in AR (phone)", "Main menu: Play in AR. Aim at a table and tap PLACE. Pinch to resize, twist with two fingers to rotate, MOVE to pick the board up again"));
            foreach (var (action, keys) in rows)
            {
                var row = UIFactory.Rect(content, "Row");
                UIFactory.Size(row.gameObject, minHeight: 12 * S);
                // Child widths are not forced here. The action column prefers 450 and may shrink
                // to 180, and it takes a 0.6 share of spare width against 1 for the inputs, so
                // long input text gets the larger share.
                UIFactory.HBox(row.gameObject, 4 * S, align: TextAnchor.UpperLeft, expandWidth: false, expandHeight: false);

                var actionText = UIFactory.Text(row, "Action", action, TextStyle.Body, PixelTheme.Gold, TextAlignmentOptions.TopLeft);
                UIFactory.Size(actionText.gameObject, width: 450, flexWidth: 0.6f, minWidth: 180);

                var keysText = UIFactory.Text(row, "Keys", keys, TextStyle.Body, PixelTheme.Cream, TextAlignmentOptions.TopLeft);
                UIFactory.Size(keysText.gameObject, width: -1, flexWidth: 1);
            }

            UIFactory.Size(UIFactory.Text(content, "Tips",
                    "Walk up to a glowing object to see its prompt, then interact. Optional objects hold memories and keepsakes: they are never required to finish a chapter. The top-left note always shows the one task that moves the story on.",
                    TextStyle.BodySmall, PixelTheme.Sand, TextAlignmentOptions.TopLeft).gameObject,
                width: -1, flexWidth: 1);

            // Back is added to the frame after the scroll view, so it sits below the list instead
            // of scrolling with it. Its size of 90 * S by 22 * S comes to 270 by 66.
            back = UIFactory.MakeButton(frame, "Back", "Back", () => Ui.Back(), ButtonKind.Primary, IconKeys.ArrowLeft, 90 * S, 22 * S);
        }
    }
}
