using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BralaDor
{
    /// <summary>
    /// Pages a horizontal ScrollRect: each child of its content is a page one page-width wide and
    /// toggles[i] stands for page i. Turning a toggle on moves to its page; ending a drag snaps to
    /// the nearest page and turns its toggle on. After StartChange the pages advance every
    /// changeTime seconds.
    /// </summary>
    public class CenterOnChild : MonoBehaviour, IEndDragHandler
    {
        public List<Toggle> toggles = new List<Toggle>();
        /// <summary>Seconds between automatic page changes.</summary>
        public float changeTime = 5;

        ScrollRect scroll;
        float pageWidth = -1;
        int current = -1;
        bool autoChange;
        float timer;

        ScrollRect Scroll
        {
            get
            {
                if (scroll == null)
                    scroll = GetComponent<ScrollRect>();
                return scroll;
            }
        }

        RectTransform Content
        {
            get { return Scroll.content; }
        }

        float PageWidth
        {
            get
            {
                if (pageWidth <= 0)
                {
                    RectTransform view = Scroll.viewport != null ? Scroll.viewport : (RectTransform)transform;
                    pageWidth = view.rect.width;
                }
                return pageWidth;
            }
        }

        /// <summary>Sizes each page to the view.</summary>
        public void Resize()
        {
            RectTransform view = Scroll.viewport != null ? Scroll.viewport : (RectTransform)transform;
            ResizeWithSet(view.rect.height, view.rect.width);
        }

        /// <summary>Sizes each page to width by height.</summary>
        public void ResizeWithSet(float height, float width)
        {
            pageWidth = width;
            foreach (Transform child in Content)
            {
                RectTransform rt = (RectTransform)child;
                rt.sizeDelta = new Vector2(width, height);
                LayoutElement le = rt.GetComponent<LayoutElement>();
                if (le != null)
                {
                    le.preferredWidth = width;
                    le.preferredHeight = height;
                }
            }
        }

        /// <summary>Places the pages side by side at the page width.</summary>
        public void FlushChild()
        {
            FlushChildWithSet(0, PageWidth);
        }

        /// <summary>Places the pages side by side, width apart, at the given height from the top.</summary>
        public void FlushChildWithSet(float y, float width)
        {
            pageWidth = width;
            int i = 0;
            foreach (Transform child in Content)
            {
                RectTransform rt = (RectTransform)child;
                rt.anchorMin = rt.anchorMax = new Vector2(0, 1);
                rt.pivot = new Vector2(0, 1);
                rt.anchoredPosition = new Vector2(i * width, -y);
                i++;
            }
            Content.sizeDelta = new Vector2(i * width, Content.sizeDelta.y);
            current = -1;
        }

        /// <summary>Goes to page index and turns its toggle on.</summary>
        public void Set(int index)
        {
            SelectPage(index);
        }

        /// <summary>Starts advancing one page every changeTime seconds.</summary>
        public void StartChange()
        {
            autoChange = true;
            timer = 0;
        }

        void Update()
        {
            if (Scroll == null || Content == null)
                return;
            // A toggle turned on that is not the current page's becomes the page; the others go off.
            for (int i = 0; i < toggles.Count; i++)
            {
                if (toggles[i] != null && toggles[i].isOn && i != current)
                {
                    SelectPage(i);
                    break;
                }
            }
            if (autoChange && toggles.Count > 0)
            {
                timer += Time.deltaTime;
                if (timer >= changeTime)
                {
                    timer = 0;
                    SelectPage((current + 1) % toggles.Count);
                }
            }
        }

        void MoveTo(int page)
        {
            current = page;
            Scroll.StopMovement();
            Content.anchoredPosition = new Vector2(-page * PageWidth, Content.anchoredPosition.y);
        }

        void SelectPage(int page)
        {
            for (int i = 0; i < toggles.Count; i++)
            {
                if (i != page && toggles[i].isOn)
                    toggles[i].isOn = false;
            }
            toggles[page].isOn = true;
            MoveTo(page);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (toggles.Count == 0)
                return;
            int page = Mathf.Clamp(Mathf.RoundToInt(-Content.anchoredPosition.x / PageWidth), 0, toggles.Count - 1);
            SelectPage(page);
            timer = 0;
        }
    }
}
