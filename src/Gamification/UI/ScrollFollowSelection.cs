/*
 * Keeps the selected UI element visible inside a ScrollRect. Init must supply the ScrollRect, and
 * enabling the component jumps the list to the top. In LateUpdate, a newly selected child of the
 * content is measured in content space, and the scroll position changes only when that row lies
 * outside the visible area.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LucillesJourney.Gamification.UI
{
    public class ScrollFollowSelection : MonoBehaviour
    {
        private ScrollRect scroll;
        private GameObject lastSelected;
        /// <summary>
        /// Selections made within four frames of enabling are recorded but not scrolled to, so the
        /// reset to the top on enable stays in effect.
        /// </summary>
        private int enabledFrame;

        public void Init(ScrollRect rect) => scroll = rect;

        private void OnEnable()
        {
            enabledFrame = Time.frameCount;
            if (scroll != null)
            {
                scroll.verticalNormalizedPosition = 1;
            }
        }

        private void LateUpdate()
        {
            if (scroll == null || EventSystem.current == null) return;

            GameObject selected = EventSystem.current.currentSelectedGameObject;
            if (Time.frameCount - enabledFrame < 4)
            {
                lastSelected = selected;
                return;
            }
            if (selected == null || selected == lastSelected) return;
            lastSelected = selected;
            if (!selected.transform.IsChildOf(scroll.content)) return;

            RectTransform row = (RectTransform)selected.transform;
            RectTransform content = scroll.content;
            RectTransform viewport = scroll.viewport;

            Canvas.ForceUpdateCanvases();
            Vector3[] rowCorners = new Vector3[4];
            row.GetWorldCorners(rowCorners);
            // Corner 1 is top-left and corner 0 bottom-left, read in content space.
            float rowTop = content.InverseTransformPoint(rowCorners[1]).y;
            float rowBottom = content.InverseTransformPoint(rowCorners[0]).y;
            float contentHeight = content.rect.height;
            float viewportHeight = viewport.rect.height;
            // Content that fits the viewport cannot scroll, and this check also keeps the
            // divisions below from dividing by zero.
            if (contentHeight <= viewportHeight) return;

            // Content-space y of the visible top: position 1 gives 0 and position 0 gives
            // -(contentHeight - viewportHeight). Example: content 1000, viewport 400, position 0.5
            // gives viewTop -300 and viewBottom -700.
            float viewTop = -(1f - scroll.verticalNormalizedPosition) * (contentHeight - viewportHeight);
            float viewBottom = viewTop - viewportHeight;
            // Rows above the view, or taller than it, are aligned to the top. Example: rowTop -100
            // with the numbers above gives 1 + (-100/600), about 0.83, whose viewTop is -100.
            if (rowTop > viewTop)
            {
                scroll.verticalNormalizedPosition = Mathf.Clamp01(1f + rowTop / (contentHeight - viewportHeight));
            }
            else if (rowTop - rowBottom > viewportHeight)
            {
                scroll.verticalNormalizedPosition = Mathf.Clamp01(1f + rowTop / (contentHeight - viewportHeight));
            }
            else if (rowBottom < viewBottom)
            {
                // Rows below the view are aligned so their bottom meets the viewport bottom.
                // Example: rowBottom -800 gives 1 + (-400/600), about 0.33, whose viewBottom is
                // -800.
                scroll.verticalNormalizedPosition = Mathf.Clamp01(1f + (rowBottom + viewportHeight) / (contentHeight - viewportHeight));
            }
        }
    }
}
