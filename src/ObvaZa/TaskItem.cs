/*
 * Builds one task card for a task list, filling its labels from the TaskInfo held in the passed
 * DataModel and then laying it out by the viewer's role and the card's TaskItemType. Initialize
 * runs the shared layout first and then the student or teacher layout, which can overwrite
 * progress and time fields and attach click handlers. Those handlers route to edit, send or detail
 * pages, first fetching lore points, assessment infos or percentages where the target page needs
 * them. A separate path reads test answers cached on disk under the user, class and task folder,
 * grades them against the server's answer keys, uploads per-item scores and then reports the total
 * score and time used.
 */
using BralaDor;
using RabbitSQLite;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace ObvaZa
{
    public class TaskItem : ViewItem, IAutomationField
    {
        [ViewField]
        private Image Progress;
        [ViewField]
        private Image PercentageIco;
        [ViewField]
        private Text Teacher;
        [ViewField]
        private Text Task;
        [ViewField]
        private Text StartTime;
        [ViewField]
        private Text EndTime;
        [ViewField]
        private Text Percentage;
        [ViewField]
        private Text Place;
        [ViewField]
        private Text PercentageLabel;
        [ViewField]
        private Button Edit;
        [ViewField]
        private Button Send;
        [ViewField]
        private Button Look;
        [ViewField]
        private Button Ico;
        [ViewField]
        private RectTransform NoTimeItem;
        [ViewField]
        private Toggle Delete;
        /// <summary>
        /// Card variant chosen by whoever creates the item; it selects which branches of
        /// StudentItem and TeacherItem apply.
        /// </summary>
        private TaskItemType type;
        private TaskInfo taskInfo;
        /// <summary>
        /// Rebuilt on each teacher click in OnClick: maps a task type ID to the set of source type
        /// IDs that the percentage table links to it.
        /// </summary>
        private Dictionary<int, HashSet<int>> SourceTypeInTask;
        /// <summary>
        /// Public handles to the private view fields, copied in Initialize so other code can update
        /// this card's progress image and text after it is built.
        /// </summary>
        public Image _Progress;
        public Image _PercentageIco;
        public Text _Percentage;
        /// <summary>
        /// Set together with taskInfo in Initialize, so both refer to the same TaskInfo.
        /// </summary>
        public TaskInfo info;
        /// <summary>
        /// Mirrors the Delete toggle: set by its listener and cleared when ShowDelete(false) resets
        /// the toggle.
        /// </summary>
        public bool SureDelete;
        private HashSet<int> compelete = new HashSet<int>();
        /// <summary>
        /// Only stores the arguments; nothing is read from data until Initialize runs against the
        /// view object.
        /// </summary>
        public TaskItem(TaskItemType type, DataModel data)
        {
            this.data = data;
            this.type = type;
        }

        /// <summary>
        /// Fills the shared labels, then applies the role layout; a user who is neither student nor
        /// teacher gets only the shared layout and no click handlers.
        /// </summary>
        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            _Progress = Progress;
            _PercentageIco = PercentageIco;
            _Percentage = Percentage;
            info = taskInfo = data.GetData<TaskInfo>();
            Ico.image.sprite = taskInfo.sprite;
            if (string.IsNullOrEmpty(taskInfo.ClassName))
            {
                Teacher.text = taskInfo.TeacherName;
            }
            else
            {
                string[] strs = taskInfo.ClassName.Split(',');
                // Several classes collapse to the first one plus an ellipsis: ClassName "A1,B2"
                // shows as "Name [班级:A1,...]", while a single class shows in full.
                if (strs.Length == 1)
                {
                    Teacher.text = string.Format("{0} [班级:{1}]", taskInfo.TeacherName, taskInfo.ClassName);
                }
                else
                {
                    Teacher.text = string.Format("{0} [班级:{1}]", taskInfo.TeacherName, strs[0] + ",...");
                }
            }
            Task.text = taskInfo.TaskName;
            StartTime.text = taskInfo.GetStartTime();
            EndTime.text = taskInfo.GetEndTime();
            // Shared layout runs first because the role layouts below overwrite its progress and
            // time fields for some card types.
            PublicItem();
            if (UserMger.Ins.User.IdentityType == IdentityType.Student)
            {
                StudentItem();
            }
            if (UserMger.Ins.User.IdentityType == IdentityType.Teacher)
            {
                TeacherItem();
            }
            // Keeps SureDelete in step with the toggle so the flag can be read without going
            // through the Toggle component.
            Delete.onValueChanged.AddListener((state) => { SureDelete = state; });
        }

        /// <summary>
        /// Shows or hides the delete toggle; hiding it also unticks it.
        /// </summary>
        public void ShowDelete(bool state)
        {
            Delete.gameObject.SetActive(state);
            if (!state)
            {
                // Setting isOn to false raises onValueChanged when it was on, so the listener
                // added in Initialize clears SureDelete as well.
                Delete.isOn = false;
            }
        }

        /// <summary>
        /// Exam tasks (TaskType 6) move the task name's container to the top and show the exam
        /// address; every task then either shows start and end times or, when GetStartTime returns
        /// the 不限时间 text, hides both time rows and shows NoTimeItem instead.
        /// </summary>
        private void PublicItem()
        {
            //测试任务样式
            if (taskInfo.TaskType == 6)
            {
                Task.transform.parent.SetAsFirstSibling();
                Place.text = taskInfo.ExamAddress;
                Place.transform.parent.gameObject.SetActive(true);
                if (taskInfo.IsOverTime())
                {
                }
            }
            if (taskInfo.GetStartTime() != "不限时间")
            {
                StartTime.text = taskInfo.GetStartTime();
                EndTime.text = taskInfo.GetEndTime();
            }
            else
            {
                StartTime.transform.parent.gameObject.SetActive(false);
                EndTime.transform.parent.gameObject.SetActive(false);
                NoTimeItem.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Student layout: hides edit and send, marks the task as held, and sets the progress fill;
        /// Details and Unintertactable cards also show Progress and wire the icon and Look button
        /// to OnClick.
        /// </summary>
        private void StudentItem()
        {
            // Only NotSend cards get a click on the whole card; the Details and Unintertactable
            // branches wire Ico and Look further down.
            if (type == TaskItemType.NotSend)
            {
                Ico.onClick.AddListener(OnClick);
                MainButton.GetComponent<Button>().onClick.AddListener(OnClick);
            }
            Edit.gameObject.SetActive(false);
            Send.gameObject.SetActive(false);
            if (UserMger.Ins.User.IdentityType == IdentityType.Student)
            {
                // The IsHave checks inside the Details and Unintertactable branches read this flag
                // after it is set here.
                taskInfo.IsHave = true;
            }
            if (UserMger.Ins.User.IdentityType == IdentityType.Student)
            {
                if (taskInfo.TaskType != 6)
                {
                    // Ordinary tasks show source points done over total, e.g. 3 of 8 gives a fill
                    // of 0.375 and the label truncates to "37%".
                    PercentageIco.fillAmount = (float)taskInfo.CurrentSrcPoint / taskInfo.TotalSrcPoint;
                    Percentage.text = (int)(PercentageIco.fillAmount * 100) + "%";
                }
                else
                {
                    // Exam tasks show the score itself with one decimal, e.g. 85 shows as "85.0",
                    // and the extra label gives the total score; the fill is score over total.
                    PercentageIco.fillAmount = taskInfo.CurrentScore / taskInfo.TotalScore;
                    Percentage.text = taskInfo.CurrentScore.ToString("F1");
                    PercentageLabel.text = "总分" + taskInfo.TotalScore;
                }
            }

            // Details sets the same fill again, hides edit, send and look, and for students shows
            // the Progress object.
            if (type == TaskItemType.Details)
            {
                if (taskInfo.TaskType != 6)
                {
                    PercentageIco.fillAmount = (float)taskInfo.CurrentSrcPoint / taskInfo.TotalSrcPoint;
                    Percentage.text = (int)(PercentageIco.fillAmount * 100) + "%";
                }
                else
                {
                    PercentageIco.fillAmount = taskInfo.CurrentScore / taskInfo.TotalScore;
                    Percentage.text = taskInfo.CurrentScore.ToString("F1");
                    PercentageLabel.text = "总分" + taskInfo.TotalScore;
                }


                Edit.gameObject.SetActive(false);
                Send.gameObject.SetActive(false);
                Look.gameObject.SetActive(false);
                if (UserMger.Ins.User.IdentityType == IdentityType.Student)
                {
                    if (!taskInfo.IsHave)
                    {
                        taskInfo.IsHave = true;
                    }
                    Progress.gameObject.SetActive(true);
                    if (taskInfo.TaskType != 6)
                    {
                        PercentageIco.fillAmount = (float)taskInfo.CurrentSrcPoint / taskInfo.TotalSrcPoint;
                        Percentage.text = (int)(PercentageIco.fillAmount * 100) + "%";
                    }
                    Ico.onClick.AddListener(OnClick);
                    Look.onClick.AddListener(OnClick);
                }
            }
            // Unintertactable matches Details for students and then redoes the time display the
            // same way PublicItem does.
            if (type == TaskItemType.Unintertactable)
            {
                if (taskInfo.TaskType != 6)
                {
                    PercentageIco.fillAmount = (float)taskInfo.CurrentSrcPoint / taskInfo.TotalSrcPoint;
                    Percentage.text = (int)(PercentageIco.fillAmount * 100) + "%";
                }
                else
                {
                    PercentageIco.fillAmount = taskInfo.CurrentScore / taskInfo.TotalScore;
                    Percentage.text = taskInfo.CurrentScore.ToString("F1");
                    PercentageLabel.text = "总分" + taskInfo.TotalScore;
                }

                Edit.gameObject.SetActive(false);
                Send.gameObject.SetActive(false);
                Look.gameObject.SetActive(false);
                if (UserMger.Ins.User.IdentityType == IdentityType.Student)
                {
                    if (!taskInfo.IsHave)
                    {
                        taskInfo.IsHave = true;
                    }
                    Progress.gameObject.SetActive(true);

                    if (taskInfo.TaskType != 6)
                    {
                        PercentageIco.fillAmount = (float)taskInfo.CurrentSrcPoint / taskInfo.TotalSrcPoint;
                        Percentage.text = (int)(PercentageIco.fillAmount * 100) + "%";
                    }

                    Ico.onClick.AddListener(OnClick);
                    Look.onClick.AddListener(OnClick);
                }
                if (taskInfo.GetStartTime() != "不限时间")
                {
                    StartTime.text = taskInfo.GetStartTime();
                    EndTime.text = taskInfo.GetEndTime();
                }
                else
                {
                    StartTime.transform.parent.gameObject.SetActive(false);
                    EndTime.transform.parent.gameObject.SetActive(false);
                    NoTimeItem.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Teacher layout. NotSend cards open the editor and Ok cards the sent task, while Details
        /// and Unintertactable cards show class completion.
        /// </summary>
        private void TeacherItem()
        {
            // Unsent tasks open the editor through OnEditClick from either the icon or the whole
            // card.
            if (type == TaskItemType.NotSend)
            {
                Look.gameObject.SetActive(false);
                Progress.gameObject.SetActive(false);
                Ico.onClick.AddListener(OnEditClick);
                MainButton.GetComponent<Button>().onClick.AddListener(OnEditClick);
            }
            // Sent tasks open their detail view through OnClick, with every action button and the
            // progress bar hidden.
            if (type == TaskItemType.Ok)
            {
                Edit.gameObject.SetActive(false);
                Send.gameObject.SetActive(false);
                Look.gameObject.SetActive(false);
                Progress.gameObject.SetActive(false);
                Ico.onClick.AddListener(OnClick);
                MainButton.GetComponent<Button>().onClick.AddListener(OnClick);
            }

            if (type == TaskItemType.Details)
            {
                // This score-based fill is a fallback: when TaskNormalData is present it is
                // replaced by class completion further down.
                if (taskInfo.TaskType != 6)
                {
                    PercentageIco.fillAmount = (float)taskInfo.CurrentSrcPoint / taskInfo.TotalSrcPoint;
                    Percentage.text = (int)(PercentageIco.fillAmount * 100) + "%";
                }
                else
                {
                    PercentageIco.fillAmount = taskInfo.CurrentScore / taskInfo.TotalScore;
                    Percentage.text = taskInfo.CurrentScore.ToString("F1");
                    PercentageLabel.text = "总分" + taskInfo.TotalScore;
                }

                Edit.gameObject.SetActive(false);
                Send.gameObject.SetActive(false);
                Look.gameObject.SetActive(false);
                if (UserMger.Ins.User.IdentityType == IdentityType.Teacher)
                {
                    // Handlers are attached only while IsHave is true, and the flag is then
                    // cleared on the TaskInfo held in data.
                    if (taskInfo.IsHave)
                    {
                        data.GetData<TaskInfo>().IsHave = false;
                        if (taskInfo.TaskType == 6)
                        {
                            // Exam tasks open the answer view and other tasks the task details,
                            // both passing this card's data as it is.
                            MainButton.GetComponent<Button>().onClick.AddListener(() => { Controller.Call<Page>().ToExaminationAnswerView(this, data); });
                            Ico.onClick.AddListener(() => { Controller.Call<Page>().ToExaminationAnswerView(this, data); });
                        }
                        else
                        {
                            MainButton.GetComponent<Button>().onClick.AddListener(() => { Controller.Call<Page>().ToTaskDetails(this, data); });
                            Ico.onClick.AddListener(() => { Controller.Call<Page>().ToTaskDetails(this, data); });
                        }

                    }
                    // Without TaskNormalData the method returns here, so the time block below is
                    // skipped and the card keeps the times PublicItem set.
                    if (data.GetData<TaskNormalData>() == null)
                    {
                        return;
                    }
                    TaskNormalData normal = data.GetData<TaskNormalData>();
                    Progress.gameObject.SetActive(true);

                    // Completion is completed students over the rank list, e.g. 12 of 30 gives a
                    // fill of 0.4 and "40%".
                    PercentageIco.fillAmount = (float)normal.compeleteStudent.Length / normal.rankTotal.Length;
                    Percentage.text = (int)(PercentageIco.fillAmount * 100) + "%";
                }

                if (taskInfo.GetStartTime() != "不限时间")
                {
                    StartTime.text = taskInfo.GetStartTime();
                    EndTime.text = taskInfo.GetEndTime();
                }
                else
                {
                    StartTime.transform.parent.gameObject.SetActive(false);
                    EndTime.transform.parent.gameObject.SetActive(false);
                    NoTimeItem.gameObject.SetActive(true);
                }
            }
            if (type == TaskItemType.Unintertactable)
            {
                if (taskInfo.TaskType != 6)
                {
                    PercentageIco.fillAmount = (float)taskInfo.CurrentSrcPoint / taskInfo.TotalSrcPoint;
                    Percentage.text = (int)(PercentageIco.fillAmount * 100) + "%";
                }
                else
                {
                    PercentageIco.fillAmount = taskInfo.CurrentScore / taskInfo.TotalScore;
                    Percentage.text = taskInfo.CurrentScore.ToString("F1");
                    PercentageLabel.text = "总分" + taskInfo.TotalScore;
                }

                Edit.gameObject.SetActive(false);
                Send.gameObject.SetActive(false);
                Look.gameObject.SetActive(false);
                if (UserMger.Ins.User.IdentityType == IdentityType.Teacher)
                {
                    // Unlike the Details branch, this one opens task details for exam tasks too.
                    if (taskInfo.IsHave)
                    {
                        data.GetData<TaskInfo>().IsHave = false;
                        MainButton.GetComponent<Button>().onClick.AddListener(() => { Controller.Call<Page>().ToTaskDetails(this, data); });
                        Ico.onClick.AddListener(() => { Controller.Call<Page>().ToTaskDetails(this, data); });
                    }
                    if (data.GetData<TaskNormalData>() == null)
                    {
                        return;
                    }
                    TaskNormalData normal = data.GetData<TaskNormalData>();
                    Progress.gameObject.SetActive(true);

                    // Uses the Complete and All collections rather than the arrays read for
                    // Details; 9 of 20 gives 0.45 and "45%".
                    PercentageIco.fillAmount= (float)normal.Complete.Count / normal.All.Count;
                    Percentage.text = (int)(PercentageIco.fillAmount * 100) + "%";
                }

                if (taskInfo.GetStartTime() != "不限时间")
                {
                    StartTime.text = taskInfo.GetStartTime();
                    EndTime.text = taskInfo.GetEndTime();
                }
                else
                {
                    // With no time limit this branch keeps the start field, writing the 不限时间 text
                    // into it, and hides only the end field instead of showing NoTimeItem.
                    StartTime.text = "不限时间";
                    EndTime.transform.parent.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Reads the answer numbers cached for one assessment from the same per-user, per-class,
        /// per-task .option path that CommitLocalScore reads; a missing file gives an empty array.
        /// </summary>
        private int[] LoadOpiotn(int cid, int taskid, int aid)
        {
            string url = string.Format("/PersonalData/{0}/Class_{1}/TestTask_{2}/{3}.option",
                UserMger.Ins.User.ID, cid, taskid, aid);
            TempAssessInfo option = BralaDor.RabbitUtility.LoadObject<TempAssessInfo>(url, false);
            if (option == null)
            {
                return new int[0];
            }
            return option.Numbers;
        }
        /// <summary>
        /// Order of steps: read cached answers, upload them as JSON, and only on success fetch
        /// assessment infos, grade each one, upload each item score, and after every response send
        /// the time and total.
        /// </summary>
        void CommitLocalScore()
        {
            float userScore = 0;
            Dictionary<int, TempAssessInfo> dicAssess = new Dictionary<int, TempAssessInfo>();
            //上传本机延时过来的成绩
            //查询本地是否存在延时成绩
            string dirPath = string.Format("/PersonalData/{0}/Class_{1}/TestTask_{2}", UserMger.Ins.User.ID, taskInfo.Cid, taskInfo.TaskID);
            // Nothing is read or sent unless the task's cache folder exists.
            if (Directory.Exists(dirPath))
            {
                List<TempAssessInfo> temps = new List<TempAssessInfo>();
                int Uid = UserMger.Ins.User.ID;
                int TaskID = taskInfo.TaskID;
                //提交成绩
                Controller.Call<Routes>().GetTaskAssessInfos(TaskID, (infos) =>
                {
                    // Only assessments with a cached option file contribute; temps keeps every
                    // file read, while dicAssess keeps the first one per AssessID for grading.
                    foreach (TopicInfo info in infos)
                    {
                        string url = string.Format("/PersonalData/{0}/Class_{1}/TestTask_{2}/{3}.option",
                            UserMger.Ins.User.ID, taskInfo.Cid, TaskID, info.AssessID);
                        TempAssessInfo option = BralaDor.RabbitUtility.LoadObject<TempAssessInfo>(url, false);
                        if (option == null)
                        {
                            continue;
                        }
                        temps.Add(option);
                        if (!dicAssess.ContainsKey(info.AssessID))
                        {
                            dicAssess.Add(info.AssessID, option);
                        }
                    }
                    // The cached answers are sent as AssessData JSON first; grading and per-item
                    // scores below run only if that upload reports success.
                    string toJson = RabbitJson.ToJson(TempAssessInfoToAssessData(temps));
                    Controller.Call<Routes>().SendUserTaskLoreAssessScore(toJson, (selectResult) =>
                    {
                        List<bool> lb = new List<bool>();
                        if (selectResult.Success())
                        {
                            Controller.Call<Routes>().GetAssessInfosByIDs(new int[0], (assessInfo) =>
                             {
                                 // expected counts the score uploads; lb gets one entry per
                                 // response, and finish runs once finish is set and all responses
                                 // are in.
                                 int expected = assessInfo.Count();
                                 Action finish = null;
                                 foreach (AssessInfo info in assessInfo)
                                 {
                                     List<string> l_tasInfo = new List<string>();
                                     List<string> l_cashInfo = new List<string>();
                                     int index = 0;
                                     // Builds the answer key as letters from option positions
                                     // whose Answer is nonzero: answers [0,1,0,1] give ["B","D"],
                                     // since index 0 maps to 'A'.
                                     foreach (Option child in info.Array)
                                     {
                                         if (child.Answer != 0)
                                         {
                                             l_tasInfo.Add(((char)(index + 65)).ToString());
                                         }
                                         index++;
                                     }
                                     // Cached Numbers use the same index-to-letter mapping, so
                                     // cached [1,3] also gives ["B","D"]; with no cached answer
                                     // the list is [""], which never equals a key of letters.
                                     if (dicAssess.ContainsKey(info.ID))
                                     {
                                         foreach (int item in dicAssess[info.ID].Numbers)
                                         {
                                             l_cashInfo.Add(((char)(item + 65)).ToString());
                                         }
                                     }
                                     else
                                     {
                                         l_cashInfo.Add(string.Empty);
                                     }
                                     float score = 0;
                                     // SequenceEqual needs the same letters in the same order, so
                                     // a partial or extra choice scores 0 for that item.
                                     bool ok = l_tasInfo.SequenceEqual(l_cashInfo);
                                     if (ok)
                                     {
                                         score = info.Score;
                                         // userScore grows before each upload is sent, so the
                                         // total is complete by the time finish runs.
                                         userScore += score;
                                     }
                                     Controller.Call<Routes>().SendUserTaskLoreSourceScore(Uid, TaskID, info.Tid, 7, score, (rd) =>
                                     {
                                         if (rd.Success())
                                         {
                                             lb.Add(true);
                                         }
                                         else
                                         {
                                             lb.Add(false);
                                         }
                                         // finish is still null while responses arrive
                                         // synchronously inside the loop; the check after its
                                         // assignment covers that case, and an asynchronous last
                                         // response triggers it here.
                                         if (finish != null && lb.Count == expected)
                                         {
                                             finish();
                                         }
                                     });
                                 }
                                 // Logs an error if any score upload failed; otherwise sends time
                                 // used and the total cast to int, e.g. userScore 7.5 is sent as
                                 // 7.
                                 finish = () =>
                                 {
                                 if (lb.Contains(false))
                                 {
                                     Debug.LogError("上传延时成绩出错");
                                 }
                                 else
                                 {
                                     ExaminationTimeInfo info = new ExaminationTimeInfo();
                                     info.TaskID = taskInfo.TaskID;
                                     info.Uid = UserMger.Ins.User.ID;
                                     DateTime end;
                                     // UseTime is the task end time minus the time stored by
                                     // LoadUserTime, in seconds: end 10:00:00 and stored 09:45:00
                                     // give 900; an end time not in yyyy-MM-dd HH:mm:ss form sends
                                     // 0.
                                     if (DateTime.TryParseExact(taskInfo.EndTime, "yyyy-MM-dd HH:mm:ss", null, DateTimeStyles.None, out end))
                                     {
                                         info.UseTime = (int)(end - LoadUserTime()).TotalSeconds;
                                     }
                                     else
                                     {
                                         info.UseTime = 0;
                                     }
                                     info.TotalScore = (int)userScore;

                                     Controller.Call<Routes>().SettestTaskTimeScore(info, (rd) =>
                                     {
                                         Debug.Log(rd);
                                     });
                                 }
                                 };
                                 // Runs finish when every response came back before it was
                                 // assigned, including when there are no assessments and expected
                                 // is 0.
                                 if (lb.Count == expected)
                                 {
                                     finish();
                                 }
                             });
                        }
                    });
                });
            }
        }

        /// <summary>
        /// Copies AssessID and Numbers from each cached entry into the upload shape, keeping list
        /// order.
        /// </summary>
        AssessData[] TempAssessInfoToAssessData(List<TempAssessInfo> infos)
        {
            List<AssessData> list=new List<AssessData>();
            for (int i = 0; i < infos.Count; i++)
            {
                AssessData data=new AssessData();
                data.AssessID = infos[i].AssessID;
                data.Numbers = infos[i].Numbers;
                list.Add(data);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Article tasks go straight to copy-course selection; exam tasks fetch their assessment
        /// infos first and open the preview; other tasks fetch lore points first and open course
        /// selection.
        /// </summary>
        void OnEditClick()
        {
            if (taskInfo.IsAritcleTask())
            {
                Debug.LogError(taskInfo);
                Controller.Call<Page>().ToCopySelectCourse(this, data);
            }
            else if (taskInfo.TaskType == 6)
            {
                Controller.Call<Routes>().GetTaskAssessInfos(taskInfo.TaskID, (datas) =>
                {
                    Debug.Log(datas);
                    // The fetched infos are added to this card's own data before the preview
                    // opens, so the preview reads them from that model.
                    data.AddData(datas);
                    Controller.Call<Page>().ToExaminationPreview(this, data);
                });
            }
            else
            {
                Controller.Call<Routes>().GetTaskLore((data) =>
                {
                    // The lambda's data parameter hides the field here; only lore points whose
                    // TaskID matches this task are kept, and the editor gets a new DataModel built
                    // from taskInfo.
                    taskInfo.LorePointIDs = data.Where(x => x.TaskID == taskInfo.TaskID).Select(x => x.LorePointId).ToList();
                    Controller.Call<Page>().ToSelectCourse(this, DataModel.CreateDatas(taskInfo));
                });
            }
        }

        /// <summary>
        /// Exam tasks open the exam send view and all others the task send view, each with a new
        /// DataModel built from taskInfo.
        /// </summary>
        void OnSendClick()
        {
            if (taskInfo.TaskType == 6)
            {
                Controller.Call<Page>().ToSendExaminationView(this, DataModel.CreateDatas(taskInfo));
            }
            else
            {
                Controller.Call<Page>().ToSendTask(this, DataModel.CreateDatas(taskInfo));
            }
        }

        /// <summary>
        /// Routes by task kind and role: article tasks to the article views, exams to exam details
        /// or the teacher view, TaskType 8 to a notice, and other tasks to details after loading
        /// their lore points.
        /// </summary>
        void OnClick()
        {

            if (taskInfo.IsAritcleTask())
            {
                if ((taskInfo.TaskType != 5 ||
                    taskInfo.TaskType != 7 ||
                    taskInfo.TaskType != 8))
                {
                    if ((UserMger.Ins.User.IdentityType == IdentityType.Student))
                    {
                        Controller.Call<Page>().ToAritcleTaskDetails(this, DataModel.CreateDatas(taskInfo));
                    }
                    else if (UserMger.Ins.User.IdentityType == IdentityType.Teacher)
                    {
                        Controller.Call<Page>().ToArticleTeacherTaskView(this, DataModel.CreateDatas(taskInfo));
                    }
                }
                else
                {
                    if (taskInfo.TaskType == 6)
                    {
                        ModalUtility.ImageModal("敬请期待");
                    }
                    else
                    {
                        ModalUtility.ImageModal("敬请期待");
                    }
                }
            }
            else
            {
                if (taskInfo.TaskType == 6)
                {
                    if (UserMger.Ins.User.IdentityType == IdentityType.Student)
                    {
                        // The overdue notice is shown but does not stop the navigation that
                        // follows it.
                        if (taskInfo.IsOverTime())
                        {
                            ModalUtility.NormalModal("任务作答时间已过，您的学习过程不再记录。");
                        }
                        Controller.Call<Page>().ToExaminationDetails(this, DataModel.CreateDatas(taskInfo));
                    }
                    else
                    {
                        Controller.Call<Page>().ToTeacherTaskView(this, data);
                    }

                }
                else if (taskInfo.TaskType == 8)
                {
                    ModalUtility.NormalModal("暂不支持此任务类型，请到PC端查看！");
                }
                else
                {
                    if (UserMger.Ins.User.IdentityType == IdentityType.Student)
                    {
                        if (taskInfo.IsOverTime())
                        {
                            ModalUtility.NormalModal("任务作答时间已过，您的学习过程不再记录。");
                        }
                        // Students get the task's lore point IDs filled in before details open,
                        // the same way OnEditClick does it.
                        Controller.Call<Routes>().GetTaskLore((datas) =>
                        {
                            taskInfo.LorePointIDs = datas.Where(x => x.TaskID == taskInfo.TaskID).Select(x => x.LorePointId).ToList();
                            Controller.Call<Page>().ToTaskDetails(this, DataModel.CreateDatas(taskInfo));
                        });
                    }
                    else
                    {
                        //老师写法(不可删除注释)
                        Controller.Call<Routes>().GetTaskLore((data) =>
                        {
                            // Rebuilt on every click, so entries from earlier clicks do not carry
                            // over.
                            SourceTypeInTask = new Dictionary<int, HashSet<int>>();
                            //得到如比例
                            Controller.Call<Routes>().GetPercentage((info) =>
                            {
                                List<LoreSourceInfo> sources = new List<LoreSourceInfo>();
                                // Pairs each lore entry with every percentage row of the same
                                // TaskTypeID: one lore entry of type 2 and rows for sources 1 and
                                // 3 give two LoreSourceInfo entries and a set {1, 3} under key 2.
                                foreach (TaskLore loreInfo in data)
                                {
                                    foreach (PercentageInfo w in info)
                                    {
                                        if (loreInfo.TaskTypeID == w.TaskTypeID)
                                        {
                                            LoreSourceInfo lInfo = new LoreSourceInfo();
                                            lInfo.TaskID = loreInfo.TaskID;
                                            lInfo.SourceTypeID = w.SourceTypeID;
                                            lInfo.LorePointID = loreInfo.LorePointId;
                                            lInfo.TaskTypeID = loreInfo.TaskTypeID;
                                            // Both branches add the source ID; the HashSet drops
                                            // repeats when several lore entries share a task type.
                                            if (!SourceTypeInTask.ContainsKey(w.TaskTypeID))
                                            {
                                                SourceTypeInTask.Add(w.TaskTypeID, new HashSet<int>());
                                                SourceTypeInTask[w.TaskTypeID].Add(w.SourceTypeID);
                                            }
                                            else
                                            {
                                                SourceTypeInTask[w.TaskTypeID].Add(w.SourceTypeID);
                                            }
                                            sources.Add(lInfo);
                                        }
                                    }
                                }
                                LoreSourceInfo dataInfo = new LoreSourceInfo();
                                dataInfo.array = sources;
                                // this.data is needed because the outer lambda's data parameter
                                // hides the field; the combined list goes into the card's own
                                // model before the teacher view opens.
                                this.data.AddData(dataInfo);
                                Controller.Call<Page>().ToTeacherTaskView(this, this.data);
                            });
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Reads the DateTime saved as usertime in the task's cache folder; CommitLocalScore
        /// subtracts it from the task end time to get seconds used.
        /// </summary>
        DateTime LoadUserTime()
        {
            DateTime time = BralaDor.RabbitUtility.LoadObject<DateTime>(string.Format("/PersonalData/{0}/Class_{1}/TestTask_{2}/usertime", UserMger.Ins.User.ID, taskInfo.Cid, taskInfo.TaskID), false);
            return time;
        }
    }
}
