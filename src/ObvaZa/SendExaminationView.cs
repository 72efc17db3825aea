/*
 * A Unity view where a teacher sets up an exam task: name, description, return address, an
 * optional time window and the class members who receive it, and then either saves it or saves and
 * sends it. Initialize reads a TaskInfo from the view data and chooses one of two paths. A nonzero
 * TaskID means an existing task that can only be sent, while zero means a new or edited paper that
 * can be saved or sent. Both paths end in LoadNormalData, which builds the class list. Saving or
 * sending goes through Routes calls (CreateTask or UpdateTask, then AddUserTask). On success the
 * view returns to the main view and selects a TaskPanel tab; on failure it shows a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BralaDor;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ObvaZa
{
    /// <summary>
    /// Questions are built from ExTypeInfo in the view data, either drawn at random or copied from
    /// the selection. Member check states are kept in remCheck across class switches, and the
    /// checked keys are sent with AddUserTask.
    /// </summary>
    public class SendExaminationView : ScrollView, IAutomationField
    {
        public SendExaminationView(string name) : base(name) {
            TitleName = "试卷下发";
            DontCache = true;
            IsGroup = ViewGroup.Task;
        }

        [ViewField] private Button Save;
        [ViewField] private Button SaveAndSend;
        [ViewField] private RabbitScrollRect LeftPanel;
        [ViewField] private RabbitScrollRect RightPanel;
        [ViewField] private RectTransform Collapse;

        [ViewField] private Button startTime;
        [ViewField] private Button endTime;
        [ViewField] private Toggle TotalCheck;            //全选
        [ViewField] private Toggle noTime;
        [ViewField] private InputField TaskName;
        [ViewField] private InputField TaskContent;       // 考试说明
        [ViewField] private InputField ExamAddress;       // 收卷地址
        [ViewField] private Text totalTime;

        private Collapse collItem1;                       // 班级
        private Collapse collItem2;                       // 小组
        private RectTransform checkItem;

        /// <summary>
        /// The start and end DateTimes behind the picker button labels. The end-time check and the
        /// duration text read them, while the labels' text is what gets copied into taskInfo.
        /// </summary>
        private DateTime _tempStartTime;
        private DateTime _tempEndTime;

        /// <summary>
        /// Maps "classId_memberId" to that member's checked state. It is rebuilt empty by each
        /// LoadNormalData call and filled lazily as each class is expanded.
        /// </summary>
        private Dictionary<string, bool> remCheck;

        private TaskInfo taskInfo;                        // 任务信息
        private ExTypeInfo extypeinfo;                    // 试卷信息

        /// <summary>
        /// The full question list from GetAssessInfos. TopicLorePoint reads it to look up each
        /// chosen question's LoreID and TypeID, so the callback that sets it has to arrive before a
        /// save or send.
        /// </summary>
        TopicInfo[] topic;


        List<LayerTree> LayerTreeCont = new List<LayerTree>();   // 自动出题时，用来暂存出题信息
        List<TopicInfo> topicRound;                              // 自动出题时，用来暂存所有的已选的题

        protected override void Initialize(GameObject go) {
            base.Initialize(go);

            // The reply is stored asynchronously and is not awaited; Initialize carries on right
            // away.
            Controller.Call<Routes>().GetAssessInfos(new UnityAction<TopicInfo[]>((infos) => {
                this.topic = infos;
            }));



            Debug.Log(data);
            // 接收taskInfo
            taskInfo = data.GetData<TaskInfo>();



            // collItem1 and checkItem are hidden templates. InitClassUser clones them and
            // activates each clone, so the templates themselves never show.
            collItem1 = Collapse.FindChild<Collapse>("Item");
            collItem1.gameObject.SetActive(false);
            checkItem = RightPanel.content.FindChild<RectTransform>("CheckBox");
            checkItem.gameObject.SetActive(false);

            // A nonzero TaskID means the task already exists. The name and description are shown
            // but locked, and the only action is sending it.
            if (taskInfo.TaskID != 0) {
                //有任务，试卷已下发
                Debug.Log("taskInfo.TaskID!=0");
                endTime.interactable = startTime.interactable = TaskContent.interactable = TaskName.interactable = true;
                // interactable is true but readOnly blocks typing, so the stored name and
                // description stay as they are.
                TaskName.readOnly = TaskContent.readOnly = true;
                TaskName.text = taskInfo.TaskName;
                TaskContent.text = taskInfo.TaskContent;
                if (taskInfo.IsHaveTime()) {
                    //有时间
                    startTime.FindChild<Text>().text = taskInfo.StartTime;
                    endTime.FindChild<Text>().text = taskInfo.EndTime;
                    // If TryParse fails, the out value becomes DateTime.MinValue. The end picker
                    // would then open at that value, and the 3-minute check would compare against
                    // it.
                    DateTime.TryParse(taskInfo.StartTime, out _tempStartTime);
                    DateTime.TryParse(taskInfo.EndTime, out _tempEndTime);
                }
                else {
                    //没时间
                    noTime.isOn = true;
                }

                // Setting each member Toggle fires that toggle's own listener from InitClassUser,
                // so select-all also writes every visible member into remCheck and refreshes
                // SaveAndSend.
                TotalCheck.onValueChanged.AddListener(state => {
                    foreach (RectTransform c in RightPanel.content) {
                        c.GetComponent<Toggle>().isOn = state;
                    }
                });

                // Unity runs listeners in the order they were added, so this runs first and the
                // listener added further down runs after it for the same change.
                noTime.onValueChanged.AddListener(state => {
                    startTime.interactable = !state;
                    endTime.interactable = !state;
                    if (state) {
                        totalTime.text = string.Format("时长：不限");
                    }
                    else {
                        // Unchecking "no time" resets the duration text to 0 minutes until a valid
                        // end time is picked again.
                        totalTime.text = string.Format("时长：{0}分钟", 0);
                    }
                    taskInfo.NoTime = state;
                });

                Save.gameObject.SetActive(false);

                SaveAndSend.FindChild<Text>().text = "下发";
                // If IsHaveTask() holds, the questions are rebuilt when AssessInfos is empty and
                // the task is updated; otherwise only the checked members are assigned to the
                // existing TaskID.
                SaveAndSend.onClick.AddListener(() => {
                    Debug.Log(taskInfo);
                    //保存并下发
                    if (taskInfo.IsHaveTask()) {
                        if (taskInfo.AssessInfos.Count == 0) {
                            MakeNewTask();
                        }
                        else {
                            UpdaTask();
                        }
                    }
                    else {
                        Controller.Call<Routes>().AddUserTask(taskInfo.TaskID, GetChecks(), state => {
                            if (state) {
                                var mainview = Controller.Call<Page>().BackToMainView(this, null);
                                // The handler is added after BackToMainView returns. When it runs
                                // it takes the main view's current panel as a TaskPanel and
                                // selects tab 0.
                                onBacked += (a) => {
                                    var MainPanel = mainview.GetCurrentPanel() as TaskPanel;
                                    MainPanel.SetNav(0);
                                };
                            }
                            else {
                                // On failure only SaveAndSend is re-enabled, and a "send failed"
                                // message is shown.
                                this.SaveAndSend.interactable = true;
                                ModalUtility.NormalModal("任务发送失败...");
                            }
                        });
                    }
                });

                startTime.onClick.AddListener(() => {
                    TimePickerModal modal = new TimePickerModal(DateTime.Now);
                    // The modal is parented to this view's rectTransform. onDateSelected is
                    // subscribed only inside the Created callback, after Show.
                    modal.Created(rectTransform, () => {
                        modal.Show();
                        modal.onDateSelected += (dt) => {
                            // The end label is cleared before the check, so any start pick, even a
                            // rejected one, forces the end time to be chosen again.
                            ClearTime();
                            // A start at or before now is rejected. For example, a pick 30 seconds
                            // in the past gives TotalMinutes -0.5, which is at most 0, so the
                            // label stays empty.
                            if ((dt - DateTime.Now).TotalMinutes <= 0) {
                                ModalUtility.NormalModal("开始时间不能低于当前时间。");
                            }
                            else {
                                this._tempStartTime = dt;
                                startTime.FindChild<Text>().text = dt.ToString("yyyy-MM-dd HH:mm");
                            }
                        };
                    });
                });

                endTime.onClick.AddListener(() => {
                    Text endText = endTime.FindChild<Text>();
                    // An empty end label opens the picker at now; otherwise it opens at the last
                    // accepted end time.
                    DateTime tempDt = string.IsNullOrEmpty(endText.text) ? DateTime.Now : _tempEndTime;
                    TimePickerModal modal = new TimePickerModal(tempDt);
                    modal.Created(rectTransform, () => {
                        modal.Show();
                        modal.onDateSelected += (dt) => {
                            if (string.IsNullOrEmpty(startTime.FindChild<Text>().text)) {
                                ModalUtility.NormalModal("请先选择开始时间。");
                            }
                            else if ((dt - _tempStartTime).TotalMinutes < 3) {
                                ModalUtility.NormalModal("任务开始时间和结束时间间隔不能低于3分钟。");
                            }
                            else {
                                _tempEndTime = dt;
                                endText.text = dt.ToString("yyyy-MM-dd HH:mm");
                                // 计算时间差
                                string spanStr = dt.FormatTimeSpan(_tempStartTime);
                                totalTime.text = string.Format("时长：{0}", spanStr);
                            }
                        };
                    });
                });
                // Besides toggling the pickers and the NoTime flag, this listener empties both
                // time labels, so taskInfo later copies empty strings when "no time" is on.
                noTime.onValueChanged.AddListener(state => {
                    endTime.FindChild<Text>().text = string.Empty;
                    startTime.FindChild<Text>().text = string.Empty;
                    startTime.interactable = !state;
                    endTime.interactable = !state;
                    if (state) {
                        totalTime.text = string.Format("时长：不限");
                    }
                    else {
                        totalTime.text = string.Format("时长：{0}分钟", 0);
                    }
                    taskInfo.NoTime = state;
                });


                LoadNormalData();//导入班级等信息
            }
            else {
                // This is a new task (TaskID 0). The start picker follows the same rule: later
                // than now, and it clears the end label.
                startTime.onClick.AddListener(() => {
                    TimePickerModal modal = new TimePickerModal(DateTime.Now);
                    modal.Created(rectTransform, () => {
                        modal.Show();
                        modal.onDateSelected += (dt) => {
                            ClearTime();
                            if ((dt - DateTime.Now).TotalMinutes <= 0) {
                                ModalUtility.NormalModal("开始时间不能低于当前时间。");
                            }
                            else {
                                this._tempStartTime = dt;
                                startTime.FindChild<Text>().text = dt.ToString("yyyy-MM-dd HH:mm");
                            }
                        };
                    });
                });

                // The end picker needs a start label first and a gap of at least 3 minutes from
                // _tempStartTime.
                endTime.onClick.AddListener(() => {
                    Text endText = endTime.FindChild<Text>();
                    DateTime tempDt = string.IsNullOrEmpty(endText.text) ? DateTime.Now : _tempEndTime;
                    TimePickerModal modal = new TimePickerModal(tempDt);
                    modal.Created(rectTransform, () => {
                        modal.Show();
                        modal.onDateSelected += (dt) => {
                            if (string.IsNullOrEmpty(startTime.FindChild<Text>().text)) {
                                ModalUtility.NormalModal("请先选择开始时间。");
                            }
                            else if ((dt - _tempStartTime).TotalMinutes < 3) {
                                ModalUtility.NormalModal("任务开始时间和结束时间间隔不能低于3分钟。");
                            }
                            else {
                                _tempEndTime = dt;
                                endText.text = dt.ToString("yyyy-MM-dd HH:mm");
                                // 计算时间差
                                string spanStr = dt.FormatTimeSpan(_tempStartTime);
                                totalTime.text = string.Format("时长：{0}", spanStr);
                            }
                        };
                    });
                });
                // Turning "no time" on or off empties both labels, so any earlier window has to be
                // picked again.
                noTime.onValueChanged.AddListener(state => {
                    endTime.FindChild<Text>().text = string.Empty;
                    startTime.FindChild<Text>().text = string.Empty;
                    startTime.interactable = !state;
                    endTime.interactable = !state;
                    if (state) {
                        totalTime.text = string.Format("时长：不限");
                    }
                    else {
                        totalTime.text = string.Format("时长：{0}分钟", 0);
                    }
                    taskInfo.NoTime = state;
                });


                // Select-all applies only to the members of the class shown right now; other
                // classes keep their remCheck values.
                TotalCheck.onValueChanged.AddListener(state => {
                    foreach (RectTransform c in RightPanel.content) {
                        c.GetComponent<Toggle>().isOn = state;
                    }
                });

                // This branch edits an existing paper. Save and SaveAndSend both copy the name,
                // times and TaskContent.
                if (taskInfo.AssessInfos != null && taskInfo.AssessInfos.Count != 0) {
                    //修改试卷
                    Save.onClick.AddListener(() => {
                        // The labels' text is copied as is, so an empty label becomes an empty
                        // StartTime or EndTime.
                        taskInfo.TaskName = TaskName.text;
                        taskInfo.StartTime = startTime.FindChild<Text>().text;
                        taskInfo.EndTime = endTime.FindChild<Text>().text;
                        taskInfo.TaskContent = TaskContent.text;
                        SaveClicked();
                    });
                    SaveAndSend.onClick.AddListener(() => {
                        taskInfo.TaskName = TaskName.text;
                        taskInfo.StartTime = startTime.FindChild<Text>().text;
                        taskInfo.EndTime = endTime.FindChild<Text>().text;
                        taskInfo.TaskContent = TaskContent.text;
                        SendClicked();
                    });
                    LoadNormalData();//导入班级等信息
                }
                else {
                    //新建试卷
                    Save.onClick.AddListener(() => {
                        // extypeinfo is read at click time and has to be set before RandomMakeInfo
                        // or SelectMakeInfo, because both read it.
                        extypeinfo = data.GetData<ExTypeInfo>();
                        if (extypeinfo.isRandom) {
                            RandomMakeInfo();
                            // LorePointIDs is emptied after the questions are rebuilt, so that
                            // TopicLorePoint in SaveClicked fills it only from the new question
                            // list.
                            taskInfo.LorePointIDs.Clear();
                        }
                        else {
                            SelectMakeInfo();
                            taskInfo.LorePointIDs.Clear();
                        }
                        Debug.Log(taskInfo);

                        SaveClicked();
                    });
                    SaveAndSend.onClick.AddListener(() => {
                        extypeinfo = data.GetData<ExTypeInfo>();
                        if (extypeinfo.isRandom) {
                            RandomMakeInfo();
                            taskInfo.LorePointIDs.Clear();
                        }
                        else {
                            SelectMakeInfo();
                            taskInfo.LorePointIDs.Clear();
                        }
                        Debug.Log(taskInfo);
                        SendClicked();
                    });
                    LoadNormalData();//导入班级等信息
                }
            }

        }

        /// <summary>
        /// Used when a sendable task has no questions yet. It builds them the same way a new
        /// paper's Save does, then goes through UpdaTask's time check and update.
        /// </summary>
        private void MakeNewTask() {
            extypeinfo = data.GetData<ExTypeInfo>();
            if (extypeinfo.isRandom) {
                RandomMakeInfo();
                taskInfo.LorePointIDs.Clear();
            }
            else {
                SelectMakeInfo();
                taskInfo.LorePointIDs.Clear();
            }
            UpdaTask();
        }


        //老师保存并发送
        private void UpdaTask() {
            // With no time limit, the labels (emptied by the noTime listener) are copied and the
            // update is sent without any start check.
            if (taskInfo.NoTime) {
                taskInfo.StartTime = startTime.FindChild<Text>().text;
                taskInfo.EndTime = endTime.FindChild<Text>().text;
                SendUpdateTask();
            }
            else {//有考试时间
                 //任务已开始不允许修改任务时间
                taskInfo.StartTime = startTime.FindChild<Text>().text;
                taskInfo.EndTime = endTime.FindChild<Text>().text;
                // When IsStart() is true, nothing is sent and the teacher is asked to change the
                // time. The copied label times stay in taskInfo, so the next click checks again.
                if (taskInfo.IsStart()) {
                    // 任务已开始
                    ModalUtility.NormalModal("请修改时间");
                }
                else {//任务未开始
                    SendUpdateTask();
                }
            }
        }

        //发送试卷任务
        private void SendUpdateTask() {
            // After a successful update reply the students are assigned, and on success the view
            // goes back and selects tab 0.
            Controller.Call<Routes>().UpdateTask(taskInfo, info => {
                // This differs from SendClicked in one way: the AddUserTask call below uses
                // taskInfo.TaskID rather than the ID in the reply.
                Debug.Log(taskInfo);
                if (info == null) {
                    this.SaveAndSend.interactable = true;
                    ModalUtility.NormalModal("任务修改失败。");
                    return;
                }
                Controller.Call<Routes>().AddUserTask(taskInfo.TaskID, GetChecks(), state => {
                    if (state) {
                        var mainview1 = Controller.Call<Page>().BackToMainView(this, null);
                        onBacked += (a) => {
                            // The Task view group is cleared before the tab is selected, so the
                            // task views opened on the way here are dropped.
                            ViewWrapper.ClearCurrentGroup(ViewGroup.Task);
                            var MainPanel = mainview1.GetCurrentPanel() as TaskPanel;
                            MainPanel.SetNav(0);
                        };
                    }
                    else {
                        this.SaveAndSend.interactable = true;
                        ModalUtility.NormalModal("任务发送失败...");
                    }
                });
            });
        }

        /// <summary>
        /// The same TaskInfo is changed in place and returned. Each question gets LoreID and TypeID
        /// from topic, and each distinct LoreID is added once. For example, AssessIDs 5 and 9 that
        /// share LoreID 2 add 2 to LorePointIDs a single time.
        /// </summary>
        public TaskInfo TopicLorePoint(TaskInfo info) {
            List<int> ttt = new List<int>();
            foreach (var item in info.AssessInfos) {
                // First() throws InvalidOperationException if no entry in topic has this AssessID,
                // so every chosen question must be in the GetAssessInfos list.
                var tempList = topic.Where(x => x.AssessID == item.AssessID).First();
                item.LoreID = tempList.LoreID;
                item.TypeID = tempList.TypeID;

                if (!info.LorePointIDs.Contains(tempList.LoreID)) {
                    info.LorePointIDs.Add(tempList.LoreID);
                }
            }

            return info;
        }

        // 点击保存按钮
        private void SaveClicked() {

            // Question lore IDs and the exam address are filled in before ExamIsVerify(), so its
            // check sees the final values.
            TopicLorePoint(taskInfo);
            taskInfo.ExamAddress = this.ExamAddress.text;
            if (taskInfo.ExamIsVerify()) {
                // The task is written only in the callback passed last to ImageModal. UpdateTask
                // is used when IsHaveTask() holds, and CreateTask otherwise.
                ModalUtility.ImageModal("保存成功，是否停留在当前页面？", null, null, () => {
                    if (taskInfo.IsHaveTask()) {
                        Debug.Log(taskInfo);
                        Controller.Call<Routes>().UpdateTask(taskInfo, info => {
                            Debug.Log(taskInfo);
                            var mainview = Controller.Call<Page>().BackToMainView(this, null);
                            onBacked += (a) => {
                                ViewWrapper.ClearCurrentGroup(ViewGroup.Task);
                                var MainPanel = mainview.GetCurrentPanel() as TaskPanel;
                                // After saving, the main view selects tab 1; the send paths select
                                // tab 0.
                                MainPanel.SetNav(1);
                            };
                        });
                    }
                    else {
                        Debug.Log(taskInfo);
                        Controller.Call<Routes>().CreateTask(taskInfo, info => {

                            Debug.Log(taskInfo);
                            var mainview = Controller.Call<Page>().BackToMainView(this, null);
                            onBacked += (a) => {
                                ViewWrapper.ClearCurrentGroup(ViewGroup.Task);
                                var MainPanel = mainview.GetCurrentPanel() as TaskPanel;
                                MainPanel.SetNav(1);
                            };
                        });
                    }
                });
            }
            else
                ModalUtility.NormalModal("请填写完整的信息.");
        }

        // 下发试题
        private void SendClicked() {

            TopicLorePoint(taskInfo);
            taskInfo.ExamAddress = this.ExamAddress.text;
            if (taskInfo.ExamIsVerify()) {
                // Both buttons are disabled while the requests are in flight. A failed reply
                // re-enables only SaveAndSend.
                Save.interactable = false;
                SaveAndSend.interactable = false;

                if (taskInfo.IsHaveTask()) {
                    Debug.Log(taskInfo);
                    Controller.Call<Routes>().UpdateTask(taskInfo, info => {
                        if (info == null) {
                            this.SaveAndSend.interactable = true;
                            ModalUtility.NormalModal("任务修改失败。");
                        }
                        else {
                            // The TaskID comes from the reply, so a task that was just created is
                            // assigned using its new ID.
                            Controller.Call<Routes>().AddUserTask(info.TaskID, GetChecks(), state => {
                                if (state) {
                                    var mainview1 = Controller.Call<Page>().BackToMainView(this, null);
                                    onBacked += (a) => {
                                        ViewWrapper.ClearCurrentGroup(ViewGroup.Task);
                                        var MainPanel = mainview1.GetCurrentPanel() as TaskPanel;
                                        MainPanel.SetNav(0);
                                    };
                                }
                                else {
                                    this.SaveAndSend.interactable = true;
                                    ModalUtility.NormalModal("任务发送失败...");
                                }
                            });


                        }
                    });
                }
                else {
                    Debug.Log(taskInfo);
                    // A null reply from CreateTask stops the flow before any members are assigned.
                    Controller.Call<Routes>().CreateTask(taskInfo, info => {
                        if (info == null) {
                            this.SaveAndSend.interactable = true;
                            ModalUtility.NormalModal("任务创建失败。");
                        }
                        else {
                            Controller.Call<Routes>().AddUserTask(info.TaskID, GetChecks(), state => {
                                if (state) {
                                    var mainview1 = Controller.Call<Page>().BackToMainView(this, null);
                                    onBacked += (a) => {
                                        ViewWrapper.ClearCurrentGroup(ViewGroup.Task);
                                        var MainPanel = mainview1.GetCurrentPanel() as TaskPanel;
                                        MainPanel.SetNav(0);
                                    };
                                    Debug.Log(taskInfo);
                                }
                                else {
                                    this.SaveAndSend.interactable = true;
                                    ModalUtility.NormalModal("任务发送失败...");
                                }
                            });
                        }
                    });
                }



            }
            else
                ModalUtility.NormalModal("请填写完整的信息.");
        }

        //加载班级的个数
        public override void LoadNormalData() {
            // remCheck is replaced here, so reloading drops every earlier check. It must exist
            // before InitClassUser's listeners and GetChecks run.
            base.LoadNormalData();
            remCheck = new Dictionary<string, bool>();
            int uid = UserMger.Ins.User.ID;   //获取当前登录老师的UID
                                              //通过uid去数据库查询并试卷任务的班级的名称
            Controller.Call<Routes>().GetClassUserInfoByTeacher(uid, layer => {
                InitClassUser(layer);
            });
        }



        //随机出题试卷信息
        private void RandomMakeInfo() {
            // 取得之前选择的题目列表
            topicRound = new List<TopicInfo>(data.GetData<ExTypeInfo>().TopicRound);

            // The pool is a copy of ExTypeInfo.TopicRound, so removing drawn questions leaves the
            // view data's list untouched.
            taskInfo.TaskName = TaskName.text;
            taskInfo.AssessInfos = new List<TopicInfo>();
            taskInfo.AssessInfos.Clear();//清除之前的
            // With "no time" on, both times are stored empty; otherwise the label text is stored.
            if (taskInfo.NoTime) {
                taskInfo.StartTime = string.Empty;
                taskInfo.EndTime = string.Empty;
            }
            else {
                taskInfo.StartTime = startTime.FindChild<Text>().text;
                taskInfo.EndTime = endTime.FindChild<Text>().text;
            }
            taskInfo.TaskContent = TaskContent.text;

            BetterList<TopicInfo> ttt = new BetterList<TopicInfo>();

            //题目库题目
            LayerTreeCont = extypeinfo.ExamRound;
            // i grows only when a question of extypeinfo.type is taken, and each taken question is
            // removed from topicRound, so no question is drawn twice. When fewer than Amount
            // questions of that type remain, all of them are taken.
            for (int i = 0; i < extypeinfo.Amount && topicRound.Any(x => x.TypeID == extypeinfo.type);) {
                // Unity's integer Random.Range excludes its upper bound, so index is always a
                // valid position in topicRound.
                int index = UnityEngine.Random.Range(0, topicRound.Count);
                TopicInfo temp = topicRound[index];
                //获取和数量相同的题型号的实例放传回试卷列表taskinfo
                if (temp.TypeID == extypeinfo.type) {
                    // A draw of the wrong type leaves i and topicRound unchanged and tries again.
                    // For example, with Amount 3 and a pool holding only 2 questions of that type,
                    // both are taken and the loop stops when Any finds none left.
                    Debug.Log(temp.AssessID + "_" + temp.TypeID);
                    TopicInfo tempInfo = new TopicInfo();
                    tempInfo.AssessID = 0;
                    tempInfo.AssessID = temp.AssessID;
                    // Every drawn question gets the same per-question score from extypeinfo. Only
                    // AssessID and Score are set; TopicLorePoint fills in LoreID and TypeID later.
                    tempInfo.Score = extypeinfo.Score;

                    taskInfo.AssessInfos.Add(tempInfo);
                    topicRound.Remove(topicRound[index]);
                }
                else {
                    //随机取一个也必须是同一类型的数据
                    continue;
                }
                // The counter moves only after a matching question has been taken and removed.
                i++;
            }

        }

        //选择出题试卷信息
        private void SelectMakeInfo() {
            taskInfo.TaskName = TaskName.text;
            // The list is cleared in place, so AssessInfos must already be non-null here.
            taskInfo.AssessInfos.Clear();//清除之前的
            if (taskInfo.NoTime) {
                taskInfo.StartTime = string.Empty;
                taskInfo.EndTime = string.Empty;
            }
            else {
                taskInfo.StartTime = startTime.FindChild<Text>().text;
                taskInfo.EndTime = endTime.FindChild<Text>().text;
            }
            taskInfo.TaskContent = TaskContent.text;
            // Questions in TopicRound all take extypeinfo.Score; each group in lst then adds its
            // SelectedTopics with that group's own Score.
            foreach (var item in extypeinfo.TopicRound) {
                taskInfo.AssessInfos.Add(TopicInfoToExaminationInfo(item, extypeinfo.Score));
            }
            foreach (var item in extypeinfo.lst) {
                foreach (var item2 in item.SelectedTopics) {
                    taskInfo.AssessInfos.Add(TopicInfoToExaminationInfo(item2, item.Score));
                }
            }
        }

        /// <summary>
        /// Builds a new TopicInfo that keeps only AssessID and the given score; the source object
        /// is not changed.
        /// </summary>
        private TopicInfo TopicInfoToExaminationInfo(TopicInfo info, float score) {
            return new TopicInfo() { AssessID = info.AssessID, Score = score };
        }

        /// <summary>
        /// Each child layer of the reply becomes one expandable class entry. Expanding an entry
        /// rebuilds the right panel with that class's members, and the first entry is expanded at
        /// the end.
        /// </summary>
        private void InitClassUser(Layer layer) {
            int i = 0;
            foreach (Layer layer1 in layer.lst) {
                // Each class entry is a copy of the hidden template, activated and labelled with
                // the class name.
                Collapse coll1 = Collapse.AddChild<Collapse>(collItem1.gameObject);
                Toggle toggle = coll1.FindChild<Toggle>("toggle");
                coll1.gameObject.SetActive(true);
                coll1.FindChild<Text>("toggle/Text").text = layer1.name;

                // 切换展开时
                toggle.onValueChanged.AddListener(state => {
                    // The toggle's normal colour is fully shown when expanded and fully
                    // transparent when collapsed, which marks the selected class.
                    ColorBlock cb = toggle.colors;
                    Color c = toggle.colors.normalColor;
                    c.a = state ? 1 : 0;
                    cb.normalColor = c;
                    toggle.colors = cb;

                    // The right panel shows one class at a time. Its rows are rebuilt on each
                    // switch, and checks survive only through remCheck.
                    RightPanel.content.ClearImmediate();
                    TotalCheck.isOn = false;
                    bool isAllTrue = true;
                    // 本班成员
                    foreach (var member in layer1.lst) {
                        // Keys join the class and member ids, for example class 3 and member 17
                        // give "3_17". This keeps the same member in two classes as separate
                        // entries.
                        string k = string.Concat(layer1.id, "_", member.id);
                        GameObject itemgo = RightPanel.content.AddChild(checkItem.gameObject);
                        itemgo.gameObject.SetActive(true);
                        itemgo.name = k;
                        itemgo.FindChild<Text>("Label").text = member.name;

                        // A saved state is restored before the listener below is attached, so
                        // restoring does not write back to remCheck. A member seen for the first
                        // time starts unchecked.
                        if (remCheck.ContainsKey(k)) {
                            itemgo.GetComponent<Toggle>().isOn = remCheck[k];
                            if (!remCheck[k]) {
                                isAllTrue = false;
                            }
                        }
                        else {
                            remCheck.Add(k, false);
                            isAllTrue = false;
                        }

                        // Every check change is saved under the row's key, and SaveAndSend is
                        // enabled only while at least one member in any class is checked.
                        itemgo.GetComponent<Toggle>().onValueChanged.AddListener(checkState => {
                            // 设置Check
                            remCheck[k] = checkState;
                            // 设置是否可以发送
                            SaveAndSend.interactable = GetChecks().Count > 0;
                        });
                    }
                    // Select-all is turned on only when every member of this class is checked. Its
                    // listener then sets toggles that are already on, which changes nothing.
                    if (isAllTrue)
                        TotalCheck.isOn = true;
                });

                // Turning the first entry on fires its listener, so the first class's members are
                // listed as soon as the data arrives.
                if (i == 0) {
                    toggle.Select();
                    toggle.isOn = true;
                }
                i++;
            }
        }

        //获取选择的复选框
        private List<string> GetChecks() {
            // Returns the "classId_memberId" keys of every checked member in all classes, in
            // dictionary enumeration order; the list is empty when nothing is checked.
            var result = new List<string>();
            foreach (var item in remCheck) {
                if (item.Value)
                    result.Add(item.Key);
            }
            return result;
        }

        //清除时间
        private void ClearTime() {
            // Only the end label is emptied. _tempEndTime keeps its old value until a new end time
            // is accepted.
            endTime.FindChild<Text>().text = string.Empty;
        }
    }
}
