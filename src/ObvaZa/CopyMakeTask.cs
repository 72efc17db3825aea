/*
 * Two Unity views drive the task-copy flow through the view's shared `data` store.
 * CopySelectCourse loads the course menu and clones one toggle per course. It copies the incoming
 * TaskInfo into a NewTaskInfo. On Next it puts both the chosen CourseMenuInfo and that NewTaskInfo
 * into `data`. CopyMakeTask reads the NewTaskInfo back, edits name, content and times, and lists
 * classes on the left with their students as checkboxes on the right. It then saves or sends
 * through Routes callbacks, and student choices live in `remCheck` so they survive switching
 * between classes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BralaDor;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace ObvaZa
{
    public class CopyMakeTask : ScrollView, IAutomationField
    {
        /// <summary>
        /// The Task group set here is the one SaveResult and SaveClick clear once the user is back
        /// on the main view.
        /// </summary>
        public CopyMakeTask(string name) : base(name)
        {
            TitleName = "下发任务";
            IsGroup = ViewGroup.Task;
            DontCache = true;
        }

        [ViewField] private Button Save;
        [ViewField] private Button SaveAndSend;
        [ViewField] private RabbitScrollRect LeftPanel;
        [ViewField] private RabbitScrollRect RightPanel;
        /// <summary>
        /// Holds the hidden "Item" template that InitClassUser clones once per class.
        /// </summary>
        [ViewField] private RectTransform Collapse;
        /// <summary>
        /// The child Text label of this button holds the chosen start time, and that label text,
        /// not `_tempStartTime`, is what MakeInfo saves as StartTime.
        /// </summary>
        [ViewField] private Button startTime;
        [ViewField] private Button endTime;
        [ViewField] private Toggle noTime;
        [ViewField] private Toggle TotalCheck;
        [ViewField] private InputField TaskName;
        [ViewField] private InputField TaskContent;
        [ViewField] private InputField courseName;
        [ViewField] private Text totalTime;

        /// <summary>
        /// Template for class entries; it is hidden in Initialize so only its clones are visible.
        /// </summary>
        private BralaDor.Collapse collItem1;
        private BralaDor.Collapse collItem2;
        /// <summary>
        /// Template for student rows, found under RightPanel.content before any clone is added
        /// there.
        /// </summary>
        private RectTransform checkItem;
        private Layer m_layer;
        /// <summary>
        /// The same instance that MakeInfo fills and returns, so `task` in the click handlers and
        /// `taskInfo` are one object.
        /// </summary>
        private NewTaskInfo taskInfo;
        /// <summary>
        /// Picked times, used only for the 3-minute interval check and the duration text.
        /// </summary>
        private DateTime _tempStartTime;
        private DateTime _tempEndTime;
        /// <summary>
        /// True when the view opens on a task that already has an ID, or after the first successful
        /// Save. It routes Save and SendTask through EditTask instead of SaveNewTask.
        /// </summary>
        private bool editTask;
        /// <summary>
        /// Maps "classId_studentId" to its checked state across every class viewed so far;
        /// LoadNormalData replaces it with an empty map.
        /// </summary>
        private Dictionary<string, bool> remCheck;

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);

            // Expected to have been put into `data` by CopySelectCourse.NextClick.
            taskInfo = data.GetData<NewTaskInfo>();
            Debug.LogError(taskInfo);
            collItem1 = UnityUtility.FindChild<BralaDor.Collapse>(Collapse, "Item");
            collItem1.gameObject.SetActive(false);
            checkItem = UnityUtility.FindChild<RectTransform>(RightPanel.content, "CheckBox");
            checkItem.gameObject.SetActive(false);

            // Each click builds a fresh picker that opens at the current time.
            startTime.onClick.AddListener(delegate
            {
                var modal = new TimePickerModal(DateTime.Now, null);
                modal.Created(rectTransform, delegate
                {
                    modal.Show();
                    modal.onDateSelected += delegate (DateTime dt)
                    {
                        // Runs before validation, so any pick, even a rejected one, blanks the end
                        // label and the duration.
                        ClearTime();
                        // A pick equal to the current minute gives 0 or less and is refused; only
                        // times strictly in the future are kept.
                        if ((dt - DateTime.Now).TotalMinutes <= 0)
                        {
                            ModalUtility.NormalModal("开始时间不能低于当前时间。");
                        }
                        else
                        {
                            _tempStartTime = dt;
                            UnityUtility.FindChild<Text>(startTime, string.Empty).text = dt.ToString("yyyy-MM-dd HH:mm");
                        }
                    };
                });
            });

            endTime.onClick.AddListener(delegate
            {
                var endText = UnityUtility.FindChild<Text>(endTime, string.Empty);
                // Reopens at the last accepted end time when the label already shows one.
                var initialTime = string.IsNullOrEmpty(endText.text) ? DateTime.Now : _tempEndTime;
                var modal = new TimePickerModal(initialTime, null);
                modal.Created(rectTransform, delegate
                {
                    modal.Show();
                    modal.onDateSelected += delegate (DateTime dt)
                    {
                        // This compares against _tempStartTime, not the start label, so an end
                        // is refused until a start is picked or loaded.
                        if (string.IsNullOrEmpty(UnityUtility.FindChild<Text>(startTime, string.Empty).text))
                        {
                            ModalUtility.NormalModal("请先选择开始时间。");
                        }
                        else if ((dt - _tempStartTime).TotalMinutes < 3)
                        {
                            ModalUtility.NormalModal("任务开始时间和结束时间间隔不能低于3分钟。");
                        }
                        else
                        {
                            _tempEndTime = dt;
                            endText.text = dt.ToString("yyyy-MM-dd HH:mm");
                            var duration = RabbitUtility.FormatTimeSpan(dt, _tempStartTime);
                            totalTime.text = string.Format("时长：{0}", duration);
                        }
                    };
                });
            });

            // Turning this on disables both pickers and blanks their labels, so MakeInfo later
            // sends empty times. The flag stored on taskInfo makes SaveAndSendClick skip its time
            // check.
            noTime.onValueChanged.AddListener(delegate (bool state)
            {
                startTime.interactable = !state;
                endTime.interactable = !state;
                if (state)
                {
                    UnityUtility.FindChild<Text>(startTime, string.Empty).text = string.Empty;
                    UnityUtility.FindChild<Text>(endTime, string.Empty).text = string.Empty;
                }
                totalTime.text = string.Format("时长：{0}分钟", 0);
                taskInfo.NoTime = state;
            });

            // Setting each row's isOn fires that row's own listener, which writes the new state
            // into remCheck, so the bulk change is remembered.
            TotalCheck.onValueChanged.AddListener(delegate (bool state)
            {
                foreach (RectTransform item in RightPanel.content)
                {
                    item.GetComponent<Toggle>().isOn = state;
                }
            });

            UnityUtility.SetClick(Save, SaveClick);
            UnityUtility.SetClick(SaveAndSend, SaveAndSendClick);
            // The class list arrives asynchronously, so the edit-mode filling below runs before
            // any student rows exist.
            LoadNormalData();

            // Editing an existing task fills the labels and, when they parse, the picked-time fields.
            if (taskInfo.IsHaveID())
            {
                editTask = true;
                DateTime loadedTime;
                // If parsing fails, the picked-time field keeps its default DateTime value.
                if (DateTime.TryParse(taskInfo.StartTime, out loadedTime))
                    _tempStartTime = loadedTime;
                if (DateTime.TryParse(taskInfo.EndTime, out loadedTime))
                    _tempEndTime = loadedTime;
                TaskName.text = taskInfo.TaskName;
                TaskContent.text = taskInfo.TaskContent;
                UnityUtility.FindChild<Text>(startTime, string.Empty).text = taskInfo.StartTime;
                UnityUtility.FindChild<Text>(endTime, string.Empty).text = taskInfo.EndTime;
            }
        }

        /// <summary>
        /// The button stays disabled while a request is pending and is re-enabled on every path. A
        /// new task is created on the server first, then its times are checked, then it is sent. An
        /// existing task only has its times checked before SendTask.
        /// </summary>
        private void SaveAndSendClick(Button arg0)
        {
            SaveAndSend.interactable = false;
            // MakeInfo returns `taskInfo` itself, so all writes below also change the view's
            // state.
            var task = MakeInfo();
            if (string.IsNullOrEmpty(task.TaskName))
            {
                ModalUtility.ImageModal("请检查任务名称信息！", null, null, null);
                SaveAndSend.interactable = true;
            }
            else if (!task.IsHaveID())
            {
                BralaDor.Controller.Call<Routes>().SaveNewTask(task, delegate (TaskResultData resultData)
                {
                    if (resultData.Success())
                    {
                        // Storing the new ID on `task` also stores it on `taskInfo`, because they
                        // are the same object.
                        task.TaskID = resultData.id;
                        task.StartTime = UnityUtility.FindChild<Text>(startTime, string.Empty).text;
                        task.EndTime = UnityUtility.FindChild<Text>(endTime, string.Empty).text;
                        if (!task.NoTime)
                        {
                            if (string.IsNullOrEmpty(task.StartTime) || string.IsNullOrEmpty(task.EndTime))
                            {
                                ModalUtility.ImageModal("请检查任务时间信息！", null, null, null);
                                SaveAndSend.interactable = true;
                                // The button is already re-enabled above, so returning here skips
                                // only SendTask.
                                return;
                            }
                        }
                        SendTask(task);
                    }
                    else
                    {
                        ModalUtility.ImageModal("创建失败", null, null, null);
                    }
                    // Runs after SendTask has merely started its request, not after it has
                    // finished.
                    SaveAndSend.interactable = true;
                });
            }
            else
            {
                // With NoTime on, empty start and end labels are allowed.
                if (!task.NoTime && (string.IsNullOrEmpty(task.StartTime) || string.IsNullOrEmpty(task.EndTime)))
                    ModalUtility.ImageModal("请检查任务时间信息！", null, null, null);
                else
                    SendTask(task);
                SaveAndSend.interactable = true;
            }
        }

        /// <summary>
        /// Needs at least one checked student. A new task is sent straight away. An edited task is
        /// first refreshed from the UI and saved through EditTask, and only sent if that succeeds.
        /// GetChecks rebuilds the list from remCheck on each call.
        /// </summary>
        private void SendTask(NewTaskInfo task)
        {
            if (GetChecks().Count > 0)
            {
                if (!editTask)
                {
                    BralaDor.Controller.Call<Routes>().SendNewTask(task, GetChecks(), delegate (ResultData result)
                    {
                        SaveResult(result);
                    });
                }
                else
                {
                    task.StartTime = UnityUtility.FindChild<Text>(startTime, string.Empty).text;
                    task.EndTime = UnityUtility.FindChild<Text>(endTime, string.Empty).text;
                    task.TaskName = TaskName.text;
                    task.TaskContent = TaskContent.text;
                    BralaDor.Controller.Call<Routes>().EditTask(task, delegate (TaskResultData editResult)
                    {
                        if (editResult.Success())
                        {
                            // Written to `taskInfo`, which `task` refers to, so the send that
                            // follows carries the returned ID.
                            taskInfo.TaskID = editResult.id;
                            BralaDor.Controller.Call<Routes>().SendNewTask(task, GetChecks(), delegate (ResultData result)
                            {
                                SaveResult(result);
                            });
                        }
                        else
                        {
                            ModalUtility.ImageModal("创建失败", null, null, null);
                        }
                    });
                }
            }
            else
            {
                ModalUtility.ImageModal("请至少选择一个学生", null, null, null);
            }
        }

        /// <summary>
        /// On success the view returns to the main view. Once that return completes, the Task group
        /// is cleared and the task panel is switched to nav 0.
        /// </summary>
        private void SaveResult(ResultData result)
        {
            if (result.Success())
            {
                MainView view = BralaDor.Controller.Call<Page>().BackToMainView(this, null);
                // The handler is added after BackToMainView is called, so it takes effect only if
                // onBacked is raised later.
                onBacked += delegate (ShareView shareView)
                {
                    ViewWrapper.ClearCurrentGroup(ViewGroup.Task);
                    var panel = view.GetCurrentPanel() as TaskPanel;
                    panel.SetNav(0);
                };
            }
            else
            {
                ModalUtility.ImageModal("创建失败", null, null, null);
            }
        }

        /// <summary>
        /// A new task goes through SaveNewTask and flips `editTask`, so the next Save or send edits
        /// it instead. The callback passed to the success modal navigates back with nav 1. An
        /// existing task goes through EditTask and SaveResult, which uses nav 0.
        /// </summary>
        private void SaveClick(Button arg0)
        {
            Save.interactable = false;
            var task = MakeInfo();
            if (string.IsNullOrEmpty(task.TaskName))
            {
                ModalUtility.ImageModal("请检查任务信息！", null, null, null);
                Save.interactable = true;
            }
            else if (editTask)
            {
                task.TaskName = TaskName.text;
                task.TaskContent = TaskContent.text;
                BralaDor.Controller.Call<Routes>().EditTask(task, delegate (TaskResultData result)
                {
                    if (result.Success())
                    {
                        taskInfo.TaskID = result.id;
                    }
                    SaveResult(result);
                    Save.interactable = true;
                });
            }
            else
            {
                BralaDor.Controller.Call<Routes>().SaveNewTask(task, delegate (TaskResultData resultData)
                {
                    if (resultData.Success())
                    {
                        taskInfo.TaskID = resultData.id;
                        // From now on SaveClick and SendTask take the EditTask path, using the ID
                        // stored just above.
                        editTask = true;
                        ModalUtility.ImageModal("保存成功，是否留在当前页面？", null, null, delegate
                        {
                            MainView view = BralaDor.Controller.Call<Page>().BackToMainView(this, null);
                            onBacked += delegate (ShareView shareView)
                            {
                                ViewWrapper.ClearCurrentGroup(ViewGroup.Task);
                                var panel = view.GetCurrentPanel() as TaskPanel;
                                panel.SetNav(1);
                            };
                        });
                    }
                    else
                    {
                        ModalUtility.ImageModal("保存失败", null, null, null);
                    }
                    Save.interactable = true;
                });
            }
        }

        /// <summary>
        /// Copies the current UI state onto the shared `taskInfo` and returns that same instance.
        /// DataSourceID is fixed at 1 and Tid is the logged-in user's ID. The times are raw label
        /// text, so they are empty when nothing was picked or when NoTime is on.
        /// </summary>
        private NewTaskInfo MakeInfo()
        {
            var info = taskInfo;
            info.DataSourceID = 1;
            info.TaskName = TaskName.text;
            info.TaskContent = TaskContent.text;
            info.Tid = UserMger.Ins.User.ID;
            info.StartTime = UnityUtility.FindChild<Text>(startTime, string.Empty).text;
            info.EndTime = UnityUtility.FindChild<Text>(endTime, string.Empty).text;
            return info;
        }

        public override void LoadNormalData()
        {
            base.LoadNormalData();
            // Dropping the old map means every student starts unchecked after a reload.
            remCheck = new Dictionary<string, bool>();
            int teacherId = UserMger.Ins.User.ID;
            BralaDor.Controller.Call<Routes>().GetClassUserInfoByTeacher(teacherId, delegate (Layer layer)
            {
                InitClassUser(layer);
            });
        }

        /// <summary>
        /// Clones one collapse item per class, and each item's toggle rebuilds the right panel with
        /// that class's students. Setting the first toggle on raises its onValueChanged when the
        /// value changes, so the first class's students appear without a click.
        /// </summary>
        private void InitClassUser(Layer layer)
        {
            int index = 0;
            foreach (var classLayer in layer.lst)
            {
                var item = UnityUtility.AddChild<BralaDor.Collapse>(Collapse, collItem1.gameObject);
                var toggle = UnityUtility.FindChild<Toggle>(item, "toggle");
                item.gameObject.SetActive(true);
                UnityUtility.FindChild<Text>(item, "toggle/Text").text = classLayer.name;
                toggle.onValueChanged.AddListener(delegate (bool state)
                {
                    // Shows the item's normal color at full alpha while it is on and fully
                    // transparent while it is off.
                    var colors = toggle.colors;
                    var normalColor = toggle.colors.normalColor;
                    normalColor.a = state ? 1 : 0;
                    colors.normalColor = normalColor;
                    toggle.colors = colors;

                    // This listener runs for both on and off, so the panel is rebuilt for this
                    // class either way; whichever class's listener runs last decides what is
                    // shown.
                    UnityUtility.ClearImmediate(RightPanel.content, false);
                    TotalCheck.isOn = false;
                    bool allChecked = true;
                    foreach (var student in classLayer.lst)
                    {
                        // Example: class 3, student 17 gives "3_17". The same student listed in
                        // two classes gets two separate keys.
                        string key = classLayer.id + "_" + student.id;
                        var checkObject = UnityUtility.AddChild(RightPanel.content, checkItem.gameObject);
                        checkObject.gameObject.SetActive(true);
                        checkObject.name = key;
                        UnityUtility.FindChild<Text>(checkObject, "Label").text = student.name;
                        if (remCheck.ContainsKey(key))
                        {
                            // The row listener is attached only after this line, so restoring a
                            // saved state neither writes back to remCheck nor changes SaveAndSend.
                            checkObject.GetComponent<Toggle>().isOn = remCheck[key];
                            if (!remCheck[key])
                            {
                                allChecked = false;
                            }
                        }
                        else
                        {
                            // A student seen for the first time is recorded as unchecked, which
                            // keeps the master checkbox off.
                            remCheck.Add(key, false);
                            allChecked = false;
                        }
                        checkObject.GetComponent<Toggle>().onValueChanged.AddListener(delegate (bool checkState)
                        {
                            remCheck[key] = checkState;
                            // Counts checks across all classes, not only the one on screen.
                            SaveAndSend.interactable = GetChecks().Count > 0;
                        });
                    }
                    // A class with no students leaves `allChecked` true, so the master checkbox is
                    // turned on with no rows under it.
                    if (allChecked)
                    {
                        TotalCheck.isOn = true;
                    }
                });
                if (index == 0)
                {
                    toggle.Select();
                    toggle.isOn = true;
                }
                index++;
            }
        }

        /// <summary>
        /// Returns the keys whose value is true, in Dictionary enumeration order; an empty map
        /// gives an empty list.
        /// </summary>
        private List<string> GetChecks()
        {
            var checks = new List<string>();
            foreach (var pair in remCheck)
            {
                if (pair.Value)
                {
                    checks.Add(pair.Key);
                }
            }
            return checks;
        }

        /// <summary>
        /// Clears only the end label and the duration; `_tempEndTime` keeps its last value.
        /// </summary>
        private void ClearTime()
        {
            UnityUtility.FindChild<Text>(endTime, string.Empty).text = string.Empty;
            totalTime.text = string.Format("时长：{0}分钟", 0);
        }
    }

    /// <summary>
    /// Course-choice step that comes before CopyMakeTask in the copy flow.
    /// </summary>
    public class CopySelectCourse : ScrollView, IAutomationField
    {
        public CopySelectCourse(string name) : base(name)
        {
            TitleName = "选择课程";
            IsGroup = ViewGroup.Task;
            DontCache = true;
        }

        [ViewField] private Button Next;

        [ViewField] private Toggle CheckBox;

        [ViewField] private RectTransform Grid;

        /// <summary>
        /// Hidden template for course toggles, whose parent holds the ToggleGroup that all clones
        /// join.
        /// </summary>
        private UnityEngine.GameObject clone;
        private UnityEngine.UI.ToggleGroup group;
        private CourseMenuInfo selectedCourse;

        /// <summary>
        /// Read in OnEnable. The GetCourseMenu callback dereferences it, so it must be set before
        /// that callback runs.
        /// </summary>
        private TaskInfo task;
        /// <summary>
        /// Set when the menu comes back empty; NextClick then shows the alert again and does not
        /// navigate.
        /// </summary>
        private bool noMenu;
        /// <summary>
        /// Built on this view and handed to CopyMakeTask through `data`; CourseIDs is filled by the
        /// load and the toggles, not by GetNewInfo.
        /// </summary>
        private NewTaskInfo taskInfo = new NewTaskInfo();
        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);

            clone = CheckBox.gameObject;
            CheckBox.gameObject.SetActive(false);
            group = clone.transform.parent.GetComponent<UnityEngine.UI.ToggleGroup>();
            UnityUtility.SetClick(Next, NextClick);
            LoadNormalData();
        }

        /// <summary>
        /// Replaces any CourseMenuInfo and NewTaskInfo already in `data` with this view's selection
        /// and task copy, then navigates onward with the same `data`.
        /// </summary>
        private void NextClick(Button arg0)
        {
            if (noMenu)
            {
                NoLoreMenuAlert();
                return;
            }
            if (selectedCourse != null)
            {
                data.RemoveData(data.GetData<CourseMenuInfo>());
                data.AddData(selectedCourse);
            }
            else
            {
                ModalUtility.ImageModal("请选择课程", null, null, null);
                return;
            }
            GetNewInfo(task);
            NewTaskInfo taskinfos = data.GetData<NewTaskInfo>();
            if (taskinfos != null)
                data.RemoveData(taskinfos);
            data.AddData(taskInfo);
            BralaDor.Controller.Call<Page>().ToCopySelectLorePoint(this, data);
        }
        /// <summary>
        /// Copies the listed fields one by one but leaves CourseIDs untouched.
        /// </summary>
        void GetNewInfo(TaskInfo task)
        {
            taskInfo.TaskType = task.TaskType;
            taskInfo.course = task.course;
            taskInfo.lores = task.lores;
            taskInfo.TaskID = task.TaskID;
            taskInfo.TaskContent = task.TaskContent;
            taskInfo.TaskName = task.TaskName;
            taskInfo.StartTime = task.StartTime;
            taskInfo.EndTime = task.EndTime;
            taskInfo.Tid = task.Tid;
            taskInfo.TeacherName = task.TeacherName;
            taskInfo.DataSourceID = task.DataSourceID;
        }
        /// <summary>
        /// An empty menu stops the load with an alert. For an article task, the full task is
        /// fetched first so its course and lores replace the local ones, and CourseIDs is seeded
        /// with each existing course before the items are built. Other tasks build the items right
        /// away.
        /// </summary>
        public override void LoadNormalData()
        {
            base.LoadNormalData();
            BralaDor.Controller.Call<Routes>().GetCourseMenu(delegate (CourseMenuInfo[] info)
            {
                if (info.Length < 1)
                {
                    noMenu = true;
                    NoLoreMenuAlert();
                    return;
                }
                noMenu = false;
                if (task.IsAritcleTask())
                {
                    BralaDor.Controller.Call<Routes>().GetTaskData(task.TaskID, delegate (TaskInfo datas)
                    {
                        task.course = datas.course;
                        task.lores = datas.lores;
                        foreach(var course in task.course)
                        {
                            // Seeded before the toggles exist; a later user pick clears this list
                            // and replaces it with one entry.
                            taskInfo.CourseIDs.Add(new TaskCourseInfo { courseid = course.CourseID, dir = course.Dir });

                        }
                        CreateItem(info);
                    });
                }
                else
                {
                    CreateItem(info);
                }
            });
        }
        private void NoLoreMenuAlert()
        {
            ModalUtility.NormalModal("你还没有创建课程，请在PC端完善课程！");
        }
        private void CreateItem(CourseMenuInfo[] infos)
        {
            for (int i = 0; i < infos.Length; i++)
            {
                var tempInfo = infos[i];

                var cloneObject = RabbitUtility.AddChild(Grid, clone);
                var name = tempInfo.Name;
                cloneObject.FindChild<Text>("Label").text = name;
                cloneObject.SetActive(true);
                var toggle = cloneObject.GetComponent<Toggle>();
                toggle.group = group;
                // Example: with task.CourseID 0 every course can be picked. With 5, only the
                // course whose CourseID is 5 stays interactable, and it is preselected below.
                toggle.interactable = task.CourseID == 0 ? true : tempInfo.CourseID == task.CourseID;
                if (tempInfo.CourseID == task.CourseID)
                {
                    // The listeners are added after this line, so preselecting neither fires them
                    // nor clears CourseIDs; an article task keeps its seeded list.
                    toggle.isOn = true;
                    selectedCourse = tempInfo;
                }
                toggle.onValueChanged.AddListener(delegate (bool arg0)
                {
                    if (arg0)
                    {
                        // Looks the course up by name; when several courses share a name, the
                        // first one is taken.
                        selectedCourse = infos.Where(x => x.Name == name).First();
                    }
                });
                toggle.onValueChanged.AddListener(delegate (bool arg0)
                {
                    if (arg0)
                    {
                        // After a user pick, CourseIDs holds exactly one entry, and the course
                        // Type is sent as its dir.
                        taskInfo.CourseIDs.Clear();
                        var taskCourseInfo = new TaskCourseInfo();
                        taskCourseInfo.courseid = tempInfo.CourseID;
                        taskCourseInfo.dir = tempInfo.Type;
                        taskInfo.CourseIDs.Add(taskCourseInfo);
                    }
                });

            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Refreshed each time the view is enabled, from the TaskInfo that earlier views put
            // into `data`.
            task = data.GetData<TaskInfo>();
        }
    }
}
