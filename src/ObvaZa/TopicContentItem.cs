/*
 * Renders one question as a title plus one toggle per option, all cloned from a hidden template
 * child and placed in the parent's ToggleGroup. Option labels get a letter prefix from
 * NunberToChar. Teachers see the options with Answer equal to 1 in the template's own colour, and
 * every other label is turned black.
 */
using System.Text;
using BralaDor;
using UnityEngine;
using UnityEngine.UI;

namespace ObvaZa;

public class TopicContentItem : ViewItem
{
	[ViewField]
	private RectTransform options;

	[ViewField]
	private Text title;

	private AssessInfo info;

	private TopicItemType type;

	public TopicContentItem(AssessInfo info, TopicItemType type)
	{
		this.info = info;
		this.type = type;
	}

	protected override void Initialize(GameObject go)
	{
		base.Initialize(go);
		if (type == TopicItemType.Normal)
		{
			title.text = info.Tid + ". " + info.Subject;
		}
		else
		{
			// Non-normal items put the type and score on a first line, then the numbered subject
			// on the next line.
			title.text = info.Type + "(" + info.Score + "分):\n" + info.Tid + ". " + info.Subject;
		}
		// The first child is the template. It stays inactive so that only the clones show.
		GameObject gameObject = options.GetChild(0).gameObject;
		gameObject.SetActive(value: false);
		foreach (Option item in info.Array)
		{
			GameObject gameObject2 = RabbitUtility.AddChild(options, gameObject);
			gameObject2.SetActive(value: true);
			gameObject2.GetComponent<Toggle>().group = gameObject2.transform.parent.GetComponent<ToggleGroup>();
			if (UserMger.Ins.User.IdentityType == IdentityType.Teacher)
			{
				if (item.Answer != 1)
				{
					gameObject2.FindChild<Text>("Label").color = Color.black;
				}
			}
			else
			{
				gameObject2.FindChild<Text>("Label").color = Color.black;
			}
			// Number is zero-based, so Number 0 becomes "A" and Number 2 becomes "C".
			gameObject2.FindChild<Text>("Label").text = NunberToChar(item.Number + 1) + "." + item.Options;
		}
	}

	private string NunberToChar(int number)
	{
		if (1 <= number && 36 >= number)
		{
			// Adds 64 to reach ASCII codes, so 1 gives 65 ('A') and 26 gives 90 ('Z'). Values from
			// 27 to 36 give the characters that follow 'Z'.
			int index = number + 64;
			ASCIIEncoding aSCIIEncoding = new ASCIIEncoding();
			byte[] bytes = new byte[1] { (byte)index };
			return aSCIIEncoding.GetString(bytes);
		}
		// Numbers outside 1 to 36 get this fixed message instead of a letter.
		return "数字不在转换范围内";
	}
}
