/*
 * Shows a paged task list with two tabs whose meaning depends on whether the signed-in user is a
 * teacher or a student. Switching tabs clears the list, resets paging and requests page 1. Later
 * pages are requested when the scroll group reports the bottom. Each teacher request turns
 * `loading` on and disables the tabs, and its reply re-enables them, adds one TaskItem per task
 * and advances `page`. An empty reply records `maxPage` and stops further requests for that tab.
 */
using UnityEngine;
using RabbitSQLite;
using BralaDor;
using UnityEngine.UI;
using System;

namespace ObvaZa
{
    public class NewTaskPanel : MainPanel,IAutomationField
    {
        [ViewTreeField]
        NavTags NavTags;
        [ViewField]
        RectTransform Content;

        protected View parentView;
        ScrollVerticalGroup group;

        /// <summary>
        /// Next page number to request. It starts at 1, goes up by one after each non-empty reply,
        /// and a tab switch resets it to 1.
        /// </summary>
        int page = 1;
        /// <summary>
        /// The page number whose reply came back empty. While `page` equals it, the request methods
        /// return at once. 0 means no end has been found yet, because `page` never drops below 1.
        /// </summary>
        int maxPage;

        AssetBundle icos;

        /// <summary>
        /// Set by a tab switch and cleared by the first reply for the new tab. While it is set, the
        /// scroll handler in Show requests nothing.
        /// </summary>
        bool initContent;

        /// <summary>
        /// True while a page request is waiting for its reply.
        /// </summary>
        bool loading;

        public NewTaskPanel(View parentView, DataModel data) {this.parentView = parentView; this.data = data;}

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);

            Controller.Call<Routes>().GetTaskLore(delegate(TaskLore[] datas) { });

            // Sprite bundle owned by the parent MainView. CreateTeacherTaskItem looks up each
            // task's icon in it.
            icos = (parentView as MainView).icos;
            group = Content.GetComponent<ScrollVerticalGroup>();

            NavTags.ForeachChange(delegate(NavTagsItem item) 
            {
                // The list is emptied at once here, and the first reply for the new tab empties it
                // again before adding rows.
                UnityUtility.ClearImmediate(Content,true);
                // The tabs stay locked until a reply handler re-enables them.
                NavTags.SetItemsInteractable(false);
                
                initContent = true;
                page = 1;
                switch (item.index)
                {
                    case 0: 
                        // Resetting the end marker lets the new tab page from 1 again, even if the
                        // previous tab had reached its last page.
                        maxPage = 0;
                        GetUserTaskI();
                        break;
                    case 1:
                        maxPage = 0;
                        GetUserTaskII();
                        break;
                    default: break;
                }
            }, true);

            LoadNormalData();
            SetTitle();
        }

        public override void SetTitle()
        {
            base.SetTitle();
            ViewWrapper.Title.BackState(false);
            if (UserMger.Ins.User.IdentityType == IdentityType.Teacher)
            {
                // Only teachers get the right-hand "+" dropdown. Its options are "Create task" and
                // "Delete task", and choosing option 0 opens the task editor through
                // CreateTask(0).
                GameObject go = ViewWrapper.Title.SetCustom(TitleCustom.Right, "ViewItem/NormalItem/Plus");
                RabbitDropdown dropdown = go.GetComponent<RabbitDropdown>();
                dropdown.options.Add(new Dropdown.OptionData("创建任务"));
                dropdown.options.Add(new Dropdown.OptionData("删除任务"));
                // Each time the dropdown opens, its list is made 15 units taller than its current
                // size.
                dropdown.onDropDown.AddListener(delegate(GameObject go1) {
                    var sizeDelta = go1.GetComponent<RectTransform>().sizeDelta;
                    go1.GetComponent<RectTransform>().sizeDelta = new Vector2(sizeDelta.x, sizeDelta.y + 15);});
                dropdown.onValueChanged.AddListener(delegate(int index) 
                {
                    switch (index)
                    {
                        case 0:CreateTask(0);break;
                        case 1:
                            break;
                        default:break;
                    }

                });
            }
           
        }

        public override void Show()
        {
            base.Show();
            // `state` true asks for the next page. A request is made only when no tab switch is
            // pending and no request is in flight, and it goes to the tab that is active at that
            // moment.
            group.action += delegate(bool state)
            {
                if (state && !initContent && !loading)
                {
                    if (NavTags.ActiveItem().index == 0)
                    {
                        GetUserTaskI();
                    }
                    else if (NavTags.ActiveItem().index == 1)
                    {
                        GetUserTaskII();
                    }
                }
            };

            group.Init(delegate()
            {

            });
        }

        protected override void  OnEnable()
        {
 	        base.OnEnable();
            if (UserMger.Ins.isLogin)
            {
                if (UserMger.Ins.User.IdentityType == IdentityType.Teacher)
                {
                    // The tab labels follow the role. For teachers they read "Sent tasks" and
                    // "Unsent tasks", matching the sent and not-sent requests behind tabs 0 and 1.
                    // For students they read "New tasks" and "Completed tasks".
                    UnityUtility.FindChild<Text>(NavTags.items[0].toggle, string.Empty).text = "已下发任务";
                    UnityUtility.FindChild<Text>(NavTags.items[1].toggle, string.Empty).text = "未下发任务";
                }
                if (UserMger.Ins.User.IdentityType == IdentityType.Student)
                {
                    UnityUtility.FindChild<Text>(NavTags.items[0].toggle, string.Empty).text = "新任务";
                    UnityUtility.FindChild<Text>(NavTags.items[1].toggle, string.Empty).text = "已完成任务";
                }
            }
        }

        public override void LoadNormalData()
        {
            base.LoadNormalData();
        }

        void CreateTask(int index)
        {
            NormalData data = new NormalData();
            data.index = index;
            // The NormalData index is the only thing passed to the task view, and it tells that
            // view which action was picked.
            Controller.Call<Page>().ToTaskView(this, DataModel.CreateDatas(data));
        }

        void GetUserTaskI()
        {
            if (UserMger.Ins.User.IdentityType == IdentityType.Teacher)
            {
                GetTeacherTaskI();
            }
            else if (UserMger.Ins.User.IdentityType == IdentityType.Student)
            {
                GetStudentTaskI();
            }
        }

        void GetUserTaskII()
        {
            if (UserMger.Ins.User.IdentityType == IdentityType.Teacher)
            {
                GetTeacherTaskII();
            }
            else if(UserMger.Ins.User.IdentityType == IdentityType.Student)
            {
                GetStudentTaskII();
            }
        }

        void GetTeacherTaskI()
        {
            // Example: pages 1 and 2 return tasks and page 3 returns none. `maxPage` then becomes
            // 3 while `page` stays 3, so every later scroll request stops here until a tab switch
            // resets both values.
            if (page == maxPage)
                return;
            // Setting this flag keeps the scroll handler from sending a second request for the
            // same page before the reply arrives.
            loading = true;
            NavTags.SetItemsInteractable(false);
            Controller.Call<Routes>().GetTeacherSendedTaskByPage(UserMger.Ins.User.ID, page, delegate(MultiTaskInfo infos)
            {
                loading = false;
                // This is the first reply after a tab switch, so the list is cleared before any
                // rows are added.
                if (initContent)
                {
                    UnityUtility.ClearImmediate(Content, true);
                    initContent = false;
                }

                // An empty page marks the end. `page` is not advanced, so it now equals `maxPage`.
                if (infos.list.Length == 0)
                {
                    maxPage = page;
                    NavTags.SetItemsInteractable(true);
                    return;
                }
              
                for (int i = 0; i < infos.list.Length; i++)
                {
                    CreateTeacherTaskItem(infos.list[i], TaskItemType.Send);
                }

                // The page number goes up only after rows have been created, so the next scroll
                // asks for the following page.
                page++;
                NavTags.SetItemsInteractable(true);
            });

        }

        void GetTeacherTaskII()
        {
            if (page == maxPage)
                return;
            Debug.LogError("GetTeacherTaskII:" + DateTime.Now);

            loading = true;
            NavTags.SetItemsInteractable(false);
            // This works like GetTeacherTaskI, but asks for tasks not yet sent and builds NotSend
            // items.
            Controller.Call<Routes>().GetTeacherNotSendTaskByPage(UserMger.Ins.User.ID, page, delegate(MultiTaskInfo infos)
            {
                loading = false;
                Debug.LogError("GetTaskByPage:" + DateTime.Now);

                if (initContent)
                {
                    UnityUtility.ClearImmediate(Content, true);
                    initContent = false;
                }

                if (infos.list.Length == 0)
                {
                    maxPage = page;
                    NavTags.SetItemsInteractable(true);
                    return;
                }
               
                for (int i = 0; i < infos.list.Length; i++)
                {
                    CreateTeacherTaskItem(infos.list[i], TaskItemType.NotSend);
                }

                page++;
                NavTags.SetItemsInteractable(true);
                Debug.LogError("GetTaskByPageFinished:" + DateTime.Now);
            
            });

        }

        void CreateTeacherTaskItem(TaskInfo info, TaskItemType type)
        {
            TaskItem item = new TaskItem(type, DataModel.CreateDatas(info));
            // The icon asset is named after the task's TaskType value.
            info.sprite = icos.LoadAsset<Sprite>(info.TaskType.ToString());
            item.Created(Content, delegate()
            {
                item.Show();
                // Each row's first child is switched on only after the item has been created and
                // shown. A ScrollItem component is added to the row at the same point.
                item.gameObject.transform.GetChild(0).gameObject.SetActive(true);
                item.gameObject.AddComponent<ScrollItem>();
            });
        }

        void GetStudentTaskI()
        { 
        
        }

        void GetStudentTaskII()
        { 
        
        }

        
        void FlushInfinity()
        {
           
        }
    }
}
