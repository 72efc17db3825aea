/*
 * Shows a time picker as a panel that slides and fades in, and passes the picked DateTime to
 * onDateSelected after closing itself. The constructor sets DateControl.InitTime, and Initialize
 * wires up the background click and the picker callback. Show and Hide run opposite lerps that
 * move the panel between y -620 and 0, and Hide destroys the item when its lerp ends.
 */
using System;
using BralaDor;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ObvaZa;

public class TimePickerModal : ViewItem
{
	[ViewField]
	private RectTransform ViewPanel;

	[ViewField]
	private RectTransform Background;

	[ViewField]
	private TimePicker TimePicker;

	private DateTime initTime;

	public UnityAction<DateTime> onDateSelected;

	public TimePickerModal(DateTime initTime, DataModel data = null)
	{
		this.data = data;
		this.initTime = initTime;
		// Set in the constructor, before Initialize runs, so the picker can read the starting time
		// when it is built.
		DateControl.InitTime = initTime;
	}

	protected override void Initialize(GameObject go)
	{
		base.Initialize(go);
		ahp.SetActive(value: true);
		Background.GetComponent<Button>().onClick.AddListener(Hide);
		TimePicker.onDateSelected = delegate(DateTime dt)
		{
			// The modal starts closing before the caller's handler runs.
			Hide();
			if (onDateSelected != null)
			{
				onDateSelected(dt);
			}
		};
		// Starts fully transparent so that Show's fade begins from nothing.
		ahp.GetComponent<CanvasGroup>().alpha = 0f;
	}

	public override void Show()
	{
		base.Show();
		ahp.GetComponent<CanvasGroup>().interactable = false;
		RabbitUtility.PlayLerp(delegate(float value)
		{
			// The value runs from 0 to 1, so y moves from -620 up to 0. At 0.5 the panel sits at
			// -310. Input stays off until the end callback runs.
			float num = -620f * (1f - value) + 0f * value;
			ahp.GetComponent<CanvasGroup>().alpha = value;
			ViewPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, num);
		}, delegate
		{
			ahp.GetComponent<CanvasGroup>().interactable = true;
		}, 10f);
	}

	public override void Hide()
	{
		ahp.GetComponent<CanvasGroup>().interactable = false;
		RabbitUtility.PlayLerp(delegate(float value)
		{
			float num = -620f * value + 0f * (1f - value);
			ViewPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, num);
		}, delegate
		{
			Destroy();
		}, 10f);
	}
}
