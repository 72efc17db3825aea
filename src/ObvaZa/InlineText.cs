/*
 * Strips the link markup from assigned text and records where each link's Name lands in the shown
 * string. A tap is turned into a character index, which is then looked up in those recorded
 * ranges. The hrefs list is filled only by the text setter, so links exist only for text assigned
 * through it.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ObvaZa
{
    /// <summary>
    /// Text with links: each "[-ID#Name]" in the text set is shown as Name, and a tap on a Name
    /// raises OnHrefClick with that Name and ID. The line is taken as evenly spaced characters
    /// across the rect to find the tapped one.
    /// </summary>
    public class InlineText : Text, IPointerClickHandler
    {
        [System.Serializable]
        public class HrefClickEvent : UnityEvent<string, int> { }

        public HrefClickEvent OnHrefClick = new HrefClickEvent();

        static readonly Regex HrefRegex = new Regex(@"\[-(\d+)#(.+?)\]");

        class Href
        {
            public int start;
            public int end;
            public string name;
            public int id;
        }

        readonly List<Href> hrefs = new List<Href>();

        public override string text
        {
            get { return base.text; }
            set
            {
                // Offsets are into the shown text, not the raw one: "a[-7#Bo]c" shows "aBoc" with
                // a link from 1 up to 3 and id 7.
                hrefs.Clear();
                string shown = string.Empty;
                int last = 0;
                foreach (Match m in HrefRegex.Matches(value ?? string.Empty))
                {
                    shown += value.Substring(last, m.Index - last);
                    Href href = new Href { start = shown.Length, name = m.Groups[2].Value, id = int.Parse(m.Groups[1].Value) };
                    shown += href.name;
                    href.end = shown.Length;
                    hrefs.Add(href);
                    last = m.Index + m.Length;
                }
                // A null value gives an empty shown text and no links.
                if (value != null)
                    shown += value.Substring(last);
                base.text = shown;
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            string shown = base.text;
            if (string.IsNullOrEmpty(shown))
                return;
            Vector2 local;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, eventData.position, eventData.pressEventCamera, out local);
            Rect r = rectTransform.rect;
            // E.g. rect xMin -50, width 100, a tap at local x 0 on "aBoc" gives 50/100*4 = 2,
            // inside the link 1..3; the clamp keeps taps at either edge on a real character.
            int index = Mathf.Clamp(Mathf.FloorToInt((local.x - r.xMin) / r.width * shown.Length), 0, shown.Length - 1);
            foreach (Href href in hrefs)
            {
                if (index >= href.start && index < href.end)
                {
                    OnHrefClick.Invoke(href.name, href.id);
                    return;
                }
            }
        }
    }
}
