/*
 * Builds a read-only review of one examination task and marks each answer. LoadNormalData fetches
 * the task's question entries, then the questions by ID, and builds three things for each
 * question: a numbered selector toggle, a question block, and option toggles. LookAnswer fetches
 * the user's recorded options, turns them and the correct options into letters, and shows the
 * result in each block's analysis area. AssessDic links each question to its option toggles.
 * LookAnswer and ResetSubject both read it, so LoadNormalData's callbacks must have filled it
 * before they run.
 */
namespace ObvaZa
{
    using Newtonsoft.Json;
    using BralaDor;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Timers;
    using UnityEngine;
    using UnityEngine.UI;

    public class ExaminationAnswerPanel : ViewPanel, IAutomationField
    {
        protected SourceView ParentView;

        [ViewField(BreakLink = true)]
        RabbitScrollRect Selects;
        [ViewField(BreakLink = true)]
        RabbitScrollRect Contents;
        [ViewField(BreakLink = true)]
        Text Non;
        [ViewTreeField("Subject")]
        RectTransform Subject;
        [ViewTreeField("TopicContent")]
        RectTransform TopicContent;
        [ViewTreeField("Time")]
        RectTransform Time;
        [ViewField(BreakLink = true)]
        Button Commit;
        protected LabelInfo labelInfo;
        private Timer timer;
        private CenterOnChild _center;
        private GameObject SelectItem;
        private GameObject SubjectItem;
        private GameObject OptionItem;


        private TaskInfo taskInfo;
        private AssessScoreInfo scoreInfo;
        private PercentageInfo percentageInfo;

        // 用户答题时间
        private ulong userTime;
        protected View parentView;
        /// <summary>
        /// Filled asynchronously by the GetAssessInfos call in Initialize.
        /// </summary>
        TopicInfo[] topicInfos;
        /// <summary>
        /// The task's question entries, each holding an AssessID and its Score, as last returned by
        /// GetTaskAssessInfos.
        /// </summary>
        TopicInfo[] ExamInfos;
        private float width;
        /// <summary>
        /// Maps each question to its option toggles in display order; the map is rebuilt each time
        /// LoadNormalData's inner callback runs.
        /// </summary>
        private Dictionary<AssessInfo, Toggle[]> AssessDic;

        public ExaminationAnswerPanel(View parentView, DataModel data)
        {
            this.parentView = parentView;
            this.data = data;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);

            userTime = 0;

            taskInfo = data.GetData<TaskInfo>();

            Controller.Call<Routes>().GetAssessInfos((infos) =>
            {
                topicInfos = infos;
            });

            // The first child of each scroll content, and the OptionItem inside the subject, serve
            // as templates to clone and are hidden.
            SelectItem = Selects.content.GetChild(0).gameObject;
            SubjectItem = Contents.content.GetChild(0).gameObject;
            OptionItem = SubjectItem.FindFree<Toggle>("OptionItem").gameObject;
            SelectItem.SetActive(false);
            OptionItem.SetActive(false);
            SubjectItem.SetActive(false);
            _center = Contents.GetComponent<CenterOnChild>();
            // The width is read before LoadNormalData's deferred block changes the layout, and
            // that block reuses it.
            width = Contents.GetComponent<RectTransform>().sizeDelta.x;
            LoadNormalData();
            // Both calls start asynchronous requests; LookAnswer's final callback iterates
            // AssessDic, which LoadNormalData's callbacks build.
            LookAnswer();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // The timer is paused while the panel is hidden and resumed when it is shown, if one
            // exists.
            if (timer != null)
            {
                timer.Enabled = true;
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            if (timer != null)
            {
                timer.Enabled = false;
            }
        }

        public override void LoadNormalData()
        {
            base.LoadNormalData();
            // This fires before the server data arrives, because the requests below only complete
            // later.
            onDataLoaded?.Invoke();
            Controller.Call<Routes>().GetTaskAssessInfos(taskInfo.TaskID, (examInfos) =>
            {
                ExamInfos = examInfos;
                // An empty task shows a nonmodal message and builds nothing.
                if (examInfos.Length!=0)
                {
                    Controller.Call<Routes>().GetAssessInfosByIDs(InfosToArray(examInfos), (infos) =>
                    {
                        Debug.Log(infos);
                        AssessDic = new Dictionary<AssessInfo, Toggle[]>();
                        var count = infos.Length;
                        Non.gameObject.SetActive(count == 0);
                        Subject.gameObject.SetActive(count != 0);
                        // With no questions, only the Non text is shown.
                        if (count == 0)
                        {
                            return;
                        }


                        for (int i = 0; i < count; i++)
                        {
                            // The ID is copied into a per-iteration local because the listeners
                            // below run later, and the shared loop variable i would have moved on
                            // by then.
                            var AssessID = infos[i].ID;
                            //添加用题目列表
                            var select = Selects.content.AddChild<Toggle>(SelectItem);
                            select.gameObject.SetActive(true);
                            select.FindChild<Text>(string.Empty).text = (i + 1).ToString();
                            select.onValueChanged.AddListener((state) =>
                            {
                                // Selected selectors get white text, and unselected ones get the
                                // theme colour.
                                select.FindChild<Text>(string.Empty).color = state ? Color.white : RabbitUtility.ThemeColor;
                            });
                            _center.toggles.Add(select);



                            //添加题目
                            GameObject subject = Contents.content.AddChild(SubjectItem);
                            RectTransform submit = subject.FindChild<RectTransform>("submit");

                            subject.SetActive(true);
                            //获得分数
                            var score = examInfos.Where(x => x.AssessID == infos[i].ID).First().Score;
                            // For example, the first question of type T worth 5 points renders as
                            // a 30-size T followed by "(5分)" and then "1.Subject".
                            subject.FindChild<Text>("content/title").text = string.Format("<size=30>{0}</size>({1}分)\n\n  {2}.{3}", infos[i].Type, score, i + 1, infos[i].Subject);
                            infos[i].AssessItem = subject;

                            var content = subject.transform.Find("content/options");
                            List<Toggle> toggles = new List<Toggle>();
                            int j = 0;

                            // The first child the cloned subject brought along under
                            // content/options is removed, so only the options added below remain.
                            GameObject.DestroyImmediate(content.GetChild(0).gameObject);
                            //添加选项
                            foreach (var opts in infos[i].Array)
                            {
                                GameObject temp_toggle = content.AddChild(OptionItem);
                                temp_toggle.SetActive(true);
                                // The letter comes from the option's position: 65 is 'A', so j=0
                                // gives "A.text" and j=2 gives "C.text".
                                temp_toggle.FindChild<Text>("Label").text = string.Format("{0}.{1}", (char)(j + 65), opts.Options);
                                // The toggle is named by its option Number, which the listener
                                // parses back to record the selection.
                                temp_toggle.name = opts.Number.ToString();
                                var toggle = temp_toggle.GetComponent<Toggle>();
                                // The toggles are not interactable, so this listener fires only
                                // when code changes isOn, for example in ResetSubject.
                                toggle.interactable = false;
                                // Options of the 单选 type share the options container's
                                // ToggleGroup, which keeps at most one of them on.
                                if (infos[i].Type == "单选")
                                {
                                    toggle.group = content.GetComponent<ToggleGroup>();
                                }

                                //添加监听
                                toggle.onValueChanged.AddListener((state)=> 
                                {
                                    // The numbers of every active toggle in the group are saved
                                    // together for this question, and the selector is recoloured.
                                    var nums = toggle.group.ActiveToggles().Select(x => x.name.ToInt()).ToArray();
                                        SaveOption(taskInfo.Cid, taskInfo.TaskID, AssessID, nums);
                                    select.GetComponent<Image>().color = RabbitUtility.ThemeColor;
                                });




                                j++;
                                toggles.Add(toggle);
                            }
                            AssessDic.Add(infos[i], toggles.ToArray());
                        }
                        // Every subject has been cloned by this point, so the template is removed.
                        GameObject.DestroyImmediate(SubjectItem);

                        // The block runs deferred, after the frame wait passed as 1, so the layout
                        // has sized Contents before its height is read.
                        RabbitUtility.WaitFrame(() => 
                        {
                            _center.enabled = true;
                            //添加宽度
                            var layout = Contents.gameObject.AddComponent<LayoutElement>();
                            layout.preferredWidth = width;
                            // The height gets 80 extra units; for example, a 600-high rect yields
                            // 680.
                            layout.preferredHeight = Contents.GetComponent<RectTransform>().rect.height + 80;

                            // The vertical layout groups are disabled so they no longer reposition
                            // children that _center now places itself.
                            Contents.GetComponent<VerticalLayoutGroup>().enabled = false;
                            Contents.viewport.GetComponent<VerticalLayoutGroup>().enabled = false;
                            Contents.viewport.ToAllAnchor();

                            _center.ResizeWithSet(Contents.GetComponent<RectTransform>().rect.height,width);
                            _center.FlushChildWithSet(Contents.GetComponent<RectTransform>().rect.height,width);
                        }, 1);
                        // Count is non-zero at this point, so index 0 exists; the first selector
                        // is turned on and focused.
                        _center.toggles[0].isOn = true;
                        _center.toggles[0].Select();
                    });
                }
                else
                {
                    ModalUtility.Nonmodal("没题！！！");
                }
            });
        }

        /// <summary>
        /// 保存选项
        /// </summary>
        /// <param name="taskid"></param>
        /// <param name="nums"></param>
        void SaveOption(int cid,int taskid, int aid, int[] nums)
        {
            TempAssessInfo temp = new TempAssessInfo();
            temp.TaskID = taskid;
            temp.AssessID = aid;
            temp.Numbers = nums;
            if (UserMger.Ins.isLogin)
            {
                RabbitUtility.SaveObject($"/PersonalData/{UserMger.Ins.User.ID}/Class_{cid}/Task_{taskid}/{aid}.option", temp, false);
            }
        }


        /// <summary>
        /// 读取选项
        /// </summary>
        /// <param name="taskid"></param>
        /// <returns></returns>
        int[] LoadOpiotn(int cid,int taskid,int aid)
        {
            var path = $"/PersonalData/{UserMger.Ins.User.ID}/Class_{cid}/Task_{taskid}/{aid}.option";
            var temp =  RabbitUtility.LoadObject<TempAssessInfo>(path, false);
            if (temp == null)
            {
                return new int[0];
            }
            return temp.Numbers;
        }



        /// <summary>
        /// 重置题目列表
        /// </summary>
        public void ResetSubject()
        {
            foreach (var item in AssessDic.Values)
            {
                if (item[0].group != null)
                {
                    item[0].group.SetAllTogglesOff();
                }
                else
                {
                    foreach (var toggle in item)
                    {
                        toggle.isOn = false;
                    }
                }
            }

            userTime = 0;
            // The answer time is reset and the view scrolls back to the first question.
            _center.Set(0);
        }

        public void LookAnswer()
        {
            List<int> AssessID = new List<int>();
            List<string> rightAnswer = new List<string>();
            Controller.Call<Routes>().GetTaskAssessInfos(taskInfo.TaskID, (examInfos) => 
            {
                foreach (var item in examInfos)
                {
                    AssessID.Add(item.AssessID);
                }

                Controller.Call<Routes>().GetAssessInfosByIDs(AssessID.ToArray(), (infos) =>
                {
                    foreach (var item in infos)
                    {
                        var j = 0;
                        foreach (var Ans in item.Array)
                        {
                            if (Ans.Answer != 0)
                            {
                                rightAnswer.Add(((char)(j + 65)).ToString());
                                j++;
                            }
                        }
                    }

                    Controller.Call<Routes>().GetTestTaskOption(taskInfo.TaskID, UserMger.Ins.User.ID, (answers) => 
                    {
                        Debug.Log(answers);
                        // Every chosen answer is kept per AssessID.
                        Dictionary<int, List<int>> dic = new Dictionary<int, List<int>>();
                        foreach (var item in answers)
                        {
                            if (dic.ContainsKey(item.AssessID))
                            {
                                dic[item.AssessID].Add(item.Number);
                            }
                            else
                            {
                                dic.Add(item.AssessID, new List<int> { item.Number });
                            }
                        }

                        foreach (KeyValuePair<AssessInfo, Toggle[]> item1 in AssessDic)
                        {
                            List<string> infoanswer = new List<string>();
                            List<string> myanswer = new List<string>();

                            var j = 0;
                            // The correct letters come from the positions whose Answer is
                            // non-zero; flags [1,0,1] give A,C.
                            foreach (var anw in item1.Key.Array)
                            {
                                if (anw.Answer != 0)
                                {
                                    infoanswer.Add(((char)(j + 65)).ToString());
                                }
                                j++;
                            }
                            if (dic.ContainsKey(item1.Key.ID))
                            {
                                // The chosen numbers are sorted and turned into letters, so [2,0]
                                // becomes A,C. This matches the correct letters only if option
                                // Numbers are zero-based positions. A duplicated number adds a
                                // repeated letter, which makes the comparison fail.
                                foreach (var num in dic[item1.Key.ID].OrderBy(x => x))
                                {
                                    myanswer.Add(((char)(num + 65)).ToString());
                                }
                            }

                            // True only when the chosen letters, in order, match the correct
                            // letters.
                            bool state = infoanswer.SequenceEqual(myanswer);

                            RectTransform analysis = item1.Key.AssessItem.FindFree<RectTransform>("analysis");
                            Toggle StateFalse = analysis.FindFree<Toggle>("StateFalse");
                            analysis.gameObject.SetActive(true);
                            // StateFalse is switched on when the answer is correct.
                            StateFalse.isOn = state;
                            Text answerText = analysis.FindFree<Text>("answerText");
                            var stateText = "<color=#ff0000>我的答案：{0}</color>     <color=#3E963F>正确答案：{1}</color>";
                            answerText.text = string.Format(stateText, string.Join(",", myanswer.ToArray()), string.Join(",", infoanswer.ToArray()));

                            // The per-question submit area is removed, since the view is
                            // read-only.
                            RectTransform submit = item1.Key.AssessItem.FindFree<RectTransform>("submit");
                            if (submit)
                                GameObject.DestroyImmediate(submit.gameObject);

                        }

                        // Both lists are revealed and the view is scrolled to the first question.
                        Selects.content.gameObject.SetActive(true);
                        Contents.content.gameObject.SetActive(true);
                        _center.Set(0);
                    });
                });
            });
        }

        //过滤题目ID

        private int[] InfosToArray(TopicInfo[] infos)
        {
            // AssessIDs are kept in input order, including duplicates; empty input gives an empty
            // array.
            List<int> ints = new List<int>();
            foreach (var info in infos)
            {
                ints.Add(info.AssessID);
            }

            return ints.ToArray();
        }
    }
}
