/*
 * Starts EasyAR once from Awake by passing Key to ARBuilder and building the AR setup. It also
 * forwards application pause, resume and quit to Engine. AddAction subscribes the public action to
 * ARBuilder's action event.
 */
using System;
using UnityEngine;

namespace EasyAR
{
    [AddComponentMenu ("EasyAR/Private/EasyAR Behaviour", 2)]
    public class EasyARBehaviour : MonoBehaviour
    {
        [TextArea (1, 10)]
        public string Key;
        bool initialized = false;
        // Use this for initialization
        protected virtual void Awake ()
        {
            Initialize ();
        }

        protected virtual void OnApplicationPause (bool pause)
        {
            if (pause) {
                Engine.Pause ();
            } else {
                Engine.Resume ();
            }
        }

        protected virtual void OnApplicationQuit ()
        {
            Engine.OnApplicationQuit ();
        }

        public void Initialize ()
        {
            // The flag makes repeat calls do nothing, so Awake and any manual call build only
            // once. It is set before the build, so a failed build is only logged, never retried.
            if (initialized) {
                return;
            }
            initialized = true;
            ARBuilder.Instance.InitializeEasyAR (Key);
            if (!ARBuilder.Instance.EasyBuild ()) {
                Debug.LogError ("fail to build AR");
            }
        }
        public Action action;
        public void AddAction ()
        {
            // Each call adds the same delegate again, so calling twice subscribes it twice.
            if (action != null) {
                ARBuilder.Instance.action += action;
            }
        }
    }
}
