using UnityEngine;

namespace LucillesJourney.World
{
    /// <summary>
    /// Cycles a SpriteRenderer through a fixed set of frames on unscaled time, with an
    /// optional phase offset so several copies need not run in sync.
    /// </summary>
    [RequireComponent(typeof(SpriteRenderer))]
    public class SpriteFrameAnimator : MonoBehaviour
    {
        [SerializeField] private Sprite[] frames = System.Array.Empty<Sprite>();
        [SerializeField, Min(0.1f)] private float framesPerSecond = 2f;
        [SerializeField] private float phase;

        private SpriteRenderer spriteRenderer;

        public void Configure(Sprite[] sprites, float fps, float startPhase = 0f)
        {
            frames = sprites;
            framesPerSecond = Mathf.Max(0.1f, fps);
            phase = startPhase;
        }

        private void Awake()
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }

        private void Update()
        {
            // With fewer than two frames the current sprite is left as it is.
            if (frames == null || frames.Length < 2) return;
            // E.g. 2 fps, phase 0.25 and time 1.0 give floor(2.5) = 2, and 2 % 3 frames = frame 2.
            // Unscaled time keeps it animating while paused.
            int index = Mathf.FloorToInt((Time.unscaledTime + phase) * framesPerSecond) % frames.Length;
            // The sprite is assigned only when the frame changes.
            if (spriteRenderer.sprite != frames[index]) spriteRenderer.sprite = frames[index];
        }
    }
}
