using UnityEngine;
using LucillesJourney.Core;
using LucillesJourney.Gamification;

namespace LucillesJourney.Interaction
{
    /// <summary>
    /// Holds an Interactable until the objective(s) it requires are complete,
    /// so the chapter is explored in a sensible order.
    ///
    /// A locked object is not deleted — it is shown dimmed, so the player can
    /// see a later step exists without being able to skip the early ones.
    /// Objectives already complete are never locked, which keeps resuming a
    /// save from re-locking the entire back of the chapter.
    /// </summary>
    [RequireComponent(typeof(Interactable))]
    public class InteractionPrerequisite : MonoBehaviour
    {
        private Interactable interactable;
        private SpriteRenderer spriteRenderer;
        private Color originalColor = Color.white;
        private ObjectiveInfo info;
        private bool locked;

        private static readonly Color LockedTint = new Color(1f, 1f, 1f, 0.35f);

        private void Awake()
        {
            interactable = GetComponent<Interactable>();
            spriteRenderer = GetComponent<SpriteRenderer>();
            if (spriteRenderer != null) originalColor = spriteRenderer.color;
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
            // Looked up once. An id missing from the catalog leaves info null, and the object is
            // then never locked.
            JourneyCatalog.TryGetObjective(interactable.InteractionId, out info);
            Refresh();
        }

        /// <summary>
        /// Any completion triggers a re-check, since the completed objective could be any
        /// requirement.
        /// </summary>
        private void HandleObjectiveCompleted(string _) { Refresh(); }

        private void Refresh()
        {
            // With no requirements this component never touches the Interactable or its tint.
            if (info == null || info.RequiresIds.Length == 0) return;

            bool ready = true;
            foreach (string id in info.RequiresIds)
            {
                if (!GameManager.Instance.IsObjectiveComplete(id)) { ready = false; break; }
            }

            // An objective that is already complete stays unlocked even if its requirements are
            // unmet, e.g. when resuming a save.
            locked = !ready && !GameManager.Instance.IsObjectiveComplete(info.Id);

            interactable.SetInteractionEnabled(!locked);

            // Completed objects keep their current colour, so a tint applied by
            // EnvironmentStateVisual is not overwritten.
            if (spriteRenderer != null && !GameManager.Instance.IsObjectiveComplete(info.Id))
            {
                // Example: an original colour of (1, 0.8, 0.6, 1) becomes (1, 0.8, 0.6, 0.35), the
                // same hue at 35% opacity.
                spriteRenderer.color = locked ? originalColor * LockedTint : originalColor;
            }
        }
    }
}
