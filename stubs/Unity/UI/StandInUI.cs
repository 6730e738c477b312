// Stand-in helper (not part of Unity) for the Player host and tests: the visible controls, and a
// click or slider drag sent as the input module would send it.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public static class StandInUI
    {
        /// <summary>Active selectables under an enabled canvas whose CanvasGroup alpha is above 0, in hierarchy order.</summary>
        public static IEnumerable<Selectable> VisibleSelectables() => ActiveSelectables().Where(s => CanvasGroup.ChainAlpha(s.transform) > 0f);

        /// <summary>Active selectables under an enabled canvas, seen or not (e.g. still fading in), in hierarchy order.</summary>
        public static IEnumerable<Selectable> ActiveSelectables()
        {
            return Selectable.InHierarchyOrder().Where(s =>
            {
                Canvas canvas = s.GetComponentInParent<Canvas>();
                return canvas != null && canvas.enabled;
            });
        }

        /// <summary>Pointer enter, down, up, click and exit at the control's centre.</summary>
        public static void Click(Selectable s)
        {
            if (s == null || !s.isActiveAndEnabled) return;
            Vector2 centre = ((RectTransform)s.transform).ScreenRect.center;
            var pointer = new UIPointer(EventSystem.current, -1);
            pointer.Step(centre, s.gameObject, true, true, true);
            pointer.Step(centre, s.gameObject, false, false, true);
            pointer.Hover(null);
        }

        /// <summary>Pointer down on the slider's handle, a move to the value's place, pointer up.</summary>
        public static void Drag(Slider s, float value)
        {
            if (s == null || !s.isActiveAndEnabled) return;
            Vector2 from = s.PointOf(s.value), to = s.PointOf(value);
            var pointer = new UIPointer(EventSystem.current, -1);
            pointer.Step(from, s.gameObject, true, true, true);
            pointer.Step(to, s.gameObject, true, false, true);
            pointer.Step(to, s.gameObject, false, false, true);
            pointer.Hover(null);
        }
    }
}
