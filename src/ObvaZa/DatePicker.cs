/*
 * Shows the shared DateControl's date and time in two tag labels and, when OK is clicked, reports
 * the chosen day at midnight through onDateSelected.
 */
using UnityEngine;
using BralaDor;
using UnityEngine.UI;
using System;

namespace ObvaZa
{
	public class DatePicker : MonoBehaviour,IAutomationField
	{
		[ViewField]
		private Transform NavTags;
		[ViewField]
		private Button OK;
		public UnityEngine.Events.UnityAction<DateTime> onDateSelected;

		// Use this for initialization
		void Start ()
		{
			MonoUtility.AutomationField (this);
			// Labels refresh only when DateControl raises onDateTimeChanged.
			DateControl.onDateTimeChanged += ResetDateTime;
			OK.onClick.AddListener (delegate {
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
			// Appending " 00:00" drops the selected time of day; unparseable text makes
			// Convert.ToDateTime throw FormatException.
			string dateStr = DateControl.GetDateInfo () + " 00:00";
			return Convert.ToDateTime (dateStr);
		}
	}
}
