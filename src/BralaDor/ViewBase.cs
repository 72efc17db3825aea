using UnityEngine;

namespace BralaDor
{
    /// <summary>
    /// Root of every screen, item and screen part: an object built under a parent, set up from its
    /// GameObject, then shown, hidden or destroyed.
    /// </summary>
    public abstract class ViewBase
    {
        /// <summary>
        /// Builds the object under parent and sets it up.
        /// </summary>
        public abstract void Create(Transform parent = null);

        /// <summary>
        /// Sets the object up from its GameObject.
        /// </summary>
        protected abstract void Initialize(GameObject go);

        public abstract void Show();

        public abstract void Hide();

        public abstract void Destroy();
    }
}
