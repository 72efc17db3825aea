/*
 * Shows one knowledge point as a scroll view built from separate panels for text, movie, quiz and
 * other material, and reports viewing and scoring through Routes and AnalySDK. Initialize reads
 * the point, task and layer data, and Init then sets up according to sourceInfo.select: Default,
 * Single, NormalLore, TaskLore or LookLore. OnShowed decides which panels to build. Each panel's
 * GetScore event flows into panelGetScore, which sends a score only when the server returns none
 * for that source type. In TaskLore mode a loop timer counts userTime, which Back reports before
 * disposing the timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.analysdk.unity3d;
using BralaDor;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ObvaZa
{
    public class LorelibView : ScrollView, IAutomationField
    {

        [ViewField]
        RectTransform Content;

        [ViewField]
        RectTransform Bottom;

        [ViewField]
        Button FaceBtn;

        [ViewField]
        Button pricBtn;

        [ViewField]
        Button otherBtn;

        SourceView_Bottom sourceViewBottom;

        Dictionary<int, ViewPanel> dicPanel;

        /// <summary>
        /// Panel GameObjects by key; InitLoreLabel registers the words panel under "words".
        /// </summary>
        Dictionary<string, GameObject> SourceGameObjects = new Dictionary<string, GameObject>();

        public int LorepointScore = 10;
        int sourceType;
        SourceInfo sourceInfo;
        TaskInfo taskInfo;
        PercentageInfo percentageInfo;
        LoresrcInfo loreSrcInfo;

        /// <summary>
        /// Created only in TaskLore mode by Init. Each tick adds one to userTime, the value Back
        /// reports as use time.
        /// </summary>
        System.Timers.Timer timer;
        long userTime = 0;

        /// <summary>
        /// The view is not cached, and the title stays empty until Initialize derives it from the
        /// LayerInfo.
        /// </summary>
        public LorelibView(string name) : base(name)
        {
            DontCache = true;
            TitleName = String.Empty;
        }

        /// <summary>
        /// The bottom bar and the data fields must be set before Init, because Init branches on
        /// sourceInfo.select and hides or retypes the bottom bar. Content is repointed at the
        /// scroll content so that every panel is parented inside the scrolling area. The behavior
        /// started here by UserEnterLore is closed by UserQuitLore in Back under the same behavior
        /// name.
        /// </summary>
        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            sourceViewBottom = new SourceView_Bottom(this, Bottom.gameObject, data);
            taskInfo = data.GetData<TaskInfo>();
            sourceInfo = data.GetData<SourceInfo>();
            loreSrcInfo = data.GetData<LoresrcInfo>();
            LayerInfo layerInfo = data.GetData<LayerInfo>();

            TitleName = TitleView.ConvertTitleName(layerInfo);
            Content = scroll.content;

            Init();
            UserLookLoreEvent();
            UserEnterLore();
        }

        protected override void OnShowed()
        {
            base.OnShowed();
            var rect = scroll.GetComponent<RectTransform>();
            //目前只有单知识点查看知识点内容走这里
            if (sourceInfo.select == SelectSourceType.Single)
            {
                // Zeroing the bottom offset stretches the scroll area down to its lower anchor in
                // single mode.
                rect.offsetMin = new Vector2(rect.offsetMin.x, 0);

                // stid 1, 2, 5 and 7 load text, movie, other material and quiz.
                switch (sourceInfo.stid)
                {
                    case 1:
                        InitSingleLabelInfo();
                        break;
                    case 2:
                        InitSingleMovieInfo();
                        break;
                    case 5:
                        InitSingleOtherInfo();
                        break;
                    case 7:
                        InitSingleAssessInfo();
                        break;
                    default:
                        break;
                }
            }
            //如果是被试任务的知识点查看知识点内容
            else if (sourceInfo.select == SelectSourceType.TaskLore)
            {
                // The timer is armed only when the task has a time limit. When its callback
                // reports true, the user is told that further answers will not score and is sent
                // back to the task details.
                if (taskInfo.IsHaveTime())
                {
                    Controller.Call<PublicController>().TaskTimer(taskInfo.EndTime, (state) =>
                    {
                        if (state)
                        {
                            ModalUtility.Nonmodal("任务时间到,您之后的作答将不记录分数！");
                            Controller.Call<Page>().BackToTaskDetails(this);
                        }
                    });
                }

                // Only source types with an entry in the rate table get a panel. SwitchPanel also
                // scores some keys directly.
                foreach (var item in percentageInfo.rateDic)
                {

                    SwitchPanel(item.Key);
                }
            }
            else
            {
                // Every other mode builds all four panels.
                OnShow();
            }
        }

        void OnShow()
        {
            //进入默认拿最新知识点数据
            InitLoreLabel();
            InitLoreMovie();
            InitLoreAssess();
            InitLoreOther();
        }


        /// <summary>
        /// 用户查看知识点
        /// </summary>
        void UserLookLoreEvent()
        {
            // A one-off event carrying the point's id and name, sent from Initialize.
            Hashtable properties = new Hashtable();
            properties.Add("知识点ID", sourceInfo.tid);
            properties.Add("知识点名称", sourceInfo.name);
            AnalySDK.trackEvent("进入知识点", properties);
        }

        /// <summary>
        /// 进入知识点
        /// </summary>
        void UserEnterLore()
        {
            Hashtable properties = new Hashtable();
            properties.Add("知识点ID", sourceInfo.tid);
            properties.Add("知识点名称", sourceInfo.name);
            properties.Add("时间",DateTime.Now);
            AnalySDK.behaviorStart("查看知识点", properties);
        }

        void UserQuitLore()
        {
            // Ends the behavior begun by UserEnterLore, so leaving through Back closes the viewing
            // time.
            Hashtable properties = new Hashtable();
            properties.Add("知识点ID", sourceInfo.tid);
            properties.Add("知识点名称", sourceInfo.name);
            properties.Add("时间", DateTime.Now);
            AnalySDK.behaviorEnd("查看知识点", properties);
        }

        public override void Back()
        {
            base.Back();

            UserQuitLore();

            if (sourceInfo.select == SelectSourceType.TaskLore)
            {
                var userID = UserMger.Ins.User.ID;

                // userTime is passed by value, so resetting it below does not change the number
                // sent. For example, after 42 ticks the call reports 42 and the counter then
                // returns to 0.
                Controller.Call<Routes>().SendUserTaskLoreUseTime(userID, taskInfo.TaskID, sourceInfo.tid, userTime, (data) =>
                {
                    if (data.Success())
                    {
                        Debug.Log("UseTime Send Success");
                    }
                });
                userTime = 0;
                // The timer exists only in TaskLore mode, which is why it is stopped and disposed
                // only inside this branch.
                timer.Enabled = false;
                timer.Stop();
                timer.Dispose();
            }
        }


        public override void LoadNormalData()
        {
            base.LoadNormalData();
            // Forwards to the words panel, so it expects wordPanel to have been created by
            // InitLoreLabel.
            wordPanel.LoadNormalData();
        }

        public override void LoadBigData()
        {
            base.LoadBigData();
        }


        void Init()
        {
            // Only NormalLore, TaskLore and LookLore fetch PercentageInfo, so Default and Single
            // leave percentageInfo null. panelGetScore returns before reading it in those modes.
            // TaskLore and LookLore pass the task type to Apply, and only TaskLore starts the
            // use-time counter.
            if (sourceInfo.select == SelectSourceType.Default)
            {
                sourceViewBottom.Hide();
            }

            if (sourceInfo.select == SelectSourceType.NormalLore)
            {
                percentageInfo = data.GetData<PercentageInfo>();
            }

            if (sourceInfo.select == SelectSourceType.TaskLore)
            {
                timer = RabbitUtility.LoopTimer(1, (t) =>
                {
                    userTime++;
                });

                percentageInfo = data.GetData<PercentageInfo>();
                percentageInfo.Apply(taskInfo.TaskType);
            }

            if (sourceInfo.select == SelectSourceType.LookLore)
            {
                percentageInfo = data.GetData<PercentageInfo>();
                percentageInfo.Apply(taskInfo.TaskType);
            }
            sourceViewBottom.ChangeType(sourceType);
        }

        void SwitchPanel(int value)
        {
            // Maps a rate-table key to a panel. Word, Movie and Assess build their panel and leave
            // scoring to that panel's GetScore event. Other builds its entry and, in TaskLore,
            // awards its score at once. Any key outside these four gets no panel and is scored
            // straight away through SetScore.
            switch ((EnumSourceType)value)
            {
                case EnumSourceType.Word:
                    InitLoreLabel();
                    break;
                case EnumSourceType.Movie:
                    InitLoreMovie();
                    break;
                case EnumSourceType.Assess:
                    InitLoreAssess();
                    break;
                case EnumSourceType.Other:
                    InitLoreOther();
                    if (sourceInfo.select == SelectSourceType.TaskLore)
                    {
                        SetScore(value);
                    }
                    break;
                default:
                    SetScore(value);
                    break;
            }
        }

        //任务知识点，其他
        void SetScore(int value)
        {
            // Asks for an existing score first and sends one only when the reply is null, so
            // repeated calls do not resend. The score is the rate times 10, truncated to int: a
            // rate of 0.5 gives 5.
            Controller.Call<Routes>().GetSourceScore(UserMger.Ins.User.ID, taskInfo.TaskID, sourceInfo.tid, value, (info) =>
            {
                if (info != null)
                {

                }
                else
                {
                    var score = (int) (10 * percentageInfo.rateDic[value]);
                    Controller.Call<Routes>().SendUserTaskLoreSourceScore(UserMger.Ins.User.ID, taskInfo.TaskID,
                        sourceInfo.tid, value, score, (rd =>
                        {
                            if (rd.Success())
                            {
                                alert.i("完成 " + value, "#00FF00");
                            }
                            else
                            {
                                alert.i(rd.error, "#00FF00");
                            }
                        }));
                }
            });
        }

        WordsPanel wordPanel;
        MoviePanel moviePanel;
        Movie movie;

        public bool isScaled;
        public UnityAction onMovieCreate;
        public UnityAction onMovieScaled;

        /// <summary>
        /// Called whenever a panel raises GetScore with its source type and the fraction completed.
        /// The rate is truncated to whole points before scaling, so a rate of 0.5 with a percentage
        /// of 0.8 gives 5 * 0.8 = 4. The user, task and point ids are captured before the request,
        /// so the callback uses the values from the moment of the call.
        /// </summary>
        void panelGetScore(int type, float percentage)
        {
            // Default, Single and NormalLore viewing never earns a score.
            if (sourceInfo.select == SelectSourceType.Default || sourceInfo.select == SelectSourceType.Single || sourceInfo.select == SelectSourceType.NormalLore)
            {
                return;
            }
            float score = (int) (10 * percentageInfo.rateDic[type]);
            score *= percentage;

            var uid = UserMger.Ins.User.ID;
            var taskID = taskInfo.TaskID;
            var loreID = sourceInfo.tid;

            // Nothing is requested or sent once the task is over time.
            if (taskInfo.IsOverTime())
            {
                return;
            }

            // As in SetScore, a score already on record for this type is left as it is and nothing
            // is sent.
            Controller.Call<Routes>().GetSourceScore(UserMger.Ins.User.ID, taskInfo.TaskID, sourceInfo.tid, type, (info) =>
            {
                if (info != null)
                {

                }
                else
                {
                    Controller.Call<Routes>().SendUserTaskLoreSourceScore(uid, taskID, loreID, type, score, (rd =>
                    {
                        if (rd.Success())
                        {
                            if (type == (int) EnumSourceType.Movie)
                            {
                                if (moviePanel != null)
                                {
									// While the movie is scaled, the congratulation is held until
									// the panel raises onMovieScaled.
									if (moviePanel.isScaled) {
										moviePanel.onMovieScaled += () => {
											ModalUtility.Nonmodal(string.Format("恭喜完成该部分资源的学习", score));
										};
									} else {
										ModalUtility.Nonmodal(string.Format ("恭喜完成该部分资源的学习", score));
									}
                                }
                            }
                        }
                        else if (rd.GetErrorCode() == ServerErrorCode.UpdateFaild)
                        {

                        }
                    }));
                }
            });
        }

        void InitSingleLabelInfo()
        {
            InitLoreLabel();
        }

        /// <summary>
        /// Builds the movie panel from the data already loaded, without fetching movie sources, and
        /// does not set movieShowed. Its offset is the distance between the content size and the
        /// movie panel size when a words panel exists, and 0 otherwise. The value is also logged at
        /// error level.
        /// </summary>
        void InitSingleMovieInfo()
        {
            //单知识点
            sourceInfo = data.GetData<SourceInfo>();

            moviePanel = new MoviePanel(this, data);

            moviePanel.Created(Content, () =>
            {
                moviePanel.Show();
                moviePanel.LoadNormalData();
                moviePanel.LoadBigData();
                moviePanel.GetScore += (sourceTypeID, percentage) => { panelGetScore(sourceTypeID, percentage); };
            });
            moviePanel.GetOffset = () =>
            {
                var result = 0f;

                if (wordPanel != null)
                {
                    result = Vector2.Distance(Content.rect.size, moviePanel.rectTransform.rect.size);
                }
                else
                {
                    result = 0;
                }

                Debug.LogError(result);
                return result;
            };
        }

        void InitSingleOtherInfo()
        {
            //单知识点
            if (others == null || others.Length == 0)
            {
                Controller.Call<Routes>().GetSourceInfo(data.GetData<SourceInfo>().tid, RequireSourceType.other,
                    (datas) =>
                    {
                        this.others = SourcesInfo.ToOtherInfoArray(datas);
                        InitLoreOther();
                    });
            }
            else
            {
                InitLoreOther();
            }
        }

        void InitSingleAssessInfo()
        {
            InitLoreAssess();
        }

        void InitLoreLabel()
        {
            wordPanel = new WordsPanel(this, data);
            // Dictionary.Add throws ArgumentException if "words" is already present, so building
            // the words panel twice on one view throws here.
            SourceGameObjects.Add("words", wordPanel.gameObject);

            wordPanel.Created(Content, () =>
            {
                wordPanel.Show();
                // labelShowed is one of the two flags ShowAssess waits on.
                labelShowed = true;
                wordPanel.LoadBigData();
                wordPanel.GetScore += (sourceTypeID, percentage) => { panelGetScore(sourceTypeID, percentage); };
            });
        }

        void InitLoreMovie()
        {
            Controller.Call<Routes>().GetSourceInfo(sourceInfo.tid, RequireSourceType.movie, (datas) =>
            {
                {
                    if (datas != null && datas.Length != 0)
                    {
                        // Only the first movie source is used. It is added to data before the
                        // MoviePanel is constructed from that data.
                        var next = datas[0].ToMovieInfo();
                        data.AddData(next);

                        moviePanel = new MoviePanel(this, data);

                        moviePanel.Created(Content, () =>
                        {
                            moviePanel.Show();
                            movieShowed = true;
                            // Here the score handler is attached before loading, while the
                            // single-movie path attaches it after loading.
                            moviePanel.GetScore +=
                                (sourceTypeID, percentage) => { panelGetScore(sourceTypeID, percentage); };
                            moviePanel.LoadNormalData();
                            moviePanel.LoadBigData();
                        });
                        moviePanel.GetOffset = () =>
                        {
                            var result = 0f;

                            if (wordPanel != null)
                            {
                                Vector2 size = ViewWrapper.GetCurrentSize();

                                // The offset is the world-space gap between the content and the
                                // movie panel, scaled from screen pixels to view units and
                                // corrected by the current scroll position. For example, a gap of
                                // 300 with a view height of 1920 on a 960-pixel screen gives 300 *
                                // 2 = 600, and with anchoredPosition.y at 100 the result is 500.
                                float dis = (Content.position.y - moviePanel.rectTransform.position.y);

                                Debug.Log("dis=" + dis + ",centent=" + Content.position.y + ",mov =" +
                                          moviePanel.rectTransform.position.y);

                                float movieAddScale = size.y / Screen.height;

                                result = dis * movieAddScale - Content.anchoredPosition.y;
                            }
                            else
                            {
                                result = 0;
                            }

                            return result;
                        };

                    }
                    else
                    {
                        // A null or empty reply still sets the flag, so ShowAssess does not wait
                        // on a movie that is never created.
                        movieShowed = true;

                        // 知识点 视频 没有数据 时 直接给分
                        panelGetScore((int) EnumSourceType.Movie, 1);
                    }
                }
            });
        }

        void InitLoreOther()
        {
            // In Default mode the other view opens at once, and its callback triggers the title
            // back click, so finishing it also leaves this view. In other modes the view opens
            // from otherBtn. If others has not been loaded, reading its Length throws
            // NullReferenceException. The catch path then fetches the other sources itself, wiring
            // otherBtn when any exist and destroying it when none exist outside TaskLore.
            try
            {
                if (sourceInfo.select == SelectSourceType.Default)
                {
                    if (others.Length > 0)
                    {
                        otherActive = true;

                        var o = Controller.Call<Page>().ToOtherView(this, data);
                        o.callback += () => { ViewWrapper.Title.BackClick(); };
                    }
                    else
                    {
                    }
                }
                else
                {
                    if (others.Length > 0)
                    {
                        otherActive = true;
                        otherBtn.onClick.AddListener(() => { Controller.Call<Page>().ToOtherView(this, data); });
                    }
                    else
                    {
                    }
                }
            }
            catch (Exception e)
            {
                Controller.Call<Routes>().GetSourceInfo(sourceInfo.tid, RequireSourceType.other, (datas) =>
                {
                    if (datas.Length > 0)
                    {
                        otherActive = true;
                        otherBtn.onClick.AddListener(() =>
                        {
                            Controller.Call<Page>().ToOtherView(this, data);
                        });
                    }
                    else if (sourceInfo.select != SelectSourceType.TaskLore)
                    {
                        GameObject.DestroyImmediate(otherBtn);
                    }
                });
            }
        }

        void InitLoreAssess()
        {
            // In TaskLore with a task, type 2 opens the assess view at once and type 3 waits to
            // show the button; other types do nothing. Outside TaskLore the assess list is
            // fetched, and the button is shown if any entries exist and destroyed otherwise.
            if (taskInfo != null && sourceInfo.select == SelectSourceType.TaskLore)
            {
                if (taskInfo.TaskType == 2)
                {
                    var view = Controller.Call<Page>().ToAssessView(this, data, true);
                }

                if (taskInfo.TaskType == 3)
                {
                    ShowAssess();
                }
            }
            else
            {
                // Reached in TaskLore only when taskInfo is null; in that case no assess content
                // is requested.
                if (sourceInfo.select == SelectSourceType.TaskLore)
                {
                    return;
                }
                Controller.Call<Routes>().GetAssessInfo(sourceInfo.tid, (infos) =>
                {
                    if (infos.Length > 0)
                    {
                        priActive = true;
                    }

                    if (priActive)
                    {
                        ShowAssess();
                    }
                    else
                    {
                        GameObject.DestroyImmediate(pricBtn);
                    }

                    // The other button is removed here only when others is known to be empty.
                    // Otherwise InitLoreOther removes it when its own reply is empty.
                    if (!otherActive && others != null)
                    {
                        GameObject.DestroyImmediate(otherBtn);
                    }
                });
            }
        }

        void ShowAssess()
        {
            // The condition passed to RabbitUtility.YieldReturn needs both flags, and only
            // InitLoreLabel and InitLoreMovie set them. Once it is met, the button is moved to the
            // end of its siblings, activated and wired to open the assess view.
            RabbitUtility.YieldReturn(() => movieShowed && labelShowed, () =>
            {
                pricBtn.transform.SetAsLastSibling();
                pricBtn.gameObject.SetActive(true);
                pricBtn.onClick.AddListener(() => { Controller.Call<Page>().ToAssessView(this, data, true); });
            });
        }

        /// <summary>
        /// Set once a fetch finds assess or other entries. otherActive also stops InitLoreAssess
        /// from destroying otherBtn.
        /// </summary>
        bool priActive = false;
        bool otherActive = false;
        /// <summary>
        /// Null until InitSingleOtherInfo fills it. While it is null, InitLoreOther takes its
        /// fetching path.
        /// </summary>
        OtherInfo[] others;

        bool movieShowed = false;
        bool labelShowed = false;

        Dictionary<int, bool> dicType;
    }
}
