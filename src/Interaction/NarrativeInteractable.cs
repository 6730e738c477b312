using System;
using UnityEngine;
using LucillesJourney.Core;
using LucillesJourney.Gamification;
using LucillesJourney.Narrative;

namespace LucillesJourney.Interaction
{
    /// <summary>
    /// Connects an Interactable to a story beat. When the player interacts,
    /// the narrative panel plays, and when the player closes it the objective
    /// is reported as complete and saved.
    ///
    /// This is the standard pattern for any "story moment" in the game:
    ///   1. Put Interactable + NarrativeInteractable on a GameObject
    ///   2. Assign a NarrativeSequenceSO
    ///   3. Optionally forward the completion event to other systems
    ///      (objective UI, room transition, memory reveal)
    /// Keeping that forwarding in other components means this class stays
    /// reusable across garden, backpack, bedroom and church moments.
    /// </summary>
    [RequireComponent(typeof(Interactable))]
    public class NarrativeInteractable : MonoBehaviour
    {
        [Tooltip("Story beat shown when the player interacts. Can be left empty for a silent objective.")]
        [SerializeField] private NarrativeSequenceSO narrativeSequence;

        [Tooltip("If true, this interaction is also recorded as a discovered memory fragment.")]
        [SerializeField] private bool isMemoryFragment;

        /// <summary>Fires after the narrative closes and the objective is saved.</summary>
        public static event Action<string> ObjectiveCompleted;

        /// <summary>
        /// Lets other components raise the same completion event without going through an
        /// Interactable.
        /// </summary>
        public static void RaiseObjectiveCompleted(string objectiveId)
        {
            ObjectiveCompleted?.Invoke(objectiveId);
        }

        public void Configure(NarrativeSequenceSO sequence, bool memoryFragment = false)
        {
            narrativeSequence = sequence;
            isMemoryFragment = memoryFragment;
        }

        private Interactable interactable;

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
            if (NarrativePanelUI.Instance != null)
            {
                NarrativePanelUI.Instance.Play(narrativeSequence, OnNarrativeComplete);
            }
            else
            {
                // Safety net: if no panel is in the scene, complete immediately
                // rather than leaving the player stuck on an unfinished story.
                OnNarrativeComplete();
            }
        }

        private void OnNarrativeComplete()
        {
            string id = interactable.InteractionId;
            // With no id, nothing is saved and ObjectiveCompleted is not raised.
            if (string.IsNullOrEmpty(id)) return;

            // The objective, memory and keepsake updates all go through one Batch call.
            GameManager.Instance.Batch(() =>
            {
                GameManager.Instance.CompleteObjective(id);

                // If this objective is flagged as a memory fragment — either
                // explicitly on this component or because the catalog says so —
                // discover it.
                if (isMemoryFragment || JourneyCatalog.TryGetMemory(id, out _))
                {
                    GameManager.Instance.DiscoverMemory(id);
                }

                // Keepsakes are found objects — collect one when the catalog
                // lists this objective as a keepsake.
                if (JourneyCatalog.TryGetKeepsake(id, out _))
                {
                    GameManager.Instance.CollectKeepsake(id);
                }
            });

            // Raised after the Batch call returns, and only when the id is non-empty.
            ObjectiveCompleted?.Invoke(id);
        }
    }
}
