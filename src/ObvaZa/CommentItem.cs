/*
 * Shows one top-level comment, either on a dynamic post (type 0) or on an article (type 1), using
 * data read from the DataModel passed in. Show or AddCommentShow fills in the name, time, school,
 * filtered text and avatar. It then requests replies and adds each one as a CommentTwoItem under
 * Items. Clicking the comment text puts the owning CommentModel into reply mode, and CommentModel
 * later calls CreateSecondCommentAction to post the reply. Article likes change only the displayed
 * count until the item is disabled. CommentIDInfo carries the id and type a CommentModel reads
 * when it opens.
 */
using BralaDor;
using RabbitSQLite;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace ObvaZa
{
    /// <summary>
    /// 一级评论评论
    /// </summary>
    public class CommentItem : ViewItem, IAutomationField
    {
        [ViewField]
        private Text NameTxt;
        [ViewField]
        private Text TimeTxt;
        [ViewField]
        private Text Schooltxt;
        [ViewField]
        private Text CommentText;
        [ViewField]
        private Text LikeTxt;
        [ViewField]
        private Toggle LikeToggle;
        [ViewField]
        private Image Ico;
        [ViewField]
        private Image ManImage;
        [ViewField]
        private Image WomanImage;
        [ViewField]
        private Button MainText;
        [ViewField]
        private RectTransform Items;
        [ViewField]
        private RectTransform UserMsg;
        [ViewField]
        private RectTransform CommentTwoPanel;

        private DynamicCommentInfo DynamicInfo;//动态评论实体
        private ArticleCommentInfo ArticleInfo;//文章评论实体
        private UserInfo user;
        /// <summary>
        /// Set to 1 when the toggle is switched on and -1 when it is switched off; it stays 0 if
        /// the toggle never changes. Only 1 leads to a like request in OnDisable.
        /// </summary>
        private int likeClick;//评论是否点赞状态
        private byte type;
        private CommentModel Model;//对于评论二级界面的引用
        /// <summary>
        /// Copied from the loaded comment. 1 means already liked and blocks the toggle, 2 lets the
        /// toggle change the count, and any other value makes the toggle handler do nothing.
        /// </summary>
        private int isGood;
        /// <summary>
        /// Assigned to CreateSecondComment in Initialize. CommentModel invokes it with the typed
        /// text while it is in reply mode for this item.
        /// </summary>
        public UnityAction<string> CreateSecondCommentAction;//额外回复的事件
        private LayoutElement MainTxtLayout;//富文本高度的修改
        public CommentItem(DataModel data, byte type)
        {
            this.data = data;
            // type selects dynamic (0) or article (1) handling. Any other value makes Show and
            // AddCommentShow do nothing after the null check.
            this.type = type;
        }
        /// <summary>
        /// Used by CommentModel, which passes itself so that a click on the comment text can switch
        /// its input box to reply mode.
        /// </summary>
        public CommentItem(DataModel data, byte type, CommentModel Model)
        {
            this.data = data;
            this.type = type;
            this.Model = Model;
        }
        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);

            CreateSecondCommentAction = CreateSecondComment;
            user = new UserInfo();
            BindListener();
        }

        /// <summary>
        /// 放在最前面的加载
        /// </summary>
        public void AddCommentShow()
        {
            // Nothing is displayed until the view object exists.
            if (ahp == null)
            {
                return;
            }
            switch (type)
            {
                case 0:
                    DynamicInfo = data.GetData<DynamicCommentInfo>();
                    // Moving to the first sibling puts a newly posted comment at the top of the
                    // list. Show moves to the last sibling instead, so loaded pages append below.
                    ahp.transform.SetAsFirstSibling();
                    if (DynamicInfo != null)
                    {
                        ShowDynamicMsg(DynamicInfo);
                    }
                    ahp.SetActive(true);
                    break;
                case 1:
                    ArticleInfo = data.GetData<ArticleCommentInfo>();
                    ahp.transform.SetAsFirstSibling();
                    if (ArticleInfo != null)
                    {
                        ShowArticleMsg(ArticleInfo);
                    }
                    ahp.SetActive(true);
                    break;
            }
        }
        public override void Show()
        {
            if (ahp == null)
            {
                return;
            }
            switch (type)
            {
                case 0:
                    DynamicInfo = data.GetData<DynamicCommentInfo>();
                    ahp.transform.SetAsLastSibling();
                    if (DynamicInfo != null)
                    {
                        ShowDynamicMsg(DynamicInfo);
                    }
                    ahp.SetActive(true);
                    break;
                case 1:
                    ArticleInfo = data.GetData<ArticleCommentInfo>();
                    ahp.transform.SetAsLastSibling();
                    if (ArticleInfo != null)
                    {
                        ShowArticleMsg(ArticleInfo);
                    }
                    ahp.SetActive(true);
                    break;
            }
        }
        /// <summary>
        /// 展示动态的评论
        /// </summary>
        /// <param name="info"></param>
        private void ShowDynamicMsg(DynamicCommentInfo info)
        {
            NameTxt.text = info.RealName;
            TimeTxt.text = info.CreateTime.ToString("yyyy-MM-dd HH:mm:ss");
            Schooltxt.text = info.SchoolName;
            // The filter rewrites the entity's field by reference, so the stored
            // DynamicCommentInfo also keeps the filtered text.
            TrieTree.Instance.Replace(ref info.Comment);
            CommentText.text = info.Comment;

            // The LayoutElement is added only on the first display. A deferred callback then sets
            // minHeight to the text button's height measured at that moment, so later layout
            // passes cannot shrink the button below it.
            if (MainTxtLayout == null)
            {
                MainTxtLayout = MainText.gameObject.AddComponent<LayoutElement>();
                RabbitUtility.WaitFrame(() =>
                {
                    MainTxtLayout.minHeight = MainText.GetComponent<RectTransform>().rect.height;
                }, 50);
            }
            // Sex 0 shows only the woman icon and Sex 1 only the man icon; any other value shows
            // both.
            ManImage.gameObject.SetActive(info.Sex == 0 ? false : true);
            WomanImage.gameObject.SetActive(info.Sex == 1 ? false : true);
            // Dynamic comments offer no like, so the toggle is hidden.
            LikeToggle.gameObject.SetActive(false);

            // The same UserInfo instance is reused for every display; only ID and head path are
            // set before the avatar is loaded into Ico.
            user.ID = info.Uid;
            user.Headpath = info.HeadPath;
            UserMger.Ins.LoadUserHeadIco(user, Ico);
            isGood = info.isgood;
            // Replies are requested with this comment's Did and Cid, passing 1. Each returned
            // entry becomes a CommentTwoItem under Items, and a null response adds nothing.
            Controller.Call<Routes>().GetDynamicComment2(info.Did, info.Cid, 1, (data) =>
            {
                if (data == null)
                {
                    return;
                }
                foreach (var item in data.list)
                {
                    CommentTwoItem tmp = new CommentTwoItem(DataModel.CreateDatas(item), 0);
                    tmp.Created(Items, tmp.Show);
                }
            });
        }
        /// <summary>
        /// 展示文章的评论
        /// </summary>
        /// <param name="info"></param>
        private void ShowArticleMsg(ArticleCommentInfo info)
        {
            NameTxt.text = info.RealName;
            // CommentTime is a seconds-since-epoch string, converted to local time before
            // formatting.
            TimeTxt.text = DateStringFromNow(info.CommentTime).ToString("yyyy-MM-dd HH:mm:ss");
            Schooltxt.text = info.SchoolName;
            TrieTree.Instance.Replace(ref info.Content);
            CommentText.text = info.Content;

            if (MainTxtLayout == null)
            {
                MainTxtLayout = MainText.gameObject.AddComponent<LayoutElement>();
                RabbitUtility.WaitFrame(() =>
                {
                    MainTxtLayout.minHeight = MainText.GetComponent<RectTransform>().rect.height;
                }, 50);
            }
            ManImage.gameObject.SetActive(false);
            WomanImage.gameObject.SetActive(false);
            // isGood 1 shows the toggle on with the count in red; any other value shows it off in
            // black.
            LikeToggle.isOn = info.isGood == 1 ? true : false;
            LikeTxt.color = info.isGood == 1 ? Color.red : Color.black;
            LikeTxt.text = info.countgood.ToString();
            user.ID = info.Uid;
            user.Headpath = info.HeadPath;
            UserMger.Ins.LoadUserHeadIco(user, Ico);
            isGood = info.isGood;
            // Article replies are looked up by the comment's CID alone and added under Items as
            // type 1 CommentTwoItems.
            Controller.Call<Routes>().GetArticleComment2(info.CID, 1, (data) =>
              {
                  if (data == null)
                  {
                      return;
                  }
                  foreach (var item in data.data)
                  {
                      CommentTwoItem tmp = new CommentTwoItem(DataModel.CreateDatas(item), 1);
                      tmp.Created(Items, tmp.Show);
                  }
              });
        }

        /// <summary>
        /// 监听
        /// </summary>
        private void BindListener()
        {

            // The toggle changes only the displayed count; the server is contacted in OnDisable.
            // With isGood 2, each switch on adds 1 and each switch off subtracts 1, so 5 becomes 6
            // in red and then 5 again in black.
            LikeToggle.onValueChanged.AddListener((click) =>
            {
                if (isGood == 1)//如果已经点过赞，直接不给点此时为
                {
                    ModalUtility.Nonmodal("您已经点赞过此条评论！");
                    LikeToggle.isOn = true;
                }
                else if (isGood == 2)
                {
                    likeClick = click ? 1 : -1;
                    UpdateText(LikeTxt, likeClick);
                }
            });
            // Clicking the comment text hands this item and the commenter's name to the owning
            // CommentModel, which shows a reply placeholder.
            MainText.onClick.AddListener(() =>
             {
                 switch (type)
                 {
                     case 0:
                         Model.InputChange(DynamicInfo.RealName, this);
                         break;
                     case 1:
                         Model.InputChange(ArticleInfo.RealName, this);
                         break;
                 }
             });
        }
        /// <summary>
        /// 更新数量
        /// </summary>
        /// <param name="text"></param>
        /// <param name="change"></param>
        private void UpdateText(Text text, int change = 0, bool changeColor = true)
        {
            if (string.IsNullOrEmpty(text.text))
            {
                return;
            }
            string value = text.text;
            // Parses the current text as a number and adds change. For example, "5" with change 1
            // gives "6" in red, and with -1 gives "4" in black. Empty text is left untouched.
            string result = (value.ToInt() + change).ToString();
            text.text = result;
            if (changeColor)
            {
                text.color = change == 1 ? Color.red : Color.black;
            }
        }
        /// <summary>
        /// 提交动态评论点赞
        /// </summary>
        private void SendDynamicInfo()
        {
            if (likeClick == 1)
            {
            }
        }
        /// <summary>
        /// Sends the like for this comment's CID only when the last switch before disabling was on
        /// (likeClick 1). A successful result is only logged.
        /// </summary>
        private void SendArticleInfo()
        {
            if (likeClick == 1)
            {
                Controller.Call<Routes>().GiveArtCommentGood(ArticleInfo.CID, ret =>
                 {
                     if (ret.Success())
                     {
                         Debug.LogError("点赞成功");
                     }
                 });

            }
        }
        /// <summary>
        /// 销毁前
        /// </summary>
        protected override void OnDisable()
        {
            // Likes are flushed when the item is disabled, so the last toggle state before that
            // decides whether a request goes out.
            base.OnDisable();
            switch (type)
            {
                case 0:
                    SendDynamicInfo();
                    break;
                case 1:
                    SendArticleInfo();
                    break;
            }
        }

        /// <summary>
        /// 把时间戳字符串转换为本地时间
        /// </summary>
        /// <param name="dt">时间戳字符串</param>
        /// <returns>本地时间</returns>
        private System.DateTime DateStringFromNow(string dt)
        {
            System.DateTime bPreTime = System.TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
            // Appending seven zeros multiplies the seconds by 10,000,000, the number of TimeSpan
            // ticks per second. For example, "60" becomes 600000000 ticks, one minute after the
            // local-time epoch. A non-numeric string makes long.Parse throw.
            long timeStampValue = long.Parse(dt + "0000" + "000");

            System.TimeSpan toTimeSpan = new System.TimeSpan(timeStampValue);
            System.DateTime targetTime = bPreTime.Add(toTimeSpan);
            return targetTime;
        }
        /// <summary>
        /// 新建的二级评论
        /// </summary>
        /// <param name="comment"></param>
        void CreateSecondComment(string comment)
        {
            // Posts a reply whose parent is this comment: ParentId is set to Cid for dynamics, and
            // CID plus ArtID are passed for articles. The returned entry is added as a
            // CommentTwoItem under Items; a null response adds nothing.
            switch (type)
            {
                case 0:
                    var info = new DynamicCommentInfo
                    {
                        Did = DynamicInfo.Did,
                        Uid = UserMger.Ins.User.ID,
                        ParentId = DynamicInfo.Cid,
                        Comment = comment
                    };
                    Controller.Call<Routes>().GiveDynamicCommentInfo(info, (data) =>
                     {
                         if (data == null)
                         {
                             return;
                         }
                         var item = new CommentTwoItem(DataModel.CreateDatas(data), 0);
                         item.Created(Items, item.Show);
                     });
                    break;
                case 1:
                    Controller.Call<Routes>().GiveArticleComment(ArticleInfo.CID, ArticleInfo.ArtID, comment, data =>
                  {
                      if (data == null)
                      {
                          return;
                      }
                      var item = new CommentTwoItem(DataModel.CreateDatas(data.item), 1);
                      item.Created(Items, item.Show);
                  });
                    break;
            }
        }

    }
    /// <summary>
    /// Read by CommentModel from its data. id is the dynamic post or article id, and type 0 selects
    /// dynamic comments while 1 selects article comments.
    /// </summary>
    public class CommentIDInfo : SQLObject
    {
        public int id;
        public byte type;
        public int Uid;
        public CommentIDInfo(int id, byte type, int Uid)
        {
            this.id = id;
            this.type = type;
            this.Uid = Uid;
        }
    }
}
