// Stand-in for Unity's UI roots in UnityEngine: Canvas, CanvasGroup, RectTransformUtility, Font and
// TextAnchor. A root overlay canvas covers the screen; its RectTransform divides the screen by
// scaleFactor, so world space is screen pixels.
namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, LowerCenter }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        private RenderMode mode;
        private float scale = 1f;

        public RenderMode renderMode { get => mode; set { mode = value; ApplyScale(); } }
        /// <summary>A screen-space root canvas is scaled by it, so its world space stays screen pixels.</summary>
        public float scaleFactor { get => scale; set { scale = value; ApplyScale(); } }
        public int sortingOrder { get; set; }

        /// <summary>No other Canvas above it in the hierarchy.</summary>
        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>(true) == null;

        private void ApplyScale()
        {
            if (mode != RenderMode.WorldSpace && isRootCanvas) transform.localScale = new Vector3(scale, scale, scale);
        }

        /// <summary>The stand-in keeps no deferred layout, so there is nothing to flush.</summary>
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        private float alphaValue = 1f;
        public float alpha { get => alphaValue; set => alphaValue = Mathf.Clamp01(value); }
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }

        /// <summary>Walks the enabled groups from t upwards until one ignores its parents.</summary>
        internal static bool All(Transform t, System.Func<CanvasGroup, bool> test)
        {
            for (; t != null; t = t.parent)
            {
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!test(g)) return false;
                    if (g.ignoreParentGroups) return true;
                }
            }
            return true;
        }

        /// <summary>The product of the alphas of the enabled groups from t upwards.</summary>
        internal static float ChainAlpha(Transform t)
        {
            float a = 1f;
            All(t, g => { a *= g.alpha; return true; });
            return a;
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>Overlay canvases only (world space is screen pixels), so the camera is not used.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(screenPoint);
            return true;
        }
    }

    public class Font : Object { }
}
