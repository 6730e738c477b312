// Stand-in for Unity's 2D physics queries and step (Physics2D, LayerMask, ContactFilter2D,
// RaycastHit2D). All layers collide with each other; queries hit triggers and colliders they start
// in, as Unity's defaults (queriesHitTriggers, queriesStartInColliders) do.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public struct LayerMask
    {
        private int mask;

        public static implicit operator int(LayerMask layerMask) => layerMask.mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { mask = intVal };

        /// <summary>Unity's built-in layer names; user layers (8-31) have none in this project.</summary>
        public static string LayerToName(int layer)
        {
            switch (layer)
            {
                case 0: return "Default";
                case 1: return "TransparentFX";
                case 2: return "Ignore Raycast";
                case 4: return "Water";
                case 5: return "UI";
                default: return "";
            }
        }
    }

    public struct ContactFilter2D
    {
        public bool useTriggers;
        public bool useLayerMask;
        public LayerMask layerMask;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
    }

    public static class Physics2D
    {
        internal static readonly List<Collider2D> colliders = new List<Collider2D>();
        internal static readonly List<Rigidbody2D> bodies = new List<Rigidbody2D>();
        private static readonly Vector2 Gravity = new Vector2(0f, -9.81f);

        static Physics2D() { Engine.FixedStep += Simulate; }

        private static IEnumerable<Collider2D> Live(int layerMask) =>
            colliders.Where(c => c.isActiveAndEnabled && (layerMask & (1 << c.gameObject.layer)) != 0);

        /// <summary>Fills results with the colliders that touch the circle; returns how many were written.</summary>
        public static int OverlapCircle(Vector2 point, float radius, ContactFilter2D contactFilter, Collider2D[] results)
        {
            int count = 0;
            foreach (Collider2D c in Live(contactFilter.useLayerMask ? (int)contactFilter.layerMask : ~0))
            {
                if (count >= results.Length) break;
                if (c.isTrigger && !contactFilter.useTriggers) continue;
                if ((c.Closest(point) - point).magnitude <= radius) results[count++] = c;
            }
            return count;
        }

        public static Collider2D OverlapPoint(Vector2 point, int layerMask) => Live(layerMask).FirstOrDefault(c => c.Contains(point));

        /// <summary>The first collider on the mask the line from start to end enters (no collider when none).</summary>
        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask)
        {
            RaycastHit2D hit = default;
            float best = float.PositiveInfinity;
            foreach (Collider2D c in Live(layerMask))
            {
                float t = c.Entry(start, end);
                if (t >= best) continue;
                best = t;
                hit.collider = c;
            }
            return hit;
        }

        /// <summary>
        /// One physics step (after each FixedUpdate pass): every body on an active object takes
        /// gravity, then moves by its velocity, one axis at a time, stopping short of the non-trigger
        /// colliders of other objects; a blocked axis loses its velocity.
        /// </summary>
        private static void Simulate()
        {
            float dt = Time.fixedDeltaTime;
            foreach (Rigidbody2D body in bodies.ToList())
            {
                if (!body || !body.gameObject.activeInHierarchy) continue;
                body.linearVelocity += Gravity * body.gravityScale * dt;
                Vector2 velocity = body.linearVelocity;
                if (velocity.x == 0f && velocity.y == 0f) continue;

                List<Collider2D> own = colliders.Where(c => c.isActiveAndEnabled && !c.isTrigger && c.attachedRigidbody == body).ToList();
                List<Collider2D> solid = colliders.Where(c => c.isActiveAndEnabled && !c.isTrigger && c.attachedRigidbody != body
                                                             && !own.Any(o => o.Overlaps(c))).ToList();
                if (!Move(body.transform, new Vector2(velocity.x * dt, 0f), own, solid)) velocity.x = 0f;
                if (!Move(body.transform, new Vector2(0f, velocity.y * dt), own, solid)) velocity.y = 0f;
                body.linearVelocity = velocity;
            }
        }

        /// <summary>Moves as far along delta as the solid colliders allow; false when stopped short.</summary>
        private static bool Move(Transform t, Vector2 delta, List<Collider2D> own, List<Collider2D> solid)
        {
            if (delta.x == 0f && delta.y == 0f) return true;
            Vector3 start = t.position;
            bool Blocked(float f)
            {
                t.position = start + (Vector3)(delta * f);
                return own.Any(o => solid.Any(o.Overlaps));
            }
            if (!Blocked(1f)) return true;
            // Halves the step until the body stands just short of contact.
            float free = 0f, hit = 1f;
            for (int i = 0; i < 12; i++)
            {
                float mid = (free + hit) / 2f;
                if (Blocked(mid)) hit = mid; else free = mid;
            }
            Blocked(free);
            return false;
        }
    }
}
