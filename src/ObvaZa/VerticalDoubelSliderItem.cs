/*
 * Fills a pair of vertical sliders, one for a highest value and one for an equal value, scaled by
 * f1 and labelled with a class name. Test and Normal show the raw values. Mask shows each value as
 * a percentage of f1, with an explicit zero case.
 */
using System;
using BralaDor;
using UnityEngine;
using UnityEngine.UI;

namespace ObvaZa;

public class VerticalDoubelSliderItem : ViewItem
{
	[ViewField]
	private Text Label;

	[ViewField]
	private Slider HighestSlider;

	[ViewField]
	private Slider EqualSlider;

	[ViewField]
	private Text HighestTitle;

	[ViewField]
	private Text EqualTitle;

	private float heighvalue;

	private float equalvalue;

	private float f1;

	private string heighstr;

	private string equalstr;

	private string classname;

	private VerticalDoubelSliderType type;

	/// <summary>
	/// f1 is the full-scale value: each slider shows value / f1.
	/// </summary>
	public VerticalDoubelSliderItem(float heighvalue, float equalvalue, string classname, float f1, VerticalDoubelSliderType type)
	{
		this.heighvalue = heighvalue;
		this.equalvalue = equalvalue;
		this.classname = classname;
		this.f1 = f1;
		this.type = type;
	}

	protected override void Initialize(GameObject go)
	{
		base.Initialize(go);
		switch (type)
		{
		case VerticalDoubelSliderType.Test:
			gameObject.FindChild<Slider>("HighestSlider").value = heighvalue / f1;
			gameObject.FindChild<Slider>("EqualSlider").value = equalvalue / f1;
			Label.text = classname;
			// Rounds to one decimal, with halves going away from zero. For example, 87.25 shows as
			// "87.3".
			HighestTitle.text = Math.Round(heighvalue, 1, MidpointRounding.AwayFromZero).ToString();
			EqualTitle.text = Math.Round(equalvalue, 1, MidpointRounding.AwayFromZero).ToString();
			break;
		case VerticalDoubelSliderType.Normal:
			gameObject.FindChild<Slider>("HighestSlider").value = heighvalue / f1;
			gameObject.FindChild<Slider>("EqualSlider").value = equalvalue / f1;
			Label.text = classname;
			HighestTitle.text = Math.Round(heighvalue, 1, MidpointRounding.AwayFromZero).ToString();
			EqualTitle.text = Math.Round(equalvalue, 1, MidpointRounding.AwayFromZero).ToString();
			break;
		case VerticalDoubelSliderType.Mask:
			Label.text = classname;
			// Zero input or zero f1 gives an empty bar and "0", so f1 = 0 never reaches a
			// division.
			if (heighvalue == 0f || f1 == 0f)
			{
				gameObject.FindChild<Slider>("HighestSlider").value = 0f;
				HighestTitle.text = 0.ToString();
			}
			else
			{
				gameObject.FindChild<Slider>("HighestSlider").value = heighvalue / f1;
				// The label is a percentage. With heighvalue 45 and f1 60, the slider is 0.75 and
				// the label reads "75".
				HighestTitle.text = Math.Round(100f * heighvalue / f1, 1, MidpointRounding.AwayFromZero).ToString();
			}
			if (equalvalue == 0f || f1 == 0f)
			{
				gameObject.FindChild<Slider>("EqualSlider").value = 0f;
				EqualTitle.text = 0.ToString();
			}
			else
			{
				gameObject.FindChild<Slider>("EqualSlider").value = equalvalue / f1;
				EqualTitle.text = Math.Round(100f * equalvalue / f1, 1, MidpointRounding.AwayFromZero).ToString();
			}
			break;
		}
	}
}
