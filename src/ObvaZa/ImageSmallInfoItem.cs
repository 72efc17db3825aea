/*
 * A compact variant of ImageInfoItem that reuses the same prefab by name and then strips out the
 * date and bottom bar.
 */
using BralaDor;
using UnityEngine;

namespace ObvaZa {
    public class ImageSmallInfoItem : ImageInfoItem, IAutomationField
    {
        public ImageSmallInfoItem(DataModel data) : base(data)
        {
            Name = "ImageInfoItem";
        }

        protected override void Initialize(GameObject go) {
            base.Initialize(go);

            // DestroyImmediate removes these at once, within the same Initialize call, before the
            // text area's layout is adjusted.
            GameObject.DestroyImmediate(Date.gameObject);
            GameObject.DestroyImmediate(Bottom.gameObject);
            // Setting offsetMin to zero stretches the text's parent down and left into the space
            // freed by the removed parts.
            InfoText.transform.parent.GetComponent<RectTransform>().offsetMin = Vector2.zero;
        }
    }
}
