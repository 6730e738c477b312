using System.Collections;
using UnityEngine;
using LucillesJourney.Core;

namespace LucillesJourney.Interaction
{
    /// <summary>
    /// Changes a GameObject's appearance once an objective completes, and saves
    /// that this has happened. Use it on back-room objects the player acts on
    /// from a distance (just outside the pantry, in front of the oven) so the
    /// scene visibly responds — the memory shelf fills, the baked bread cools
    /// on the rack — even though the player performed the action off-stage.
    ///
    /// Two ways to set it up:
    ///
    ///   1. Objects that ARE Interactables (the usual case): leave
    ///      triggerObjectiveId empty; it reacts to its own completion.
    ///
    ///   2. Objectives fulfilled elsewhere in the world (water in the kitchen,
    ///      bread in the oven): put an EnvironmentStateVisual on the back-room
    ///      object and set triggerObjectiveId to the off-stage objective's ID.
    ///      No Interactable needed on the object itself.
    ///
    /// State persists via GameManager environment states, so the back room is
    /// already lit and populated when the chapter resumes mid-way.
    /// </summary>
    public class EnvironmentStateVisual : MonoBehaviour
    {
        [Tooltip("Key stored in the save file, e.g. ch1_garden_watered. Must be unique across the game.")]
        [SerializeField] private string stateKey = "";

        [Tooltip("Objective whose completion triggers this change. " +
                 "Leave empty to use the Interactable on this object.")]
        [SerializeField] private string triggerObjectiveId = "";

        [Header("Visual change")]
        [SerializeField] private Sprite completedSprite;
        [SerializeField] private bool changeColor;
        [SerializeField] private Color completedColor = Color.white;
        [SerializeField] private GameObject[] activateOnComplete = new GameObject[0];
        [SerializeField] private GameObject[] deactivateOnComplete = new GameObject[0];

        /// <summary>
        /// Whole object vanishes once the objective completes.
        /// </summary>
        [SerializeField] private bool hideSelfOnComplete;

        /// <summary>Makes the object hide itself once the objective completes.</summary>
        public void ConfigureHideSelf() { hideSelfOnComplete = true; }

        /// <summary>
        /// Full runtime configure: wires the StateKey, the trigger objective,
        /// and the complete-sprite + colour swap in one call.
        /// Activate / deactivate sibling lists default to empty.
        /// </summary>
        public void Configure(string key, string objectiveId, Sprite sprite,
            bool tint, Color color,
            GameObject[] activate = null, GameObject[] deactivate = null)
        {
            stateKey = key;
            triggerObjectiveId = objectiveId;
            completedSprite = sprite;
            changeColor = tint;
            completedColor = color;
            // Null lists become empty arrays so that Apply can loop over them without null checks.
            activateOnComplete = activate ?? new GameObject[0];
            deactivateOnComplete = deactivate ?? new GameObject[0];
        }

        public string StateKey => stateKey;

        /// <summary>
        /// An explicit trigger id wins. Otherwise the Interactable's own id is used, e.g. an
        /// Interactable "ch1_garden" reacts to "ch1_garden" completing.
        /// </summary>
        private string TriggerId =>
            !string.IsNullOrEmpty(triggerObjectiveId)
                ? triggerObjectiveId
                : (interactable != null ? interactable.InteractionId : "");

        private SpriteRenderer spriteRenderer;
        private Interactable interactable;

        private void Awake()
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
            interactable = GetComponent<Interactable>();
        }

        private void OnEnable()
        {
            JourneyEvents.ObjectiveCompleted += HandleObjectiveCompleted;
        }

        private void OnDisable()
        {
            JourneyEvents.ObjectiveCompleted -= HandleObjectiveCompleted;
        }

        private void Start()
        {
            // Without a state key nothing can be saved, so this visual never changes, not even
            // when its objective completes.
            if (string.IsNullOrEmpty(stateKey)) return;

            // Also cover the case where the objective completed in an earlier
            // session but the state key was never written.
            GameManager gm = GameManager.Instance;
            // Back-fills the state key from objective progress, so a save that has the objective
            // complete but lacks the key still shows the changed scene.
            if (!gm.IsEnvironmentState(stateKey) && gm.IsObjectiveComplete(TriggerId))
            {
                gm.SetEnvironmentState(stateKey, true);
            }

            if (gm.IsEnvironmentState(stateKey))
            {
                // Restoring on load jumps straight to the end state, without the pop.
                Apply(animate: false);
            }
        }

        private void HandleObjectiveCompleted(string objectiveId)
        {
            if (string.IsNullOrEmpty(stateKey)) return;
            if (objectiveId != TriggerId) return;

            // The state is written before the visual changes, so it is kept even when Apply hides
            // this object.
            GameManager.Instance.SetEnvironmentState(stateKey, true);
            Apply(animate: true);
        }

        private void Apply(bool animate)
        {
            if (spriteRenderer != null)
            {
                if (completedSprite != null) spriteRenderer.sprite = completedSprite;
                if (changeColor) spriteRenderer.color = completedColor;
            }

            foreach (GameObject obj in activateOnComplete)
            {
                if (obj != null) obj.SetActive(true);
            }

            foreach (GameObject obj in deactivateOnComplete)
            {
                if (obj != null) obj.SetActive(false);
            }

            // Deactivating this object also runs OnDisable and unsubscribes it. The early return
            // keeps a pop from starting on an inactive object.
            if (hideSelfOnComplete)
            {
                gameObject.SetActive(false);
                return;
            }

            // StartCoroutine fails on an inactive object, e.g. when this object or a parent sits
            // in deactivateOnComplete.
            if (animate && !SettingsManager.ReducedMotion && isActiveAndEnabled)
            {
                StartCoroutine(Pop());
            }
        }

        private IEnumerator Pop()
        {
            Vector3 baseScale = transform.localScale;
            const float duration = 0.25f;
            // Uses unscaled time, so the pop still plays when Time.timeScale is zero.
            for (float t = 0f; t < duration; t += Time.unscaledDeltaTime)
            {
                // The sine rises from 0 to 1 and back over 0.25 s, so the scale peaks at 1.2 ×
                // baseScale at about 0.125 s.
                float k = Mathf.Sin(t / duration * Mathf.PI);
                transform.localScale = baseScale * (1f + 0.2f * k);
                yield return null;
            }
            // The last frame can stop short of the full duration, so the exact base scale is
            // restored.
            transform.localScale = baseScale;
        }
    }
}
