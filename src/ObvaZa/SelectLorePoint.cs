/*
 * Second step of building a task. It receives TaskInfo, PercentageInfo and the chosen Layer, and
 * builds a left-hand collapse tree of first- and second-level layers. Turning a second-level
 * toggle on fills the right panel with checkboxes for its lore points. remCheck keeps each lore
 * point's checked state across right-panel rebuilds and starts from an existing task's
 * LorePointIDs. Next writes the checked ids into the task and opens either the article view, when
 * DataSourceID is 2, or the make-task view. Type 2 first fetches topics, and DataSourceID 2 first
 * fetches the ids of lore points that have articles; both are used to filter the list.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BralaDor;
using RabbitSQLite;

namespace ObvaZa
{
    /// <summary>
    /// 课程知识点选择
    /// </summary>
    public class SelectLorePoint : ScrollView, IAutomationField
    {
        [ViewField] Button Next;//按钮
        [ViewField] RabbitScrollRect LeftPanel;//左侧面板
        [ViewField] RabbitScrollRect RightPanel;//右侧面板
        [ViewField] RectTransform Collapse;
        [ViewField] RectTransform NoDataItem;
        public SelectLorePoint(string name) : base(name)
        {
            TitleName = "选择知识点";
            IsGroup = ViewGroup.Task;
            DontCache = true;
        }

        Collapse collItem1;
        Collapse collItem2;
        RectTransform checkItem;
        Layer m_layer;//课程资源
        TaskInfo taskInfo;
        PercentageInfo pi;
        bool is3D;
        /// <summary>
        /// Lore point id mapped to its checked state; every lore point shown gets an entry.
        /// </summary>
        Dictionary<int, bool> remCheck;
        bool isClassTask;
        TopicInfo[] topics;
        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            taskInfo = data.GetData<TaskInfo>();
            // In 3D mode only lore points with type 1 are listed.
            if (taskInfo.TaskType == 5 || taskInfo.TaskType == 7) {
                is3D = true;
            }
            pi = data.GetData<PercentageInfo>();
            this.m_layer = data.GetData<Layer>();
            collItem1 = this.Collapse.FindChild<Collapse>("Item");
            collItem1.gameObject.SetActive(false);
            checkItem = this.RightPanel.content.FindChild<RectTransform>("CheckBox");
            checkItem.gameObject.SetActive(false);
            this.Next.interactable = false;
            this.Next.onClick.AddListener(()=>
            {
                taskInfo.LorePointIDs = this.GetChecks();
		    	// Only the non-article branch attaches lore_article and the layer to the next
		    	// view.
		    	if (taskInfo.DataSourceID == 2){
					Controller.Call<Page>().ToShowLoreArticleView(this, DataModel.CreateDatas(taskInfo));
                }else{
                    taskInfo.diclore_article = lore_article;
					Controller.Call<Page>().ToMakeTask(this, DataModel.CreateDatas(taskInfo, m_layer));
                }
            });
            remCheck = new Dictionary<int, bool>();
            if (taskInfo.IsHaveTask())
            {
                foreach (var item in taskInfo.LorePointIDs)
                {
                    // LorePointIDs must be distinct, because Dictionary.Add throws on a repeated
                    // key.
                    remCheck.Add(item, true);
                }
            }
            this.LoadNormalData();
        }

        protected override void OnShowed()
        {
            base.OnShowed();
        }
        
        /// <summary>
        /// Collects the ids marked true, in the dictionary's enumeration order.
        /// </summary>
        private List<int> GetChecks(){
            List<int> list = new List<int>();
            foreach (var item in remCheck){
                if (item.Value){
                    list.Add(item.Key);
                }
            }
            return list;
        }

        int[] loreArticles;
        Dictionary<int, int> lore_article = new Dictionary<int, int> ();
        public override void LoadNormalData()
        {
            base.LoadNormalData();
            // Call chain: fetch topics when the type is 2, then JudgeType, then optionally the
            // article lore ids, then LoadNormal. This guarantees topics and loreArticles are set
            // before CreateItem filters with them.
            if (taskInfo.TaskType == 2){
                isClassTask = true;
                Controller.Call<Routes>().GetAssessInfos(delegate(TopicInfo[] infos) {
                    this.topics = infos;
                    JudgeType();
                });   
            }else{
                JudgeType();
            }
        }

        public override void Back(){
            base.Back();
        }
        private void JudgeType(){
            if(taskInfo.DataSourceID == 2){
                Controller.Call<Routes>().GetArticleLore(delegate(int[] datas) {
                    this.loreArticles = datas;
                    GetLoreAllInfo();
                    LoadNormal();
                });   
            }else{
                LoadNormal();
            }
        }

        void GetLoreAllInfo(){
        }
        private void LoadNormal(){
            foreach (var item0 in m_layer.lst)
            {
                var item1 = this.Collapse.AddChild(collItem1.gameObject).GetComponent<Collapse>();
                item1.gameObject.SetActive(true);
                item1.FindChild<Text>("toggle/Text").text = item0.name;
                var grid = item1.FindChild<RectTransform>("Items");
                foreach (var item2 in item0.lst)
                {
                    if (is3D){
                        if(Have3DSource(item2.lst))
                            CreateItemContainer(grid, item2);
                    }else{
                        CreateItemContainer(grid, item2);
                    }
                }
                // Each cloned panel's first Items child is the second-level template that
                // CreateItemContainer clones from, so it is destroyed only after all containers
                // are built.
                UnityEngine.Object.DestroyImmediate(grid.GetChild(0).gameObject);
            }
            // Removes the first child of Collapse as the template, so GetChild(0) below is the
            // first generated panel.
            UnityEngine.Object.DestroyImmediate(Collapse.GetChild(0).gameObject);
            var item1_0 = Collapse.GetChild(0);
            // Opens the first panel and switches on its first course, which fires that container's
            // listener and fills the right panel.
            item1_0.FindChild<Toggle>("toggle").isOn = true;
            var grid1_0 = item1_0.FindChild<RectTransform>("Items");
            var grid2_0 = grid1_0.childCount > 0 ? grid1_0.GetChild(0) : null;
            if (grid2_0)
                grid2_0.FindChild<Toggle>("toggle").isOn = true;
        }
        /// <summary>
        /// True when any child layer has type 1.
        /// </summary>
        bool Have3DSource(List<Layer> lst){
            foreach (var item in lst){
                if (item.type == 1) return true;
            }
            return false;
        }

        /// <summary>
        /// Id of the course currently shown on the right; -1 means none. Any toggle event for the
        /// same id, including switching it off, returns early and leaves the panel unchanged.
        /// </summary>
        int index = -1;
        private void CreateItemContainer(Transform Items, Layer layer2)
        {
            var item2 = Items.AddChild(Items.GetChild(0).gameObject).GetComponent<Collapse>();
            item2.gameObject.SetActive(true);
            item2.FindChild<Text>("toggle/Text").text = layer2.name;
            item2.FindChild<Toggle>("toggle").onValueChanged.AddListener((state) =>
            {
                if (index == layer2.id) return;
                index = layer2.id;
                // The right panel is rebuilt from scratch, and remCheck restores each checkbox's
                // state.
                this.RightPanel.content.ClearImmediate();
                if (layer2.lst.Count > 0)
                {
                    //开始排序
                    layer2.lst = layer2.lst.OrderByDescending(x => x.sid).ToList();//排序用的
                }
                foreach (var item3 in layer2.lst)
                {
                    // A negative id ends the whole handler, which also skips the layout rebuild
                    // and the NoDataItem update.
                    if (item3.id < 0) return;
                    if (is3D)
                    {
                        if (item3.type == 1)
                            CreateItem(layer2, item3);
                    }
                    else
                    {
                        CreateItem(layer2, item3);
                    }
                }
                LayoutRebuilder.ForceRebuildLayoutImmediate(RightPanel.content);
                // A content child count of exactly one is treated as having no lore points.
                this.NoDataItem.gameObject.SetActive(RightPanel.content.childCount == 1?true:false);
            });
        }

        private void CreateItem(Layer layer2, Layer layer3)
        {
            // For the article source, lore points whose id is not in loreArticles are skipped.
            if (taskInfo.DataSourceID == 2 && !System.Array.Exists(loreArticles, e => e == layer3.id)) return;
            // For class tasks, lore points with no topic of matching LoreID are skipped.
            if(isClassTask && topics != null){
                var temp = topics.Where(x => x.LoreID == layer3.id);
                if (temp.Count() == 0) return;
            }
            var item3 = RightPanel.content.AddChild(checkItem.gameObject);
            item3.gameObject.SetActive(true);
            item3.FindChild<Text>("Label").text = layer3.name;
            var toggle = item3.GetComponent<Toggle>();
            // Unbought lore points show Pay and cannot be toggled. Play appears only when bought
            // and not in article mode, and Article appears only in article mode.
            var state = SourceSqlDataMger.Instance.IsBuyLorePoint(layer3.id);
            item3.FindFree<Image>("Pay").gameObject.SetActive(!state);
            item3.FindFree<Image>("Play").gameObject.SetActive(state && taskInfo.DataSourceID != 2);
            item3.FindFree<Image>("Article").gameObject.SetActive(taskInfo.DataSourceID == 2);
            item3.FindChild<Button>("Article").onClick.AddListener(()=>{
            });
            toggle.interactable = state;
            // Play opens the source view in LookLore mode for this lore point, carrying its names
            // and ids.
            item3.FindChild<Button>("Play").onClick.AddListener(() =>
            {
                LayerInfo layerInfo = new LayerInfo();
                layerInfo.Name = layer2.name;
                layerInfo.SmallName = layer3.name;
                SourceInfo info = new SourceInfo();
                info.tid = layer3.id;
                info.sid = layer3.sid;
                info.select = SelectSourceType.LookLore;
                Controller.Call<Page>().ToSourceView(this, DataModel.CreateDatas(layerInfo, info, pi, taskInfo));
            });
            // This handler is attached before state is restored, so restoring a true value updates
            // remCheck and enables Next.
            toggle.onValueChanged.AddListener((checkState) =>
            {
                remCheck[layer3.id] = checkState;
                this.Next.interactable = GetChecks().Count > 0;
            });
            // Known ids get their saved state back; new ids are registered as false.
            if (remCheck.ContainsKey(layer3.id))
            {
                
                toggle.isOn = remCheck[layer3.id];
            }
            else
            {
                remCheck.Add(layer3.id, false);
            }
        }
    }
}
