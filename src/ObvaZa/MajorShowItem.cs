/*
 * Shows one article card and collects the reader's like and follow choices. Show reads a
 * MatchArticleInfo from the data model, fills the card, moves it to the end of its siblings and
 * binds the listeners; without that info it stops after activating the object. Tapping the card
 * opens the web view, the comment button opens the comment model for the article, and the share
 * button sends the article link to QQ. Like and follow changes first update only the card and are
 * sent to the server from OnDisable.
 */
using System;
using System.Linq;
using BralaDor;
using RabbitSQLite;
using UnityEngine;
using UnityEngine.UI;



namespace ObvaZa
{
    public class MajorShowItem : ViewItem, IAutomationField
    {

        [ViewField]
        Button ShareBtn;
        [ViewField]
        Button CommentBtn;
        [ViewField]
        Toggle LikeToggle;
        [ViewField]
        Toggle AttentionToggle;
        [ViewTreeField("Middle/Right/TitlePanel")]
        Text TitleTxt;
        [ViewField]
        Text ShareTxt;
        [ViewField]
        Text CommentTxt;
        [ViewField]
        Text LikeTxt;
        [ViewTreeField("Top")]
        Image hotImage;
        [ViewTreeField("Top")]
        Image newImage;
        [ViewTreeField("Middle/Right/AuthorMsg/Name")]
        Text NameTxt;
        [ViewTreeField("Middle/Right/AuthorMsg/Name")]
        Text ModelTxt;
        [ViewTreeField("Middle/Right/AuthorMsg/School")]
        Text SchoolTxt;
        [ViewTreeField("Middle/Right/AuthorMsg/Time")]
        Text TimeTxt;
        [ViewTreeField("Middle/Left")]
        Image Ico;
		/// <summary>
		/// Passed as the origin view when opening the web and comment pages; the one-argument
		/// constructor leaves it null.
		/// </summary>
		MajorShowView ShowView;
        MatchArticleInfo info;
        /// <summary>
        /// Follow state as last shown or sent, compared with the toggle to decide what to send.
        /// </summary>
        bool isAttention;
        /// <summary>
        /// Last like direction: 1 for on, -1 for off, 0 when nothing is pending.
        /// </summary>
        int likeClick;

        public MajorShowItem(DataModel data)
        {
            this.data = data;
        }

		public MajorShowItem(DataModel data, MajorShowView ShowView)
		{
			this.data = data;
			this.ShowView = ShowView;
		}

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
        }

        public override void Show()
        {
            base.Show();
            // Returns before touching the card when no game object exists yet.
            if (gameObject == null)
            {
                return;
            }
            gameObject.SetActive(true);
            info = this.data.GetData<MatchArticleInfo>();
            if (info == null)
                return;
            ShowMsg(info);
            gameObject.transform.SetAsLastSibling();
            BindListener();
        }

        void ShowMsg(MatchArticleInfo info)
        {
            TitleTxt.text = info.Title;
            NameTxt.text = info.RealName;
            if (!string.IsNullOrEmpty(info.BlockName))
            {
                // Keeps at most the first three characters; Math.Min lets shorter names such as
                // two letters pass whole.
                ModelTxt.text = info.BlockName.Substring(0, Math.Min(3, info.BlockName.Length));
            }
            SchoolTxt.text = info.SchoolName;
            TimeTxt.text = info.ApplyTime;
            ShareTxt.text = info.RecomNumber.ToString();
            CommentTxt.text = info.CommentNumber.ToString();
            LikeTxt.text = info.GoodNumber.ToString();
            LikeToggle.isOn = info.isgood == 1 ? true : false;
            LikeTxt.color = info.isgood == 1 ? Color.red : Color.black;
            // The follow toggle is hidden on the reader's own articles, and isAttention is only
            // loaded when the toggle is shown.
            AttentionToggle.gameObject.SetActive(info.Uid != UserMger.Ins.User.ID);
            if (AttentionToggle.gameObject.activeSelf)
            {
                AttentionToggle.isOn = info.isfans == 1 ? true : false;
                isAttention = info.isfans == 1 ? true : false;
            }
            // The cover key joins MD5 and Type; LoadArticleCover skips the request when the joined
            // string is empty.
            LoadArticleCover(info.MD5 + info.Type, Ico);   
            newImage.gameObject.SetActive(info.BestNew);
            hotImage.gameObject.SetActive(info.BestHot);
        }


        void LoadArticleCover(string path, Image ico)
        {
            if (!string.IsNullOrEmpty(path))
            {
                Controller.Call<PublicController>().GetIcoImage(path, ico);
            }
        }

        void BindListener()
        {
            gameObject.GetComponent<Button>().onClick.AddListener(() =>
            {
                Controller.Call<Page>().ToShowWebView(ShowView, DataModel.CreateDatas(new SQLObject[] { info }));
            });

            CommentBtn.onClick.AddListener(() =>
            {
                var comment = new CommentIDInfo(info.ArtID, 1, info.Uid);
                Controller.Call<Page>().ToCommentModel(ShowView, DataModel.CreateDatas(new SQLObject[] { comment }));
            });

            LikeToggle.onValueChanged.AddListener(click =>
            {
                // isgood 1 means already liked: the toggle is forced back on with a notice, so a
                // like cannot be withdrawn here. Only isgood 2 changes the shown count.
                if (info.isgood == 1)
                {
                    ModalUtility.Nonmodal("您已经点赞过此条评论！");
                    LikeToggle.isOn = true;
                    return;
                }
                if (info.isgood == 2)
                {
                    // Example: a count of 7 becomes 8 in red when switched on, and back to 7 in
                    // black when switched off.
                    likeClick = click ? 1 : -1;
                    UpdateText(LikeTxt, likeClick);
                }
            });
            ShareBtn.onClick.AddListener(() =>
            {
                var share = new ShareData();
                share.shareType = ShareType.Other;
                // The share link is the configured server URL followed by a fixed path and the
                // article ID.
                share.url = Config.config.ServerUrl + "platform/lorelib/article/" + info.ArtID;
                share.title = info.Title;
                share.content = info.Title;
                Controller.Call<MobShare>().ShareQQFriend(share.url, share.title, share.content, cn.sharesdk.unity3d.PlatformType.QQ);
            });
        }

        /// <summary>
        /// Adds change to the number shown in text; the color turns red only for +1, and an empty
        /// text is left untouched.
        /// </summary>
        void UpdateText(Text text, int change = 0, bool changeColor = true)
        {
            if (string.IsNullOrEmpty(text.text))
                return;
            var _before = text.text;
            var _after = (UnityUtility.ToInt(_before) + change).ToString();
            text.text = _after;
            if (changeColor)
            {
                text.color = change == 1 ? Color.red : Color.black;
            }
        }

        /// <summary>
        /// Sends only net changes: a like if the last toggle was on, and a follow call only when
        /// the toggle differs from the state last sent.
        /// </summary>
        void SendDynamicInfo()
        {
            if (likeClick == 1)
            {
                Controller.Call<Routes>().GiveArticleGood(info.ArtID, data =>
                {
                    if (data.Success())
                    {
                        Debug.LogError("点赞成功");
                    }
                    else
                    {
                        Debug.LogError("点赞失败");
                    }
                });
                // Cleared so a later disable does not send the like again.
                likeClick = 0;
            }

            if (!isAttention && AttentionToggle.isOn)
            {
                Controller.Call<Routes>().GiveAttentionInfo(UserMger.Ins.User.ID, info.Uid, datas =>
                {
                    if (datas.Success())
                    {
                        Debug.LogError("关注成功");
                    }
                });
            }

            // Unfollowing calls the same route with the same arguments as following.
            if (isAttention && !AttentionToggle.isOn)
            {
                Controller.Call<Routes>().GiveAttentionInfo(UserMger.Ins.User.ID, info.Uid, datas =>
                {
                    Debug.LogError("取消成功");
                });
            }
            isAttention = AttentionToggle.isOn;
        }

        /// <summary>
        /// Pending like and follow changes are sent each time the card is disabled.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();
            SendDynamicInfo();
        }
    }
}
