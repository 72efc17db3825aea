using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BralaDor
{
    /// <summary>
    /// ScrollRect with paging: while downFlushData is on, scrolling the content to its end raises
    /// onFlushData once; the next raise waits for EndLoadData.
    /// </summary>
    public class RabbitScrollRect : ScrollRect
    {
        /// <summary>Whether reaching the end asks for the next page.</summary>
        public bool downFlushData;
        /// <summary>Raised when the content is scrolled to its end and the next page is wanted.</summary>
        public event UnityAction onFlushData;
        /// <summary>Raised when a drag of the content ends.</summary>
        public event UnityAction<PointerEventData> onEndEndDrag;
        /// <summary>Keeps the content from being pulled down past its top.</summary>
        public bool CanTopClamped;
        /// <summary>Outer scroll that takes the drags going across this one's direction.</summary>
        public ScrollRect parentScroll;

        bool loading;
        bool routeToParent;
        Vector2 lastPosition;
        InfinityGridLayoutGroup _infinity;

        /// <summary>The recycling list on the content.</summary>
        public InfinityGridLayoutGroup infinity
        {
            get
            {
                if (_infinity == null)
                {
                    _infinity = content.GetComponent<InfinityGridLayoutGroup>();
                    if (_infinity == null)
                        _infinity = content.gameObject.AddComponent<InfinityGridLayoutGroup>();
                }
                return _infinity;
            }
        }

        /// <summary>The page asked for has arrived: reaching the end may ask again.</summary>
        public void EndLoadData()
        {
            loading = false;
        }

        /// <summary>Lays the content out again and scrolls to its end (the newest row).</summary>
        public void Reflush()
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(content);
            verticalNormalizedPosition = 0;
        }

        public override void OnBeginDrag(PointerEventData eventData)
        {
            Vector2 d = eventData.delta;
            routeToParent = parentScroll != null && (horizontal && !vertical ? Mathf.Abs(d.y) > Mathf.Abs(d.x) : Mathf.Abs(d.x) > Mathf.Abs(d.y));
            if (routeToParent)
                parentScroll.OnBeginDrag(eventData);
            else
                base.OnBeginDrag(eventData);
        }

        public override void OnDrag(PointerEventData eventData)
        {
            if (routeToParent)
                parentScroll.OnDrag(eventData);
            else
                base.OnDrag(eventData);
        }

        public override void OnEndDrag(PointerEventData eventData)
        {
            if (routeToParent)
            {
                routeToParent = false;
                parentScroll.OnEndDrag(eventData);
                return;
            }
            base.OnEndDrag(eventData);
            if (onEndEndDrag != null)
                onEndEndDrag(eventData);
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();
            if (content == null)
                return;
            if (CanTopClamped && vertical && content.anchoredPosition.y < 0)
                content.anchoredPosition = new Vector2(content.anchoredPosition.x, 0);
            Vector2 position = content.anchoredPosition;
            bool moved = position != lastPosition;
            lastPosition = position;
            if (moved && downFlushData && !loading && verticalNormalizedPosition <= 0.001f)
            {
                loading = true;
                if (onFlushData != null)
                    onFlushData();
            }
        }
    }
}
