/*
 * Builds the form used to issue a match task: a task name and content, a start and end time or no
 * time limit, and one match block chosen from toggles. Initialize reads the TaskInfo passed in
 * with the view, requests the full question list into topic, wires the controls, and loads the
 * blocks for taskInfo.MatchID. On save, the question list either already exists in
 * taskInfo.AssessInfos or is built from an ExTypeInfo by random draw or by selection. SendClicked
 * then fills in knowledge-point and type data through TopicLorePoint, asks for confirmation,
 * checks the paper and the block, and calls CreateTask.
 */
using BralaDor;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvaZa
{
    public class SendMatchTaskView : ScrollView, IAutomationField
    {
        [ViewField] Button                  SaveAndSend;

        [ViewField] RabbitScrollRect        LeftPanel;
        [ViewField] RabbitScrollRect        RightPanel;

        [ViewField] RectTransform           Collapse;
        [ViewField] RectTransform           Down;

        [ViewField] RectTransform           footer;

        [ViewField] RectTransform           MatchBlockGroup;

        [ViewField] Button                  startTime;
        [ViewField] Button                  endTime;

        [ViewField] Toggle                  TotalCheck;
        [ViewField] Toggle                  noTime;
        [ViewField] Toggle                  MatchBlock;
                                            
        [ViewField] InputField              TaskName;
        [ViewField] InputField              TaskContent;
        [ViewField] Text                    totalTime;

        /// <summary>
        /// Last accepted start time; the end-time check measures from it, so a start must be
        /// accepted before any end is.
        /// </summary>
        DateTime _tempStartTime;
        DateTime _tempEndTime;
        Dictionary<string, bool>            remCheck;
        TaskInfo taskInfo;
        ExTypeInfo extypeinfo;
        /// <summary>
        /// Full question list from GetAssessInfos; TopicLorePoint looks up each chosen question
        /// here by AssessID.
        /// </summary>
        TopicInfo[] topic;

        List<LayerTree> LayerTreeCont = new List<LayerTree>();

        /// <summary>
        /// Working copy of the question pool for RandomMakeInfo; drawn items are removed from it.
        /// </summary>
        List<TopicInfo> topicRound;
        /// <summary>
        /// Unused here; the chosen block is stored in taskInfo.BlockID instead.
        /// </summary>
        int blockID;

        public SendMatchTaskView(string name)
            : base(name)
        {
            DontCache = true;
            TitleName = "下发大赛任务";
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);

            // The request is asynchronous, so topic stays unset until the callback runs, and
            // TopicLorePoint depends on it.
            Controller.Call<Routes>().GetAssessInfos(
                (TopicInfo[] infos) =>
                {
                    topic = infos;
                });

            Debug.Log(data);
            // Every handler below writes into this TaskInfo, and this same object is what
            // CreateTask receives.
            taskInfo = data.GetData<TaskInfo>();

            //时间 无限时间切换
            startTime.onClick.AddListener(() =>
            {
                var modal = new TimePickerModal(DateTime.Now);
                modal.Created(rectTransform, () =>
                {
                    modal.Show();
                    modal.onDateSelected += (dt) =>
                    {
                        // The end time is cleared before validation, so any new start pick, even a
                        // rejected one, makes the user choose the end again.
                        ClearTime();
                        // Only a start strictly later than now is accepted; a time equal to or
                        // earlier than the current moment is rejected.
                        if ((dt - DateTime.Now).TotalMinutes <= 0)
                        {
                            ModalUtility.NormalModal("开始时间不能低于当前时间。");
                            return;
                        }
                        _tempStartTime = dt;
                        startTime.FindChild<Text>(string.Empty).text = dt.ToString("yyyy-MM-dd HH:mm");
                    };
                });
            });

            endTime.onClick.AddListener(() =>
            {
                Text endText = endTime.FindChild<Text>(string.Empty);
                // The picker reopens on the last accepted end time, or on the current time when no
                // end is shown yet.
                var time = string.IsNullOrEmpty(endText.text) ? DateTime.Now : _tempEndTime;

                var modal = new TimePickerModal(time);
                modal.Created(rectTransform, () =>
                {
                    modal.Show();
                    modal.onDateSelected += (dt) =>
                    {
                        // The end must be at least 3 minutes after the start, which is picked first.
                        if (string.IsNullOrEmpty(startTime.FindChild<Text>(string.Empty).text))
                        {
                            ModalUtility.NormalModal("请先选择开始时间。");
                            return;
                        }
                        // Example: a start of 10:00 and an end of 10:02 give 2 minutes and are
                        // rejected; an end of 10:03 gives 3 and is kept.
                        if ((dt - _tempStartTime).TotalMinutes < 3)
                        {
                            ModalUtility.NormalModal("任务开始时间和结束时间间隔不能低于3分钟。");
                            return;
                        }
                        _tempEndTime = dt;
                        endText.text = dt.ToString("yyyy-MM-dd HH:mm");
                        string timeSpan = BralaDor.RabbitUtility.FormatTimeSpan(dt, _tempStartTime);
                        totalTime.text = string.Format("时长：{0}", timeSpan);
                    };
                });
            });

            // Toggling either way clears both shown times, so after turning the limit back on the
            // user must pick both again; only taskInfo.NoTime records the choice.
            noTime.onValueChanged.AddListener((state) =>
            {
                endTime.FindChild<Text>(string.Empty).text = string.Empty;
                startTime.FindChild<Text>(string.Empty).text = string.Empty;
                startTime.interactable = !state;
                endTime.interactable = !state;

                if (state == true)
                {
                    totalTime.text = string.Format("时长：不限");
                }
                else
                {
                    totalTime.text = string.Format("时长：{0}分钟", 0);
                }
                // RandomMakeInfo and SelectMakeInfo read this flag to blank the stored times.
                taskInfo.NoTime = state;
            });

            TotalCheck.onValueChanged.AddListener((state) =>
            {
                // Pushes the master toggle's state onto every toggle under the right panel's
                // content.
                foreach (RectTransform node in RightPanel.content)
                {
                    node.GetComponent<Toggle>().isOn = state;
                }
            });


            //判断是否是组合task
            if (taskInfo.AssessInfos != null && taskInfo.AssessInfos.Count != 0)
            {
                // The task already carries questions, so saving only copies the form fields into
                // taskInfo and sends. When no-time is on, the shown times are already empty.
                SaveAndSend.onClick.AddListener(() =>
                {
                    taskInfo.TaskName = TaskName.text;
                    taskInfo.StartTime = startTime.FindChild<Text>(string.Empty).text;
                    taskInfo.EndTime = endTime.FindChild<Text>(string.Empty).text;
                    taskInfo.TaskContent = TaskContent.text;
                    SendClicked();
                });
            }
            else
            {
                SaveAndSend.onClick.AddListener(() =>
                            {
                                // The ExTypeInfo is read again on every click, so each press of
                                // save builds a fresh question list, and a random task gets a new
                                // draw.
                                extypeinfo = data.GetData<ExTypeInfo>();
                                //判断是否是随机任务
                                if (extypeinfo.isRandom)
                                {
                                    RandomMakeInfo();
                                    // Emptied so that TopicLorePoint rebuilds the knowledge-point
                                    // list from the new questions only.
                                    taskInfo.LorePointIDs.Clear();
                                }
                                else
                                {
                                    SelectMakeInfo();
                                    taskInfo.LorePointIDs.Clear();
                                }
                                Debug.Log(taskInfo);
                                SendClicked();
                            });
                LoadNormalData();
            }


            //获取单个赛事赛区
            GetMatchBlock();

        }

        /// <summary>
        /// Adds one toggle per block of the match, all in a shared ToggleGroup so that at most one
        /// is on; the chosen BlockID goes into taskInfo, and SendClicked requires it to be nonzero.
        /// </summary>
        void GetMatchBlock()
        {
            Controller.Call<Routes>().GetMatchBlock(taskInfo.MatchID, (datas) =>
            {
                int index = 1;
                foreach (var item in datas)
                {
                    // Block 1 gets no toggle, so it can never be chosen here.
                    if (item.BlockID != 1)
                    {
                        GameObject go = MatchBlockGroup.AddChild(MatchBlock.gameObject);
                        // The label reuses the task-name text with line breaks and size tags
                        // removed, leaving plain text.
                        go.FindChild<Text>("Label").text = PublicTaskItem.GetTaskName(item.BlockID).Replace("\n", string.Empty).Replace("<size=36>", string.Empty).Replace("</size>", string.Empty);
                        // Letter from the ID: BlockID 2 plus 64 gives char 66, 'B', shown as "B
                        // :".
                        go.FindChild<Text>("BlockID").text = (char)(item.BlockID + 64) + " :";
                        Toggle toggle = go.GetComponent<Toggle>();
                        toggle.group = MatchBlockGroup.GetComponent<ToggleGroup>();
                        toggle.isOn = false;
                        toggle.name = item.BlockID.ToString();
                        go.SetActive(true);

                        toggle.onValueChanged.AddListener((state) =>
                        {
                            if (state)
                            {
                                // Only switching a toggle on writes BlockID; switching it off
                                // leaves the last chosen value in place.
                                taskInfo.BlockID = item.BlockID;
                                Debug.LogError(taskInfo.BlockID);
                            }
                            index++;
                        });
                    }

                }
            });
        }

        /// <summary>
        /// Copies LoreID and TypeID from the matching entry in topic onto each assessment, and
        /// collects each distinct LoreID into LorePointIDs.
        /// </summary>
        public TaskInfo TopicLorePoint(TaskInfo info)
        {
            List<int> ids = new List<int>();
            foreach (var item in info.AssessInfos)
            {
                // First() throws if no question in topic has this AssessID.
                var exam = topic.Where(x => x.AssessID == item.AssessID).First();
                item.LoreID = exam.LoreID;
                item.TypeID = exam.TypeID;

                // Example: questions with lore IDs 4, 4 and 7 add 4 and 7 once each.
                if (!info.LorePointIDs.Contains(exam.LoreID))
                {
                    info.LorePointIDs.Add(exam.LoreID);
                }
            }
            return info;
        }

        private void SendClicked()
        {
            TopicLorePoint(taskInfo);
            // Set on every send, whatever type the task came in with.
            taskInfo.TaskType = 6;

            ModalUtility.ImageModal("确认下发比赛试卷？", null, () =>
            {
                // Both the paper check and a chosen block are required; otherwise only a notice is
                // shown and nothing is sent.
                if (taskInfo.ExamIsVerify() && taskInfo.BlockID != 0)
                {
                    //试卷数据正确！
                    SaveAndSend.interactable = false;

                    // The button stays disabled while the request runs and is enabled again only
                    // when creation fails.
                    Controller.Call<Routes>().CreateTask(taskInfo, (info) =>
                    {
                        if (info == null)
                        {
                            SaveAndSend.interactable = true;
                            ModalUtility.NormalModal("任务创建失败。");
                        }
                        else
                        {
                            ModalUtility.Nonmodal("创建成功！");
                            MainView view = Controller.Call<Page>().BackToMainView(this);
                            // The Task view group is cleared only after the back navigation
                            // completes.
                            onBacked += (a) =>
                            {
                                ViewWrapper.ClearCurrentGroup(ViewGroup.Task);
                            };
                        }
                    });
                }
                else
                {
                    ModalUtility.Nonmodal("请填写完整的信息.");
                }
            }, () =>
            {
            });
        }

        public override void LoadNormalData()
        {
            base.LoadNormalData();
        }

        /// <summary>
        /// 随机生成样例
        /// </summary>
        void RandomMakeInfo()
        {
            // Draws Amount distinct questions of the chosen type from a copy of the pool. Each drawn
            // item is removed from topicRound, so none repeats. Drawing stops early once no question
            // of that type is left.
            topicRound = data.GetData<ExTypeInfo>().TopicRound.Where(x => x.TypeID == extypeinfo.type).ToList();

            // The form fields are copied before the draw, so name, content and times are saved
            // alongside the questions.
            taskInfo.TaskName = TaskName.text;
            taskInfo.AssessInfos = new List<TopicInfo>();
            taskInfo.AssessInfos.Clear();

            if (taskInfo.NoTime)
            {
                taskInfo.StartTime = string.Empty;
                taskInfo.EndTime = string.Empty;
            }
            else
            {
                taskInfo.StartTime = startTime.FindChild<Text>(string.Empty).text;
                taskInfo.EndTime = endTime.FindChild<Text>(string.Empty).text;
            }
            taskInfo.TaskContent = TaskContent.text;

            BetterList<TopicInfo> idList = new BetterList<TopicInfo>();

            // Stores the type's ExamRound in LayerTreeCont; nothing else in this view reads that
            // field.
            LayerTreeCont = extypeinfo.ExamRound;

            // Example: with Amount 5 but only 3 questions of this type in the pool, three are
            // added and the loop ends.
            for (int i = 0; i < extypeinfo.Amount; i++)
            {
                if (topicRound.Count == 0) break;
                while (true)
                {
                    int arrInt = UnityEngine.Random.Range(0, topicRound.Count);
                    TopicInfo item = topicRound[arrInt];
                    // Every item in topicRound already has this type, so the first random pick is
                    // always taken.
                    if (item.TypeID == extypeinfo.type)
                    {
                        Debug.Log(item.AssessID + "_" + item.TypeID);
                        // Only AssessID and the type's score are copied; LoreID and TypeID are
                        // filled in later by TopicLorePoint.
                        TopicInfo info = new TopicInfo();
                        info.AssessID = 0;
                        info.AssessID = item.AssessID;
                        info.Score = extypeinfo.Score;
                        taskInfo.AssessInfos.Add(info);
                        topicRound.Remove(topicRound[arrInt]);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 选择性生成样例
        /// </summary>
        void SelectMakeInfo()
        {
            taskInfo.TaskName = TaskName.text;

            // Clears the list rather than replacing it, so taskInfo.AssessInfos must already
            // exist.
            taskInfo.AssessInfos.Clear();
            if (taskInfo.NoTime)
            {
                taskInfo.StartTime = string.Empty;
                taskInfo.EndTime = string.Empty;
            }
            else
            {
                taskInfo.StartTime = startTime.FindChild<Text>(string.Empty).text;
                taskInfo.EndTime = endTime.FindChild<Text>(string.Empty).text;
            }
            taskInfo.TaskContent = TaskContent.text;

            //单选情况
            foreach (var item in extypeinfo.TopicRound)
            {
                // Every question in TopicRound gets the parent type's Score.
                taskInfo.AssessInfos.Add(TopicInfoToExaminationInfo(item, extypeinfo.Score));
            }

            //多选情况
            foreach (ExTypeInfo item in extypeinfo.lst)
            {
                foreach (TopicInfo infoitem in item.SelectedTopics)
                {
                    // Questions selected under each sub-type get that sub-type's own Score, so one
                    // task can mix scores.
                    taskInfo.AssessInfos.Add(TopicInfoToExaminationInfo(infoitem, item.Score));
                }
            }
        }

        /// <summary>
        /// Builds a new TopicInfo that holds only the ID and the score, so the source question is
        /// left unchanged.
        /// </summary>
        TopicInfo TopicInfoToExaminationInfo(TopicInfo info, float score)
        {
            TopicInfo exam = new TopicInfo()
            {
                AssessID = info.AssessID,
                Score = score
            };
            return exam;
        }

        List<string> GetChecks()
        {
            List<string> IDs = new List<string>();
            foreach (var item in remCheck)
            {
                if (item.Value)
                {
                    IDs.Add(item.Key);

                }
            }
            return IDs;
        }

        /// <summary>
        /// Clears only the shown end text; _tempEndTime keeps its old value.
        /// </summary>
        void ClearTime() { endTime.FindChild<Text>(string.Empty).text = string.Empty; }
    }
}
