using BralaDor;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Top level of the teaching material outline; its sections are built under Items.
/// </summary>
public class Chapter : ViewItem, IAutomationField
{
	public Toggle toggle;

	public RectTransform Items;

	public Chapter(DataModel data)
	{
		this.data = data;
	}

	protected override void Initialize(GameObject go)
	{
		base.Initialize(go);

		toggle = ahp.FindFree<Toggle>("toggle");
		Items = ahp.FindFree<RectTransform>("Items");

		// Chapters under one container share its ToggleGroup, so at most one is open.
		toggle.group = ahp.transform.parent.GetComponent<ToggleGroup>();
	}
}
