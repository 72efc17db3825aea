/*
 * Shows the logged-in user's tasks in two containers, Panel1 and Panel2, and lets the user narrow
 * them with a side panel of filter toggles or a name search. Teachers and students take separate
 * paths. ProssessData sends a teacher to InitTeacherDataContent and a student to
 * InitStudentDataContent; both fetch through Routes and spawn TaskItem views through
 * CoroutineUtility. The filter lists are built from server data, and each cloned toggle's name
 * holds the ID that the query methods join into comma-separated strings. Several members share
 * state: HadeTypes holds the chosen task types, Majors and dicClass drive which classes are
 * visible, curTasks feeds deletion, and quiry stops OnEnable from overwriting filtered results
 * until Reset clears it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;
using UnityEngine.UI;
using BralaDor;
using System.Globalization;
namespace ObvaZa
{
    /// <summary>
    /// Panel for the task list. It reads UserMger.Ins.User on almost every step, so its behaviour
    /// switches between teacher and student each time a method runs, not once at construction.
    /// </summary>
    public class TaskPanel : MainPanel, IAutomationField
    {
        [ViewTreeField]
        private NavTags NavTags;
        [ViewField]
        private InlineText Text1;
        [ViewField]
        private InlineText Text2;
        [ViewField]
        private RectTransform table;
        [ViewField]
        private RectTransform Panel1;
        [ViewField]
        private RectTransform Panel2;
        [ViewField]
        private RectTransform Section3;
        [ViewField]
        private RectTransform Select;
        [ViewField]
        private RectTransform Content;
        [ViewField]
        private RectTransform TaskSidePanel;
        [ViewField]
        private RabbitScrollRect ViewPanel;
        [ViewField]
        private Toggle SelectToggle;
        [ViewField]
        private Button SourceSearchBtn;
        [ViewField]
        private InputField SourceSearch;
        /// <summary>
        /// Wrapper built from the table RectTransform in Initialize. When a teacher has no tasks,
        /// InitNoDataTable puts create-task buttons in its first column.
        /// </summary>
        private Table m_table;
        protected View parentView;
        /// <summary>
        /// Sprite bundle taken from the parent MainView. Sprites are loaded by the task type number
        /// used as the asset name, so TaskType 3 loads the asset named "3".
        /// </summary>
        private AssetBundle icos;
        /// <summary>
        /// Last task info array from GetUserTaskInfo. The student reload compares its length with
        /// the fresh task list to decide whether to fetch the info and user data again.
        /// </summary>
        private TaskInfo[] infos;
        [ViewField]
        private Toggle TimeToggle;
        [ViewField]
        private Toggle MajorToggle;
        [ViewField]
        private Toggle GradeToggle;
        [ViewField]
        private Toggle ClassToggle;
        [ViewField]
        private Toggle CourseToggle;
        [ViewField]
        private Toggle TypeToggle;
        [ViewField]
        private RectTransform TimeItems;
        [ViewField]
        private RectTransform MajorItems;
        [ViewField]
        private RectTransform GradeItems;
        [ViewField]
        private RectTransform ClassItems;
        [ViewField]
        private RectTransform CourseItems;
        [ViewField]
        private RectTransform TypeItems;
        [ViewField]
        private RectTransform TimeButtons;
        [ViewField]
        private Button StartTime;
        [ViewField]
        private Button EndTime;
        [ViewField]
        private Button Reset;
        [ViewField]
        private Button Sure;
        /// <summary>
        /// Task type toggles gathered by HandleTypes, inactive ones included.
        /// </summary>
        private Toggle[] toggles;
        /// <summary>
        /// Identity seen when the panel was set up. When it differs from the current user's
        /// identity, OnEnable and FlushData rebuild the side panel.
        /// </summary>
        private IdentityType type;
        private string m_startTime;
        private string m_endTime;
        /// <summary>
        /// Set by InquiryTask and cleared by Reset. While true, OnEnable returns before reloading,
        /// so filtered results stay when the panel is enabled again.
        /// </summary>
        private bool quiry = false;
        /// <summary>
        /// When true, the next student load calls InitTaskItems to fetch info and user data again
        /// instead of reusing the cached copies. OnEnable sets it, and the first student load
        /// clears it.
        /// </summary>
        private bool init = true;
        /// <summary>
        /// Placeholder shown when a student has no tasks. At most one exists at a time, and it is
        /// destroyed once tasks arrive.
        /// </summary>
        private NoDataItem nodata;
        /// <summary>
        /// Per-user task records from GetUserTaskData. CreateStudentTaskItem reads the current and
        /// total scores of TaskType 6 tasks from here.
        /// </summary>
        private TaskInfo[] userTaskData;
        /// <summary>
        /// Last fetched list, or the search matches after SearchCreateTaskItems has run.
        /// </summary>
        private List<TaskInfo> userTask = new List<TaskInfo>();
        /// <summary>
        /// Grey label colour for filter toggles that are off; 50/255 gives about 0.196 per channel.
        /// Toggles that are on use white.
        /// </summary>
        private Color defaultColor = new Color(50f / 255f, 50f / 255f, 50f / 255f);
        /// <summary>
        /// Dates picked in the start and end pickers. They hold default(DateTime) until a date is
        /// chosen, and the query methods compare them to reject an end that falls before the start.
        /// </summary>
        private DateTime _tempStartTime;
        private DateTime _tempEndTime;
        /// <summary>
        /// True on the first tab and false on the second. InquiryTask uses it to choose the teacher
        /// query.
        /// </summary>
        private bool Sended = true;
        /// <summary>
        /// Maps each class entry to its cloned toggle, so MajorChange can show only the classes
        /// that belong to the selected majors.
        /// </summary>
        private Dictionary<ClassInfo, GameObject> dicClass = new Dictionary<ClassInfo, GameObject>();
        /// <summary>
        /// IDs of the major toggles that are on, parsed from the toggle names.
        /// </summary>
        private HashSet<int> Majors = new HashSet<int>();
        /// <summary>
        /// Results of the latest teacher-style query after type filtering. It is cleared at the
        /// start of each query.
        /// </summary>
        private List<TaskInfo> QuiryTasks = new List<TaskInfo>();
        /// <summary>
        /// Task type IDs of the type toggles that are on. The listeners set up in HandleTypes keep
        /// it in step with the toggles.
        /// </summary>
        private HashSet<int> HadeTypes = new HashSet<int>();
        /// <summary>
        /// Stores the parent view, which Initialize later casts to MainView to reach the icon
        /// bundle, and the data model.
        /// </summary>
        public TaskPanel(View parentView, DataModel data)
        {
            this.parentView = parentView;
            this.data = data;
        }
        /// <summary>
        /// 初始化
        /// </summary>
        protected override void Initialize(GameObject go)
        {
            // Caches the identity so that OnEnable and FlushData can detect when the user type
            // changes.
            base.Initialize(go);
            this.type = UserMger.Ins.User.IdentityType;
            UnityUtility.SetClick(SourceSearchBtn, SearchBtnClicked);
            // Asynchronous prefetch, so infos stays null until this callback runs.
            Controller.Call<Routes>().GetUserTaskInfo(UserMger.Ins.User.ID, (taskinfos) =>
            {
                this.infos = taskinfos;
            });
            m_table = Table.Match(table);
            // The explicit cast throws InvalidCastException if the parent view is not a MainView.
            icos = ((MainView)parentView).icos;
            // Tab 0 lists tasks already sent and tab 1 tasks not yet sent. For a teacher, each
            // switch clears every filter list and rebuilds it from a different source. Tab 1 hides
            // the class, grade and major groups because QuiryTeacherNotTask sends only course,
            // type and time filters.
            NavTags.ForeachChange((item) =>
            {
                
                if (item.index == 0)
                {
                    Sended = true;
                    if (UserMger.Ins.User.IdentityType == IdentityType.Teacher)
                    {
                        ClassItems.parent.gameObject.SetActive(true);
                        GradeItems.parent.gameObject.SetActive(true);
                        MajorItems.parent.gameObject.SetActive(true);
                        ClearItems();
                        InitTeacherSidePanel();
                    }
                }
                if (item.index == 1) { 
                    Sended = false;
                    if (UserMger.Ins.User.IdentityType == IdentityType.Teacher)
                    {
                        ClassItems.parent.gameObject.SetActive(false);
                        GradeItems.parent.gameObject.SetActive(false);
                        MajorItems.parent.gameObject.SetActive(false);
                        ClearItems();
                        InitTeacherNotSidePanel();
                    }
                }
            }, true);
            // Opens or closes the filter side panel. InquiryTask and the query callbacks switch
            // this toggle off to close the panel after a search.
            SelectToggle.onValueChanged.AddListener((value) =>
            {
                TaskSidePanel.gameObject.SetActive(value);
            });
            // Besides the listeners, SetListeners also builds the side panel for the current
            // identity.
            SetListeners();
            // Pull-to-refresh. If a drag ends with the content pulled below -300 in local y, the
            // list is reloaded.
            ViewPanel.onEndEndDrag += (data) =>
            {
                ViewWrapper.CloseLoadingState(true);
                if(ViewPanel.content.localPosition.y < -300)
                {
                    ProssessData();
                }
            };
            ViewWrapper.CloseLoadingState(true);
        }
        /// <summary>
        /// 唤醒
        /// </summary>
        protected override void OnEnable()
        {
            // Empties both task containers before any reload.
            base.OnEnable();
            ViewWrapper.CloseLoadingState(true);
            Panel1.ClearImmediate(true);
            Panel2.ClearImmediate(true);
            // Nothing is loaded while logged out. The tab captions are then set per identity: sent
            // and unsent for a teacher, new and completed for a student.
            if (UserMger.Ins.isLogin)
            {
                if (UserMger.Ins.User.IdentityType == IdentityType.Teacher)
                {
                    UnityUtility.FindChild<Text>(NavTags.items[0].toggle, string.Empty).text = "已下发任务";
                    UnityUtility.FindChild<Text>(NavTags.items[1].toggle, string.Empty).text = "未下发任务";
                }
                if (UserMger.Ins.User.IdentityType == IdentityType.Student)
                {
                    UnityUtility.FindChild<Text>(NavTags.items[0].toggle, string.Empty).text = "新任务";
                    UnityUtility.FindChild<Text>(NavTags.items[1].toggle, string.Empty).text = "已完成任务";
                }
                // On a change of identity, hides any placeholder, empties the containers and
                // rebuilds the side panel before the data reload.
                if (type != UserMger.Ins.User.IdentityType)
                {
                    if (nodata != null)
                        nodata.gameObject.SetActive(false);
                    Panel1.ClearImmediate(false);
                    Panel2.ClearImmediate(false);
                    InitSidePanel();
                }
                // Keeps an active filter result on screen; Reset clears the flag.
                if (quiry)
                    return;
                // Forces the student path to fetch info and user data again rather than trust the
                // caches.
                init = true;
                ProssessData();
            }
        }
        protected override void OnDisable()
        {
            base.OnDisable();
            ViewWrapper.CloseLoadingState(false);
        }
        /// <summary>
        /// 初始化数据
        /// </summary>
        protected override void InitializeData()
        {
            base.InitializeData();
        }
        /// <summary>
        /// 刷新数据
        /// </summary>
        public override void FlushData()
        {
            // Updates the cached identity first, so the rebuild is not repeated until the identity
            // changes again.
            if (type != UserMger.Ins.User.IdentityType)
            {
                type = UserMger.Ins.User.IdentityType;
                InitSidePanel();
            }
        }
        /// <summary>
        /// Wires every fixed filter control once. Course, class, grade and major toggles are cloned
        /// later, so their listeners are attached when they are created.
        /// </summary>
        private void SetListeners()
        {
            // Preset time-range toggles, inactive ones included. Turning one on disables the start
            // and end date buttons and clears their text, which makes the query methods skip the
            // custom range; turning it off enables them again.
            Toggle[] times = TimeItems.GetComponentsInChildren<Toggle>(true);
            foreach (var item in times)
            {
                item.onValueChanged.AddListener((state) =>
                {
                    StartTime.interactable = !state;
                    EndTime.interactable = !state;
                    StartTime.FindChild<Text>(string.Empty).text = string.Empty;
                    EndTime.FindChild<Text>(string.Empty).text = string.Empty;
                    ChangeLabelColor(item.gameObject, state);
                });
            }
            // Each section toggle expands or collapses its own list. The time section also shows
            // or hides the date buttons.
            TimeToggle.onValueChanged.AddListener((state) =>
            {
                TimeItems.gameObject.SetActive(state);
                TimeButtons.gameObject.SetActive(state);
            });
            MajorToggle.onValueChanged.AddListener((state) =>
            {
                MajorItems.gameObject.SetActive(state);
            });
            GradeToggle.onValueChanged.AddListener((state) =>
            {
                GradeItems.gameObject.SetActive(state);
            });
            ClassToggle.onValueChanged.AddListener((state) =>
            {
                ClassItems.gameObject.SetActive(state);
            });
            CourseToggle.onValueChanged.AddListener((state) =>
            {
                CourseItems.gameObject.SetActive(state);
            });
            TypeToggle.onValueChanged.AddListener((state) =>
            {
                TypeItems.gameObject.SetActive(state);
            });
            // A new DatePickerModal is created under this panel on each click. The chosen date is
            // stored in _tempStartTime and shown as yyyy-MM-dd, and the query methods read that
            // text back.
            StartTime.onClick.AddListener(() =>
            {
                NormalData data1 = new NormalData();
                data1.index = 1;
                DatePickerModal modal = new DatePickerModal(DateTime.Now, DataModel.CreateDatas(data1));
                modal.Created(rectTransform, () =>
                {
                    modal.Show();
                    modal.onDateSelected += (dt) =>
                    {
                        StartTime.FindChild<Text>(string.Empty).text = string.Empty;
                        _tempStartTime = dt;
                        StartTime.FindChild<Text>(string.Empty).text = dt.ToString("yyyy-MM-dd");
                    };
                });
            });
            // Same as the start picker, with one check. If the end is not strictly after the start
            // (TotalDays of zero or less, for example the same day picked twice), a message is
            // shown, but the date is still stored and displayed.
            EndTime.onClick.AddListener(() =>
            {
                NormalData data1 = new NormalData();
                data1.index = 1;
                DatePickerModal modal = new DatePickerModal(DateTime.Now, DataModel.CreateDatas(data1));
                modal.Created(rectTransform, () => {
                    modal.Show();
                    modal.onDateSelected += (dt) => {
                        var time = dt - _tempStartTime;
                        _tempEndTime = dt;
                        if ((_tempEndTime - _tempStartTime).TotalDays <= 0)
                        {
                            ModalUtility.NormalModal("请核对时间条件信息!");
                        }
                        EndTime.FindChild<Text>(string.Empty).text = dt.ToString("yyyy-MM-dd");
                        var tps = RabbitUtility.FormatTimeSpan(dt, _tempStartTime);
                    };
                });
            });
            // Clears quiry so the next OnEnable reloads normally, then switches every active
            // filter toggle off. Each toggle's own listener then removes its ID from HadeTypes or
            // Majors and greys the label. Clearing the date text makes the query methods ignore
            // the stored picker dates.
            Reset.onClick.AddListener(() =>
            {
                quiry = false;
                DisOnToggles(TimeItems);
                DisOnToggles(MajorItems);
                DisOnToggles(GradeItems);
                DisOnToggles(ClassItems);
                DisOnToggles(CourseItems);
                DisOnToggles(TypeItems);
                StartTime.FindChild<Text>(string.Empty).text = string.Empty;
                EndTime.FindChild<Text>(string.Empty).text = string.Empty;
            });
            // HandleTypes wires the type toggles that already exist in the prefab. InitSidePanel
            // then builds the data-driven lists for the current identity.
            Sure.onClick.AddListener(InquiryTask);
            HandleTypes();
            InitSidePanel();
        }
        /// <summary>
        /// Hides the student placeholder before dispatching, so a teacher reload never shows it.
        /// </summary>
        private void ProssessData()
        {
            if (nodata != null)
                nodata.gameObject.SetActive(false);
            if (UserMger.Ins.User.IdentityType == IdentityType.Teacher)
            {
                InitTeacherDataContent();
            }
            if (UserMger.Ins.User.IdentityType == IdentityType.Student)
            {
                InitStudentDataContent();
            }
        }
        /// <summary>
        /// Fetches task info and then user task data in sequence, storing both before FlushTaskitem
        /// runs. CreateStudentTaskItem needs userTaskData to be set to resolve TaskType 6 scores.
        /// The datas argument is the list already fetched and is passed through unchanged.
        /// </summary>
        private void InitTaskItems(TaskInfo[] datas)
        {
            Controller.Call<Routes>().GetUserTaskInfo(UserMger.Ins.User.ID, (taskinfos) =>
            {
                Controller.Call<Routes>().GetUserTaskData(UserMger.Ins.User.ID, (userData) =>
                {
                    userTaskData = userData;
                    infos = taskinfos;
                    FlushTaskitem(datas);
                });
            });
        }
        /// <summary>
        /// A null list returns without touching the containers. Otherwise the teacher empty-state
        /// section is hidden and the containers are rebuilt.
        /// </summary>
        private void FlushTaskitem(TaskInfo[] datas)
        {
            if (datas == null)
            {
                return;
            }
            Section3.gameObject.SetActive(false);
            Panel1.ClearImmediate(false);
            Panel2.ClearImmediate(false);
            CreateStudentTaskItems(datas);
        }
        /// <summary>
        /// 搜索按钮点击
        /// </summary>
        /// <param name="btn">按钮</param>
        private void SearchBtnClicked(Button btn)
        {
            // Fetches a fresh list for the current identity instead of filtering what is on
            // screen, then matches task names against the search text.
            if (UserMger.Ins.User.IdentityType == IdentityType.Student)
            {
                Controller.Call<Routes>().GetUserTask(UserMger.Ins.User.ID, (datas) =>
                {
                    SearchCreateTaskItems(datas, IdentityType.Student);
                });
            }
            else if (UserMger.Ins.User.IdentityType == IdentityType.Teacher)
            {
                Controller.Call<Routes>().GetTask(UserMger.Ins.User.ID, (datas) =>
                {
                    SearchCreateTaskItems(datas, IdentityType.Teacher);
                });
            }
        }
        private void SearchCreateTaskItems(TaskInfo[] datas, IdentityType type)
        {
            // string.Contains is ordinal and case-sensitive. "Quiz" matches "Weekly Quiz" but not
            // "weekly quiz", and an empty search text matches every task.
            userTask.Clear();
            Panel1.ClearImmediate(false);
            Panel2.ClearImmediate(false);
            foreach (var item in datas)
            {
                if (item.TaskName.Contains(SourceSearch.text))
                {
                    userTask.Add(item);
                }
            }
            // Switches on the parameter, which hides the type field of the same name.
            switch (type)
            {
                case IdentityType.Student:
                    {
                        CreateStudentTaskItems(userTask.ToArray());
                    }
                    break;
                case IdentityType.Teacher:
                    {
                        CreateTeacherTaskItem(userTask.ToArray());
                    }
                    break;
            }
        }
        /// <summary>
        /// 教师内容初始化
        /// </summary>
        private void InitTeacherDataContent()
        {
            // Shows the loading state until CreateTeacherTaskItem or the empty branch clears it.
            ViewWrapper.LoadingState(true);
            var str = Config.config.GetServerUrl("gettask-{0}", UserMger.Ins.User.ID);
            Controller.Call<Routes>().GetTask(UserMger.Ins.User.ID, (datas) =>
            {
                userTask = datas.ToList();
                // The empty-state section is visible only when the teacher has no tasks.
                Section3.gameObject.SetActive(datas.Length == 0);
                if (datas.Length == 0)
                {
                    ViewWrapper.LoadingState(false);
                    // Gives each row of the empty table a create-task button. Execution then
                    // continues, so CreateTeacherTaskItem still runs with an empty array and
                    // resets curTasks.
                    InitNoDataTable();
                }
                Panel1.ClearImmediate(false);
                Panel2.ClearImmediate(false);
                CreateTeacherTaskItem(datas);
            });
        }

        private void CreateTeacherTaskItem(TaskInfo[] datas)
        {
            // Clears curTasks so that deletion only sees items from this batch.
            ViewWrapper.CloseLoadingState(false);
            ViewWrapper.LoadingState(false);
            curTasks.Clear();
            for (int i = 0; i < datas.Length; i++)
            {
                var item = datas[i];
                // item is declared inside the loop body, so each deferred callback captures its
                // own task. The callback skips tasks whose MatchID is not 0.
                CoroutineUtility.CoolStart(() =>
                {
                    if (item.MatchID != 0)
                       return;
                    // A task with at least one user count becomes Ok and goes to Panel1. Otherwise
                    // it becomes Send and goes to Panel2.
                    bool answered = item.UserCount > 0;
                    TaskItemType state = answered ? TaskItemType.Ok : TaskItemType.Send;
                    item.sprite = icos.LoadAsset<Sprite>(item.TaskType.ToString());
                    TaskItem info = new TaskItem(state, DataModel.CreateDatas(item));
                    RectTransform rt = state == TaskItemType.Ok ? Panel1 : Panel2;
                    info.Created(rt, () =>
                    {
                        info.Show();
                    });
                    curTasks.Add(info);
                }, 5);
            }
        }
        private void InitStudentDataContent()
        {
            ViewWrapper.LoadingState(true);
            //获取数据
            Controller.Call<Routes>().GetUserTask(UserMger.Ins.User.ID, (datas) =>
            {
                #region 没有数据的情况
                // With no tasks, creates the placeholder only once; a second empty load returns
                // early and keeps the existing one.
                if (datas.Length == 0)
                {
                    ViewWrapper.LoadingState(false);
                    if (nodata != null)
                        return;
                    nodata = new NoDataItem("还没有任务，邀请老师下发一份吧");
                    nodata.Created(rectTransform, () =>
                    {
                        nodata.Show();
                    });
                    // Waits one frame, then moves the placeholder to childCount - 2, just before
                    // the last child. With five children that is index 3.
                    RabbitUtility.WaitFrame(() =>
                    {
                        nodata.rectTransform.SetSiblingIndex(rectTransform.childCount - 2);
                    }, 1);
                    return;
                }
                else
                {
                    // Tasks exist, so any earlier placeholder is destroyed and the reference
                    // cleared.
                    if (nodata != null)
                        nodata.Destroy();
                    nodata = null;
                }
                #endregion
                userTask = datas.ToList();
                // The first load after an enable always fetches again. Later loads fetch again
                // only when the task count differs from infos; otherwise the cached userTaskData
                // is reused.
                if (init)
                {
                    InitTaskItems(datas);
                    init = false;
                }
                else
                {
                    if (datas.Length != infos.Length)
                        InitTaskItems(datas);
                    else
                    {
                        FlushTaskitem(datas);
                    }
                }
            });
        }
        private void CreateStudentTaskItems(TaskInfo[] datas)
        {
            // Keeps the first task for each TaskID. Task IDs [4, 7, 4] become [4, 7]. The Where
            // scan runs over the growing list, so the cost grows with the square of the count.
            List<TaskInfo> data = new List<TaskInfo>();
            for (int i = 0; i < datas.Length; i++)
            {
                var item = datas[i];
                if (data.Where(x => x.TaskID == item.TaskID).Count() == 0)
                {
                    data.Add(item);
                }
            }
            foreach (var item in data)
            {
                // Tasks with a MatchID other than 0 are skipped. Each remaining task is spawned by
                // its own deferred callback.
                if (item.MatchID != 0)
                    continue;
                CoroutineUtility.CoolStart(() =>
                {
                    CreateStudentTaskItem(item);
                }, 5);
            }
        }
        private void CreateStudentTaskItem(TaskInfo item)
        {
            ViewWrapper.CloseLoadingState(false);
            ViewWrapper.LoadingState(false);
            curTasks.Clear();
            bool answered = false;
            // For TaskType 6 the score comes from the first userTaskData record with the same
            // TaskID. First() throws InvalidOperationException when no record matches. The task
            // counts as answered once it has a score other than zero or is over time.
            if (item.TaskType==6)
            {
                var subinfo = userTaskData.Where(x => x.TaskID == item.TaskID).First();
                item.CurrentScore = subinfo.CurrentScore;
                item.TotalScore = subinfo.TotalScore;
                if (subinfo.CurrentScore != 0 || subinfo.IsOverTime())
                {
                    answered = true;
                }
            }
            else if (item.IsOverTime() || item.IsComplate())
            {
                answered = true;
            }
            // Student items always use the Send state. Only the container differs: unanswered
            // tasks go to Panel1, under the first tab, and answered tasks to Panel2.
            TaskItemType state = TaskItemType.Send;
            item.sprite = icos.LoadAsset<Sprite>(item.TaskType.ToString());
            TaskItem info = new TaskItem(state, DataModel.CreateDatas(item));
            RectTransform rt = answered ? Panel2 : Panel1;
            info.Created(rt, () =>
            {
                info.Show();
            });
            curTasks.Add(info);
        }
        /// <summary>
        /// 侧边栏初始化
        /// </summary>
        private void InitSidePanel()
        {
            // The major, grade, class and course groups are shown only to teachers. Their lists
            // are emptied here.
            MajorItems.parent.gameObject.SetActive(UserMger.Ins.User.IdentityType == IdentityType.Teacher);
            MajorItems.ClearImmediate(1, true);
            GradeItems.parent.gameObject.SetActive(UserMger.Ins.User.IdentityType == IdentityType.Teacher);
            GradeItems.ClearImmediate(1, true);
            ClassItems.parent.gameObject.SetActive(UserMger.Ins.User.IdentityType == IdentityType.Teacher);
            ClassItems.ClearImmediate(1, true);
            CourseItems.parent.gameObject.SetActive(UserMger.Ins.User.IdentityType == IdentityType.Teacher);
            CourseItems.ClearImmediate(1, true);
            // Teachers' lists are filled when the tab change listener set up in Initialize runs.
            // Students' lists are filled here.
            var student = UserMger.Ins.User.IdentityType == IdentityType.Student;
            if (student)
            {
                InitStudentSidePanel();
            }
        }
        private void InitStudentSidePanel()
        {
            // Students get only the course and class groups.
            MajorItems.parent.gameObject.SetActive(false);
            GradeItems.parent.gameObject.SetActive(false);
            CourseItems.parent.gameObject.SetActive(true);
            Controller.Call<Routes>().GetTaskFilterCourse(UserMger.Ins.User.IdentityType, UserMger.Ins.User.ID, (datas) =>
            {
                // The first child serves as the template. Its name and label are overwritten for
                // each entry and then cloned with AddChild, so every clone's name carries the ID
                // the queries read. The template keeps the last values written.
                GameObject obj = CourseItems.GetChild(0).gameObject;
                // With no courses, one disabled item named "No" is added so the section is not
                // left empty.
                if (datas.Length==0)
                {
                    obj.name = "No";
                    obj.FindChild<Text>("Label").text = "暂无课程";
                    GameObject curItem1 = CourseItems.AddChild(obj);
                    curItem1.GetComponent<Toggle>().interactable =false;
                    curItem1.SetActive(true);
                }
                foreach (var item in datas)
                {
                    
                    // Entries missing a course name are skipped.
                    if (item.CourseName != null && item.CourseID != null)
                    {
                        obj.name = item.CourseID.ToString();
                        obj.FindChild<Text>("Label").text = item.CourseName;
                        GameObject curItem = CourseItems.AddChild(obj);
                        curItem.SetActive(true);
                        curItem.GetComponent<Toggle>().onValueChanged.AddListener((state) =>
                        {
                            ChangeLabelColor(curItem, state);
                        });
                    }
                }
            });
            ClassItems.parent.gameObject.SetActive(true);
            Controller.Call<Routes>().GetTaskFilterClass(UserMger.Ins.User.IdentityType, UserMger.Ins.User.ID, (classdata) =>
            {
                // Same template pattern as the courses. Each class clone is also registered in
                // dicClass.
                GameObject classobj = ClassItems.GetChild(0).gameObject;
                if (classdata.Length == 0)
                {
                    // The placeholder for "no class" gets an empty name and a disabled toggle.
                    classobj.name = string.Empty;
                    classobj.FindChild<Text>("Label").text = "请加入班级";
                    GameObject curItem1 = ClassItems.AddChild(classobj);
                    curItem1.GetComponent<Toggle>().interactable = false;
                    curItem1.SetActive(true);
                }
                foreach (var item1 in classdata)
                {
                    classobj.name = item1.Cid.ToString();
                    classobj.FindChild<Text>("Label").text = item1.ClassName;
                    GameObject curItem = ClassItems.AddChild(classobj);
                    dicClass.Add(item1, curItem);
                    curItem.SetActive(true);
                    curItem.GetComponent<Toggle>().onValueChanged.AddListener((state) =>
                    {
                        ChangeLabelColor(curItem, state);
                    });
                }
            });
        }
        private void InitTeacherSidePanel()
        {
            //学段
            Controller.Call<Routes>().GetTaskFilterGrade(UserMger.Ins.User.IdentityType, UserMger.Ins.User.ID, (datas) =>
            {
                GameObject obj = GradeItems.GetChild(0).gameObject;
                if (datas.Length == 0)
                {
                    AddNullItem(GradeItems, obj);
                }
                //学段组
                ToggleGroup grade = GradeItems.GetComponent<ToggleGroup>();
                foreach (var item in datas)
                {
                    obj.name = item.GradeID.ToString();
                    obj.FindChild<Text>("Label").text = item.GradeName;
                    // The group is set on the template before cloning, so every grade clone joins
                    // the same ToggleGroup and only one grade can be on. This matches the single
                    // gid sent by QuiryTeacherTask.
                    obj.GetComponent<Toggle>().group = grade;
                    GameObject curItem = GradeItems.AddChild(obj);
                    curItem.SetActive(true);
                    curItem.GetComponent<Toggle>().onValueChanged.AddListener((state) =>
                    {
                        ChangeLabelColor(curItem, state);
                    });
                }
            });
            Controller.Call<Routes>().GetTaskFilterClass(UserMger.Ins.User.IdentityType, UserMger.Ins.User.ID, (datas) =>
            {
                GameObject obj = ClassItems.GetChild(0).gameObject;
                // Emptied before refilling so that MajorChange never touches class objects from an
                // earlier build.
                dicClass.Clear();
                if (datas.Length == 0)
                {
                    AddNullItem(ClassItems, obj);
                }
                foreach (var item in datas)
                {
                    obj.name = item.Cid.ToString();
                    obj.FindChild<Text>("Label").text = item.ClassName;
                    GameObject curItem = ClassItems.AddChild(obj);
                    dicClass.Add(item, curItem);
                    curItem.SetActive(true);
                    curItem.GetComponent<Toggle>().onValueChanged.AddListener((state) =>
                    {
                        ChangeLabelColor(curItem, state);
                    });
                }
            });
            //专业
            Controller.Call<Routes>().GetTaskFilterMajor(UserMger.Ins.User.IdentityType, UserMger.Ins.User.ID, (datas) =>
            {
                GameObject obj = MajorItems.GetChild(0).gameObject;
                if (datas.Length == 0)
                {
                    AddNullItem(MajorItems, obj);
                }
                foreach (var item in datas)
                {
                    obj.name = item.MajorID.ToString();
                    obj.FindChild<Text>("Label").text = item.MajorName;
                    GameObject curItem = MajorItems.AddChild(obj);
                    curItem.SetActive(true);
                    curItem.GetComponent<Toggle>().onValueChanged.AddListener((state) =>
                    {
                        // After updating the label colour and class visibility, sets ClassToggle
                        // to the opposite value and back one frame later. This re-runs its
                        // listener, switching ClassItems' active state off and on, or on and off,
                        // while leaving the final value unchanged.
                        ChangeLabelColor(curItem,state);
                        MajorChange(curItem, state);
                        var value = ClassToggle.isOn;
                        Toggle aToggle = ClassToggle;
                        RabbitUtility.WaitFrame(() =>
                        {
                            aToggle.isOn =!value;
                            aToggle.isOn = value;
                        },1);
                    });
                }
            });

            //课程信息
            Controller.Call<Routes>().GetTaskFilterCourse(UserMger.Ins.User.IdentityType, UserMger.Ins.User.ID, (datas) =>
            {
                GameObject obj = CourseItems.GetChild(0).gameObject;
                if (datas.Length == 0)
                {
                    AddNullItem(CourseItems, obj);
                }
                foreach (var item in datas)
                {
                    if (item.CourseName != null && item.CourseID != null)
                    {
                        obj.name = item.CourseID.ToString();
                        obj.FindChild<Text>("Label").text = item.CourseName;
                        GameObject curItem = CourseItems.AddChild(obj);
                        curItem.SetActive(true);
                        curItem.GetComponent<Toggle>().onValueChanged.AddListener((state) =>
                        {
                            ChangeLabelColor(curItem, state);

                        });
                    }
                }
            });
        }
        private void InitTeacherNotSidePanel()
        {
            //课程信息
            Controller.Call<Routes>().GetNotTaskFilterCourse(UserMger.Ins.User.ID, (info) =>
            {
                CourseItems.ClearImmediate(false);
                GameObject obj = CourseItems.GetChild(0).gameObject;
                foreach (var item in info)
                {
                    if (item.CourseName != null && item.CourseID != null)
                    {
                        obj.name = item.CourseID.ToString();
                        obj.FindChild<Text>("Label").text = item.CourseName;
                        GameObject curItem = CourseItems.AddChild(obj);
                        curItem.SetActive(true);
                        curItem.GetComponent<Toggle>().onValueChanged.AddListener((state) =>
                        {
                            ChangeLabelColor(curItem, state);
                        });
                    }
                }
            });
        }
        private void InquiryTask()
        {
            // Marks a filter as active so OnEnable keeps the results, and closes the side panel.
            quiry = true;
            SelectToggle.isOn = false;
            if (UserMger.Ins.User.IdentityType == IdentityType.Teacher)
            {
                // A teacher on the sent tab uses the full filter search; on the not-sent tab, the
                // course and type search.
                if (Sended)
                    QuiryTeacherTask();
                else
                    QuiryTeacherNotTask();
            }
            else if (UserMger.Ins.User.IdentityType == IdentityType.Student)
            {
                // Students go through the same server search as teachers, with info.type carrying
                // the student identity.
                QuiryTeacherTask();
            }
        }
        /// <summary>
        /// Builds time, course, class and type filters locally, then filters the user's full task
        /// list on the client instead of asking the server.
        /// </summary>
        private void QuiryStudentTask()
        {
            string uid = UserMger.Ins.User.ID.ToString();
            IdentityType type = UserMger.Ins.User.IdentityType;
            string cids = string.Empty;
            string coids = string.Empty;
            string types = string.Empty;
            Toggle[] times = TimeItems.GetComponentsInChildren<Toggle>();
            // The manual date text gets a time of day appended so it parses in the "yyyy-MM-dd
            // HH:mm" pattern.
            string _startTime = StartTime.FindChild<Text>(string.Empty).text + " 00:00";
            string _endTime = EndTime.FindChild<Text>(string.Empty).text + "24:00";
            string starttime = string.Empty;
            string endtime = string.Empty;
            // A preset that is on sets the start to 3 days ago (index 0) or 7 days ago (any other
            // index) and the end to now. If several presets are on, the last one wins.
            for (int i = 0; i < times.Length; i++)
            {
                if (times[i].isOn)
                {
                    if (i == 0)
                    {
                        starttime = DateTime.Now.AddDays(-3).ToString("yyyy-MM-dd HH:mm");
                    }
                    else
                    {
                        starttime = DateTime.Now.AddDays(-7).ToString("yyyy-MM-dd HH:mm");
                    }
                    endtime = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                }
            }
            if (!string.IsNullOrEmpty(_startTime) && !string.IsNullOrEmpty(_endTime))
            {
                // A picked end before the picked start shows a message and aborts the query.
                if ((_tempEndTime - _tempStartTime).TotalDays < 0)
                {
                    ModalUtility.NormalModal("请核对时间信息");
                    return;
                }
                starttime = _startTime;
                endtime = _endTime;
            }
            //课程id
            foreach (var item in CourseItems.GetComponentsInChildren<Toggle>())
            {
                if (item.isOn)
                {
                    if (string.IsNullOrEmpty(coids))
                    {
                        coids = item.name;
                    }
                    else
                    {
                        coids = string.Format("{0},{1}", coids, item.name);
                    }
                }
            }
            foreach (var item in ClassItems.GetComponentsInChildren<Toggle>())
            {
                if (item.isOn)
                {
                    if (string.IsNullOrEmpty(cids))
                    {
                        cids = item.name;
                    }
                    else
                    {
                        cids = string.Format("{0},{1}", cids, item.name);
                    }
                }
            }
            //任务类型
            foreach (var item in TypeItems.GetComponentsInChildren<Toggle>())
            {
                if (item.isOn)
                {
                    if (string.IsNullOrEmpty(types))
                    {
                        types = item.name;
                    }
                    else
                    {
                        types = string.Format("{0},{1}", types, item.name);
                    }
                }
            }
            Controller.Call<Routes>().GetUserTask(UserMger.Ins.User.ID, (datas) =>
            {
                if (starttime == null && endtime == null && HadeTypes.Count == 0)
                {
                    return;
                }
                Panel1.ClearImmediate(false);
                Panel2.ClearImmediate(false);
                // The custom ShortDatePattern makes Convert.ToDateTime parse "yyyy-MM-dd HH:mm"
                // strings.
                DateTimeFormatInfo info = new DateTimeFormatInfo();
                info.ShortDatePattern = "yyyy-MM-dd HH:mm";
                TimeSpan span = new TimeSpan();
                TimeSpan span1 = new TimeSpan();
                foreach (var item in datas)
                {
                    // On a parse failure both bounds are set to null. This item and every later
                    // one then fall back to type-only filtering.
                    try
                    {
                        span = Convert.ToDateTime(item.StartTime, info) - Convert.ToDateTime(starttime, info);
                        span1 = Convert.ToDateTime(item.EndTime, info) - Convert.ToDateTime(endtime, info);
                    }
                    catch (Exception)
                    {
                        starttime = null;
                        endtime = null;
                    }
                    if (starttime != null && endtime != null)
                    {
                        // A timed task is shown only if it starts on or before the filter start,
                        // ends on or after the filter end, and its type is selected. In other
                        // words, the task must span the whole range.
                        if (item.IsHaveTime())
                        {
                            if (span.TotalDays <= 0 && span1.TotalDays >= 0 && HadeTypes.Contains(item.TaskType))
                            {
                                CreateStudentTaskItem(item);
                            }
                        }
                        else
                        {
                            // An untimed task is shown when no type is selected or its type is
                            // among the selected ones.
                            if (HadeTypes.Count == 0)
                            {
                                CreateStudentTaskItem(item);
                            }
                            else
                            {
                                if (HadeTypes.Contains(item.TaskType))
                                    CreateStudentTaskItem(item);
                            }
                        }
                    }
                    else
                    {
                        // Without time bounds, only the type filter applies.
                        if (HadeTypes.Count == 0)
                        {
                            CreateStudentTaskItem(item);
                        }
                        else
                        {
                            if (HadeTypes.Contains(item.TaskType))
                                CreateStudentTaskItem(item);
                        }
                    }
                }

                SelectToggle.isOn = false;
            });
        }
        private void QuiryTeacherNotTask()
        {
            // Clears the previous results because the callback appends to them.
            QuiryTasks.Clear();
            QuiryTaskInfo info = new QuiryTaskInfo();
            info.uid = UserMger.Ins.User.ID.ToString();
            Toggle[] times = TimeItems.GetComponentsInChildren<Toggle>();
            string _starttime = StartTime.FindChild<Text>(string.Empty).text;
            string _endtime = EndTime.FindChild<Text>(string.Empty).text;
            // Preset ranges as in the other queries: index 0 means 3 days back, any other index 7
            // days back, ending now.
            for (int i = 0; i < times.Length; i++)
            {
                if (times[i].isOn)
                {
                    if (i == 0)
                    {
                        info.starttime = DateTime.Now.AddDays(-3).ToString("yyyy-MM-dd HH:mm");
                    }
                    else
                    {
                        info.starttime = DateTime.Now.AddDays(-7).ToString("yyyy-MM-dd HH:mm");
                    }
                    info.endtime = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                }
            }
            // Picked dates replace any preset when both date texts are set. The negative-range
            // check uses the stored DateTime values, not the text.
            if (!string.IsNullOrEmpty(_starttime) && !string.IsNullOrEmpty(_endtime))
            {
                if ((_tempEndTime - _tempStartTime).TotalDays < 0)
                {
                    ModalUtility.NormalModal("请核对时间信息");
                    return;
                }
                // Appends day-start and day-end suffixes to the displayed dates.
                info.starttime = _starttime + "00:00";
                info.endtime = _endtime + "24:00";
            }
            //课程id
            foreach (var item in CourseItems.GetComponentsInChildren<Toggle>())
            {
                if (item.isOn)
                {
                    if (string.IsNullOrEmpty(info.coids))
                    {
                        info.coids = item.name;
                    }
                    else
                    {
                        info.coids = string.Format("{0},{1}", info.coids, item.name);
                    }
                }
            }
            //任务类型
            foreach (var item in TypeItems.GetComponentsInChildren<Toggle>())
            {
                if (item.isOn)
                {
                    if (string.IsNullOrEmpty(info.tasktypes))
                    {
                        info.tasktypes = item.name;
                    }
                    else
                    {
                        info.tasktypes = string.Format("{0},{1}", info.tasktypes, item.name);
                    }
                }
            }
            Controller.Call<Routes>().GetNotTaskFilterSearch(info, (datas) =>
            {
                // An empty result shows a message, but execution continues so the containers are
                // still cleared.
                if (datas.Length == 0)
                {
                    ModalUtility.NormalModal("暂无所选条件下的任务内容！");
                }
                // Also filters by HadeTypes on the client. Matches are appended one selected type
                // at a time, so results are grouped by type.
                if (HadeTypes.Count != 0)
                {
                    foreach (var item in HadeTypes)
                    {
                        IEnumerable<TaskInfo> i = datas.Where(x => x.TaskType == item);
                        QuiryTasks.AddRange(i);
                    }
                }
                else
                {
                    QuiryTasks.AddRange(datas);
                }
                // Both identities are checked. The matching one empties the containers and spawns
                // items with its own builder.
                if (UserMger.Ins.User.IdentityType == IdentityType.Student)
                {
                    Panel1.ClearImmediate(false);
                    Panel2.ClearImmediate(false);
                    CreateStudentTaskItems(QuiryTasks.ToArray());
                }
                if (UserMger.Ins.User.IdentityType == IdentityType.Teacher)
                {
                    Panel1.ClearImmediate(false);
                    Panel2.ClearImmediate(false);
                    CreateTeacherTaskItem(QuiryTasks.ToArray());
                }
                SelectToggle.isOn = false;
            });
        }
        /// <summary>
        /// Collects time, major, grade, class and course filters into QuiryTaskInfo for the server
        /// search. Task types are applied afterwards, on the client only.
        /// </summary>
        private void QuiryTeacherTask()
        {
            QuiryTasks.Clear();
            QuiryTaskInfo info = new QuiryTaskInfo();
            info.uid = UserMger.Ins.User.ID.ToString();
            Toggle[] times = TimeItems.GetComponentsInChildren<Toggle>();
            string _starttime = StartTime.FindChild<Text>(string.Empty).text;
            string _endtime = EndTime.FindChild<Text>(string.Empty).text;
            for (int i = 0; i < times.Length; i++)
            {
                if (times[i].isOn)
                {
                    if (i == 0)
                    {
                        info.starttime = DateTime.Now.AddDays(-3).ToString("yyyy-MM-dd HH:mm");
                    }
                    else
                    {
                        info.starttime = DateTime.Now.AddDays(-7).ToString("yyyy-MM-dd HH:mm");
                    }
                    info.endtime = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                }
            }
            if (!string.IsNullOrEmpty(_starttime) && !string.IsNullOrEmpty(_endtime))
            {
                if ((_tempEndTime - _tempStartTime).TotalDays < 0)
                {
                    ModalUtility.NormalModal("请核对时间信息");
                    return;
                }
                info.starttime = _starttime + "00:00";
                info.endtime = _endtime + "24:00";
            }
            //专业id
            foreach (var item in MajorItems.GetComponentsInChildren<Toggle>())
            {
                if (item.isOn)
                {
                    if (string.IsNullOrEmpty(info.mids))
                    {
                        info.mids = item.name;
                    }
                    else
                    {
                        info.mids = string.Format("{0},{1}", info.mids, item.name);
                    }
                }
            }
            //年级id
            foreach (var item in GradeItems.GetComponentsInChildren<Toggle>())
            {
                if (item.isOn)
                {
                    info.gid = item.name;
                }
            }
            //班级id
            foreach (var item in ClassItems.GetComponentsInChildren<Toggle>())
            {
                if (item.isOn)
                {
                    if (string.IsNullOrEmpty(info.cids))
                    {
                        info.cids = item.name;
                    }
                    else
                    {
                        info.cids = string.Format("{0},{1}", info.cids, item.name);
                    }
                }
            }
            //课程id
            foreach (var item in CourseItems.GetComponentsInChildren<Toggle>())
            {
                if (item.isOn)
                {
                    if (string.IsNullOrEmpty(info.coids))
                    {
                        info.coids = item.name;
                    }
                    else
                    {
                        info.coids = string.Format("{0},{1}", info.coids, item.name);
                    }
                }
            }
            info.type = UserMger.Ins.User.IdentityType;
            Controller.Call<Routes>().GetTaskFilterSearch(info, (datas) =>
            {
                if (datas.Length == 0)
                {
                    ModalUtility.NormalModal("暂无所选条件下的任务内容！");
                }
                // Same type post-filter as the not-sent query, grouping results by selected type.
                if (HadeTypes.Count != 0)
                {
                    foreach (var item in HadeTypes)
                    {
                       IEnumerable<TaskInfo> i= datas.Where(x => x.TaskType == item);
                        QuiryTasks.AddRange(i);
                    }
                }
                else
                {
                    QuiryTasks.AddRange(datas);
                }
                if (UserMger.Ins.User.IdentityType == IdentityType.Student)
                {
                    Panel1.ClearImmediate(false);
                    Panel2.ClearImmediate(false);
                    CreateStudentTaskItems(QuiryTasks.ToArray());
                   
                }
                if (UserMger.Ins.User.IdentityType == IdentityType.Teacher)
                {
                    Panel1.ClearImmediate(false);
                    Panel2.ClearImmediate(false);
                    CreateTeacherTaskItem(QuiryTasks.ToArray());
                }
                SelectToggle.isOn = false;
            });
        }
        /// <summary>
        /// Selecting a tab programmatically also fires the tab change listener set up in
        /// Initialize.
        /// </summary>
        public void SetNav(int index)
        {
            NavTags.items[index].Select();
        }
        private void InitNoDataTable()
        {
            // For each row, the button under the first column's "Text" child creates a task, using
            // the index of the cell's parent among its siblings. RemoveAllListeners stops handlers
            // from stacking when the empty table is shown more than once.
            m_table.GetCol(0).ForEach((rt) =>
            {
                Button btn = rt.gameObject.FindFree<Button>("Text");
                btn.onClick.RemoveAllListeners();
                btn.onClick.AddListener(() =>
                {
                    int index = rt.parent.GetSiblingIndex();
                    alert.i(index, "#00FF00");
                    CreateTask(index);
                });
            });
        }
        private void CreateTask(int index)
        {
            // Opens the task view and passes the index in NormalData. The dropdown's create option
            // always passes 0.
            NormalData data1 = new NormalData();
            data1.index = index;
            Controller.Call<Page>().ToTaskView(this, DataModel.CreateDatas(data1));
        }

        public override void SetTitle()
        {
            base.SetTitle();
            ViewWrapper.Title.BackState(false);
            // Only teachers get the plus dropdown. With its three options the height is 3 * 80 +
            // 15 = 255.
            if (UserMger.Ins.User.IdentityType == IdentityType.Teacher) {
                GameObject go = ViewWrapper.Title.SetCustom(
                    TitleCustom.Right, "ViewItem/NormalItem/Plus");
                RabbitDropdown dropdown = go.GetComponent<RabbitDropdown>();
                dropdown.options.Add(new Dropdown.OptionData("创建任务"));
                dropdown.options.Add(new Dropdown.OptionData("删除任务"));
                dropdown.options.Add(new Dropdown.OptionData("确认删除"));
                dropdown.SetHeight(dropdown.options.Count * 80 + 15);
                // Each time the list opens, it is made 15 units taller.
                dropdown.onDropDown.AddListener((list) => {
                    var sizeDelta = list.GetComponent<RectTransform>().sizeDelta;
                    list.GetComponent<RectTransform>().sizeDelta = new Vector2(sizeDelta.x, sizeDelta.y + 15);
                });
                // Option 0 creates a task, option 1 toggles delete mode on the items shown, and
                // option 2 deletes the marked items.
                dropdown.onValueChanged.AddListener((index) =>
                {
                    switch (index)
                    {
                        case 0:
                            CreateTask(0);
                            break;
                        case 1: ShowDelete(); break;
                        case 2: DeleteTasks(); break;
                        default:
                            break;
                    }
                });
            }
        }
        private void DeleteTasks() {
            // Gathers the TaskIDs of items in curTasks that are marked for deletion. With none
            // marked, a message is shown and nothing is sent.
            List<int> ids = new List<int>();
            foreach (var item in curTasks)
            {
                if (item.SureDelete)
                {
                    ids.Add(item.info.TaskID);
                }
            }
            if (ids.Count == 0) {
                ModalUtility.NormalModal("请先选择需要删除的任务！");
                return;
            }
            Controller.Call<Routes>().DeleteTask(ids.ToArray(), (result) =>
            {
                if (result.Success())
                {
                    ModalUtility.NormalModal("删除成功");
                }
                else
                {
                    ModalUtility.NormalModal("删除失败请重试！");
                }
                // Reloads the teacher list after the response, whether or not the deletion
                // succeeded.
                InitTeacherDataContent();
            });
           
        }
        /// <summary>
        /// Value passed to ShowDelete, then flipped. The first call shows the delete controls and
        /// the second hides them.
        /// </summary>
        private bool delete = true;
        private List<TaskItem> curTasks = new List<TaskItem>();
        private void ShowDelete()
        {
            foreach (var item in curTasks)
            {
                item.ShowDelete(delete);
            }
            if (delete) { 
               delete =false;
            }else{
                delete = true;
            }
        }
        /// <summary>
        /// Empties every data-driven filter list before a teacher tab rebuilds them.
        /// </summary>
        private void ClearItems() {
            MajorItems.ClearImmediate(1,true);
            GradeItems.ClearImmediate(1, true);
            ClassItems.ClearImmediate(1, true);
            CourseItems.ClearImmediate(1,true);
        }
        /// <summary>
        /// GetComponentsInChildren without arguments returns only active toggles. Setting isOn
        /// fires onValueChanged only for toggles that were on, so their listeners clean up shared
        /// state.
        /// </summary>
        private void DisOnToggles(RectTransform Item) {
            foreach (var item in Item.GetComponentsInChildren<Toggle>())
            {
                item.isOn = false;
            }
        }
        /// <summary>
        /// White marks a selected filter and defaultColor an unselected one.
        /// </summary>
        private void ChangeLabelColor(GameObject item,bool state) {
            Text label = UnityUtility.FindChild<Text>(item, "Label");
            label.color = state ? Color.white : defaultColor;
        }
        /// <summary>
        /// Clones the template as a disabled "no information" entry, leaving its name as it was.
        /// </summary>
        private void AddNullItem(RectTransform rt, GameObject obj) {
            GameObject curItem = UnityUtility.AddChild(rt,obj);
            curItem.FindChild<Text>("Label").text = "暂无信息";
            curItem.GetComponent<Toggle>().interactable = false;
            curItem.SetActive(true);
        }
        /// <summary>
        /// If no major was selected before this change, every class toggle is shown first. After
        /// the set is updated, only classes whose MajorID is in Majors stay visible. Selecting
        /// major 3 alone leaves only classes with MajorID 3.
        /// </summary>
        private void MajorChange( GameObject item, bool state) {
            if (Majors.Count == 0) {
                foreach (var Item in dicClass)
                {
                    Item.Value.SetActive(true);
                }
            }
            if (state)
            {
                // int.Parse throws FormatException if the toggle name is not a number.
                Majors.Add(int.Parse(item.name));
            }
            else {
                Majors.Remove(int.Parse(item.name));
            }
            foreach (var obj in dicClass)
            {
                if (Majors.Contains(obj.Key.MajorID))
                {
                    dicClass[obj.Key].SetActive(true);
                }
                else {
                    dicClass[obj.Key].SetActive(false);
                }    
            }
        }
        private void HandleTypes() {
            // Includes inactive toggles, so every type toggle in the prefab gets exactly one
            // listener. Its name is parsed as the task type ID kept in HadeTypes.
            toggles = TypeItems.GetComponentsInChildren<Toggle>(true);
            foreach (var item in toggles)
            {
                item.onValueChanged.AddListener((state) =>
                {
                    if (state)
                    {
                        HadeTypes.Add(int.Parse(item.name));
                    }
                    else
                    {
                        HadeTypes.Remove(int.Parse(item.name));
                    }
                    ChangeLabelColor(item.gameObject,state);
                });
            }
        }
    }
}
