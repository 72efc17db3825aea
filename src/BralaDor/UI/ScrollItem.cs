using UnityEngine;
using UnityEngine.Events;

namespace BralaDor
{
    /// <summary>
    /// Marks a row of a ScrollVerticalGroup. Update is called with true when the row comes into
    /// view and false when it leaves, with the row's ID and its RectTransform.
    /// </summary>
    public class ScrollItem : MonoBehaviour
    {
        public int ID;
        public UnityAction<bool, int, RectTransform> Update;
        /// <summary>Last state passed to Update; null before the first.</summary>
        internal bool? visible;
    }
}
