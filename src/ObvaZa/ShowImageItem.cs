/*
 * Caches the ImageFitter on the item's object when it is initialized and, on each Show, loads the
 * "AngleRebar" sprite from Resources into the item's Image.
 */
using BralaDor;
using UnityEngine;
using UnityEngine.UI;

namespace ObvaZa
{
	public class ShowImageItem : ViewItem, IAutomationField
	{

		public ImageFitter ImageItem;

		public ShowImageItem()
		{
		}

		protected override void Initialize(GameObject go)
		{
			base.Initialize(go);

			ImageItem = ahp.GetComponent<ImageFitter>();
		}

		public override void Show()
		{
			base.Show();

			// Resources.Load returns null when no sprite has that name, which leaves the Image
			// without a sprite.
			rectTransform.GetComponent<Image>().sprite = Resources.Load<Sprite>("AngleRebar");
		}
	}

}
