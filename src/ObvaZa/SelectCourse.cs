/*
 * First step of building a task. It reads TaskInfo and PercentageInfo, labels the mode by
 * TaskType, and loads source types and the layer tree. From them it builds category panels of
 * course toggles. Next stays disabled until a toggle is on, then passes the task, the selected
 * Layer and pi to SelectLorePoint. Task types 5 and 7 count as 3D: only top-level ids 3 and 4 and
 * course ids 9, 10 and 21 are shown, and those toggles share one ToggleGroup.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using BralaDor;
using RabbitSQLite;

namespace ObvaZa
{
    /// <summary>
    /// 课程选择
    /// </summary>
    public class SelectCourse : ScrollView, IAutomationField
    {
        [ViewField] Button Next;
        [ViewField] RectTransform SourceTypePadding;//资源类型容器
        [ViewField] RectTransform TotalClassPanel;  //课程分类容器
        [ViewField] RectTransform Top;
        [ViewField] RectTransform SourceTypePanel;
        [ViewField] Text ModalTitleText;

        public SelectCourse(string name) : base(name)
        {
            TitleName = "选择课程";
            IsGroup = ViewGroup.Task;
            DontCache = true;
        }

        RectTransform sourceItem;    //资源类型子项

        RectTransform totalPadding;  //课程类型容器子项
        RectTransform totalItem;    //课程分类子项


        Layer m_layer;
        /// <summary>
        /// Maps each course toggle to its second-level Layer; GetSelects walks this map to collect
        /// the selection.
        /// </summary>
        Dictionary<Toggle, Layer> m_toggles;

        TaskInfo taskInfo;
        PercentageInfo pi;
        bool is3DTask;
        ToggleGroup group;

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            taskInfo = data.GetData<TaskInfo>();

            if (taskInfo.TaskType == 5 || taskInfo.TaskType == 7)
            {
                is3DTask = true;
                // This group is assigned to every course toggle in CreateToggle.
                group = TotalClassPanel.gameObject.AddComponent<ToggleGroup>();
            }
            // This incoming pi is replaced by a freshly fetched one in SetSourceType, so Next
            // passes whichever instance is current.
            pi = data.GetData<PercentageInfo>();
            m_toggles = new Dictionary<Toggle, Layer>();

            // Templates are hidden here; visible items are clones made from them with AddChild.
            sourceItem = this.SourceTypePadding.FindChild<RectTransform>("CheckBox");
            sourceItem.gameObject.SetActive(false);

            totalPadding = this.TotalClassPanel.FindFree<RectTransform>("Padding");
            totalItem = this.totalPadding.FindFree<RectTransform>("CheckBox");
            totalPadding.gameObject.SetActive(false);
            totalItem.gameObject.SetActive(false);

            this.Next.interactable = false;      //屏蔽Next操作
            // Types 6 and 8 share a label; types outside 1–8 leave the text unchanged.
            switch (taskInfo.TaskType)
            {
                case 1: ModalTitleText.text = "学+练"; break;
                case 2: ModalTitleText.text = "练"; break;
                case 3: ModalTitleText.text = "学+考"; break;
                case 4: ModalTitleText.text = "看+练"; break;
                case 5: ModalTitleText.text = "PC实操练"; break;
                case 6: ModalTitleText.text = "练/考"; break;
                case 7: ModalTitleText.text = "PC实操考"; break;
                case 8: ModalTitleText.text = "练/考"; break;
            }
            Next.onClick.AddListener(delegate ()
            {
                Layer layers = this.GetSelects();
                Controller.Call<Page>().ToSelectLorePoint(this, DataModel.CreateDatas(taskInfo, layers,pi));
            });
            this.LoadNormalData();
        }

        protected override void OnShowed()
        {
            base.OnShowed();
        }

        /// <summary>
        /// 设置资源数据
        /// </summary>
        /// <param name="sourceTypes"></param>
        private void SetSourceType(SourceType[] sourceTypes)
        {
            // Percentages are fetched after the source types arrive. Each source type gets a
            // toggle, but only those whose id is a key of rateDic after Apply are shown and
            // switched on; the rest stay hidden and off.
            Controller.Call<Routes>().GetPercentage(datas =>
            {
                pi = new PercentageInfo();
                pi.array = datas;
                pi.Apply(this.taskInfo.TaskType);
                foreach (var item in sourceTypes)
                {
                    var select = this.CreateItem();
                    select.FindChild<Text>("Label").text = item.smallname;
                    var go = pi.rateDic.ContainsKey(item.id);
                    select.GetComponent<Toggle>().isOn = go;
                    select.gameObject.SetActive(go);
                }
            });
        }

        /// <summary>
        /// 克隆一个资源类型
        /// </summary>
        /// <returns></returns>
        private RectTransform CreateItem()
        {
            var r = (SourceTypePadding.transform as RectTransform).AddChild(sourceItem.gameObject);
            r.gameObject.SetActive(true);
            return r.GetComponent<RectTransform>();
        }

        public override void LoadNormalData()
        {
            base.LoadNormalData();
            // The source-type and layer-tree requests run independently; nothing here orders their
            // callbacks.
            Controller.Call<Routes>().GetSourceType((sourceTypes) =>
            {
                this.SetSourceType(sourceTypes);
            });
            SourceSqlDataMger.Instance.Get<LayerTree>((datas) =>
            {
                //得到所有知识点之前先存储已拥有的，用于弹框读知识点时默认选中
                if (taskInfo.IsHaveTask()&&taskInfo.TaskType!=6)
                {
                    reloadCourseIDs = new List<string>();//更新时默认勾选
                    foreach (var item in datas)
                    {
                        if (taskInfo.LorePointIDs.Contains(item.id3))
                            reloadCourseIDs.Add(item.id1.ToString());    
                    }
                }
                this.m_layer = Layer.SqlDataToTreeData_Three(datas);
                this.InitTotalClassPanel();
            });
        }

        /// <summary>
        /// 初始化课程分类界面
        /// </summary>
        private void InitTotalClassPanel()
        {
            RectTransform modalBody = TotalClassPanel.FindChild<RectTransform>("ModalBody");
            foreach (var item in m_layer.lst)
            {
                // Top-level entries with id above 5 are skipped.
                if (item.id > 5) continue;//不显示后台
                if (is3DTask)
                {
                    if (item.id == 3 || item.id == 4)
                    {
                        CreateItem(modalBody, item);
                    }
                }
                else
                {
                    CreateItem(modalBody, item);
                }
            }
        }

        /// <summary>
        /// Builds one titled panel for a top-level layer, with a course toggle per child in its
        /// Grid.
        /// </summary>
        private void CreateItem(RectTransform parent, Layer item0)
        {
            var padding = parent.AddChild(totalPadding.gameObject);
            padding.gameObject.SetActive(true);
            padding.FindChild<Text>("Title/Image/Label").text = item0.name;

            var grid = padding.transform.Find("Grid");
            foreach (var item1 in item0.lst)
            {
                if (is3DTask)
                {
                    if (item1.id == 9 || item1.id == 10 || item1.id == 21)
                    {
                        CreateToggle(grid, item1);
                    }
                }
                else
                {
                    CreateToggle(grid, item1);
                }
            }
        }

        List<string> reloadCourseIDs;  //更新时的勾选资源库

        private void CreateToggle(Transform grid, Layer item1)
        {
            var item2 = grid.AddChild(totalItem.gameObject);
            item2.FindChild<Text>("Label").text = item1.name;
            item2.gameObject.SetActive(true);
            var toggle = item2.GetComponent<Toggle>();
            // The listener is attached before any pre-check, so turning a toggle on here already
            // refreshes Next; the explicit Invoke runs the check again.
            toggle.onValueChanged.AddListener((state) =>
            {
                Layer layer = GetSelects();
                this.Next.interactable = layer.lst.Count > 0;
            });
            m_toggles.Add(item2.GetComponent<Toggle>(), item1);

            // Pre-check compares the course layer's id, as text, with the collected id1 values.
            if (taskInfo.IsHaveTask() && reloadCourseIDs != null && reloadCourseIDs.Contains(item1.id.ToString()))
            {
                toggle.isOn = true;
                toggle.onValueChanged.Invoke(true);
            }
            if (is3DTask)
            {
                toggle.group = group;
            }
        }

        /// <summary>
        /// Returns a new Layer whose lst holds the checked course layers, in the map's enumeration
        /// order.
        /// </summary>
        private Layer GetSelects()
        {
            Layer layer = new Layer();
            foreach (var item in m_toggles)
            {
                if (item.Key.isOn)
                {
                    layer.lst.Add(item.Value);
                }
            }
            return layer;
        }
    }
}
