/*
 * Teacher-side statistics page for one task. Initialize reads the TaskInfo, adds a delete dropdown
 * to the title bar, then fetches the student rank list and groups it by class id into taskclass
 * and dicClassInfo. These groups drive the nav tags: tag 0 covers all classes and each further tag
 * covers one class. Every tag switch clears the page, rebuilds the link buttons and chart widgets,
 * and calls GetTaskData, which fetches content counts and per-student records and then fills the
 * charts. The chart methods share rankDatas, dicClassInfo, dicClassTemp, dicUserTemp, countData,
 * taskTotalSrc and nor, so they only give meaningful results inside GetTaskData's callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BralaDor;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ObvaZa
{
    /// <summary>
    /// 文章写作题型
    /// </summary>
    public class ArticleTeacherTaskView : ScrollView, IAutomationField
    {
        [ViewField]
        NavTags NavTags;
        /// <summary>
        /// 视口
        /// </summary>
        [ViewTreeField("ViewPanel/TaskContentPanel")]
        RectTransform Viewport;
        /// <summary>
        /// 可滑动Content
        /// </summary>
        [ViewTreeField("ViewPanel/TaskContentPanel/Viewport")]
        RectTransform Content;
        [ViewField]
        ScrollRect TaskContentPanel;

        /// <summary>
        /// 按钮集合父类
        /// </summary>
        [ViewField]
        RectTransform BtnParent;
        /// <summary>
        /// 任务内容
        /// </summary>
        TaskInfo taskInfo;

        /// <summary>
        /// 任务详情信息（所有班级）
        /// </summary>
        TaskStuInfo[] rankDatas;
        /// <summary>
        /// 班级詳情任務
        /// </summary>
        private Dictionary<int, TaskStuInfo[]> dicClassInfo;
        /// <summary>
        /// Holds each student's progress records, keyed by Uid. ArticleTaskBasicTable resets it and
        /// TaskSendTable fills it. GetClassStudyLoreNum reads it, so TaskSendTable has to run
        /// before that method.
        /// </summary>
        private Dictionary<int, TempUserData[]> dicUserTemp;
        /// <summary>
        /// 班級詳情
        /// </summary>
        Dictionary<int, ClassInfo> taskclass = new Dictionary<int, ClassInfo>();

        /// <summary>
        /// Holds progress records grouped by class id. GetTaskData rebuilds it on every fetch, and
        /// only classes present in taskclass get an entry.
        /// </summary>
        Dictionary<int, TempUserData[]> dicClassTemp;


        public ArticleTeacherTaskView(string name) : base(name)
        {
            DontCache = true;
        }
        /// <summary>
        /// A ten-bucket histogram shared by the Class*Table methods. Each of them starts a fresh
        /// array before counting and hands the array to its LineTableItem.
        /// </summary>
        float[] nor;
        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            // The TaskInfo must be read first, because CreateTeacherPlus and LoadNormalData both
            // use its TaskID.
            taskInfo = data.GetData<TaskInfo>();
            TitleName = taskInfo.TaskName;
            CreateTeacherPlus();
            LoadNormalData();
        }

        private void CreateTeacherPlus()
        {
            // The title dropdown has a single option, so index 0 (delete) is the only choice that
            // is handled.
            customAction += (view) =>
            {
                GameObject PlusPanel = ViewWrapper.Title.SetCustom(TitleCustom.Right, "ViewItem/NormalItem/Plus");
                RabbitDropdown dropDown = PlusPanel.GetComponent<RabbitDropdown>();
                dropDown.options.Add(new Dropdown.OptionData("删除任务"));
                // One option at 80 plus 15 of padding gives a height of 95.
                dropDown.SetHeight(dropDown.options.Count * 80f + 15f);
                dropDown.onDropDown.AddListener((GameObject go) =>
                {
                    // The opened list gets the same 15 of padding that was added to the dropdown
                    // height above.
                    Vector2 size = go.GetComponent<RectTransform>().sizeDelta;
                    go.GetComponent<RectTransform>().sizeDelta = new Vector2(size.x, size.y + 15f);
                });
                dropDown.onValueChanged.AddListener((int index) =>
                {
                    switch (index)
                    {
                        case 0:
                            // The delete request is sent only from the confirm callback. The
                            // cancel callback does nothing.
                            ModalUtility.ImageModal("请确认删除任务！", null, () =>
                            {
                                int[] taskids = new int[] { taskInfo.TaskID };
                                Controller.Call<Routes>().DeleteTask(taskids, (ResultData data) =>
                                {
                                    if (data.Success())
                                    {
                                        ModalUtility.Nonmodal($"任务删除成功");
                                        // Once the task is deleted, the page navigates back
                                        // because the task no longer exists.
                                        ViewWrapper.Title.BackClick();
                                    }
                                    else
                                    {
                                        ModalUtility.Nonmodal($"任务删除失败");
                                    }
                                });
                            }, () =>
                            {
                            });
                            break;
                        default:
                            break;
                    }
                });
            };
        }

        public override void LoadNormalData()
        {
            base.LoadNormalData();
            ArticleTask();

        }

        private void ArticleTask()
        {
            // The callback stores the rank list and builds every class lookup that the tags and
            // charts depend on.
            Controller.Call<Routes>().GetTaskStudentRank(taskInfo.TaskID, 0, 0, (TaskStuInfo[] rankDatas) =>
            {
                this.rankDatas = rankDatas;
                foreach (var item in rankDatas)
                {
                    // Class ids become taskclass entries the first time they are seen. Further
                    // students from the same class are skipped.
                    if (!taskclass.ContainsKey(item.Cid))
                    {
                        taskclass.Add(item.Cid, new ClassInfo
                        {
                            Cid = item.Cid,
                            ClassName = item.ClassName
                        });
                    }
                }
                // Splits rankDatas by class. For example, ranks with Cid 3, 3 and 5 give {3: two
                // students, 5: one student}.
                dicClassInfo = new Dictionary<int, TaskStuInfo[]>();
                foreach (var item in taskclass)
                {
                    var temp = rankDatas.Where(x => x.Cid == item.Key);
                    dicClassInfo.Add(item.Key, temp.ToArray());
                }
                InitNavtags(taskclass);
                NavTags.ForeachChange((item) =>
                {
                    // Clears the previous charts and link buttons so that switching tags does not
                    // stack old widgets.
                    Content.ClearImmediate(2);
                    BtnParent.ClearImmediate(true);
                    // Index 0 is the all-classes tag, and cid 0 is passed downstream with the same
                    // meaning.
                    if (item.index == 0)
                    {
                        CreateTaskItems(0);
                        ArticleTaskBasicTable();
                    }
                    else
                    {
                        // The class id is found by matching the tag's label text to class names.
                        // First throws if no name matches, and if two classes share a name the
                        // first one found wins.
                        var cid = taskclass.Where(x => x.Value.ClassName == item.FindChild<Text>(string.Empty).text).First().Value.Cid;
                        CreateTaskItems(cid);
                        ArticleTaskBasicTable(cid);
                    }
                }, true);
            });
        }

        /// <summary>
        /// For each student in the class, counts the knowledge points the student finished and
        /// buckets that count as a fraction of all points. The overall value is finished points
        /// divided by students, then by points. With 4 points and two students finishing 3 and 1,
        /// the students land in buckets 7 and 2, and the value is 4/2/4 = 0.5.
        /// </summary>
        private void ClassLoreTable(int cid, LineTableItem loreTable)
        {
            // Counts entries in countData, not distinct LoreIDs.
            int totalCount = countData.Length;
            nor = new float[10];
            var temp = rankDatas.Where(x => x.Cid == cid);
            int finishSrc = 0;
            foreach (var item in temp)
            {
                int totalScore = 0;
                var temp2 = dicClassTemp[cid].Where(x => x.Uid == item.Uid);
                foreach (var lore in countData)
                {
                    var temp3 = temp2.Where(x => x.LoreID == lore.LoreID);
                    // A point counts as finished only when the student's record count equals its
                    // Total exactly.
                    if (temp3.Count() == lore.Total)
                    {
                        totalScore += 1;
                        finishSrc += 1;
                    }
                }
                NorProcessor(totalScore / (float)totalCount, nor);
            }
            loreTable.SetValue(finishSrc / (float)temp.Count() / totalCount, nor, "个", temp.Count(), totalCount);
        }

        /// <summary>
        /// 班级分数分布表
        /// </summary>
        private void ClassScoreTable(int cid, LineTableItem table)
        {
            // Scores are read on a 0–100 scale. For example, scores 85 and 45 fall in buckets 8
            // and 4 and give an average value of 0.65.
            float totalSrc = 0f;
            nor = new float[10];
            var temp = rankDatas.Where(x => x.Cid == cid);
            foreach (var item in temp)
            {
                NorProcessor(item.Score / 100f, nor);
                totalSrc += item.Score;
            }

            table.SetValue(totalSrc / 100f / temp.Count(), nor, "分", temp.Count(), 100);
        }

        /// <summary>
        /// Adds one to the bucket that covers value, using ten bins 0.1 wide. 1.0 itself goes into
        /// the last bin. Values below 0 or above 1 are not counted. For example, 0.75 increments
        /// nor[7].
        /// </summary>
        private void NorProcessor(float value, float[] nor)
        {
            if (value >= 0f && value < 0.1f)
                nor[0]++;
            if (value >= 0.1f && value < 0.2f)
                nor[1]++;
            if (value >= 0.2f && value < 0.3f)
                nor[2]++;
            if (value >= 0.3f && value < 0.4f)
                nor[3]++;
            if (value >= 0.4f && value < 0.5f)
                nor[4]++;
            if (value >= 0.5f && value < 0.6f)
                nor[5]++;
            if (value >= 0.6f && value < 0.7f)
                nor[6]++;
            if (value >= 0.7f && value < 0.8f)
                nor[7]++;
            if (value >= 0.8f && value < 0.9f)
                nor[8]++;
            if (value >= 0.9f && value <= 1f)
                nor[9]++;
        }

        /// <summary>
        /// Creates the three link buttons. The second and third add a TaskNormalData to the shared
        /// view data before navigating. The third captures the current cid, which is 0 on the
        /// all-classes tag.
        /// </summary>
        private void CreateTaskItems(int cid = 0)
        {
            CreateTaskItem("任务名称", taskInfo.TaskName, () =>
            {
                Controller.Call<Page>().ToAritcleTaskDetails(this, data);
            });

            CreateTaskItem("任务班级个数", string.Empty, () =>
            {
                TaskNormalData taskNormalData = new TaskNormalData();
                taskNormalData.SetClassName(taskclass);
                taskNormalData.rankDatas = rankDatas;
                data.AddData(taskNormalData);
                Controller.Call<Page>().ToTaskRankView(this, data);
            });
            CreateTaskItem("查看知识点完成详情", string.Empty, () =>
            {
                TaskNormalData taskNormalData = new TaskNormalData();
                taskNormalData.rankDatas = rankDatas;
                taskNormalData.cid = cid;
                data.AddData(taskNormalData);
                Controller.Call<Page>().ToLorePointView(this, data);
            });

        }

        /// <summary>
        /// 配置Tags标签
        /// </summary>
        private void InitNavtags(Dictionary<int, ClassInfo> taskClasses)
        {
            // Removes the previous class tags, then clones the "Item(1)" toggle once for each
            // class.
            NavTags.GetComponent<RectTransform>().ClearImmediate(1);
            var item = NavTags.GetComponent<RectTransform>().FindChild<Toggle>("Item(1)");
            foreach (var Tag in taskClasses)
            {
                NavTags.GetComponent<RectTransform>().AddChild(item.gameObject);
                item.FindChild<Text>(string.Empty).text = Tag.Value.ClassName;
                item.gameObject.SetActive(true);
            }
            // Expects taskClasses.Count + 1 NavTagsItem children, one for all classes plus one per
            // class, and takes them in hierarchy order.
            var items = new NavTagsItem[taskClasses.Count + 1];
            for (int i = 0; i < items.Length; i++)
            {
                items[i] = NavTags.GetComponentsInChildren<NavTagsItem>().ElementAt(i);
            }
            NavTags.items = items;
        }

        /// <summary>
        /// 任务信息、用时信息、布置时间信息、完成成员信息
        /// </summary>
        private void CreateTaskItem(string head, string body, UnityAction action)
        {
            TaskSmallItem taskSmallItem = new TaskSmallItem(this, head, body, action);
            taskSmallItem.Created(BtnParent, taskSmallItem.Show);
        }

        /// <summary>
        /// 文章写作题型班级任务详情
        /// </summary>
        private void ArticleTaskBasicTable(int cid = 0)
        {
            // Reset here so that TaskSendTable caches only the records from this tag's fetch.
            dicUserTemp = new Dictionary<int, TempUserData[]>();

            //学生任务布置个数
            HorizontalTableItem hti = new HorizontalTableItem(this);
            // The widgets are created right away and receive their values only after GetTaskData's
            // requests finish.
            hti.Created(Content, hti.Show);
            //学生任务完成率
            VerticalTableItem vti = new VerticalTableItem(this, "班级任务完成率", "平均完成率", "班级任务完成率", TaskContentPanel);
            vti.Created(Content, vti.Show);



            // The all-classes tag shows bar charts that compare classes. A class tag shows line
            // histograms for that single class.
            if (cid == 0)
            {
                //任务详细分析表
                //班级分数统计
                VerticalTableDoubleItem sourceTable = new VerticalTableDoubleItem(this, "班级分数统计图", "平均分数", "最高分", "班级平均分", TaskContentPanel);
                sourceTable.Created(Content, sourceTable.Show);

                //班级任务用时统计
                VerticalTableItem timeTable = new VerticalTableItem(this, "班级任务用时统计图", "平均用时", "班级平均用时", TaskContentPanel);
                timeTable.Created(Content, timeTable.Show);

                //班级知识点学习个数
                VerticalTableDoubleItem loreTable = new VerticalTableDoubleItem(this, "班级知识点学习个数统计图", "平均学习知识点个数图", "班级知识点平均完成个数", "班级平均学习知识点个数", TaskContentPanel);
                loreTable.Created(Content, loreTable.Show);

                // The call order matters: TaskSendTable fills dicUserTemp, which
                // ArticleTaskLoreTable later reads through GetClassStudyLoreNum.
                GetTaskData(() =>
                {
                    TaskSendTable(hti);
                    ArticleTaskCompleteTable(taskTotalSrc, vti);
                    //班级分数统计
                    ArticleTaskScoreTable(sourceTable);
                    //班级任务用时统计
                    ArticleTaskTimeTable(timeTable);
                    //班级知识点学习个数
                    ArticleTaskLoreTable(loreTable);
                });
            }
            else//班级详情任务
            {
                //班级分数分布表
                LineTableItem scoreTable = new LineTableItem(this, "班级分数分布图", "平均分数", "班级平均分数");
                scoreTable.Created(Content, scoreTable.Show);

                LineTableItem loreTable = new LineTableItem(this, "知识点完成个数统计图", "平均完成个数", "平均知识点完成个数");
                loreTable.Created(Content,loreTable.Show);

                LineTableItem timeTable = new LineTableItem(this, "任务用时分布图", "平均时间", "班级平均用时");
                timeTable.Created(Content,timeTable.Show);

                // Every table here is limited to the chosen class.
                GetTaskData(() =>
                {
                    TaskSendTable(hti, cid);
                    ArticleTaskCompleteTable(taskTotalSrc, vti, cid);
                    ClassScoreTable(cid, scoreTable);
                    ClassLoreTable(cid, loreTable);
                    ClassTimeTable(cid, timeTable);
                });
            }

        }


        /// <summary>
        /// Picks a display unit from the class's longest use time, which is treated as seconds, and
        /// scales the histogram to that range. A maximum of 250 gives unit 300 "秒" with a range of
        /// 300. A maximum of 1000 gives 1000/60/5 ≈ 3.33, rounded up to 4, times 5 = 20 "分", with a
        /// range of 1200.
        /// </summary>
        private void ClassTimeTable(int cid,LineTableItem timeTable)
        {
            nor = new float[10];
            string text = string.Empty;
            int unit = 0, totalMaxX = 0;
            var classinfo = rankDatas.Where(x => x.Cid == cid);
            float maxTime = GetMaxUseTime(dicClassInfo, cid);
            if (maxTime < 300)
            {
                text = "秒";
                // Max(1, …) keeps the unit at 60 or more, so the range used as a divisor below is
                // not zero even when every use time is 0.
                unit = Mathf.Max(1, (int)Mathf.Ceil(maxTime / 60)) * 60;
                totalMaxX = unit;
            }
            if (maxTime >= 300 && maxTime < 18000)
            {
                text = "分";
                unit = (int)Mathf.Ceil(maxTime / 60 / 5) * 5;
                totalMaxX = unit * 60;
            }
            if (maxTime >= 18000)
            {
                text = "小时";
                unit = (int)Mathf.Ceil(maxTime / 3600) * 5;
                totalMaxX = unit * 3600;
            }
            float totalTime = 0;
            foreach (var item in classinfo)
            {
                // Each student's time is bucketed as a fraction of the range. The table receives
                // the class average as a fraction of the range, and the unit count as the axis
                // maximum.
                NorProcessor(item.UseTime / totalMaxX, nor);
                totalTime += item.UseTime;
            }
            timeTable.SetValue(totalTime / classinfo.Count() / totalMaxX, nor, text, classinfo.Count(), unit);
        }

        /// <summary>
        /// Counts students whose number of records equals taskTotalSrc as complete. Along the way
        /// it caches each student's records in dicUserTemp, once per Uid.
        /// </summary>
        private void TaskSendTable(HorizontalTableItem hti, int cid = 0)
        {
            int taskComplete = 0;
            TaskStuInfo[] temp;
            if (cid == 0)
            {
                temp = rankDatas;
            }
            else
            {
                temp = rankDatas.Where(x => x.Cid == cid).ToArray();
            }

            foreach (var item in temp)
            {
                var src = tempDatas.Where(x => x.Uid == item.Uid);
                if (src != null)
                {
                    if (src.Count() == taskTotalSrc)
                    {
                        taskComplete++;
                    }
                }
                if (!dicUserTemp.ContainsKey(item.Uid))
                {
                    dicUserTemp.Add(item.Uid, src.ToArray());
                }
            }
            // Students with a UseTime of 0 are counted separately and passed as the third figure.
            var items = temp.Where(x => x.UseTime == 0);
            hti.SetValue(temp.Length, taskComplete, items.Count(), true);

        }



        /// <summary>
        /// 总题数目
        /// </summary>
        int taskTotalSrc = 0;
        /// <summary>
        /// 任务参与数据
        /// </summary>
        TempUserData[] tempDatas;
        /// <summary>
        /// 题目容量统计
        /// </summary>
        ContentCountInfo[] countData;

        private void GetTaskData(UnityAction action)
        {
            // Reset before summing so that repeated tag switches do not add to the previous total.
            taskTotalSrc = 0;
            // The two requests are nested: content counts first, then user records, then action.
            // For example, counts with Totals 3 and 2 make taskTotalSrc 5.
            Controller.Call<Routes>().GetContentCount(taskInfo.TaskID, countData =>
            {
                this.countData = countData;
                foreach (var count in countData)
                {
                    taskTotalSrc += count.Total;
                }
                Controller.Call<Routes>().GetTempUserData(taskInfo.TaskID, 0, tempDatas =>
                {
                    // Records whose Cid is not in taskclass are left out of every class group.
                    dicClassTemp = new Dictionary<int, TempUserData[]>();
                    foreach (var item in taskclass)
                    {
                        var temp = tempDatas.Where(x => x.Cid == item.Key);
                        if (dicClassTemp.ContainsKey(item.Key))
                        {
                            dicClassTemp[item.Key].ToList().AddRange(temp);
                        }
                        else
                        {
                            dicClassTemp.Add(item.Key, temp.ToArray());
                        }
                    }
                    // Stored before action runs, because TaskSendTable reads this field.
                    this.tempDatas = tempDatas;
                    action?.Invoke();
                });

            });
        }

        /// <summary>
        /// 班级任务完成率
        /// </summary>
        private void ArticleTaskCompleteTable(int totalSrc, VerticalTableItem vti, int cid = 0)
        {
            // A class's rate is its record count divided by its students and then by the total
            // number of questions. For example, 30 records, 5 students and 10 questions give 0.6.
            // The average covers all classes; cid only filters which bars are shown.
            List<SliderItemInfo> value = new List<SliderItemInfo>();
            float averageValue = 0f;
            foreach (var TaskInfo in dicClassInfo)
            {
                float temp = dicClassTemp[TaskInfo.Key].Length / (float)TaskInfo.Value.Length / totalSrc;
                SliderItemInfo temp1 = new SliderItemInfo();
                temp1.name = taskclass[TaskInfo.Key].ClassName;
                temp1.value = temp;
                if (cid == 0)
                {
                    value.Add(temp1);
                }
                else if (cid == TaskInfo.Key)
                {
                    value.Add(temp1);
                }
                averageValue += temp;
            }
            vti.SetValue(averageValue / dicClassInfo.Count, value, VerticalTableType.Normal);
        }

        /// <summary>
        /// Works out each class's mean score and highest score, with the highest starting from 0.
        /// The first SetValue argument is the running sum of the class means.
        /// </summary>
        private void ArticleTaskScoreTable(VerticalTableDoubleItem classSourceTable)//班级分数统计表
        {
            List<DoubleSliderItemInfo> value = new List<DoubleSliderItemInfo>();
            float temp = 0;
            foreach (var classInfo in dicClassInfo)
            {
                DoubleSliderItemInfo doubleSlider = new DoubleSliderItemInfo();
                doubleSlider.classname = taskclass[classInfo.Key].ClassName;
                //解析班级详情
                float totalScore = 0;
                float maxScore = 0;
                foreach (var item in classInfo.Value)
                {
                    totalScore += item.Score;
                    maxScore = item.Score > maxScore ? item.Score : maxScore;
                }
                // A class is in dicClassInfo only if it had at least one ranked student, so Length
                // is not zero here.
                doubleSlider.equalValue = totalScore / classInfo.Value.Length;
                doubleSlider.heighestValue = maxScore;
                value.Add(doubleSlider);
                temp += doubleSlider.equalValue;
            }
            classSourceTable.SetValue(temp, value, "分", 100, VerticalTableDoubleType.Mask);
        }

        /// <summary>
        /// Each bar is a class's mean use time. The overall value averages the class means without
        /// weighting, so class means of 100 and 200 give 150 whatever the class sizes. The axis
        /// uses the longest time across all classes.
        /// </summary>
        private void ArticleTaskTimeTable(VerticalTableItem classTimeTable)//班级任务用时统计表
        {
            List<SliderItemInfo> value = new List<SliderItemInfo>();
            float temp = 0;
            foreach (var classinfo in dicClassInfo)
            {
                float totalNum = GetClassTotalTime(classinfo.Value);
                SliderItemInfo sliderItem = new SliderItemInfo();
                sliderItem.name = taskclass[classinfo.Key].ClassName;
                sliderItem.value = totalNum / classinfo.Value.Length;
                temp += sliderItem.value;
                value.Add(sliderItem);

            }
            float averageValue = temp / dicClassInfo.Count;
            classTimeTable.SetValue(averageValue, value, VerticalTableType.TimeTalbe, GetMaxUseTime(dicClassInfo));
        }

        private void ArticleTaskLoreTable(VerticalTableDoubleItem classLoreTable)//班级知识点个数统计图
        {
            float temp = 0;
            List<DoubleSliderItemInfo> value = new List<DoubleSliderItemInfo>();
            foreach (var item in dicClassTemp)
            {
                DoubleSliderItemInfo doubleSlider = new DoubleSliderItemInfo();
                doubleSlider.classname = taskclass[item.Key].ClassName;
                doubleSlider.equalValue = 0;
                doubleSlider.heighestValue = 0;
                GetClassStudyLoreNum(item.Key, item.Value, out doubleSlider.equalValue, out doubleSlider.heighestValue);
                value.Add(doubleSlider);
                temp += doubleSlider.equalValue;
            }
            classLoreTable.Created(Content, classLoreTable.Show);
            // The sum of the first outputs is averaged over every known class, with the number of
            // countData entries as the axis maximum.
            classLoreTable.SetValue(temp / taskclass.Count, value, "个", countData.Length, VerticalTableDoubleType.LorePoint);

        }

        /// <summary>
        /// 每个班级知识点
        /// </summary>
        private void GetClassStudyLoreNum(int cid, TempUserData[] value, out float complete, out float study)
        {
            int totalComCount = 0, totalStudyCount = 0;
            List<ContentCountInfo> countInfo = new List<ContentCountInfo>();
            foreach (var item in countData)
            {
                var temp = countInfo.Where(x => x.LoreID == item.LoreID);
                if (temp.Count() < 1)
                    countInfo.Add(item);
            }
            foreach (var TotalLore in countInfo)
            {
                foreach (var item in dicUserTemp)
                {
                    var temp = item.Value.Where(x => x.LoreID == TotalLore.LoreID && x.Cid == cid);
                    if (temp != null)
                    {
                        if (temp.Count() == TotalLore.Total)
                        {
                            totalComCount += 1;
                        }
                        else if (temp.Count() > 0)
                        {
                            totalStudyCount += +1;
                        }
                    }
                }
            }
            // Each count is divided by the class's ranked student count. study takes the completed
            // ratio and complete takes the partial ratio.
            study = totalComCount / (float)dicClassInfo[cid].Length;
            complete = totalStudyCount / (float)dicClassInfo[cid].Length;
        }


        /// <summary>
        /// 获取班级最大用时
        /// </summary>
        /// <param name="cid">当为0时,即获取班级总共最大用时</param>
        private int GetMaxUseTime(Dictionary<int, TaskStuInfo[]> dicClassInfo, int cid = 0)
        {
            int maxUseTime = 0;
            if (cid == 0)
            {
                foreach (var classInfo in dicClassInfo)
                {
                    foreach (var item in classInfo.Value)
                    {
                        maxUseTime = maxUseTime > (int)item.UseTime ? maxUseTime : (int)item.UseTime;
                    }
                }
            }
            else
            {
                foreach (var item in dicClassInfo[cid])
                {
                    maxUseTime = maxUseTime > (int)item.UseTime ? maxUseTime : (int)item.UseTime;
                }
            }

            return maxUseTime;
        }

        /// <summary>
        /// Adds up the use times as given. An empty class yields 0.
        /// </summary>
        private float GetClassTotalTime(TaskStuInfo[] value)
        {
            float totalTime = 0;
            foreach (var info in value)
            {
                totalTime += info.UseTime;
            }
            return totalTime;
        }
    }
}
