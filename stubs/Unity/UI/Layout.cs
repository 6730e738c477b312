// Stand-in for Unity's UnityEngine.UI layout components: LayoutElement, the layout groups,
// ContentSizeFitter, AspectRatioFitter, LayoutRebuilder and RectOffset. They hold their settings;
// the stand-in does not move children (a rebuild only runs the groups' SetLayout passes), except
// that AspectRatioFitter sizes its own rect to fit or envelope its parent.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class RectOffset
    {
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        /// <summary>
        /// Unity's RectOffset also has vertical (top plus bottom); this stub offers only
        /// horizontal.
        /// </summary>
        public int horizontal => left + right;
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout { get; set; }
        public float minWidth { get; set; } = -1;
        public float minHeight { get; set; } = -1;
        public float preferredWidth { get; set; } = -1;
        public float preferredHeight { get; set; } = -1;
        public float flexibleWidth { get; set; } = -1;
        public float flexibleHeight { get; set; } = -1;
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] private RectOffset m_Padding = new RectOffset();

        public RectOffset padding { get => m_Padding; set => m_Padding = value; }
        public TextAnchor childAlignment { get; set; }
        protected RectTransform rectTransform => (RectTransform)transform;

        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;
        public override void SetLayoutHorizontal() { }
        public override void SetLayoutVertical() { }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible, FixedColumnCount }

        public Vector2 cellSize { get; set; } = new Vector2(100, 100);
        public Vector2 spacing { get; set; }
        public Constraint constraint { get; set; }
        public int constraintCount { get; set; } = 2;
        public override void SetLayoutHorizontal() { }
        public override void SetLayoutVertical() { }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        /// <summary>
        /// Unity's FitMode also has MinSize between these two, so PreferredSize has the value 1
        /// here, where in Unity it is 2.
        /// </summary>
        public enum FitMode { Unconstrained, PreferredSize }
        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class AspectRatioFitter : UIBehaviour
    {
        /// <summary>
        /// Unity's AspectMode also has WidthControlsHeight and HeightControlsWidth before
        /// FitInParent; here those modes are absent and the numeric values differ.
        /// </summary>
        public enum AspectMode { None, FitInParent, EnvelopeParent }
        public AspectMode aspectMode { get; set; }
        public float aspectRatio { get; set; } = 1f;

        /// <summary>FitInParent and EnvelopeParent stretch the rect over its parent, then size it to the ratio inside it or covering it (cropped).</summary>
        protected virtual void Update()
        {
            if ((aspectMode != AspectMode.FitInParent && aspectMode != AspectMode.EnvelopeParent) || !(transform.parent is RectTransform parent)) return;
            var rt = (RectTransform)transform;
            Vector2 size = parent.rect.size;
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one; rt.anchoredPosition = Vector2.zero;
            rt.sizeDelta = (size.y * aspectRatio < size.x) ^ (aspectMode == AspectMode.FitInParent)
                ? new Vector2(0f, size.x / aspectRatio - size.y) : new Vector2(size.y * aspectRatio - size.x, 0f);
        }
    }

    public static class LayoutRebuilder
    {
        /// <summary>Runs the horizontal then the vertical pass of the active layout groups under the rect.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            LayoutGroup[] groups = layoutRoot.GetComponentsInChildren<LayoutGroup>();
            foreach (LayoutGroup g in groups) if (g.enabled) g.SetLayoutHorizontal();
            foreach (LayoutGroup g in groups) if (g.enabled) g.SetLayoutVertical();
        }
    }
}
