/*
 * Presents a test as question cards with a numbered navigation strip, restores and saves each
 * answer per user, and scores and uploads the result. Initialize takes template items from the
 * layout and sets up either a read-only teacher mode or a student timer. It then fetches the
 * task's question list (ids and scores), and once the details come back, LoadNormalData builds the
 * nav toggles and cards and fills AssessDic. Each change of an option updates dic and a per-user
 * file. The commit button, or the countdown reaching its end, calls SendAssessInfo, which for
 * match tasks sums all-or-nothing scores and sends them with the elapsed seconds.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using BralaDor;
using System.Linq;
using RabbitSQLite;
using System;
using System.Timers;

namespace ObvaZa
{
    public class CopyExaminationAnswerView : ScrollView, IAutomationField
    {
        [ViewField] RectTransform Content;
        [ViewField] RectTransform TopicContent;
        [ViewField] RectTransform ExaminationAnswerPanel;
        [ViewField] RectTransform Bottom;
        [ViewField] RectTransform Nav;
        [ViewField] RectTransform NavContent;
        [ViewField] RectTransform SingleContent;
        [ViewField] RectTransform MultiContent;
        [ViewTreeField] Button Button1;
        [ViewTreeField] Button Button2;
        [ViewField] Toggle Answer_Toggle;
        TaskInfo taskInfo;
        Timer timer;
        private AssessScoreInfo scoreInfo = new AssessScoreInfo();
        [ViewField] RabbitScrollRect Selects;//选择的
        [ViewField] RabbitScrollRect Contents;
        [ViewField] Text Non;
        [ViewField] Text TimeLabel;
        CenterOnChild _center;

        /// <summary>
        /// Maps assess id to the option numbers last chosen in this session, filled only by
        /// SaveOption. The commit button compares its count with the number of questions to pick
        /// the warning text.
        /// </summary>
        Dictionary<int, int[]> dic = new Dictionary<int, int[]>();
        GameObject MultiSelectItem;
        GameObject SingleSelectItem;
        GameObject SubjectItem;
        GameObject OptionItem;
        PercentageInfo percentageInfo;
        /// <summary>
        /// Seconds counted by the loop timer while a student answers. It is sent as UseTime when
        /// scores are uploaded.
        /// </summary>
        ulong userTime = 0;

        public UnityAction action;
        protected View parentView;
        private TopicInfo[] topicInfos;
        private TopicInfo[] ExamInfos;
        private float width;
        private float taskScore = 0;
        private RectTransform content;
        /// <summary>
        /// Each question's details mapped to its option toggles in display order. Scoring and
        /// answer collection read the checked state straight from these toggles.
        /// </summary>
        private Dictionary<AssessInfo, Toggle[]> AssessDic;
        public CopyExaminationAnswerView(string name) : base(name)
        {
            this.TitleName = "试卷作答";
            this.DontCache = true;
            this.IsGroup = ViewGroup.Task;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            // The first child of each container serves as a template that is hidden and later
            // cloned with AddChild for every question or option.
            content = Bottom.FindChild<RectTransform>("Content");
            taskInfo = data.GetData<TaskInfo>();
            SingleSelectItem = SingleContent.GetChild(0).gameObject;
            MultiSelectItem = MultiContent.GetChild(0).gameObject;
            SubjectItem = Contents.content.GetChild(0).gameObject;
            OptionItem = SubjectItem.FindFree<Toggle>("OptionItem").gameObject;
            SingleSelectItem.SetActive(false);
            OptionItem.SetActive(false);
            SubjectItem.SetActive(false);
            _center = Contents.GetComponent<CenterOnChild>();
            Controller.Call<Routes>().GetAssessInfos(infos =>
            {
                topicInfos = infos;
            });
            // Teachers get a read-only view: commit is disabled and no timer starts. Students get
            // a timer only while the task is not over time.
            if (UserMger.Ins.User.IdentityType == IdentityType.Teacher)
            {
                TitleName = "查看试卷";
                content.FindChild<Button>("CommitButton").interactable = false;
                TimeLabel.text = "查看试卷内容";
            }
            else if (!taskInfo.IsOverTime())
            {
                double time = 0;
                if (taskInfo.IsHaveTime())
                {
                    DateTime parsedDate;
                    // Remaining seconds are computed from EndTime in the exact "yyyy-MM-dd
                    // HH:mm:ss" format. For example, an end of 10:30:00 at 10:00:00 gives 1800. If
                    // parsing fails, time stays 0 and the first tick takes it to -1, which submits
                    // right away.
                    if (DateTime.TryParseExact(taskInfo.EndTime, "yyyy-MM-dd HH:mm:ss",
                                           null, System.Globalization.DateTimeStyles.None, out parsedDate))
                    {
                        var span = parsedDate - DateTime.Now;
                        time = span.TotalSeconds;
                    }
                    timer = RabbitUtility.LoopTimer(1, (a) =>
                    {
                        userTime++;
                        time--;
                        TimeLabel.text = RabbitUtility.FormatTime(userTime, "HH:mm:ss") + "\n<size=20>" + taskInfo.EndTime + "</size>";
                        TimeLabel.text = "<size=26>距离考试结束还有：</size>\n" + RabbitUtility.FormatTime(time, "HH:mm:ss");
                        // Each tick decrements time and submits once it reaches 1 or below.
                        // Starting from 1800, that happens on the 1799th tick, and the timer is
                        // stopped and closed first so that it does not submit again.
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
                    TimeLabel.text = "不限时间";
                    // Without an end time the timer only counts userTime, so the test ends only
                    // through the commit button.
                    timer = RabbitUtility.LoopTimer(1, (a) =>
                    {
                        userTime++;
                    });
                }
            }

            // The task's topic list supplies ids and scores. A detail lookup follows only to
            // confirm there are questions and to record the card width, and LoadNormalData then
            // requests the details itself to build the cards.
            Controller.Call<Routes>().GetTaskAssessInfos(taskInfo.TaskID, topicInfos =>
            {
                Debug.Log(topicInfos);
                ExamInfos = topicInfos;
                if (topicInfos.Length != 0)
                {
                    Controller.Call<Routes>().GetAssessInfosByIDs(InfosToArray(topicInfos), assessInfos =>
                    {
                        Debug.Log(TopicContent.sizeDelta + "," + ExaminationAnswerPanel.sizeDelta + "," + Contents.GetComponent<RectTransform>().sizeDelta + "," + Selects.GetComponent<RectTransform>().sizeDelta);
                        width = Contents.GetComponent<RectTransform>().sizeDelta.x;
                        LoadNormalData();
                    });
                }
                else
                {
                    // An empty test shows a modal, and no cards or nav items are built.
                    ModalUtility.NormalModal("试卷为空");
                }
            });
            Nav.gameObject.SetActive(true);
            SetListtener();

        }
        void SetListtener()
        {
            content.FindChild<Toggle>("Answer_Toggle").onValueChanged.AddListener(isOn =>
            {
                // Toggling on hides the nav by scaling it to zero instead of deactivating it, so
                // it keeps its place in the layout. Show switches it on, so the nav starts hidden.
                float height = Nav.rect.height;
                if (isOn)
                {
                    Nav.GetComponent<RectTransform>().localScale = Vector3.zero;
                }
                else
                {
                    Nav.GetComponent<RectTransform>().localScale = Vector3.one;
                }
            });

            content.FindChild<Button>("CommitButton").onClick.AddListener(() =>
            {
                Debug.LogError("ddd");
                // For example, 10 questions with 8 saved in dic shows the unanswered-questions
                // warning. Either confirmation leads to SendAssessInfo.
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
                // The path nests the user id, class id and task id, the same layout LoadOpiotn and
                // SaveOption use for answer files.
                string path = string.Format("/PersonalData/{0}/Class_{1}/TestTask_{2}/usertime",
                    UserMger.Ins.User.ID, taskInfo.Cid, taskInfo.TaskID);
                RabbitUtility.SaveObject(path, DateTime.Now);
            }
        }

        /// <summary>
        /// Keeps the order of infos, so the details request asks for questions in topic-list order.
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
            if (onDataLoaded != null)
            {
                onDataLoaded();
            }
            // Relies on ExamInfos being set, as it is in the topic-list callback that calls this
            // method.
            if (ExamInfos.Length > 0)
            {
                Controller.Call<Routes>().GetAssessInfosByIDs(InfosToArray(ExamInfos), infos =>
                {
                    AssessDic = new Dictionary<AssessInfo, Toggle[]>();
                    var length = infos.Length;
                    Non.gameObject.SetActive(length == 0);
                    if (length == 0) return;

                    for (int i = 0; i < length; i++)
                    {
                        Debug.Log(TopicContent.sizeDelta + "," + ExaminationAnswerPanel.sizeDelta + "," + Contents.GetComponent<RectTransform>().sizeDelta + "," + Selects.GetComponent<RectTransform>().sizeDelta);
                        int assessID = infos[i].ID;
                        Toggle select;
                        // One nav toggle is made per question, numbered from 1. Questions of the
                        // single type go into the single column and all others into the multi
                        // column, which is activated only when first needed.
                        if (infos[i].Type == "单选")
                        {
                            select = SingleContent.AddChild<Toggle>(SingleSelectItem);
                        }
                        else
                        {
                            if (!MultiContent.gameObject.activeSelf)
                            {
                                MultiContent.gameObject.SetActive(true);
                            }
                            select = MultiContent.AddChild<Toggle>(SingleSelectItem);
                        }
                        select.gameObject.SetActive(true);
                        select.FindChild<Text>(string.Empty).text = (i + 1).ToString();
                        select.onValueChanged.AddListener(state =>
                        {
                            // The number text swaps between white and the theme colour with the
                            // toggle state only while the question is unanswered. Once the nav
                            // image takes the theme colour, its text stays white.
                            if (select.GetComponent<Image>().color != RabbitUtility.ThemeColor)
                            {
                                select.FindChild<Text>(string.Empty).color =
                                state ? Color.white : RabbitUtility.ThemeColor;
                            }
                        });
                        // Nav toggles are registered in the same order as the cards added to
                        // Contents, so the i-th toggle belongs to the i-th card.
                        _center.toggles.Add(select);
                        GameObject go = Contents.content.AddChild(SubjectItem);
                        RectTransform submit = go.FindChild<RectTransform>("submit");
                        go.SetActive(true);
                        // The score comes from the topic-list entry with the same id. First throws
                        // if the topic list has no entry for the question.
                        var score = ExamInfos.Where(x => x.AssessID == infos[i].ID).First().Score;
                        go.FindChild<Text>("content/type").text = string.Format("<size=30>{0}</size>({1}分)", infos[i].Type, score);
                        go.FindChild<Text>("content/title").text = string.Format("{0}.{1}", (i + 1), infos[i].Subject.Replace("\n", string.Empty));
                        taskScore += score;
                        infos[i].AssessItem = go;
                        var options = go.transform.Find("content/options");
                        List<Toggle> tos = new List<Toggle>();
                        int index = 0;
                        int[] values = new int[0];

                        // Saved answers from an earlier session are read back, and any saved
                        // choice marks the nav item as answered.
                        values = LoadOpiotn(taskInfo.Cid, taskInfo.TaskID, assessID);
                        if (values.Length > 0)
                        {
                            select.GetComponent<Image>().color = RabbitUtility.ThemeColor;
                            select.FindChild<Text>(string.Empty).color = Color.white;
                        }

                        // The placeholder option inside the cloned card is removed at once, so
                        // that only real options remain when toggles are collected.
                        UnityEngine.Object.DestroyImmediate(options.GetChild(0).gameObject);
                        foreach (var item in infos[i].Array)
                        {
                            GameObject ao = options.AddChild(OptionItem);
                            ao.SetActive(true);
                            // Letters come from the position, so index 0 gives 'A' (65) and 1
                            // gives 'B'. The toggle's name holds the option's Number, which saving
                            // and scoring parse back.
                            ao.FindChild<Text>("Label").text = string.Format("{0}.{1}", (char)(index + 65), item.Options);
                            ao.name = item.Number.ToString();
                            Toggle to = ao.GetComponent<Toggle>();
                            // Teachers see non-interactive options with the correct ones (Answer
                            // not 0) coloured in the theme colour.
                            if (UserMger.Ins.User.IdentityType == IdentityType.Teacher)
                            {
                                to.interactable = false;
                                if (item.Answer != 0)
                                {
                                    to.FindChild<Text>("Label").color = RabbitUtility.ThemeColor;
                                }
                            }
                            else
                            {
                                if (values.Contains(item.Number))
                                {
                                    // The restored state is set before any listener is added, so
                                    // restoring does not write the file again.
                                    to.isOn = true;
                                }
                                if (infos[i].Type == "单选")
                                {
                                    // For the single type, a ToggleGroup keeps one choice, and the
                                    // saved value is the Number of whichever toggle is active.
                                    to.group = options.GetComponent<ToggleGroup>();
                                    to.onValueChanged.AddListener(state =>
                                    {
                                        int[] nums = to.group.ActiveToggles().Select(x => x.name.ToInt()).ToArray();
                                        SaveOption(taskInfo.Cid, taskInfo.TaskID, assessID, nums);
                                        select.GetComponent<Image>().color = RabbitUtility.ThemeColor;

                                    });
                                }
                                if (infos[i].Type == "多选")
                                {
                                    to.onValueChanged.AddListener(state =>
                                    {
                                        // For the multi type, every checked option in the card is
                                        // collected on each change, so the file always holds the
                                        // full current selection.
                                        List<int> array = new List<int>();
                                        var toggles = options.GetComponentsInChildren<Toggle>();
                                        foreach (var toggle in toggles)
                                        {
                                            if (toggle.isOn)
                                            {
                                                array.Add(int.Parse(toggle.name));
                                            }
                                        }
                                        SaveOption(taskInfo.Cid, taskInfo.TaskID, assessID, array.ToArray());
                                        select.GetComponent<Image>().color = RabbitUtility.ThemeColor;
                                    });
                                }
                            }

                            tos.Add(to);
                            index++;
                        }
                        AssessDic.Add(infos[i], tos.ToArray());
                    }
                    // The card template is destroyed after cloning, so the cards can be built only
                    // once per view.
                    UnityEngine.Object.DestroyImmediate(this.SubjectItem);
                    // The layout changes run one frame later, after Unity has laid out the new
                    // cards. The viewport's size is fixed through a LayoutElement, and the
                    // vertical layout groups are turned off so that CenterOnChild alone positions
                    // and sizes the children.
                    RabbitUtility.WaitFrame(() =>
                    {
                        Debug.Log(TopicContent.sizeDelta + "," + ExaminationAnswerPanel.sizeDelta + "," + Contents.GetComponent<RectTransform>().sizeDelta + "," + Selects.GetComponent<RectTransform>().sizeDelta);
                        _center.enabled = true;
                        var le = Contents.gameObject.AddComponent<LayoutElement>();
                        le.preferredWidth = width;
                        le.preferredHeight = Contents.GetComponent<RectTransform>().rect.height;
                        Contents.GetComponent<VerticalLayoutGroup>().enabled = false;
                        Contents.viewport.GetComponent<VerticalLayoutGroup>().enabled = false;
                        Contents.viewport.ToAllAnchor();

                        _center.ResizeWithSet(Contents.GetComponent<RectTransform>().rect.height, width);
                        _center.FlushChildWithSet(Contents.GetComponent<RectTransform>().rect.height, width);
                    }, 1);

                    // The first question is switched on and focused. The earlier length check
                    // guarantees that at least one toggle exists.
                    _center.toggles[0].isOn = true;
                    _center.toggles[0].Select();
                });
            }
            else
            {
                ModalUtility.Nonmodal("没题！！！");
            }
        }

        /// <summary>
        /// For example, user 7, class 3, task 12 and question 45 read
        /// "/PersonalData/7/Class_3/TestTask_12/45.option". A missing file yields an empty array,
        /// which means unanswered.
        /// </summary>
        int[] LoadOpiotn(int cid, int taskid, int aid)
        {
            string userID = UserMger.Ins.User.ID.ToString();
            string path = string.Format("/PersonalData/{0}/Class_{1}/TestTask_{2}/{3}.option", userID, cid, taskid, aid);
            TempAssessInfo info = RabbitUtility.LoadObject<TempAssessInfo>(path);
            if (info != null)
            {
                return info.Numbers;
            }
            else
            {
                return new int[0];
            }
        }

        void SaveOption(int cid, int taskid, int aid, int[] nums)
        {
            // dic is updated even when no user is logged in, but the file is written only for a
            // logged-in user.
            if (dic.ContainsKey(aid))
            {
                dic[aid] = nums;
            }
            else
            {
                dic.Add(aid, nums);
            }
            TempAssessInfo info = new TempAssessInfo();
            info.TaskID = taskid;
            info.AssessID = aid;
            info.Numbers = nums;
            if (UserMger.Ins.isLogin)
            {
                string userID = UserMger.Ins.User.ID.ToString();
                string path = string.Format("/PersonalData/{0}/Class_{1}/TestTask_{2}/{3}.option", userID, cid, taskid, aid);
                RabbitUtility.SaveObject(path, info);
            }
        }

        private void SendAssessInfo()
        {
            // Only match tasks are uploaded. For other tasks, commit and timer expiry send
            // nothing.
            if (taskInfo.IsMatch)
            {
                SendMatchScore();
            }
        }

        void SendMatchScore()
        {
            // The timer is stopped first so that userTime is frozen before it goes into the score
            // info.
            if (timer != null)
            {
                timer.Enabled = false;
                timer.Stop();
            }
            List<TempAssessInfo> infos = new List<TempAssessInfo>();
            int userID = UserMger.Ins.User.ID;
            int taskID = taskInfo.TaskID;
            foreach (var item in AssessDic)
            {
                int assessID = item.Key.ID;
                TempAssessInfo info = new TempAssessInfo();
                info.Uid = userID;
                info.TaskID = taskID;
                info.LorePointID = item.Key.Tid;
                info.AssessID = assessID;
                List<int> values = new List<int>();
                for (int i = 0; i < item.Value.Length; i++)
                {
                    if (item.Value[i].isOn)
                    {
                        values.Add(int.Parse(item.Value[i].name));
                    }
                }
                info.Numbers = values.ToArray();
                infos.Add(info);
            }
            string str = infos.ToArray().ToJson();
            // The uploaded MatchScoreInfo carries the total score and time. On success a commit
            // modal opens, and its back button triggers the title bar's back action. On failure an
            // error modal appears and the view stays open for another attempt.
            Controller.Call<Routes>().SetMatchTaskResult(UserMatchScoreInfo(), (data) =>
             {
                 if (data.Success())
                 {
                     CommitModal commitModal = new CommitModal(this, DataModel.CreateDatas(taskInfo));
                     commitModal.Created(ViewWrapper.RabbitUI, commitModal.Show);
                     commitModal.BackClicked += () =>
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
        MatchScoreInfo UserMatchScoreInfo()
        {
            // The total is the sum of all-or-nothing question scores, and UseTime is the counted
            // seconds truncated to int.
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

        float GetScore(AssessInfo info)
        {
            // Correct letters come from the options' positions, while the user's letters come from
            // each checked toggle's Number. The two agree only when every option's Number equals
            // its zero-based position.
            List<string> array = new List<string>();
            var index = 0;
            foreach (var item in info.Array)
            {
                if (item.Answer != 0)
                {
                    array.Add(((char)(index + 65)).ToString());
                }
                index++;
            }
            List<string> user = new List<string>();

            foreach (var item in AssessDic[info])
            {
                if (item.isOn)
                {
                    user.Add(((char)(item.name.ToInt() + 65)).ToString());//将用户选择的答案转化成ABC组
                }
            }
            // SequenceEqual needs the same letters in the same order, so every correct option and
            // nothing else must be checked. With answers at positions 0 and 2 the key is
            // ["A","C"]: checking options 0 and 2 earns the full score, while checking only 0
            // earns 0.
            bool allcorrect = array.SequenceEqual(user);//数组内元素同时相同时 
            return allcorrect ? ExamInfos.Where(x => x.AssessID == info.ID).First().Score : 0;
        }

        public override void Show()
        {
            base.Show();
            // The answer toggle is forced on each time the view is shown, so the nav panel starts
            // hidden.
            content.FindChild<Toggle>("Answer_Toggle").isOn = true;
        }
        public override void Destroy()
        {
            base.Destroy();
            // The timer is stopped so it does not keep ticking or submit after the view is gone.
            // Then any action supplied from outside runs.
            if (timer != null)
            {
                timer.Stop();
            }
            if (action != null)
            {
                action();
            }
        }

    }
}
