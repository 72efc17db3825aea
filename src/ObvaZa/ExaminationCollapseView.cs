/*
 * Builds a course-selection list of collapsible groups and returns the checked entries to a
 * caller. When shown, it loads LayerTree rows and groups their id1 values under id0 values up to
 * 5. SetItems then creates one group per id0 from the template taken in Initialize, each with
 * toggleable child nodes showing knowledge-point and question counts from ExTypeInfo. Checked
 * nodes collect in LayerTreeLst; the confirm button sets IsButtonClick and goes back, and OnBacked
 * then clears the content and passes the list to callback. A second SetItems overload builds a
 * searchable tree from a Layer object instead.
 */
using System.Collections.Generic;
using System.Linq;
using BralaDor;
using RabbitSQLite;
using UnityEngine;
using UnityEngine.UI;
namespace ObvaZa
{
    public class ExaminationCollapseView : ScrollView, IAutomationField
    {
        [ViewField] RectTransform Selects;
        [ViewField] RectTransform Filter;
        [ViewField] RectTransform SourcePanel;
        [ViewField]Collapse SourceCollapse;
        [ViewField] SearchInputField SourceSearch;
        GameObject SourceItem;
        GameObject NodeItem;
        private System.Collections.Generic.Dictionary<string, SourceNodeItem> sourceitem;

        /// <summary>
        /// Maps each id0 to its distinct id1 values; it is filled in OnShowed and is not cleared
        /// anywhere in this class.
        /// </summary>
        Dictionary<int, HashSet<int>> dicTree = new Dictionary<int, HashSet<int>>();
        /// <summary>
        /// Rows whose node toggles are switched on, in the order they were switched on; this list
        /// is handed to callback on confirm.
        /// </summary>
        List<LayerTree> LayerTreeLst = new List<LayerTree>();

        public UnityEngine.Events.UnityAction<List<LayerTree>> callback;

        /// <summary>
        /// Every LayerTree row from the last load; SetItems queries it for names and for the rows
        /// under each id0/id1 pair.
        /// </summary>
        LayerTree[] Layer;

        /// <summary>
        /// Supplies dicTopic, the questions for each id0, and SelectedID1, the rows whose nodes
        /// start checked.
        /// </summary>
        ExTypeInfo ei;


        public ExaminationCollapseView(string name) : base(name)
        {
            TitleName = "选择课程";
            DontCache = true;
            IsGroup = ViewGroup.Task;
        }
        GameObject button;
        /// <summary>
        /// Set only by the confirm button, so leaving the view any other way does not invoke
        /// callback.
        /// </summary>
        bool IsButtonClick=false;
        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            Layer layer = data.GetData<Layer>();
            ei = data.GetData<ExTypeInfo>();
            // Child 0 of the content is the group template and child 1 is the confirm button; both
            // are cloned later, and the group template holds the node template under Items.
            SourceItem = SourceCollapse.content.GetChild(0).gameObject;
            SourceItem.SetActive(false);
            NodeItem = SourceItem.FindChild<RectTransform>("Items").GetChild(0).gameObject;
            NodeItem.SetActive(false);
            button = SourceCollapse.content.GetChild(1).gameObject;

            sourceitem = new Dictionary<string, SourceNodeItem>();
            // A search selection looks up the node registered under that name by the Layer
            // overload of SetItems and clicks it.
            SourceSearch.onItemSelect.AddListener((value) => {
                sourceitem[value].Click();
            });
            sourceitem.Clear();
        }
        protected override void OnShowed()
        {
            base.OnShowed();
            Layer layer = data.GetData<Layer>();//所有课程
            SourceSqlDataMger.Instance.Get<LayerTree>((datas) => {
                Layer = datas;

                foreach (var item in datas)
                {
                    // Groups with an id0 above 5 are skipped entirely.
                    if (item.id0 <= 5)
                    {
                        //只创建5个任务
                        if (dicTree.ContainsKey(item.id0))
                        {
                            dicTree[item.id0].Add(item.id1);
                        }
                        else
                        {
                            dicTree.Add(item.id0, new HashSet<int>());
                            dicTree[item.id0].Add(item.id1);
                        }
                    }
                }

            });

            // Reads dicTree and Layer, which are filled by the callback above.
            SetItems(dicTree);
        }


        protected override void OnBacked()
        {
            base.OnBacked();
            BralaDor.UnityUtility.Clear(this.SourceCollapse.content, true);
            // The list is delivered only when the view was left through the confirm button.
            if (IsButtonClick)
            {
                if (callback != null)
                {
                    callback(LayerTreeLst);
                }
                else
                {
                    Debug.LogError("ErrorCallBack!");
                }
            }

        }

        void SetItems(Dictionary<int, HashSet<int>> lst)
        {
            foreach (var item in lst)
            {
                var go = SourceCollapse.content.AddChild(SourceItem);
                var items = go.FindChild<RectTransform>("Items");
                go.name = item.Key.ToString();
                go.SetActive(true);
                var id = item.Key;
                // These are all rows with this id0. The first row supplies the group title, and
                // the distinct id1 values among them give the course count; for example, rows with
                // id1 1, 1 and 2 give 2.
                var name0s = Layer.Where(x=>x.id0== id);
                go.FindFree<Text>("ItemText").text = name0s.First().name0;
                HashSet<int> LoreID = new HashSet<int>();
                foreach (var id1 in name0s)
                {
                    LoreID.Add(id1.id1);//获取共有的课文数量
                }
                go.FindFree<Text>("TipLabel").text = string.Format("课程{0}，题{1}", stringText(LoreID.Count),stringText(ei.dicTopic[item.Key].Count));
                List<GameObject> nodes = new List<GameObject>();
                foreach (int id1 in item.Value)
                {
                    int numCount = 0;
                   // Each row under this id0/id1 pair is one knowledge point. Its questions are
                   // the dicTopic entries whose LoreID equals the row's id3, and they are summed
                   // into numCount.
                   var curname1 =  Layer.Where(x => x.id0 == item.Key && x.id1== id1);
                    foreach (var lp in curname1)
                    {
                        var countTop = ei.dicTopic[item.Key].Where(x=>x.LoreID == lp.id3);
                        numCount += countTop.Count();
                    }
                    var curLayerTree = curname1.First();
                    var node = items.AddChild(NodeItem);
                    node.FindFree<Text>("TipLabel").text = string.Format("知识点{0},题{1}",stringText(curname1.Count()),stringText(numCount));
                    node.SetActive(true);
                    node.FindFree<Text>("Text").text = curLayerTree.name1;
                    // Nodes start collapsed at zero scale; the group toggle below switches them
                    // between zero and full scale rather than deactivating them.
                    node.transform.localScale = Vector3.zero;
                    nodes.Add(node);
                    Toggle tog = node.FindChild<Toggle>("toggle");
                  // The node starts checked when SelectedID1 contains its id1. isOn is set before
                  // the listener is attached, so this assignment does not add a preselected node
                  // to LayerTreeLst.
                  var b=  LayerTreeToID1(ei.SelectedID1).Contains(id1);
                    tog.isOn = b;
                    tog.onValueChanged.AddListener((IsTrue)=> {

                        if (IsTrue)
                        {
                            LayerTreeLst.Add(curLayerTree);
                        }
                        else
                        {
                            LayerTreeLst.Remove(curLayerTree);
                        }
                    });
                }
                Toggle tggle = go.FindChild<Toggle>("toggle");
                tggle.onValueChanged.AddListener((bool state)=> {

                    if (state)
                    {
                        foreach (var nodeObject in nodes)
                        {
                            nodeObject.transform.localScale = Vector3.one;
                        }
                    }
                    else
                    {
                        foreach (var nodeObject in nodes)
                        {
                            nodeObject.transform.localScale = Vector3.zero;
                        }
                    }
                    
                });
            }
            // One confirm button is appended after all the groups.
            var buttonTip = SourceCollapse.content.AddChild(button);
            buttonTip.SetActive(true);
            buttonTip.GetComponentInChildren<Button>().onClick.AddListener(()=> {
                IsButtonClick = true;
                // Going back runs OnBacked, which then delivers LayerTreeLst.
                ViewWrapper.Title.BackClick();
            });
        }

        HashSet<int> LayerTreeToID1(List<LayerTree> tree)
        {
            HashSet<int> ss = new HashSet<int>();
            foreach (var item in tree)
            {
                ss.Add(item.id1);
            }
            return ss;
        }

        /// <summary>
        /// Pads the number with spaces to five characters so counts line up; for example, 7 becomes
        /// "  7  " and 1234 becomes " 1234". Six or more characters give an empty string.
        /// </summary>
        string stringText(int value)
        {
            string back = value.ToString();
            string stt = string.Empty;
            switch (back.Length)
            {
                case 1:
                    stt = string.Format("  {0}  ", back);
                    break;
                case 2:
                    stt = string.Format("  {0} ", back);
                    break;
                case 3:
                    stt = string.Format(" {0} ", back);
                    break;
                case 4:
                    stt = string.Format(" {0}", back);
                    break;
                case 5:
                    stt = string.Format("{0}", back);
                    break;
            }
            return stt;
        }

        void SetItems(Layer layer)
        {
            for (int a = 0; a < layer.lst.Count; a++)
            {
                GameObject go = this.SourceCollapse.content.AddChild(this.SourceItem);
                go.SetActive(true);
                SourceTypeItem item = new SourceTypeItem(go, DataModel.CreateDatas(new SQLObject[] { layer.lst[a] }));
                item.Created(this.SourceCollapse.content, item.Show);
                RectTransform Items = go.FindChild<RectTransform>("Items");
                if (layer.lst[a].lst.Count > 0)
                {
                    // Child entries are ordered by sid, highest first, before their nodes are
                    // created.
                    layer.lst[a].lst = layer.lst[a].lst.OrderByDescending(x => x.sid).ToList();
                }
                for (int e = 0; e < layer.lst[a].lst.Count; e++)
                {
                    int id = layer.lst[a].lst[e].id;
                    // Entries with id -1 get no node.
                    if (id == -1) continue;
                    GameObject go2 = Items.AddChild(this.NodeItem);
                    go2.SetActive(true);
                    SourceNodeItem node = new SourceNodeItem(go2, item, DataModel.CreateDatas(new SQLObject[] { layer.lst[a].lst[e] }));
                    int ID = layer.lst[a].lst[e].id;
                    string name = layer.lst[a].lst[e].name;
                    // Names are used as dictionary keys, so a duplicate name makes Add throw. That
                    // node is then left uncreated and not searchable, while its clone stays active
                    // in Items.
                    try
                    {
                        sourceitem.Add(name, node);
                        SourceSearch.datas.Add(name);
                    }
                    catch (System.Exception)
                    {
                        continue;
                    }

                    node.Created(item.Items, node.Show);
                }
                // Removes the first child of Items, which is the node template copied in with the
                // group clone.
                UnityEngine.Object.DestroyImmediate(Items.GetChild(0).gameObject);
            }
            // The group template itself is destroyed after all groups are built.
            UnityEngine.Object.DestroyImmediate(SourceItem);
            // All groups are hidden here and reactivated through RabbitUtility.WaitFrame with an
            // argument of 10.
            foreach (Transform item in this.SourceCollapse.content)
            {
                item.gameObject.SetActive(false);
            }
            RabbitUtility.WaitFrame(delegate ()
            {
                foreach (Transform item in this.SourceCollapse.content)
                {
                    item.gameObject.SetActive(true);
                }
            }, 10);
        }
    }
}
