/*
 * Lets the user tick knowledge points in a three-level tree and returns the ticked IDs. The first
 * two levels come from the Layer passed in and are built as nested Collapse rows in the left
 * panel. Opening a second-level row lists its third-level points as toggles in the right panel,
 * each showing how many questions carry that LoreID. Toggle states live in remCheck, keyed by
 * point ID; it is seeded from the task's LorePointIDs and kept while switching rows. Next writes
 * the ticked IDs to taskInfo.LorePointIDs, hands them to callback if set, and goes back.
 */
using UnityEngine.UI;
using BralaDor;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace ObvaZa
{
    /// <summary>
    /// Carries an earlier selection into the page. Only selectedLorePoints is read here, as a
    /// fallback when remCheck has no entry for a point.
    /// </summary>
    public class SelectedInfos : RabbitSQLite.SQLObject
    {
        //选择的知识点ID
        public List<int> selectedLorePoints = new List<int>();
        //选择的题目
        public List<TopicInfo> selectedTopics = new List<TopicInfo>();
    }

    public class ExaminationSelectLorePoint : ScrollView, IAutomationField
    {
        #region ui
        [ViewField]
        Button Next;
        [ViewField]
        RabbitScrollRect LeftPanel;
        [ViewField]
        RabbitScrollRect RightPanel;
        [ViewField]
        RectTransform Collapse;
        [ViewField]
        Toggle ShowBack;
        #endregion
        Collapse collItem1;//一级展开栏
        Collapse collItem2;//二级展开栏
        RectTransform checkItem;//三级选择框

        /// <summary>
        /// Root of the tree: lst holds first-level layers, and each holds second-level layers whose
        /// lst lists the selectable third-level points.
        /// </summary>
        Layer m_layer;
        /// <summary>
        /// 任务信息
        /// </summary>
        TaskInfo taskInfo;
        /// <summary>
        /// 题型信息
        /// </summary>
        PercentageInfo pi;
        /// <summary>
        /// 父物体
        /// </summary>
        Transform firstParent;
        /// <summary>
        /// 第一个折叠框
        /// </summary>
        Transform first;
        /// <summary>
        /// 传递知识点List的回调
        /// </summary>
        public UnityAction<List<int>> callback;
        /// <summary>
        /// 已经被选择的传入时为null
        /// </summary>
        public SelectedInfos selectedInfo;
        //给所有的Toggle进行记录
        Dictionary<int, bool> remCheck;
        //当前层知识点下标
        int index = -1;
        public ExaminationSelectLorePoint(string name) : base(name)
        {
            TitleName = "选择知识点";
            IsGroup = ViewGroup.Task;
            DontCache = true;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            taskInfo = data.GetData<TaskInfo>();
            pi = data.GetData<PercentageInfo>();

            m_layer = data.GetData<Layer>();

            // The toggle handler in LoadNormalData reads selectedLorePoints from this whenever
            // remCheck has no entry for a point.
            selectedInfo = data.GetData<SelectedInfos>();

            //一级展开栏
            collItem1 = Collapse.FindChild<Collapse>("Item");
            //隐藏Item
            collItem1.gameObject.SetActive(false);
            //获取checkItem
            checkItem = RightPanel.content.FindChild<RectTransform>("CheckBox");
            //右边的简略拖动框隐藏起来
            checkItem.gameObject.SetActive(false);
            //最开始不可点击下一步
            Next.interactable = false;
            //下一步事件绑定
            Next.onClick.AddListener(() =>
            {
                // GetChecks builds a new list on each call, so the task and the callback get
                // separate lists with the same IDs.
                taskInfo.LorePointIDs = GetChecks();
                if (callback != null)
                {
                    callback(GetChecks());
                }
                //返回
                ViewWrapper.Title.BackClick();
            });
            // Entries are only set true or false, never removed. Unticking a point keeps its key
            // with false, and GetChecks filters it out.
            remCheck = new Dictionary<int, bool>();
            //判断有没有任务
            if (taskInfo.IsHaveTask())
            {
                // Dictionary.Add throws on a repeated key, so LorePointIDs must not hold
                // duplicates.
                foreach (int ids in taskInfo.LorePointIDs)
                {
                    remCheck.Add(ids, true);
                }
            }
            //第一次加载时获取知识点题目全集
            SourceSqlDataMger.Instance.Get(delegate (LayerTree[] layertree)
            {
                // Childless second-level layers are filled from the flat LayerTree rows whose id2
                // matches and whose sid is positive. Third-level lists are read only when a
                // second-level toggle fires, so this can finish after LoadNormalData has built the
                // rows.
                foreach (Layer Layer1 in m_layer.lst)
                {
                    foreach (Layer Layer2 in Layer1.lst)
                    {
                        if (Layer2.lst.Count == 0)
                        {
                            var lt = layertree.Where(x => x.id2 == Layer2.id && x.sid > 0);
                            foreach (LayerTree item in lt)
                            {
                                Layer _layer = new Layer();
                                _layer.id = item.id3;
                                _layer.name = item.name3;
                                if (!Layer2.lst.Contains(_layer))
                                {
                                    Layer2.lst.Add(_layer);
                                }
                            }
                        }
                    }
                }
                
            });
            LoadNormalData();
            //显示或隐藏左侧面板
            ShowBack.onValueChanged.AddListener(state =>
            {
                // Hiding scales the left panel to zero rather than deactivating it. It also moves
                // the right panel's left edge from 200 to 0 to fill the space.
                if (!state)
                {
                    LeftPanel.GetComponent<RectTransform>().localScale = Vector3.zero;
                    RightPanel.GetComponent<RectTransform>().offsetMin = new Vector2(0f, 0f);
                }
                else
                {
                    LeftPanel.GetComponent<RectTransform>().localScale = Vector3.one;
                    RightPanel.GetComponent<RectTransform>().offsetMin = new Vector2(200f, 0f);
                }
            });
        }

        protected override void OnShowed()
        {
            base.OnShowed();
        }
        /// <summary>
        /// 获得选择的知识点ID列表
        /// </summary>
        List<int> GetChecks()
        {
            List<int> checks = new List<int>();
            foreach (var item in remCheck)
            {
                if (item.Value)
                {
                    checks.Add(item.Key);
                }
            }
            return checks;
        }

        //用于加载简略拖动信息
        public override void LoadNormalData()
        {
            base.LoadNormalData();
            Controller.Call<Routes>().GetAssessInfos(delegate (TopicInfo[] topics)
            {
                foreach (Layer item in m_layer.lst)
                {
                    Collapse collapse1 = Collapse.AddChild<Collapse>(collItem1.gameObject);
                    collapse1.gameObject.SetActive(true);
                    collapse1.FindChild<Text>("toggle/Text").text = item.name;
                    Transform cParent = collapse1.FindChild<RectTransform>("Items");
                    foreach (Layer layer2 in item.lst)
                    {
                        //创建二级展开栏
                        Collapse collapse2 = cParent.AddChild<Collapse>(cParent.GetChild(0).gameObject);
                        collapse2.gameObject.SetActive(true);
                        collapse2.FindChild<Text>("toggle/Text").text = layer2.name;
                        collapse2.FindChild<Toggle>("toggle").onValueChanged.AddListener((state =>
                        {
                            //同一知识点二次下载问题
                            if (index == layer2.id)
                            {
                                return;
                            }
                            index = layer2.id;
                            RightPanel.content.ClearImmediate(false);
                            if (layer2.lst.Count > 0)
                            {
                                // Points are listed by sid, highest first.
                                layer2.lst = layer2.lst.OrderByDescending(x => x.sid).ToList();
                            }
                            foreach (Layer layer3 in layer2.lst)
                            {
                                //遇到无效的知识点时停止
                                if (layer3.id < 0)
                                {
                                    return;
                                }
                                GameObject go = RightPanel.content.AddChild(checkItem.gameObject);
                                go.gameObject.SetActive(true);
                                go.FindChild<Text>("Label").text = layer3.name;
                                //查询出Toggle
                                Toggle tgl = go.GetComponent<Toggle>();
                                // A positive sid marks a paid point: the Pay icon shows and the
                                // user cannot change the toggle.
                                bool isCharge = layer3.sid > 0;
                                go.FindFree<Image>("Pay").gameObject.SetActive(isCharge);
                                go.FindFree<Image>("Play").gameObject.SetActive(false);
                                // The count of questions whose LoreID is this point; for example,
                                // four matches show "4题".
                                go.FindFree<Text>("Text").text = topics.Where(x => x.LoreID == layer3.id).Count().ToString() + "题";
                                tgl.interactable = !isCharge;
                                go.FindChild<Button>("Label/Play").onClick.AddListener(() =>
                                {
                                    //更改知识点说明
                                    LayerInfo lif = new LayerInfo();
                                    lif.Name = layer2.name;
                                    lif.SmallName = layer3.name;

                                    //配置界面资源
                                    SourceInfo si = new SourceInfo();
                                    si.tid = layer3.id;
                                    si.select = SelectSourceType.LookLore;
                                    Controller.Call<Page>().ToSourceView(this, DataModel.CreateDatas(lif, si, pi, taskInfo));
                                });
                                // The listener is added before the state is restored below. If the
                                // restored isOn differs from the current value, it fires, records
                                // the point and can enable Next.
                                tgl.onValueChanged.AddListener((checkState =>
                                {
                                    remCheck[layer3.id] = checkState;
                                    Next.interactable = GetChecks().Count > 0;
                                }));

                                //对已经进行的知识点题目选择进行设置
                                bool remembered;
                                // A state in remCheck wins over selectedInfo; a point found in
                                // neither keeps the toggle's current state.
                                if (remCheck.TryGetValue(layer3.id, out remembered))
                                {
                                    tgl.isOn = remembered;
                                }
                                else if (selectedInfo.selectedLorePoints != null && selectedInfo.selectedLorePoints.Count != 0)
                                {
                                    if (selectedInfo.selectedLorePoints.Contains(layer3.id))
                                    {
                                        tgl.isOn = true;
                                    }
                                    else
                                    {
                                        tgl.isOn = false;
                                    }
                                }
                            }
                            //强制刷新布局
                            LayoutRebuilder.ForceRebuildLayoutImmediate(RightPanel.content);
                        }));
                    }
                    //移除原框
                    Object.DestroyImmediate(cParent.GetChild(0).gameObject);
                }
                //移除Item
                Object.DestroyImmediate(Collapse.GetChild(0).gameObject);
                // DestroyImmediate has already removed the hidden rows, so child 0 is now the
                // first real first-level row. Switching it and its first second-level row on fills
                // the right panel when the page opens.
                Collapse.GetChild(0).FindChild<Toggle>("toggle").isOn = true;
                Transform cc = Collapse.GetChild(0).FindChild<RectTransform>("Items");
                Transform cct = cc.GetChild(0);
                //展开
                if (cct)
                {
                    cct.FindChild<Toggle>("toggle").isOn = true;
                }
            });
        }
    }
}
