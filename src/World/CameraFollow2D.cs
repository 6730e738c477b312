using UnityEngine;

namespace LucillesJourney.World
{
    [RequireComponent(typeof(Camera))]
    public class CameraFollow2D : MonoBehaviour
    {
        [SerializeField] private Transform target;

        [SerializeField] private Rect worldBounds = new(-100f, -100f, 200f, 200f);

        [SerializeField] private float pixelsPerUnit = 16f;

        [SerializeField] private int referenceHeightPixels = 216;

        [SerializeField] private float followSpeed = 8f;

        /// <summary>
        /// The framed point sits a little above the follow target so the player's feet
        /// are not pinned to the bottom edge of the view.
        /// </summary>
        [SerializeField] private Vector2 focusOffset = new(0f, 0.75f);

        /// <summary>
        /// Diagnostic-only: a positive value overrides Screen.height for the zoom
        /// calculation, without changing Screen.height or the output resolution.
        /// </summary>
        public static int OverrideScreenHeight;

        private Camera cam;
        private Vector2 position;
        private bool initialised;

        public void Configure(Transform follow, Rect bounds, float ppu = 16f)
        {
            target = follow;
            worldBounds = bounds;
            pixelsPerUnit = ppu;
        }

        private void Awake()
        {
            cam = GetComponent<Camera>();
        }

        private void LateUpdate()
        {
            // Zoom runs before the target check so the view still tracks the screen size with no
            // target, and Clamp reads the current orthographicSize.
            ApplyZoom();
            if (target == null) return;

            Vector2 desired = (Vector2)target.position + focusOffset;
            // The first frame, and the first frame after Snap, jumps straight to the target with
            // no easing.
            if (!initialised)
            {
                position = desired;
                initialised = true;
            }
            else
            {
                // Frame-rate independent easing: at followSpeed 8 and 60 fps, t = 1 - e^(-8/60) ≈
                // 0.125, so each frame closes about 12.5% of the gap. Unscaled time keeps the
                // camera following while time is scaled to zero.
                float t = 1f - Mathf.Exp(-followSpeed * Time.unscaledDeltaTime);
                position = Vector2.Lerp(position, desired, t);
            }

            // Clamping comes before snapping, so the snapped position is the one kept inside the
            // room.
            position = Clamp(position);

            // Snap to a whole number of output pixels so pixel art stays crisp.
            float unit = 1f / pixelsPerUnit;
            transform.position = new Vector3(
                Mathf.Round(position.x / unit) * unit,
                Mathf.Round(position.y / unit) * unit,
                transform.position.z);
        }

        private void ApplyZoom()
        {
            int height = OverrideScreenHeight > 0 ? OverrideScreenHeight : Screen.height;
            // Largest whole zoom factor that fits the reference height, e.g. 1080 / 216 = 5. It
            // never drops below 1, so short windows still render.
            int scale = Mathf.Max(1, height / referenceHeightPixels);
            // Half the view height in units: 1080 / (2 * 5 * 16) = 6.75, which is 216 art pixels
            // tall.
            cam.orthographicSize = height / (2f * scale * pixelsPerUnit);
        }

        private Vector2 Clamp(Vector2 p)
        {
            float halfH = cam.orthographicSize;
            float halfW = halfH * cam.aspect;

            // A room no wider than the view is centred, because the clamp range would otherwise be
            // inverted.
            p.x = worldBounds.width <= halfW * 2f
                ? worldBounds.center.x
                : Mathf.Clamp(p.x, worldBounds.xMin + halfW, worldBounds.xMax - halfW);
            p.y = worldBounds.height <= halfH * 2f
                ? worldBounds.center.y
                : Mathf.Clamp(p.y, worldBounds.yMin + halfH, worldBounds.yMax - halfH);
            return p;
        }

        /// <summary>Hard-cut to the target on the next frame.</summary>
        public void Snap() => initialised = false;
    }
}
