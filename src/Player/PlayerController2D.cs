/*
 * Moves a top-down character by reading a Vector2 input action in Update and applying it as
 * Rigidbody2D velocity in FixedUpdate. The two steps share moveInput. SetMovementEnabled(false) or
 * disabling the component zeroes moveInput, so the next physics step stops the body.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace LucillesJourney.Player
{
    /// <summary>
    /// Free-roaming top-down movement driven by keyboard or gamepad.
    /// </summary>
    [RequireComponent(typeof(Rigidbody2D))]
    public class PlayerController2D : MonoBehaviour
    {
        [SerializeField, Min(0f)] float moveSpeed = 3f;

        Rigidbody2D body;
        InputAction moveAction;
        Vector2 moveInput;
        public Vector2 FacingDirection { get; private set; } = Vector2.down;

        public bool MovementEnabled { get; private set; } = true;

        void Awake()
        {
            body = GetComponent<Rigidbody2D>();
            // Gravity is off and rotation frozen, so the body moves only where the velocity sends
            // it.
            body.gravityScale = 0f;
            body.freezeRotation = true;

            moveAction = new InputAction("Move", InputActionType.Value);
            moveAction.AddCompositeBinding("2DVector")
                .With("Up", "<Keyboard>/w")
                .With("Down", "<Keyboard>/s")
                .With("Left", "<Keyboard>/a")
                .With("Right", "<Keyboard>/d");
            moveAction.AddCompositeBinding("2DVector")
                .With("Up", "<Keyboard>/upArrow")
                .With("Down", "<Keyboard>/downArrow")
                .With("Left", "<Keyboard>/leftArrow")
                .With("Right", "<Keyboard>/rightArrow");
            moveAction.AddBinding("<Gamepad>/leftStick");
        }

        void OnEnable() { moveAction.Enable(); }
        void OnDisable()
        {
            moveAction.Disable();
            moveInput = Vector2.zero;
            if (body != null)
                body.linearVelocity = Vector2.zero;
        }
        void OnDestroy() { moveAction?.Dispose(); }

        void Update()
        {
            // Clamped to length 1, so diagonal input (1,1), about 1.41 long, becomes about
            // (0.71,0.71) and is no faster than a single direction.
            moveInput = MovementEnabled
                ? Vector2.ClampMagnitude(moveAction.ReadValue<Vector2>(), 1f)
                : Vector2.zero;

            // The 0.01 squared threshold, a length of 0.1, ignores tiny stick drift, so
            // FacingDirection keeps its last value when idle.
            if (moveInput.sqrMagnitude > 0.01f)
                FacingDirection = moveInput.normalized;
        }

        void FixedUpdate()
        { body.linearVelocity = moveInput * moveSpeed; }

        /// <summary>Stops and locks movement (dialogue, interaction prompts, puzzles).</summary>
        public void SetMovementEnabled(bool enabled)
        {
            MovementEnabled = enabled;
            if (!enabled)
                moveInput = Vector2.zero;
        }
    }
}
