using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace BralaDor
{
    /// <summary>
    /// Base of the route and page controllers: one shared instance per type, and the web calls
    /// they make, sent through Require.
    /// </summary>
    public class Controller
    {
        private static readonly Dictionary<Type, Controller> controllers = new Dictionary<Type, Controller>();

        /// <summary>
        /// The one instance of T, made on first call.
        /// </summary>
        public static T Call<T>() where T : Controller
        {
            Controller controller;
            if (!controllers.TryGetValue(typeof(T), out controller))
            {
                controller = (T)Activator.CreateInstance(typeof(T), true);
                controllers.Add(typeof(T), controller);
            }
            return (T)controller;
        }

        /// <summary>
        /// GET; with check the answer is cached by the server's Rabbit-MD5 header (see
        /// Require.WebGet).
        /// </summary>
        protected void WebGet(string url, UnityAction<string> callback, UnityAction<string> errorback = null, UnityAction<bool> change = null, bool check = true)
        {
            Require.WebGet(url, callback, errorback, change, check);
        }

        protected void WebPost(string url, NameValueCollection values, UnityAction<string> callback)
        {
            Require.WebPost(url, values, callback);
        }

        protected void WebUpload(string url, WWWForm form, UnityAction<string> callback)
        {
            Require.WebUpload(url, form, callback);
        }

        protected void WebUpload(string url, List<IMultipartFormSection> form, UnityAction<string> callback)
        {
            Require.WebUpload(url, form, callback);
        }
    }
}
