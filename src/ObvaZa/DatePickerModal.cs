/*
 * Wraps a DatePicker in a modal that slides up from the bottom while fading in, seeds the shared
 * DateControl with a starting time, and closes on a background tap or once a date is picked,
 * forwarding that date through its own onDateSelected.
 */
using UnityEngine;
using BralaDor;
using UnityEngine.UI;
using System;

namespace ObvaZa
{
	public class DatePickerModal:ViewItem,IAutomationField
	{
		[ViewField]
		RectTransform ViewPanel;
		[ViewField]
		RectTransform Background;
		[ViewField]
		DatePicker DatePicker;
		DateTime initTime;
		public UnityEngine.Events.UnityAction<DateTime> onDateSelected;

		public DatePickerModal (DateTime initTime,DataModel data)
		{
			this.data = data;
			this.initTime = initTime;
			DateControl.InitTime = initTime;
		}

		protected override void Initialize (GameObject go)
		{
			base.Initialize (go);

			ahp.SetActive (true);

			Background.GetComponent<Button> ().onClick.AddListener (Hide);
			this.DatePicker.onDateSelected =delegate(DateTime dt) {
				Hide();
				if(onDateSelected!=null)
					onDateSelected(dt);
			};
			// Starts fully transparent so the fade in Show begins from invisible.
			ahp.GetComponent<CanvasGroup> ().alpha = 0;
		}

		/// <summary>显示与隐藏动画为屏幕下弹出</summary>
		public override void Show ()
		{
			base.Show ();
			// Input stays blocked until the lerp's completion callback re-enables it.
			ahp.GetComponent<CanvasGroup> ().interactable = false;
			RabbitUtility.PlayLerp (delegate(float value) {
				// value runs from 0 to 1, so move goes from -620 to 0; at 0.5 it is -310.
				float move=-620*(1-value)+(0)*value;
				
				ahp.GetComponent<CanvasGroup> ().alpha=value;
				ViewPanel.GetComponent<RectTransform>().anchoredPosition=new Vector2(0,move);
			},delegate {
				ahp.GetComponent<CanvasGroup>().interactable=true;
			},10f);
		}
		/// <summary>显示与隐藏动画为屏幕下弹出</summary>
		public override void Hide ()
		{
			ahp.GetComponent<CanvasGroup> ().interactable = false;
			RabbitUtility.PlayLerp (delegate(float value) {
				// Reverses the slide without fading; Destroy runs once the panel reaches -620.
				float move=-620*value+(0)*(1-value);
				ViewPanel.GetComponent<RectTransform>().anchoredPosition=new Vector2(0,move);
			},Destroy,10f);
		}
	}
}
