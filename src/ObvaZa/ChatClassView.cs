/*
 * Runs a class chat screen. It loads history page by page, sends the user's messages, polls for
 * new ones every five seconds, and adds a title-bar menu that depends on the user's role.
 * Initialize wires input, sending and drag-to-load-more and registers Update with RabbitUtility;
 * OnDisable removes it. Show reads the ClassInfo from the view data, loads page 1 and picks the
 * menu. NewMessageTime and PollTime are shared by the send, history and polling paths. Coroutines
 * add fetched messages one per frame.
 */
using EasyAR;
using BralaDor;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using RabbitSQLite;
using RabbitSQLite.Rabbit;

namespace ObvaZa
{
    public class ChatClassView : ScrollView, IAutomationField
    {
        public ChatClassView(string name) : base(name)
        {
            DontCache = true;
        }

        [ViewTreeField("Buttom")]
        InputField InputField;
        [ViewTreeField("Buttom")]
        Button EnterBtn;
        [ViewTreeField("ViewPanel/Viewport")]
        RectTransform Content;
        [ViewTreeField("ViewPanel")]
        Scrollbar ScrollbarVertical;
        [ViewField]
        RabbitScrollRect ViewPanel;
        string UserInput;
        ClassInfo classinfo;
        UserApplyInfo ApplyInfo;
        /// <summary>
        /// Number of 10-message history pages, set from each GetClassChat reply.
        /// </summary>
        int totalPage;
        /// <summary>
        /// Next history page to request on drag; Show resets it to 1.
        /// </summary>
        int currentPage = 1;
        List<ClassChatInfo> CurrentChat = new List<ClassChatInfo>();
        /// <summary>
        /// Creation time of the newest message shown. It is the base for the 3-minute time-stamp
        /// rule.
        /// </summary>
        DateTime NewMessageTime;
        /// <summary>
        /// Creation time of the newest message fetched. It is the lower bound for polling.
        /// </summary>
        DateTime PollTime;

        /// <summary>
        /// 控制新数据请求
        /// </summary>
        float timer;

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            
            BindListener();
            ApplyInfo = new UserApplyInfo();
            // Update runs every frame from here until OnDisable. It polls with classinfo, which
            // Show sets.
            RabbitUtility.AddUpdate(Update);
        }

        public override void Show()
        {
            base.Show();
            
            // Without a ClassInfo in the view data, nothing is loaded and no menu is added.
            classinfo = this.data.GetData<ClassInfo>();
            if (classinfo!=null)
            {
                TitleName = classinfo.ClassName;
                // Resets paging, so each Show starts again from the first page.
                GetClassChat(currentPage = 1);
                // Only a teacher whose class role is SuperMger gets the management menu. Every
                // other user, other teachers included, gets the student menu.
                if (UserMger.Ins.User.IdentityType == IdentityType.Teacher && classinfo.ClassIdentityType == ClassIdentityType.SuperMger)
                {
                    CreateTeacherPlus();
                }
                else
                {
                    CreateStudentPlus();
                }
            }
        }

        void BindListener()
        {
            // Keeps the current text for the send button; it is cleared after each send.
            InputField.onValueChanged.AddListener((str) =>
            {
                UserInput = str;
            });

            // Null or empty input sends nothing. The field is cleared as soon as the request goes
            // out, before the server replies.
            EnterBtn.onClick.AddListener(() => {
                if (!string.IsNullOrEmpty(UserInput))
                {
                    Controller.Call<Routes>().AddClassChat(classinfo.Cid, UserInput, data =>
                    {
                        // The sent message shows its time only if it is at least 3 minutes after
                        // the last shown message: after 10:00, a 10:02 message hides it and a
                        // 10:03 message shows it. Either way the message becomes the new base.
                        if (isShowTime(data.CreateTime, NewMessageTime))
                        {
                            data.ShowTime = 1;
                        }
                        NewMessageTime = data.CreateTime;
                        data.isInitial = 1;

                        // Messages the user sends use ChatUserItem. The item is appended to
                        // Content and the scroll view is refreshed.
                        ChatUserItem item = new ChatUserItem(DataModel.CreateDatas(data));
                        item.Created(Content, item.Show);
                        
                        CurrentChat.Add(data);

                        ViewPanel.Reflush();
                    });

                    UserInput = null;
                    InputField.text = null;
                }
            });

            // A drag that ends with the vertical scrollbar at 1 requests the next page while pages
            // remain. With 25 messages totalPage is 3, so drags fetch pages 2 and 3 and later
            // drags fetch nothing.
            ViewPanel.gameObject.UIListener().onEndDrag.AddListener(new UnityEngine.Events.UnityAction<PointerEventData>((eventdata) => {
                if (ScrollbarVertical.value == 1)
                {
                    currentPage++;
                    if (currentPage <= totalPage)
                    {                        
                        GetClassChat(currentPage);
                    }
                    SetPage(currentPage);
                }
            }));
        }	

        /// <summary>
        /// Requests one page of history. A total of 0 returns at once and leaves totalPage
        /// unchanged. totalPage assumes 10 messages per page: a total of 25 gives Ceil(2.5) = 3.
        /// </summary>
        void GetClassChat(int CurrentPage)
        {
            Controller.Call<Routes>().GetClassChat(classinfo.Cid, CurrentPage, data =>
            {
                if(data.total==0)
                {
                    return;
                }
                totalPage = (int)Mathf.Ceil(data.total / 10f);

                var infos = data.list;
                // Only page 1 sets both time bases, from its first message, so loading older pages
                // never moves the polling bound.
                if(currentPage==1)
                {
                    NewMessageTime = PollTime = infos[0].CreateTime;
                }
                RabbitUtility.RunTime.StartCoroutine(LoadItem(infos));
            });
        }

        /// <summary>
        /// 设置页数
        /// </summary>
        /// <param name="currentPage"></param>
        void SetPage(int currentPage)
        {
            currentPage = Mathf.Clamp(currentPage, 1, totalPage);           
        }

        /// <summary>
        /// Adds one chat item per frame so a full page is not built in a single frame. The first
        /// item of every page always shows its time. Items whose Uid is the current user become
        /// ChatUserItem and all others become ChatOtherItem. After page 1, the scroll view is
        /// refreshed two frames after the last item.
        /// </summary>
        IEnumerator LoadItem(ClassChatInfo[] infos)
        {
            for (int i = 0; i < infos.Length; i++)
            {
                if (i == 0)
                {
                    infos[i].ShowTime = 1;
                }
                switch (infos[i].Uid == UserMger.Ins.User.ID ? 1 : 0)
                {
                    case 1:
                        ChatUserItem item = new ChatUserItem(DataModel.CreateDatas(infos[i]));
                        item.Created(Content, item.Show);
                        break;
                    case 0:
                        ChatOtherItem other = new ChatOtherItem(DataModel.CreateDatas(infos[i]));
                        other.Created(Content, other.Show);
                        break;
                }

                yield return null;
            }
            if(currentPage==1)
            {
                RabbitUtility.WaitFrame(()=> { ViewPanel.Reflush(); }, 2);
            }
        }

        /// <summary>
        /// 初始化判断是否显示时间，依次迭代
        /// </summary>
        /// <param name="curTime"></param>
        /// <param name="lastTime"></param>
        /// <returns></returns>

        bool isShowTime(DateTime curTime, DateTime lastTime)
        {
            // True when curTime is at least 3 minutes after lastTime. A lastTime still at
            // DateTime's default makes any real time count, so the first message sent shows its
            // time.
            if (curTime.Subtract(lastTime).TotalMinutes >= 3)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the menu inside customAction, which receives the title view. The Plus item in the
        /// right slot gets six options and a height of 6 × 80 + 15 = 495.
        /// </summary>
        void CreateTeacherPlus()
        {
            this.customAction += (view) =>
            {
                GameObject go = ViewWrapper.Title.SetCustom(TitleCustom.Right, "ViewItem/NormalItem/Plus");
                var dd = go.GetComponent<RabbitDropdown>();

                dd.options.Add(new Dropdown.OptionData("班级管理"));
                dd.options.Add(new Dropdown.OptionData("学习详情"));
				dd.options.Add (new Dropdown.OptionData ("加入申请"));
				dd.options.Add (new Dropdown.OptionData ("修改资料"));
                dd.options.Add(new Dropdown.OptionData("分享班级"));
                dd.options.Add(new Dropdown.OptionData("删除班级"));
                dd.SetHeight(dd.options.Count * 80f + 15f);
                // Each opened list is made 15 taller, matching the extra 15 in SetHeight.
                dd.onDropDown.AddListener((go2) =>
                {
                    var vector2 = go2.GetComponent<RectTransform>().sizeDelta;
                    go2.GetComponent<RectTransform>().sizeDelta = new Vector2(vector2.x, vector2.y + 15f);
                });
                // Fetches pending join requests when the menu is built. A non-empty list marks
                // option 2, and ApplyInfo keeps the array for the apply list view.
                Controller.Call<Routes>().GetApplyUsers(classinfo.Cid, datas =>
                {
                    classinfo.ApplyCount = datas.Length;
                    ApplyInfo.array = datas;
                    if (datas.Length > 0 && classinfo.ClassIdentityType==ClassIdentityType.SuperMger)
                    {
                        dd.SetMSG(2, true);
                    }
                });

                // Indexes follow the order in which the options were added above.
                dd.onValueChanged.AddListener(index =>
                {
                    switch (index)
                    {
                        case 0:
                            Controller.Call<Page>().ToClassManager(this, data);
                            break;
                        case 1:
                            NormalData normal = new NormalData();
                            AssetBundle bundle = ViewWrapper.Get<MainView>().icos;
                            normal.icos = bundle;

                            normal.ab = ViewWrapper.atlasABPool["ClassTaskView.atlas"] as AssetBundle;
                            TaskInfoList list = new TaskInfoList();
                            List<TaskInfo> taskinfo = new List<TaskInfo>();
                            // The task view opens without waiting for GetTotalTask; list.list is
                            // set only when its callback runs.
                            Controller.Call<Routes>().GetTotalTask((infoes) =>
                            {
                                ViewWrapper.LoadingState(true);
                                foreach (var info in infoes)
                                {
                                    taskinfo.Add(info);
                                }
                                list.list = taskinfo;
                                ViewWrapper.LoadingState(false);
                            });
                            data.AddData(list);
                            data.AddData(normal);
                            Controller.Call<Page>().ToClassTaskView(this, data);
						break;
						case 2:
						// YieldReturn waits until ApplyInfo is non-null. Initialize already
						// creates it, and GetApplyUsers only replaces its array.
						RabbitUtility.YieldReturn (()=>ApplyInfo != null,()=> {
							Controller.Call<Page> ().ToApplyListView (this, DataModel.CreateDatas (classinfo,ApplyInfo));
						});

						break;
                        case 3:
                            Controller.Call<Page>().ToReClassView(this, DataModel.CreateDatas(classinfo));
                            break;
                        case 4:
                            Controller.Call<Page>().ToShareClass(this, DataModel.CreateDatas(classinfo));
                            break;
                        case 5:
                            // On success the view closes through the title bar's back action.
                            Controller.Call<Routes>().DeleteClass(classinfo.Cid, data =>
                            {
                                if (data.Success())
                                {
                                    ModalUtility.Nonmodal("删除班级成功");
                                    ViewWrapper.Title.BackClick();
                                }
                                else
                                {
                                    ModalUtility.Nonmodal("删除班级失败");
                                }
                            });
                            break;
                    }
                });
            };
        }

        /// <summary>
        /// Student menu with two options, sized 2 × 80 + 15 = 175.
        /// </summary>
        void CreateStudentPlus()
        {
            this.customAction += (view) =>
            {
                GameObject go = ViewWrapper.Title.SetCustom(TitleCustom.Right, "ViewItem/NormalItem/Plus");
                var dd = go.GetComponent<RabbitDropdown>();

                dd.options.Add(new Dropdown.OptionData("班级成员"));
                dd.options.Add(new Dropdown.OptionData("取消关注"));
                dd.SetHeight(dd.options.Count * 80f + 15f);
                dd.onDropDown.AddListener((go2) => {
                    var vector2 = go2.GetComponent<RectTransform>().sizeDelta;
                    go2.GetComponent<RectTransform>().sizeDelta = new Vector2(vector2.x, vector2.y + 15f);
                });

                dd.onValueChanged.AddListener(index =>
                {
                    switch (index)
                    {
                        case 0:
                            Controller.Call<Page>().ToLookClass(this, this.data);
                            break;
                        case 1:
                            // Removes the current user from the class and closes the view on
                            // success.
                            Controller.Call<Routes>().UnClassUser(classinfo.Cid, UserMger.Ins.User.ID, (data) =>
                            {
                                if (data.Success())
                                {
                                    ModalUtility.Nonmodal("取消关注成功");
                                    ViewWrapper.Title.BackClick();
                                }
                                else
                                {
                                    ModalUtility.Nonmodal("取消关注失败");
                                }

                            });
                            break;
                    }
                });
            };
        }

        #region 聊天刷新

        /// <summary>
        /// Accumulates frame time and polls once it reaches 5 seconds, then restarts from 0, so any
        /// overshoot is dropped.
        /// </summary>
        void Update()
        {
            timer += Time.deltaTime;
            if (timer >= 5f)
            {
                GetDuringClassChat();
                timer = 0f;
            }
        }

        void GetDuringClassChat()
        {
            // Sends PollTime as a yyyy-MM-dd HH:mm:ss string, which drops fractions of a second.
            Controller.Call<Routes>().GetDuringClassChat(classinfo.Cid, PollTime.ToString("yyyy-MM-dd HH:mm:ss"), datas =>
            {
                // An empty reply changes nothing, including PollTime.
                if (datas.Length == 0)
                {
                    return;
                }

                RabbitUtility.RunTime.StartCoroutine(LoadDuringItem(datas));
            });
        }

        /// <summary>
        /// PollTime moves to the last message's time before the own-message check, so the next poll
        /// starts after that message even when it is the user's own. Own messages are skipped
        /// because the send path has already added them. Each shown message is compared with the
        /// same NewMessageTime, which moves only when the last message is shown.
        /// </summary>
        IEnumerator LoadDuringItem(ClassChatInfo[] datas)
        {
            int count = datas.Length;
            for (int i = 0; i < datas.Length; i++)
            {
                ClassChatInfo data = datas[i];

                if (i == count - 1)
                {
                    PollTime = data.CreateTime;
                }

                if (data.Uid == UserMger.Ins.User.ID)
                {
                    continue;
                }

                data.isInitial = 1;

                if (isShowTime(data.CreateTime, NewMessageTime))
                {
                    data.ShowTime = 1;
                }

                ChatOtherItem other = new ChatOtherItem(DataModel.CreateDatas(data));
                other.Created(Content, other.Show);

                if (i == count - 1)
                {
                    NewMessageTime = data.CreateTime;
                }

                yield return null;
            }
            // The view is refreshed only when the vertical scrollbar is at 0, the end opposite the
            // one that loads older pages.
            if (ScrollbarVertical.value == 0)
            {
                ViewPanel.Reflush();
            }
        }

        /// <summary>
        /// Stops polling while the view is disabled. Update is added only in Initialize.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();
            RabbitUtility.RemoveUpdate(Update);
        }

        #endregion
    }

    /// <summary>
    /// Reply for one history page: total counts messages across all pages and drives totalPage, and
    /// list holds this page's messages.
    /// </summary>
    [System.Serializable]
    public class ClassChatInfos : SQLObject
    {
        public int total;
        public int error;
        public ClassChatInfo[] list;
    }

    /// <summary>
    /// One chat message. CreateTime feeds both time bases, and this view sets ShowTime to 1 when
    /// the message should show its time.
    /// </summary>
    [Serializable]
    public class ClassChatInfo : SQLTable
    {
        [DataType(SQLType.INTEGER)]
        public int Uid;
        [DataType(SQLType.TEXT)]
        public string Content;
        [DataType(SQLType.INTEGER)]
        public int ClassID;
        public DateTime CreateTime;
        [DataType(SQLType.TEXT)]
        public string RealName;
        [DataType(SQLType.TEXT)]
        public string HeadPath;
        [DataType(SQLType.INTEGER)]
        public int ID;
        public byte ShowTime;//0:隐藏 1:显示
        public byte isInitial;
    }
}
