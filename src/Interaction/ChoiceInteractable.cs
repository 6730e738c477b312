using UnityEngine;
using LucillesJourney.Core;
using LucillesJourney.Narrative;
using LucillesJourney.UI;

namespace LucillesJourney.Interaction
{
    /// <summary>
    /// A gameplay object where the player makes a meaningful decision
    /// (which bread, whose hospital fare, whether to spend on a fairground
    /// ride). On interaction it frames the dilemma, shows the options, and
    /// when the player picks one it shows that consequence before finishing.
    ///
    /// Pattern for any decision point:
    ///   1. Put Interactable + ChoiceInteractable on a GameObject
    ///   2. Give the ChoiceInteractable N options
    /// Each chosen option is saved as the final choice (id and label), and the
    /// interaction's objective completes once its consequence has played.
    /// </summary>
    [RequireComponent(typeof(Interactable))]
    public class ChoiceInteractable : MonoBehaviour
    {
        [SerializeField, TextArea(2, 4)]
        private string prompt = "What does Lucille do with what little money she has?";

        [SerializeField] private NarrativeSequenceSO framingNarrative;
        [SerializeField] private ChoiceOption[] options = new ChoiceOption[0];

        private Interactable interactable;

        /// <summary>
        /// Sets up the choice from code instead of the inspector.
        /// </summary>
        public void Configure(string promptText, NarrativeSequenceSO framing,
            ChoiceOption[] choiceOptions)
        {
            prompt = promptText;
            framingNarrative = framing;
            options = choiceOptions;
        }

        private void Awake()
        {
            interactable = GetComponent<Interactable>();
        }

        private void OnEnable()
        {
            interactable.Interacted += HandleInteracted;
        }

        private void OnDisable()
        {
            interactable.Interacted -= HandleInteracted;
        }

        private void HandleInteracted(Interactable source)
        {
            // Without a narrative panel the framing is skipped and the options appear at once, so
            // the choice never waits on missing UI.
            if (NarrativePanelUI.Instance != null)
            {
                NarrativePanelUI.Instance.Play(framingNarrative, ShowChoice);
            }
            else
            {
                ShowChoice();
            }
        }

        private void ShowChoice()
        {
            if (ChoiceUI.Instance != null)
            {
                ChoiceUI.Instance.Show(prompt, options, OnOptionChosen);
            }
            else
            {
                // Without a ChoiceUI the flow stops here, so no choice is saved and no objective
                // completes.
                Debug.LogError("ChoiceInteractable: no ChoiceUI found in scene.", this);
            }
        }

        private void OnOptionChosen(ChoiceOption chosen)
        {
            // The choice is saved before its consequence plays, so it stays recorded even if the
            // consequence never reaches its end.
            GameManager.Instance.SetFinalChoice(chosen.id, chosen.label);

            // If there is no panel, the objective completes straight after the choice is saved.
            if (NarrativePanelUI.Instance != null)
            {
                NarrativePanelUI.Instance.Play(chosen.consequence, OnConsequenceComplete);
            }
            else
            {
                OnConsequenceComplete();
            }
        }

        private void OnConsequenceComplete()
        {
            string objectiveId = interactable.InteractionId;
            // With no interaction id there is nothing to complete, though the choice above is
            // already saved.
            if (string.IsNullOrEmpty(objectiveId)) return;
            GameManager.Instance.CompleteObjective(objectiveId);
        }
    }
}
