/*
 * Shows one user comment with two buttons. Talks opens a TalksModal for the same data model under
 * the parent view. Goods shows a short green alert.
 */
using BralaDor;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ObvaZa;

public class UserTalkItem : ViewItem
{
	[ViewField]
	private Button Talks;

	[ViewField]
	private Button Goods;

	[ViewField]
	private Image Ico;

	[ViewField]
	private Text Name;

	[ViewField]
	private Text Date;

	[ViewField]
	private Text Info;

	private View parentView;

	private static UnityAction btu;

	public UserTalkItem(View parentView, DataModel data = null)
	{
		this.parentView = parentView;
		this.data = data;
	}

	protected override void Initialize(GameObject go)
	{
		base.Initialize(go);
		Talks.onClick.AddListener(delegate
		{
			TalksModal talksModal = new TalksModal(data);
			// Parented to the owning view rather than this item, so the modal is not limited to
			// the item's own layout.
			talksModal.Created(parentView.gameObject.transform, talksModal.Show);
		});
		Goods.onClick.AddListener(delegate
		{
			alert.i("Goods", "#00FF00");
		});
	}
}
