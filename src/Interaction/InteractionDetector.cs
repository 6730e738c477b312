/*
 * Finds the player's current interaction target and triggers it from keyboard, gamepad or pointer
 * input. Each frame Update scans a circle around this object for colliders on the interactable
 * layer. It keeps only usable Interactables with no obstruction collider in the way, and picks the
 * one whose collider edge is nearest. SetCurrent raises FocusChanged only when that choice
 * changes. The interact key always targets Current, and a pointer press only fires when the
 * clicked object is Current. So tapping something out of range or behind a wall does nothing.
 * Disabling interaction, as NarrativePanelUI does while a story plays, clears the focus.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;
using LucillesJourney.Core;

namespace LucillesJourney.Interaction
{
    /// <summary>
    /// Watches the player's surroundings for nearby Interactables.
    ///
    /// The closest usable Interactable within the radius becomes the current
    /// focus; it is used by the interact key or by tapping/clicking it.
    /// Line-of-sight blocks interaction through walls without needing tilemaps.
    /// </summary>
    public class InteractionDetector : MonoBehaviour
    {
        [Header("Detection")]
        [SerializeField, Min(0.1f)] private float interactionRadius = 1.25f;
        [SerializeField] private LayerMask interactableMask;

        [Tooltip("Layers that block interaction (walls). Prevents interacting through walls.")]
        [SerializeField] private LayerMask obstructionMask;

        /// <summary>
        /// Sets the interactable layer, the obstruction layer and the
        /// interaction radius from code instead of the inspector.
        /// </summary>
        public void Configure(LayerMask interactable, LayerMask obstruction, float radius)
        {
            interactableMask = interactable;
            obstructionMask = obstruction;
            interactionRadius = radius;
        }

        /// <summary>
        /// Reused every frame so the scan does not allocate; only the first 16 colliders the
        /// overlap returns are considered.
        /// </summary>
        private readonly Collider2D[] overlapBuffer = new Collider2D[16];

        private InputAction interactAction;
        private InputAction pointerPressAction;
        private Camera mainCamera;

        public Interactable Current { get; private set; }
        public bool InteractionEnabled { get; private set; } = true;

        /// <summary>
        /// Optional override for mapping a screen position to a world point.
        /// Tests set this to bypass Camera.main (which is unavailable offscreen).
        /// </summary>
        public static Func<Vector2, Vector2?> ScreenToWorldOverride;

        /// <summary>Fires when the closest usable interactable changes, including to null.</summary>
        public event Action<Interactable> FocusChanged;

        private void Awake()
        {
            // Cached once; the pointer handler fetches it again if it was missing here.
            mainCamera = Camera.main;

            // E, Space and gamepad South all interact; Space and South also advance the narrative
            // panel.
            interactAction = new InputAction("Interact", InputActionType.Button);
            interactAction.AddBinding("<Keyboard>/e");
            interactAction.AddBinding("<Keyboard>/space");
            interactAction.AddBinding("<Gamepad>/buttonSouth");

            pointerPressAction = new InputAction("PointerPress", InputActionType.Button);
            pointerPressAction.AddBinding("<Pointer>/press");
        }

        private void OnEnable()
        {
            interactAction.performed += OnInteractPerformed;
            pointerPressAction.performed += OnPointerPerformed;
            interactAction.Enable();
            pointerPressAction.Enable();
        }

        private void OnDisable()
        {
            interactAction.performed -= OnInteractPerformed;
            pointerPressAction.performed -= OnPointerPerformed;
            interactAction.Disable();
            pointerPressAction.Disable();
            // Dropping the focus raises FocusChanged(null), so anything showing a prompt can hide
            // it while this component is off.
            SetCurrent(null);
        }

        private void OnDestroy()
        {
            // The actions were created in Awake and belong to this component, so they are disposed
            // with it.
            interactAction?.Dispose();
            pointerPressAction?.Dispose();
        }

        private void Update()
        {
            // Runs every frame, so focus follows the player as it moves; while disabled, the focus
            // stays null.
            SetCurrent(InteractionEnabled ? FindBestInteractable() : null);
        }

        public void SetInteractionEnabled(bool value)
        {
            InteractionEnabled = value;
            if (!value) SetCurrent(null);
        }

        private Interactable FindBestInteractable()
        {
            Vector2 origin = transform.position;

            // Triggers are included, so trigger-only colliders can be interactables.
            var filter = new ContactFilter2D
            {
                useLayerMask = true,
                layerMask = interactableMask,
                useTriggers = true
            };

            int count = Physics2D.OverlapCircle(origin, interactionRadius, filter, overlapBuffer);

            Interactable best = null;
            float bestDistance = float.MaxValue;

            for (int i = 0; i < count; i++)
            {
                // Searching parents lets a collider on a child object resolve to the Interactable
                // on its parent.
                Interactable candidate = overlapBuffer[i].GetComponentInParent<Interactable>();
                if (candidate == null || !candidate.CanInteract) continue;
                if (!HasClearLine(origin, overlapBuffer[i])) continue;

                // Distance is measured to the collider's nearest point, not its centre. A wide
                // table whose edge is 0.3 away beats a small cup whose centre is 0.5 away.
                float distance = Vector2.Distance(origin, overlapBuffer[i].ClosestPoint(origin));
                // Strict comparison: on a tie, the candidate found first stays best.
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = candidate;
                }
            }

            return best;
        }

        /// <summary>
        /// True if nothing on the obstruction layer sits between the player and
        /// the target point, so a wall stops the interaction.
        /// </summary>
        private bool HasClearLine(Vector2 origin, Collider2D target)
        {
            Vector2 targetPoint = target.ClosestPoint(origin);
            // Any collider on the obstruction mask between the player and the target's nearest
            // point blocks it.
            RaycastHit2D hit = Physics2D.Linecast(origin, targetPoint, obstructionMask);
            return hit.collider == null;
        }

        private void SetCurrent(Interactable next)
        {
            // Unchanged focus raises no event, so listeners see only transitions.
            if (next == Current) return;
            Current = next;
            FocusChanged?.Invoke(Current);
        }

        private void OnInteractPerformed(InputAction.CallbackContext _)
        {
            if (!InteractionEnabled || Current == null || GameManager.Instance.IsPaused) return;
            Current.Interact(gameObject);
        }

        private void OnPointerPerformed(InputAction.CallbackContext _)
        {
            if (!InteractionEnabled || GameManager.Instance.IsPaused) return;
            // A press over a UI element is left to the UI, so clicking a button doesn't also act
            // on the world behind it.
            if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject()) return;
            if (Pointer.current == null) return;

            Vector2 screenPos = Pointer.current.position.ReadValue();
            Vector2? worldPoint;
            // When the override is set it replaces the camera lookup, and a null result cancels
            // the press.
            if (ScreenToWorldOverride != null)
            {
                worldPoint = ScreenToWorldOverride(screenPos);
                if (worldPoint == null) return;
            }
            else
            {
                if (mainCamera == null) mainCamera = Camera.main;
                if (mainCamera == null) return;
                worldPoint = mainCamera.ScreenToWorldPoint(screenPos);
            }

            // Only colliders on the interactable layer are tested at the pressed point.
            Collider2D hit = Physics2D.OverlapPoint(worldPoint.Value, interactableMask);

            if (hit == null) return;

            Interactable candidate = hit.GetComponentInParent<Interactable>();
            // The press acts only when the clicked object is already the focused one, which has
            // passed the range, usability and line-of-sight checks.
            if (candidate != null && candidate == Current)
            {
                candidate.Interact(gameObject);
            }
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(transform.position, interactionRadius);
        }
    }
}
