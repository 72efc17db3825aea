/*
 * Drives a comment panel for one dynamic post or article, chosen by the CommentIDInfo in its data.
 * Initialize loads page 1, sorts it newest first and adds one CommentItem per frame. Dragging to
 * the bottom loads the next page until totalPage is reached. The send button either posts a
 * top-level comment, which is added at the top, or, after a CommentItem has called InputChange,
 * forwards the text to that item as a reply. A per-frame Update recolors the send button and
 * resets the placeholder, while Show, Hide and Back slide the panel in or out.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BralaDor;
using RabbitSQLite;
using ObvaZa;
using UnityEngine;
using UnityEngine.UI;

namespace ObvaZa
{
    /// <summary>
    /// 评论弹框界面
    /// </summary>
    public class CommentModel : ShareView, IAutomationField
    {

        [ViewField]
        private Button Close;//关闭按钮
        [ViewField]
        private Button ShowBtn;//点击数量进入评论界面
        [ViewField]
        private RectTransform ViewPanel;//界面
        [ViewField]
        private RectTransform Background;//背景

        [ViewField]
        private RectTransform ActionPanel;
        [ViewField]
        private RectTransform Content;
        [ViewField]
        private Text ShowText;
        [ViewField]
        private Text Placeholder;//输入框占位符
        [ViewField]
        private InputField InputField;//输入框
        [ViewTreeField("ActionPanel/ViewPanel")]
        private Scrollbar ScrollbarVertical;

        private CommentIDInfo commentIdInfo;//comment所需的id信息

        private string Comment;//传递的评论string
        private Text ShowBtnText;
        /// <summary>
        /// True while the input is non-empty. It gates sending and colors the send button.
        /// </summary>
        private bool isWrited = false;
        /// <summary>
        /// currentPage starts at 1. totalPage comes from the server total at 10 comments per page.
        /// </summary>
        private int currentPage;
        private int totalPage;
        private int Count = 10;//页数
        private CommentItem CommentItem;//已经发布的评论实体的引用

        /// <summary>
        /// Set by InputChange and cleared by a click on the panel. While it is true, the send
        /// button routes the text to CommentItem as a reply instead of posting a new comment.
        /// </summary>
        private bool BeginApply;//展示显示已经loading，是否开始进行评论的采用

        public CommentModel(string name) : base(name)
        {
            DontCache = true;
        }
        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            commentIdInfo = data.GetData<CommentIDInfo>();
            // type 0 means dynamic comments and 1 means article comments, both here and in
            // GetAllInfo.
            TitleName = commentIdInfo.type == 0 ? "出彩毕设" : "小秀专业";
            // The Update registered here is removed again in Destroy.
            RabbitUtility.AddUpdate(Update);
            ShowBtnText = ShowBtn.transform.GetChild(0).GetComponent<Text>();
            currentPage = 1;
            GetAllInfo();
            BindListener();
        }
        private void GetAllInfo()
        {
            switch (commentIdInfo.type)
            {
                case 0:
                    Controller.Call<Routes>().GetDynamicComment(commentIdInfo.id, currentPage, datas =>
                     {
                         if (datas == null)
                         {
                             return;
                         }
                         // Pages hold 10 comments, so a total of 23 gives 3 pages. A total of 0
                         // gives 0 pages, which shows ShowText.
                         totalPage = (int)Mathf.Ceil((float)datas.total / 10f);
                         ShowText.gameObject.SetActive(totalPage == 0);
                         // Sorting applies only within the returned page, newest first.
                         var info = datas.list.OrderByDescending((item => { return item.CreateTime; }));
                         DynamicCommentInfo[] infoArray = info.ToArray();
                         RabbitUtility.RunTime.StartCoroutine(AsyLoadCommentItem(infoArray, 0));
                     });
                    break;
                case 1:
                    Controller.Call<Routes>().GetArticleComment(commentIdInfo.id, 0, currentPage, datas =>
                     {
                         if (datas == null)
                         {
                             return;
                         }
                         totalPage = (int)Mathf.Ceil((float)datas.total / 10f);
                         ShowText.gameObject.SetActive(totalPage == 0);
                         var info = datas.data.OrderByDescending((item => { return item.CommentTime; }));
                         ArticleCommentInfo[] infoArray = info.ToArray();
                         RabbitUtility.RunTime.StartCoroutine(AsyLoadCommentItem(infoArray, 1));
                     });
                    break;
            }

        }

        /// <summary>
        /// 异步加载多个CommentItem
        /// </summary>
        /// <param name="infoArray"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        private IEnumerator AsyLoadCommentItem(SQLObject[] infoArray, byte type)
        {
            // Creates one CommentItem per frame in array order. Each Show moves its item to the
            // last sibling, so the page keeps its sorted order and appends below earlier pages.
            int k = 0;
            while (k < infoArray.Length)
            {
                CommentItem item = new CommentItem(DataModel.CreateDatas(infoArray[k]), type, this);
                item.Created(Content, item.Show);
                yield return null;
                k++;
            }
        }

        private void BindListener()
        {
            // The close button and a tap on the background both go back through the title bar's
            // back handler.
            Close.onClick.AddListener(ViewWrapper.Title.BackClick);
            Background.GetComponent<Button>().onClick.AddListener(ViewWrapper.Title.BackClick);
            InputField.onValueChanged.AddListener(str =>
            {
                Comment = str;
                isWrited = Comment.Length == 0 ? false : true;
            });
            ShowBtn.onClick.AddListener(() =>
            {
                if (isWrited)
                {
                    // In reply mode the text goes to the selected CommentItem, which posts it as
                    // its own reply. The flags are then reset so the next send is a top-level
                    // comment again.
                    if (BeginApply)
                    {
                        CommentItem.CreateSecondCommentAction(Comment);
                        BeginApply = false;
                        isWrited = false;
                        Comment = null;
                        return;
                    }
                    // Top-level comments pass ParentId 0 or a first argument of 0, where replies
                    // pass the parent's id. The returned comment is added with AddCommentShow so
                    // it appears at the top, and the empty-list text is hidden.
                    switch (commentIdInfo.type)
                    {
                        case 0:
                            var info = new DynamicCommentInfo
                            {
                                Did = commentIdInfo.id,
                                Uid = UserMger.Ins.User.ID,
                                ParentId = 0,
                                Comment = Comment
                            };
                            Controller.Call<Routes>().GiveDynamicCommentInfo(info, (data) =>
                             {
                                 if (data == null)
                                 {
                                     return;
                                 }
                                 var item = new CommentItem(DataModel.CreateDatas(data), 0, this);
                                 item.Created(Content, item.AddCommentShow);
                                 ShowText.gameObject.SetActive(false);
                             });
                            // The input is cleared as soon as the request is sent, without waiting
                            // for the response.
                            isWrited = false;
                            InputField.text = null;
                            Comment = null;
                            break;
                        case 1:

                            Controller.Call<Routes>().GiveArticleComment(0, this.commentIdInfo.id, Comment, data =>
                              {
                                  if (data == null)
                                  {
                                      return;
                                  }
                                  var item = new CommentItem(DataModel.CreateDatas(data.item), 1, this);
                                  item.Created(Content, item.AddCommentShow);
                                  ShowText.gameObject.SetActive(false);
                              });
                            isWrited = false;
                            InputField.text = null;
                            Comment = null;
                            break;
                    }
                }
            });

            // A vertical Scrollbar value of 0 is the bottom, so ending a drag there asks for the
            // next page. The clamp keeps currentPage at totalPage: with 3 pages, page 3 becomes 4,
            // nothing loads, and the value returns to 3.
            this.ViewPanel.gameObject.UIListener().onEndDrag.AddListener(eventdata =>
            {
                if (ScrollbarVertical.value == 0f)
                {
                    currentPage++;
                    if (currentPage <= totalPage)
                    {
                        GetAllInfo();
                    }
                    currentPage = Mathf.Clamp(currentPage, 1, totalPage);
                }
            });
            // A click on the panel leaves reply mode, and Update then restores the default
            // placeholder.
            this.ViewPanel.gameObject.UIListener().onPointerClick.AddListener(eventdata =>
            {
                BeginApply = false;
                CommentItem = null;
            });
        }
        /// <summary>
        /// 点击额外评论是的占位符修改
        /// </summary>
        /// <param name="name"></param>
        public void InputChange(string name, CommentItem item)
        {
            // Called by a CommentItem whose text was clicked. The placeholder names the reply
            // target until BeginApply is cleared.
            Placeholder.text = string.Format("回复{0}:", name);
            CommentItem = item;
            BeginApply = true;
        }
        public override void Show()
        {
            base.Show();
            Vector2 size = ViewWrapper.GetCurrentSize();
            ahp.GetComponent<CanvasGroup>().interactable = false;
            // The lerp value runs from 0 to 1 and moves ActionPanel from y -580 to 580, passing 0
            // at the midpoint. The panel stays non-interactable until the slide ends.
            RabbitUtility.PlayLerp(value =>
            {
                float target = 580 * (value) + -580 * (1 - value);
                ActionPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, target);
            }, () =>
            {
                ahp.GetComponent<CanvasGroup>().interactable = true;
            }, 10);
        }
        public override void Hide()
        {
            Vector2 size = ViewWrapper.GetCurrentSize();
            ahp.GetComponent<CanvasGroup>().interactable = false;
            // Plays the reverse slide while fading the background. It notifies onHide and destroys
            // the view only after the animation ends.
            RabbitUtility.PlayLerp(value =>
            {
                float target = 580 * (1 - value) + -580 * value;
                Background.GetComponent<CanvasGroup>().alpha = 1 - value;
                ActionPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, target);
            }, () =>
            {
                onHide?.Invoke(this);
                Destroy();
            }, 10);
        }
        void Update()
        {
            // Runs every frame. The placeholder is forced back to the default whenever reply mode
            // is off, which overrides any text set outside InputChange.
            ShowBtnText.color = isWrited ? RabbitUtility.ThemeColor : Color.black;
            if (!BeginApply)
            {
                this.Placeholder.text = "写评论";
            }
        }
        public override void Destroy()
        {
            // Unregisters the Update that was added in Initialize.
            RabbitUtility.RemoveUpdate(Update);
            base.Destroy();
        }
        public override void Back()
        {
            Vector2 size = ViewWrapper.GetCurrentSize();
            ahp.GetComponent<CanvasGroup>().interactable = false;
            // Plays the same slide-out as Hide but calls base.Back immediately instead of waiting
            // for the animation, and does not destroy the view here.
            RabbitUtility.PlayLerp(value =>
            {
                float target = 580 * (1 - value) + -580 * value;
                Background.GetComponent<CanvasGroup>().alpha = 1 - value;
                ActionPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, target);
            }, null, 10);
            base.Back();
        }
    }
}
