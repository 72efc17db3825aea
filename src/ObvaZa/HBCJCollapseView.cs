/*
 * Builds a two-level collapsible directory for one of two fixed courses, chosen by the name of the
 * Layer passed in as view data. Show matches that name, creates one parent item per topic, and
 * records each topic as a child Layer of the incoming one. CreateParentItem maps each topic name
 * to hard-coded child titles and ids. CreateChildItems then creates a node per child from the
 * template and wraps it in a SourceNodeItem. A selection in the search field goes through the
 * sourceitem dictionary to a registered node's Click, so Initialize must run before any node is
 * created.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RabbitSQLite;
using BralaDor;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ObvaZa
{
    public class HBCJCollapseView : ScrollView, IAutomationField
    {
        [ViewField]
        private RectTransform Content;
        [ViewField]
        private GameObject ParentItem;
        [ViewField]
        private SearchInputField SourceSearch;

        /// <summary>
        /// Template for leaf nodes. Initialize takes it as the first child of ParentItem's Items
        /// container, and AddChild passes it to parent.AddChild once for each child entry.
        /// </summary>
        private GameObject NodeItem;
        private Layer m_layer;
        /// <summary>
        /// Maps a parent topic name to the node item registered for it; CreateChildItems fills it
        /// and the search selection listener reads it.
        /// </summary>
        private Dictionary<string, SourceNodeItem> sourceitem = new Dictionary<string, SourceNodeItem>();

        public HBCJCollapseView(string name) : base(name)
        {
            DontCache = true;
            TitleName = "知识目录";
        }

        protected override void Initialize(UnityEngine.GameObject go)
        {
            base.Initialize(go);

            // The Layer supplied by HBCJLevelView's buttons; its name picks the course branch in
            // Show, and its lst receives one child Layer per topic.
            m_layer = data.GetData<Layer>();
            // ParentItem stays hidden as a template; CreateParentItem activates each copy.
            ParentItem.SetActive(false);
            NodeItem = ParentItem.FindChild<RectTransform>("Items").GetChild(0).gameObject;
            SourceSearch.onItemSelect.AddListener((string value) =>
            {
                // The indexer throws for a value that is not a key, so only names registered in
                // CreateChildItems may reach this listener.
                sourceitem[value].Click();
            });
        }

        public override void Show()
        {
            base.Show();

            // Any other course name creates no items at all.
            if (m_layer.name == "建筑工程技术与安全管理")
            {
                string names = "土方工程,脚手架工程,高处作业,施工用电,起重吊装,垂直运输机械,建筑机械,拆除工程,建筑施工现场防火,建筑业职业卫生,压力容器,建筑工程安全生产管理";
                // Splitting on ',' gives twelve topic names here and seven in the other branch.
                // Each must match a case in CreateParentItem's switch; otherwise its parent item
                // gets no children and an error is logged.
                string[] strs = names.Split(',');
                for (int i = 0; i < strs.Length; i++)
                {
                    CreateParentItem(strs[i]);
                    var newdata = new Layer();
                    newdata.name = strs[i];
                    newdata.sid = 1655;
                    // Topics are appended to the incoming layer's list in the same order as their
                    // parent items are added to Content.
                    m_layer.lst.Add(newdata);
                }
            }
            else if (m_layer.name == "建筑工程质量事故分析与处理")
            {
                string names = "建筑工程质量事故分析,地基与基础工程质量事故分析与处理,钢筋混凝土工程质量事故分析与处理,砌体工程质量事故分析与处理,钢结构工程质量事故分析与处理,建筑装修工程质量事故分析与处理,防水工程质量事故分析与处理";
                string[] strs = names.Split(',');
                for (int i = 0; i < strs.Length; i++)
                {
                    CreateParentItem(strs[i]);
                    var newdata = new Layer();
                    newdata.name = strs[i];
                    newdata.sid = 1655;
                    m_layer.lst.Add(newdata);
                }
            }
        }

        /// <summary>
        /// Adds one parent item under Content for a topic and wraps it in a SourceTypeItem whose
        /// data is a Layer named after the topic. It then fills the item's Items container with
        /// that topic's children. The switch supplies a comma-separated title list and an id array,
        /// used as given, e.g. 1941 and then 1745 down to 1735 for the first topic.
        /// </summary>
        private void CreateParentItem(string name)
        {
            GameObject go = Content.AddChild(ParentItem);
            go.SetActive(true);

            var layer = new Layer()
            {
                name = name
            };

            // The parent's Layer carries only a name, which CreateChildItems later reads back
            // through type.data as the search key.
            SourceTypeItem item = new SourceTypeItem(go, DataModel.CreateDatas(layer));
            item.Created(Content, item.Show);

            var transform = go.FindChild<RectTransform>("Items");
            // NodeItem was taken from ParentItem's own Items container in Initialize, whereas this
            // clears the container of the object returned by AddChild before children are
            // attached.
            transform.ClearImmediate();

            string names = null;
            string[] strs = null;
            int[] sids = null;

            switch (name)
            {
                //土方工程下一层新知识
                case "土方工程":
                    names = "土方工程施工规范,土的工程分类,土方施工准备工作,土方开挖,基坑(槽)的开挖,浅基础的土壁支撑,深基坑的土壁支撑,挡土墙,施工现场排水,人工挖孔桩的安全措施,土方施工安全事故应急救援,基坑支护安全控制要点";
                    strs = names.Split(',');
                    // Each array must be exactly as long as its title list. CreateChildItems reads
                    // tids[i] for every index of names, so a shorter array throws
                    // IndexOutOfRangeException and a longer one leaves ids unused.
                    sids = new int[12] { 1941, 1745, 1744, 1743, 1742, 1741, 1740, 1739, 1738, 1737, 1736, 1735 };
                    CreateChildItems(transform, strs, sids, item);
                    break;
                case "脚手架工程":
                    names = "脚手架工程施工规范,脚手架工程概述,扣件式钢管脚手架,门式钢管脚手架,附着式升降脚手架,吊篮脚手架";
                    strs = names.Split(',');
                    sids = new int[6] { 1942, 1734, 1733, 1732, 1731, 1730 };
                    CreateChildItems(transform, strs, sids, item);
                    break;
                case "高处作业":
                    names = "高处作业施工规范,高处作业基本安全技术,临边与洞口安全防护,攀登与悬空安全防护,操作平台安全防护,交叉作业安全防护,安全生产“三宝”";
                    strs = names.Split(',');
                    sids = new int[7] { 1943, 1729, 1728, 1727, 1726, 1725, 1724 };
                    CreateChildItems(transform, strs, sids, item);
                    break;
                case "施工用电":
                    names = "施工用电施工规范,低压配电保护系统及安全电压,施工现场临时用电的管理原则及负荷计算,供配电系统,外电防护,施工现场配电防护系统,施工现场的配电箱和开关箱,施工现场的配电线路,现场照明与手持电动工具,电气防火措施";
                    strs = names.Split(',');
                    sids = new int[10] { 1944, 1723, 1722, 1721, 1720, 1719, 1718, 1717, 1716, 1715 };
                    CreateChildItems(transform, strs, sids, item);
                    break;
                case "起重吊装":
                    names = "起重吊装施工规范,起重吊装的基本要求,起重吊装的基本操作技术,索具设备";
                    strs = names.Split(',');
                    sids = new int[4] { 1945, 1714, 1713, 1712 };
                    CreateChildItems(transform, strs, sids, item);
                    break;
                case "垂直运输机械":
                    names = "垂直运输机械施工规范,塔式起重机,施工升降机,物料提升机";
                    strs = names.Split(',');
                    sids = new int[4] { 1946, 1711, 1710, 1709 };
                    CreateChildItems(transform, strs, sids, item);
                    break;
                case "建筑机械":
                    names = "建筑机械施工规范,土方机械,桩工机械,混凝土机械,钢筋机械,木工机械";
                    strs = names.Split(',');
                    sids = new int[6] { 1961, 1708, 1707, 1706, 1705, 1704 };
                    CreateChildItems(transform, strs, sids, item);
                    break;
                case "拆除工程":
                    names = "拆除工程施工规范,拆除工程概述,人工拆除,机械拆除,爆破拆除,安全防护措施";
                    strs = names.Split(',');
                    sids = new int[6] { 1948, 1703, 1702, 1701, 1700, 1699 };
                    CreateChildItems(transform, strs, sids, item);
                    break;
                case "建筑施工现场防火":
                    names = "建筑施工现场防火验收规范,消防安全一般知识,现场防火,现场仓库防火,现场灭火";
                    strs = names.Split(',');
                    sids = new int[5] { 1950, 1698, 1697, 1696, 1695 };
                    CreateChildItems(transform, strs, sids, item);
                    break;
                case "建筑业职业卫生":
                    names = "建筑业职业卫生验收规范,建筑业职业危害类别\u000B,职业危害与防护,现代职业卫生技术";
                    strs = names.Split(',');
                    sids = new int[4] { 1951, 1694, 1693, 1692 };
                    CreateChildItems(transform, strs, sids, item);
                    break;
                case "压力容器":
                    names = "压力容器验收规范,压力容器概述,压力容器的破裂形式,压力容器常见事故,压力容器-气瓶";
                    strs = names.Split(',');
                    sids = new int[5] { 1952, 1691, 1690, 1689, 1688 };
                    CreateChildItems(transform, strs, sids, item);
                    break;
                case "建筑工程安全生产管理":
                    names = "建筑工程安全生产验收规范,建筑工程安全生产管理概述,建筑施工安全管理的基本制度,建筑施工现场安全管理,施工现场文明施工管理,现代安全生产管理";
                    strs = names.Split(',');
                    sids = new int[6] { 1953, 1687, 1686, 1685, 1684, 1683 };
                    CreateChildItems(transform, strs, sids, item);
                    break;
                case "建筑工程质量事故分析":
                    names = "建筑工程质量验收规范,建筑工程质量事故的分类及处理原则,建筑工程施工质量检验";
                    strs = names.Split(',');
                    sids = new int[3] { 1954, 1764, 1763 };
                    CreateChildItems(transform, strs, sids, item);
                    break;
                case "地基与基础工程质量事故分析与处理":
                    names = "地基与基础工程质量验收规范,地基工程质量事故分析与处理,基础工程质量事故分析与处理";
                    strs = names.Split(',');
                    sids = new int[3] { 1955, 1762, 1761 };
                    CreateChildItems(transform, strs, sids, item);
                    break;
                case "钢筋混凝土工程质量事故分析与处理":
                    names = "钢筋混凝土工程质量验收规范,模板工程质量事故分析与处理,钢筋工程质量事故分析与处理,混凝土工程质量事故分析与处理,混凝土结构工程的加固";
                    strs = names.Split(',');
                    sids = new int[5] { 1956, 1760, 1759, 1758, 1757 };
                    CreateChildItems(transform, strs, sids, item);
                    break;
                case "砌体工程质量事故分析与处理":
                    names = "砌体工程质量验收规范,砌筑质量事故分析与处理,墙体局部损坏质量事故分析与处理,冬期施工质量事故分析与处理,砌体的加固方法";
                    strs = names.Split(',');
                    sids = new int[5] { 1957, 1756, 1755, 1754, 1753 };
                    CreateChildItems(transform, strs, sids, item);
                    break;
                case "钢结构工程质量事故分析与处理":
                    names = "钢结构工程质量验收规范,构件制作质量事故分析与处理,安装质量事故分析与处理,钢结构一般加固方法";
                    strs = names.Split(',');
                    sids = new int[4] { 1958, 1752, 1751, 1750 };
                    CreateChildItems(transform, strs, sids, item);
                    break;
                case "建筑装修工程质量事故分析与处理":
                    names = "建筑装修工程质量验收规范,室内装修工程质量事故分析与处理,室外装修工程质量事故分析与处理";
                    strs = names.Split(',');
                    sids = new int[3] { 1959, 1749, 1748 };
                    CreateChildItems(transform, strs, sids, item);
                    break;
                case "防水工程质量事故分析与处理":
                    names = "防水工程质量验收规范,屋面楼地面防水工程质量事故分析与处理,地下防水工程质量事故分析与处理";
                    strs = names.Split(',');
                    sids = new int[3] { 1960, 1747, 1746 };
                    CreateChildItems(transform, strs, sids, item);
                    break;
                // Reached only for a name with no case; the parent item has already been created
                // and stays empty.
                default:
                    Debug.LogError("HBCJ : The Same Course Is Not Found!");
                    break;
            }
        }

        /// <summary>
        /// Creates one node per entry of names, pairing names[i] with tids[i], and attaches each
        /// node to the given parent type item. Each leaf Layer gets the entry's id, its title and
        /// sid 1655.
        /// </summary>
        private void CreateChildItems(Transform parent, string[] names, int[] tids, SourceTypeItem type)
        {
            for (int i = 0; i < names.Length; i++)
            {
                // AddChild invokes the callback before it returns, so the captured loop variable i
                // still holds this iteration's index when the lambda reads it.
                AddChild(parent, (node) =>
                {
                    int _i = tids[i];
                    // The node GameObject is renamed to its id, e.g. 1941 becomes "1941".
                    node.name = _i.ToString();
                    // Ids listed in UserMger.Ins.FreeLores are moved to the end of the sibling
                    // list here and, after the item is created, to the front. Other nodes keep the
                    // position AddChild gave them.
                    if (UserMger.Ins.FreeLores.Contains(_i))
                    {
                        node.transform.SetAsLastSibling();
                    }

                    var layer1 = new Layer()
                    {
                        id = tids[i],
                        name = names[i],
                        sid = 1655
                    };

                    SourceNodeItem item = new SourceNodeItem(node, type, DataModel.CreateDatas(layer1));
                    try
                    {
                        string title = type.data.GetData<Layer>().name;
                        // title is the parent topic's name, not the child's, so Dictionary.Add
                        // succeeds only for the first child of each parent. Later children throw
                        // ArgumentException, the empty catch swallows it, and the
                        // SourceSearch.datas line is skipped for them. The search list therefore
                        // holds each parent name once, mapped to that parent's first child.
                        sourceitem.Add(title, item);
                        SourceSearch.datas.Add(title);
                    }
                    catch (Exception)
                    {

                    }
                    item.Created(type.Items, item.Show);

                    if (UserMger.Ins.FreeLores.Contains(_i))
                    {
                        node.transform.SetAsFirstSibling();
                    }
                });
            }
        }

        //创建Node节点
        private void AddChild(Transform parent, UnityAction<GameObject> callback)
        {
            // Adds a copy of the leaf template under parent, activates it, then passes it to the
            // callback; a null callback leaves an active, unconfigured node.
            GameObject go = parent.AddChild(NodeItem);
            go.SetActive(true);
            callback?.Invoke(go);
        }
    }
}
