using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BralaDor
{
    /// <summary>
    /// Dropdown whose opened list takes the height set by SetHeight, whose options can carry a
    /// badge (child "MSG"), and that raises onDropDown with the list each time it opens. It is used
    /// as a menu: picking the option already selected raises onValueChanged again.
    /// </summary>
    public class RabbitDropdown : Dropdown
    {
        [System.Serializable]
        public class DropDownEvent : UnityEvent<GameObject> { }

        public DropDownEvent onDropDown = new DropDownEvent();

        float height = -1;
        readonly HashSet<int> badges = new HashSet<int>();
        int itemCount;

        /// <summary>Height of the opened list.</summary>
        public void SetHeight(float height)
        {
            this.height = height;
        }

        /// <summary>Shows or hides the badge of option index in the opened list.</summary>
        public void SetMSG(int index, bool state)
        {
            if (state)
                badges.Add(index);
            else
                badges.Remove(index);
        }

        protected override GameObject CreateDropdownList(GameObject template)
        {
            GameObject list = base.CreateDropdownList(template);
            itemCount = 0;
            if (height >= 0)
            {
                RectTransform rt = list.GetComponent<RectTransform>();
                rt.sizeDelta = new Vector2(rt.sizeDelta.x, height);
            }
            onDropDown.Invoke(list);
            return list;
        }

        protected override DropdownItem CreateItem(DropdownItem itemTemplate)
        {
            DropdownItem item = base.CreateItem(itemTemplate);
            Transform msg = item.transform.Find("MSG");
            if (msg != null)
                msg.gameObject.SetActive(badges.Contains(itemCount));
            // A pick of the option already selected (its item tapped off and on again) raises
            // onValueChanged too, so a menu's entries can be picked again.
            int index = itemCount;
            bool tappedOff = false;
            item.toggle.onValueChanged.AddListener(on =>
            {
                if (!on)
                    tappedOff = true;
                else if (tappedOff && index == value)
                    onValueChanged.Invoke(index);
            });
            itemCount++;
            return item;
        }
    }
}
