/*
 * Presents the final choice as a row of option cards under a prompt, with a review panel and a
 * Confirm button below. Setup stores the prompt, the options and the callback. OnOpen rebuilds
 * every card from the stored options, so Setup has to come before opening. Moving focus onto a
 * card only updates the review text through a SelectNotifier, while clicking it marks it as the
 * single selection and enables Confirm. Confirm pops the screen and passes the selected option to
 * the callback exactly once.
 */
using System;
using System.Collections.Generic;
using LucillesJourney.Interaction;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LucillesJourney.Gamification.UI
{
    /// <summary>
    /// The final choice. Each option can be highlighted to review what it covers and what it
    /// leaves less for; nothing resolves until the player selects one and confirms it. The screen
    /// cannot be dismissed.
    /// </summary>
    public class FinalChoiceScreen : JourneyScreen
    {
        /// <summary>
        /// Multiplier for fixed sizes; the Confirm button's size argument is 24 * S, which is 72.
        /// </summary>
        private const int S = 3;

        private TMP_Text promptLabel, reviewTitle, reviewCovers, reviewLeaves;
        private RectTransform cardRow;
        private Button confirmButton;

        /// <summary>
        /// Cards in the same order as the options. OnOpen clears and rebuilds the list.
        /// </summary>
        private readonly List<Card> cards = new List<Card>();
        /// <summary>
        /// An empty default, so an OnOpen without a prior Setup builds no cards.
        /// </summary>
        private IReadOnlyList<ChoiceOption> options = new List<ChoiceOption>();
        private string prompt = "";
        /// <summary>
        /// Stays null until a card is clicked. Confirm does nothing while it is null, and
        /// ShowReview falls back to it.
        /// </summary>
        private Card selected;
        private Action<ChoiceOption> onChosen;

        /// <summary>
        /// Holds one option together with its catalog entry, which may be null, and the widgets
        /// that Select restyles.
        /// </summary>
        private sealed class Card
        {
            public ChoiceOption Option;
            public ChoiceInfo Info;
            public Button Button;
            public Image Frame;
            public GameObject Marker;
        }

        public override bool CanDismiss => false;

        /// <summary>
        /// Focus starts on the first card, or on Confirm when there are no options.
        /// </summary>
        protected override Selectable DefaultSelection =>
            cards.Count > 0 ? cards[0].Button : confirmButton;

        protected override void Build(RectTransform root)
        {
            RectTransform frame = BuildFrame(root, "A Second Chance", IconKeys.Journey, new Vector2(1780, 960),
                out _);
            UIFactory.VBox(frame.gameObject, 12, 0, TextAnchor.UpperLeft);

            RectTransform scroll = UIFactory.ScrollView(frame, "Scroll", out _);
            UIFactory.VBox(scroll.gameObject, 12, 6);
            UIFactory.FitHeight(scroll.gameObject);

            promptLabel = UIFactory.Text(scroll, "Prompt", "", TextStyle.Body, PixelTheme.Cream,
                TextAlignmentOptions.TopLeft);
            TMP_Text note = UIFactory.Text(scroll, "Note",
                "Every option leaves something uncovered this month. Take your time: nothing is final until you " +
                "confirm.", TextStyle.BodySmall, PixelTheme.Sand, TextAlignmentOptions.TopLeft);
            UIFactory.Size(note.gameObject, -1, -1, 1, -1, -1, -1);

            cardRow = UIFactory.Rect(scroll, "Cards");
            UIFactory.Size(cardRow.gameObject, -1, -1, 1, -1, -1, -1);
            UIFactory.HBox(cardRow.gameObject, 15, 0, TextAnchor.UpperCenter, true, true);

            // The review panel is a child of the frame, not of the scroll content, so it stays in
            // view while the cards scroll.
            Image review = UIFactory.Panel(frame, "Review", PixelTheme.SlotOpen);
            UIFactory.Size(review.gameObject, -1, -1, -1, 0, -1, 126);
            UIFactory.HBox(review.gameObject, 15, 12, TextAnchor.MiddleLeft);
            RectTransform text = UIFactory.Rect(review.transform, "Text");
            UIFactory.Size(text.gameObject, -1, -1, 1, -1, -1, -1);
            UIFactory.VBox(text.gameObject, 3, 0, TextAnchor.MiddleLeft);
            reviewTitle = UIFactory.Text(text, "Title", "", TextStyle.Label, PixelTheme.DeepBrown, TextAlignmentOptions.TopLeft);
            reviewCovers = UIFactory.Text(text, "Covers", "", TextStyle.BodySmall, PixelTheme.DeepBrown, TextAlignmentOptions.TopLeft);
            reviewLeaves = UIFactory.Text(text, "Leaves", "", TextStyle.BodySmall, PixelTheme.MidBrown, TextAlignmentOptions.TopLeft);
            confirmButton = UIFactory.MakeButton(review.transform, "Confirm", "Confirm choice", Confirm,
                ButtonKind.Primary, IconKeys.Check, 234, 24 * S);
        }

        public void Setup(string promptText, IReadOnlyList<ChoiceOption> choiceOptions, Action<ChoiceOption> chosen)
        {
            prompt = promptText;
            options = choiceOptions;
            onChosen = chosen;
            // Any earlier selection is dropped, because it points at a card from the previous
            // options.
            selected = null;
        }

        public override void OnOpen()
        {
            promptLabel.text = prompt;

            // Old card objects and their Card records are both discarded before rebuilding, so no
            // stale card can stay selected.
            UIFactory.ClearChildren(cardRow);
            cards.Clear();
            selected = null;
            foreach (ChoiceOption option in options) cards.Add(BuildCard(option));

            // Confirm stays locked until a card is clicked, and the review shows its placeholder
            // text.
            confirmButton.interactable = false;
            ShowReview(null);
        }

        private Card BuildCard(ChoiceOption option)
        {
            // The catalog entry may be null. The card then uses the option's label for its title
            // and has no art.
            ChoiceInfo info = JourneyCatalog.GetChoice(option.id);
            Card card = new Card { Option = option, Info = info };

            // The click handler captures the card record, so it selects this card no matter where
            // it sits in the row.
            card.Button = UIFactory.MakeCardButton(cardRow, option.id, () => Select(card), PixelTheme.SlotOpen);
            // The cast assumes the card button's target graphic is an Image. Select tints this
            // frame.
            card.Frame = (Image)card.Button.targetGraphic;
            UIFactory.Size(card.Button.gameObject, -1, -1, 1, 1, -1, -1);
            UIFactory.VBox(card.Button.gameObject, 9, 15, TextAnchor.UpperCenter, true, false);

            // Moving focus across the row updates the review, so the options can be compared
            // without selecting anything. The click selects.
            SelectNotifier notifier = card.Button.gameObject.AddComponent<SelectNotifier>();
            notifier.OnSelected = () => ShowReview(card);

            UIFactory.Icon(card.Button.transform, "Art", info != null ? info.ArtKey : null, 4);
            TMP_Text title = UIFactory.Text(card.Button.transform, "Title", info != null ? info.Title : option.label,
                TextStyle.Label, PixelTheme.DeepBrown, TextAlignmentOptions.Top);
            UIFactory.Size(title.gameObject, -1, -1, 1, -1, -1, -1);
            TMP_Text cardLabel = UIFactory.Text(card.Button.transform, "Label", option.label, TextStyle.Body,
                PixelTheme.MidBrown, TextAlignmentOptions.Top);
            UIFactory.Size(cardLabel.gameObject, -1, -1, 1, -1, -1, -1);
            UIFactory.Spacer(card.Button.transform, 0, 1);

            RectTransform marker = UIFactory.Rect(card.Button.transform, "SelectedMarker");
            UIFactory.HBox(marker.gameObject, 6, 0, TextAnchor.MiddleCenter, false, false);
            UIFactory.Icon(marker, "Check", IconKeys.Check, 2);
            UIFactory.Text(marker, "Label", "Selected", TextStyle.Body, PixelTheme.Hex("3F6B45"), TextAlignmentOptions.Center);
            // The marker starts hidden and is shown only by Select on the chosen card.
            marker.gameObject.SetActive(false);
            card.Marker = marker.gameObject;
            return card;
        }

        /// <summary>
        /// Marks the clicked card and unmarks all the others in one pass, so exactly one card shows
        /// the marker and the tint.
        /// </summary>
        private void Select(Card card)
        {
            UISound.Play("ui_select");
            selected = card;
            foreach (Card c in cards)
            {
                bool on = c == card;
                c.Marker.SetActive(on);
                ColorBlock colors = c.Button.colors;
                // The same warm tint is set on the button's normal colour and on the frame, so the
                // card keeps its look when focus leaves it.
                colors.normalColor = on ? new Color(1f, 0.9f, 0.55f, 1f) : Color.white;
                c.Button.colors = colors;
                c.Frame.color = on ? new Color(1f, 0.9f, 0.55f, 1f) : Color.white;
            }

            // Confirm becomes usable once any card has been clicked. It stays enabled until
            // Confirm runs or the screen reopens.
            confirmButton.interactable = true;
            ShowReview(card);
        }

        private void ShowReview(Card card)
        {
            // A null card falls back to the current selection. Before anything is selected, the
            // placeholder text is shown.
            Card shown = card ?? selected;
            if (shown == null)
            {
                reviewTitle.text = "Choose an option to review it";
                reviewCovers.text = "Highlight any option to read what it covers and what it leaves less for.";
                reviewLeaves.text = "";
                return;
            }

            string name = shown.Info != null ? shown.Info.Title : shown.Option.label;
            // The suffix appears only when the card shown is the selected one. Highlighting
            // another card while one is selected shows no suffix.
            reviewTitle.text = name + (shown == selected ? "  (selected)" : "");
            // Without a catalog entry, the covers line repeats the option label and the leaves
            // line is left blank.
            reviewCovers.text = shown.Info != null ? "Covers: " + shown.Info.Covers : shown.Option.label;
            reviewLeaves.text = shown.Info != null ? "Leaves less for: " + shown.Info.LeavesLess : "";
        }

        private void Confirm()
        {
            // Guards against presses that arrive before any selection, even though the button is
            // disabled then.
            if (selected == null) return;
            UISound.Play(UISound.Confirm);
            // The same order as the chapter summary's Continue: lock the button, take and clear
            // the callback, pop, then invoke it once with the chosen option.
            confirmButton.interactable = false;
            ChoiceOption chosen = selected.Option;
            Action<ChoiceOption> then = onChosen;
            onChosen = null;
            Ui.Pop();
            then?.Invoke(chosen);
        }
    }
}
