// Stand-in for Unity's Camera: its settings and the real orthographic and perspective projection
// from its transform (screen, viewport and world points, rays). It draws nothing.
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }

    public sealed class Camera : Behaviour
    {
        private float? aspectOverride;

        /// <summary>The first enabled camera tagged MainCamera on an active object.</summary>
        public static Camera main => Engine.FindAll(typeof(Camera), false).Cast<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        /// <summary>Vertical field of view in degrees.</summary>
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public RenderTexture targetTexture { get; set; }
        /// <summary>Normalised viewport rectangle on the target.</summary>
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        private int TargetWidth => targetTexture != null ? targetTexture.width : Screen.width;
        private int TargetHeight => targetTexture != null ? targetTexture.height : Screen.height;
        private Rect PixelRect => new Rect(rect.x * TargetWidth, rect.y * TargetHeight, rect.width * TargetWidth, rect.height * TargetHeight);
        public int pixelWidth => Mathf.RoundToInt(PixelRect.width);
        public int pixelHeight => Mathf.RoundToInt(PixelRect.height);

        /// <summary>Width over height of the target (texture or screen) until set; ResetAspect goes back to that.</summary>
        public float aspect
        {
            get => aspectOverride ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f);
            set => aspectOverride = value;
        }
        public void ResetAspect() => aspectOverride = null;

        /// <summary>Half the view's width and height at distance z (in units of local x and y).</summary>
        private Vector2 HalfExtent(float z)
        {
            float halfH = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z;
            return new Vector2(halfH * aspect, halfH);
        }

        /// <summary>Viewport (0..1) x, y and z = distance in front of the camera.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector2 half = HalfExtent(position.z);
            var local = new Vector3((position.x * 2f - 1f) * half.x, (position.y * 2f - 1f) * half.y, position.z);
            return transform.position + transform.rotation * local;
        }

        private Vector3 WorldToViewport(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 half = HalfExtent(local.z);
            if (half.x == 0f || half.y == 0f) return new Vector3(0.5f, 0.5f, local.z);
            return new Vector3(local.x / half.x * 0.5f + 0.5f, local.y / half.y * 0.5f + 0.5f, local.z);
        }

        private Vector3 ScreenToViewport(Vector3 p)
        {
            Rect r = PixelRect;
            return new Vector3(r.width > 0 ? (p.x - r.x) / r.width : 0f, r.height > 0 ? (p.y - r.y) / r.height : 0f, p.z);
        }

        /// <summary>Screen pixels (of the target texture when there is one) and z = distance in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewport(position));

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewport(position);
            Rect r = PixelRect;
            return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
        }

        /// <summary>From the near plane through the screen point: along forward when orthographic, else away from the eye.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 v = ScreenToViewport(position);
            Vector3 onNear = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
            return new Ray(onNear, orthographic ? transform.forward : onNear - transform.position);
        }
    }
}
