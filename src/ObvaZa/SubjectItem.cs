/*
 * Two view items share this file. SubjectItem is one subject row. It labels itself with the
 * layer's name and fetches the LayerTree table. When the lore-point button is clicked, it fills
 * the layer's two child levels from that table and opens a selection page with the current picks.
 * It hands the returned ids to its owner through callback, and Destroy reports through the same
 * callback with its removal flag set. Table wraps a UI table whose thead and tbody template rows
 * are cloned into new rows, and it tracks the body rows in bodytrs.
 */
using BralaDor;
using RabbitSQLite;
using ObvaZa;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Action = System.Action;

namespace ObvaZa
{
    /// <summary>
    /// 考点
    /// </summary>
    public class SubjectItem : ViewItem, IAutomationField
    {
        [ViewField]
        Button SubjectDelete;
        [ViewField]
        Button SelectLorePoint;
        [ViewField]
        Button SubjectSelect;
        [ViewField]
        Dropdown Subject;
        [ViewField]
        Text SubjectLabel;

        private Dictionary<int, List<TopicInfo>> dicTopic;
        /// <summary>
        /// Receives this row's tree, the chosen lore point ids and a removal flag: false after a
        /// selection, true from Destroy.
        /// </summary>
        public UnityAction<LayerTree,List<int>,bool> callback;
        LayerTree layerTree;

        HashSet<string> name0 = new HashSet<string>();
        /// <summary>
        /// Set by the Get callback in Initialize; the lore-point handler enumerates it, so that
        /// callback must have run before the first click.
        /// </summary>
        private LayerTree[] _layertree;

        /// <summary>
        /// 选中的考点
        /// </summary>
        private List<int> selectedLorePoints;

        /// <summary>
        /// Copy of the layer name, set in Initialize together with the label.
        /// </summary>
        public string itemName;

        public SubjectItem(DataModel data)
        {
            this.data = data;
        }
        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);

            var taskInfo = data.GetData<TaskInfo>();
            var layer = data.GetData<Layer>();
            this.layerTree = data.GetData<LayerTree>();

            var percentageInfo = data.GetData<PercentageInfo>();


            //所有层级数据LayerTree
            SourceSqlDataMger.Instance.Get<LayerTree>(_layertree =>
            {
                // The lambda parameter shares the field's name, so the this. prefix is what stores
                // the result in the field.
                this._layertree = _layertree;
            });


            //选择考点
            SelectLorePoint.onClick.AddListener(() =>
            {
                // First level: each tree row whose id1 matches this layer yields a child from id2
                // and name2. For example, rows with id2 5, 5 and 6 under layer 1 add children 5
                // and 6 once each, because IsHaveLayer skips ids already listed.
                foreach (LayerTree item in _layertree)
                {
                    if (item.id1 == layer.id)
                    {
                        Layer l1 = new Layer();
                        l1.id = item.id2;
                        l1.name = item.name2;

                        if (IsHaveLayer(layer, item.id2) == false) //不存在的加进来
                        {
                            layer.lst.Add(l1);
                        }

                    }
                }

                // Second level: for each child, tree rows whose id2 equals the child's id add
                // grandchildren from id3 and name3, again skipping ids already present, so
                // repeated clicks add nothing new.
                foreach (Layer item in layer.lst)
                {
                    List<LayerTree> layers = _layertree.Where(x => x.id2 == item.id).ToList();
                    var layerList2 = item.lst;
                    foreach (LayerTree t in layers)
                    {
                        if (IsHaveLayer(item, t.id3) == false)
                        {
                            layerList2.Add(new Layer() { id = t.id3, name = t.name3 });
                        }
                    }
                }

                // A fresh model carries the task, a new root layer l0 whose only child is this
                // layer, and the current picks.
                DataModel contextData = new DataModel();
                contextData.AddData(taskInfo);

                Layer l0 = new Layer();
                l0.lst.Add(layer);
                contextData.AddData(l0);

                //有选中的进来的数据
                var si = new SelectedInfos();
                // On the first open this is still null, since it is assigned only from the
                // selection page's result.
                si.selectedLorePoints = this.selectedLorePoints;
                contextData.AddData(si);

                ExaminationSelectLorePoint esli = Controller.Call<Page>().ToExaminationSelectLorePoint(this, contextData);
                // Runs when the page returns its list; the list becomes this row's stored picks
                // before the owner is told, with the removal flag false.
                esli.callback += backList =>
                {
                    this.selectedLorePoints = backList;
                    //不需要计算百分比
                    this.layerTree.loreLst = backList;

                    if (callback != null)
                    {
                        //回调
                        this.layerTree.loreLst = new List<int>();
                        // By this point the tree's loreLst has been reset to an empty list, so the
                        // owner receives the picks only through the second argument.
                        callback(layerTree,this.selectedLorePoints,false);
                    }
                    else
                    {
                        Debug.LogError("ErrorCallBack");
                    }

                    foreach (var backId in backList)
                    {
                        Debug.LogError(backId);
                    }
                };

            });


            itemName = layer.name;
            SubjectLabel.text = layer.name;

            //示例
            SubjectSelect.onClick.AddListener(() =>
            {
                Debug.LogError(layerTree.name1);
            });

            SubjectDelete.onClick.AddListener(() =>
            {
                // Destroy below also notifies the owner through callback, with the removal flag
                // true.
                Destroy();
            });
        }

        /// <summary>
        /// 判断一个id在不在一个层级的子列表里
        /// </summary>
        /// <param name="layer"></param>
        /// <param name="id"></param>
        /// <returns>存在返回真否则返回假</returns>
        bool IsHaveLayer(Layer layer, int id)
        {
            // Checks direct children only; grandchildren are not searched.
            foreach (Layer l in layer.lst)
            {
                if (l.id == id)
                {
                    return true;
                }

            }

            return false;
        }

        /// <summary>
        /// Base teardown runs first; the owner then gets the row's tree and its last picks, which
        /// are null if no selection ever came back.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();

            if (callback != null)
            {
                //回调
                callback(layerTree,selectedLorePoints,true);
            }
            else
            {
                Debug.LogError("ErrorCallBack");
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
        }
    }
}
namespace BralaDor
{
    public class Table : ViewItem, IAutomationField
    {
        /// <summary>
        /// 表头
        /// </summary>
        [ViewField]
        RectTransform thead;
        [ViewField]
        /// <summary>
        /// 表身
        /// </summary>
        RectTransform tbody;

        public int trHeight = 80;

        public TableStyle style;
        public bool showLine = true;
        public RectTransform headtr;
        /// <summary>
        /// Body rows in order. GetRow, GetCol, DeleteRow and SetStyle index into this list, so it
        /// must stay in step with the rows under tbody.
        /// </summary>
        public List<RectTransform> bodytrs;

        RectTransform _temphtr;
        RectTransform _tempbtr;

        public Table(string name = "Table")
        {
            this.Name = name;
        }

        /// <summary>
        /// Builds a Table from an existing hierarchy without running Initialize. The head row is
        /// the first child of thead. Body rows are the children of tbody that have a
        /// HorizontalLayoutGroup, and inactive ones count too, because enumerating a Transform
        /// visits every child. Returns null if either thead or tbody is missing.
        /// </summary>
        public static Table Match(RectTransform table)
        {
            var head = table.Find("thead");
            var body = table.Find("tbody");


            if (head && body)
            {
                var t = new Table();
                t.headtr = head.GetChild(0).GetComponent<RectTransform>();

                t.bodytrs = new List<RectTransform>();

                foreach (Transform item in body)
                {
                    if (item.GetComponent<HorizontalLayoutGroup>())
                    {
                        //处理隐藏的tr
                        t.bodytrs.Add(item.GetComponent<RectTransform>());
                    }
                }
                return t;
            }
            return null;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);

            // The templates stay in the hierarchy but inactive; they serve only as sources for
            // cloning.
            this._temphtr = ahp.FindChild<RectTransform>("thead/tr");
            this._tempbtr = ahp.FindChild<RectTransform>("tbody/tr");

            this._temphtr.gameObject.SetActive(false);
            this._tempbtr.gameObject.SetActive(false);

            // Starts empty, so the hidden template row never appears in bodytrs.
            this.bodytrs = new List<RectTransform>();
        }

        /// <summary>
        /// Collects the cell at index from each body row; every row must have more than index
        /// children, or GetChild throws.
        /// </summary>
        public List<RectTransform> GetCol(int index)
        {
            var _temp = new List<RectTransform>();

            foreach (RectTransform item in bodytrs)
            {
                _temp.Add(item.GetChild(index).GetComponent<RectTransform>());
            }
            return _temp;
        }

        public RectTransform GetRow(int index)
        {
            return bodytrs[index];
        }

        /// <summary>
        /// DestroyImmediate removes the cells at once rather than at the end of the frame, so child
        /// indexes shift immediately and later calls see the new layout.
        /// </summary>
        public void DeleteCol(int index)
        {
            GameObject.DestroyImmediate(headtr.GetChild(index).gameObject);
            foreach (Transform item in bodytrs)
            {
                GameObject.DestroyImmediate(item.GetChild(index).gameObject);
            }
        }
        /// <summary>
        /// Removing the entry right after destroying the row keeps the list aligned with the
        /// remaining rows; later rows move up by one.
        /// </summary>
        public void DeleteRow(int index)
        {

            GameObject.DestroyImmediate(bodytrs[index].gameObject);
            bodytrs.RemoveAt(index);
        }

        public void Clear()
        {
            UnityUtility.Clear(thead);
            UnityUtility.Clear(tbody);
        }

        private void ClearBorder()
        {
        }

        /// <summary>
        /// Striped style tints rows 0, 2, 4 and so on. Hex F0 is 240, so each channel becomes
        /// 240/255 ≈ 0.94, while odd rows keep their color. Only rows already in bodytrs are
        /// tinted, so call this after creating rows.
        /// </summary>
        public void SetStyle()
        {
            if (style == TableStyle.striped)
            {

                float beg = int.Parse("F0", System.Globalization.NumberStyles.HexNumber) / 255f;

                for (int i = 0; i < bodytrs.Count; i++)
                {
                    if (i % 2 == 0)
                    {
                        bodytrs[i].GetComponent<Image>().color = new Color(beg, beg, beg, 1);
                    }
                }
            }
        }

        public RectTransform CreateHtr()
        {
            var tr = RabbitUtility.AddChild(thead.transform, _temphtr.gameObject);
            tr.gameObject.SetActive(true);


            // Hex DC is 220, so each channel becomes 220/255 ≈ 0.86, darker than the striped body
            // rows.
            float beg = int.Parse("DC", System.Globalization.NumberStyles.HexNumber) / 255f;
            tr.GetComponent<Image>().color = new Color(beg, beg, beg, 1);



            // Each call replaces headtr, so DeleteCol works only on the most recently created head
            // row.
            this.headtr = tr.GetComponent<RectTransform>();

            return this.headtr;
        }

        public RectTransform CreateBtr()
        {
            var tr = RabbitUtility.AddChild(this.tbody.transform, this._tempbtr.gameObject);
            tr.gameObject.SetActive(true);

            // Appended, so body row order matches creation order for GetRow and SetStyle.
            this.bodytrs.Add(tr.GetComponent<RectTransform>());

            return tr.GetComponent<RectTransform>();
        }
    }
}
