/*
 * Lists the entries of datas that contain the typed text as buttons under the child List. Update
 * does the setup once, on its first frame: it finds List, hides its first child as a template and
 * hooks ShowMatches to text changes. ShowMatches rebuilds the rows from scratch on each change.
 * Pick puts the chosen entry in the box without raising onValueChanged, hides the list and raises
 * onItemSelect.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BralaDor
{
    /// <summary>
    /// Search box: as text is typed, the entries of datas that contain it are listed as buttons
    /// under the child "List" (named after the entry, cloned from the list's first child when it
    /// has one); pressing one puts it in the box and raises onItemSelect with it.
    /// </summary>
    public class SearchInputField : InputField
    {
        [System.Serializable]
        public class ItemSelectEvent : UnityEvent<string> { }

        public List<string> datas = new List<string>();
        public ItemSelectEvent onItemSelect = new ItemSelectEvent();

        RectTransform list;
        GameObject template;
        bool listening;

        public string GetText()
        {
            return text;
        }

        void Update()
        {
            // Setup happens once; later frames return here.
            if (listening)
                return;
            listening = true;
            list = transform.Find("List") as RectTransform;
            if (list != null && list.childCount > 0)
            {
                template = list.GetChild(0).gameObject;
                template.SetActive(false);
            }
            onValueChanged.AddListener(ShowMatches);
            ShowMatches(text);
        }

        void ShowMatches(string value)
        {
            if (list == null)
                return;
            // Destroys from the last child back so the indices stay valid; the hidden template is
            // kept.
            for (int i = list.childCount - 1; i >= 0; i--)
            {
                GameObject child = list.GetChild(i).gameObject;
                if (child != template)
                    DestroyImmediate(child);
            }
            bool any = false;
            // Empty text matches nothing, so the list ends up hidden.
            if (!string.IsNullOrEmpty(value))
            {
                foreach (string data in datas)
                {
                    // Contains is ordinal and case-sensitive: "ab" matches "cab" but not "AB".
                    if (data == null || !data.Contains(value))
                        continue;
                    any = true;
                    // Without a template, a bare row gets only a RectTransform and a Button, so it
                    // has no Text to show a label.
                    GameObject row = template != null ? Instantiate(template, list) : new GameObject(data, typeof(RectTransform), typeof(Button));
                    row.transform.SetParent(list, false);
                    row.name = data;
                    row.SetActive(true);
                    Text label = row.GetComponentInChildren<Text>(true);
                    if (label != null)
                        label.text = data;
                    Button button = row.GetComponent<Button>();
                    if (button == null)
                        button = row.AddComponent<Button>();
                    // Each button's closure gets its own copy of the entry.
                    string entry = data;
                    button.onClick.AddListener(() => Pick(entry));
                }
            }
            list.gameObject.SetActive(any);
        }

        void Pick(string entry)
        {
            // Setting the text without notify keeps ShowMatches from running and reopening the
            // list.
            SetTextWithoutNotify(entry);
            list.gameObject.SetActive(false);
            onItemSelect.Invoke(entry);
        }
    }
}
