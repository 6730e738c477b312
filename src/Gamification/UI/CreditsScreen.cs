/*
 * Lists the team in a scrollable frame above a Back button. Each entry in the static table becomes
 * its own vertical group, with the name as a heading over the roles. FitHeight on each group and
 * on the content lets the scroll area grow to fit however many entries there are.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace LucillesJourney.Gamification.UI
{
    /// <summary>Who made the game.</summary>
    public class CreditsScreen : JourneyScreen
    {
        private const int S = 3;

        /// <summary>
        /// Each tuple yields one entry, and the order here is the order shown.
        /// </summary>
        private static readonly (string name, string roles)[] Team =
        {
            ("Alex Morgan",          "Game Designer, Programmer and AR Developer"),
            ("Sam Rivers",           "Art Director, Pixel Artist and Designer"),
            ("Jo Carter",            "UX Designer and AR Designer"),
        };

        private Button back;

        protected override Selectable DefaultSelection => back;

        protected override void Build(RectTransform root)
        {
            var frame = BuildFrame(root, "Credits", "icon_star", new Vector2(1300, 800), out _);
            UIFactory.VBox(frame.gameObject, 3 * S, align: TextAnchor.UpperLeft, expandWidth: true, expandHeight: false);

            var content = UIFactory.ScrollView(frame, "Scroll", out _);
            // Entries are spaced 5 * S, or 15, apart, while the lines inside an entry are only S
            // apart. This keeps each name visually tied to its roles.
            UIFactory.VBox(content.gameObject, 5 * S, 2 * S, align: TextAnchor.UpperLeft, expandWidth: true, expandHeight: false);
            UIFactory.FitHeight(content.gameObject);

            foreach (var (name, roles) in Team)
            {
                var entry = UIFactory.Rect(content, "Credit");
                UIFactory.VBox(entry.gameObject, S, align: TextAnchor.UpperLeft, expandWidth: true, expandHeight: false);
                UIFactory.FitHeight(entry.gameObject);

                var nameText = UIFactory.Text(entry, "Name", name, TextStyle.Heading, PixelTheme.Gold, TextAlignmentOptions.TopLeft);
                UIFactory.Size(nameText.gameObject, width: -1, flexWidth: 1);
                var rolesText = UIFactory.Text(entry, "Roles", roles, TextStyle.Body, PixelTheme.Cream, TextAlignmentOptions.TopLeft);
                UIFactory.Size(rolesText.gameObject, width: -1, flexWidth: 1);
            }

            // Back goes into the frame after the scroll view, so it stays fixed below the list.
            back = UIFactory.MakeButton(frame, "Back", "Back", () => Ui.Back(), ButtonKind.Primary, IconKeys.ArrowLeft, 90 * S, 22 * S);
        }
    }
}
