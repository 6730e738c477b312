using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace LucillesJourney.Gamification.UI
{
    /// <summary>Runs a callback when its object becomes selected, which is what makes
    /// keyboard and gamepad navigation update the detail panel of a list.</summary>
    public class SelectNotifier : MonoBehaviour, ISelectHandler, IPointerEnterHandler
    {
        public Action OnSelected;

        public void OnSelect(BaseEventData eventData) => OnSelected?.Invoke();
        /// <summary>
        /// Hovering does nothing; only selection runs the callback.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData) { }
    }
}
