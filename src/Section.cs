/*
 * Builds one top-level section of a layered list: it finds its "toggle" and "Items" children and
 * joins the toggle to the parent's ToggleGroup.
 */
using BralaDor;
using RabbitSQLite;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// 分层架构
/// </summary>
public class Section : ViewItem,IAutomationField
{// 一级

	#region 视图
	public Toggle toggle;

	public RectTransform Items;
	#endregion

	public Section(ViewItem parentItem, DataModel data)
	{
		this.data = data;
	}

	protected override void Initialize(GameObject go)
	{
		base.Initialize(go);

		toggle = ahp.FindFree<Toggle>("toggle");
		Items = ahp.FindFree<RectTransform>("Items");

		// Sharing the parent's ToggleGroup makes the toggles of sibling sections act as one group,
		// so switching one on switches the others off.
		toggle.group = ahp.transform.parent.GetComponent<ToggleGroup>();
	}

	public override void Show()
	{
		base.Show();

	}

}
