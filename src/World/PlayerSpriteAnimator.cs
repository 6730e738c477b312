/*
 * Loads one idle sprite and four walk sprites per direction from Resources once in Awake, then
 * each frame picks a sprite from the Rigidbody2D velocity and the controller's facing. Both arrays
 * are indexed by the same direction number, following the order of Directions. If the down idle
 * sprite is missing, the component leaves the renderer untouched.
 */
using LucillesJourney.Player;
using UnityEngine;

namespace LucillesJourney.World
{
    /// <summary>
    /// Picks a player frame from the four-direction walk cycle loaded from Resources
    /// (World/lucille_{dir}_idle and World/lucille_{dir}_walk{N}).
    /// Where a walk frame is missing, the direction's idle pose is shown instead.
    /// </summary>
    [RequireComponent(typeof(SpriteRenderer), typeof(PlayerController2D),
        typeof(Rigidbody2D))]
    public class PlayerSpriteAnimator : MonoBehaviour
    {
        /// <summary>
        /// Index 0 to 3 follows Directions; each idle entry holds a single sprite.
        /// </summary>
        private readonly Sprite[][] idle = new Sprite[4][];
        private readonly Sprite[][] walk = new Sprite[4][];

        private SpriteRenderer spriteRenderer;
        private PlayerController2D controller;
        private Rigidbody2D body;
        private bool hasArt;
        private int direction;
        private float walkTimer;
        private int walkFrame;

        private const float StepSeconds = 0.13f;   // ~7.7 fps
        private static readonly string[] Directions = { "down", "up", "left", "right" };

        private void Awake()
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
            controller = GetComponent<PlayerController2D>();
            body = GetComponent<Rigidbody2D>();

            for (int i = 0; i < Directions.Length; i++)
            {
                idle[i] = new[] { Resources.Load<Sprite>("World/lucille_" + Directions[i] + "_idle") };
                walk[i] = new Sprite[4];
                for (int f = 0; f < 4; f++)
                    walk[i][f] = Resources.Load<Sprite>(
                        $"World/lucille_{Directions[i]}_walk{f}");
            }
            // Only the down idle sprite is checked, so any other missing sprite stays null here.
            hasArt = idle[0][0] != null;
        }

        private void Update()
        {
            if (!hasArt) return;

            Vector2 v = body.linearVelocity;
            // 0.2 is compared with squared speed, so about 0.45 units per second counts as moving.
            bool moving = controller.MovementEnabled && v.sqrMagnitude > 0.2f;
            // Face the move while walking, the last facing while idle.
            Vector2 facing = moving ? v : controller.FacingDirection;
            // A near-zero facing keeps the previous direction; ties between axes go vertical, and
            // (0.5, -0.9) gives 0, down.
            if (facing.sqrMagnitude > 0.01f)
                direction = Mathf.Abs(facing.x) > Mathf.Abs(facing.y)
                    ? (facing.x < 0f ? 2 : 3) // left / right
                    : (facing.y < 0f ? 0 : 1); // down / up

            if (moving)
            {
                // Scaled time, so a zero timeScale freezes the walk cycle.
                walkTimer += Time.deltaTime;
                if (walkTimer >= StepSeconds)
                {
                    // Subtracting keeps the overshoot: a timer at 0.15 becomes 0.02 rather than 0.
                    walkTimer -= StepSeconds;
                    walkFrame = (walkFrame + 1) % 4;
                }
                Sprite frame = walk[direction][walkFrame];
                spriteRenderer.sprite = frame != null ? frame : idle[direction][0];
            }
            else
            {
                // Reset so the next walk starts from frame 0.
                walkTimer = 0f;
                walkFrame = 0;
                spriteRenderer.sprite = idle[direction][0];
            }
        }
    }
}
