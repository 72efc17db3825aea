using UnityEngine;
using UnityEngine.UI;

namespace BralaDor
{
    /// <summary>
    /// A collapsible item: the child "toggle" opens and closes it, and the child "Items" (its
    /// content) shows only while it is open. The item's LayoutElement height follows.
    /// </summary>
    public class Collapse : MonoBehaviour
    {
        /// <summary>The children shown while open.</summary>
        public RectTransform content;
        Toggle toggle;
        float closedHeight = -1;

        void Awake()
        {
            Transform items = transform.Find("Items");
            if (items != null)
                content = items as RectTransform;
            Transform t = transform.Find("toggle");
            toggle = t != null ? t.GetComponent<Toggle>() : null;
            if (toggle != null)
            {
                toggle.onValueChanged.AddListener(SetOpen);
                SetOpen(toggle.isOn);
            }
        }

        void SetOpen(bool open)
        {
            if (content != null)
                content.gameObject.SetActive(open);
            ResetPreferredHeight();
        }

        /// <summary>
        /// Sets the item's preferred height to the toggle's height, plus the content's while open.
        /// </summary>
        public void ResetPreferredHeight()
        {
            LayoutElement le = GetComponent<LayoutElement>();
            if (le == null)
                le = gameObject.AddComponent<LayoutElement>();
            if (closedHeight < 0)
                closedHeight = toggle != null ? ((RectTransform)toggle.transform).rect.height : ((RectTransform)transform).rect.height;
            float height = closedHeight;
            if (content != null && content.gameObject.activeSelf)
                height += LayoutUtility.GetPreferredHeight(content);
            le.preferredHeight = height;
        }
    }
}
