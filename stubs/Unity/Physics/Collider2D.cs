// Stand-in for Unity's 2D colliders (Collider2D, BoxCollider2D, CircleCollider2D) and the 3D
// Collider a primitive carries. Shapes sit at the transform's position, scaled by its lossy scale;
// boxes stay axis-aligned.
namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();

        /// <summary>The point itself when it lies inside, else the nearest point on the edge.</summary>
        public Vector2 ClosestPoint(Vector2 position) => Closest(position);

        internal Vector2 Center => transform.position;
        internal abstract Vector2 Closest(Vector2 p);
        internal abstract bool Contains(Vector2 p);
        /// <summary>Fraction of the way from a to b where the segment enters the shape (0 if a is inside), or infinity.</summary>
        internal abstract float Entry(Vector2 a, Vector2 b);

        /// <summary>True if the two shapes overlap by more than a hair (touching does not count).</summary>
        internal bool Overlaps(Collider2D other)
        {
            const float slop = 1e-4f;
            if (this is CircleCollider2D circle) return (other.Closest(circle.Center) - circle.Center).magnitude < circle.WorldRadius - slop;
            if (other is CircleCollider2D) return other.Overlaps(this);
            Rect a = ((BoxCollider2D)this).WorldRect, b = ((BoxCollider2D)other).WorldRect;
            return a.xMax - b.xMin > slop && b.xMax - a.xMin > slop && a.yMax - b.yMin > slop && b.yMax - a.yMin > slop;
        }

        internal override void OnAddedInternal() => Physics2D.colliders.Add(this);
        internal override void OnDestroyedInternal() => Physics2D.colliders.Remove(this);
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal Rect WorldRect
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                Vector2 s = new Vector2(size.x * Mathf.Abs(scale.x), size.y * Mathf.Abs(scale.y));
                return new Rect(Center - s / 2f, s);
            }
        }

        internal override Vector2 Closest(Vector2 p)
        {
            Rect r = WorldRect;
            return new Vector2(Mathf.Clamp(p.x, r.xMin, r.xMax), Mathf.Clamp(p.y, r.yMin, r.yMax));
        }

        internal override bool Contains(Vector2 p)
        {
            Rect r = WorldRect;
            return p.x >= r.xMin && p.x <= r.xMax && p.y >= r.yMin && p.y <= r.yMax;
        }

        internal override float Entry(Vector2 a, Vector2 b)
        {
            Rect r = WorldRect;
            Vector2 d = b - a;
            float enter = 0f, exit = 1f;
            // Slab test, one axis at a time.
            for (int i = 0; i < 2; i++)
            {
                float start = i == 0 ? a.x : a.y, delta = i == 0 ? d.x : d.y;
                float min = i == 0 ? r.xMin : r.yMin, max = i == 0 ? r.xMax : r.yMax;
                if (Mathf.Abs(delta) < 1e-8f)
                {
                    if (start < min || start > max) return float.PositiveInfinity;
                    continue;
                }
                float t0 = (min - start) / delta, t1 = (max - start) / delta;
                if (t0 > t1) (t0, t1) = (t1, t0);
                enter = Mathf.Max(enter, t0);
                exit = Mathf.Min(exit, t1);
                if (enter > exit) return float.PositiveInfinity;
            }
            return enter;
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal float WorldRadius
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                return radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y));
            }
        }

        internal override Vector2 Closest(Vector2 p)
        {
            Vector2 c = Center, d = p - c;
            float r = WorldRadius;
            return d.magnitude <= r ? p : c + d.normalized * r;
        }

        internal override bool Contains(Vector2 p) => (p - Center).magnitude <= WorldRadius;

        internal override float Entry(Vector2 a, Vector2 b)
        {
            Vector2 c = Center, d = b - a, f = a - c;
            float r = WorldRadius;
            if (f.sqrMagnitude <= r * r) return 0f;
            float qa = Vector2.Dot(d, d), qb = 2f * Vector2.Dot(f, d), qc = f.sqrMagnitude - r * r;
            float disc = qb * qb - 4f * qa * qc;
            if (qa < 1e-12f || disc < 0f) return float.PositiveInfinity;
            float t = (-qb - Mathf.Sqrt(disc)) / (2f * qa);
            return t >= 0f && t <= 1f ? t : float.PositiveInfinity;
        }
    }

    /// <summary>The 3D collider a primitive made by GameObject.CreatePrimitive carries; it takes part in no query.</summary>
    public class Collider : Component { }

    public class MeshCollider : Collider { }
}
