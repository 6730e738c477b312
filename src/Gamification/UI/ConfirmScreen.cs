/*
 * Builds a centred yes/no sheet once in Build, and callers reuse it by filling in the title,
 * message, confirm label and callback through Setup. Cancel only pops the sheet. Confirm pops the
 * sheet first and then runs the stored callback, so anything the callback opens lands on top of
 * whatever was beneath this sheet.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace LucillesJourney.Gamification.UI
{
    /// <summary>A small yes/no sheet with a title, a message and its own confirm label.</summary>
    public class ConfirmScreen : JourneyScreen
    {
        /// <summary>
        /// Every layout size in Build is written in units of S. For example, the button row height
        /// of 22 * S comes to 66.
        /// </summary>
        private const int S = 3;

        private TMP_Text title;
        private TMP_Text message;
        private Button confirm;
        private Button cancel;
        private TMP_Text confirmLabel;
        private Action onConfirm;

        /// <summary>
        /// Initial focus goes to cancel rather than confirm, so the action needs a deliberate move
        /// to the confirm button.
        /// </summary>
        protected override Selectable DefaultSelection => cancel;

        protected override void Build(RectTransform root)
        {
            var plate = UIFactory.Panel(root, "Frame", "ui_panel");
            UIFactory.Anchor(plate.rectTransform, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(1000, 0));
            // The plate has a design width of 1000 and no design height. ClampSize limits only the
            // width, and FitHeight lets the vertical layout size the plate to its text.
            var clamp = plate.gameObject.AddComponent<ClampSize>();
            clamp.Design = new Vector2(1000, 0);
            clamp.ClampHeight = false;
            UIFactory.VBox(plate.gameObject, 5 * S, 8 * S, align: TextAnchor.UpperLeft, expandWidth: true, expandHeight: false);
            UIFactory.FitHeight(plate.gameObject);

            title = UIFactory.Text(plate.transform, "Title", "", TextStyle.Heading, PixelTheme.Gold, TextAlignmentOptions.TopLeft);
            message = UIFactory.Text(plate.transform, "Message", "", TextStyle.Body, PixelTheme.Cream, TextAlignmentOptions.TopLeft);

            var row = UIFactory.Rect(plate.transform, "Buttons");
            UIFactory.Size(row.gameObject, height: 22 * S);
            UIFactory.HBox(row.gameObject, 4 * S, align: TextAnchor.MiddleLeft, expandWidth: true, expandHeight: true);
            cancel = UIFactory.MakeButton(row, "Cancel", "Cancel", () => Ui.Pop(), ButtonKind.Secondary, null, height: 18 * S);
            confirm = UIFactory.MakeButton(row, "Confirm", "Confirm", () =>
            {
                // Copying onConfirm into a local before Pop keeps the callback that was current at
                // the click, even if popping leads to this sheet being set up again before the
                // callback runs.
                var action = onConfirm;
                Ui.Pop();
                action?.Invoke();
            }, ButtonKind.Primary, null, height: 18 * S);
            // The label is looked up once here, so Setup can rename the confirm button each time
            // the sheet is reused.
            confirmLabel = confirm.GetComponentInChildren<TMP_Text>();
        }

        /// <summary>
        /// Setup must follow Build, because it writes into the text objects Build creates. A null
        /// callback leaves confirm just closing the sheet.
        /// </summary>
        public void Setup(string heading, string text, string confirmText, Action confirmed)
        {
            title.text = heading;
            message.text = text;
            confirmLabel.text = confirmText;
            onConfirm = confirmed;
        }
    }
}
