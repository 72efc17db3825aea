/*
 * Edits one row of a question-type breakdown: a single- or multiple-choice dropdown, a count field
 * and a score field. TypeNum shows the available total as "/N", and the count field is checked
 * against it. Edits update Amount and Score, then call changeValue so the owner can recompute
 * totals. Destroy calls changeValue and then Delete, so the owner updates after the row is
 * removed.
 */
using System.Collections.Generic;
using System.Linq;
using BralaDor;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ObvaZa;

public class TypeItem : ViewItem
{
	[ViewField]
	private Dropdown Type;

	[ViewField]
	private InputField Single;

	[ViewField]
	private InputField SingleScore;

	[ViewField]
	private Text SingleText;

	[ViewField]
	private Text TypeNum;

	[ViewField]
	private Button TypeDelete;

	private Dictionary<int, List<TopicInfo>> dicTopic;

	private List<LayerTree> _layerTree;

	public Text typeNum;

	public Text AmountText;

	public Text ScoreText;

	private List<TopicInfo> topics = new List<TopicInfo>();

	public UnityAction<int> callBack;

	public UnityAction changeValue;

	public UnityAction Delete;

	public int Amount;

	public float Score;

	public int value;

	public TypeItem(Dictionary<int, List<TopicInfo>> dicTopic, List<LayerTree> _layerTree, List<TopicInfo> topics)
	{
		this.dicTopic = dicTopic;
		this._layerTree = _layerTree;
		this.topics = topics;
		// Marks the row as not cacheable, so each TypeItem gets its own view object.
		DontCache = true;
	}

	private void CheckAmount()
	{
		// typeNum.text has the form "/N", and removing the slash leaves N to parse. If Amount is
		// above N, the field is reset to "0", and its change handler then sets Amount to 0.
		if (Amount > int.Parse(typeNum.text.Replace("/", string.Empty)))
		{
			Single.text = 0.ToString();
		}
	}

	protected override void Initialize(GameObject go)
	{
		base.Initialize(go);
		typeNum = TypeNum;
		AmountText = Single.FindChild<Text>("Text");
		ScoreText = SingleScore.FindChild<Text>("Text");
		Dropdown.OptionData data = new Dropdown.OptionData("单选");
		Type.options.Add(data);
		Dropdown.OptionData data2 = new Dropdown.OptionData("多选");
		Type.options.Add(data2);
		Type.RefreshShownValue();
		// Type values are 1-based: dropdown index 0 maps to 1 and index 1 maps to 2. callBack
		// receives this value.
		value = 1;
		Type.onValueChanged.AddListener(delegate(int index)
		{
			switch (index)
			{
			case 0:
				Debug.LogError(value);
				value = index + 1;
				SingleText.text = "单选";
				if (callBack != null)
				{
					callBack(index + 1);
				}
				CheckAmount();
				break;
			case 1:
				Debug.LogError(value);
				value = index + 1;
				SingleText.text = "多选";
				if (callBack != null)
				{
					callBack(index + 1);
				}
				CheckAmount();
				break;
			}
		});
		TypeDelete.onClick.AddListener(delegate
		{
			Destroy();
		});
		Single.onValueChanged.AddListener(delegate(string s)
		{
			if (string.IsNullOrEmpty(s))
			{
				Amount = 0;
			}
			else
			{
				Amount = int.Parse(s);
			}
			// A count above the limit shows a notice and skips changeValue, so totals keep their
			// previous value. Non-numeric text makes int.Parse throw.
			if (Amount <= int.Parse(typeNum.text.Replace("/", string.Empty)))
			{
				changeValue();
			}
			else
			{
				ModalUtility.Nonmodal("超出范围！！！请重新进行输入！！！");
			}
		});
		SingleScore.onValueChanged.AddListener(delegate(string s)
		{
			if (string.IsNullOrEmpty(s))
			{
				Score = 0f;
			}
			else
			{
				Score = float.Parse(s);
			}
			changeValue();
		});
		Refresh();
	}

	public override void Destroy()
	{
		base.Destroy();
		if (changeValue != null)
		{
			changeValue();
		}
		if (Delete != null)
		{
			Delete();
		}
	}

	private void Refresh()
	{
		Type.RefreshShownValue();
		SingleText.text = "单选";
		// Type.value is 0 at first, so the limit starts as the count for type 1.
		SetTypeNum(_layerTree, Type.value + 1);
	}

	public void RefreshItem(List<TopicInfo> ExamRand)
	{
		// Counts only the topics whose TypeID matches the selected type. For example, with 5
		// topics of type 2, the label shows "/5".
		IEnumerable<TopicInfo> enumerable = from x in ExamRand
			where x.TypeID == Type.value + 1
			select x;
		Single.FindChild<Text>("TypeNum").text = "/" + enumerable.Count();
	}

	private void SetTypeNum(List<LayerTree> layerTree, int value)
	{
		List<TopicInfo> list = new List<TopicInfo>();
		int num = 0;
		foreach (LayerTree item in layerTree)
		{
			// Layer-tree nodes whose id1 has no entry in dicTopic add nothing.
			if (dicTopic.ContainsKey(item.id1))
			{
				// With no lore list, the node's own topics are filtered by type. With a lore list,
				// every topic in that lore from the shared list is added, whatever its type.
				if (item.loreLst == null)
				{
					foreach (TopicInfo item2 in dicTopic[item.id1])
					{
						if (item2.TypeID == value)
						{
							num++;
							list.Add(item2);
						}
					}
					continue;
				}
				foreach (int lore in item.loreLst)
				{
					IEnumerable<TopicInfo> collection = from x in topics
						where x.LoreID == lore
						select x;
					list.AddRange(collection.ToList());
				}
			}
		}
		Debug.Log(list);
		Single.FindChild<Text>("TypeNum").text = "/" + list.Count;
	}
}
