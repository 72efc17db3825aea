/*
 * Lists match articles in a scroll view, fetched page by page, under two head tabs (all users' or
 * the user's own) and two bottom tabs. The shared fields OrderBy, CurrentPanel, Blockid,
 * Provinceid and currentpage decide which query runs. The WorldData, LocalData and AttentionData
 * wrappers clear Body and load the current page, while the end-drag handler appends the next page.
 * Each response updates totalPage and starts a coroutine that builds one MajorShowItem per frame.
 * A title dropdown opens a filter panel whose block toggles come from GetMatchArticleBlock.
 * Confirming the filter resets to page 1 and reloads.
 */
using BralaDor;
using RabbitSQLite;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ObvaZa
{
    public class MajorShowView : ScrollView, IAutomationField
    {
        [ViewField]
        NavTags ButtomNavTags;
        [ViewField]
        NavTags HeadNavTags;

        [ViewTreeField("ButtomNavTags/Item")]
        Text ButtomLeftText;
        [ViewTreeField("ButtomNavTags/Item (1)")]
        Text ButtomRightText;

        [ViewTreeField("ViewPanel/Viewport/Content")]
        RectTransform Body;
        [ViewTreeField("ViewPanel")]
        Scrollbar ScrollbarVertical;

        [ViewField]
        RectTransform SelectPanel;
        [ViewTreeField("SelectPanel/Select/Btns")]
        Button SureBtn;
        [ViewTreeField("SelectPanel/Select/Btns")]
        Button CancleBtn;


        [ViewTreeField("SelectPanel/Select/Block")]
        NavTags BlockNavtags;
        [ViewTreeField("SelectPanel/Select/Area")]
        NavTags AreaNavTags;

        /// <summary>
        /// Sort flag: false picks "new" on the world tab and "my" on the personal tab; true picks
        /// "hot" and "mycare".
        /// </summary>
        bool OrderBy;
        /// <summary>
        /// False while the first head tab (all users) is active, true for the second head tab (the
        /// user's own articles).
        /// </summary>
        bool CurrentPanel;
        public UnityAction SendDynamicInfo;
        /// <summary>
        /// Province filter sent with every query; it defaults to 1 and is reset to 1 when no area
        /// toggle is selected.
        /// </summary>
        int Provinceid = 1;
        /// <summary>
        /// totalData and totalPage are overwritten by each response, so they always describe the
        /// most recent query.
        /// </summary>
        int totalData;
        int totalPage;
        int currentpage;
        /// <summary>
        /// Stays false until head tab 0 has been handled once, so the bottom tabs do nothing before
        /// that.
        /// </summary>
        bool IsInitial;

        Toggle[] BlockToggles, Areatoggles;
        ArticleBlockInfo[] BlockInfos;

        /// <summary>
        /// Block filter; it is 0 until the filter panel is confirmed with a block toggle on.
        /// </summary>
        int Blockid;
        public MajorShowView(string name) : base(name)
        {
            TitleName = "以讲促学";

            DontCache = true;
        }
        /// <summary>
        /// NavTags must run before BindListeners and CreatePlus; each registers its own handlers on
        /// controls bound by base.Initialize.
        /// </summary>
        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            NavTags();
            BindListeners();
            CreatePlus();
        }
        protected override void OnShowed()
        {
            // Block toggles are requested on every show, not only in Initialize.
            LoadBlock();
        }
        #region 导航标签
        void NavTags()
        {
            // Bottom tabs change only the sort order and restart at page 1; the head tab in
            // CurrentPanel decides which query the new order feeds.
            ButtomNavTags.ForeachChange(item =>
            {
                if (IsInitial)
                {
                    switch (item.index)
                    {
                        case 0:
                            OrderBy = false;
                            currentpage = 1;


                            ButtomLeftText.color = Color.white;
                            ButtomRightText.color = Color.black;

                            if (CurrentPanel)
                            {
                                LocalData();
                            }
                            else
                            {
                                // On the world tab both bottom tabs call WorldData, and
                                // GetWorldData reads OrderBy to choose "new" or "hot".
                                WorldData();
                            }
                            break;

                        case 1:
                            OrderBy = true;
                            currentpage = 1;

                            ButtomLeftText.color = Color.black;
                            ButtomRightText.color = Color.white;

                            if (CurrentPanel)
                            {
                                AttentionData();
                            }
                            else
                            {
                                WorldData();
                            }

                            break;
                    }
                }

            }, true);
            HeadNavTags.ForeachChange(item =>
            {
                switch (item.index)
                {
                    case 0:
                        CurrentPanel = false;
                        currentpage = 1;

                        WorldData();
                        // Only this branch enables the bottom tabs.
                        IsInitial = true;

                        ButtomLeftText.text = "最新";
                        ButtomRightText.text = "最热";
                        break;

                    case 1:
                        CurrentPanel = true;
                        currentpage = 1;

                        // The personal tab keeps whatever sort order the bottom tabs last set, so
                        // switching head tabs does not reset it.
                        if(OrderBy==false)
                        {
                            LocalData();
                        }
                        else if(OrderBy==true)
                        {
                            AttentionData();
                        }

                        ButtomLeftText.text = "我的动态";
                        ButtomRightText.text = "我的关注";
                        break;
                }
            }, true);
        }
        /// <summary>
        /// Clears the shown items before loading, so the list restarts from currentpage rather than
        /// appending.
        /// </summary>
        void WorldData()
        {
            if (Body.childCount > 0)
            {
                UnityUtility.ClearImmediate(Body.transform);
            }

            GetWorldData(Blockid, Provinceid, currentpage);
        }
        void LocalData()
        {
            if (Body.childCount > 0)
            {
                UnityUtility.ClearImmediate(Body.transform);
            }

            GetLoaclData(Blockid, Provinceid, currentpage);
        }
        void AttentionData()
        {
            if (Body.childCount > 0)
            {
                UnityUtility.ClearImmediate(Body.transform);
            }

            GetAttention(Blockid, Provinceid, currentpage);
        }
        #endregion 导航标签
        #region 载入数据
        /// <summary>
        /// Loads one world page with the "new" or "hot" list, based on OrderBy, and renders it
        /// without clearing Body.
        /// </summary>
        void GetWorldData(int blockid, int province, int page)
        {
            if (OrderBy == false)
            {
                Controller.Call<Routes>().GetMatchArticle(UserMger.Ins.User.ID, "new", page, (MatchArticleInfos datas) =>
                {
                    totalData = datas.total;
                    // Ten items per page; for example, total 23 gives CeilToInt(2.3) = 3 pages.
                    totalPage = Mathf.CeilToInt((float)totalData / 10);

                    MatchArticleInfo[] infoArray = datas.list;

                    RabbitUtility.RunTime.StartCoroutine(
                        AsyInitMajorShowItem(
                            infoArray,
                            0
                        ));
                }, blockid, province);
            }
            else if (OrderBy == true)
            {
                Controller.Call<Routes>().GetMatchArticle(UserMger.Ins.User.ID, "hot", page, (MatchArticleInfos datas) =>
                {
                    totalData = datas.total;
                    totalPage = Mathf.CeilToInt((float)totalData / 10);

                    MatchArticleInfo[] infoArray = datas.list;

                    RabbitUtility.RunTime.StartCoroutine(
                        AsyInitMajorShowItem(
                            infoArray,
                            1
                        ));
                }, blockid, province);
            }
        }
        void GetLoaclData(int blockid, int province, int page)
        {
            Controller.Call<Routes>().GetMatchArticle(UserMger.Ins.User.ID, "my", page, (MatchArticleInfos datas) =>
            {
                totalData = datas.total;
                totalPage = Mathf.CeilToInt((float)totalData / 10);

                MatchArticleInfo[] infoArray = datas.list;

                RabbitUtility.RunTime.StartCoroutine(
                    AsyInitMajorShowItem(
                        infoArray,
                        0
                    ));
            }, blockid, province);
        }
        void GetAttention(int blockid, int province, int page)
        {
            Controller.Call<Routes>().GetMatchArticle(UserMger.Ins.User.ID, "mycare", page, (MatchArticleInfos datas) =>
            {
                totalData = datas.total;
                totalPage = Mathf.CeilToInt((float)totalData / 10);

                MatchArticleInfo[] infoArray = datas.list;

                RabbitUtility.RunTime.StartCoroutine(
                    AsyInitMajorShowItem(
                        infoArray,
                        0
                    ));
            }, blockid, province);
        }
        #endregion 载入数据

        #region 数据绑定
        void BindListeners()
        {
            // Paging is driven by the end of a drag on the view.
            this.gameObject.UIListener()
                .onEndDrag.AddListener(eventdata =>
                {
                    // The next page is fetched only when the drag ends with the vertical scrollbar
                    // at value 0, which is the bottom end for a standard vertical scrollbar.
                    if (ScrollbarVertical.value == 0)
                    {
                        currentpage += 1;

                        // The page number is bumped before the range check. Example: with
                        // totalPage 3 and currentpage 3, it becomes 4, nothing loads, and SetPage
                        // clamps it back to 3.
                        if (CurrentPanel && currentpage <= totalPage)
                        {
                            if(OrderBy==false)
                            {
                                // These calls skip the clearing wrappers, so the new page is
                                // appended below the items already shown.
                                GetLoaclData(Blockid, Provinceid, currentpage);
                            }
                            else if(OrderBy==true)
                            {
                                GetAttention(Blockid, Provinceid, currentpage);
                            }
                        }
                        else if (!CurrentPanel && currentpage <= totalPage)
                        {
                            GetWorldData(Blockid, Provinceid, currentpage);
                        }

                        SetPage(currentpage);

                    }
                });
            // Confirming the filter reads both toggle groups, then reloads page 1 of whichever tab
            // and order is active.
            SureBtn.onClick.AddListener(() =>
            {
                SelectPanel.gameObject.SetActive(false);

                SetBlockId();
                SetProvinceId();
                currentpage = 1;

                if (CurrentPanel)
                {
                    if(OrderBy==false)
                    {
                        LocalData();
                    }
                    else if(OrderBy==true)
                    {
                        AttentionData();
                    }
                    
                }
                else if (!CurrentPanel)
                {
                    WorldData();
                }

            });
            CancleBtn.onClick.AddListener(() =>
            {
                SelectPanel.gameObject.SetActive(false);
            });
        }
        /// <summary>
        /// An area toggle at index i maps to province i + 1; for example, the third toggle (index
        /// 2) gives 3.
        /// </summary>
        void SetProvinceId()
        {
            int id = GetSelectIndex(Areatoggles);
            if (id > -1)
            {
                Provinceid = id + 1;
            }
            else
            {
                Provinceid = 1;
            }
        }
        /// <summary>
        /// This relies on the toggles sitting in the same order as BlockInfos, which holds because
        /// LoadBlock adds one toggle per entry in array order.
        /// </summary>
        void SetBlockId()
        {

            int id = GetSelectIndex(BlockToggles);
            if (id > -1)
            {
                Blockid = BlockInfos[id].ID;
            }
            else
            {
                Blockid = 0;
            }
        }

        #endregion 数据绑定

        #region 功能
        /// <summary>
        /// Adds one toggle per block under BlockNavtags, labelled with the first character of the
        /// block name and joined to that object's ToggleGroup so only one block can be on.
        /// </summary>
        void LoadBlock()
        {
            Controller.Call<Routes>().GetMatchArticleBlock((ArticleBlockInfo[] data) =>
            {
                BlockInfos = data;
                for (int i = 0; i < BlockInfos.Length; i++)
                {

                    GameObject prefab = Resources.Load("ViewItem/NormalItem/BlockToggle") as GameObject;
                    GameObject go = RabbitUtility.AddChild(BlockNavtags.transform, prefab);
                    go.transform.GetChild(0).GetComponent<Text>().text = BlockInfos[i].Name[0].ToString();

                    go.GetComponent<Toggle>().group = BlockNavtags.GetComponent<ToggleGroup>();
                }
            });
        }

        /// <summary>
        /// Returns the index of the first toggle that is on, or -1 when none is on.
        /// </summary>
        int GetSelectIndex(Toggle[] toggles)
        {
            for (int i = 0; i < toggles.Length; i++)
            {
                if (toggles[i].isOn)
                {
                    return i;
                }
            }

            return -1;
        }
        void SetPage(int page)
        {
            // Clamps the currentpage field into 1..totalPage after each paging attempt.
            currentpage = (int)Mathf.Clamp((float)currentpage, 1, totalPage);
        }

        /// <summary>
        /// The OrderBy parameter shadows the field. Here 0 sets BestNew and 1 sets BestHot, and
        /// only while the currentpage field is 1; items on later pages keep the default false.
        /// </summary>
        IEnumerator AsyInitMajorShowItem(MatchArticleInfo[] infoArray, byte OrderBy)
        {
            for (int i = 0; i < infoArray.Length; i++)
            {
                switch (OrderBy)
                {
                    case 0:

                        // For example, a first page of 10 items gets true on items 0–2 and false
                        // on items 3–9.
                        if (currentpage == 1)
                            infoArray[i].BestNew = i < 3 ? true : false;

                        break;
                    case 1:
                        if (currentpage == 1)
                            infoArray[i].BestHot = i < 3 ? true : false;

                        break;
                }

                MajorShowItem item = new MajorShowItem(DataModel.CreateDatas(infoArray[i]), this);
                item.Created(Body, item.Show);

                // Yielding after each item spreads item creation over several frames, one item per
                // frame.
                yield return null;
            }
        }

        void CreatePlus()
        {
            // The dropdown is set up inside customAction, so it is built whenever the base view
            // invokes that action.
            customAction += view =>
            {
                // Select is captured per invocation, so the toggle arrays are collected only on
                // the first open from this dropdown.
                byte Select = 0;
                GameObject DropdownBtn = ViewWrapper.Title.SetCustom(TitleCustom.Right, "ViewItem/NormalItem/Plus");

                RabbitDropdown dropdown = DropdownBtn.GetComponent<RabbitDropdown>();

                dropdown.options.Add(new Dropdown.OptionData("筛选"));

                dropdown.onDropDown.AddListener(go =>
                {
                    Vector2 size = go.GetComponent<RectTransform>().sizeDelta;
                    // Each dropped-down list is made 15 units taller than its prefab size.
                    go.GetComponent<RectTransform>().sizeDelta = new Vector2(size.x, size.y + 15);
                });

                dropdown.onValueChanged.AddListener(index =>
                {
                    switch (index)
                    {
                        case 0:
                            SelectPanel.gameObject.SetActive(true);

                            if (Select == 0)
                            {
                                // SureBtn reads these arrays, so the panel must be opened here at
                                // least once before it is confirmed.
                                BlockToggles = BlockNavtags.GetComponentsInChildren<Toggle>();
                                Areatoggles = AreaNavTags.GetComponentsInChildren<Toggle>();

                                Select = 1;
                            }

                            break;
                    }
                });
            };
        }
        #endregion 功能
        protected override void OnDisable()
        {
            base.OnDisable();
        }
    }
}
