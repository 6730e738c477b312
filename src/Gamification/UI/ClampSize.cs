using UnityEngine;

namespace LucillesJourney.Gamification.UI
{
    /// <summary>Caps a RectTransform to a design size, but never larger than its parent minus
    /// a margin on each side, in any orientation.
    ///
    /// sizeDelta is written only when the computed size differs from the current one, so
    /// idle frames don't trigger a layout rebuild.</summary>
    public class ClampSize : MonoBehaviour
    {
        public Vector2 Design;
        public float Margin = 24f;
        public bool ClampWidth = true;
        public bool ClampHeight = true;
        private RectTransform rt;

        private void OnEnable() { Clamp(); }   // right before the container is laid out when shown
        private void LateUpdate() { Clamp(); }

        private void Clamp()
        {
            // A zero Design turns clamping off.
            if (Design == Vector2.zero) return;
            if (rt == null) rt = (RectTransform)transform;
            var parent = rt.parent as RectTransform;
            // Without a RectTransform parent, there is nothing to measure against.
            if (parent == null) return;
            Vector2 s = rt.sizeDelta;
            // With Design 900, a parent 800 wide and Margin 24, the width is min(900, 752) = 752.
            if (ClampWidth)  s.x = Mathf.Min(Design.x, parent.rect.width - Margin * 2f);
            if (ClampHeight) s.y = Mathf.Min(Design.y, parent.rect.height - Margin * 2f);
            if (s != rt.sizeDelta) rt.sizeDelta = s;   // only when it changed - idle frames stay idle
        }
    }
}
