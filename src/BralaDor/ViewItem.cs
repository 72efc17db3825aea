using UnityEngine;
using UnityEngine.Events;

namespace BralaDor
{
    /// <summary>
    /// A part built inside a view (row, table, modal, panel), named after its type unless Name is
    /// set.
    /// </summary>
    public class ViewItem : View
    {
        public bool IsShowed;

        /// <summary>
        /// Raised by items when their show animation ends.
        /// </summary>
        public UnityAction<ViewItem> onShowed;

        /// <summary>
        /// The item's own object, the whole card that a tap on the item reaches.
        /// </summary>
        protected GameObject MainButton
        {
            get { return ahp; }
        }

        /// <summary>
        /// Like Create, then calls callback after onCreate.
        /// </summary>
        public void Created(Transform parent, UnityAction callback)
        {
            RabbitUtility.RunTime.StartCoroutine(Build(parent, callback));
        }
    }
}
