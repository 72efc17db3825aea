/*
 * Runs a one-to-one chat screen. Show reads the partner's ClassChatInfo from the view data, titles
 * the screen and loads history page 1. GetEachChat fetches pages, and LoadItem builds one item per
 * frame under Content. The send button posts the typed text and appends the returned message as
 * the user's own item. An Update hooked in Initialize and unhooked in OnDisable polls every five
 * seconds for messages newer than PollTime and appends the partner's ones. NewMessageTime and
 * PollTime are shared by all three paths; they drive timestamps and polling.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using BralaDor;
using RabbitSQLite;

namespace ObvaZa
{
    public class ChatSingleView : ScrollView, IAutomationField
    {
        [ViewTreeField("Buttom")]
        InputField InputField;
        [ViewTreeField("Buttom")]
        Button     EnterBtn;
        [ViewTreeField("ViewPanel/Viewport")]
        RectTransform Content;
        [ViewTreeField("ViewPanel")]
        Scrollbar ScrollbarVertical; 
        [ViewField]
        private RabbitScrollRect ViewPanel;

        /// <summary>
        /// Mirrors the input field on every change. It is reset to null after a send, so a second
        /// click on the button posts nothing.
        /// </summary>
        string UserInput;
        ClassChatInfo SingleInfo;
        int currentPage = 1;
        /// <summary>
        /// Set from the server's total at ten messages a page, e.g. a total of 25 gives
        /// CeilToInt(2.5) = 3. It stays 0 until a fetch returns a non-zero total; a zero total
        /// returns early and also leaves both times untouched.
        /// </summary>
        int totalPage;

        /// <summary>
        /// Creation time of the latest message shown. It is the reference for the three-minute
        /// timestamp rule. It keeps its default value until page 1 or a sent message sets it.
        /// </summary>
        DateTime NewMessageTime;
        /// <summary>
        /// Creation time of the latest message fetched. It is the lower bound sent when polling.
        /// </summary>
        DateTime PollTime;

        public ChatSingleView(string name) : base(name)
        {
            this.DontCache = true;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            BindListener();

            RabbitUtility.AddUpdate(Update);
        }

        public override void Show()
        {
            base.Show();
            SingleInfo = data.GetData<ClassChatInfo>();
            if (SingleInfo != null)
            {
                TitleName = string.Format("与{0}的聊天", SingleInfo.RealName);
                // Assigning inside the call resets the field, so the page-1 branches in
                // GetEachChat and LoadItem seed the times and refresh the panel.
                GetEachChat(currentPage = 1);
            }
        }
        /// <summary>
        /// 绑定监听
        /// </summary>
        void BindListener()
        {
            InputField.onValueChanged.AddListener(str =>
            {
                UserInput = str;
            });
            EnterBtn.onClick.AddListener(() =>
            {
                if (!string.IsNullOrEmpty(UserInput))
                {
                    // The callback gets the stored message. It is stamped when it is at least
                    // three minutes after the previous latest, e.g. previous 10:00 and new 10:03,
                    // and then it becomes the new latest.
                    Controller.Call<Routes>().AddEachChat(SingleInfo.Uid, UserInput, data =>
                     {
                         if (isShowTime(data.CreateTime, NewMessageTime))
                         {
                             data.ShowTime = 1;
                         }
                         NewMessageTime = data.CreateTime;
                         data.isInitial = 1;
                         ChatUserItem chatUserItem = new ChatUserItem(DataModel.CreateDatas(data));
                         chatUserItem.Created(Content, chatUserItem.Show);
                         ViewPanel.Reflush();
                     });
                    // Cleared right after the request is sent, not in the callback, so the field
                    // empties before the server answers.
                    UserInput = null;
                    InputField.text = null;
                }
            });
            this.ViewPanel.gameObject.UIListener().onEndDrag.AddListener(eventdata =>
            {
                // Ending a drag with the scrollbar at value 1 moves to the next page number. A
                // request goes out only while that page is within totalPage.
                if (ScrollbarVertical.value == 1) 
                {
                    currentPage++;
                    if (currentPage <= totalPage)
                    {
                        GetEachChat(currentPage);
                    }
                    SetPage(currentPage);
                }
            });
        }
        void GetEachChat(int CurrentPage)
        {
            Controller.Call<Routes>().GetEachChat(UserMger.Ins.User.ID, SingleInfo.Uid, CurrentPage, data =>
            {
                if(data.total==0)
                {
                    return;
                }
                totalPage=Mathf.CeilToInt(data.total/10f);
                EachChatInfo[] eachChatInfos = data.list;
                
                if (currentPage == 1) 
                {
                    // Element 0 of page 1 is taken as the newest message and seeds both the
                    // timestamp reference and the polling bound. The test reads the field, which
                    // equals the page passed in at each call here.
                    NewMessageTime = PollTime = eachChatInfos[0].CreateTime;
                }

                RabbitUtility.RunTime.StartCoroutine(LoadItem(eachChatInfos));
            });
        }
        /// <summary>
        /// Builds one item per message, in the user or partner layout chosen by sender ID. It
        /// always stamps the first item of each batch, so every page starts with a time.
        /// </summary>
        IEnumerator LoadItem(EachChatInfo[] infos)
        {
            for (int i = 0; i < infos.Length; i++)
            {
                switch (infos[i].Uid == UserMger.Ins.User.ID)
                {
                    case true:
                        if(i == 0)
                        {
                            infos[i].ShowTime = 1;//显示时间
                        }
                        ChatUserItem chatUserItem = new ChatUserItem(DataModel.CreateDatas(infos[i]));
                        chatUserItem.Created(Content, chatUserItem.Show);
                        break;
                    case false:
                        if(i == 0)
                        {
                            infos[i].ShowTime = 1;
                        }
                        ChatOtherItem chatOtherItem = new ChatOtherItem(DataModel.CreateDatas(infos[i]));
                        chatOtherItem.Created(Content, chatOtherItem.Show);
                        break;
                    default:
                        break;
                }
                yield return null;
            }
            // Only page 1 triggers a panel refresh, delayed two frames after the last item is
            // created.
            if (currentPage == 1)
                RabbitUtility.WaitFrame(() => { ViewPanel.Reflush(); }, 2);
        }
        void SetPage(int currentPage) 
        {
            currentPage = Mathf.Clamp(currentPage, 1, totalPage);
        }
        /// <summary>
        /// True when curTime is three or more minutes after lastTime. While lastTime is still at
        /// its default DateTime.MinValue, any real message time gives true.
        /// </summary>
        bool isShowTime(DateTime curTime, DateTime lastTime)
        {
            if (curTime.Subtract(lastTime).TotalMinutes >= 3) //3分钟之后显示时间；
                return true;
            else
                return false;
        }

        /// <summary>
        /// Adds to customAction a title dropdown with one option. Opening it makes the shown list
        /// 15 units taller, and choosing an option does nothing.
        /// </summary>
        void CreatePlus()
        {
            customAction += view =>
            {
                GameObject go = ViewWrapper.Title.SetCustom(TitleCustom.Right, "ViewItem/NormalItem/Plus");
                RabbitDropdown dp = go.GetComponent<RabbitDropdown>();
                dp.options.Add(new Dropdown.OptionData("班级成员"));
                dp.onDropDown.AddListener(g =>
                {
                    Vector2 vc = g.GetComponent<RectTransform>().sizeDelta;
                    g.GetComponent<RectTransform>().sizeDelta = new Vector2(vc.x, vc.y + 15);
                });
                dp.onValueChanged.AddListener(index =>
                {
                });
            };
        }
        
        float timer;
        void Update()
        {
            timer += Time.deltaTime;
            // Polls every five seconds. Resetting to 0 instead of subtracting drops any overshoot
            // past five.
            if(timer >= 5)
            {
                GetDuringEachChat();
                timer = 0;
            }
        }

        void GetDuringEachChat() 
        {
            // PollTime goes out with one-second precision as the lower bound. An empty reply
            // changes nothing.
            Controller.Call<Routes>().GetDuringEachChat(UserMger.Ins.User.ID, SingleInfo.Uid, PollTime.ToString("yyyy-MM-dd HH:mm:ss"), datas =>
             {
                 if (datas.Length == 0)
                 {
                     return;
                 }
                 RabbitUtility.RunTime.StartCoroutine(LoadDuringItem(datas));
             });
        }
        /// <summary>
        /// Here the last element is taken as the newest. It always moves PollTime, but it moves
        /// NewMessageTime only when that last message is the partner's. The user's own messages are
        /// skipped because the send callback already added them.
        /// </summary>
        IEnumerator LoadDuringItem(EachChatInfo[] datas)
        {
            int count = datas.Length;
            for (int i = 0; i < datas.Length; i++)
            {
                EachChatInfo data = datas[i];
                if (i == count - 1)
                {
                    PollTime = data.CreateTime;
                }
                if (data.Uid == UserMger.Ins.User.ID)
                    continue;

                data.isInitial = 1;
                // Each polled partner message is compared with the reference as it stood before
                // this batch, since the reference moves only after the last element's check.
                if (isShowTime(data.CreateTime, NewMessageTime))
                {
                    data.ShowTime = 1;
                }
                ChatOtherItem chatOtherItem = new ChatOtherItem(DataModel.CreateDatas(data));
                chatOtherItem.Created(Content, chatOtherItem.Show);
                if (i == count - 1)
                {
                    NewMessageTime = data.CreateTime;
                }
                yield return null;
            }
            // The refresh happens only while the scrollbar sits at 0; otherwise the panel is left
            // as it is.
            if (ScrollbarVertical.value == 0)
            {
                ViewPanel.Reflush();
            }
        }
        protected override void OnDisable()
        {
            base.OnDisable();
            RabbitUtility.RemoveUpdate(Update);
        }
    }
    public class EachChatInfos : SQLObject
    {
        public int total;
        public EachChatInfo[] list;
    }
    public class EachChatInfo : SQLObject
    {
        [DataType(SQLType.INTEGER)]
        public int OtherUid;
        [DataType(SQLType.INTEGER)]
        public int ID;
        [DataType(SQLType.INTEGER)]
        public int Uid;
        [DataType(SQLType.TEXT)]
        public string Content;
        public DateTime CreateTime;
        [DataType(SQLType.TEXT)]
        public string HeadPath;
        [DataType(SQLType.TEXT)]
        public string RealName;
        [DataType(SQLType.TEXT)]

        public string OtherHeadPath;
        [DataType(SQLType.TEXT)]
        public string OtherRealName;
        public byte ShowTime;  //是否在最前面显示时间
        public byte isInitial;//是在最后面加载的还是初始加载
    }

}
