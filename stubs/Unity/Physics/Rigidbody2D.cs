// Stand-in for Unity's Rigidbody2D: a dynamic body that Physics2D moves by linearVelocity each fixed
// step (the transform follows it); non-trigger colliders of other objects stop it.
namespace UnityEngine
{
    public sealed class Rigidbody2D : Component
    {
        public float gravityScale { get; set; } = 1f;
        /// <summary>Kept as set: the stand-in never turns bodies.</summary>
        public bool freezeRotation { get; set; }
        public Vector2 linearVelocity { get; set; }

        internal override void OnAddedInternal() => Physics2D.bodies.Add(this);
        internal override void OnDestroyedInternal() => Physics2D.bodies.Remove(this);
    }
}
