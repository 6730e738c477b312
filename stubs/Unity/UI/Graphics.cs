// Stand-in for Unity's UnityEngine.UI graphics: Graphic, MaskableGraphic, Image, RawImage,
// RectMask2D, CanvasScaler and GraphicRaycaster (which finds the topmost graphic under a point).
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Hits are plain rect tests: Unity's ICanvasRaycastFilter checks, such as an Image's
    /// alphaHitTestMinimumThreshold, are not applied here.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Filled }
        public enum FillMethod { Horizontal, Radial360 }

        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        public int fillOrigin { get; set; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
        public bool preserveAspect { get; set; }
        public float pixelsPerUnitMultiplier { get; set; } = 1f;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
    }

    /// <summary>Clips raycasts of its children to its rect.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour { }

    /// <summary>ScaleWithScreenSize sets the canvas's scaleFactor from the screen and the reference resolution.</summary>
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        /// <summary>
        /// Unity's CanvasScaler also has a ConstantPhysicalSize mode, which this enum leaves out.
        /// </summary>
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }

        [SerializeField] private ScaleMode m_UiScaleMode;
        [SerializeField] private Vector2 m_ReferenceResolution = new Vector2(800, 600);
        [SerializeField] private ScreenMatchMode m_ScreenMatchMode;
        [SerializeField] private float m_MatchWidthOrHeight;

        public ScaleMode uiScaleMode { get => m_UiScaleMode; set { m_UiScaleMode = value; Apply(); } }
        public Vector2 referenceResolution { get => m_ReferenceResolution; set { m_ReferenceResolution = value; Apply(); } }
        public ScreenMatchMode screenMatchMode { get => m_ScreenMatchMode; set { m_ScreenMatchMode = value; Apply(); } }
        public float matchWidthOrHeight { get => m_MatchWidthOrHeight; set { m_MatchWidthOrHeight = value; Apply(); } }

        protected override void OnEnable() { base.OnEnable(); Apply(); }
        protected virtual void Update() => Apply();
        protected override void OnDisable()
        {
            Canvas canvas = GetComponent<Canvas>();
            if (canvas != null) canvas.scaleFactor = 1f;
            base.OnDisable();
        }

        private void Apply()
        {
            Canvas canvas = GetComponent<Canvas>();
            if (canvas == null || !isActiveAndEnabled) return;
            // Any mode but ScaleWithScreenSize gives a fixed factor of 1 here, while Unity's
            // ConstantPixelSize mode applies the scaler's own scaleFactor property, which this
            // stub does not have.
            if (m_UiScaleMode != ScaleMode.ScaleWithScreenSize) { canvas.scaleFactor = 1f; return; }
            float w = Screen.width / m_ReferenceResolution.x, h = Screen.height / m_ReferenceResolution.y;
            float scale;
            switch (m_ScreenMatchMode)
            {
                case ScreenMatchMode.Expand: scale = Mathf.Min(w, h); break;
                case ScreenMatchMode.Shrink: scale = Mathf.Max(w, h); break;
                // Matched in log space, so 0.5 is the geometric mean of the two ratios.
                default: scale = Mathf.Pow(2f, Mathf.Lerp(Mathf.Log(w, 2f), Mathf.Log(h, 2f), m_MatchWidthOrHeight)); break;
            }
            canvas.scaleFactor = scale;
        }
    }

    /// <summary>
    /// Marks a canvas whose graphics take pointer raycasts. Raycast finds the topmost graphic under a
    /// screen point over every such canvas.
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour
    {
        /// <summary>
        /// The topmost active raycast-target graphic under the screen point whose CanvasGroups block
        /// raycasts and whose RectMask2Ds contain the point: canvases by sortingOrder, then later in the
        /// hierarchy on top.
        /// </summary>
        internal static Graphic Raycast(Vector2 screenPoint)
        {
            // Only screen-space root canvases take part here, while Unity's GraphicRaycaster also
            // hits world-space canvases through their event camera.
            IEnumerable<Canvas> roots = Object.FindObjectsByType<Canvas>(FindObjectsSortMode.None)
                .Where(c => c.isActiveAndEnabled && c.isRootCanvas && c.renderMode != RenderMode.WorldSpace)
                .OrderBy(c => c.sortingOrder).ThenBy(c => HierarchyKey.Of(c.transform), HierarchyKey.Comparer);
            Graphic top = null;
            foreach (Canvas canvas in roots)
            {
                foreach (Graphic g in canvas.GetComponentsInChildren<Graphic>())
                {
                    if (!g.raycastTarget || !g.isActiveAndEnabled || !g.rectTransform.ScreenRect.Contains(screenPoint)) continue;
                    GraphicRaycaster raycaster = g.GetComponentInParent<GraphicRaycaster>();
                    if (raycaster == null || !raycaster.enabled || !Hittable(g.transform, screenPoint)) continue;
                    top = g;
                }
            }
            return top;
        }

        private static bool Hittable(Transform t, Vector2 screenPoint)
        {
            if (!CanvasGroup.All(t, g => g.blocksRaycasts)) return false;
            for (Transform p = t; p != null; p = p.parent)
            {
                bool clips = p.GetComponents<RectMask2D>().Any(m => m.enabled);
                if (clips && !((RectTransform)p).ScreenRect.Contains(screenPoint)) return false;
            }
            return true;
        }
    }

    /// <summary>Orders transforms as the hierarchy lists them: roots in order, each followed by its children.</summary>
    internal static class HierarchyKey
    {
        public static int[] Of(Transform t)
        {
            var path = new List<int>();
            for (; t != null; t = t.parent) path.Insert(0, t.GetSiblingIndex());
            return path.ToArray();
        }

        public static readonly IComparer<int[]> Comparer = Comparer<int[]>.Create((a, b) =>
        {
            for (int i = 0; i < a.Length && i < b.Length; i++)
                if (a[i] != b[i]) return a[i].CompareTo(b[i]);
            return a.Length.CompareTo(b.Length);
        });
    }
}
