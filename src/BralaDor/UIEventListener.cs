using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace BralaDor
{
    /// <summary>
    /// Pointer events of its object as UnityEvents; added by UnityUtility.UIListener. Other
    /// handlers on the object (a ScrollRect) still get the same events.
    /// </summary>
    public class UIEventListener : MonoBehaviour, IPointerClickHandler, IEndDragHandler
    {
        public class PointerEvent : UnityEvent<PointerEventData>
        {
        }

        public PointerEvent onPointerClick = new PointerEvent();
        public PointerEvent onEndDrag = new PointerEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            onPointerClick.Invoke(eventData);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            onEndDrag.Invoke(eventData);
        }
    }
}
