/*
 * Shows a share panel that slides in and out and shares the item held in the DataModel to QQ or
 * WeChat. Show and Hide block input while their animation runs. Hide fires onHide after its
 * animation and then destroys the panel. Each share button adds its share action to onHide and
 * calls Hide, so the share starts only once the panel has closed.
 */
using BralaDor;
using RabbitSQLite;
using UnityEngine;
using UnityEngine.UI;

namespace ObvaZa
{
    /// <summary>
    /// 分享弹出框
    /// </summary>
    public class ShareModal : ViewItem, IAutomationField
    {
		#region 控件
		[ViewField]
		private Button Close;

		[ViewField]
		private Button QQShare;

		[ViewField]
		private Button WeChatShare;

		[ViewField]
		private InputField WriteTalk;

		[ViewField]
		private RectTransform ViewPanel;

		[ViewField]
		private RectTransform Background;

		[ViewField]
		private RectTransform ActionPanel;
		#endregion

		public ShareModal(DataModel data)
        {
			this.data = data;
        }

		protected override void Initialize(GameObject go)
		{
			base.Initialize(go);
			Close.onClick.AddListener(() =>
			{
				Hide();
			});
			Background.GetComponent<Button>().onClick.AddListener(Hide);
			QQShare.onClick.AddListener(QQShareClick);
			WeChatShare.onClick.AddListener(WeChatShareClick);
		}


		private void QQShareClick()
		{
			// The share runs from onHide, so it starts after Hide's animation ends and before the
			// panel is destroyed.
			this.onHide += (a) =>
			{
				ShareData shareData = data.GetData<ShareData>();
				// Project and Lore shares make the same call; other share types share nothing.
				if (shareData.shareType == ShareType.Project)
				{
					Controller.Call<MobShare>().ShareQQFriend(shareData.url, shareData.title, shareData.content, cn.sharesdk.unity3d.PlatformType.QQ);
				}
				if (shareData.shareType == ShareType.Lore)
				{
					Controller.Call<MobShare>().ShareQQFriend(shareData.url, shareData.title, shareData.content, cn.sharesdk.unity3d.PlatformType.QQ);
				}
			};
			Hide();
		}

		private void WeChatShareClick()
		{
			this.onHide += (a) =>
			{
				ShareData shareData = data.GetData<ShareData>();
				if (shareData.shareType == ShareType.Project)
				{
					// The WeChat path reuses ShareQQFriend and selects the platform only through
					// the PlatformType argument.
					Controller.Call<MobShare>().ShareQQFriend(shareData.url, shareData.title, shareData.content, cn.sharesdk.unity3d.PlatformType.WeChat);
				}
				if (shareData.shareType == ShareType.Lore)
				{
					Controller.Call<MobShare>().ShareQQFriend(shareData.url, shareData.title, shareData.content, cn.sharesdk.unity3d.PlatformType.WeChat);
				}
			};
			Hide();
		}

		public override void Show()
		{
			base.Show();
			Vector2 gos = ViewWrapper.GetCurrentSize();
			// Input stays blocked until the slide-in completes, so a button cannot be pressed
			// mid-animation.
			ahp.GetComponent<CanvasGroup>().interactable = false;
			RabbitUtility.PlayLerp((value) =>
			{
				// Moves the action panel's y from -140 at value 0 to 140 at value 1; at 0.5 it
				// sits at 0.
				float v1 = 140 * value + (-140) * (1-value);
				ActionPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, v1);
			},
			() =>
			{
				ahp.GetComponent<CanvasGroup>().interactable = true;
			}, 10f);
		}

		public override void Hide()
		{
			Vector2 gos = ViewWrapper.GetCurrentSize();
			ahp.GetComponent<CanvasGroup>().interactable = false;
			RabbitUtility.PlayLerp((value) =>
			{
				// Plays the slide in reverse from 140 to -140 while the background fades from
				// opaque to clear.
				float v1 = 140 * (1 - value) + (-140) * value;
				Background.GetComponent<CanvasGroup>().alpha = 1 - value;
				ActionPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, v1);
			}, () =>
			{
				if (onHide != null)
				{
					onHide(this);
				}
				Destroy();
			}, 10f);
		}
	}

	/// <summary>
	/// 分享数据
	/// </summary>
	public class ShareData : SQLObject
	{
		public string url;

		public ShareType shareType;

		public string title;

		public string content;
	}
}
