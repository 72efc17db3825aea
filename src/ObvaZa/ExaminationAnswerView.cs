/*
 * Shows the exam paper for one task. Students pick options and submit them, while teachers see the
 * same paper read-only with the correct options highlighted. Initialize reads the TaskInfo and
 * starts a timer that adds to userTime, which also counts down when the task has an end time. It
 * then requests the task's question list into ExamInfos and hands off to LoadNormalData, which
 * clones template rows into a numbered navigation strip and one card per question. Each changed
 * pick goes to dic and to a per-user file, so reopening restores earlier picks. SendAssessInfo and
 * SendMatchScore read the toggles kept in AssessDic and score each question all-or-nothing through
 * GetScore, and Result picks the modal that follows.
 */
using System.Linq;
using System.Globalization;
using System;
using System.Timers;
using BralaDor;
using RabbitSQLite;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ObvaZa;
using UnityEngine.Events;

namespace ObvaZa
{
    public class ExaminationAnswerView : ScrollView, IAutomationField
    {
        /// <summary>
        /// Invoked from Destroy, so whoever opens this view can react when it closes.
        /// </summary>
        public UnityAction action;
        /// <summary>
        /// Filled in the teacher branch of SendAssessInfo, where score is totalScore multiplied by
        /// the computed correct rate.
        /// </summary>
        private AssessScoreInfo scoreInfo = new AssessScoreInfo();

        [ViewField]
        RectTransform Content;
        //题目题干
        [ViewField]
        RectTransform TopicContent;
        //试题内容
        [ViewField]
        RectTransform ExaminationAnswerPanel;
        //底部Content
        [ViewField]
        RectTransform Bottom;
        //导航Content
        [ViewField]
        RectTransform Nav;

        [ViewTreeField]
        Button Button1, Button2;
        /// <summary>
        /// Bottom-bar toggle found in SetListtener; while it is on, the navigation strip is scaled
        /// to zero.
        /// </summary>
        Toggle Answer_Toggle;

        /// <summary>
        /// Read from the view's data in Initialize; its TaskID and Cid key every server request and
        /// every local save path.
        /// </summary>
        TaskInfo taskInfo;
        /// <summary>
        /// Drives userTime and, for timed tasks, the countdown; it is stopped on submit and in
        /// Destroy, and stays null when the task was already overdue at open.
        /// </summary>
        Timer timer;

        /// <summary>
        /// Selects holds the numbered navigation toggles and Contents the question cards; child 0
        /// of each content is a template that is cloned once per question.
        /// </summary>
        [ViewField]
        RabbitScrollRect Selects;
        [ViewField]
        RabbitScrollRect Contents;

        [ViewField]
        Text Non;
        [ViewField]
        Text TimeLabel;

        /// <summary>
        /// Receives the navigation toggles in the same order as the cards; LoadNormalData enables
        /// it only after the layout has been frozen.
        /// </summary>
        CenterOnChild _center;
        /// <summary>
        /// Maps an assessment ID to the option numbers picked during this session, filled by
        /// SaveOption; its count against ExamInfos.Length decides which confirmation text the
        /// commit button shows.
        /// </summary>
        Dictionary<int, int[]> dic = new Dictionary<int, int[]>();

        //选项内容
        GameObject SelectItem;
        // 题干
        GameObject SubjectItem;
        // 选项
        GameObject OptionItem;

        PercentageInfo percentageInfo;
        /// <summary>
        /// Seconds spent, raised by one on each timer tick; when a previous attempt exists, its
        /// UseTime is added before submitting.
        /// </summary>
        ulong userTime = 0;

        protected View parentView;
        TopicInfo[] topicInfos;
        /// <summary>
        /// The task's question list with the score of each assessment ID; LoadNormalData and
        /// GetScore look scores up here by AssessID.
        /// </summary>
        TopicInfo[] ExamInfos;
        /// <summary>
        /// Width of the Contents rect, captured before the cards are built and reused when the
        /// layout is frozen.
        /// </summary>
        float width;
        /// <summary>
        /// Sum of the scores of all loaded questions, used as the denominator of correctRate; for
        /// example, three questions worth 5, 5 and 10 give 20.
        /// </summary>
        float taskScore;
        IdentityType idType;
        /// <summary>
        /// Each loaded question mapped to its option toggles in display order; scoring and
        /// submitting read answers from these toggles, not from dic.
        /// </summary>
        Dictionary<AssessInfo, Toggle[]> AssessDic;

        public ExaminationAnswerView(string name) : base(name)
        {
            // Title used for students; Initialize replaces it for teachers.
            TitleName = "试卷作答";
            DontCache = true;
            IsGroup = ViewGroup.Task;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            // Teachers only view the paper, so the commit button is hidden before SetListtener
            // attaches its listener.
            if (UserMger.Ins.User.IdentityType == IdentityType.Teacher)
            {
                var commit = Bottom.FindChild<RectTransform>("Content").FindChild<Button>("CommitButton");
                commit.gameObject.SetActive(false);
            }
            taskInfo = data.GetData<TaskInfo>();

            // Records the time the paper was opened under a path keyed by user, class and task,
            // and only when a user is logged in.
            SaveUserTime();

            idType = UserMger.Ins.User.IdentityType;
            //如果是老师的身份
            if (idType == IdentityType.Teacher)
            {
                //标题window名
                TitleName = "查看试卷";
            }
            else
            {
                // The clock panel is activated only for students here.
                TimeLabel.transform.parent.gameObject.SetActive(true);
            }

            // The first child of each list is a template; references are kept and the templates
            // are deactivated so they never show as real items.
            SelectItem = Selects.content.GetChild(0).gameObject;
            SubjectItem = Contents.content.GetChild(0).gameObject;
            OptionItem = SubjectItem.FindFree<Toggle>("OptionItem").gameObject;
            SelectItem.SetActive(false);
            OptionItem.SetActive(false);
            SubjectItem.SetActive(false);

            _center = Contents.GetComponent<CenterOnChild>();
            Controller.Call<Routes>().GetAssessInfos(
                (infos) =>
                {
                    topicInfos = infos;
                }
            );
            
            // An overdue task gets no timer, so userTime stays 0 and nothing is submitted
            // automatically.
            if (taskInfo.IsOverTime())
            {
            }
            else
            {
                double time = 0;
                if (taskInfo.IsHaveTime())
                {
                    // EndTime must match yyyy-MM-dd HH:mm:ss exactly; if it fails to parse, time
                    // stays 0, the first tick brings it to -1 and the paper is submitted at once.
                    if (DateTime.TryParseExact(taskInfo.EndTime, "yyyy-MM-dd HH:mm:ss", null, DateTimeStyles.None, out var result))
                    {
                        // Remaining seconds until the end; for example, an end 90 minutes away
                        // gives 5400, which the tick formats as 01:30:00.
                        var subResult = result - DateTime.Now;
                        time = subResult.TotalSeconds;
                    }
                    timer = RabbitUtility.LoopTimer(1, (a) =>
                    {
                        userTime++;
                        time -= 1;
                        TimeLabel.text = RabbitUtility.FormatTime(userTime, "HH:mm:ss") + "\n<size=20>" + taskInfo.EndTime + "</size>";
                        TimeLabel.text = "<size=26>距离考试结束还有：</size>\n" + RabbitUtility.FormatTime(time, "HH:mm:ss");
                        // Fires once the countdown reaches one second or less; the timer is
                        // stopped first so this branch cannot run on a later tick.
                        if (time <= 1)
                        {
                            timer.Stop();
                            timer.Close();
                            SendAssessInfo();
                        }
                    });
                }
                else
                {

                    // Untimed tasks still count userTime so the time used can be reported.
                    TimeLabel.text = "不限时间";
                    timer = RabbitUtility.LoopTimer(1, (a) =>
                    {
                        userTime++;
                    });
                }
            }

            // Card building waits for this callback, so ExamInfos stays null until the list
            // arrives.
            Controller.Call<Routes>().GetTaskAssessInfos(taskInfo.TaskID, (topicInfos) =>
            {
                Debug.Log(topicInfos);
                ExamInfos = topicInfos;

                if (topicInfos.Length != 0)
                {
                    // Width is read only after this second request returns, and then
                    // LoadNormalData builds the cards.
                    Controller.Call<Routes>().GetAssessInfosByIDs(InfosToArray(topicInfos), (assessInfos) =>
                    {
                        Debug.Log(TopicContent.sizeDelta + "," + ExaminationAnswerPanel.sizeDelta + ","
                         + Contents.GetComponent<RectTransform>().sizeDelta + "," + Selects.GetComponent<RectTransform>().sizeDelta);
                        width = Contents.GetComponent<RectTransform>().sizeDelta.x;
                        LoadNormalData();
                    });
                }
                else
                {
                    // An empty paper shows a modal and builds no cards, which leaves AssessDic
                    // unset.
                    ModalUtility.NormalModal("试卷为空");
                }
            });
            // The navigation strip is shown and the bottom-bar listeners are attached right away,
            // before any card exists.
            Nav.gameObject.SetActive(true);
            SetListtener();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
        }

        private void SetListtener()
        {
            var scroll = Bottom.FindChild<RectTransform>("Content");
            Answer_Toggle = scroll.FindChild<Toggle>("Answer_Toggle");
            // Scaling to zero hides the strip while it stays active; scaling back to one restores
            // it.
            Answer_Toggle.onValueChanged.AddListener(
                (isOn) =>
                {
                    float height = Nav.rect.height;
                    if (isOn)
                    {
                        Nav.GetComponent<RectTransform>().localScale = Vector3.zero;

                    }
                    else
                    {
                        Nav.GetComponent<RectTransform>().localScale = Vector3.one;
                    }
                }
            );
            var btn = scroll.FindChild<Button>("CommitButton");
            btn.onClick.AddListener(
            () =>
            {
                // Both branches submit after confirmation and differ only in the warning text,
                // chosen by whether every question has an entry in dic.
                if (dic.Count == ExamInfos.Length)
                {
                    ModalUtility.ImageModal("确认是否提交试卷！！！", null, () =>
                    {
                        SendAssessInfo();
                    }, () =>
                    {
                    });
                }
                else
                {
                    ModalUtility.ImageModal("您有未做答题目，确认是否提交试卷！！！", null, () =>
                    {
                        SendAssessInfo();
                    }, () =>
                    {
                    });
                }
            });

        }

        void SaveUserTime()
        {
            if (UserMger.Ins.isLogin)
            {
                RabbitUtility.SaveObject($"/PersonalData/{UserMger.Ins.User.ID}/Class_{taskInfo.Cid}/TestTask_{taskInfo.TaskID}/usertime", DateTime.Now, false);
            }
        }

        /// <summary>
        /// Collects the AssessID of each entry in order; for example, entries with IDs 7, 3 and 9
        /// give [7, 3, 9] for GetAssessInfosByIDs.
        /// </summary>
        private int[] InfosToArray(TopicInfo[] infos)
        {
            List<int> array = new List<int>();
            foreach (var item in infos)
            {
                array.Add(item.AssessID);
            }
            return array.ToArray();
        }

        public override void LoadNormalData()
        {
            base.LoadNormalData();

            // onDataLoaded fires before the cards exist, because they are built in the
            // asynchronous callback below.
            onDataLoaded?.Invoke();
            if (ExamInfos.Length != 0)
            {
                Controller.Call<Routes>().GetAssessInfosByIDs(InfosToArray(ExamInfos), (infos) =>
                {
                    AssessDic = new Dictionary<AssessInfo, Toggle[]>();
                    int assessCount = infos.Length;
                    // Shows the Non label and stops when the server returns no questions.
                    Non.gameObject.SetActive(assessCount == 0);
                    if (assessCount == 0)
                        return;
                    for (int i = 0; i < assessCount; i++)
                    {
                        Debug.Log(TopicContent.sizeDelta + "," + ExaminationAnswerPanel.sizeDelta + ","
                         + Contents.GetComponent<RectTransform>().sizeDelta + "," + Selects.GetComponent<RectTransform>().sizeDelta);

                        // Copied into a local because the for-loop variable i is shared across
                        // iterations, while the listener closures below need this question's ID.
                        int AssessID = infos[i].ID;

                        //添加选项
                        Toggle select = Selects.content.AddChild<Toggle>(SelectItem);

                        select.gameObject.SetActive(true);
                        // Labels the navigation button with the 1-based question number.
                        select.FindChild<Text>(string.Empty).text = (i + 1).ToString();

                        select.onValueChanged.AddListener((state) =>
                        {
                            // The label turns white while selected and takes the theme colour
                            // otherwise.
                            select.FindChild<Text>(string.Empty).color = state ? Color.white : RabbitUtility.ThemeColor;
                        });

                        _center.toggles.Add(select);

                        GameObject item = Contents.content.AddChild(SubjectItem);
                        var submit = item.FindChild<RectTransform>("submit");
                        item.SetActive(true);

                        // First throws if the returned question has no matching entry in
                        // ExamInfos.
                        float score = ExamInfos.Where(x => x.AssessID == infos[i].ID).First().Score;
                        item.FindChild<Text>("content/title").text = $"<size=30>{infos[i].Type}</size>({score}分)\n\n  {i + 1}.{infos[i].Subject}";
                        taskScore += score;
                        // The card is stored on the question so LookAnswer can find its analysis
                        // and submit parts later.
                        infos[i].AssessItem = item;

                        Transform options = item.transform.Find("content/options");
                        List<Toggle> toggles = new List<Toggle>();
                        int index = 0;
                        int[] numbers = new int[0];
                        // Restores picks saved by an earlier opening; a non-empty result marks the
                        // navigation button as answered.
                        numbers = LoadOpiotn(taskInfo.Cid, taskInfo.TaskID, AssessID);
                        if (numbers.Length != 0)
                        {
                            select.GetComponent<Image>().color = RabbitUtility.ThemeColor;
                        }
                        // Each cloned card carries a copy of the option template as its first
                        // child, and removing it leaves only the real options.
                        MonoBehaviour.DestroyImmediate(options.GetChild(0).gameObject);
                        foreach (var item2 in infos[i].Array)
                        {
                            GameObject option = options.AddChild(OptionItem);
                            option.SetActive(true);

                            // The letter comes from the option's position, so index 0 gives A and
                            // index 1 gives B.
                            option.FindChild<Text>("Label").text = $"{(char)(index + 65)}.{item2.Options}";

                            // The toggle is named after the option's Number; saving, submitting
                            // and scoring parse this name back to an int.
                            option.name = item2.Number.ToString();
                            Toggle toggle = option.GetComponent<Toggle>();
                            //如果是老师 禁用并显示出正确答案
                            if (idType == IdentityType.Teacher)
                            {
                                toggle.interactable = false;
                                // In the teacher view, any nonzero Answer marks a correct option,
                                // whose label gets the theme colour.
                                if (item2.Answer != 0)
                                {
                                    toggle.FindChild<Text>("Label").color = RabbitUtility.ThemeColor;
                                }
                            }
                            else
                            {

                                if (numbers.Contains(item2.Number))
                                {
                                    // Restored before any listener is added, so restoring neither
                                    // saves again nor adds to dic.
                                    toggle.isOn = true;
                                }
                                if (infos[i].Type == "单选")
                                {

                                    // A shared ToggleGroup makes single-choice options exclusive;
                                    // on any change the names of the active toggles are saved.
                                    toggle.group = options.GetComponent<ToggleGroup>();
                                    toggle.onValueChanged.AddListener((state) =>
                                    {

                                        var anums = toggle.group.ActiveToggles().
                                            Select((x) => x.name.ToInt())
                                            .ToArray();
                                        SaveOption(taskInfo.Cid, taskInfo.TaskID, AssessID, anums);

                                        select.GetComponent<Image>().color = RabbitUtility.ThemeColor;
                                    });
                                }

                                if (infos[i].Type == "多选")
                                {
                                    toggle.onValueChanged.AddListener((state) =>
                                    {

                                        List<int> num = new List<int>();
                                        // Multiple choice reads every toggle under the card, so
                                        // all ticked options are saved together; for example,
                                        // toggles named 1 and 3 being on give [1, 3].
                                        Toggle[] optionToggles = options.GetComponentsInChildren<Toggle>();

                                        foreach (Toggle item3 in optionToggles)
                                        {
                                            if (item3.isOn)
                                            {
                                                num.Add(int.Parse(item3.name));
                                            }
                                        }
                                        SaveOption(taskInfo.Cid, taskInfo.TaskID, AssessID, num.ToArray());
                                        select.GetComponent<Image>().color = RabbitUtility.ThemeColor;
                                    });
                                }
                            }
                            toggles.Add(toggle);
                            index++;
                        }
                        // The key is the AssessInfo object itself, so GetScore must be given the
                        // same instance.
                        AssessDic.Add(infos[i], toggles.ToArray());
                    }
                    // The template is destroyed only after every card has been cloned from it.
                    GameObject.DestroyImmediate(SubjectItem);
                    // Deferred so the layout groups have sized the cards. The current size is then
                    // frozen into a LayoutElement, the groups are switched off, and CenterOnChild
                    // is sized and filled with that height and width.
                    RabbitUtility.WaitFrame(() =>
                    {
                        Debug.Log(TopicContent.sizeDelta + "," + ExaminationAnswerPanel.sizeDelta + ","
                         + Contents.GetComponent<RectTransform>().sizeDelta + "," + Selects.GetComponent<RectTransform>().sizeDelta);
                        _center.enabled = true;

                        var element = Contents.gameObject.AddComponent<LayoutElement>();
                        element.preferredWidth = width;
                        element.preferredHeight = Contents.GetComponent<RectTransform>().rect.height;
                        Contents.GetComponent<VerticalLayoutGroup>().enabled = false;
                        Contents.viewport.GetComponent<VerticalLayoutGroup>().enabled = false;
                        Contents.viewport.ToAllAnchor();
                        _center.ResizeWithSet(Contents.GetComponent<RectTransform>().rect.height, width);
                        _center.FlushChildWithSet(Contents.GetComponent<RectTransform>().rect.height, width);
                    }, 1);
                    // Selects the first question straight away; at least one toggle exists here
                    // because of the early return above.
                    _center.toggles[0].isOn = true;
                    _center.toggles[0].Select();
                }
            );
            }
            else
            {
                // With an empty ExamInfos, a non-blocking message is shown and nothing is built.
                ModalUtility.Nonmodal("没题！！！");
            }

        }

        int[] LoadOpiotn(int cid, int taskid, int aid)
        {
            // One file per question under user, class and task; a missing file yields an empty
            // array.
            string tempAssessPath = $"/PersonalData/{UserMger.Ins.User.ID}/Class_{cid}" + $"/TestTask_{taskid}/{aid}.option";
            TempAssessInfo t = RabbitUtility.LoadObject<TempAssessInfo>(tempAssessPath, false);
            if (t == null) return new int[0];
            return t.Numbers;
        }

        private void SaveOption(int cid, int taskid, int aid, int[] nums)
        {
            // The last write wins: a later change for the same question replaces the stored
            // numbers.
            if (dic.ContainsKey(aid))
            {
                dic[aid] = nums;
            }
            else
            {
                dic.Add(aid, nums);
            }

            TempAssessInfo temp = new TempAssessInfo();
            temp.TaskID = taskid;
            temp.AssessID = aid;
            temp.Numbers = nums;
            // Without a logged-in user, picks are kept only in dic and in the toggles.
            if (UserMger.Ins.isLogin)
            {
                RabbitUtility.SaveObject($"/PersonalData/{UserMger.Ins.User.ID}/Class_{cid}" + $"/TestTask_{taskid}/{aid}.option", temp, false);
            }

        }

        void SendAssessInfo()
        {
            // Match tasks take a separate path with no rank lookup.
            if (taskInfo.IsMatch)
            {
                SendMatchScore();
                return;
            }
            if (timer != null)
            {
                timer.Enabled = false;
                timer.Stop();
            }

            List<TempAssessInfo> temps = new List<TempAssessInfo>();
            int uid = UserMger.Ins.User.ID;
            int taskid = taskInfo.TaskID;


            // Answers are rebuilt from the toggle states, giving one record per question in
            // AssessDic order with the option Numbers that are on.
            foreach (var item in AssessDic)
            {
                int assessid = item.Key.ID;
                TempAssessInfo temp = new TempAssessInfo();
                temp.Uid = uid;
                temp.TaskID = taskid;
                temp.LorePointID = item.Key.Tid;
                temp.AssessID = assessid;
                List<int> nums = new List<int>();
                for (int i = 0; i < item.Value.Length; i++)
                {
                    if (item.Value[i].isOn)
                        nums.Add(int.Parse(item.Value[i].name));
                }
                temp.Numbers = nums.ToArray();
                temps.Add(temp);
            }
            if (UserMger.Ins.User.IdentityType == IdentityType.Teacher)
            {
                // The teacher path computes the rate and score locally and sends nothing.
                float rate = GetCorrectRate();
                scoreInfo.correctRate = rate;
                float score = scoreInfo.totalScore * rate;
                Debug.Log("totalScore:" + scoreInfo.totalScore + "correctRate" + rate);
                scoreInfo.userTime = RabbitUtility.FormatTime(userTime, "HH:mm:ss");
                scoreInfo.score = score;
            }
            else
            {
                Controller.Call<Routes>().GetTestTaskRank(taskInfo.TaskID, infos =>
                {
                    RankInfo info;
                    try
                    {
                        // First throws when the user has no rank entry, and a fresh RankInfo then
                        // stands in for the earlier attempt.
                        info = infos.Where(x => x.Uid == UserMger.Ins.User.ID).First();
                    }
                    catch (Exception)
                    {
                        info = new RankInfo();
                    }
                    //判断是否以前提交过
                    if (info != null)
                    {
                        // The current total is the sum of the all-or-nothing question scores.
                        float Totalscore = 0;

                        foreach (var item in AssessDic)
                        {
                            Totalscore += GetScore(item.Key);
                        }
                        // Submits only when this attempt scores at least the earlier total; for
                        // example, 60 before and 70 now submits, while 80 before and 70 now only
                        // shows the score.
                        if (info.TotalScore <= Totalscore)
                        {
                            // The previous attempt's time is added, so the reported UseTime covers
                            // both attempts.
                            userTime += (ulong)info.UseTime;
                            string assess = TempAssessInfoToTestAssessData(temps).ToJson().Replace("\\", string.Empty);


                            // The commit payload carries user, task, per-question answers, time
                            // used and total score.
                            string json = new TestAssessCommitData
                            {
                                Uid = UserMger.Ins.User.ID,
                                TaskID = taskInfo.TaskID,
                                assess = TempAssessInfoToTestAssessData(temps),
                                UseTime = userTime,
                                TotalScore = Totalscore
                            }.ToJson();
                            Controller.Call<Routes>().SendTestAssessScore(json, result =>
                        {
                            Result(result, Totalscore);
                        });
                        }
                        //显示上次成绩
                        else
                        {
                            float score = 0;
                            foreach (var item in AssessDic)
                            {
                                score += GetScore(item.Key);
                            }
                            // Shows this attempt's result without sending it; for example, 14 out
                            // of a taskScore of 20 gives a correctRate of 0.7.
                            AssessScoreInfo s = new AssessScoreInfo()
                            {
                                totalScore = taskScore,
                                userTime = userTime.ToString(),
                                correctRate = score / taskScore,
                                score = score,
                            };
                            var modal = new ExaminationScoreModal(this, DataModel.CreateDatas(taskInfo, s));
                            modal.Created(ViewWrapper.RabbitUI, modal.Show);
                        }
                    }
                    else
                    {
                        userTime += (ulong)info.UseTime;
                        float score = 0;
                        foreach (var item in AssessDic)
                        {
                            score += GetScore(item.Key);
                        }
                        string json = new TestAssessCommitData
                        {
                            Uid = UserMger.Ins.User.ID,
                            TaskID = taskInfo.TaskID,
                            assess = TempAssessInfoToTestAssessData(temps),
                            UseTime = userTime,
                            TotalScore = score
                        }.ToJson();

                        Controller.Call<Routes>().SendTestAssessScore(string.Empty, result =>
                        {
                            Result(result, score);
                        });
                    }
                });
            }
        }

        private void Result(ResultData result, float score)
        {
            // A failed submission leaves the paper open and shows an error modal.
            if (result.Success())
            {
                // A timed task submitted after its end shows the score, while one submitted before
                // the end shows only a commit modal whose back button leaves the view; untimed
                // tasks show the score straight away.
                if (taskInfo.IsHaveTime())
                {
                    if (taskInfo.IsOverTime())
                    {
                        AssessScoreInfo info = new AssessScoreInfo()
                        {
                            totalScore = taskScore,
                            userTime = userTime.ToString(),
                            correctRate = score / taskScore,
                            score = score,
                        };
                        var modal = new ExaminationScoreModal(this, DataModel.CreateDatas(taskInfo, info));
                        modal.Created(ViewWrapper.RabbitUI, modal.Show);
                    }
                    else
                    {
                        var modal = new CommitModal(this, DataModel.CreateDatas());
                        modal.Created(ViewWrapper.RabbitUI, modal.Show);
                        modal.BackClicked += () =>
                        {
                            ViewWrapper.Title.BackClick();
                        };
                    }
                }
                else
                {
                    AssessScoreInfo info = new AssessScoreInfo()
                    {
                        totalScore = taskScore,
                        userTime = userTime.ToString(),
                        correctRate = score / taskScore,
                        score = score,
                    };
                    var modal = new ExaminationScoreModal(this, DataModel.CreateDatas(taskInfo, info));
                    modal.Created(ViewWrapper.RabbitUI, modal.Show);
                }

            }
            else
            {
                ModalUtility.NormalModal("提交失败，请重试。");
            }
        }

        /// <summary>
        /// Copies the assessment ID, knowledge point ID and option numbers; Uid and TaskID are
        /// carried once at the top level of TestAssessCommitData.
        /// </summary>
        private TestAssessData[] TempAssessInfoToTestAssessData(List<TempAssessInfo> infos)
        {
            List<TestAssessData> TADS = new List<TestAssessData>();
            for (int i = 0; i < infos.Count; i++)
            {
                var data = new TestAssessData
                {
                    AssessID = infos[i].AssessID,
                    LorePointID = infos[i].LorePointID,
                    Numbers = infos[i].Numbers
                };
                TADS.Add(data);
            }
            return TADS.ToArray();
        }

        /// <summary>
        /// Stops the timer and posts a MatchScoreInfo; success shows a commit modal whose back
        /// button leaves the view, and failure asks the user to retry.
        /// </summary>
        private void SendMatchScore()
        {
            if (timer != null)
            {
                timer.Enabled = false;
                timer.Stop();
            }
            List<TempAssessInfo> temps = new List<TempAssessInfo>();
            int uid = UserMger.Ins.User.ID;
            int taskid = taskInfo.TaskID;
            foreach (var item in AssessDic)
            {
                int assessid = item.Key.ID;
                TempAssessInfo temp = new TempAssessInfo();
                temp.Uid = uid;
                temp.TaskID = taskid;
                temp.LorePointID = item.Key.Tid;
                temp.AssessID = assessid;
                List<int> nums = new List<int>();
                for (int i = 0; i < item.Value.Length; i++)
                {
                    if (item.Value[i].isOn)
                        nums.Add(int.Parse(item.Value[i].name));
                }
                temp.Numbers = nums.ToArray();
                temps.Add(temp);
            }
            var assesses = temps.ToArray();
            var json = assesses.ToJson();
            Controller.Call<Routes>().SetMatchTaskResult(UserMatchScoreInfo(), data =>
            {
                if (data.Success())
                {
                    var modal = new CommitModal(this, DataModel.CreateDatas());
                    modal.Created(ViewWrapper.RabbitUI, modal.Show);
                    modal.BackClicked += () =>
                    {
                        ViewWrapper.Title.BackClick();
                    };
                }
                else
                {
                    ModalUtility.NormalModal("分数上传失败请重新尝试！");
                }
            });
        }

        /// <summary>
        /// The score is the sum of GetScore over every loaded question, and userTime is cast to int
        /// seconds.
        /// </summary>
        private MatchScoreInfo UserMatchScoreInfo()
        {
            MatchScoreInfo info = new MatchScoreInfo();
            info.TaskID = taskInfo.TaskID;
            info.Uid = UserMger.Ins.User.ID;
            foreach (var item in AssessDic)
            {
                info.Score += GetScore(item.Key);
            }
            info.UseTime = (int)userTime;
            return info;
        }

        /// <summary>
        /// A question counts as correct only when the letters of the options with a nonzero Answer,
        /// taken from their positions, equal the letters made from the ticked toggles' names, in
        /// the same order. Wrong questions are saved to the user's wrong book when logged in. For
        /// example, 4 questions with 3 correct give 0.75, and no questions give 0/0, which is NaN
        /// as a float.
        /// </summary>
        private float GetCorrectRate()
        {
            int count = AssessDic.Keys.Count;
            int correct = 0;
            foreach (var item in AssessDic)
            {
                List<string> superRightOption = new List<string>();
                List<string> rightOption = new List<string>();
                int i = 0;
                foreach (var item2 in item.Key.Array)
                {
                    if (item2.Answer != 0)
                    {
                        superRightOption.Add(((char)(i + 65)).ToString());
                    }
                    i++;
                }
                foreach (var item2 in item.Value)
                {
                    if (item2.isOn)
                    {
                        rightOption.Add(((char)(item2.name.ToInt() + 65)).ToString());
                    }
                }
                // SequenceEqual compares order as well as content, and both lists are built in
                // option order.
                bool isRight = superRightOption.SequenceEqual(rightOption);
                if (isRight)
                {
                    correct++;
                }
                else
                {
                    if (UserMger.Ins.isLogin)
                    {
                        RabbitUtility.SaveObject($"/PersonalData/{UserMger.Ins.User.ID}/Wrongbook/" + $"assess_{item.Key.ID}", item.Key, false);
                    }
                }
            }
            return (float)correct / count;
        }

        /// <summary>
        /// Returns the question's score from ExamInfos only on an exact match and 0 otherwise, so
        /// there is no partial credit; for example, correct options A and C with only A ticked
        /// score 0.
        /// </summary>
        private float GetScore(AssessInfo info)
        {
            List<string> superRightOption = new List<string>();

            int i = 0;
            foreach (var item2 in info.Array)
            {
                if (item2.Answer != 0)
                {
                    superRightOption.Add(((char)(i + 65)).ToString());
                }
                i++;
            }
            List<string> rightOption = new List<string>();
            foreach (var item2 in AssessDic[info])
            {
                if (item2.isOn)
                {
                    rightOption.Add(((char)(item2.name.ToInt() + 65)).ToString());
                }
            }
            bool isRight = superRightOption.SequenceEqual(rightOption);
            if (isRight)
            {
                return ExamInfos.Where(x => x.AssessID == info.ID).First().Score;
            }
            return 0;
        }

        /// <summary>
        /// Stops the timer so its ticks stop updating the labels, then notifies the opener through
        /// action.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            if (timer != null)
            {
                timer.Stop();
            }
            action?.Invoke();
        }

        /// <summary>
        /// Review mode: hides the strip and locks every option. For each card it shows the analysis
        /// panel with the picked letters in red and the correct letters in green, and removes the
        /// submit part. It then moves CenterOnChild to index 0.
        /// </summary>
        public void LookAnswer()
        {
            //关闭导航栏
            if (Answer_Toggle != null)
                Nav.GetComponent<RectTransform>().localScale = Vector3.zero;
            foreach (var item in AssessDic)
            {
                List<string> superRightOption = new List<string>();
                List<string> rightOption = new List<string>();
                int i = 0;
                foreach (var item2 in item.Key.Array)
                {
                    if (item2.Answer != 0)
                    {
                        superRightOption.Add(((char)(i + 65)).ToString());
                    }
                    i++;
                }
                foreach (var item2 in item.Value)
                {
                    if (item2.isOn)
                    {
                        rightOption.Add(((char)(item2.name.ToInt() + 65)).ToString());
                    }
                    item2.interactable = false;
                }
                bool isRight = superRightOption.SequenceEqual(rightOption);
                var state = item.Key.AssessItem.FindFree<RectTransform>("analysis");
                // Height control is turned off on the card's layout group before the analysis
                // panel appears.
                state.parent.gameObject.GetComponent<VerticalLayoutGroup>().childControlHeight = false;
                var toggle = state.FindFree<Toggle>("StateFalse");
                state.gameObject.SetActive(true);
                // The StateFalse toggle is on when the answer matched the correct options.
                toggle.isOn = isRight;
                var answertext = state.FindFree<Text>("answerText");
                string colortemp = "<color=#ff0000>我的答案：{0}</color>     <color=#3E963F>正确答案：{1}</color>";
                answertext.text = string.Format(colortemp, string.Join(",", rightOption.ToArray()), string.Join(",", superRightOption.ToArray()));
                var submit = item.Key.AssessItem.FindFree<RectTransform>("submit");
                if (submit)
                {
                    GameObject.DestroyImmediate(submit.gameObject);
                }
            }
            _center.Set(0);
        }
    }
}
