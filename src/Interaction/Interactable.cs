using System;
using UnityEngine;
using UnityEngine.Events;

namespace LucillesJourney.Interaction
{
    /// <summary>
    /// Marks a GameObject as something the player can interact with.
    /// The prompt text is what the UI shows ("Open Letter", "Water Garden",
    /// "Inspect Memory Fragment"), so the verb stays consistent with the
    /// learning goal even before narrative dialogue is wired in.
    /// </summary>
    [RequireComponent(typeof(Collider2D))]
    public class Interactable : MonoBehaviour
    {
        [Header("Identity")]
        [Tooltip("Unique ID used later for progress saving, e.g. ch1_garden. Must be unique per scene.")]
        [SerializeField] private string interactionId = "";

        [Header("Prompt")]
        [Tooltip("Verb shown to the player, e.g. Water Garden, Inspect Memory, Pack Item.")]
        [SerializeField] private string promptText = "Interact";

        [Header("Behaviour")]
        [SerializeField] private bool oneTimeOnly = true;

        [SerializeField] private bool startsEnabled = true;

        [Header("Reactions (visible feedback goes here)")]
        [SerializeField] private UnityEvent<GameObject> onInteracted;
        [SerializeField] private bool logToConsole;

        /// <summary>
        /// Lets the chapter builder wire up an object without touching the inspector.
        /// </summary>
        public void Configure(string id, string prompt, bool isOneTimeOnly = true,
            bool enabledAtStart = true)
        {
            interactionId = id;
            promptText = prompt;
            oneTimeOnly = isOneTimeOnly;
            startsEnabled = enabledAtStart;
            // Awake may already have copied startsEnabled (component added to an active object).
            enabledForInteraction = enabledAtStart;
        }

        public event Action<Interactable> Interacted;

        /// <summary>
        /// Fires on every successful interaction, across all Interactables in
        /// the scene.
        /// </summary>
        public static event Action<Interactable> AnyInteracted;

        public string InteractionId => interactionId;
        public string PromptText => promptText;
        /// <summary>
        /// Two separate locks: enabledForInteraction is toggled by prerequisites, and consumed is
        /// set by one-time use. Both must allow interaction.
        /// </summary>
        public bool CanInteract => enabledForInteraction && !consumed;

        private bool consumed;
        private bool enabledForInteraction;

        private void Awake()
        {
            // startsEnabled is read here and by Configure; later changes go through SetInteractionEnabled.
            enabledForInteraction = startsEnabled;

            if (string.IsNullOrWhiteSpace(interactionId))
            {
                Debug.LogWarning($"Interactable '{name}' has no interactionId; progress saving will not track it.", this);
            }
        }

        public void Interact(GameObject interactor)
        {
            if (!CanInteract) return;

            // Consumed is set before any handler runs, so a second press during the resulting
            // narrative is rejected.
            if (oneTimeOnly) consumed = true;

            if (logToConsole)
            {
                Debug.Log($"Interacted with '{interactionId}'", this);
            }

            // Order: inspector reactions first, then this object's listeners (narrative or
            // choice), then the scene-wide event.
            onInteracted?.Invoke(interactor);
            Interacted?.Invoke(this);
            AnyInteracted?.Invoke(this);
        }

        public void SetInteractionEnabled(bool value)
        {
            // This leaves consumed alone, so re-enabling a spent one-time object keeps CanInteract
            // false.
            enabledForInteraction = value;
        }

        /// <summary>
        /// Marks this interactable as already spent. Used when the chapter loads
        /// mid-way and an objective turns out to have been completed before.
        /// </summary>
        public void MarkConsumed()
        {
            // Nothing in this class clears consumed once it is set.
            consumed = true;
        }

        /// <summary>
        /// Changes the verb shown to the player.
        /// </summary>
        public void SetPrompt(string newPrompt)
        {
            promptText = newPrompt;
        }
    }
}
