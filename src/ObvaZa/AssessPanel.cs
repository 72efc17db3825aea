/*
 * Shows a set of multiple-choice questions as a row of numbered selector toggles plus a centered
 * list of question cards, records which options the user picks, and scores or submits them.
 * Initialize clones template items and, for scored source types, starts an answer-time counter.
 * LoadNormalData fetches the questions, and CreatItems builds the cards and fills AssessDic, which
 * every later step reads. The submit button on the last card routes by login, identity and task
 * kind to a local score modal, a task score upload or an article score upload. LookAnswer then
 * locks the options and reveals the correct letters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BralaDor;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ObvaZa
{
    /// <summary>
    /// 试题面板
    /// </summary>
    public class AssessPanel : SourcePanel
    {
        /// <summary>
        /// Scroll row of numbered question selectors; its first child is the selector template.
        /// </summary>
        [ViewField]
        RabbitScrollRect Selects;

        /// <summary>
        /// Scroll list of question cards; its first child is the card template.
        /// </summary>
        [ViewField]
        RabbitScrollRect Contents;

        /// <summary>
        /// Empty-state text, shown in place of Subject when there are no questions.
        /// </summary>
        [ViewField]
        Text Non;

        [ViewTreeField]
        RectTransform Subject;

        protected LabelInfo labelInfo;

        /// <summary>
        /// Counts answer time into userTime. It is created only for TaskLore, NormalLore and
        /// Article sources and stays null otherwise, so every use checks for null.
        /// </summary>
        private System.Timers.Timer timer;

        /// <summary>
        /// Keeps the question cards centered. Its toggles list is filled in question order, so
        /// index i selects card i.
        /// </summary>
        private CenterOnChild _center;
        GameObject SelectItem;
        GameObject SubjectItem;
        GameObject OptionItem;
        TaskInfo taskInfo;

        /// <summary>
        /// 知识点考试评分对象
        /// </summary>
        AssessScoreInfo scoreInfo;

        /// <summary>
        /// 百分比对象
        /// </summary>
        PercentageInfo percentageInfo;

        /// <summary>
        ///用户作答时间
        /// </summary>
        ulong userTime;

        /// <summary>
        /// Read from the data model in Initialize. Only Article sources use it, for the article ID,
        /// mode, task, lore point and directory they send.
        /// </summary>
        ArticleInfo artInfo;


        /// <summary>
        /// 试题&&选择的选项
        /// </summary>
        Dictionary<AssessInfo, Toggle[]> AssessDic;

        /// <summary>
        /// Only the data model is kept; Initialize reads the task, source, article and percentage
        /// info from it.
        /// </summary>
        public AssessPanel(View parentView, DataModel data)
        {
            this.data = data;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);

            // TaskInfo may be absent here. For scored source types a blank one with TaskID 0 is
            // made below, and SendAssessInfo treats TaskID 0 on the Article path as having no
            // task.
            taskInfo = data.GetData<TaskInfo>();
            sourceInfo = data.GetData<SourceInfo>();

            // The first child of each scroll content, and the option toggle inside the question
            // card, are templates. They are hidden here and cloned once per question and option in
            // CreatItems.
            SelectItem = Selects.content.GetChild(0).gameObject;
            SubjectItem = Contents.content.GetChild(0).gameObject;
            OptionItem = UnityUtility.FindFree<Toggle>(SubjectItem, "OptionItem").gameObject;

            SelectItem.SetActive(false);
            OptionItem.SetActive(false);
            SubjectItem.SetActive(false);

            artInfo = data.GetData<ArticleInfo>();
            // An existing CenterOnChild is looked up only when article info is present. Otherwise,
            // or when none is found, one is added, so _center is never null after this.
            if (artInfo != null)
            {
                _center = Contents.GetComponent<CenterOnChild>();
            }

            if (_center == null)
            {
                _center = Contents.transform.gameObject.AddComponent<CenterOnChild>();
            }

            //如果还是知识点的试题评分

            if (sourceInfo.select == SelectSourceType.TaskLore ||
               sourceInfo.select == SelectSourceType.NormalLore
                || sourceInfo.select == SelectSourceType.Article)
            {
                percentageInfo = data.GetData<PercentageInfo>();
                scoreInfo = new AssessScoreInfo();
                if (percentageInfo == null)
                {
                    scoreInfo.totalScore = 0f;
                }
                else
                {
                    // The percentage under key 7 is scaled by ten and truncated: a rate of 3.57
                    // gives 35.7 and a total of 35. Without a PercentageInfo the total is 0, so
                    // every score computed from it is 0.
                    scoreInfo.totalScore = (int)(10f * percentageInfo.rateDic[7]);
                }

                if (taskInfo == null)
                {
                    taskInfo = new TaskInfo();
                    taskInfo.TaskID = 0;
                }

                // Each tick adds one to userTime. OnEnable and OnDisable pause it while the panel
                // is hidden, and SendAssessInfo stops it on submit.
                timer = RabbitUtility.LoopTimer(1, (a) =>
                {
                    userTime += 1;
                }
                    );
            }
        }



        protected override void OnEnable()
        {
            base.OnEnable();
            // timer is null for source types that do not score, so there is nothing to resume.
            if (timer != null)
            {
                timer.Enabled = true;
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Pausing keeps time spent away from the panel out of userTime.
            if (timer != null)
            {
                timer.Enabled = false;
            }
        }

        public override void LoadNormalData()
        {
            base.LoadNormalData();
            // onDataLoaded is raised before either question fetch below is started.
            onDataLoaded?.Invoke();

            var art = data.GetData<PageArticleInfo>();


            // Article sources fetch by source ID and article mode; the others fetch by source ID
            // alone. An empty result shows a notice only on the article path. On the other path
            // the panel is left with no cards.
            if (sourceInfo.select == SelectSourceType.Article)
            {
                Controller.Call<Routes>().GetArticleAssess(sourceInfo.tid, artInfo.Mode, (infos) =>
                {
                    //创建试题主体
                    if (infos.Length != 0)
                    {
                        CreatItems(infos);
                    }
                    else
                    {
                        ModalUtility.NormalModal("暂无试题");
                    }

                });
            }
            else
            {

                Controller.Call<Routes>().GetAssessInfo(sourceInfo.tid, (infos) =>
                {
                    //创建试题主体
                    if (infos.Length != 0)
                    {
                        CreatItems(infos);
                    }
                    else
                    {
                    }
                });
            }

        }

        /// <summary>
        /// 创建试题主体
        /// </summary>
        /// <param name="infos"></param>
        private void CreatItems(AssessInfo[] infos)
        {

            Debug.Log(infos);
            // Rebuilt on each call, this maps each question to its option toggles in display
            // order. ResetSubject, LookAnswer, GetCorrectRate and both submit paths iterate it.
            AssessDic = new Dictionary<AssessInfo, Toggle[]>();
            var count = infos.Length;
            var value = count == 0;
            Non.gameObject.SetActive(value);
            Subject.gameObject.SetActive(!value);
            if (count == 0) return;

            for (int i = 0; i < count; i++)
            {
                var AssessID = infos[i].ID;

                // A numbered selector is added for each question. Its label turns white when on
                // and back to the theme color when off.
                var select = UnityUtility.AddChild<Toggle>(Selects.content, SelectItem);
                select.gameObject.SetActive(true);
                UnityUtility.FindChild<Text>(select, string.Empty).text = (i + 1).ToString();

                select.onValueChanged.AddListener((state) =>
                {
                    UnityUtility.FindChild<Text>(select, string.Empty).color = state ? UnityEngine.Color.white : RabbitUtility.ThemeColor;
                });

                // Added in question order, so _center.toggles[i] matches infos[i]. The first one
                // is switched on after the loop.
                _center.toggles.Add(select);

                var item = UnityUtility.AddChild(Contents.content, SubjectItem);

                var submit = UnityUtility.FindChild<RectTransform>(item, "submit");

                item.SetActive(true);
                UnityUtility.FindChild<Text>(item, "content/title").text = infos[i].Subject;

                // Kept on the question so LookAnswer can find this card's analysis and submit
                // children later.
                infos[i].AssessItem = item;

                var options = item.transform.Find("content/options");
                var opts = new List<Toggle>();
                int k = 0;

                int[] nums = new int[0];
                // Only TaskLore restores earlier picks, which are saved locally under the user,
                // class, task and question IDs. Other types start with nothing selected.
                if (sourceInfo.select == SelectSourceType.TaskLore)
                {
                    nums = LoadOpiotn(taskInfo.Cid, taskInfo.TaskID, AssessID);
                }

                // The cloned card still holds its own copy of the option template as the first
                // child of options. Removing it leaves only the real options added below.
                GameObject.DestroyImmediate(options.GetChild(0).gameObject);

                foreach (var opt in infos[i].Array)
                {
                    var option = UnityUtility.AddChild(options, OptionItem);
                    option.SetActive(true);
                    // Labels are lettered by position, not by Number: k 0 gives 'A' (65) and k 2
                    // gives 'C'. The object name carries Number so later steps can parse it back.
                    UnityUtility.FindChild<Text>(option, "Label").text = string.Format("{0}.{1}", (char)(k + 65), opt.Options);
                    option.name = opt.Number.ToString();
                    var toggle = option.GetComponent<Toggle>();

                    // Restored picks are set before the listener is attached, so restoring them
                    // does not save them again.
                    if (nums.Contains(opt.Number))
                    {
                        toggle.isOn = true;
                    }

                    // Only the single-choice type joins a ToggleGroup, so one pick replaces the
                    // last. Other types allow several picks.
                    if (infos[i].Type == "单选") toggle.group = options.GetComponent<ToggleGroup>();

                    toggle.onValueChanged.AddListener((state) =>
                    {
                        // opts is captured and is complete by the time a user clicks, so this
                        // array holds the Numbers of every option of this question that is on.
                        // Saving happens only for TaskLore while the task is not over time.
                        var answers = opts.Where(x => x.isOn).Select(x => UnityUtility.ToInt(x.name)).ToArray();
                        if (sourceInfo.select == SelectSourceType.TaskLore && !taskInfo.IsOverTime())
                        {
                            SaveOption(taskInfo.Cid, taskInfo.TaskID, AssessID, answers);
                        }

                    });

                    opts.Add(toggle);
                    k++;
                }

                // Only the last card keeps its submit button, and LookLore removes even that one.
                // Every other card's button is destroyed.
                if (i == count - 1)
                {
                    if (sourceInfo.select == SelectSourceType.LookLore)
                    {
                        GameObject.DestroyImmediate(submit.gameObject);
                    }
                    else
                    {
                        submit.gameObject.SetActive(true);
                        UnityUtility.SetClick(UnityUtility.FindChild<Button>(submit, string.Empty), (a) =>
                                {
                                    // Submitting needs a logged-in user. Students go to
                                    // SendAssessInfo, or to SendArticleTaskScore for an article
                                    // task. Any other identity only sees a local score, and
                                    // nothing is uploaded.
                                    if (!UserMger.Ins.isLogin)
                                    {
                                        ModalUtility.NormalModal("请先登录后，再进行提交。");
                                        return;
                                    }

                                    if (UserMger.Ins.User.IdentityType == IdentityType.Student)
                                    {
                                        if (!taskInfo.IsAritcleTask())
                                        {
                                            SendAssessInfo();
                                        }
                                        else
                                        {
                                            Debug.LogError("SendArticleTaskScore");
                                            SendArticleTaskScore();
                                        }
                                    }
                                    else
                                    {
                                        var correctRate = GetCorrectRate();
                                        scoreInfo.correctRate = correctRate;
                                        // The score is the total times the fraction of fully
                                        // correct questions: a total of 50 with 4 of 5 correct
                                        // gives 40.
                                        var score = scoreInfo.totalScore * correctRate;
                                        Debug.Log(
                                            $"totalScore:{scoreInfo.totalScore}correctRate{correctRate}");
                                        scoreInfo.userTime =
                                            RabbitUtility.FormatTime(userTime);
                                        scoreInfo.score = score;

                                        AssessScoreModal scoreModel = new AssessScoreModal(this,
                                                    DataModel.CreateDatas(data.GetData<LayerInfo>(), scoreInfo));
                                        scoreModel.Created(ViewWrapper.RabbitUI, scoreModel.Show);
                                    }

                                });

                    }


                }
                else
                {
                    GameObject.DestroyImmediate(submit.gameObject);
                }

                AssessDic.Add(infos[i], opts.ToArray());
            }

            // The template card is removed only after all clones exist, since each clone is copied
            // from it.
            GameObject.DestroyImmediate(SubjectItem);
            // The layout step is deferred through RabbitUtility.WaitFrame with infos.Length as its
            // count. It then pins the scroll view's current size with a LayoutElement and turns
            // off both vertical layout groups, so layout no longer moves the cards. Finally it
            // lets _center size and place them to the current view size.
            RabbitUtility.WaitFrame(() =>
            {
                var le = Contents.gameObject.AddComponent<LayoutElement>();
                var rect = Contents.GetComponent<RectTransform>().rect;
                le.preferredWidth = rect.width;
                Debug.LogError(le.preferredWidth);
                le.preferredHeight = rect.height;
                Debug.LogError(le.preferredHeight);
                Contents.GetComponent<VerticalLayoutGroup>().enabled = false;
                Contents.viewport.GetComponent<VerticalLayoutGroup>().enabled = false;
                UnityUtility.ToAllAnchor(Contents.viewport);
                _center.ResizeWithSet(ViewWrapper.GetCurrentSize().y, ViewWrapper.GetCurrentSize().x);
                _center.FlushChildWithSet(0, ViewWrapper.GetCurrentSize().x);

            }, infos.Length);
            // Switching on the first selector shows question one. Indexing [0] relies on the early
            // return above for an empty list.
            _center.toggles[0].isOn = true;
            _center.toggles[0].Select();
        }

        /// <summary>
        /// 保存作业答案
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="taskid"></param>
        /// <param name="aid"></param>
        /// <param name="nums"></param>
        void SaveOption(int cid, int taskid, int aid, int[] nums)
        {
            // Only the task, question and picked Numbers are filled in, and nothing is written for
            // a logged-out user.
            var data = new TempAssessInfo
            {
                TaskID = taskid,
                AssessID = aid,
                Numbers = nums
            };
            if (UserMger.Ins.isLogin)
            {
                // For user 5, class 2, task 9 and question 14 the file is
                // /PersonalData/5/Class_2/Task_9/14.option, the same path LoadOpiotn reads.
                RabbitUtility.SaveObject(string.Format("/PersonalData/{0}/Class_{1}/Task_{2}/{3}.option", UserMger.Ins.User.ID, cid, taskid, aid), data);

            }
        }

        /// <summary>
        /// Reads the picks SaveOption wrote for this user, class, task and question. With no saved
        /// file it returns an empty array, which matches no option.
        /// </summary>
        int[] LoadOpiotn(int cid, int taskid, int aid)
        {
            var path = string.Format("/PersonalData/{0}/Class_{1}/Task_{2}/{3}.option", UserMger.Ins.User.ID, cid, taskid, aid);

            var option = RabbitUtility.LoadObject<TempAssessInfo>(path);

            if (option == null)
            {
                return new int[0];
            }

            return option.Numbers;
        }





        /// <summary>
        /// Clears every pick, zeroes the answer time and recenters on the first question.
        /// Single-choice questions are cleared through their group and the others one toggle at a
        /// time, and item[0] assumes each question has at least one option. Each toggle that was on
        /// fires its listener, so for TaskLore within time the cleared state is saved too.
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


            _center.Set(0);
        }


        public void ReadyForLookAnswer()
        {
            LookAnswer();
        }

        /// <summary>
        /// 查看
        /// </summary>
        public void LookAnswer()
        {
            // For each question, the correct letters come from the position in Array of each
            // option whose Answer is non-zero. The chosen letters come from the Number in each on
            // toggle's name. Both lists are built in option order and compared in order. With
            // Numbers 0 to 3 and Answer set on the second and fourth options, the correct list is
            // B,D; picking the options named 1 and 3 also gives B,D, so the question counts as
            // right.
            foreach (var item in AssessDic)
            {
                List<string> rightList = new List<string>();
                List<string> mylist = new List<string>();
                int index = 0;

                foreach (var i in item.Key.Array)
                {
                    if (i.Answer != 0)
                        rightList.Add(((char)(index + 65)).ToString());
                    index++;
                }

                foreach (var i in item.Value)
                {
                    if (i.isOn)
                        mylist.Add(((char)(UnityUtility.ToInt(i.name) + 65)).ToString());
                    // Every option is locked, so answers cannot change once they are revealed.
                    i.interactable = false;
                }

                var isCorrect = rightList.SequenceEqual(mylist);
                var analysis = UnityUtility.FindFree<RectTransform>(item.Key.AssessItem, "analysis");
                // The StateFalse toggle is switched on for a correct answer and off for a wrong
                // one.
                var state = UnityUtility.FindFree<Toggle>(analysis, "StateFalse");
                analysis.gameObject.SetActive(true);
                state.isOn = isCorrect;
                var answer = UnityUtility.FindFree<Text>(analysis, "answerText");
                string word = "<color=#ff0000>我的答案：{0}</color>     <color=#3E963F>正确答案：{1}</color>";
                answer.text = string.Format(word, string.Join(",", mylist.ToArray()), string.Join(",", rightList.ToArray()));
                // Any remaining submit button is removed, so this card no longer offers a submit.
                var submit = UnityUtility.FindFree<RectTransform>(item.Key.AssessItem, "submit");
                if (submit)
                    GameObject.DestroyImmediate(submit.gameObject);

            }
            _center.Set(0);
        }


        /// <summary>
        /// 获得正确率
        /// </summary>
        /// <returns></returns>
        float GetCorrectRate()
        {
            // Returns the number of correct questions over all questions, using the same letter
            // comparison as LookAnswer: 3 right out of 4 gives 0.75. Each wrong question is saved
            // to the user's wrong-answer book under its ID, so a later wrong attempt overwrites
            // the earlier entry. This write happens on every call, and several submit paths call
            // this method.
            int allCnt = AssessDic.Keys.Count;
            int cnt = 0;

            foreach (var item in AssessDic)
            {
                List<string> rightList = new List<string>();
                List<string> mylist = new List<string>();
                int index = 0;

                foreach (var i in item.Key.Array)
                {
                    if (i.Answer != 0)
                        rightList.Add(((char)(index + 65)).ToString());
                    index++;
                }

                foreach (var i in item.Value)
                {
                    if (i.isOn)
                        mylist.Add(((char)(UnityUtility.ToInt(i.name) + 65)).ToString());
                }

                bool isFalse = rightList.SequenceEqual(mylist);

                if (isFalse)
                {
                    cnt++;
                }
                else
                {
                    //同时保存到试题错题本
                    if (UserMger.Ins.isLogin)
                    {

                        RabbitUtility.SaveObject(string.Format("/PersonalData/{0}/Wrongbook/assess_{1}", UserMger.Ins.User.ID, item.Key.ID), item.Key);
                    }
                }

            }

            return (float)cnt / (float)allCnt;
        }



        void SendArticleTaskScore()
        {
            // Limited sources never upload a score; the user can only choose to see the answers.
            if (sourceInfo.Limited)
            {
                ModalUtility.ImageModal("当前试题不记录分数，是否查看答案？",
                        null,
                        () =>
                        {
                            LookAnswer();
                        },
                        () =>
                        {
                            return;
                        }
                                );
                return;

            }

            // Past the task's time limit nothing is sent, and both buttons just close the notice.
            if (taskInfo.IsOverTime())
            {
                ModalUtility.ImageModal("超出任务作答时间",
                        null,
                        () =>
                        {
                            return;
                        },
                        () =>
                        {
                            return;
                        }
                                );
                return;

            }
            List<AssessAnswerInfo> list = new List<AssessAnswerInfo>();

            // One ArticleScoreInfo is sent for the whole article, with one entry per question that
            // carries the article's lore point and directory.
            ArticleScoreInfo info = new ArticleScoreInfo();
            info.artid = artInfo.ArtID;
            info.kind = "rabbit-assess";
            info.mode = artInfo.Mode;
            info.taskid = artInfo.TaskID;
            foreach (var item in AssessDic)
            {
                AssessAnswerInfo assessInfo = new AssessAnswerInfo();

                // answer gets one '0' or '1' per option toggle, and position gets the option
                // Numbers plus one.
                GetSelectAnswer(item, out assessInfo.answer, out assessInfo.position);

                assessInfo.assessid = item.Key.ID;
                assessInfo.loreid = artInfo.LoreID;
                assessInfo.dir = artInfo.Dir;

                list.Add(assessInfo);
            }

            info.ass = list.ToArray();
            info.usetime = userTime;
            // If no question has any option picked, submission is refused.
            IEnumerable<AssessAnswerInfo> s = info.ass.Where(x => x.answer.Contains("1"));

            if (s.Count() == 0)
            {
                ModalUtility.NormalModal("您未进行作答无法提交");
                return;
            }

            // On success the user chooses between seeing the answers and going back. A failed
            // result shows nothing.
            Controller.Call<Routes>().SetUserTaskAssessData(info, (result) =>
            {
                if (result.Success())
                {
                    ModalUtility.ImageModal("提交成功，是否查看答案?",
                        null,
                        () =>
                        {
                            LookAnswer();
                        },
                        () =>
                        {
                            ViewWrapper.Title.BackClick();
                        }
                                );
                }


            });

        }

        // 选项，选择答案 = "1000"
        // 位置，选项对应题目 = "1234"，等于 A，B，C，D
        float GetSelectAnswer(KeyValuePair<AssessInfo, Toggle[]> item, out string backstr, out string position)
        {
            // Builds one character per option toggle in display order: with four options and only
            // the second on, backstr is "0100". position joins each option's Number plus one, so
            // Numbers 0 to 3 give "1234". The returned value reverses the bit string and reads it
            // as binary, so "0010" gives 2 and toggle k maps to bit k.
            string ret = string.Empty;
            foreach (var toggle in item.Value)
            {
                if (toggle.isOn)
                {
                    ret += "1";
                }
                else
                {
                    ret += "0";
                }
            }
            backstr = ret;
            string position1 = string.Empty;
            foreach (var opt in item.Key.Array)
            {
                position1 += (opt.Number + 1).ToString();
            }
            position = position1;
            var newAnswer = new string(ret.ToCharArray().Reverse().ToArray());

            var answer = Convert.ToInt32(newAnswer, 2);

            return answer;
        }



        /// <summary>
        /// 发送分数
        /// </summary>
        public void SendAssessInfo()
        {
            // Stopping the timer fixes userTime at the moment of submission.
            if (timer != null)
            {
                timer.Enabled = false;
                timer.Stop();
            }

            // Each question becomes an AssessData with the Numbers of its on options, parsed from
            // the toggle names set in CreatItems.
            var temps = new List<AssessData>();

            foreach (var item in AssessDic)
            {
                var id = item.Key.ID;
                AssessData data = new AssessData();

                data.AssessID = id;

                var ary = new List<int>();

                for (int i = 0; i < item.Value.Length; i++)
                {
                    if (item.Value[i].isOn)
                    {
                        ary.Add(int.Parse(item.Value[i].name));
                    }


                }

                data.Numbers = ary.ToArray();
                temps.Add(data);
            }

            //发送后台的数据
            if (sourceInfo.select == SelectSourceType.Article)
            {
                // Article sources upload only when tied to a real task (TaskID not 0). Without
                // one, the score is shown locally out of a fixed total of 100, which replaces the
                // scoreInfo set in Initialize and uses an empty LayerInfo.
                if (taskInfo != null && taskInfo.TaskID != 0)
                {
                    RealSendScore(temps);


                }
                else
                {
                    var correctRate = GetCorrectRate();
                    scoreInfo = new AssessScoreInfo();
                    scoreInfo.totalScore = 100;
                    scoreInfo.correctRate = correctRate;
                    var score = scoreInfo.totalScore * correctRate;
                    Debug.Log(
                                $"totalScore:{scoreInfo.totalScore}correctRate{correctRate}");
                    scoreInfo.userTime =
                        RabbitUtility.FormatTime(userTime);
                    scoreInfo.score = score;
                    var layer = new LayerInfo
                    {
                        Name = string.Empty,
                        SmallName = string.Empty,
                    };
                    AssessScoreModal scoreModel = new AssessScoreModal(this,
                                DataModel.CreateDatas(layer, scoreInfo));
                    scoreModel.Created(ViewWrapper.RabbitUI, scoreModel.Show);
                }

                return;
            }


            //老师登录
            if (UserMger.Ins.User.IdentityType == IdentityType.Teacher)
            {

                // Teachers never upload; the score is only shown.
                var correctRate = GetCorrectRate();
                scoreInfo.correctRate = correctRate;
                var score = scoreInfo.totalScore * correctRate;
                Debug.Log(
                    $"totalScore:{scoreInfo.totalScore}correctRate{correctRate}");
                scoreInfo.userTime =
                    RabbitUtility.FormatTime(userTime);
                scoreInfo.score = score;
                AssessScoreModal scoreModel = new AssessScoreModal(this,
                            DataModel.CreateDatas(data.GetData<LayerInfo>(), scoreInfo));
                scoreModel.Created(ViewWrapper.RabbitUI, () => { scoreModel.Show(); });
            }
            else
            {

                // A student past the time limit also gets only a local score. Otherwise the score
                // goes through RealSendScore.
                if (taskInfo.IsOverTime())
                {
                    var correctRate = GetCorrectRate();
                    scoreInfo.correctRate = correctRate;
                    var score = scoreInfo.totalScore * correctRate;
                    Debug.Log(
                                $"totalScore:{scoreInfo.totalScore}correctRate{correctRate}");
                    scoreInfo.userTime =
                        RabbitUtility.FormatTime(userTime);
                    scoreInfo.score = score;
                    AssessScoreModal scoreModel = new AssessScoreModal(this,
                                DataModel.CreateDatas(data.GetData<LayerInfo>(), scoreInfo));
                    scoreModel.Created(ViewWrapper.RabbitUI, () => { scoreModel.Show(); });
                    return;
                }

                RealSendScore(temps);
            }

        }

        private void RealSendScore(List<AssessData> temps)
        {
            // Looks up the user's earlier score for this task and source under type 7, the same
            // key used for the percentage in Initialize. With no earlier score, or when the new
            // score is strictly higher, RefreshData uploads it. An equal or lower score is only
            // shown, so the stored score stays: a stored 30 and a new 40 uploads, but a new 30
            // does not.
            Controller.Call<Routes>().GetSourceScore(UserMger.Ins.User.ID, taskInfo.TaskID, sourceInfo.tid, 7, (temp) =>
            {
                //通过比对提交过的分数

                var correctRate = GetCorrectRate();
                scoreInfo.correctRate = correctRate;
                var score = scoreInfo.totalScore * correctRate;
                Debug.Log(
                    $"totalScore:{scoreInfo.totalScore}correctRate{correctRate}");
                if (temp == null)
                {
                    RefreshData(temps.ToArray(), score, correctRate);

                }
                else
                {


                    if (score > temp.Score)
                    {
                        //目前是作答分数高于之前分数便刷新他的数据

                        //存储提交的数据
                        RefreshData(temps.ToArray(), score, correctRate);

                        return;
                    }


                    scoreInfo.userTime =
                        RabbitUtility.FormatTime(userTime);
                    scoreInfo.score = score;
                    AssessScoreModal scoreModel = new AssessScoreModal(this,
                                DataModel.CreateDatas(data.GetData<LayerInfo>(), scoreInfo));
                    scoreModel.Created(ViewWrapper.RabbitUI, () => { scoreModel.Show(); });
                }



            });
        }


        /// <summary>
        /// 刷新数据
        /// </summary>
        /// <param name="temps"></param>
        /// <param name="curScore"></param>
        /// <param name="correctRate"></param>
        void RefreshData(AssessData[] temps, float curScore, float correctRate)
        {

            // Uploads the task ID, source ID, type 7, the scaled total and the picks. The modal
            // then shows curScore, which RealSendScore computed from the same total and rate.
            var taskid = taskInfo.TaskID;
            var tid = sourceInfo.tid;
            // The total set at Initialize (0 without a percentageInfo). A total of 35 at a 0.6
            // rate sends 21, along with the picks as JSON.
            float totalScore = scoreInfo.totalScore;
            totalScore *= correctRate;
            var result = RabbitJson.ToJson(temps);


            // On success the time and score are shown. On failure the user is asked to retry, and
            // nothing changes locally.
            Controller.Call<Routes>().SendAssessScore(taskid,
                tid, 7, totalScore, result, (data) =>
                 {
                     if (data.Success())
                     {
                         scoreInfo.userTime =
                                 RabbitUtility.FormatTime(userTime);
                         scoreInfo.score = curScore;
                         AssessScoreModal scoreModel = new AssessScoreModal(this,
                                     DataModel.CreateDatas(this.data.GetData<LayerInfo>(), scoreInfo));
                         scoreModel.Created(ViewWrapper.RabbitUI, () => { scoreModel.Show(); });
                     }
                     else
                     {
                         ModalUtility.NormalModal("提交失败，请重试。");
                     }


                 });

        }

        /// <summary>
        /// 随机数组的方法
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="arr"></param>
        /// <returns></returns>
        T[] RandArray<T>(T[] arr) where T : class
        {
            // Builds a shuffled copy by drawing random indexes until one still holds an element,
            // then moves that element over and nulls its slot, so arr is left with null in every
            // slot it gave up.
            T[] toArr = new T[arr.Length];
            int i = 0;
            while (i < arr.Length)
            {
                int randomIndex = new System.Random().Next(0, arr.Length);
                if (arr[randomIndex] != null)
                {
                    toArr[i++] = arr[randomIndex];
                    arr[randomIndex] = null;
                }
            }
            return toArr;
        }



    }
    /// <summary>
    /// One question's answer as built in SendAssessInfo: its ID and the Numbers of the picked
    /// options. RefreshData sends a list of these as JSON.
    /// </summary>
    public class AssessData : RabbitSQLite.SQLObject
    {
        public int AssessID;
        public int[] Numbers;
    }

}
