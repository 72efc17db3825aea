/*
 * Slides the row horizontally between a rest x, read once from its position at the first touch,
 * and rest minus maxDragX. Drags move it directly within that range, release picks open or closed,
 * and Update eases it to the chosen end. Taps raise BtnClick only while the row sits at rest.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace BralaDor
{
    /// <summary>
    /// A row that slides left by drag to reveal buttons behind it, at most the width set by
    /// SetMaxDragX. Released past half it stays open, else it slides back. A tap raises BtnClick
    /// (and closes an open row).
    /// </summary>
    public class ScrollDragItem : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public event UnityAction<ScrollDragItem> BtnClick;

        /// <summary>
        /// Zero until SetMaxDragX is called, which pins the drag clamp to rest.
        /// </summary>
        float maxDragX;
        float restX;
        float targetX;
        bool dragging;
        bool moving;
        bool restRead;

        RectTransform Rect
        {
            get { return (RectTransform)transform; }
        }

        void ReadRest()
        {
            if (restRead)
                return;
            // Read once, so every later drag and target is measured from this first position.
            restX = Rect.anchoredPosition.x;
            restRead = true;
        }

        public void SetMaxDragX(float x)
        {
            maxDragX = x;
        }

        /// <summary>Slides the row back to its rest position.</summary>
        public void DoLerp()
        {
            ReadRest();
            targetX = restX;
            moving = true;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (dragging)
                return;
            ReadRest();
            // A row that is open or still moving is closed by the tap rather than raising
            // BtnClick.
            if (Rect.anchoredPosition.x != restX)
            {
                DoLerp();
                return;
            }
            if (BtnClick != null)
                BtnClick(this);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            ReadRest();
            dragging = true;
            moving = false;
        }

        public void OnDrag(PointerEventData eventData)
        {
            float x = Mathf.Clamp(Rect.anchoredPosition.x + eventData.delta.x, restX - maxDragX, restX);
            Rect.anchoredPosition = new Vector2(x, Rect.anchoredPosition.y);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            dragging = false;
            // With rest 0 and maxDragX 200, a release at -120 (120 > 100) opens to -200, while -80
            // eases back to 0.
            targetX = restX - Rect.anchoredPosition.x > maxDragX / 2 ? restX - maxDragX : restX;
            moving = true;
        }

        void Update()
        {
            if (!moving)
                return;
            Vector2 p = Rect.anchoredPosition;
            // Each frame covers deltaTime*10 of the remaining gap, capped at all of it; the 0.5
            // snap ends the approach.
            float x = Mathf.Lerp(p.x, targetX, Mathf.Min(1, Time.deltaTime * 10));
            if (Mathf.Abs(x - targetX) < 0.5f)
            {
                x = targetX;
                moving = false;
            }
            Rect.anchoredPosition = new Vector2(x, p.y);
        }
    }
}
