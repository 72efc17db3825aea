using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BralaDor
{
    /// <summary>
    /// Extension methods for finding, adding and clearing children, buttons and JSON text.
    /// </summary>
    public static class UnityUtility
    {
        #region 动画
        /// <summary>
        /// Plays stateName from its start and calls done once it has played to its end; with stop
        /// the animator is then switched off, so it stays on the clip's last frame.
        /// </summary>
        public static void PlayAndThenStop(this Animator anim, string stateName, UnityAction<Animator> done, bool stop)
        {
            anim.enabled = true;
            anim.Play(stateName, 0, 0);
            RabbitUtility.RunTime.StartCoroutine(WaitAnimation(anim, done, stop));
        }

        private static System.Collections.IEnumerator WaitAnimation(Animator anim, UnityAction<Animator> done, bool stop)
        {
            yield return null;
            while (anim && anim.GetCurrentAnimatorStateInfo(0).normalizedTime < 1)
            {
                yield return null;
            }
            if (!anim)
            {
                yield break;
            }
            if (stop)
            {
                anim.enabled = false;
            }
            if (done != null)
            {
                done(anim);
            }
        }
        #endregion

        #region 查找
        /// <summary>
        /// The T of the child at path (Transform.Find, e.g. "toggle/Text"); with an empty path the
        /// first T below the object, else on it. Null when the child is missing.
        /// </summary>
        public static T FindChild<T>(this Component component, string path = "")
        {
            return FindChild<T>(component.gameObject, path);
        }

        public static T FindChild<T>(this GameObject go, string path = "")
        {
            if (string.IsNullOrEmpty(path))
            {
                return FindSelf<T>(go);
            }
            Transform child = go.transform.Find(path);
            return child != null ? child.GetComponent<T>() : default(T);
        }

        /// <summary>
        /// The T of the nearest descendant named name at any depth; with an empty name the first T
        /// below the object, else on it. Null when no such child is found.
        /// </summary>
        public static T FindFree<T>(this Component component, string name = "")
        {
            return FindFree<T>(component.gameObject, name);
        }

        public static T FindFree<T>(this GameObject go, string name = "")
        {
            if (string.IsNullOrEmpty(name))
            {
                return FindSelf<T>(go);
            }
            Transform child = FindDeep(go.transform, name);
            return child != null ? child.GetComponent<T>() : default(T);
        }

        private static T FindSelf<T>(GameObject go)
        {
            foreach (Transform child in go.transform)
            {
                T found = child.GetComponentInChildren<T>(true);
                if (found != null)
                {
                    return found;
                }
            }
            // A blank placeholder has none yet; its GetComponent adds one.
            return go.GetComponent<T>();
        }

        /// <summary>
        /// Breadth first, so the shallowest match wins; then parent.Find(name), which on a blank
        /// placeholder makes the child.
        /// </summary>
        internal static Transform FindDeep(Transform parent, string name)
        {
            var queue = new Queue<Transform>();
            queue.Enqueue(parent);
            while (queue.Count > 0)
            {
                foreach (Transform child in queue.Dequeue())
                {
                    if (child.name == name)
                    {
                        return child;
                    }
                    queue.Enqueue(child);
                }
            }
            return parent.Find(name);
        }
        #endregion

        #region 节点
        /// <summary>
        /// Clones prefab under parent, keeping its name.
        /// </summary>
        public static GameObject AddChild(this Transform parent, GameObject prefab)
        {
            return RabbitUtility.AddChild(parent, prefab);
        }

        public static T AddChild<T>(this Transform parent, GameObject prefab) where T : Component
        {
            return RabbitUtility.AddChild<T>(parent, prefab);
        }

        /// <summary>
        /// Clones the prefab at a Resources path under parent and returns its T.
        /// </summary>
        public static T AddChild<T>(this Transform parent, string prefabPath) where T : Component
        {
            return RabbitUtility.AddChild<T>(parent, prefabPath);
        }

        /// <summary>
        /// Destroys the children at the end of the frame: the active ones, or all with
        /// includeInactive (hidden children are the templates items are cloned from).
        /// </summary>
        public static void Clear(this Transform parent, bool includeInactive = false)
        {
            foreach (Transform child in parent)
            {
                if (includeInactive || child.gameObject.activeSelf)
                {
                    Object.Destroy(child.gameObject);
                }
            }
        }

        /// <summary>
        /// Destroys at once the active children, or all with includeInactive.
        /// </summary>
        public static void ClearImmediate(this Transform parent, bool includeInactive = false)
        {
            ClearImmediate(parent, 0, includeInactive);
        }

        /// <summary>
        /// Like ClearImmediate, keeping the first start children.
        /// </summary>
        public static void ClearImmediate(this Transform parent, int start, bool includeInactive = false)
        {
            for (int i = parent.childCount - 1; i >= start; i--)
            {
                GameObject child = parent.GetChild(i).gameObject;
                if (includeInactive || child.activeSelf)
                {
                    Object.DestroyImmediate(child);
                }
            }
        }

        /// <summary>
        /// Destroys the object of transform at the end of the frame.
        /// </summary>
        public static void Destroy(this Transform transform)
        {
            Object.Destroy(transform.gameObject);
        }

        /// <summary>
        /// The object's UIEventListener, added on first use.
        /// </summary>
        public static UIEventListener UIListener(this GameObject go)
        {
            var listener = go.GetComponent<UIEventListener>();
            return listener != null ? listener : go.AddComponent<UIEventListener>();
        }

        public static void SetChildActive(this Transform parent, bool state)
        {
            foreach (Transform child in parent)
            {
                child.gameObject.SetActive(state);
            }
        }

        /// <summary>
        /// Anchors rect to its parent's corners, so it fills the parent.
        /// </summary>
        public static void ToAllAnchor(this RectTransform rect)
        {
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
        }
        #endregion

        #region 按钮
        /// <summary>
        /// Makes action, given the button, the button's only click listener.
        /// </summary>
        public static void SetClick(this Button button, UnityAction<Button> action)
        {
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => action(button));
        }

        /// <summary>
        /// Adds action, given the button, as a click listener for the first click only; the
        /// button's other listeners stay.
        /// </summary>
        public static void SetOneceClick(this Button button, UnityAction<Button> action)
        {
            UnityAction once = null;
            once = () =>
            {
                button.onClick.RemoveListener(once);
                action(button);
            };
            button.onClick.AddListener(once);
        }
        #endregion

        #region 文本
        /// <summary>
        /// The text's number; 0 for a text that is none (LoadSourceView reads an OtherInfo's sizes,
        /// which the server's sources do not carry).
        /// </summary>
        public static int ToInt(this string text)
        {
            int.TryParse(text, out int value);
            return value;
        }

        public static T ConvertJson<T>(this string json)
        {
            return RabbitJson.ConvertJson<T>(json);
        }

        public static string ToJson<T>(this T obj)
        {
            return RabbitJson.ToJson(obj);
        }
        #endregion
    }
}
