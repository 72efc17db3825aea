using UnityEngine;
using UnityEngine.UI;

namespace BralaDor
{
    /// <summary>
    /// One tag of a NavTags bar: a toggle, its label, and the panel it shows while selected.
    /// </summary>
    public class NavTagsItem : MonoBehaviour
    {
        /// <summary>Position in the bar's items, set by the bar.</summary>
        public int index;
        /// <summary>Shown while this tag is selected and hidden otherwise (may be null).</summary>
        public RectTransform Panel;
        /// <summary>Whatever the caller binds to the tag, such as the panel's view.</summary>
        public object data;
        internal NavTags owner;
        Toggle _toggle;

        public Toggle toggle
        {
            get
            {
                if (_toggle == null)
                    _toggle = GetComponent<Toggle>();
                return _toggle;
            }
        }

        /// <summary>Sets the label, the first Text under the tag.</summary>
        public void SetText(string text)
        {
            GetComponentInChildren<Text>(true).text = text;
        }

        public string GetText()
        {
            return GetComponentInChildren<Text>(true).text;
        }

        /// <summary>
        /// Selects the tag. The bar raises its change handler even when the tag was already on.
        /// </summary>
        public void Select()
        {
            if (toggle.isOn && owner != null)
                owner.Changed(this, true);
            else
                toggle.isOn = true;
        }
    }
}
