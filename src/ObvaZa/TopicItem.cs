/*
 * Shows one question row with a selection toggle. A null info or an ID of 0 shows a placeholder
 * text and builds no content. Any other info creates a TopicContentItem in TopicContent. Toggling
 * the row reports the same info to add when it turns on, or to delete when it turns off.
 */
using System.Collections.Generic;
using BralaDor;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ObvaZa;

public class TopicItem : ViewItem
{
	[ViewField]
	private Text Text;

	[ViewField]
	private Text TipLabel;

	[ViewField]
	private RectTransform TopicContent;

	public UnityAction<AssessInfo> add;

	public UnityAction<AssessInfo> delete;

	private AssessInfo info;

	private List<TopicContentItem> tcis;

	private bool isOn;

	public TopicItem(AssessInfo info, bool isOn)
	{
		this.info = info;
		this.isOn = isOn;
	}

	protected override void Initialize(GameObject go)
	{
		base.Initialize(go);
		Debug.Log(info);
		if (info == null || info.ID == 0)
		{
			Text.text = "此知识点下暂无题目";
		}
		else
		{
			Text.text = info.Type;
			TopicContentItem item = new TopicContentItem(info, TopicItemType.Normal);
			item.Created(TopicContent, item.Show);
		}
		Toggle toggle = gameObject.FindChild<Toggle>("Toggle");
		// Set before the listener is added, so the initial state fires neither add nor delete.
		toggle.isOn = isOn;
		toggle.onValueChanged.AddListener(delegate(bool selected)
		{
			if (selected)
			{
				if (add != null)
				{
					add(info);
				}
			}
			else if (delete != null)
			{
				delete(info);
			}
		});
	}
}
