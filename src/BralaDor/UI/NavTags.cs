using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BralaDor
{
    /// <summary>
    /// A tab bar. Its items are the NavTagsItems of its children in order (or what a caller sets);
    /// selecting one turns the others off, shows its Panel, hides theirs and raises the handler given
    /// to ForeachChange with it.
    /// </summary>
    public class NavTags : MonoBehaviour
    {
        NavTagsItem[] _items;
        UnityAction<NavTagsItem> change;
        readonly HashSet<NavTagsItem> bound = new HashSet<NavTagsItem>();

        public NavTagsItem[] items
        {
            get
            {
                if (_items == null || _items.Length == 0)
                {
                    List<NavTagsItem> found = new List<NavTagsItem>();
                    foreach (Transform child in transform)
                    {
                        NavTagsItem item = child.GetComponent<NavTagsItem>();
                        if (item == null)
                            item = child.gameObject.AddComponent<NavTagsItem>();
                        found.Add(item);
                    }
                    _items = found.ToArray();
                    Bind();
                }
                return _items;
            }
            set
            {
                _items = value;
                Bind();
            }
        }

        void Bind()
        {
            // One tag stays on: tapping the selected tag does not switch it off.
            ToggleGroup group = GetComponent<ToggleGroup>() ?? gameObject.AddComponent<ToggleGroup>();
            for (int i = 0; i < _items.Length; i++)
            {
                NavTagsItem item = _items[i];
                item.index = i;
                item.owner = this;
                item.toggle.group = group;
                if (bound.Add(item))
                    item.toggle.onValueChanged.AddListener(on => Changed(item, on));
            }
        }

        internal void Changed(NavTagsItem item, bool on)
        {
            if (!on)
            {
                if (item.Panel != null)
                    item.Panel.gameObject.SetActive(false);
                return;
            }
            foreach (NavTagsItem other in items)
            {
                if (other != item && other.toggle.isOn)
                    other.toggle.isOn = false;
            }
            if (item.Panel != null)
                item.Panel.gameObject.SetActive(true);
            if (change != null)
                change(item);
        }

        /// <summary>
        /// Sets the handler raised when a tag is selected, replacing any earlier one. With invoke
        /// true it is raised at once for the selected tag (the first tag is selected if none is).
        /// </summary>
        public void ForeachChange(UnityAction<NavTagsItem> action, bool invoke = false)
        {
            change = action;
            NavTagsItem[] all = items;
            if (!invoke || all.Length == 0)
                return;
            NavTagsItem active = ActiveItem();
            (active ?? all[0]).Select();
        }

        /// <summary>The selected tag, or null.</summary>
        public NavTagsItem ActiveItem()
        {
            foreach (NavTagsItem item in items)
            {
                if (item.toggle.isOn)
                    return item;
            }
            return null;
        }

        /// <summary>The first tag that is not hidden, or null.</summary>
        public NavTagsItem GetFirstItem()
        {
            foreach (NavTagsItem item in items)
            {
                if (item.gameObject.activeSelf)
                    return item;
            }
            return null;
        }

        public void SetItemsInteractable(bool interactable)
        {
            foreach (NavTagsItem item in items)
                item.toggle.interactable = interactable;
        }
    }
}
