using LucillesJourney.Interaction;
using TMPro;
using UnityEngine;

namespace LucillesJourney.UI
{
    /// <summary>
    /// Shows a "press key to ..." prompt whenever the player's
    /// <see cref="InteractionDetector"/> has something in focus.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class InteractionPromptUI : MonoBehaviour
    {
        [SerializeField] private InteractionDetector detector;
        [SerializeField] private TMP_Text promptLabel;
        [SerializeField] private string keyHint = "E";

        private CanvasGroup canvasGroup;

        private void Awake()
        {
            // RequireComponent guarantees a CanvasGroup here.
            canvasGroup = GetComponent<CanvasGroup>();
            Hide();

            // These checks cover only the serialized fields; Wire may supply the references later.
            if (detector == null)
                Debug.LogError($"{nameof(InteractionPromptUI)}: detector is not assigned.", this);
            if (promptLabel == null)
                Debug.LogError($"{nameof(InteractionPromptUI)}: promptLabel is not assigned.", this);
        }

        /// <summary>Assigns references, for scenes built without them.</summary>
        /// <param name="playerDetector">The player's interaction detector.</param>
        /// <param name="label">The prompt label.</param>
        /// <param name="key">Key hint shown in the prompt, e.g. "E".</param>
        public void Wire(InteractionDetector playerDetector, TMP_Text label, string key = "E")
        {
            // Unsubscribes from the old detector first, so it can no longer drive this prompt.
            if (detector != null) detector.FocusChanged -= HandleFocusChanged;
            detector = playerDetector;
            promptLabel = label;
            keyHint = key;
            // Subscribes here because OnEnable may already have run with no detector.
            if (detector != null) detector.FocusChanged += HandleFocusChanged;
        }

        private void OnEnable()
        {
            if (detector != null) detector.FocusChanged += HandleFocusChanged;
        }

        private void OnDisable()
        {
            if (detector != null) detector.FocusChanged -= HandleFocusChanged;
        }

        private void HandleFocusChanged(Interactable target)
        {
            // A null target means focus was lost. A missing label also hides the prompt rather
            // than showing it empty.
            if (target == null || promptLabel == null)
            {
                Hide();
                return;
            }

            // For example, "E" and "Open door" give "[E]  Open door".
            promptLabel.text = $"[{keyHint}]  {target.PromptText}";
            canvasGroup.alpha = 1f;
        }

        private void Hide()
        {
            // Only alpha changes; interactable and raycast blocking keep their current state.
            canvasGroup.alpha = 0f;
        }
    }
}
