/*
 * Shows a paged, scrolling list of production items fetched from the server. The head tabs switch
 * between a world feed and a personal feed, and the bottom tabs switch between two orderings. The
 * tab handlers and the post-comment callback reset to page 1, clear the list and refetch. A drag
 * that ends at the bottom of the scrollbar requests the next page and appends it to the items
 * already shown. CurrentPanel, OrderBy, currentpage and totalPage are shared state read by every
 * fetch. Each fetch callback refreshes totalPage from the server's total and schedules one
 * CreateItem per returned entry through CoroutineUtility.
 */
using System.Collections;
using System.Linq;
using BralaDor;
using RabbitSQLite;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ObvaZa
{
    public class ProductionShowView : ScrollView, IAutomationField
    {
        [ViewField] NavTags ButtomNavTags;
        [ViewField] NavTags HeadNavTags;
        [ViewField] Button ShowBtn;

        [ViewTreeField("ViewPanel/Viewport")] RectTransform Content;
        [ViewTreeField("ViewPanel")] Scrollbar ScrollbarVertical;

        [ViewTreeField("ButtomNavTags/Item")] Text ButtomLeftText;
        [ViewTreeField("ButtomNavTags/Item (1)")] Text ButtomRightText;

        [ViewField] GameObject NoDataItem;

        /// <summary>
        /// False while the first bottom tab is active and true for the second. In the world feed it
        /// picks the third argument passed to GetMatchdeSign (1 or 2). In the personal feed it
        /// picks between the user's own posts and the followed-users feed.
        /// </summary>
        bool OrderBy = false;
        /// <summary>
        /// False while head tab 0 (world feed) is active, true for head tab 1 (personal feed); the
        /// load-more handler and the post-comment callback branch on it.
        /// </summary>
        bool CurrentPanel = false;

        /// <summary>
        /// Set from each response's total; totalPage is derived from it at ten entries per page and
        /// bounds the load-more handler.
        /// </summary>
        int totalData;
        int totalPage;
        int currentpage;

        /// <summary>
        /// Stays false until head tab 0 has been handled once; until then the bottom tab handler
        /// ignores every change.
        /// </summary>
        bool IsInitial = false;

        public ProductionShowView(string name) : base(name)
        {
            this.TitleName = "出彩毕设";
            this.DontCache = true;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
        }

        public override void Show()
        {
            base.Show();
            this.NavTags();
            this.BindListeners();
        }

        void NavTags()
        {
            // Switching the ordering restarts at page 1, swaps the highlight colors of the two
            // labels and reloads the list for the current head tab. In the world feed both cases
            // call WorldData, which reads OrderBy itself to choose the request.
            this.ButtomNavTags.ForeachChange(item =>
            {
                if (this.IsInitial)
                {
                    switch (item.index)
                    {
                        case 0:
                            this.OrderBy = false;
                            this.currentpage = 1;
                            this.ButtomLeftText.color = Color.white;
                            this.ButtomRightText.color = Color.black;
                            if (this.CurrentPanel)
                            {
                                this.MyData();
                            }
                            else
                            {
                                this.WorldData();
                            }
                            break;
                        case 1:
                            this.OrderBy = true;
                            this.currentpage = 1;
                            this.ButtomLeftText.color = Color.black;
                            this.ButtomRightText.color = Color.white;
                            if (this.CurrentPanel)
                            {
                                this.AttentionData();
                            }
                            else
                            {
                                this.WorldData();
                            }
                            break;
                    }
                }
            }, true);

            // Index 0 shows the world feed and arms IsInitial. Index 1 shows the personal feed and
            // keeps the current OrderBy, so an earlier choice of the second bottom tab opens the
            // followed feed directly. Each case also relabels the two bottom tabs for its feed.
            this.HeadNavTags.ForeachChange(item =>
            {
                switch (item.index)
                {
                    case 0:
                        this.CurrentPanel = false;
                        this.currentpage = 1;
                        this.WorldData();
                        this.IsInitial = true;

                        this.ButtomLeftText.text = "最新";
                        this.ButtomRightText.text = "最热";
                        break;
                    case 1:
                        this.CurrentPanel = true;
                        this.currentpage = 1;
                        if (this.OrderBy)
                        {
                            this.AttentionData();
                        }
                        else
                        {
                            this.MyData();
                        }

                        this.ButtomLeftText.text = "我的动态";
                        this.ButtomRightText.text = "我的关注";

                        break;
                }
            }, true);
        }

        /// <summary>
        /// MyData, WorldData and AttentionData share one pattern: drop the shown items from index 1
        /// on, then fetch currentpage, which every caller sets to 1 beforehand. The childCount
        /// guard skips the clear when Content holds at most one child.
        /// </summary>
        void MyData()
        {
            if (this.Content.childCount > 1)
            {
                this.Content.ClearImmediate(1);
            }
            this.GetLocalData(currentpage);
        }

        void WorldData()
        {
            if (this.Content.childCount > 1)
            {
                this.Content.ClearImmediate(1);
            }
            this.GetAllData(currentpage);
        }

        void AttentionData()
        {
            if (this.Content.childCount > 1)
            {
                this.Content.ClearImmediate(1);
            }
            this.GetAttentionData(this.currentpage);
        }

        void GetAllData(int page)
        {
            if (!this.OrderBy)
            {
                // The first argument is 1 here and 2 in GetLocalData, and the third argument 1
                // matches the first bottom tab. The first three entries of the page are flagged
                // BestNew.
                Controller.Call<Routes>().GetMatchdeSign(1, UserMger.Ins.User.ID, 1, this.currentpage, (datas) =>
                {
                    // An empty first page shows the NoDataItem placeholder and stops. An empty
                    // later page only hides it and leaves the existing items in place.
                    if(this.currentpage==1&& datas.list.Length == 0)
                    {
                        this.NoDataItem.SetActive(true);
                        return;
                    }
                    this.NoDataItem.SetActive(false);
                    this.totalData = datas.total;
                    // Ten entries per page: a total of 23 gives 23 / 10f = 2.3, which rounds up to
                    // 3 pages, and a total of 0 gives 0 pages.
                    this.totalPage = Mathf.CeilToInt(this.totalData / 10f);



                    var infoArray = datas.list.ToArray();
                    for (int i = 0; i < infoArray.Length; i++)
                    {
                        ProducItemInfo info = infoArray[i];
                        // The check is i < 3 with no page test, so every fetched page flags its
                        // own first three entries, not only page 1.
                        info.BestNew = (i < 3 ? true : false);

                        // info is declared inside the loop, so each scheduled closure captures its
                        // own entry rather than the last one.
                        int index = i;
                        CoroutineUtility.CoolStart(
                            () =>
                            {
                                this.CreateItem(infoArray, info);
                            }, 10);
                        
                        // Applay(null, 1) is called once, after the last entry is scheduled. With
                        // an empty list the loop body never runs, so it is not called at all.
                        if (index == infoArray.Length-1)
                        {
                            CoroutineUtility.Applay(null, 1);
                        }
                    }
                });
            }
            else if (this.OrderBy == true)
            {
                // Second bottom tab: the same request with third argument 2, and the first three
                // entries are flagged BestHot instead of BestNew.
                Controller.Call<Routes>().GetMatchdeSign(1, UserMger.Ins.User.ID, 2, this.currentpage, (datas) =>
                {
                    if (this.currentpage == 1 && datas.list.Length == 0)
                    {
                        this.NoDataItem.SetActive(true);
                        return;
                    }
                    this.NoDataItem.SetActive(false);
                    this.totalData = datas.total;
                    this.totalPage = Mathf.CeilToInt(this.totalData / 10f);

                    var infoArray = new ProducItemInfo[]{};
                    infoArray = datas.list.ToArray();
                    for (int i = 0; i < infoArray.Length; i++)
                    {
                        ProducItemInfo info = infoArray[i];
                        info.BestHot = (i < 3 ? true : false);

                        int index = i;
                        CoroutineUtility.CoolStart(
                            () =>
                            {
                                this.CreateItem(infoArray, info);
                            }
                            , 10);

                        if (index == infoArray.Length - 1)
                        {
                            CoroutineUtility.Applay(null, 1);
                        }
                    }
                });
            }
        }

        void GetLocalData(int page)
        {
            // Own posts: the first argument is 2 instead of the world feed's 1, and the third
            // argument is fixed at 1. CoolStart is called here without the 10 argument that the
            // world feed passes.
            Controller.Call<Routes>().GetMatchdeSign(2, UserMger.Ins.User.ID, 1, this.currentpage, (datas) =>
            {
                if (this.currentpage == 1 && datas.list.Length == 0)
                {
                    this.NoDataItem.SetActive(true);
                    return;
                }
                this.NoDataItem.SetActive(false);
                this.totalData = datas.total;
                this.totalPage = Mathf.CeilToInt(this.totalData / 10f);
                var infoArray = new ProducItemInfo[]{};
                infoArray = datas.list.ToArray();

                for (int i = 0; i < infoArray.Length; i++)
                {
                    ProducItemInfo info = infoArray[i];
                    info.BestNew = (i < 3 ? true : false);

                    int index = i;
                    CoroutineUtility.CoolStart(
                        () =>
                        {
                            this.CreateItem(infoArray, info);
                        }
                        );

                    if (index == infoArray.Length - 1)
                    {
                        CoroutineUtility.Applay(null, 1);
                    }
                }
            });
        }

        void GetAttentionData(int page)
        {
            // Followed-users feed. There is no empty-page handling, so NoDataItem keeps whatever
            // state the previous list left, and Applay runs even when the list is empty. Entries
            // are flagged BestNew, although this feed sits under the second bottom tab.
            Controller.Call<Routes>().GetAttentionDynamicData(UserMger.Ins.User.ID,page, (datas) =>
            {
                this.totalData = datas.total;
                this.totalPage = Mathf.CeilToInt(this.totalData / 10f);
                var infoArray = new ProducItemInfo[] { };
                infoArray = datas.list.ToArray();
                for (int i = 0; i < infoArray.Length; i++)
                {
                    ProducItemInfo info = infoArray[i];
                    info.BestNew = (i < 3 ? true : false);

                    int index = i;
                    CoroutineUtility.CoolStart(
                        () =>
                        {
                            this.CreateItem(infoArray, info);
                        }
                        );
                }
                CoroutineUtility.Applay(null, 1);
            });
        }

        /// <summary>
        /// On page 1 this recomputes BestNew or BestHot from the active bottom tab index before
        /// building the item; on later pages the flags are left as received. The item wraps the
        /// entry in a DataModel and is attached under Content.
        /// </summary>
        void CreateItem(ProducItemInfo[] infoArray,int i)
        {
            switch (ButtomNavTags.ActiveItem().index)
            {
                case 0:
                    if (this.currentpage == 1)
                    {
                        infoArray[i].BestNew = (i < 3 ? true : false);
                    }
                    break;
                case 1:
                    if (this.currentpage == 1)
                    {
                        infoArray[i].BestHot = (i < 3 ? true : false);
                    }
                    break;
            }

            ProducItem pro = new ProducItem(DataModel.CreateDatas(infoArray[i]), this);
            pro.Created(Content, pro.Show);
        }

        /// <summary>
        /// Every fetch callback uses this overload. It builds a ProducItem from the already flagged
        /// entry and attaches it to Content, showing it once creation completes. The switch on the
        /// active bottom tab leaves the entry unchanged.
        /// </summary>
        void CreateItem(ProducItemInfo[] infoArray, ProducItemInfo info)
        {
            switch (ButtomNavTags.ActiveItem().index)
            {
                case 0:
                    break;
                case 1:
                    break;
            }

            ProducItem pro = new ProducItem(DataModel.CreateDatas(info), this);
            pro.Created(Content, pro.Show);
        }

        /// <summary>
        /// Coroutine form of the index-based CreateItem. The OrderBy byte 0 or 1 chooses the flag
        /// the way the bottom tab index does. Yielding null after each item spreads creation over
        /// frames, one item per frame.
        /// </summary>
        IEnumerator AsyInitProducItem(ProducItemInfo[] infoArray, byte OrderBy)
        {
            for (int i = 0; i < infoArray.Length; i++)
            {
                switch (OrderBy)
                {
                    case 0:
                        if (this.currentpage == 1)
                        {
                            infoArray[i].BestNew = (i < 3 ? true : false);
                        }
                        break;
                    case 1:
                        if (this.currentpage == 1)
                        {
                            infoArray[i].BestHot = (i < 3 ? true : false);
                        }
                        break;
                }

                ProducItem pro = new ProducItem(DataModel.CreateDatas(infoArray[i]), this);
                pro.Created(Content, pro.Show);
                yield return null;
            }
        }

        void BindListeners()
        {
            // Opens the add-comment view; when its action fires, the list currently shown is
            // reloaded from page 1 by the same rules the tabs use.
            ShowBtn.onClick.AddListener(() =>
            {
                AddCommentView view =  Controller.Call<Page>().ToAddCommentView(this);
                view.action += () =>
                {
                    if (this.CurrentPanel)
                    {
                        if (this.OrderBy == false)
                        {
                            this.currentpage = 1;
                            this.MyData();
                        }
                        else if (this.OrderBy == true)
                        {
                            this.currentpage = 1;
                            this.AttentionData();
                        }
                    }
                    else
                    {
                        this.currentpage = 1;
                        this.WorldData();
                    }
                };
            });

            // On a vertical Scrollbar, a value of 0 means the content is scrolled to the bottom.
            // The next page is then fetched and appended without clearing, but only while
            // currentpage stays within totalPage.
            this.Content.gameObject.UIListener().onEndDrag.AddListener(eventdata =>
            {
                if (this.ScrollbarVertical.value == 0f)
                {
                    this.currentpage++;
                    Debug.LogError("获取下一页数据,更新当前页数:" + this.currentpage);
                    if (CurrentPanel == true && this.currentpage <= this.totalPage)
                    {
                        if (this.OrderBy == false)
                        {
                            this.GetLocalData(this.currentpage);
                        }
                        else if (this.OrderBy == true)
                        {
                            this.GetAttentionData(this.currentpage);
                        }
                    }
                    else if (CurrentPanel == false && this.currentpage <= this.totalPage)
                    {
                        this.GetAllData(this.currentpage);
                    }
                    this.SetPage(this.currentpage);
                }
            });

        }

        /// <summary>
        /// Keeps currentpage within 1..totalPage so drags past the last page do not keep advancing
        /// it. For example, with totalPage 3 and currentpage 3, a drag raises it to 4, no fetch
        /// runs, and this sets it back to 3.
        /// </summary>
        void SetPage(int page)
        {
            this.currentpage = Mathf.Clamp(this.currentpage, 1, totalPage);
        }
    }
}
