/*
 * Shows a modal with a label and a dropdown built from a list of strings. The confirm button
 * reports the chosen option's index as a string and then runs sureAction. The cancel button closes
 * the modal and then runs cancelAction.
 */
using System.Collections.Generic;
using BralaDor;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ObvaZa
{
	public class SelectModal : Modal, IAutomationField
	{
		#region 视图
		[ViewField]
		private Button cancel;

		[ViewField]
		private Text Label;

		[ViewField]
		private InputField InputField;

		[ViewField]
		private Dropdown Dropdown;
		#endregion

		private string label;

		private List<string> datas;

		#region 事件
		public UnityAction<string> callback;

		public UnityAction sureAction;

		public UnityAction cancelAction;
		#endregion

		public SelectModal(string label,List<string> datas) : base(string.Empty)
		{
			this.label = label;
			this.datas = datas;
		}

		protected override void Initialize(GameObject go)
		{
			base.Initialize(go);

			anim = go.GetComponent<Animator>();

			Label.text = label;
			Dropdown.AddOptions(datas);

			// The callback receives the dropdown index, not the option text; picking the third
			// option sends "2".
			sure.SetOneceClick((a) => {if (callback != null) { callback(Dropdown.value.ToString()); }if (sureAction != null) { sureAction(); } });

			// The modal is closed before cancelAction runs, so the action sees it already gone.
			cancel.SetOneceClick((a) => { ModalUtility.CloseModal(); if (cancelAction != null) { cancelAction(); } });
		}

		private void SetImage()
		{

		}
		
	}
}
