using UnityEngine;
using UnityEngine.Events;

namespace ObvaZa
{
    /// <summary>
    /// The device side: the Android back key and the photo picker. Made on first use, on a hidden
    /// object that outlives scene loads.
    /// </summary>
    public class DevMger : MonoBehaviour
    {
        private static DevMger instance;

        public static DevMger ins
        {
            get
            {
                if (instance == null)
                {
                    GameObject go = new GameObject("DevMger");
                    go.hideFlags = HideFlags.HideInHierarchy;
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<DevMger>();
                }
                return instance;
            }
        }

        /// <summary>
        /// Runs when the back key (Escape) is pressed.
        /// </summary>
        public UnityAction OnAndroidBack;

        UnityAction<string> onPhoto;

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape) && OnAndroidBack != null)
                OnAndroidBack();
        }

        /// <summary>
        /// Opens the device gallery; callback gets the picked file's path, or an empty one when the
        /// user cancels. The gallery answers through OnPhotoPicked.
        /// </summary>
        public void OpenPhoto(UnityAction<string> callback)
        {
            onPhoto = callback;
        }

        /// <summary>
        /// The gallery's answer: the picked path, empty when cancelled. False when no gallery was open.
        /// </summary>
        public bool OnPhotoPicked(string path)
        {
            UnityAction<string> callback = onPhoto;
            onPhoto = null;
            if (callback != null)
                callback(path);
            return callback != null;
        }
    }
}
