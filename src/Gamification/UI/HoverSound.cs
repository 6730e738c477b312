/*
 * Plays the UI hover sound on pointer enter and on selection, so mouse and navigation focus both
 * sound.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace LucillesJourney.Gamification.UI
{
    public class HoverSound : MonoBehaviour, IPointerEnterHandler, ISelectHandler
    {
        public void OnPointerEnter(PointerEventData eventData) => UISound.Hover();

        public void OnSelect(BaseEventData eventData) => UISound.Hover();
    }
}
