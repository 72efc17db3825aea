/*
 * Builds a two-pane picker for exam questions. The left pane lists first-level knowledge groups,
 * each with collapsible second-level entries. The right pane shows the third-level points of the
 * chosen second-level entry, with their questions. Initialize reads the task, layer and selection
 * data and fills empty second-level nodes from the layer tree, then LoadNormalData fetches every
 * topic and clones a hidden template row for each level. Picking a second-level entry rebuilds the
 * right pane, and the add and delete events on each question row keep ExamRange up to date; the
 * Next button hands ExamRange to getExamRange and then navigates back.
 */
using BralaDor;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
namespace ObvaZa
{
    /// <summary>
    /// 选择知识点全部或部分范围,仅题库
    /// </summary>
    public class ExaminationSelectTopcis : ScrollView, IAutomationField
    {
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

        /// <summary>
        /// Hidden template row in the right pane, cloned once per third-level point each time the
        /// pane is rebuilt.
        /// </summary>
        RectTransform DropDown;
        TopicInfo[] topicInfos;
        /// <summary>
        /// Hidden template for a first-level group; LoadNormalData clones it per group and then
        /// destroys it.
        /// </summary>
        Collapse collItem1;
        Collapse collItem2;
        Layer m_layer;
        TaskInfo taskInfo;
        PercentageInfo pi;
        SelectedInfos selectedInfos;
        Transform firstParent;
        Transform first;

        public UnityEngine.Events.UnityAction<System.Collections.Generic.List<int>> callback;
       

        /// <summary>
        /// Receives ExamRange when Next is clicked; if it is null the view only navigates back.
        /// </summary>
        public  UnityEngine.Events.UnityAction<List<TopicInfo>> getExamRange;

        /// <summary>
        /// 考查范围集合
        /// </summary>
        private List<TopicInfo> ExamRange = new List<TopicInfo>();


        /// <summary>
        /// Id of the second-level entry whose points the right pane now shows; -1 means none is
        /// shown yet, so the first selection always builds the pane.
        /// </summary>
        int index = -1;
        /// <summary>
        /// Maps a knowledge point id to its checked state; GetChecks returns the keys whose value
        /// is true.
        /// </summary>
        Dictionary<int, bool> remCheck;

        /// <summary>
        /// Title, Task group and DontCache are set here, so each opening builds a fresh instance
        /// and starts with an empty ExamRange.
        /// </summary>
        public ExaminationSelectTopcis(string name) : base(name)
        {
            TitleName = "选择知识点";
            IsGroup = ViewGroup.Task;
            DontCache = true;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);

            // All four objects come from the data passed in when the view is opened; m_layer is
            // the three-level tree that both the layer-tree callback and LoadNormalData walk.
            taskInfo = data.GetData<TaskInfo>();
            pi = data.GetData<PercentageInfo>();
            m_layer = data.GetData<Layer>();
            selectedInfos = data.GetData<SelectedInfos>();

            collItem1 = Collapse.FindChild<Collapse>("Item");
            collItem1.gameObject.SetActive(false);
            DropDown = RightPanel.content.FindChild<RectTransform>("Item");
            DropDown.gameObject.SetActive(false);
            Next.onClick.AddListener(delegate
            {
          

                if (getExamRange != null)
                {
                    getExamRange(ExamRange);
                }
                else
                {
                }
                ViewWrapper.Title.BackClick();
             
            });

            // When the task has knowledge points, each of its LorePointIDs starts out checked; a
            // repeated id would make Add throw.
            remCheck = new Dictionary<int, bool>();


            if (taskInfo.IsHaveTask())
            {
                foreach (int temp in taskInfo.LorePointIDs)
                {
                    remCheck.Add(temp, true);
                }
            }

            // For every second-level node with no children, the layer-tree rows whose id2 matches
            // the node's id become its third-level Layers. Nodes that already have children are
            // left alone. Whether a row counts as a duplicate depends on Layer's equality.
            SourceSqlDataMger.Instance.Get<LayerTree>((layertree) =>
            {

                foreach (var Item in m_layer.lst)
                {
                    foreach (var Item2 in Item.lst)
                    {
                        if (Item2.lst.Count == 0)
                        {
                            var select = (from x in layertree where x.id2 == Item2.id select x);
                            foreach (var Item3 in select)
                            {

                                Layer layer = new Layer();
                                layer.id = Item3.id3;
                                layer.name = Item3.name3;

                                if (!Item2.lst.Contains(layer))
                                {
                                    Item2.lst.Add(layer);
                                }
                            }
                        }
                    }
                }

            });

            Debug.Log(m_layer);
            LoadNormalData();
            // Turning ShowBack off scales the left pane to zero and stretches the right pane to
            // the left edge; turning it on restores the left pane and moves the right pane 200
            // units to the right.
            ShowBack.onValueChanged.AddListener(delegate(bool state)
            {
                if (state==false)
                {
                    LeftPanel.GetComponent<RectTransform>().localScale = Vector3.zero;
                    RightPanel.GetComponent<RectTransform>().offsetMin = new Vector2(0, 0);
                }
                else
                {
                    LeftPanel.GetComponent<RectTransform>().localScale = Vector3.one;
                    RightPanel.GetComponent<RectTransform>().offsetMin = new Vector2(200, 0);

                }
            
            });

            
            

        }

        protected override void OnShowed()
        {
            base.OnShowed();
        }

        /// <summary>
        /// 获取所有选中项
        /// </summary>
        /// <returns></returns>
        private List<int> GetChecks()
        {
            // Collects only the checked entries of remCheck, in the dictionary's enumeration
            // order.
            List<int> temp = new List<int>();
            foreach (KeyValuePair<int, bool> a in remCheck)
            {
                if (a.Value)
                {
                    temp.Add(a.Key);
                }
            }
            return temp;
        }

        public override void LoadNormalData()
        {

            base.LoadNormalData();
            List<int> selected;
            // Questions picked earlier come from selectedInfos and are reduced to distinct
            // AssessIDs; question rows whose ID is in this list start out checked.
            if (selectedInfos.selectedTopics == null || selectedInfos.selectedTopics.Count == 0)
            {
                selected = new List<int>();
            }
            else
            {
                selected = SelectedInfosToIntList(selectedInfos.selectedTopics);
            }
            Controller.Call<Routes>().GetAssessInfos((infos) =>
            {
                topicInfos = infos;
                foreach (var temp in m_layer.lst)//一级
                {
                    // Each clone is appended after the template, so the template stays at child
                    // index 0 for the rest of the loop.
                    var collItem2 = Collapse.AddChild<Collapse>(collItem1.gameObject);
                    collItem2.gameObject.SetActive(true);
                    collItem2.FindChild<Text>("toggle/Text").text = temp.name;
                    var items = collItem2.FindChild<RectTransform>("Items");

                    foreach (var temp2 in temp.lst)//二级
                    {
                        var collItem22 = items.AddChild<Collapse>(items.GetChild(0).gameObject);
                        collItem22.gameObject.SetActive(true);
                        collItem22.FindChild<Text>("toggle/Text").text = temp2.name;
                        // The handler ignores the toggle's state: any change on a different
                        // second-level entry rebuilds the right pane, and a change on the entry
                        // already shown does nothing.
                        collItem22.FindChild<Toggle>("toggle").onValueChanged.AddListener(delegate (bool state)
                        {
                      
                            if (index == temp2.id)
                                return;
                            index = temp2.id;
                            // Clears the rows of the previous entry before the new points are
                            // added.
                            RightPanel.content.ClearImmediate(false);//清空该view下的所有item
                            if(temp2.lst.Count>0)
                                temp2.lst= temp2.lst.OrderByDescending(x => x.sid).ToList();
                            foreach (Layer item in temp2.lst)//三级
                            {
                                // A point with a negative id ends the handler at once: no rows are
                                // added for the points after it, and the layout rebuild at the end
                                // is not reached.
                                if (item.id < 0) 
                                {
                                    return;
                                } 
                                // Keeps the topics of this knowledge point whose TypeID matches
                                // the current exam type; its count is the number shown on the row,
                                // e.g. 12 matches give "共12题".
                                var assessInfo = topicInfos.Where(x => x.LoreID == item.id && x.TypeID == data.GetData<ExTypeInfo>().type);//本身是对象、每个知识点的范围下的题
                                GameObject dropItem = RightPanel.content.AddChild(DropDown.gameObject);
                                dropItem.SetActive(true);
                                dropItem.gameObject.name = item.name;
                                dropItem.FindFree<Text>("TipLabel").text = string.Format("共{0}题", assessInfo.Count());//知识点集合的题数
                                Toggle toggle = dropItem.FindChild<Toggle>("toggle");
                                dropItem.FindFree<Text>("ItemText").text = item.name;
                              
                               
                                // Points that have not been bought get a toggle the user cannot
                                // change.
                                toggle.interactable = SourceSqlDataMger.Instance.IsBuyLorePoint(item.id);
                                // The toggle only shows or hides the row's question group; it does
                                // not touch ExamRange.
                                toggle.onValueChanged.AddListener(delegate (bool value)
                                {
                                    if (value)
                                    {
                                        dropItem.FindChild<ToggleGroup>("Items").gameObject.SetActive(value);
                                    }
                                    else
                                    {
                                        dropItem.FindChild<ToggleGroup>("Items").gameObject.SetActive(value);
                                    }
                                });
                                List<int> assessIDs = new List<int>();
                                foreach (TopicInfo temp3 in assessInfo)
                                {
                                    assessIDs.Add(temp3.AssessID);
                                }
                                //基本信息
                                Controller.Call<Routes>().GetAssessInfosByIDs(assessIDs.ToArray(), delegate (AssessInfo[] asssessinfos)
                                {
                                    var items2 = dropItem.FindFree<Transform>("Items");
                                    // Hides the template child of the question group; the question
                                    // rows are added after it.
                                    items2.GetChild(0).gameObject.SetActive(false);
                                    // With no questions returned, one unchecked placeholder row is
                                    // built from an empty AssessInfo and has no add or delete
                                    // handlers.
                                    if (asssessinfos.Count() == 0)
                                    {
                                        var m_item = new TopicItem(new AssessInfo(), false);
                                        m_item.Created(items2, m_item.Show);
                                    }
                                    else
                                    {
                                        foreach (var item2 in asssessinfos)
                                        {

                                            TopicItem topicItem = new TopicItem(item2, selected.Contains(item2.ID));
                                            // Checking a question adds a TopicInfo that carries
                                            // only its AssessID, and unchecking removes one;
                                            // whether an entry already counts as present depends
                                            // on TopicInfo's equality.
                                            topicItem.add += delegate (AssessInfo topic)
                                            {
                                                TopicInfo topics = new TopicInfo();
                                                topics.AssessID =item2.ID;


                                                if (ExamRange.Contains(topics))
                                                {
                                                    
                                                }
                                                else
                                                {
                                                    ExamRange.Add(topics);
                                                }
                                               
                                            };
                                            topicItem.delete += delegate (AssessInfo topic)
                                            {
                                                TopicInfo topics = new TopicInfo();
                                                topics.AssessID = item2.ID;
                                                ExamRange.Remove(topics);
                                            };
                                            topicItem.Created(items2, topicItem.Show);
                                        }
                                    }
                                    
                                });
                            }
                            // Forces the right pane's layout to update in the same frame, after
                            // the rows have been added.
                            LayoutRebuilder.ForceRebuildLayoutImmediate(RightPanel.content);
                        });
                    }
                    // Removes this group's second-level template once all its entries are cloned.
                    GameObject.DestroyImmediate(items.GetChild(0).gameObject);
                }
                // DestroyImmediate takes the first-level template out at once, so child 0 is now
                // the first built group. The lines below open that group and turn on its first
                // entry, and that entry's handler fills the right pane.
                GameObject.DestroyImmediate(Collapse.GetChild(0).gameObject);
                Collapse.GetChild(0).FindChild<Toggle>("toggle").isOn = true;
                Transform item1 = Collapse.GetChild(0).FindChild<RectTransform>("Items");
                Transform item11 = item1.GetChild(0);
                if (item11)
                {
                    item11.FindChild<Toggle>("toggle").isOn = true;
                }
            });
        }


       
        
        /// <summary>
        /// Keeps the first occurrence of each AssessID, so AssessIDs 5, 7, 5 give [5, 7].
        /// </summary>
        private List<int> SelectedInfosToIntList(List<TopicInfo> selectedTopics)
        {
            List<int> temp = new List<int>();
            foreach (TopicInfo items in selectedTopics)
            {
                if (!temp.Contains(items.AssessID))
                {
                    temp.Add(items.AssessID);
                }
            }
            return temp;
        }
    }
}
