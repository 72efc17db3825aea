/*
 * Builds a teacher's statistics screen for one task from a TaskInfo found in the view's data
 * model, adds a delete-task menu to the title bar, and then loads data by task kind.
 * LoadNormalData sends article tasks, type 6 test tasks and other tasks to separate loaders; type
 * 8 shows a modal and stops. Each loader fetches rank rows through Routes callbacks, rebuilds
 * NavTags with an overview tab at index 0 plus one tab per class, and registers a tab handler. The
 * handler clears Content and BtnParent, then draws buttons and charts for the whole task or for
 * the class whose tab label matches. Test tasks read everything from the DataProcessor dp after
 * TestRankHandle has filled it, and all histogram charts share the nor field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using BralaDor;
namespace ObvaZa
{
    /// <summary>
    /// Class tabs are found by comparing the selected tab's label text with stored class names, so
    /// two classes with the same name resolve to whichever matching id the scan reaches last.
    /// </summary>
    public class TeacherTaskView : ShareView, IAutomationField
    {
        /// <summary>
        /// Tab strip whose children and items array are rebuilt by InitNavtags each time a loader
        /// receives its rank data.
        /// </summary>
        [ViewField]
        private NavTags NavTags;

        /// <summary>
        /// Class id to a rank record for that class, kept as the first record seen for each Cid;
        /// its ClassName labels tabs and chart rows, and its key order sets the tab and chart
        /// order.
        /// </summary>
        private Dictionary<int, RankInfo> taskclass = new Dictionary<int, RankInfo>();

        [ViewTreeField("ViewPanel/TaskContentPanel")]
        private RectTransform Viewport;

        [ViewTreeField("ViewPanel/TaskContentPanel/Viewport")]
        private RectTransform Content;

        /// <summary>
        /// Scroll rect handed to the vertical table items so their charts can work with the page
        /// scroll.
        /// </summary>
        [ViewField]
        private ScrollRect TaskContentPanel;

        /// <summary>
        /// Parent for the TaskSmallItem buttons made by CreateTaskItem; every tab change clears it
        /// before adding new buttons.
        /// </summary>
        [ViewField]
        private RectTransform BtnParent;

        private List<LoreSourceInfo> SourceInfo;

        private PercentageInfo pis;

        private Dictionary<int, Dictionary<int, float>> SourcesPercentage;

        /// <summary>
        /// Ten-bin histogram shared by the class line charts; each chart method assigns a new
        /// float[10] instead of zeroing the old one, so an array already handed to a LineTableItem
        /// is not changed by a later chart.
        /// </summary>
        private float[] nor;

        /// <summary>
        /// Processor for test-task data; Initialize creates one and OldTestTask replaces it, so
        /// test tabs read the instance filled by TestRankHandle.
        /// </summary>
        private DataProcessor dp;

        private int taskID;

        private TaskInfo taskInfo;

        private TaskLoreUseTimeInfo[] Timeinfo;

        private bool isFinished = false;

        /// <summary>
        /// Article-task state: ArticleRank keeps the raw rank rows, dicClassInfo groups them by
        /// class id, dicUserTemp maps each user id to their temp rows, and dicClassTemp maps each
        /// class id to the temp rows of that class.
        /// </summary>
        private TaskStuInfo[] ArticleRank;
        private Dictionary<int, TaskStuInfo[]> dicClassInfo;
        private Dictionary<int, TempUserData[]> dicUserTemp;

        private Dictionary<int, TempUserData[]> dicClassTemp;

        private bool rankhandle;

        private bool normalhandle;

        private bool timehandle;

        /// <summary>
        /// Construction only sets DontCache; the task and every widget are read later in
        /// Initialize, when the GameObject and data model are available.
        /// </summary>
        public TeacherTaskView(string name) : base(name)
        {
            DontCache = true;
        }

        /// <summary>
        /// The order matters: base.Initialize must bind the fields and the data model first, then
        /// taskInfo must be read before CreateTeacherPlus and LoadNormalData, because both of them
        /// use it.
        /// </summary>
        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            // The caller must have put a TaskInfo into the data model; without one, the next line
            // fails on a null reference.
            taskInfo = data.GetData<TaskInfo>();

            TitleName = taskInfo.TaskName;

            taskID = taskInfo.TaskID;

            dp = new DataProcessor(this);
            CreateTeacherPlus();
            LoadNormalData();
        }
        /// <summary>
        /// Adds a handler to customAction instead of building the menu now, so the title-bar widget
        /// is made whenever the base view invokes that action.
        /// </summary>
        void CreateTeacherPlus()
        {
            customAction+=(View view) =>
            {
                GameObject plus = ViewWrapper.Title.SetCustom(TitleCustom.Right, "ViewItem/NormalItem/Plus");
                RabbitDropdown dropGo = plus.GetComponent<RabbitDropdown>();
                dropGo.options.Add(new Dropdown.OptionData("删除任务"));
                // The height gives each option 80 units plus 15 of padding; with a single option
                // this is 1 * 80 + 15 = 95.
                dropGo.SetHeight(dropGo.options.Count * 80 + 15);
                // Each time the list opens, its rect is made 15 units taller to match the padding
                // added to the dropdown height above.
                dropGo.onDropDown.AddListener((go) =>
                {
                    var size = go.GetComponent<RectTransform>().sizeDelta;
                    go.GetComponent<RectTransform>().sizeDelta = new Vector2(size.x, size.y + 15);
                });
                // Only index 0 is handled, and it starts deletion; choosing any other index does
                // nothing.
                dropGo.onValueChanged.AddListener((index) =>
                {
                    if (index == 0)
                    {
                        // Deletion runs only from the confirm callback; the cancel callback is
                        // empty, so dismissing the modal leaves the task unchanged.
                        ModalUtility.ImageModal("请确认删除任务！", null, () =>
                        {
                            // DeleteTask takes an array of task ids; here the array holds just
                            // this view's task.
                            int[] wrong = new int[] { taskInfo.TaskID };
                            Controller.Call<Routes>().DeleteTask(wrong, (data) =>
                              {
                                  if (data.Success())
                                  {
                                      ModalUtility.Nonmodal("任务删除成功");
                                      // After a successful delete the view leaves through the
                                      // title's back action, since the task it shows no longer
                                      // exists.
                                      ViewWrapper.Title.BackClick();
                                  }
                                  else
                                  {
                                      ModalUtility.Nonmodal("任务删除失败");
                                  }
                              });
                        },()=>{});
                    }
                });
            };
        }
        /// <summary>
        /// The article check runs before any TaskType test, so an article task takes that path
        /// whatever its type number; type 8 returns without building tabs, and any type not matched
        /// here goes to BasicHandler.
        /// </summary>
        public override void LoadNormalData()
        {
            base.LoadNormalData();
            if(taskInfo.IsAritcleTask())
            {
                ArticleTask();        
            }
            else if (taskInfo.TaskType == 6)
            {
                OldTestTask();
            }
            else if (taskInfo.TaskType == 8)
            {
                ModalUtility.NormalModal("手机端暂不支持查看哦！请到PC端进行查看！");
                return;
            }
            else
            {
                BasicHandler(taskInfo);
            }
        }
        /// <summary>
        /// Article loader: fetches student rank rows, collects one class entry per Cid, groups the
        /// rows by class into dicClassInfo, builds tabs and draws the overview on tab 0; selecting
        /// a class tab clears the page and draws nothing further.
        /// </summary>
        void ArticleTask()
        {
            Controller.Call<Routes>().GetTaskStudentRank(taskInfo.TaskID,0,0,(rankDatas)=>{
                ArticleRank = rankDatas;
                foreach(var item in rankDatas)
                {
                    // The first row seen for a class supplies its name; later rows with the same
                    // Cid do not change the entry.
                    if (!taskclass.ContainsKey(item.Cid))
                    {
                        taskclass.Add(item.Cid, new RankInfo()
                        {
                            ClassName = item.ClassName
                        });
                    }
                }
                dicClassInfo = new Dictionary<int, TaskStuInfo[]>();
                foreach(var item in taskclass)
                {
                    // Runs one filter over all rank rows per class, so dicClassInfo gets an entry
                    // for every key in taskclass.
                    var group = from x in rankDatas where x.Cid == item.Key select x;
                    dicClassInfo.Add(item.Key, group.ToArray());
                }
                InitNavtags(taskclass);
                NavTags.ForeachChange((item) =>
                {
                    // Both containers are cleared on every tab change, so buttons and charts from
                    // the tab that was open before do not stack up.
                    UnityUtility.ClearImmediate(Content, 2, false);
                    UnityUtility.ClearImmediate(BtnParent, true);
                    if (item.index == 0)
                    {
                        CreateTaskItem("任务名称", taskInfo.TaskName, () =>
                        {
                            Controller.Call<Page>().ToAritcleTaskDetails(this, data);
                        });
                        CreateTaskItem("任务班级个数", string.Empty, delegate ()
                        {

                        });
                        CreateTaskItem("查看知识点完成详情", string.Empty, delegate ()
                        {

                        });
                        // Starts the chain of callbacks that draws the summary bar, then the
                        // completion chart, then the score chart.
                        ArticleTaskBasicTable(rankDatas);
                    }
                }, true);
            });
        }
        /// <summary>
        /// Nested callbacks set the order: the content count must arrive before the temp user data,
        /// because completion is judged against the total count. The class tables are drawn only
        /// after both requests have answered.
        /// </summary>
        void ArticleTaskBasicTable(TaskStuInfo[] rankDatas)
        {
            dicUserTemp = new Dictionary<int, TempUserData[]>();
            Controller.Call<Routes>().GetContentCount(taskInfo.TaskID, (countData) => 
            {
                // Adds up Total across every content-count entry; for example, entries of 3 and 5
                // give taskTotalSrc = 8.
                int taskTotalSrc = 0;
                foreach (var item in countData)
                {
                    taskTotalSrc += item.Total;
                }
                Controller.Call<Routes>().GetTempUserData(taskInfo.TaskID, 0, (tempDatas) =>
                {
                    int count = 0;
                    // A student counts as complete when their number of temp rows equals
                    // taskTotalSrc exactly; with a total of 8, a student with 8 rows counts and
                    // one with 7 or 9 does not.
                    foreach (var item in rankDatas)
                    {
                        var group = from x in tempDatas where x.Uid == item.Uid select x;
                        if (group != null && group.Count() == taskTotalSrc)
                        {
                            count++;
                        }
                        // If a uid appears more than once in the rank rows, only its first group
                        // is stored.
                        if (!dicUserTemp.ContainsKey(item.Uid))
                        {
                            dicUserTemp.Add(item.Uid, group.ToArray());
                        }
                    }

                    // The third count passed to the summary bar is the number of students whose
                    // UseTime is exactly zero.
                    var group1 = from x in rankDatas where x.UseTime == 0f select x;
                    HorizontalTableItem item1 = new HorizontalTableItem(this,
                                                  rankDatas.Length,
                                                  count, 
                                                  group1.Count());
                    item1.Created(Content, item1.Show);
                    // Groups the temp rows by class id; every key comes from taskclass, the same
                    // source as dicClassInfo, so ArticleTaskCompleteTable finds an entry for each
                    // class it visits.
                    dicClassTemp = new Dictionary<int, TempUserData[]>();
                    foreach(var item in taskclass)
                    {
                        var group = from x in tempDatas where x.Cid == item.Key select x;
                        if (dicClassTemp.ContainsKey(item.Key))
                        {
                            dicClassTemp[item.Key].ToList().AddRange(group);
                            continue;
                        }
                        dicClassTemp.Add(item.Key, group.ToArray());
                    }
                    ArticleTaskCompleteTable(taskTotalSrc);
                });
            });
        }
        /// <summary>
        /// Completion for a class is its temp rows divided by its student count and then by the
        /// total content count: 40 rows, 10 students and totalSrc 8 give 40 / 10 / 8 = 0.5. The
        /// headline value is the plain mean of the class figures, not weighted by class size.
        /// </summary>
        void ArticleTaskCompleteTable(int totalSrc)
        {
            List<SliderItemInfo> items = new List<SliderItemInfo>();
            float sumVal = 0;
            foreach(var item in dicClassInfo)
            {
                var taskSrcTotal = dicClassTemp[item.Key].Length;
                var studentTotal = item.Value.Length;
                // All operands become float after the first cast, so a totalSrc of 0 yields
                // infinity or NaN here instead of throwing.
                float avg = (float)taskSrcTotal / studentTotal / totalSrc;
                SliderItemInfo info = new SliderItemInfo();
                info.name = taskclass[item.Key].ClassName;
                info.value = avg;
                items.Add(info);
                sumVal += avg;
            }
            VerticalTableItem item1 = new VerticalTableItem(this, "班级任务完成率", "平均完成率", "班级任务完成率", sumVal / dicClassInfo.Count, items, VerticalTableType.Normal, 0, TaskContentPanel);
            item1.Created(Content, item1.Show);
            // The score chart is drawn only after the completion chart, which keeps the two charts
            // in this order in Content.
            ArticleTaskScoreTable();
        }
        /// <summary>
        /// For each class this averages Score over its rank rows and tracks the highest Score,
        /// starting from 0. The chart receives the sum of the class averages, with 100 as its
        /// scale.
        /// </summary>
        void ArticleTaskScoreTable()
        {
            List<DoubleSliderItemInfo> items = new List<DoubleSliderItemInfo>();
            float sumVal = 0f;
            foreach (var item in dicClassInfo)
            {
                DoubleSliderItemInfo info = new DoubleSliderItemInfo();
                info.classname = taskclass[item.Key].ClassName;
                float val = 0f;
                float heModel = 0f;
                foreach(var item1 in item.Value)
                {
                    val += item1.Score;
                    heModel = item1.Score > heModel ? item1.Score : heModel;
                }
                info.equalValue = val / item.Value.Length;
                info.heighestValue = heModel;
                items.Add(info);
                sumVal += info.equalValue;
            }
            var item2 = new VerticalTableDoubleItem(this, "班级分数统计图", "平均分数", "最高分", "班级平均分", sumVal, items, "分", 100, VerticalTableDoubleType.Mask,TaskContentPanel);
            item2.Created(Content, item2.Show);
        }
        /// <summary>
        /// Test-task loader: fetches rank rows, then per-student time and score records, lets dp
        /// combine them, and publishes a TaskNormalData so pages opened from the buttons can read
        /// class names, students and use times.
        /// </summary>
        void OldTestTask()
        {
            dp = new DataProcessor(this);
            Controller.Call<Routes>().GetTestTaskRank(taskInfo.TaskID, (RankInfo[] infos) =>
            {
                Controller.Call<Routes>().GetTestTaskTimeScore(taskInfo.TaskID, (ExaminationTimeInfo[] timeInfos) =>
                {
                    // TestRankHandle must run before anything reads dp's dictionaries; the tab
                    // handler below and the chart methods all depend on what it fills.
                    dp.TestRankHandle(infos, taskInfo, timeInfos);
                    TaskNormalData normal = new TaskNormalData();
                    normal.ClassName = dp.ClassName;
                    normal.CSinfo = dp.DicClassStudent;
                    normal.StudentTaskUseTime = dp.StudentTaskUseTime;
                    data.AddData(normal);
                    // Tabs are rebuilt only while the NavTags GameObject still exists.
                    if (NavTags.gameObject != null)
                        InitNavtags(dp);
                    NavTags.ForeachChange((item) =>
                    {

                        UnityUtility.ClearImmediate(Content, 2, false);
                        UnityUtility.ClearImmediate(BtnParent, true);
                        if (item.index == 0)
                        {
                            // dp.Finished may fire after the overview tab has already been shown.
                            // isFinished latches the first time it fires, so later visits to the
                            // overview draw the buttons at once instead of waiting for an event
                            // that has already happened. One handler waits, and it draws only
                            // while the overview is still the open tab.
                            if (isFinished)
                                CreateTestTaskButtons();
                            else
                                dp.Finished = () =>
                                {
                                    isFinished = true;
                                    if (NavTags.ActiveItem() == item)
                                        CreateTestTaskButtons();
                                };
                        }
                        else
                        {
                            // Finds the class id whose name equals the tab label; it stays 0 if
                            // nothing matches, and then CreateTestTaskButtons would treat the tab
                            // as the overview.
                            int cid = 0;
                            foreach (var classes in dp.ClassName)
                            {
                                if (item.FindChild<Text>(string.Empty).text == classes.Value)
                                {
                                    cid = classes.Key;
                                }
                            }
                            // With a non-zero cid this call adds only the three buttons and
                            // returns before the whole-task tables, so the class charts below are
                            // the only tables on the tab.
                            CreateTestTaskButtons(cid);
                            // Adds the class summary bar for the class matching the tab label; its
                            // click handler opens the rank view with the shared data model.
                            foreach (var kv in dp.ClassName)
                            {
                                if (kv.Value == item.FindChild<Text>(string.Empty).text)
                                {
                                    dp.AddHorizontalTable(kv.Key, Content, () =>
                                    {
                                        Controller.Call<Page>().ToTaskRankView(this, data);
                                    });
                                }
                            }

                            AddTestClassCompleteTable(cid);
                            AddTestClassMaskTable(cid);
                            if (taskInfo.TaskType != 1)
                                AddTestClassCorrectTable(cid);
                            AddTestClassLoreTable(cid);
                            AddTestClassTimeTable(cid);
                        }

                    }, true);
                });
            });
        }
        /// <summary>
        /// Default loader: fetches rank rows and sorts students by how many lore points they have.
        /// It publishes a TaskNormalData and draws the task overview on tab 0, or one class's
        /// figures on the other tabs.
        /// </summary>
        public void BasicHandler(TaskInfo task)
        {
            Controller.Call<Routes>().GetTaskRank(task.TaskID, (RankInfo[] datas) =>
            {
                int totalstu = datas.Length;
                // With TotalLoreCount 5, a student with 3 lore ids is studying, one with 5 is
                // complete, and one with 0 falls in neither group.
                var studyStudent = from x in datas where x.LorePointID.Length < x.TotalLoreCount && x.LorePointID.Length > 0 select x;
                var compeleteStudent = from x in datas where x.LorePointID.Length == x.TotalLoreCount select x;
                foreach (var item in datas)
                {
                    if (!taskclass.ContainsKey(item.Cid))
                    {
                        taskclass.Add(item.Cid, item);
                    }
                }
                InitNavtags(taskclass);
                TaskNormalData normal = new TaskNormalData();
                // First() needs at least one rank row; an empty result throws
                // InvalidOperationException before any tab is built.
                normal.lorePoints = datas.First().TotalLoreCount;
                normal.ClassName = new Dictionary<int, string>();
                foreach (var item in taskclass)
                {
                    normal.ClassName.Add(item.Key, item.Value.ClassName);
                }
                normal.compeleteStudent = compeleteStudent.ToArray();
                normal.studyStudent = studyStudent.ToArray();
                normal.rankTotal = datas;
                // Adding the TaskNormalData to the shared model lets the rank and lore pages
                // opened from the buttons read the rank, class and completion lists.
                data.AddData(normal);

                NavTags.ForeachChange((item) =>
                {
                    if (item.index == 0)
                    {
                        UnityUtility.ClearImmediate(Content, 2, false);
                        UnityUtility.ClearImmediate(BtnParent, true);
                        AddButton1(compeleteStudent);
                        CreateTaskItem("任务班级个数", taskclass.Count + "个", () =>
                        {
                            Controller.Call<Page>().ToTaskRankView(this, data);
                        });
                        CreateTaskItem("查看知识点完成详情", string.Empty, () =>
                        {
                            Controller.Call<Page>().ToLorePointView(this, data);
                        });
                        // Students who are neither studying nor complete are those with no lore
                        // ids: 30 rows with 10 studying and 12 complete give 8.
                        int studyCount = datas.Length - studyStudent.Count() - compeleteStudent.Count();
                        HorizontalTableItem htItem = new HorizontalTableItem(this, datas.Length, compeleteStudent.Count(), studyCount);
                        htItem.Created(Content,htItem.Show);
                        List<float> early = new List<float>();
                        foreach(var curclass in taskclass)
                        {
                            early.Add((float)compeleteStudent.Where(x => x.Cid == curclass.Key).Count() / (float)datas.Where(x => x.Cid == curclass.Key).Count());
                        }
                        // Called without a cid, ComTable charts every class.
                        ComTable(datas, studyStudent, compeleteStudent, taskclass);

                        AddGeneralScoreTable(datas);

                        AddGeneralTotalLore(datas);

                        AddGeneralTimeTable(datas);
                    }
                    else
                    {
                        UnityUtility.ClearImmediate(Content, 2, false);
                        UnityUtility.ClearImmediate(BtnParent, true);
                        // The class id is taken from the selected tab's label by matching class
                        // names, and it stays 0 when no name matches.
                        int cid = 0;
                        foreach(var item1 in taskclass)
                        {
                            if(item.FindChild<Text>(string.Empty).text == item1.Value.ClassName)
                            {
                                cid = item1.Key;
                            }
                        }
                        AddButton1(compeleteStudent);
                        CreateTaskItem("任务班级", taskclass.Count + "个班", delegate ()
                        {
                            Controller.Call<Page>().ToTaskRankView(this, data);
                        });
                        CreateTaskItem("查看知识点完成详情", string.Empty, () =>
                        {
                            // The lore button builds its own DataModel holding the task data, the
                            // task and a ClassInfo for the class whose tab is open. It looks the
                            // class up again when clicked, so the page opens filtered to that
                            // class.
                            DataModel dm = new DataModel();
                            dm.AddData(normal);
                            dm.AddData(task);
                            ClassInfo info = new ClassInfo();
                            foreach(var classinfo in taskclass)
                            {
                                if(item.FindChild<Text>(string.Empty).text == classinfo.Value.ClassName)
                                {
                                    cid = classinfo.Key;
                                    info.Cid = classinfo.Key;
                                    info.ClassName = classinfo.Value.ClassName;
                                    dm.AddData(info);
                                }
                            }
                            Controller.Call<Page>().ToLorePointView(this, dm);
                        });
                        Debug.LogError(cid);
                        var curClassRank = from x in datas where x.Cid == cid select x;
                        var curClassRankTotal = from x in datas where x.Cid == cid select x;
                        var curClassRankStudy = from x in studyStudent where x.Cid == cid select x;
                        var curClassRankCom = from x in compeleteStudent where x.Cid == cid select x;
                        // s1 is the class size, s2 the students studying, s3 the students
                        // complete, and s4 the rest, who have no lore ids; the bar receives total,
                        // complete and s4.
                        int s1 = curClassRankTotal.Count();
                        int s2 = curClassRankStudy.Count();
                        int s3 = curClassRankCom.Count();
                        int s4 = s1 - s2 - s3;
                        HorizontalTableItem classTableItem = new HorizontalTableItem(this, s1, s3, s4);
                        classTableItem.Created(Content, classTableItem.Show);
                        ComTable(datas, studyStudent, compeleteStudent, taskclass, cid);
                        // The class charts use the RankInfo[] overloads, which work from this
                        // class's rows alone instead of dp.
                        AddClassMaskTable(curClassRank.ToArray());

                        AddClassLoreTable(curClassRank.ToArray());

                        AddClassTimeTable(curClassRank.ToArray());
                    }
                }, true);
            });
        }
        /// <summary>
        /// Each class row shows that class's mean use time, but the headline is the sum of all
        /// students' time divided by all students. Larger classes therefore weigh more in the
        /// headline than in the rows. The scale is the largest single UseTime, cut to an int.
        /// </summary>
        private void AddGeneralTimeTable(RankInfo[] datas)
        {
            List<SliderItemInfo> items = new List<SliderItemInfo>();
            float sumvalue = 0;
            foreach (var curclass in taskclass)
            {
                var arr = (from x in datas where x.Cid == curclass.Key select x).ToArray();
                float time = GetClassTotalTime(arr);
                sumvalue += time;
                SliderItemInfo info = new SliderItemInfo();
                info.name = curclass.Value.ClassName;
                info.value = time / arr.Length;
                items.Add(info);
            }
            float value = sumvalue / datas.Length;
            VerticalTableItem item2 = new VerticalTableItem(this, "班级任务用时统计图", "平均用时", "班级平均用时", value, items, VerticalTableType.TimeTalbe, (int)GetMaxUseTime(datas),TaskContentPanel);
            item2.Created(Content, item2.Show);
        }
        /// <summary>
        /// Starts at 0, so an empty array returns 0 and negative times never raise the maximum.
        /// </summary>
        float GetMaxUseTime(RankInfo[] datas)
        {
            float max = 0;
            foreach (var item in datas)
            {
                max = max < item.UseTime ? item.UseTime : max;
            }
            return max;
        }
        float GetClassTotalTime(RankInfo[] curClassRank)
        {
            float time = 0;
            foreach (var item in curClassRank)
            {
                time += item.UseTime;
            }
            return time;
        }
        /// <summary>
        /// For each class, equalValue is the mean number of lore ids per student, and heighestValue
        /// is the share of students who completed all points. A class with 2, 3, 5 and 5 of 5 gives
        /// 3.75 and 0.5. The headline is the mean of the class averages, and the scale is the first
        /// row's TotalLoreCount.
        /// </summary>
        void AddGeneralTotalLore(RankInfo[] datas)
        {
            float value = 0;
            List<DoubleSliderItemInfo> items = new List<DoubleSliderItemInfo>();
            foreach (var curClass in taskclass)
            {
                var arr = (from x in datas where x.Cid == curClass.Key select x).ToArray();
                DoubleSliderItemInfo info = new DoubleSliderItemInfo();
                info.equalValue = (float)GetLoreNum(arr) / arr.Length;
                info.classname = curClass.Value.ClassName;
                info.heighestValue = (float)(from x in arr where x.LorePointID.Length == x.TotalLoreCount select x).Count() / arr.Length;
                items.Add(info);
                value += info.equalValue;
            }
            VerticalTableDoubleItem item4 = new VerticalTableDoubleItem(this, "班级知识点学习个数统计图", "平均学习知识点个数图", "班级知识点平均完成个数", "班级平均学习知识点个数",
                value / taskclass.Count, items,
                "个", (float)datas.First().TotalLoreCount, VerticalTableDoubleType.LorePoint, TaskContentPanel);
            item4.Created(Content, item4.Show);
        }

        int GetLoreNum(RankInfo[] datas)
        {
            int num = 0;
            foreach (var item in datas)
            {
                num += item.LorePointID.Length;
            }
            return num;
        }

        /// <summary>
        /// A cid of 0 means every class and averages the class ratios; any other cid charts only
        /// that class, and its ratio becomes the headline. A real class with id 0 therefore cannot
        /// be charted alone.
        /// </summary>
        void ComTable(RankInfo[] taskTotalStudent, IEnumerable<RankInfo> studyStudent, IEnumerable<RankInfo> compeleteStudent, Dictionary<int, RankInfo> taskclass, int cid = 0)
        {

            if (cid == 0)
            {
                List<SliderItemInfo> infos = new List<SliderItemInfo>();
                float sumvalue = 0f;
                foreach (var item in taskclass)
                {
                    SliderItemInfo info = new SliderItemInfo();
                    info.name = taskclass[item.Key].ClassName;
                    // Completion ratio per class, for example 12 complete out of 30 rows gives
                    // 0.4; every class in taskclass came from at least one row, so the divisor is
                    // at least 1.
                    info.value = (float)compeleteStudent.Where(x => x.Cid == item.Key).Count() / (float)taskTotalStudent.Where(x => x.Cid == item.Key).Count();
                    sumvalue += info.value;
                    infos.Add(info);
                }
                VerticalTableItem item3 = new VerticalTableItem(this, "班级任务完成率统计图", "平均完成率", "班级任务完成率", 
                    sumvalue / taskclass.Count, infos,
                    VerticalTableType.Normal, 0,TaskContentPanel);
                item3.Created(Content, item3.Show);
            }
            else
            {
                List<SliderItemInfo> infos = new List<SliderItemInfo>();
                float sumvalue = 0f;
                foreach (var item in taskclass)
                {
                    if (item.Key == cid)
                    {
                        SliderItemInfo info = new SliderItemInfo();
                        info.name = taskclass[item.Key].ClassName;
                        info.value = (float)compeleteStudent.Where(x => x.Cid == item.Key).Count() / (float)taskTotalStudent.Where(x => x.Cid == item.Key).Count();
                        sumvalue += info.value;
                        infos.Add(info);
                    }
                }
                VerticalTableItem item3 = new VerticalTableItem(this, "班级任务完成率统计图", "平均完成率", "班级任务完成率",
                    sumvalue, infos,
                    VerticalTableType.Normal, 0,TaskContentPanel);
                item3.Created(Content, item3.Show);


            }
        }
        /// <summary>
        /// Each class row has its mean and highest TotalScore, and the headline is the sum of the
        /// class means. The scale is 10 points per lore point, so 5 lore points give a scale of 50.
        /// </summary>
        public void AddGeneralScoreTable(RankInfo[] datas)
        {

            // add table
            List<DoubleSliderItemInfo> items = new List<DoubleSliderItemInfo>();
            float sumVal = 0;
            foreach (var classes in taskclass)
            {
                DoubleSliderItemInfo item = new DoubleSliderItemInfo();
                item.classname = classes.Value.ClassName;
                var infos = from x in datas where x.Cid == classes.Key select x;
                item.equalValue = GetEqualScore(infos);
                item.heighestValue = GetHeighestScore(infos);
                items.Add(item);
                sumVal += item.equalValue;
            }
            VerticalTableDoubleItem item2 = new VerticalTableDoubleItem(this, "班级分数统计图", "平均分数", "最高分", "班级平均分", 
                sumVal, items, "分", 
                datas.First().TotalLoreCount * 10, VerticalTableDoubleType.Mask,TaskContentPanel);
            item2.Created(Content, item2.Show);
        }
        float GetHeighestScore(IEnumerable<RankInfo> classInfo)
        {
            float val = 0f;
            foreach (var item in classInfo)
            {
                val = val < item.TotalScore ? item.TotalScore : val;
            }
            return val;
        }

        /// <summary>
        /// Divides by the element count after summing, so an empty sequence gives 0 / 0, which is
        /// NaN for floats.
        /// </summary>
        float GetEqualScore(IEnumerable<RankInfo> classInfo)
        {
            float val = 0f;
            foreach (var item in classInfo)
            {
                val += item.TotalScore;
            }
            return val / classInfo.Count();
        }
        /// <summary>
        /// Adds just the task-name button, which opens the task details page with the shared data
        /// model.
        /// </summary>
        void AddButton1(IEnumerable<RankInfo> compeleteStudent)
        {
            
            CreateTaskItem("任务名称", taskInfo.TaskName, () =>
            {
                Controller.Call<Page>().ToTaskDetails(this, data);
            });
         }
        /// <summary>
        /// The loop adds three buttons in a fixed order: name, class count and lore details. A cid
        /// of 0 then draws the whole-task tables from dp, and any other cid stops after the
        /// buttons.
        /// </summary>
        void CreateTestTaskButtons(int cid = 0)
        {
            for (int i = 0; i < 3; i++)
            {
                if (i == 0)
                {
                    CreateTaskItem("任务名称", taskInfo.TaskName, () =>
                    {
                        Controller.Call<Page>().ToExaminationAnswerView(this, DataModel.CreateDatas(taskInfo));
                });
            }
                if (i == 1)
            {
                CreateTaskItem("任务班级个数", dp.DicClassStudent.Keys.Count.ToString() + "个", () =>
                {
                    Controller.Call<Page>().ToTaskRankView(this, data);
                });
            }
                if (i == 2)
            {
                CreateTaskItem("查看知识点完成详情", string.Empty, () =>
                {
                    // Reads the TaskNormalData that OldTestTask put in the model, so this button
                    // belongs to the test-task path.
                    TaskNormalData normal = data.GetData<TaskNormalData>();
                    normal.taskName = taskInfo.TaskName;
                    List<LayerTree> lt = new List<LayerTree>();
                    // Keeps layer-tree rows whose id3 is among this task's lore ids in
                    // dp.TaskLores; the task id must be a key there, or the lookup throws.
                    SourceSqlDataMger.Instance.Get<LayerTree>((datas) =>
                    {
                        foreach (var sno in datas)
                        {
                            if (dp.TaskLores[taskInfo.TaskID].Contains(sno.id3))
                            {
                                lt.Add(sno);
                            }
                        }
                    });

                    // normal.Layer is the same list object the callback fills, so it holds
                    // whatever rows the callback has added by the time the lore page reads it.
                    normal.Layer = lt;
                    normal.All = dp.AllStudent;
                    normal.LoreStudent = dp.LoreStudent;
                    normal.CSinfo = dp.DicClassStudent;
                    normal.ClassName = dp.ClassName;
                    normal.taskName = taskInfo.TaskName;
                    normal.StudentLorePointAccuracy = dp.StudentLorePointAccuracy;
                    normal.dp = dp;
                    // For a class tab, any ClassInfo already in the model is reused and given the
                    // new Cid, otherwise one is added; with cid 0 any ClassInfo already present is
                    // left as it is.
                    if (cid != 0)
                    {
                        if (data.GetData<ClassInfo>() == null)
                        {
                            ClassInfo info = new ClassInfo();
                            info.Cid = cid;
                            data.AddData(info);
                            Controller.Call<Page>().ToLorePointView(this, data);
                        }
                        else
                        {
                            data.GetData<ClassInfo>().Cid = cid;
                            Controller.Call<Page>().ToLorePointView(this, data);
                        }

                    }
                    else
                    {
                        Controller.Call<Page>().ToLorePointView(this, data);
                    }
                });
            }
        }
            if (cid != 0) return;
            // Passes the total student count, the complete count and the no-answer count from dp,
            // plus a true flag that the other bars do not pass.
            HorizontalTableItem hti = new HorizontalTableItem(this, dp.AllStudent.Count, dp.OneComplete.Count, dp.NoAnswer.Count, true);
            hti.Created(Content, () =>
            {
                hti.Show();
            });
            // The whole-task charts come from dp and are drawn in this order: completion, score,
            // correctness, time.
            dp.AddTestTaskCompleteTable(Content,TaskContentPanel);

            dp.AddTestTaskScoreTable(Content,TaskContentPanel);

            dp.AddTestTaskCorrectTable(Content,TaskContentPanel);

            dp.AddTestTimeTable(Content,TaskContentPanel);
        }

        /// <summary>
        /// Every button goes under BtnParent, which the tab handlers clear, so buttons last only
        /// until the next tab change.
        /// </summary>
        void CreateTaskItem(string head, string body, UnityAction action)
        {
            TaskSmallItem item = new TaskSmallItem(this, head, body, action);
            item.Created(BtnParent, item.Show);
        }

        /// <summary>
        /// Clears the tab strip and uses the child "Item(1)" as a template, adding one child per
        /// entry in dp.ClassName. It then collects NavTagsItem components in hierarchy order, so
        /// index 0 is the overview and the class tabs follow. The array size comes from
        /// DicClassStudent, and ElementAt throws if fewer NavTagsItem children exist.
        /// </summary>
        void InitNavtags(DataProcessor dp)
        {
            UnityUtility.ClearImmediate(NavTags.GetComponent<RectTransform>(), 1, false);
            Toggle item = NavTags.GetComponent<RectTransform>().FindChild<Toggle>("Item(1)");
            foreach (var className in dp.ClassName)
            {

                UnityUtility.AddChild(NavTags.GetComponent<RectTransform>(), item.gameObject);
                item.FindChild<Text>(string.Empty).text = className.Value;
                item.gameObject.SetActive(true);
            }
            NavTagsItem[] items = new NavTagsItem[dp.DicClassStudent.Keys.Count + 1];
            for (int i = 0; i < items.Length; i++)
            {
                items[i] = NavTags.GetComponentsInChildren<NavTagsItem>().ElementAt(i);
            }
            NavTags.items = items;
        }
         /// <summary>
         /// Same tab build as the DataProcessor overload, but driven by the taskclass dictionary,
         /// so the tabs follow its key order and its class names.
         /// </summary>
         void InitNavtags(Dictionary<int, RankInfo> taskClasses)
        {
            UnityUtility.ClearImmediate(NavTags.GetComponent<RectTransform>(), 1, false);
            Toggle item = NavTags.GetComponent<RectTransform>().FindChild<Toggle>("Item(1)");
            foreach (var className in taskClasses)
            {

                UnityUtility.AddChild(NavTags.GetComponent<RectTransform>(), item.gameObject);
                item.FindChild<Text>(string.Empty).text = className.Value.ClassName;
                item.gameObject.SetActive(true);
            }
            NavTagsItem[] items = new NavTagsItem[taskClasses.Count + 1];
            for (int i = 0; i < items.Length; i++)
            {
                items[i] = NavTags.GetComponentsInChildren<NavTagsItem>().ElementAt(i);
            }
            NavTags.items = items;
        }
         /// <summary>
         /// Clears the loading state after the base back navigation so the next view does not start
         /// with a loader showing.
         /// </summary>
         public override void Back()
        {
            base.Back();
            ViewWrapper.LoadingState(false);
        }

        /// <summary>
        /// Builds the three summary buttons against a given view. The name button fetches task lore
        /// first, then creates or updates the TaskNormalData with dp's students. The lore button
        /// removes any ClassInfo, so the lore page shows every class. The second and third buttons
        /// dereference TaskNormalData, so one must already be in the model.
        /// </summary>
        void AddButton(string taskname, ViewBase view)
        {
            for (int i = 0; i < 3; i++)
            {
                if (i == 0)
                {
                    CreateTaskItem("任务名称", taskname, delegate ()
                    {
                        Controller.Call<Routes>().GetTaskLore((datas) =>
                        {
                            if (data.GetData<TaskNormalData>() == null)
                            {
                                TaskNormalData normal = new TaskNormalData();
                                normal.All = dp.AllStudent;
                                normal.Complete = dp.OneComplete;
                                normal.type = TaskItemType.Unintertactable;
                                data.AddData(normal);
                            }
                            else
                            {
                                data.GetData<TaskNormalData>().All = dp.AllStudent;
                                data.GetData<TaskNormalData>().Complete = dp.OneComplete;
                                data.GetData<TaskNormalData>().type = TaskItemType.Unintertactable;
                            }
                            Controller.Call<Page>().ToTaskDetails(view, data);
                        });
                    });
                }
                if (i == 1)
                {
                    CreateTaskItem("任务班级个数", dp.DicClassStudent.Keys.Count.ToString() + "个", delegate ()
                       {
                           data.GetData<TaskNormalData>().lorePoints = dp.Curlore;
                           Controller.Call<Page>().ToTaskRankView(this, data);
                       });
                }
                if (i == 2)
                {
                    CreateTaskItem("查看知识点完成详情", string.Empty, delegate ()
                    {
                        data.GetData<TaskNormalData>().dp = dp;
                        if (data.GetData<ClassInfo>() == null)
                        {
                            Controller.Call<Page>().ToLorePointView(view, data);
                        }
                        else
                        {
                            data.RemoveData(data.GetData<ClassInfo>());
                            Controller.Call<Page>().ToLorePointView(view, data);
                        }
                    });
                }
            }
        }
        /// <summary>
        /// Class version of AddButton: identical name button, but the lore button sets or adds a
        /// ClassInfo carrying cid, so the lore page opens filtered to that class.
        /// </summary>
        void AddClassButton(string taskname, ViewBase view, int cid)
        {
            for (int i = 0; i < 3; i++)
            {
                if (i == 0)
                {
                    CreateTaskItem("任务名称", taskname, delegate ()
                    {
                        Controller.Call<Routes>().GetTaskLore((datas) =>
                        {
                            if (data.GetData<TaskNormalData>() == null)
                            {
                                TaskNormalData normal = new TaskNormalData();
                                normal.All = dp.AllStudent;
                                normal.Complete = dp.OneComplete;
                                normal.type = TaskItemType.Unintertactable;
                                data.AddData(normal);
                            }
                            else
                            {
                                data.GetData<TaskNormalData>().All = dp.AllStudent;
                                data.GetData<TaskNormalData>().Complete = dp.OneComplete;
                                data.GetData<TaskNormalData>().type = TaskItemType.Unintertactable;
                            }
                            Controller.Call<Page>().ToTaskDetails(view, data);
                        });
                    });
                }
                if (i == 1)
                {
                    CreateTaskItem("任务班级", dp.DicClassStudent.Keys.Count.ToString() + "个班", delegate ()
                    {
                        Controller.Call<Page>().ToTaskRankView(this, data);
                    });
                }
                if (i == 2)
                {
                    CreateTaskItem("查看知识点完成详情", string.Empty, delegate ()
                      {
                          data.GetData<TaskNormalData>().dp = dp;
                          if (data.GetData<ClassInfo>() == null)
                          {
                              ClassInfo info = new ClassInfo();
                              info.Cid = cid;
                              data.AddData(info);
                              Controller.Call<Page>().ToLorePointView(view, data);
                          }
                          else
                          {
                              data.GetData<ClassInfo>().Cid = cid;
                              Controller.Call<Page>().ToLorePointView(view, data);
                          }
                      });
                }
            }

        }
        /// <summary>
        /// Each student's score is turned into a fraction: of TestTaskScore for type 6, or of
        /// Curlore * 10 otherwise. Students with no score fall in bin 0. The headline is the mean
        /// over classes of each class's average, scaled by 10 / Curlore and divided by 100: a class
        /// average of 40 with Curlore 5 gives 40 * 2 / 100 = 0.8.
        /// </summary>
        void AddClassMaskTable(int cid)
        {
            float sumvalue = 0f;
            nor = new float[10];
            foreach (var stu in dp.DicClassStudent[cid])
            {
                if (dp.StudentScore.ContainsKey(stu))
                {
                    float transValue;
                    if (taskInfo.TaskType == 6)
                    {
                        transValue = dp.StudentScore[stu] / dp.TestTaskScore;
                    }
                    else
                    {
                        transValue = dp.StudentScore[stu] / (dp.Curlore * 10);
                    }
                    NorProcessor(transValue, nor);
                }
                else
                {
                    NorProcessor(0, nor);
                }
            }
            foreach (var score in dp.ClassScore)
            {
                sumvalue += score.Value / dp.DicClassStudent[score.Key].Count;
            }
            float value1 = (sumvalue / dp.DicClassStudent.Count) * (10f / dp.Curlore);
            LineTableItem item = new LineTableItem(this, value1 / 100, "班级分数分布图", "平均分数", "班级平均分数",
                               nor, "分", dp.DicClassStudent[cid].Count);
            item.Created(Content, item.Show);
        }
        /// <summary>
        /// Works from this class's rows only. The loop variable named data hides the view's data
        /// field inside the loop. The headline is the mean TotalScore scaled by 10 / curlorecount
        /// and divided by 100: scores 30 and 40 with 5 lore points give 35 * 2 / 100 = 0.7.
        /// </summary>
        void AddClassMaskTable(RankInfo[] datas)
        {
            float sumvalue = 0f;
            nor = new float[10];
            int curlorecount = datas.First().TotalLoreCount;
            foreach (var data in datas)
            {
                NorProcessor((data.TotalScore / (curlorecount * 10)), nor);
                sumvalue += data.TotalScore;
            }
            float value1 = (sumvalue / datas.Count()) * (10f / curlorecount);
            LineTableItem item = new LineTableItem(this, value1 / 100, "班级分数分布图", "平均分数", "班级平均分数",
                               nor, "分", datas.Count(), 100, false);
            item.Created(Content, item.Show);
        }
        /// <summary>
        /// Builds the same per-student histogram as the cid overload of AddClassMaskTable, but the
        /// headline is this class alone. That is its total score divided by its size and by
        /// TestTaskScore: 450 over 10 students on a 100-point test gives 0.45.
        /// </summary>
        void AddTestClassMaskTable(int cid)
        {
            float sumvalue = 0f;
            nor = new float[10];
            int sumstu = 0;
            foreach (var stu in dp.DicClassStudent[cid])
            {
                if (dp.StudentScore.ContainsKey(stu))
                {
                    float transValue;
                    if (taskInfo.TaskType == 6)
                    {
                        transValue = dp.StudentScore[stu] / dp.TestTaskScore;
                    }
                    else
                    {
                        transValue = dp.StudentScore[stu] / (dp.Curlore * 10);
                    }
                    NorProcessor(transValue, nor);
                }
                else
                {
                    NorProcessor(0, nor);
                }
            }
            LineTableItem item = new LineTableItem(this, (dp.ClassScore[cid] / dp.DicClassStudent[cid].Count) / dp.TestTaskScore, "班级分数分布图", "平均分数", "班级平均分数", nor, "分", dp.DicClassStudent[cid].Count, 100, true);
            item.Created(Content, () =>
            {
                item.Show();
            });
        }
        /// <summary>
        /// Each student's sources are taken as a fraction of dp.taskSourcePoint. Students without a
        /// source entry fall in bin 0, and if the class has no entry at all its students add
        /// nothing to the histogram.
        /// </summary>
        void AddClassCompleteTable(int cid)
        {
            float sumval = 0f;
            foreach (var sum in dp.ClassTaskAccuracy)
            {
                sumval += sum.Value;
            }
            nor = new float[10];
            foreach (var item in dp.DicClassStudent[cid])
            {
                if (dp.ClassStudentSources.ContainsKey(cid))
                {
                    if (!dp.ClassStudentSources[cid].ContainsKey(item))
                    {
                        NorProcessor(0,nor);
                        continue;
                    }
                    float val = (float)dp.ClassStudentSources[cid][item] / (float)dp.taskSourcePoint;
                    NorProcessor(val, nor);
                }
            }
            LineTableItem item1 = new LineTableItem(this, (float)dp.ClassComplete[cid].Count / (float)dp.DicClassStudent.Keys.Count, "班级完成率分布图", "班级平均完成率", "班级任务完成率", nor, "%", dp.DicClassStudent[cid].Count);
            item1.Created(Content, () =>
            {
                item1.Show();
            });
        }

        /// <summary>
        /// Bins the completion value of every student in this class; the headline is the class's
        /// complete count over its size, so 6 of 20 gives 0.3.
        /// </summary>
        void AddTestClassCompleteTable(int cid)
        {
            float sumval = 0f;
            foreach (var sum in dp.classCompleteAccuray)
            {
                sumval += sum.Value / dp.DicClassStudent[sum.Key].Count;
            }
            nor = new float[10];
            foreach (var item in dp.studentCompleteAccuray)
            {
                if (dp.DicClassStudent[cid].Contains(item.Key))
                {
                    float val = item.Value;
                    NorProcessor(val, nor);
                }
            }

            LineTableItem item1 = new LineTableItem(this, (float)dp.ClassComplete[cid].Count / (float)dp.DicClassStudent[cid].Count, "班级完成率分布图", "班级平均完成率", "班级任务完成率", nor, "%", dp.DicClassStudent[cid].Count);
            item1.Created(Content, () =>
            {
                item1.Show();
            });
        }
        /// <summary>
        /// The scale is rounded up to a multiple of 5, with 5 as the minimum: 3 becomes 5, 7
        /// becomes 10, and 10 stays 10. Each student's lore count is binned against it, and the
        /// headline is the class mean divided by the scale.
        /// </summary>
        void AddClassLoreTable(RankInfo[] datas)
        {
            int maxLore = datas.First().TotalLoreCount;
            if (maxLore <= 5)
            {
                maxLore = 5;
            }
            else
            {
                maxLore = (int)Mathf.Ceil((float)maxLore / 5f) * 5;
            }
            float sumLore = 0f;
            nor = new float[10];
            foreach (var dt in datas)
            {
                float val = 0;
                val = (float)dt.LorePointID.Length / (float)maxLore;
                NorProcessor(val, nor);
                sumLore += dt.LorePointID.Length;
            }
            LineTableItem item = new LineTableItem(this, sumLore / datas.Length / maxLore,
                                                   "知识点完成个数统计图", "平均完成个数", "平均知识点完成个数",
                                                   nor, "个", datas.Length, maxLore, false);
            item.Created(Content, item.Show);
        }
        /// <summary>
        /// Same rounding of the scale as the RankInfo overload. The histogram covers this class,
        /// but the headline is the mean over all classes of their per-student lore averages,
        /// divided by the scale.
        /// </summary>
        void AddClassLoreTable(int cid)
        {
            int maxLore = 0;
            if (dp.Curlore <= 5)
            {
                maxLore = 5;
            }
            else
            {
                maxLore = (int)Mathf.Ceil((float)dp.Curlore / 5f) * 5;
            }
            float sumLore = 0f;
            nor = new float[10];
            foreach (var item in dp.ClassLorePointComplete)
            {
                sumLore += (float)item.Value / (float)dp.DicClassStudent[item.Key].Count;
            }
            foreach (var item in dp.DicClassStudent[cid])
            {
                float val = 0;
                if (dp.StudentCompleteLorePoint.ContainsKey(item))
                {
                    val = (float)dp.StudentCompleteLorePoint[item].Count / (float)maxLore;
                }
                NorProcessor(val, nor);
            }
            LineTableItem item1 = new LineTableItem(this, sumLore / dp.DicClassStudent.Keys.Count / maxLore,
                                                    "知识点完成个数统计图", "平均完成个数", "平均知识点完成个数", nor, "个", dp.DicClassStudent[cid].Count, maxLore);
            item1.Created(Content, item1.Show);
        }
        /// <summary>
        /// Like AddClassLoreTable(int), except the headline uses only this class's completed lore
        /// points divided by its size and by the rounded scale.
        /// </summary>
        void AddTestClassLoreTable(int cid)
        {
            int maxLore = 0;
            if (dp.Curlore <= 5)
            {
                maxLore = 5;
            }
            else
            {
                maxLore = (int)Mathf.Ceil((float)dp.Curlore / 5f) * 5;
            }
            float sumLore = 0f;
            nor = new float[10];
            foreach (var item in dp.ClassLorePointComplete)
            {
                sumLore += (float)item.Value / (float)dp.DicClassStudent[item.Key].Count;
            }
            foreach (var item in dp.DicClassStudent[cid])
            {
                float val = 0;
                if (dp.StudentCompleteLorePoint.ContainsKey(item))
                {
                    val = (float)dp.StudentCompleteLorePoint[item].Count / (float)maxLore;
                }
                NorProcessor(val, nor);
            }
            LineTableItem item1 = new LineTableItem(this, (float)dp.ClassLorePointComplete[cid] / (float)dp.DicClassStudent[cid].Count / maxLore,
                                                    "知识点完成个数统计图", "平均完成个数", "平均知识点完成个数", nor, "个", dp.DicClassStudent[cid].Count, maxLore);
            item1.Created(Content, item1.Show);
        }
        /// <summary>
        /// Bins each student's accuracy in this class, with missing students in bin 0; the headline
        /// is the sum of every class's accuracy entry divided by the number of classes.
        /// </summary>
        void AddClassCorrectTable(int cid)
        {
            nor = new float[10];
            float sumCorrect = 0f;
            foreach (var item in dp.DicClassStudent[cid])
            {
                if (dp.StudentTaskAccuracy.ContainsKey(item))
                {
                    NorProcessor(dp.StudentTaskAccuracy[item], nor);
                }
                else
                {
                    NorProcessor(0, nor);
                }
            }
            foreach (var item in dp.ClassTaskAccuracy)
            {
                sumCorrect += item.Value;
            }
            LineTableItem item1 = new LineTableItem(this, sumCorrect / dp.DicClassStudent.Count,
                                                     "班级任务平均正确率统计图", "平均正确率", "班级平均正确率", nor, "%", dp.DicClassStudent[cid].Count);
            item1.Created(Content, item1.Show);
        }
        /// <summary>
        /// The headline divides this class's ClassTaskAccuracy entry by its size, which makes it a
        /// per-student mean of the class total.
        /// </summary>
        void AddTestClassCorrectTable(int cid)
        {
            nor = new float[10];
            float sumCorrect = 0f;
            foreach (var item in dp.DicClassStudent[cid])
            {
                if (dp.StudentTaskAccuracy.ContainsKey(item))
                {
                    NorProcessor(dp.StudentTaskAccuracy[item], nor);
                }
                else
                {
                    NorProcessor(0, nor);
                }
            }
            LineTableItem item1 = new LineTableItem(this, dp.ClassTaskAccuracy[cid] / dp.DicClassStudent[cid].Count,
                                                     "班级任务平均正确率统计图", "平均正确率", "班级平均正确率", nor, "%",
                                                     dp.DicClassStudent[cid].Count);
            item1.Created(Content, item1.Show);
        }

        /// <summary>
        /// Picks the unit from dp.MaxUseTime in seconds. Under 300 it uses seconds, with the scale
        /// rounded up to a multiple of 60: 130 gives 180. Between 300 and 18000 it uses minutes,
        /// rounded up to a multiple of 5: 1000 s is about 16.7 min, which gives 20, and trnValue is
        /// 1200 s. Exactly 300 or 18000 matches no branch and leaves trnValue at 0.
        /// </summary>
        void AddClassTimeTable(int cid)
        {
            nor = new float[10];
            string unit = string.Empty;
            int maxTime = 0;
            int trnValue = 0;
            if (dp.MaxUseTime < 300)
            {
                unit = "秒";
                maxTime = (int)Mathf.Ceil(dp.MaxUseTime / 60f) * 60;
                trnValue = maxTime;
            }
            if (dp.MaxUseTime > 300 && dp.MaxUseTime < 18000)
            {
                unit = "分";
                maxTime = (int)Mathf.Ceil(dp.MaxUseTime / 60f / 5f) * 5;
                trnValue = maxTime * 60;
            }
            if (dp.MaxUseTime > 18000)
            {
                unit = "小时";
                maxTime = (int)Mathf.Ceil(dp.MaxUseTime / 60f / 60f) * 5;
                trnValue = maxTime * 3600;
            }
            foreach (var item in dp.DicClassStudent[cid])
            {
                if (dp.StudentTaskUseTime.ContainsKey(item))
                {
                    // Each student's time is divided by trnValue, the scale in seconds, before
                    // binning.
                    NorProcessor((float)dp.StudentTaskUseTime[item] / trnValue, nor);
                }
                else
                {
                    NorProcessor(0, nor);
                }
            }

            float sumUseTime = 0f;
            foreach (var sum in dp.ClassUseTime)
            {
                sumUseTime += sum.Value / dp.DicClassStudent[sum.Key].Count;
            }
            LineTableItem item1 = new LineTableItem(this, (sumUseTime / dp.DicClassStudent.Count) / trnValue,
                                                    "任务用时分布图", "平均时间", "班级平均用时", nor, unit, dp.DicClassStudent[cid].Count, maxTime);
            item1.Created(Content, item1.Show);
        }
        /// <summary>
        /// Works from this class's rows only. Mathf.Max keeps the seconds scale at 60 or more, so a
        /// class with all times at 0 still gets a 60-second axis. The bins divide each time by the
        /// class's own longest time instead of by trnValue, while the headline divides the mean
        /// time by trnValue.
        /// </summary>
        void AddClassTimeTable(RankInfo[] datas)
        {
            nor = new float[10];
            string unit = string.Empty;
            int maxTime = 0;
            int trnValue = 0;
            float GMaxTime = GetMaxUseTime(datas);
            if (GMaxTime < 300)
            {
                unit = "秒";
                maxTime = Mathf.Max(1, (int)Mathf.Ceil(GMaxTime / 60)) * 60;
                trnValue = maxTime;
            }
            if (GMaxTime > 300 && GMaxTime < 18000)
            {
                unit = "分";
                maxTime = (int)Mathf.Ceil(GMaxTime / 60 / 5) * 5;
                trnValue = maxTime * 60;
            }
            if (dp.MaxUseTime > GMaxTime)
            {
                unit = "小时";
                maxTime = (int)Mathf.Ceil(GMaxTime / 60 / 60) * 5;
                trnValue = maxTime * 3600;
            }
            float sumUseTime = 0f;
            foreach (var item in datas)
            {
                // If every UseTime is 0, this divides 0 by 0; NaN fails every range check in
                // NorProcessor, so those students land in no bin.
                NorProcessor(item.UseTime / GMaxTime, nor);
                sumUseTime += item.UseTime;
            }

            LineTableItem item1 = new LineTableItem(this, sumUseTime / datas.Length / trnValue,
                                                    "任务用时分布图", "平均时间", "班级平均用时", nor, unit, datas.Length, maxTime);
            item1.Created(Content, item1.Show);
        }
        /// <summary>
        /// Uses the same unit and scale rules as AddClassTimeTable(int). The trnValue == 0 branch
        /// covers a MaxUseTime of 0 and the exact boundary values, drawing a zero headline instead
        /// of dividing by zero. Otherwise the headline is this class's mean time over the scale.
        /// </summary>
        void AddTestClassTimeTable(int cid)
        {
            nor = new float[10];
            string unit = string.Empty;
            int maxTime = 0;
            int trnValue = 0;
            if (dp.MaxUseTime < 300)
            {
                unit = "秒";
                maxTime = (int)Mathf.Ceil(dp.MaxUseTime / 60f) * 60;
                trnValue = maxTime;
            }
            if (dp.MaxUseTime > 300 && dp.MaxUseTime < 18000)
            {
                unit = "分";
                maxTime = (int)Mathf.Ceil(dp.MaxUseTime / 60f / 5f) * 5;
                trnValue = maxTime * 60;
            }
            if (dp.MaxUseTime > 18000)
            {
                unit = "小时";
                maxTime = (int)Mathf.Ceil(dp.MaxUseTime / 60f / 60f) * 5;
                trnValue = maxTime * 3600;
            }
            foreach (var item in dp.DicClassStudent[cid])
            {
                if (dp.StudentTaskUseTime.ContainsKey(item))
                {
                    NorProcessor((float)dp.StudentTaskUseTime[item] / trnValue, nor);
                }
                else
                {
                    NorProcessor(0, nor);
                }
            }

            float sumUseTime = 0f;
            foreach (var sum in dp.ClassUseTime)
            {
                sumUseTime += sum.Value / dp.DicClassStudent[sum.Key].Count;
            }
            if (trnValue == 0)
            {
                LineTableItem item1 = new LineTableItem(this, 0, "任务用时分布图", "平均时间", "班级平均用时", nor, unit, dp.DicClassStudent[cid].Count, maxTime);
                item1.Created(Content, item1.Show);
            }
            else
            {
                LineTableItem item1 = new LineTableItem(this, (float)(dp.ClassUseTime[cid] / dp.DicClassStudent[cid].Count) / trnValue,
                                                    "任务用时分布图", "平均时间", "班级平均用时", nor, unit, dp.DicClassStudent[cid].Count, maxTime);
                item1.Created(Content, item1.Show);
            }
        }
        /// <summary>
        /// Counts a value into one of ten bins of width 0.1 covering 0 to 1; the last bin includes
        /// 1 itself. For example, 0.45 goes to nor[4] and 1.0 to nor[9], while negative values,
        /// values above 1 and NaN change no bin.
        /// </summary>
        void NorProcessor(float value, float[] nor)
        {
            if (value >= 0 && value < 0.1f)
            {
                nor[0]++;
            }
            if (value >= 0.1f && value < 0.2f)
            {
                nor[1]++;
            }
            if (value >= 0.2f && value < 0.3f)
            {
                nor[2]++;
            }
            if (value >= 0.3f && value < 0.4f)
            {
                nor[3]++;
            }
            if (value >= 0.4f && value < 0.5f)
            {
                nor[4]++;
            }
            if (value >= 0.5f && value < 0.6f)
            {
                nor[5]++;
            }
            if (value >= 0.6f && value < 0.7f)
            {
                nor[6]++;
            }
            if (value >= 0.7f && value < 0.8f)
            {
                nor[7]++;
            }
            if (value >= 0.8f && value < 0.9f)
            {
                nor[8]++;
            }
            if (value >= 0.9f && value <= 1)
            {
                nor[9]++;
            }
        }
    }
}
