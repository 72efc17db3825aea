using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BralaDor
{
    /// <summary>
    /// Sits on the content of a vertical ScrollRect. After Init it tells each ScrollItem row when
    /// it enters or leaves the view, and raises action(true) when the content is scrolled to its
    /// end (once per arrival, so the caller can load the next page).
    /// </summary>
    public class ScrollVerticalGroup : MonoBehaviour
    {
        public event UnityAction<bool> action;

        ScrollRect scroll;
        bool atEnd;
        Vector2 lastPosition;

        public void Init(UnityAction done)
        {
            scroll = GetComponentInParent<ScrollRect>();
            lastPosition = ((RectTransform)transform).anchoredPosition;
            if (done != null)
                done();
        }

        void LateUpdate()
        {
            if (scroll == null)
                return;
            RectTransform content = (RectTransform)transform;
            RectTransform view = scroll.viewport != null ? scroll.viewport : (RectTransform)scroll.transform;
            Rect viewRect = WorldRect(view);
            foreach (Transform child in content)
            {
                ScrollItem item = child.GetComponent<ScrollItem>();
                if (item == null || item.Update == null)
                    continue;
                bool visible = child.gameObject.activeInHierarchy && WorldRect((RectTransform)child).Overlaps(viewRect);
                if (item.visible != visible)
                {
                    item.visible = visible;
                    item.Update(visible, item.ID, (RectTransform)child);
                }
            }
            Vector2 position = content.anchoredPosition;
            bool moved = position != lastPosition;
            lastPosition = position;
            bool end = scroll.verticalNormalizedPosition <= 0.001f;
            if (moved && end && !atEnd && action != null)
                action(true);
            atEnd = end;
        }

        static Rect WorldRect(RectTransform rt)
        {
            Vector3[] corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            return new Rect(corners[0].x, corners[0].y, corners[2].x - corners[0].x, corners[2].y - corners[0].y);
        }
    }
}
