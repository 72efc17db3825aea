using UnityEngine;
using UnityEngine.Events;

namespace BralaDor
{
    /// <summary>
    /// Companion of a UniWebView on the same object: keeps the web view's frame on rect, raises
    /// PageFinished when a page has loaded and action when the page sends a message.
    /// </summary>
    public class SuperWebView : MonoBehaviour
    {
        /// <summary>The area the web view covers.</summary>
        public RectTransform rect;
        public event UnityAction action;
        public event UnityAction PageFinished;

        UniWebView web;

        void Start()
        {
            web = GetComponent<UniWebView>();
            web.OnPageFinished += (view, statusCode, url) =>
            {
                if (PageFinished != null)
                    PageFinished();
            };
            web.OnMessageReceived += (view, message) =>
            {
                if (action != null)
                    action();
            };
        }

        void Update()
        {
            if (web != null && rect != null && web.ReferenceRectTransform != rect)
                web.ReferenceRectTransform = rect;
        }
    }
}
