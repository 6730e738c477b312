/*
 * Shows a prompt with one button per option and passes the clicked option to the caller's
 * callback. When the shared JourneyUI exists, Show hands the whole choice to its final-choice
 * screen, and this panel stays hidden. Otherwise Show fills the buttons, stores the callback and
 * makes the canvas group visible and clickable. Choose hides the panel, clears the stored callback
 * and then invokes it.
 */
using System;
using System.Collections.Generic;
using LucillesJourney.Gamification.UI;
using LucillesJourney.Interaction;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LucillesJourney.UI
{
    /// <summary>
    /// Shows a selectable list of options (the lore choice).
    /// Labels/prompt are assigned dynamically since option text comes from data.
    /// </summary>
    public class ChoiceUI : MonoBehaviour
    {
        public static ChoiceUI Instance { get; private set; }

        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private TMP_Text promptLabel;
        [SerializeField] private List<Button> optionButtons = new List<Button>();
        [SerializeField] private List<TMP_Text> optionLabels = new List<TMP_Text>();

        private Action<ChoiceOption> onChosen;

        /// <summary>True while the choice panel is on screen.</summary>
        public bool IsVisible => canvasGroup != null && canvasGroup.alpha > 0.5f;

        private void Awake()
        {
            Instance = this;
            if (canvasGroup == null) canvasGroup = GetComponent<CanvasGroup>();
            // Falls back to a CanvasGroup on the same object; if none is found, Hide returns early
            // and the panel starts unhidden.
            Hide();
        }

        /// <summary>Assigns the UI references, for scenes built without them.</summary>
        public void Wire(CanvasGroup group, TMP_Text prompt, List<Button> buttons, List<TMP_Text> labels)
        {
            canvasGroup = group;
            promptLabel = prompt;
            optionButtons = buttons;
            optionLabels = labels;
            Hide();
        }

        public void Show(string prompt, IReadOnlyList<ChoiceOption> options, Action<ChoiceOption> onChosenCallback)
        {
            // On this path onChosen is never stored, so Choose is never reached from here.
            if (JourneyUI.Instance != null)
            {
                JourneyUI.Instance.ShowFinalChoice(prompt, options, onChosenCallback);
                return;
            }

            onChosen = onChosenCallback;

            if (promptLabel != null) promptLabel.text = prompt;

            // The loop runs over the buttons, not the options: with 3 buttons and 2 options the
            // third is hidden; with 2 buttons and 4 options the last two options are never
            // offered.
            for (int i = 0; i < optionButtons.Count; i++)
            {
                if (i < options.Count)
                {
                    // Copied into a local so each listener captures its own option rather than the
                    // loop index.
                    ChoiceOption option = options[i];
                    optionButtons[i].gameObject.SetActive(true);
                    if (i < optionLabels.Count && optionLabels[i] != null)
                        optionLabels[i].text = option.label;

                    // Clears earlier listeners so repeated Show calls do not stack handlers on one
                    // button.
                    optionButtons[i].onClick.RemoveAllListeners();
                    optionButtons[i].onClick.AddListener(() => Choose(option));
                }
                else
                {
                    optionButtons[i].gameObject.SetActive(false);
                }
            }

            // Alpha 1 makes IsVisible true, since it tests alpha > 0.5.
            canvasGroup.alpha = 1f;
            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;
        }

        private void Choose(ChoiceOption option)
        {
            Hide();
            // The field is cleared before invoking, so a callback that calls Show again keeps the
            // new callback it set.
            Action<ChoiceOption> callback = onChosen;
            onChosen = null;
            callback?.Invoke(option);
        }

        private void Hide()
        {
            if (canvasGroup == null) return;
            canvasGroup.alpha = 0f;
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;
        }
    }
}
