/*
 * Works like the date picker, except that OK reports the date together with the selected time read
 * from DateControl.
 */
using UnityEngine;
using BralaDor;
using UnityEngine.UI;
using System;

namespace ObvaZa
{
	public class TimePicker : MonoBehaviour,IAutomationField
	{
		[ViewField]
		private Transform NavTags;
		[ViewField]
		private Button OK;
		public  UnityEngine.Events.UnityAction<DateTime> onDateSelected;

		// Use this for initialization
		void Start ()
		{
			MonoUtility.AutomationField (this);
			DateControl.onDateTimeChanged += ResetDateTime;
			OK.onClick.AddListener(delegate {
				if(onDateSelected!=null)
					onDateSelected(GetDateTime());
			});
		}

		private void ResetDateTime ()
		{
			if (NavTags) {
				NavTags.GetChild(0).FindChild<Text>(string.Empty).text=DateControl.GetDateInfo();
				NavTags.GetChild(1).FindChild<Text>(string.Empty).text=DateControl.GetTimeInfo();
			}
		}
		private DateTime GetDateTime()
		{
			// Date and time text are joined by a space; unparseable text makes Convert.ToDateTime
			// throw FormatException.
			string dateStr = DateControl.GetDateInfo () + " " + DateControl.GetTimeInfo ();
			return Convert.ToDateTime (dateStr);
		}

	}
}
