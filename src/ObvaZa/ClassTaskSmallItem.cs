/*
 * Small clickable task tile built from a colon-separated title string, a sprite and a click
 * action.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using BralaDor;

namespace ObvaZa
{
    public class ClassTaskSmallItem : ViewItem, IAutomationField
    {
        [ViewField]
        Image Image;
        private Func<object> p;
        [ViewField]
        Text Title, Content;
        string title;
        UnityAction action;
        Sprite sprite;
        public ClassTaskSmallItem(string title, Sprite sprite, UnityAction action)
        {
            this.title = title;
            this.action = action;
            this.sprite = sprite;
        }
        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            // title needs at least two colons: "A:B:C" gives Title "A" and Content "BC", and any
            // parts after the third are dropped.
            string[] strs = title.Split(':');
            Title.text = strs[0];
            Content.text = strs[1] + strs[2];
            Debug.Log(data);
            gameObject.GetComponent<Button>().onClick.AddListener(action);
            Image.sprite = sprite;
            // Resizes the image to the sprite's own pixel size.
            Image.SetNativeSize();
        }
    }
}
