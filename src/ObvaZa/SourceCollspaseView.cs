/*
 * Two pages and two data types. SourceCollapseView builds a collapsible list from a Layer, with
 * one section per child layer and one row per grandchild. It registers row names for search and
 * collects checked rows into needLoadLores, which the download button copies into a new Layer for
 * the download page. SourceView shows one lore's resources by type: nav tags named from the
 * server's source types, a panel per type created on first use, and a sliding left panel. In task
 * mode it also counts time on the page, sends that time on Back and sends a score per completed
 * type.
 */
using BralaDor;
using RabbitSQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ObvaZa
{
    #region 外物理课件库列表页面信息
    /// <summary>
    /// Page listing a layer's children as collapsible sections; the list is built in Initialize's
    /// deferred call to SetItems.
    /// </summary>
    public class SourceCollapseView : ScrollView, IAutomationField
    {
        /// <summary>
        /// 备选资源
        /// </summary>
        [ViewField]
        RectTransform Selects;

        /// <summary>
        /// 筛选资源
        /// </summary>
        [ViewField]
        RectTransform Filter;

        /// <summary>资源右侧资源列表板块</summary>
        [ViewField]
        RectTransform SourcePanel;

        /// <summary>
        /// 知识点视频等下载状态板块
        /// </summary>
        [ViewField]
        RectTransform Loader;

        /// <summary>搜索输入框</summary>
        [ViewField]
        SearchInputField SourceSearch;
        /// <summary>知识点下载空载开关</summary>
        [ViewField]
        Toggle LoadToggle;

        [ViewField]
        Text CourseLabel;

        /// <summary>课件下载按钮</summary>
        [ViewField]
        Button LoadMovieButton;
        [ViewField]
        Button LookLoadBtn;
        /// <summary>
        /// Section template, taken from the first child of the scroll content and hidden; SetItems
        /// clones it once per child layer.
        /// </summary>
        GameObject SourceItem;
        /// <summary>
        /// Row template, the first child of the section template's Items; it is hidden and cloned
        /// once per grandchild.
        /// </summary>
        GameObject NodeItem;

        /// <summary>
        /// Maps a row name to its node so a search selection can click it; each name goes in at
        /// most once, as SetItems shows.
        /// </summary>
        Dictionary<string, SourceNodeItem> sourceitem;

        /// <summary>
        /// Every section created by SetItems, kept so ChangeToLoad can reach all of them.
        /// </summary>
        List<SourceTypeItem> typeList = new List<SourceTypeItem>();

        public SourceCollapseView(string name) : base(name)
        {
            DontCache = true;
            NoTitle = true;
        }
        /// <summary>
        /// Reads the Layer from the page data and hides the templates. It then wires search, the
        /// download toggle and both buttons; the list itself is built later by SetItems.
        /// </summary>
        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            var layer = data.GetData<Layer>();

            TitleName = layer.name;

            CourseLabel.text = layer.name;

            ViewPanel = BralaDor.UnityUtility.FindFree<ScrollRect>(ahp, "ViewPanel");
            SourceItem = ViewPanel.content.GetChild(0).gameObject;
            SourceItem.SetActive(false);
            NodeItem = BralaDor.UnityUtility.FindChild<RectTransform>(SourceItem, "Items").GetChild(0).gameObject;
            NodeItem.SetActive(false);
            sourceitem = new Dictionary<string, SourceNodeItem>();
            // A selected suggestion clicks the row registered under that name; SetItems adds a
            // name to SourceSearch.datas only after the same name entered sourceitem.
            SourceSearch.onItemSelect.AddListener(value=>
            {
                sourceitem[value].Click();
            });
            sourceitem.Clear();

            // Defers building the list through RabbitUtility.WaitFrame with an argument of 10,
            // after the templates have been hidden.
            RabbitUtility.WaitFrame(() =>
            {
                SetItems(layer);
                ViewWrapper.LoadingState(true);
            }, 10);


            // On puts every section and row into selectable mode and shows the download panel and
            // the button that opens the download page; off reverses all three.
            LoadToggle.onValueChanged.AddListener(state =>
            {
                ChangeToLoad(state);
                Loader.gameObject.SetActive(state);
                LookLoadBtn.gameObject.SetActive(state);
            });

            // Logs the selection, then answers an empty one with a modal; otherwise it opens the
            // download page, asking first if a download is already running or the device is on
            // mobile data.
            LoadMovieButton.onClick.AddListener(() =>
            {
                Debug.LogError("已选择知识点总个数" + needLoadLores.Count);
                foreach (var item in needLoadLores)
                {
                    Debug.LogError(item.id + ":" + item.name);
                }
                if (needLoadLores.Count == 0)
                {

                    ModalUtility.NormalModal("未选择所需要下载知识点");
                }
                else
                {

                    // With a download already running, the user can still confirm to jump to the
                    // download page, which receives the current selection.
                    if (PublicController.LoaderUsing)
                    {
                        ModalUtility.ImageModal("当前有正在进行的下载任务请等候下载完成！是否跳转查看下载任务？", null, () =>
                        {
                            // A separate layer carries a copy of the selection, so the layer from
                            // this page's data keeps its own groups.
                            Controller.Call<Page>().ToLoadMovieView(this, DataModel.CreateDatas(CreateLoadLayer(layer)));
                        }, () =>
                        {
                        });
                        return;
                    }
                    // Only local-area and carrier reachability are handled; with neither, no
                    // branch runs and the button does nothing.
                    if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
                    {
                        Controller.Call<Page>().ToLoadMovieView(this, DataModel.CreateDatas(CreateLoadLayer(layer)));

                    }else
                    if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
                    {
                        ModalUtility.ImageModal("当前使用移动网络是否确认下载？", null, () =>
                        {
                            Controller.Call<Page>().ToLoadMovieView(this, DataModel.CreateDatas(CreateLoadLayer(layer)));
                        }, () =>
                        {
                        });

                    }


                }


            });


            // Opens the download page with an empty Layer, passing no selected lores.
            LookLoadBtn.onClick.AddListener(() =>
            {
                Layer lore = new Layer();
                Controller.Call<Page>().ToLoadMovieView(this, DataModel.CreateDatas(lore));
            });
        }
        /// <summary>
        /// Lores currently checked; as a HashSet it keeps one entry per lore, and unchecking
        /// removes it.
        /// </summary>
        private HashSet<Layer> needLoadLores = new HashSet<Layer>();

        /// <summary>
        /// Builds the Layer handed to the download page: the shown layer's id, sid and name plus a
        /// new list of the checked lores taken at call time. Later checks therefore do not change
        /// it, and the list order follows the set's unspecified order.
        /// </summary>
        private Layer CreateLoadLayer(Layer layer)
        {
            Layer loadLayer = new Layer();
            loadLayer.id = layer.id;
            loadLayer.sid = layer.sid;
            loadLayer.name = layer.name;
            loadLayer.lst = needLoadLores.ToList();
            return loadLayer;
        }


        /// <summary>
        /// Passes the download-mode state to every section in typeList and every row in sourceitem.
        /// </summary>
        void ChangeToLoad(bool state)
        {
            foreach (var item in typeList)
            {
                item.CanLoad(state);
            }
            foreach (var item in sourceitem)
            {
                item.Value.CanLoad(state);
            }
        }

        public override void Show()
        {
            base.Show();
        }
        protected override void OnShowed()
        {
            base.OnShowed();
        }

        /// <summary>
        /// Clears the scroll content when leaving the page, removing every cloned section.
        /// </summary>
        protected override void OnBacked()
        {
            base.OnBacked();
            ViewPanel.content.Clear(true);
        }

        void InitializeData()
        {

        }

        /// <summary>
        /// For each child layer, this clones the section template, registers the section and sorts
        /// its children by sid descending. It then schedules one coroutine per child that clones a
        /// row. Example: children with sid 2, 7, 5 appear as 7, 5, 2.
        /// </summary>
        void SetItems(Layer layer)
        {
            foreach (var item in layer.lst)
            {

                GameObject sourceType = ViewPanel.content.AddChild(SourceItem);
                sourceType.SetActive(true);
                SourceTypeItem sti = new SourceTypeItem(sourceType, DataModel.CreateDatas(item));
                typeList.Add(sti);
                sti.Created(ViewPanel.content, sti.Show);
                Transform trans = BralaDor.UnityUtility.FindChild<RectTransform>(sourceType, "Items");
                if (item.lst.Count > 0)
                {
                    // Assigns the sorted list back to item.lst, so the layer data itself keeps the
                    // new order.
                    item.lst = item.lst.OrderByDescending(x => x.sid).ToList();

                }

                int lstindex = 0;
                var sourceView = sourceType.GetComponent<Collapse>();
                foreach (var item1 in item.lst)
                {

                    // nodeIndex is a per-iteration copy of the position in the sorted list, so
                    // each row goes to its own sorted place when its coroutine runs, even though
                    // lstindex keeps counting.
                    lstindex++;
                    int nodeIndex = lstindex - 1;
                    CoroutineUtility.CoolStart(() =>

                    {

                        ViewWrapper.LoadingState(true);

                        #region
                        // Entries with id -1 get no row.
                        if (item1.id == -1)
                        {
                            return;
                        }

                        int id = item1.id;
                        string name = item1.name;
                        SQLObject data = item1;

                        if (NodeItem == null)
                        {
                            return;
                        }
                        var child = BralaDor.UnityUtility.AddChild(trans, NodeItem);
                        child.SetActive(true);
                        child.name = id.ToString();

                        // Each row joins its section's nodes, and its action keeps needLoadLores
                        // in step: true adds the row's layer and false removes it.
                        SourceNodeItem sni = new SourceNodeItem(child, sti, DataModel.CreateDatas(data));
                        sti.nodes.Add(sni);
                        sni.action +=(state,data1)=>
                        {
                            if (state)
                            {
                                needLoadLores.Add(data1);

                            }
                            else
                            {
                                needLoadLores.Remove(data1);
                            }
                        };

                        child.transform.SetSiblingIndex(nodeIndex);

                        // Dictionary.Add throws when the name is already a key, and the catch
                        // swallows it. A second row with the same name is therefore shown, but it
                        // is not in sourceitem and its name is not added to the search data again.
                        try
                        {
                            sourceitem.Add(name, sni);
                            SourceSearch.datas.Add(name);
                        }
                        catch (Exception)
                        {
                        }

                        sni.Created(sti.Items, sni.Show);


                        #endregion
                    });

                    // After the last child of this section is scheduled, this schedules switching
                    // the loading indicator off; a section with no children schedules nothing.
                    if (lstindex == item.lst.Count)
                    {
                        CoroutineUtility.Applay(() =>
                             {
                                 ViewWrapper.LoadingState(false);
                             } );
                    }
                }
            }
        }

        public override void Back()
        {
            base.Back();
        }
    }
    #endregion

    #region Source来源数据
    /// <summary>
    /// Links a lore to its resource types; SourceTypeIDs holds the type ids as one comma-separated
    /// string.
    /// </summary>
    public class LoreSource : SQLObject
    {
        [DataType(SQLType.INTEGER)]
        public int Sid;

        [DataType(SQLType.INTEGER)]
        public int LoreID;

        [DataType(SQLType.INTEGER)]
        public string SourceTypeIDs;
        /// <summary>将逗号隔开的存储数据转换为类型ID数组</summary>
        /// <returns></returns>
        public int[] GetSourceTypeIDs()
        {
            // Example: "1,3,5" gives [1, 3, 5]. SourceView uses the result to decide which type
            // tags stay visible.
            string[] s = SourceTypeIDs.Split(',');
            return s.Select(BralaDor.UnityUtility.ToInt).ToArray();
        }
    }
    #endregion

    #region 任务来源进入界面
    /// <summary>来源界面</summary>
    public class SourceView : ShareView, IAutomationField
    {   /// <summary>课程板块</summary>
        [ViewField]
        NavTags NavTags;
        /// <summary>显示课程板块</summary>
        [ViewField]
        RectTransform ViewPanel;
        /// <summary>左侧滑动板块</summary>
        [ViewField]
        RectTransform LeftPanel;
        /// <summary>内容版块</summary>
        [ViewField]
        RectTransform Content;
        /// <summary>底部板块</summary>
        [ViewField]
        RectTransform Bottom;
        /// <summary>展开收起左侧板块</summary>
        [ViewField]
        Toggle ShowBack;
        [ViewField]
        Button FaceBtn;

        /// <summary>底部</summary>
        SourceView_Bottom sourceViewBottom;
        /// <summary>各类型对应的板块</summary>
        Dictionary<int, ViewPanel> dicPanel;
        /// <summary>当前选中的资源类型</summary>
        int sourceType;

        /// <summary>显示来源信息</summary>
        SourceInfo sourceInfo;
        TaskInfo taskInfo;
        PercentageInfo percentageInfo;
        LoresrcInfo loreSrcInfo;

        /// <summary>
        /// Each is called with the current type and the new state: Change once when ShowBack flips,
        /// Changing on each animation step and Changed when the animation ends. InitNavEvent
        /// replaces onShowBackChanged.
        /// </summary>
        public UnityAction<int, bool> onShowBackChange;
        public UnityAction<int, bool> onShowBackChanging;
        public UnityAction<int, bool> onShowBackChanged;

        /// <summary>
        /// Base points for one resource type in task mode; ChangePanel scales it by the type's rate
        /// and by the completion share.
        /// </summary>
        public int LorepointScore = 10;
        /// <summary>
        /// In task mode the timer adds one to userTime on each tick; Back sends the total and
        /// disposes the timer.
        /// </summary>
        System.Timers.Timer timer;
        long userTime;
        Dictionary<int, NavTagsItem> dicNavs;

        public SourceView(string name) : base(name)
        {
            DontCache = true;
            dicPanel = new Dictionary<int, ViewPanel>();
        }
        /// <summary>
        /// Sets up the slide animation and reads the task, source, lore and layer info from the
        /// page data. It then configures the page by select mode before loading the nav tags.
        /// </summary>
        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);


            FaceBtn.onClick.AddListener(() =>
            {
                alert.i("FaceBtn", "#00FF00");
            });

            ShowBack.onValueChanged.AddListener(state =>
            {
                if (onShowBackChange != null)
                {
                    onShowBackChange(sourceType, state);
                }

                // Slides the left panel. Opening at step value v sets the left inset to 200·v and
                // moves ShowBack's x from -width/2 toward -210. For width 1920 and v = 0.5, the
                // inset is 100 and x = -105 - 480 = -585. Closing runs the same path backwards.
                RabbitUtility.PlayLerp(value =>
                {
                    float windowwidth = ViewWrapper.GetCurrentSize().x;
                    float left = state ? 200 * value : 200 * (1 - value);
                    float posx = state ? -210 * value + -(windowwidth / 2) * (1 - value) :
                        -210 * (1 - value) + -(windowwidth / 2) * value;
                    ViewPanel.GetComponent<RectTransform>().offsetMin = new Vector2(left, 100);
                    ShowBack.GetComponent<RectTransform>().localPosition = new Vector3(posx, ShowBack.transform.localPosition.y, 0);
                    if (onShowBackChanging != null)
                    {
                        onShowBackChanging(sourceType, state);
                    }
                }, () =>
                {
                    if (onShowBackChanged != null)
                    {
                        onShowBackChanged(sourceType, state);
                    }
                }, 9);



            });


            sourceViewBottom = new SourceView_Bottom(this, Bottom.gameObject, data);

            taskInfo = data.GetData<TaskInfo>();
            sourceInfo = data.GetData<SourceInfo>();
            loreSrcInfo = data.GetData<LoresrcInfo>();
            var layerData = data.GetData<LayerInfo>();

            TitleName = TitleView.ConvertTitleName(layerData);

            // Single mode shows one type only, so the bottom bar and the ShowBack toggle are
            // hidden.
            if (sourceInfo.select == SelectSourceType.Single)
                sourceViewBottom.Hide();
            if (sourceInfo.select == SelectSourceType.NormalLore)
            {



                percentageInfo = data.GetData<PercentageInfo>();

            }
            if (sourceInfo.select == SelectSourceType.TaskLore)
            {
                // Task mode counts time on this page with the loop timer and applies the task type
                // to the rates used for scoring.
                timer = RabbitUtility.LoopTimer(1, a =>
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

            ShowBack.gameObject.SetActive(sourceInfo.select != SelectSourceType.Single);

            InitNav();
            sourceViewBottom.ChangeType(sourceType);
            if (sourceInfo.select != SelectSourceType.Single)
            {
                // Other modes start with the left panel open, which runs the slide animation
                // above.
                ShowBack.isOn = true;
            }
        }

        /// <summary>
        /// In task mode, sends the counted time for this lore to the server, then resets the
        /// counter and stops and disposes the timer; Initialize creates that timer only in task
        /// mode.
        /// </summary>
        public override void Back()
        {
            base.Back();
            if (sourceInfo.select == SelectSourceType.TaskLore)
            {
                Controller.Call<Routes>().SendUserTaskLoreUseTime(UserMger.Ins.User.ID,
                    taskInfo.TaskID, sourceInfo.tid, userTime, (ResultData data) =>
                    {
                        if (data.Success())
                        {
                            Debug.Log("UseTime Send Success");
                        }
                    });
                userTime = 0;
                timer.Enabled = false;
                timer.Stop();
                timer.Dispose();
            }
        }

        /// <summary>
        /// On returning to the page, reloads big data for the current type's panel if that panel
        /// was already created.
        /// </summary>
        protected override void OnShowed()
        {
            base.OnShowed();
            ViewPanel panel = null;

            if (dicPanel.TryGetValue(sourceType, out panel))
            {
                dicPanel[sourceType].LoadBigData();
            }
        }

        void InitNav()
        {
            Controller.Call<Routes>().GetSourceType(datas =>
            {
                InitNavName(datas);
            });
        }

        /// <summary>
        /// Names the tags by position from the server's types and keys them by type id. It then
        /// hides tags by rate and by the lore's own type list, and finally marks finished types.
        /// </summary>
        void InitNavName(SourceType[] datas)
        {
            dicNavs = new Dictionary<int, NavTagsItem>();
            // NavTags.items[i] must exist for every i in datas; tag i is keyed by datas[i].id.
            for (int i = 0; i < datas.Length; i++)
            {
                NavTags.items[i].SetText(datas[i].smallname);
                dicNavs.Add(datas[i].id, NavTags.items[i]);
            }

            //隐藏未配置的界面
            if (percentageInfo != null)
            {
                // A type with no rate configured has its tag hidden.
                foreach (var item in dicNavs)
                {
                    if (!percentageInfo.rateDic.ContainsKey(item.Key))
                    {
                        item.Value.toggle.gameObject.SetActive(false);
                    }
                }
               
            }
            // In normal and task lore modes, a tag whose object is active shows its toggle only
            // when the lore lists that type.
            if (sourceInfo.select == SelectSourceType.NormalLore ||
                sourceInfo.select == SelectSourceType.TaskLore)
            {
                LoreSource lorsrc = data.GetData<LoreSource>();
                foreach (var item in dicNavs)
                {
                    if (item.Value.gameObject.activeSelf)
                    {
                        bool state = lorsrc.GetSourceTypeIDs().Contains(item.Key);
                        if (state)
                        {
                            item.Value.toggle.gameObject.SetActive(true);
                        }
                        else
                        {
                            item.Value.toggle.gameObject.SetActive(false);

                            // In task mode, a type this lore does not have is scored at once as
                            // rate times 10 unless the task is over time, so a rate of 0.2 sends
                            // 2. The type's check image is shown when the call returns.
                            if (sourceInfo.select == SelectSourceType.TaskLore && UserMger.Ins.isLogin)
                            {
                                if (taskInfo.IsOverTime())
                                {
                                    continue;
                                }
                                int uid = UserMger.Ins.User.ID;
                                int tid = taskInfo.TaskID;
                                int loreid = sourceInfo.tid;
                                int sourceid = item.Key;
                                float score = percentageInfo.rateDic[item.Key] * 10;
                                Controller.Call<Routes>().SendUserTaskLoreSourceScore(uid, tid, loreid, sourceid, score, rd =>
                                {
                                    BralaDor.UnityUtility.FindChild<Image>(dicNavs[item.Key].toggle, string.Empty).gameObject.SetActive(true);
                                    Debug.Log("完成 " + item.Key);
                                });
                            }
                        }
                    }
                   
                }
             }

            InitNavEvent();

            // Task mode then shows each tag's check image when the user's finished types for this
            // lore include that type id.
            if (sourceInfo.select == SelectSourceType.TaskLore)
            {
                var simpleid = loreSrcInfo.myloreSrc[sourceInfo.tid];
                foreach (var item in dicNavs)
                {
                    BralaDor.UnityUtility.FindChild<Image>(item.Value.toggle, string.Empty).gameObject.SetActive(simpleid.Contains(item.Key));
                }
            }
        }

        /// <summary>
        /// 初始化导航列表
        /// </summary>
        void InitNavEvent()
        {
            // Each tag change opens or creates that type's panel, updates the bottom bar and
            // closes the left panel. Outside Single mode it also sets onShowBackChanged, so
            // closing the panel while on type 1 reloads its big data.
            NavTags.ForeachChange(item =>
            {
                if (sourceInfo.select != SelectSourceType.Single)
                {
                    onShowBackChanged = (index, state) =>
                    {
                        if (!state)
                        {
                            if (sourceType == 1)
                            {
                                dicPanel[sourceType].LoadBigData();
                            }
                        }
                    };
                }

                LeftPanelSelect(item);
                sourceViewBottom.ChangeType(sourceType);
                ShowBack.isOn = false;
            }, false);

            // In Single mode stid is one-based, so stid 3 selects item 2.
            if (sourceInfo.select == SelectSourceType.Single)
            {
                sourceType = sourceInfo.stid - 1;
            }
            else
            {
                sourceType = NavTags.GetFirstItem().index;
            }
            NavTags.items[sourceType].Select();
        }

        /// <summary>
        /// 设置显示板块
        /// </summary>
        /// <param name="state"></param>
        public void SetShowBack(bool state)
        {
            // Returns early when ShowBack already has the requested state, so Select is called
            // only on a real change.
            if (ShowBack.isOn == state) { return; }
            ShowBack.isOn = state;
            ShowBack.Select();
        }

        /// <summary>导航板块修改</summary>
        public void LeftPanelSelect(NavTagsItem item)
        {
            // Creates each type's panel once and caches it before Created finishes; the callback
            // links the panel to the tag, shows it and loads its normal data. An index with no
            // panel type returns before sourceType changes.
            int index = item.index;
            if (!dicPanel.ContainsKey(index))
            {
                ViewPanel panel = ChangePanel(index);
                if (panel == null)
                {
                    return;
                }
                dicPanel.Add(index, panel);
                panel.Created(Content, () =>
                {
                    item.Panel = panel.rectTransform;
                    item.data = panel;
                    panel.Show();
                    panel.LoadNormalData();
                });
            }
            sourceType = index;

        }

        /// <summary>按类型改变导航</summary>
        public SourcePanel ChangePanel(int index)
        {
            // Only indexes 0, 1 and 5 have panels; any other index returns null, which
            // LeftPanelSelect skips.
            SourcePanel viewPanel = null;
            switch (index)
            {
                case 0:
                    viewPanel = new WordsPanel(this, data);
                    break;
                case 1:

                    viewPanel = new MoviePanel(this, data);
                    break;
                case 5:
                    viewPanel = new AssessPanel(this, data);
                    break;
                default:
                    return viewPanel;
            }
            // In task mode each panel reports completion through GetScore.
            if (sourceInfo.select == SelectSourceType.TaskLore)
            {
                viewPanel.GetScore = (sourceTypeID, percentage) =>
                {
                    Debug.Log(sourceTypeID + " is right");
                    // Points are int(LorepointScore × rate) × percentage, truncated before the
                    // share is applied. Example: 10 × 0.35 = 3.5 becomes 3, and a share of 0.8
                    // gives 2.4.
                    float score = (int)(LorepointScore * percentageInfo.rateDic[sourceTypeID]);
                    score *= percentage;

                    int uid = UserMger.Ins.User.ID;
                    int tid = taskInfo.TaskID;
                    int loreid = sourceInfo.tid;
                    if (taskInfo.IsOverTime())
                    {
                        return;
                    }
                    Controller.Call<Routes>().SendUserTaskLoreSourceScore(uid, tid, loreid, sourceTypeID, score, rd =>
                    {
                        if (rd.Success())
                        {
                            
                            // For type 2, while the movie panel is scaled the congratulation waits
                            // for onMovieScaled; otherwise it shows at once, as for the other
                            // types.
                            if (sourceTypeID==2)
                            {
                                var moviewp = viewPanel as MoviePanel;
                                if (moviewp.isScaled)
                                {
                                    moviewp.onMovieScaled += () =>
                                        {
                                            ModalUtility.Nonmodal(string.Format("恭喜完成该部分资源的学习"));
                                        };
                                }
                                else
                                {
                                    ModalUtility.Nonmodal(string.Format("恭喜完成该部分资源的学习"));
                                }
                            }
                            else
                            {
                                ModalUtility.Nonmodal(string.Format("恭喜完成该部分资源的学习"));
                            }
                            // On success the type's check image is shown, matching the marks set
                            // in InitNavName.
                            BralaDor.UnityUtility.FindChild<Image>(dicNavs[sourceTypeID].toggle, string.Empty).gameObject.SetActive(true);
                        }
                    });
                };
            }
            return viewPanel;
        }
    }


    /// <summary>
    /// Plain data for one user's entry in a task ranking: score, time used, class and lore ids.
    /// </summary>
    public class RankInfo
    {
        public int TaskID;
        public int Uid;
        public string RealName;
        public float TotalScore;
        public long UseTime;
        public string ClassName;
        public int TotalLoreCount;
        public int Cid;
        public int[] LorePointID;
        public int[] NotFinishLore;
    }
    #endregion
}
