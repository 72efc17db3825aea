/*
 * Builds a task from form input and assigns it to students the teacher selects. Initialize reads
 * the TaskInfo and Layer from the view's data, hides the two row templates and wires the buttons,
 * pickers and toggles. LoadNormalData then fetches the teacher's classes, and InitTaskInfo fills
 * the form when an existing task is being edited. Opening a class rebuilds the student checkboxes
 * on the right, while remCheck keeps every student's checked state across class switches. Both
 * save buttons first copy the form into taskInfo with MakeInfo and check it with IsVerify;
 * Save-and-send also assigns the checked students through AddUserTask.
 */
using BralaDor;
using ObvaZa;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ObvaZa
{
    public class MakeTask : ScrollView, IAutomationField
    {
        /// <summary>
        /// Save stores the task only; SaveAndSend also assigns the checked students and stays
        /// disabled until at least one student is checked.
        /// </summary>
        [ViewField] private Button Save;
        [ViewField] private Button SaveAndSend;

        [ViewField] private RabbitScrollRect LeftPanel;
        /// <summary>
        /// RightPanel.content holds one checkbox row per student of the class last toggled; it is
        /// emptied and refilled on every class toggle change.
        /// </summary>
        [ViewField] private RabbitScrollRect RightPanel;
        /// <summary>
        /// Container whose "Item" child is cloned once per class in InitClassUser.
        /// </summary>
        [ViewField] private RectTransform Collapse;

        /// <summary>
        /// The child Text of startTime and endTime shows the chosen time as "yyyy-MM-dd HH:mm".
        /// MakeInfo reads that text back, so the label is the value that gets sent.
        /// </summary>
        [ViewField] private Button startTime;
        [ViewField] private Button endTime;
        /// <summary>
        /// When noTime is on, both pickers are disabled and MakeInfo sends empty start and end
        /// times.
        /// </summary>
        [ViewField] private Toggle noTime;
        /// <summary>
        /// TotalCheck sets every student row on or off. Each row's own listener then writes the new
        /// state into remCheck.
        /// </summary>
        [ViewField] private Toggle TotalCheck;
        [ViewField] private InputField TaskName;
        [ViewField] private InputField TaskContent;
        [ViewField] private InputField courseName;
        [ViewField] private Text totalTime;

        /// <summary>
        /// collItem1 is the inactive class-row template cloned for each class.
        /// </summary>
        Collapse collItem1;
        Collapse collItem2;

        /// <summary>
        /// Inactive template for a student checkbox row, cloned into RightPanel.content.
        /// </summary>
        RectTransform checkItem;

        Layer m_layer;

        // 任务信息
        TaskInfo taskInfo;

        #region 自定义变量
        /// <summary>
        /// Last start and end times accepted from the pickers, or parsed from an existing task. The
        /// end picker's 3-minute rule and the duration text compare these two values.
        /// </summary>
        DateTime _tempStartTime;
        DateTime _tempEndTime;
        #endregion


        /// <summary>
        /// Maps "classId_studentId" to that student's checked state. It is recreated in
        /// LoadNormalData, and GetChecks returns the keys whose value is true.
        /// </summary>
        Dictionary<string, bool> remCheck;

        /// <summary>
        /// Sets the title and DontCache, and puts the view in the Task group, which
        /// ViewWrapper.ClearCurrentGroup empties after a successful save.
        /// </summary>
        public MakeTask(string name) : base(name)
        {
            TitleName = "任务下发";
            IsGroup = ViewGroup.Task;
            DontCache = true;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);

            // MakeInfo writes into this same instance, so the object passed to UpdateTask or
            // CreateTask is the one taken from the view data.
            taskInfo = data.GetData<TaskInfo>();
            m_layer = this.data.GetData<Layer>();

            collItem1 = Collapse.FindChild<Collapse>("Item");
            collItem1.gameObject.SetActive(false);

            checkItem = RightPanel.content.FindChild<RectTransform>("CheckBox");
            checkItem.gameObject.SetActive(false);

            // Re-enabled only by a student checkbox listener once GetChecks finds at least one
            // checked entry.
            SaveAndSend.interactable = false;

            // After a successful IsVerify, the create or update request runs inside the callback
            // given to ImageModal, not immediately on click.
            Save.onClick.AddListener(() =>
            {
                MakeInfo();

                Debug.Log(taskInfo);

                if (taskInfo.IsVerify())
                {
                    ModalUtility.ImageModal("保存成功，是否停留在当前页面？", null,null, () =>
                    {
                        // IsHaveTask picks between updating the existing task and creating a new
                        // one. A null result from either call is treated as failure.
                        if (taskInfo.IsHaveTask())
                        {
                            Call<Routes>().UpdateTask(taskInfo, info =>
                            {
                                if (info == null)
                                {
                                    ModalUtility.NormalModal("任务修改失败。");
                                    return;
                                }
                                // On success the view returns to the main view, and the onBacked
                                // handler clears the Task view group and switches the task panel
                                // to tab 1. The send path switches to tab 0 instead.
                                MainView view = Call<Page>().BackToMainView(this);
                                onBacked += (a) =>
                                {
                                    ViewWrapper.ClearCurrentGroup(ViewGroup.Task);
                                    TaskPanel panel = view.GetCurrentPanel() as TaskPanel;
                                    panel.SetNav(1);
                                };
                            });
                        }
                        else
                        {
                            Call<Routes>().CreateTask(taskInfo, info =>
                            {
                                if (info == null)
                                {
                                    ModalUtility.NormalModal("任务创建失败。");
                                    return;
                                }
                                MainView view = Call<Page>().BackToMainView(this);
                                onBacked += (a) =>
                                {
                                    ViewWrapper.ClearCurrentGroup(ViewGroup.Task);
                                    TaskPanel panel = view.GetCurrentPanel() as TaskPanel;
                                    panel.SetNav(1);
                                };
                            });
                        }
                    });
                }
                else
                {
                    ModalUtility.NormalModal("请填写完整的信息.");
                }
            });

            // Both buttons are disabled while the requests run. On any failure only SaveAndSend is
            // re-enabled, and Save stays disabled.
            SaveAndSend.onClick.AddListener(() =>
            {
                MakeInfo();

                if (taskInfo.IsVerify())
                {
                    Save.interactable = false;
                    SaveAndSend.interactable = false;
                    
                    if (taskInfo.IsHaveTask())
                    {
                        Call<Routes>().UpdateTask(taskInfo, info =>
                        {
                            if(info == null)
                            {
                                SaveAndSend.interactable = true;
                                ModalUtility.NormalModal("任务修改失败。");

                            }
                            else
                            {
                                // Assignment uses the TaskID returned by the update, and the
                                // student list GetChecks produces at the moment the response
                                // arrives.
                                Call<Routes>().AddUserTask(info.TaskID, GetChecks(), state =>
                                {
                                    if (state)
                                    {
                                        // The analytics event is sent only after the assignment
                                        // reports success.
                                        UserSendTaskEvent(info);
                                        MainView view = Call<Page>().BackToMainView(this);
                                        onBacked += (a) =>
                                        {
                                            ViewWrapper.ClearCurrentGroup(ViewGroup.Task);
                                            TaskPanel panel = view.GetCurrentPanel() as TaskPanel;
                                            panel.SetNav(0);
                                        };
                                    }
                                    else
                                    {
                                        SaveAndSend.interactable = true;
                                        ModalUtility.NormalModal("任务发送失败...");
                                    }
                                });
                            }
                        });
                    }
                    else
                    {
                        Call<Routes>().CreateTask(taskInfo, info =>
                        {
                            if (info == null)
                            {
                                SaveAndSend.interactable = true;
                                ModalUtility.NormalModal("任务创建失败。");
                            }
                            else
                            {
                                // Same assignment step as the update branch, applied to the newly
                                // created task's ID.
                                Call<Routes>().AddUserTask(info.TaskID, GetChecks(), state =>
                                {
                                    if (state)
                                    {
                                        UserSendTaskEvent(info);
                                        MainView view = Call<Page>().BackToMainView(this);
                                        onBacked += (a) =>
                                        {
                                            ViewWrapper.ClearCurrentGroup(ViewGroup.Task);
                                            TaskPanel panel = view.GetCurrentPanel() as TaskPanel;
                                            panel.SetNav(0);
                                        };
                                    }
                                    else
                                    {
                                        SaveAndSend.interactable = true;
                                        ModalUtility.NormalModal("任务发送失败...");
                                    }
                                });
                            }
                        });
                    }
                }
                else
                {
                    ModalUtility.NormalModal("请填写完整的信息.");
                }
            });

            // The start picker always opens at the current time. Any selection first calls
            // ClearTime, so the end time and duration are reset even when the chosen start is
            // rejected.
            startTime.onClick.AddListener(() =>
            {
                var modal = new TimePickerModal(System.DateTime.Now);
                modal.Created(rectTransform, () =>
                {
                    modal.Show();
                    modal.onDateSelected += dt =>
                        {
                            ClearTime();

                            // A start must be strictly later than now. A selection equal to the
                            // current minute or earlier gives TotalMinutes <= 0 and is refused.
                            if ((dt - DateTime.Now).TotalMinutes <= 0)
                            {
                                ModalUtility.NormalModal("开始时间不能低于当前时间。");
                            }
                            else
                            {
                                _tempStartTime = dt;
                                startTime.FindChild<Text>().text = dt.ToString("yyyy-MM-dd HH:mm");
                            }
                        };
                });
            });
            endTime.onClick.AddListener(() =>
            {
                Text endText = endTime.FindChild<Text>();

                // Reopens at the previously accepted end time when the end label has text, and
                // otherwise at the current time.
                DateTime datetime = string.IsNullOrEmpty(endText.text) ? System.DateTime.Now : _tempEndTime;
                
                var modal = new TimePickerModal(datetime);
                modal.Created(rectTransform, () =>
                {
                    modal.Show();
                    modal.onDateSelected += dt =>
                    {
                        if (string.IsNullOrEmpty(startTime.FindChild<Text>().text))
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

                            // The duration text is derived from the accepted end time and
                            // _tempStartTime.
                            string formatTime = RabbitUtility.FormatTimeSpan(dt, _tempStartTime);
                            totalTime.text = string.Format("时长：{0}", formatTime);
                        }
                    };
                });
            });

            // Turning noTime on or off resets the duration to 0 minutes but leaves the time
            // labels. MakeInfo ignores those labels while noTime is on.
            noTime.onValueChanged.AddListener(state =>
            {
                startTime.interactable = !state;
                endTime.interactable = !state;

                totalTime.text = string.Format("时长：{0}分钟", 0);
            });

            // Iterates every child of RightPanel.content, so each child must carry a Toggle
            // component.
            TotalCheck.onValueChanged.AddListener(state =>
            {
                foreach (RectTransform rt in RightPanel.content)
                {
                    rt.GetComponent<Toggle>().isOn = state;
                }
            });

            // The class list arrives asynchronously, so InitTaskInfo runs before the class rows
            // exist.
            LoadNormalData();
            InitTaskInfo();
        }

        /// <summary>
        /// Sends a "下发任务" analytics event carrying the teacher ID, task type, course name and
        /// assigned user count of the saved task.
        /// </summary>
        private void UserSendTaskEvent(TaskInfo info)
        {
            Hashtable evdata = new Hashtable();

            evdata.Add("老师ID", UserMger.Ins.User.ID);
            evdata.Add("任务类型", info.TaskType);
            evdata.Add("课程", info.CourseName);
            evdata.Add("任务下发人数", info.UserCount);

            com.analysdk.unity3d.AnalySDK.trackEvent("下发任务", evdata);
        }

        /// <summary>
        /// Empties the end label, which makes the end picker reopen at the current time, and resets
        /// the duration to 0 minutes.
        /// </summary>
        private void ClearTime()
        {
            endTime.FindChild<Text>().text = String.Empty;
            totalTime.text = string.Format("时长：{0}分钟", 0);
        }

        /// <summary>
        /// Runs only when taskInfo already has a task. NoTime is recomputed from IsHaveTime, and
        /// setting noTime.isOn fires its listener if the value changes.
        /// </summary>
        private void InitTaskInfo()
        {
            if(taskInfo.IsHaveTask())
            {
                TaskName.text = taskInfo.TaskName;
                TaskContent.text = taskInfo.TaskContent;
                taskInfo.NoTime = !taskInfo.IsHaveTime();
                noTime.isOn = taskInfo.NoTime;
                courseName.text = taskInfo.CourseName;

                if(taskInfo.NoTime)
                {
                    taskInfo.StartTime = String.Empty;
                    taskInfo.EndTime = String.Empty;
                }
                else
                {
                    startTime.FindChild<Text>().text = taskInfo.StartTime;
                    endTime.FindChild<Text>().text = taskInfo.EndTime;
                    // A string that fails to parse leaves the field at default(DateTime), and
                    // later comparisons use that value.
                    DateTime.TryParse(taskInfo.StartTime, out _tempStartTime);
                    DateTime.TryParse(taskInfo.EndTime, out _tempEndTime);
                }
            }
        }

        /// <summary>
        /// Copies the form into taskInfo. Times come from the picker labels, or are empty when
        /// noTime is on, and ArtIDs is refreshed only for DataSourceID 2.
        /// </summary>
        private void MakeInfo()
        {
            taskInfo.TaskName = TaskName.text;
            taskInfo.TaskContent = TaskContent.text;
            taskInfo.NoTime = noTime.isOn;
            taskInfo.CourseName = courseName.text;
            
            if(taskInfo.NoTime)
            {
                taskInfo.StartTime = String.Empty;
                taskInfo.EndTime = String.Empty;
            }
            else
            {
                taskInfo.StartTime = startTime.FindChild<Text>().text;
                taskInfo.EndTime = endTime.FindChild<Text>().text;
            }

            if (taskInfo.DataSourceID == 2)
            {
                taskInfo.ArtIDs = taskInfo.GetArtIDs();
            }
        }

        /// <summary>
        /// Returns the checked keys in the format "classId_studentId" across all classes, not just
        /// the open one, in dictionary enumeration order.
        /// </summary>
        private List<string> GetChecks()
        {
            List<string> strs = new List<string>();

            foreach (KeyValuePair<string,bool> kv in remCheck)
            {
                if (kv.Value)
                    strs.Add(kv.Key);
            }

            return strs;
        }

        public override void LoadNormalData()
        {
            base.LoadNormalData();
            // Recreating the dictionary here means a reload drops every earlier checkbox
            // selection.
            remCheck = new Dictionary<string, bool>();

            int pid = UserMger.Ins.User.ID;

            Call<Routes>().GetClassUserInfoByTeacher(pid, (Layer layer) => {
                InitClassUser(layer);
            });
        }

        /// <summary>
        /// Adds one class row per entry in layer.lst and labels it with the class name. The first
        /// row is selected and switched on, which fires its listener and fills the student list.
        /// </summary>
        private void InitClassUser(Layer layer)
        {
            int itemIndex = 0;
            foreach (Layer l in layer.lst)
            {
                Collapse c = Collapse.AddChild<Collapse>(collItem1.gameObject);

                Toggle toggle = c.FindChild<Toggle>("toggle");

                c.gameObject.SetActive(true);
                c.FindChild<Text>("toggle/Text").text = l.name;
                toggle.onValueChanged.AddListener(open =>
                {
                    // The row's normal colour becomes fully opaque when on and fully transparent
                    // when off.
                    ColorBlock block = toggle.colors;
                    Color nc = toggle.colors.normalColor;
                    nc.a = open ? 1 : 0;
                    block.normalColor = nc;
                    toggle.colors = block;

                    // Rows are removed before TotalCheck is turned off, so TotalCheck's listener
                    // has no rows to uncheck and the remembered states in remCheck survive.
                    RightPanel.content.ClearImmediate(false);
                    TotalCheck.isOn = false;
                    bool allCheck = true;
                    foreach (Layer l1 in l.lst)
                    {
                        // Key format example: class id 3 and student id 15 give "3_15", which is
                        // also the row's GameObject name.
                        string name = String.Format("{0}_{1}", l.id, l1.id);
                        GameObject go = RightPanel.content.AddChild(checkItem.gameObject);
                        go.gameObject.SetActive(true);
                        go.name = name;

                        go.FindChild<Text>("Label").text = l1.name;
                        // A known key restores its saved state before the listener is attached, so
                        // restoring does not write back. allCheck stays true only if every student
                        // of the class is already known and checked.
                        if (remCheck.ContainsKey(name))
                        {
                            go.GetComponent<Toggle>().isOn = remCheck[name];
                            if (!remCheck[name])
                            {
                                allCheck = false;
                            }
                        }
                        else
                        {
                            remCheck.Add(name, false);
                            allCheck = false;
                        }

                        // Each change updates remCheck and enables SaveAndSend whenever any
                        // student in any class is checked.
                        go.GetComponent<Toggle>().onValueChanged.AddListener(checkState =>
                        {
                            remCheck[name] = checkState;
                            SaveAndSend.interactable = GetChecks().Count > 0;
                        });
                    }
                    // When every student shown is checked, TotalCheck is switched on; this sets
                    // rows that are already on to on again.
                    if(allCheck)
                    {
                        TotalCheck.isOn = true;
                    }
                });

                if(itemIndex == 0)
                {
                    toggle.Select();
                    toggle.isOn = true;
                }

                itemIndex++;
            }
        }
    }
}
