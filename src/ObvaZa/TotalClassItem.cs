/*
 * Builds a button with a sprite and a shortened category name. A click opens the second-level view
 * for this item's data model.
 */
using BralaDor;
using UnityEngine;
using UnityEngine.UI;

namespace ObvaZa;

public class TotalClassItem : ViewItem
{
	private Sprite sprite;

	public TotalClassItem(Sprite sprite, DataModel data)
	{
		this.sprite = sprite;
		this.data = data;
	}

	protected override void Initialize(GameObject go)
	{
		base.Initialize(go);
		LayerTree layerTree = data.GetData<LayerTree>();
		ahp.GetComponent<Button>().onClick.AddListener(delegate
		{
			Controller.Call<Page>().ToTwoLevelView(this, data);
		});
		ahp.FindChild<Image>(string.Empty).sprite = sprite;
		// Drops the last character of name0, then removes every "建设". name0 must have at least one
		// character, or Remove gets -1 and throws.
		ahp.FindChild<Text>(string.Empty).text = layerTree.name0.Remove(layerTree.name0.Length - 1).Replace("建设", string.Empty);
	}
}
