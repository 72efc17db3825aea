/*
 * Placeholder list row that writes the tip given at construction into the first Text of its view
 * when the row is initialized.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BralaDor
{
    /// <summary>Placeholder row of an empty list, showing a tip.</summary>
    public class NoDataItem : ViewItem
    {
        private readonly string tip;

        public NoDataItem(string tip)
        {
            this.tip = tip;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            Text label = go.GetComponentInChildren<Text>(true);
            // A view with no Text shows no tip.
            if (label != null)
                label.text = tip;
        }
    }
}
