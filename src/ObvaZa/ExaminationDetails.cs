/*
 * Shows one exam task as a tabbed scroll view: a details tab with schedule, teacher, place and the
 * student's progress, and a ranking tab listing each participant's score and time. Initialize
 * reads the TaskInfo from the view data, wires the tabs, loads the details through chained Routes
 * callbacks and sets up the Start button depending on whether the exam has no time limit, is over,
 * is running or has not begun. Opening the ranking tab runs CheckAnswer, which grades the current
 * user's chosen options into rightNum and allNum before RankingPanel reads them to show the
 * correct rate. After the exam, Start fills scoreInfo, hides both panels and opens an answer
 * comparison panel, and ResetSubject puts the panels back.
 */
namespace ObvaZa
{
    using System.Linq;
    using System;
    using System.Collections.Generic;
    using BralaDor;
    using UnityEngine.UI;
    using UnityEngine;
    public class ExaminationDetails : ScrollView, IAutomationField
    {
        #region ViewPanel
        [ViewField]
        private RectTransform Details;
        [ViewField]
        private RectTransform Ranking;

        [ViewField]
        private RectTransform TaskInfo;

        [ViewField]
        private RectTransform AssessInfo;

        [ViewField]
        private RectTransform Bottom;
        [ViewField]
        private RectTransform Content;


        [ViewField]
        private RectTransform ClassLabel;
        [ViewField]
        private RectTransform TaskInfoContent;
        [ViewField]
        private RectTransform Progress;
        [ViewField]
        private RectTransform NoTimeItem;
        [ViewField]
        private NavTags NavTags;

        /// <summary>
        /// Holds the CourseLoresItem template that Initialize looks up by name and hides.
        /// </summary>
        [ViewTreeField("ViewPanel/Viewport/Content")]
        private RectTransform Details_Down;
        [ViewTreeField("ViewPanel/Viewport/Content")]
        private RectTransform Details_Top;

        [ViewField]
        private Text RankNum;
        [ViewField]
        private Text CourseName;
        [ViewField]
        private Text TaskName;
        [ViewField]
        private Text Score;
        [ViewField]
        private Text Rate;

        [ViewField]
        private Text Time;

        [ViewField]
        private Text UserName;

        [ViewField]
        private Text StartTime;
        [ViewField]
        private Text EndTime;
        [ViewField]
        private Text Percentage;
        [ViewField]
        private Text Course;
        [ViewField]
        private Text Teacher;
        [ViewField]
        private Text Place;
        [ViewField]
        private Text Task;

        [ViewField]
        private Text PercentageLabel;

        [ViewField]
        private Image Ico;
        [ViewField]
        private Image PercentageIco;

        [ViewField]
        private Button Start;
        #endregion

        /// <summary>
        /// 任务
        /// </summary>
        TaskInfo taskInfo;

        /// <summary>
        /// 课程知识点Item
        /// </summary>
        GameObject CourseLoresItem;

        /// <summary>
        /// 课程Item
        /// </summary>
        Collapse CourseItem;

        /// <summary>
        /// 知识点Item
        /// </summary>
        Collapse LoreItem;

        /// <summary>
        /// Wraps the array returned by GetPercentage and is assigned just before the view is queued
        /// to show.
        /// </summary>
        PercentageInfo pis;

        LoresrcInfo loreinfo;

        /// <summary>
        /// Sum of Score over every topic of the task, rebuilt from zero on each 查看答案 click and used
        /// as the denominator of scoreInfo.correctRate.
        /// </summary>
        float TaskScore;

        /// <summary>
        /// Visibility of the Details and Ranking panels saved just before LookAnswer hides them, so
        /// ResetSubject can restore the same state.
        /// </summary>
        bool detail, rank;

        /// <summary>
        /// Summary of the finished exam (total, user time, score, correct rate), written in the
        /// 查看答案 handler before LookAnswer runs.
        /// </summary>
        AssessScoreInfo scoreInfo = new AssessScoreInfo();


        /// <summary>
        /// Filled by CheckAnswer: allNum is the number of topics in the task and rightNum the
        /// number of assessments whose chosen options match the correct ones; RankingPanel divides
        /// them for the rate.
        /// </summary>
        int rightNum, allNum;

        /// <summary>
        /// Set when CheckAnswer reaches the last assessment, so later visits to the ranking tab
        /// only rebuild the table instead of grading again and adding to rightNum a second time.
        /// </summary>
        bool Checked;

        public ExaminationDetails(string name)
            : base(name)
        {
            DontCache = true;
            // AutoShow is turned off here; Initialize calls ViewWrapper.WaitShow itself one frame
            // after the percentage data arrives.
            AutoShow = false;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            // Start stays hidden until one of the timing branches below decides its label and
            // click action.
            Start.gameObject.SetActive(false);
            taskInfo = data.GetData<TaskInfo>();
            TitleName = taskInfo.TaskName;
            // The three templates are nested (lore item inside course item inside the container)
            // and are all hidden right after lookup.
            CourseLoresItem = Details_Down.Find("CourseLoresItem").gameObject;
            CourseItem = CourseLoresItem.FindFree<Collapse>("CourseItem");
            LoreItem = CourseItem.FindFree<Collapse>("LoreItem");
            CourseLoresItem.SetActive(false);
            CourseItem.gameObject.SetActive(false);
            LoreItem.gameObject.SetActive(false);
            ClassLabel.FindChild<Text>().text = "班级信息：" + taskInfo.ClassName;

            if (!taskInfo.IsHave)
            {
                NavTags.FindChild<RectTransform>("Item (1)").gameObject.SetActive(false);
            }

            // Bottom survives only for TaskType 4; for any other type it is destroyed, which is
            // why the tab handler checks it with Unity's destroyed-object test before touching it.
            if (taskInfo.TaskType != 4)
            {
                GameObject.DestroyImmediate(Bottom.gameObject);
            }

            else
            {
                Bottom.gameObject.SetActive(true);
            }
            // The ranking tab starts locked; only the no-time-limit and over-time branches unlock
            // it.
            NavTags.items[1].toggle.interactable = false;
            // Tab 0 brings Bottom back; tab 1 hides it and starts grading through CheckAnswer,
            // which ends by building the ranking table.
            NavTags.ForeachChange((item) =>
            {
                if (item.index == 0)
                {
                    if (Bottom)
                    {
                        Bottom.gameObject.SetActive(true);
                    }
                }

                if (item.index == 1)
                {
                    if (Bottom)
                    {
                        Bottom.gameObject.SetActive(false);
                    }

                    CheckAnswer();
                }

            }, true);

            Controller.Call<Routes>().GetPercentage((datas) =>
            {
                PercentageInfo p = new PercentageInfo();

                p.array = datas;

                pis = p;

                // Showing waits for the percentage request, then one more frame.
                RabbitUtility.WaitFrame(ViewWrapper.WaitShow, 1);
            });

            DetailsPanel();

            // Branches are tried in order; with no time limit the exam can be taken at any time,
            // so the ranking tab is unlocked and Start opens the answer view with the task data.
            if (!taskInfo.IsHaveTime())
            {
                NavTags.items[1].toggle.interactable = true;
                Start.gameObject.SetActive(true);
                Controller.Call<Routes>().GetTestTaskTimeScore(taskInfo.TaskID, (infos) =>
                {
                    bool IsTaskOver = false;

                    foreach (ExaminationTimeInfo info in infos)
                    {
                        if (info.Uid == UserMger.Ins.User.ID && info.UseTime != 0)
                        {
                            IsTaskOver = true;
                        }
                    }
                    // Label and listener are set only after the time-score request returns, so
                    // Start has no action before then.
                    Start.FindChild<Text>("Text").text = "开始考试";
                    Start.onClick.AddListener(() =>
                    {
                        Start.gameObject.SetActive(true);
                        var answer = Controller.Call<Page>().ToExaminationAnswerView(this, DataModel.CreateDatas(taskInfo));
                        answer.action = answer.action + (() =>
                        {
                        });
                    });
                });
            }

            else if (taskInfo.IsOverTime())
            {
                // Finished exam: Start becomes a 查看答案 button that collects scores and then opens
                // the answer comparison.
                Start.gameObject.SetActive(true);
                Start.FindChild<Text>("Text").text = "查看答案";
                Start.onClick.AddListener(() =>
                {
                    // Reset before summing so repeated clicks do not add onto the previous total.
                    TaskScore = 0;
                    Controller.Call<Routes>().GetTaskAssessInfos(taskInfo.TaskID, (infos) =>
                    {
                        foreach (TopicInfo x in infos)
                        {
                            TaskScore += x.Score;
                        }
                        Controller.Call<Routes>().GetTestTaskTimeScore(taskInfo.TaskID, (timeInfos) =>
                        {
                            // An empty time list leaves scoreInfo with whatever values it already
                            // held and goes straight to the answer panel.
                            if (timeInfos.Length != 0)
                            {
                                // First throws InvalidOperationException when the current user has
                                // no time record; the catch then fills scoreInfo with zero time
                                // and zero score against the full task total.
                                try
                                {
                                    timeInfos.Where(x => x.Uid == UserMger.Ins.User.ID).First();
                                    var debug = timeInfos.Where(x => x.Uid == UserMger.Ins.User.ID).First();

                                    scoreInfo.totalScore = TaskScore;
                                    Debug.Log(TaskScore);

                                    scoreInfo.userTime = debug.UseTime.ToString();
                                    Debug.Log(debug.UseTime.ToString());

                                    scoreInfo.score = debug.TotalScore;
                                    Debug.Log(debug.TotalScore);

                                    // Example: 45 points on a task whose topics sum to 60 gives
                                    // 0.75; this is float division, so a zero total yields NaN or
                                    // infinity rather than an exception.
                                    scoreInfo.correctRate = scoreInfo.score / TaskScore;
                                    Debug.Log(scoreInfo.score / TaskScore);

                                    // Visibility is saved before hiding so ResetSubject can
                                    // restore it after the answer panel.
                                    detail = Details.gameObject.activeSelf;
                                    rank = Ranking.gameObject.activeSelf;
                                    Details.gameObject.SetActive(false);
                                    Ranking.gameObject.SetActive(false);

                                    LookAnswer();
                                }
                                catch (Exception)
                                {
                                    scoreInfo.totalScore = TaskScore;
                                    scoreInfo.userTime = 0.ToString();
                                    scoreInfo.score = 0;
                                    scoreInfo.correctRate = scoreInfo.score / TaskScore;

                                    detail = Details.gameObject.activeSelf;
                                    rank = Ranking.gameObject.activeSelf;
                                    Details.gameObject.SetActive(false);
                                    Ranking.gameObject.SetActive(false);

                                    LookAnswer();
                                }
                            }
                            else
                            {
                                  detail = Details.gameObject.activeSelf;
                                  rank = Ranking.gameObject.activeSelf;

                                  Details.gameObject.SetActive(false);
                                  Ranking.gameObject.SetActive(false);

                                  LookAnswer();
                            }
                        });
                    });
                });
                // The ranking tab is unlocked at setup, independent of any click.
                NavTags.items[1].toggle.interactable = true;
            }

            else if (taskInfo.IsStart())
            {
                // Exam in progress: the label depends on whether the user already has a recorded
                // attempt.
                Start.gameObject.SetActive(true);

                Controller.Call<Routes>().GetTestTaskTimeScore(taskInfo.TaskID, (infos) =>
                   {
                       bool IsTaskOver = false;

                       foreach (ExaminationTimeInfo info in infos)
                       {
                           if (info.Uid == UserMger.Ins.User.ID && info.UseTime != 0)
                           {
                               IsTaskOver = true;
                           }
                       }

                       // A nonzero UseTime for the current user marks the attempt as submitted;
                       // Start is then disabled with the 查看答案 label and gets no listener.
                       if (IsTaskOver)
                       {
                           Start.interactable = false;
                           Start.FindChild<Text>("Text").text = "查看答案";
                       }
                       else
                       {
                           Start.FindChild<Text>("Text").text = "开始考试";
                           Start.onClick.AddListener(() =>
                           {
                               Start.gameObject.SetActive(true);
                               var answer = Controller.Call<Page>().ToExaminationAnswerView(this, DataModel.CreateDatas(taskInfo));
                               answer.action = answer.action + (() =>
                               {
                               });
                           });
                       }
                   });
            }

            else
            {
                // Exam not yet started: Start shows a countdown and stays disabled until the start
                // time.
                DateTime dt;
                Start.gameObject.SetActive(true);
                // The start time must match exactly "yyyy-MM-dd HH:mm:ss"; if it does not parse,
                // no countdown runs and the button keeps its current text and state.
                if (DateTime.TryParseExact(taskInfo.StartTime, "yyyy-MM-dd HH:mm:ss", null, System.Globalization.DateTimeStyles.None, out dt))
                {
                    Text startTime = Start.FindChild<Text>("Text");
                    Start.gameObject.SetActive(true);
                    // Each tick recomputes the remaining time from the clock; with 26 h 5 min 3 s
                    // left, TotalHours is about 26.08 and is truncated to 26, so the text reads
                    // 26时5分3秒, and once the start time passes the label switches and the button is
                    // enabled.
                    RabbitUtility.LoopTimer(1,(a) =>
                    {
                        if(DateTime.Now.Ticks < dt.Ticks)
                        {
                            TimeSpan task = dt - DateTime.Now;
                            startTime.text = string.Format("距离考试开始时间还有:{0}时{1}分{2}秒", (int)task.TotalHours, task.Minutes, task.Seconds);
                            Start.interactable = false;
                        }
                        else
                        {
                            Start.FindChild<Text>("Text").text = "开始考试";
                            Start.interactable = true;
                        }
                    });
                }

                // Attached whether or not the start time parsed.
                Start.onClick.AddListener(() =>
                {
                    Start.gameObject.SetActive(true);
                    var answer = Controller.Call<Page>().ToExaminationAnswerView(this, DataModel.CreateDatas(taskInfo));
                    answer.action = answer.action + (() =>
                    {
                    });
                });
            }
        }

        /// <summary>
        /// Restores the visibility saved by the 查看答案 handler; before that handler runs both flags
        /// are false, so calling this would hide both panels.
        /// </summary>
        internal void ResetSubject()
        {
            Details.gameObject.SetActive(detail);
            Ranking.gameObject.SetActive(rank);
        }

        /// <summary>
        /// Renames tab 0 to 答案比对, hides tab 1 and builds an answer panel for this task inside
        /// Content, showing it once creation completes.
        /// </summary>
        public void LookAnswer()
        {
            NavTags.items[0].SetText("答案比对");
            NavTags.items[1].gameObject.SetActive(false);
            var sub = new ExaminationAnswerPanel(this, DataModel.CreateDatas(taskInfo));
            sub.Created(Content, sub.Show);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
        }

        /// <summary>
        /// Builds the ranking table and, for students, the personal summary; it relies on rightNum
        /// and allNum having been filled by CheckAnswer, which calls it after grading.
        /// </summary>
        private void RankingPanel()
        {
            // Teachers do not get the personal "Top" block.
            if (UserMger.Ins.User.IdentityType == IdentityType.Teacher)
            {
                Ranking.FindChild<RectTransform>("Top").gameObject.SetActive(false);
            }

            UserMger.Ins.LoadUserHeadIco(UserMger.Ins.User, this.Ico);
            CourseName.gameObject.SetActive(false);
            TaskName.text = "试卷名称：" + taskInfo.TaskName;

            // Previous rows are cleared first because this method runs again on every later visit
            // to the ranking tab.
            aik.content.GetChild(1).ClearImmediate(1, false);
            //创建列表
            Table t = new Table("RankTable");
            t.style = TableStyle.striped;
            // Rows can only be added after the table exists, so the header row and the rank
            // request happen inside the creation callback.
            t.Created(aik.content.GetChild(1), () =>
            {
                t.Show();
                RectTransform first = t.CreateHtr();

                Controller.Call<Routes>().GetTestTaskRank(taskInfo.TaskID, (datas) =>
                {
                    int i = 0;
                    int userPos = -1;
                    int userRank = 0;
                    // This local dictionary hides the scoreInfo field; it keeps the first RankInfo
                    // per Uid, while later duplicates still get their own table row.
                    Dictionary<int, RankInfo> scoreInfo = new Dictionary<int, RankInfo>();
                    foreach (RankInfo data in datas)
                    {
                        if (!scoreInfo.ContainsKey(data.Uid))
                        {
                            scoreInfo.Add(data.Uid, data);
                        }

                        RectTransform rtr = t.CreateBtr();
                        // The rank shown is the 1-based position in the returned order, so equal
                        // scores still get different numbers.
                        rtr.GetChild(0).FindChild<Text>().text = (++i).ToString();
                        rtr.GetChild(1).FindChild<Text>().text = data.RealName;
                        rtr.GetChild(2).FindChild<Text>().text = data.ClassName;
                        rtr.GetChild(3).FindChild<Text>().text = data.TotalScore.ToString("f2") + "分";
                        rtr.GetChild(4).FindChild<Text>().text = data.UseTime.FormatTime("HH:mm:ss");
                        // userRank is the row position of the user's first row; if the user is
                        // absent it stays 0 and the text reads 第 0 名.
                        if (data.Uid == UserMger.Ins.User.ID && userPos < 0)
                        {
                            userPos = data.Uid;
                            userRank = i;
                        }
                    }

                    if (UserMger.Ins.User.IdentityType == IdentityType.Student)
                    {
                        UserName.text = UserMger.Ins.User.RealName;
                        RankNum.text = string.Format("第 <size=120>{0}</size> 名", userRank.ToString());
                        // Here data is the view's data container again, since the foreach variable
                        // of the same name is out of scope.
                        float score = data.GetData<TaskInfo>().TotalScore;
                        Debug.LogError(score);
                        // Score and time are only shown when the student appears in the ranking.
                        if (scoreInfo.ContainsKey(UserMger.Ins.User.ID))
                        {
                            // Shows the ranked score over the task total, for example "45/60".
                            Score.text = string.Format("{0}/{1}", scoreInfo[UserMger.Ins.User.ID].TotalScore, taskInfo.TotalScore);
                            Time.text = scoreInfo[UserMger.Ins.User.ID].UseTime.FormatTime("HH:mm:ss");
                        }
                        Debug.LogError(rightNum + "," + allNum);
                        // Example: 7 right out of 10 topics gives 0.7, shown as "70.00%"; with
                        // allNum at 0 the float division gives NaN instead of throwing.
                        float rightPercentage = (float)rightNum / (float)allNum;
                        Rate.text = (rightPercentage*100f).ToString("f2") +"%";
                    }
                });
            });
        }

        /// <summary>
        /// Fetches the user's task record and fills the details panel; the first record's scores
        /// overwrite those in taskInfo so later code reads them, and First throws if the list is
        /// empty.
        /// </summary>
        private void DetailsPanel()
        {
            Controller.Call<Routes>().GetUserTaskData(UserMger.Ins.User.ID, taskInfo.TaskID, (info) =>
            {
                taskInfo.CurrentScore = info.First().CurrentScore;
                taskInfo.TotalScore = info.First().TotalScore;
                Course.transform.parent.gameObject.SetActive(false);
                Place.text = taskInfo.ExamAddress;
                PercentageLabel.text = "总分"+taskInfo.TotalScore;
                // Without a time limit the start and end rows are hidden and NoTimeItem is shown
                // instead.
                if (!taskInfo.IsHaveTime())
                {
                    StartTime.transform.parent.gameObject.SetActive(false);
                    EndTime.transform.parent.gameObject.SetActive(false);
                    NoTimeItem.gameObject.SetActive(true);
                }

                else
                {
                    StartTime.text = taskInfo.GetStartTime();
                    EndTime.text = taskInfo.GetEndTime();
                    NoTimeItem.gameObject.SetActive(false);
                }

                if (UserMger.Ins.User.IdentityType == IdentityType.Student)
                {
                    // Type 6 fills by score, e.g. 45 of 60 gives 0.75 and "45.0分"; otherwise point
                    // counts are cast to float so the ratio is not integer division, and 2 of 3
                    // gives 0.666 shown as "66%" because the cast to int truncates.
                    if (taskInfo.TaskType == 6)
                    {
                        PercentageIco.fillAmount = taskInfo.CurrentScore / taskInfo.TotalScore;
                        Percentage.text = taskInfo.CurrentScore.ToString("F1") + "分";
                    }
                    else
                    {
                        PercentageIco.fillAmount = (float)taskInfo.CurrentSrcPoint / (float)taskInfo.TotalSrcPoint;
                        Percentage.text = (int)(PercentageIco.fillAmount * 100) + "%";
                    }
                }
                else
                {
                    Progress.gameObject.SetActive(false);
                }
                Course.text = taskInfo.CourseName;
                // Class names are comma-separated: one class is shown whole, several show the
                // first followed by ",...", e.g. "A,B" becomes "[班级:A,...]", and a null or empty
                // value shows the teacher alone.
                if (string.IsNullOrEmpty(taskInfo.ClassName))
                {
                    Teacher.text = taskInfo.TeacherName;
                }
                else
                {
                    string[] testClass = taskInfo.ClassName.Split(',');

                    if (testClass.Length == 1)
                    {
                        Teacher.text = string.Format("{0} [班级:{1}]", taskInfo.TeacherName, taskInfo.ClassName);
                    }
                    else
                    {
                        Teacher.text = string.Format("{0} [班级:{1}]", taskInfo.TeacherName, taskInfo.ClassName.Split(',')[0]+",...");
                    }
                }
                Task.text = taskInfo.TaskName;
                if(taskInfo.TaskType == 6)
                {
                    Place.text = taskInfo.ExamAddress;
                    Place.transform.parent.gameObject.SetActive(true);
                }

                // Only null shows 无; an empty string leaves nothing after the label.
                if (taskInfo.TaskContent == null)
                {
                    TaskInfoContent.FindChild<Text>().text = "任务要求：无";
                }
                else
                {
                    TaskInfoContent.FindChild<Text>().text = "任务要求：" + taskInfo.TaskContent;
                }

                ClassLabel.FindChild<Text>().text = "班级信息：" + taskInfo.ClassName;
                // Sorted in place, ascending, so the tree input follows ID order.
                taskInfo.LorePointIDs.Sort();

                Controller.Call<Routes>().GetTypeInfo((datas) =>
                {
                    List<LayerTree> array = new List<LayerTree>();

                    foreach (int loreID in taskInfo.LorePointIDs)
                    {
                        // First throws if a knowledge-point ID has no entry whose id3 matches it.
                        LayerTree temp = datas.Where(x => x.id3 == loreID).First();
                        array.Add(temp);
                    }

                    Layer PathPoint = Layer.SqlDataToTreeData_Three(array.ToArray());
                });
            });
        }

        /// <summary>
        /// Grades the current user's answers through three chained requests: topics of the task,
        /// their assessments, then the user's chosen options.
        /// </summary>
        public void CheckAnswer()
        {
            // Already graded, so go straight to the ranking.
            if (Checked)
            {
                RankingPanel();
                return;
            }
            List<int> AssessID = new List<int>();
            List<string> rightAnswer = new List<string>();

            Dictionary<int, AssessInfo> rightAnswers = new Dictionary<int, AssessInfo>();

            Controller.Call<Routes>().GetTaskAssessInfos(taskInfo.TaskID, examInfos =>
            {
                // allNum counts topics while rightNum counts distinct assessments, so the two can
                // differ when topics share an AssessID.
                allNum = examInfos.Length;
                foreach (TopicInfo topic in examInfos)
                {
                    AssessID.Add(topic.AssessID);
                }

                Controller.Call<Routes>().GetAssessInfosByIDs(AssessID.ToArray(), infos =>
                {
                    foreach (AssessInfo info in infos)
                    {
                        // Assessments that appear more than once are kept once.
                        if (!rightAnswers.ContainsKey(info.ID))
                        {
                            rightAnswers.Add(info.ID, info);
                        }

                        int i = 0;

                        foreach (Option option in info.Array)
                        {
                            if (option.Answer != 0)
                            {
                                rightAnswer.Add(((char)(i + 65)).ToString());
                                i++;
                            }
                        }
                    }

                    Controller.Call<Routes>().GetTestTaskOption(taskInfo.TaskID, UserMger.Ins.User.ID, (answers) =>
                    {
                        // Groups the user's chosen option numbers by assessment, keeping the order
                        // in which the server returned them.
                        Dictionary<int, List<int>> temp = new Dictionary<int, List<int>>();

                        foreach (PersonalAnswerInfo answer in answers)
                        {
                            if (temp.ContainsKey(answer.AssessID))
                            {
                                temp[answer.AssessID].Add(answer.Number);
                            }
                            else
                            {
                                temp.Add(answer.AssessID, new List<int>());
                                temp[answer.AssessID].Add(answer.Number);
                            }
                        }
                        foreach (var item in rightAnswers)
                        {
                            List<string> itemAnswer = new List<string>();
                            List<string> userAnswer = new List<string>();
                            int i = 0;

                            // Correct letters come from option position, 0 as 'A' (65 in ASCII), 1
                            // as 'B' and so on; Answer flags 1, 0, 1 give ["A", "C"].
                            foreach (Option option in item.Value.Array)
                            {
                                if (option.Answer != 0)
                                {
                                    itemAnswer.Add(((char)(i + 65)).ToString());
                                }
                                i++;
                            }
                            // An unanswered assessment gives an empty list, which matches only
                            // when the assessment has no correct option.
                            if (temp.ContainsKey(item.Key))
                            {
                                foreach (int num in temp[item.Key])
                                {
                                    userAnswer.Add(((char)(num + 65)).ToString());
                                }
                            }
                           
                            // SequenceEqual is order-sensitive: choices returned as 2, 0 give
                            // ["C", "A"], which does not match ["A", "C"].
                            bool equal = itemAnswer.SequenceEqual(userAnswer);

                            if (equal)
                            {
                                rightNum++;
                            }
                            // Dictionary keys are unique and Last() is the final entry this loop
                            // reaches, so Checked is set and the ranking built once after every
                            // item is counted; if no assessments come back, the loop never runs
                            // and no ranking is built.
                            if (item.Key == rightAnswers.Last().Key)
                            {
                                Checked = true;
                                RankingPanel();
                            }
                        }
                    });
                });
            });
        }
    }
}
