/*
 * Draws a ranking table for one task, with a tab for all classes and one tab per class. Initialize
 * reads TaskNormalData and TaskInfo from the view data, builds the class tabs and gathers their
 * NavTagsItem components into NavTags.items before any tab handler is registered. Article tasks
 * rank normal.rankDatas locally and filter by class ID. Other tasks request ranks from the server,
 * using a separate route for task type 6, and RankHandler then draws them. Tab 0 always shows
 * every entry, while other tabs map their label text back to a class ID through normal.ClassName.
 */
using System.Linq;
using BralaDor;
using Newtonsoft.Json.Linq;
using UnityEngine.Events;
using DlgMessage = BralaDor.ConfirmModal;
using RabbitSQLite;
using UnityEngine.UI;
using UnityEngine;

namespace ObvaZa
{
    public class TaskRankView : ShareView, IAutomationField
    {
        [ViewField]
        RectTransform Content;
        [ViewField]
        NavTags NavTags;
        /// <summary>
        /// Filled by RankHandler and read later from the tab handlers each time a tab is selected.
        /// </summary>
        private RankInfo[] ranks;
        private int cid;
        TaskInfo taskinfo;
        TaskNormalData normal;
        public TaskRankView(string name) : base(name)
        {
            this.DontCache = true;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            Debug.Log(data);
            TitleName = string.Empty;
            normal = data.GetData<TaskNormalData>();
            taskinfo = data.GetData<TaskInfo>();

            UnityUtility.ClearImmediate(NavTags.GetComponent<RectTransform>(), 1);
            var itemTemplate = UnityUtility.FindChild<Toggle>(NavTags.GetComponent<RectTransform>(), "Item(1)");
            // Runs once per ClassName entry. After each AddChild call, the template's own text and
            // active state are updated.
            foreach (var item in normal.ClassName)
            {
                UnityUtility.AddChild(NavTags.GetComponent<RectTransform>(), itemTemplate.gameObject);
                UnityUtility.FindChild<Text>(itemTemplate, string.Empty).text = item.Value;
                itemTemplate.gameObject.SetActive(true);
            }

            // Slot 0 is the all-classes tab and each class adds one more. ElementAt throws if
            // fewer NavTagsItem children exist than ClassName.Count + 1. The view is still
            // inactive here, so the tabs are told by their own activity (the first copy stays off).
            NavTagsItem[] navts = new NavTagsItem[normal.ClassName.Count + 1];
            for (int i = 0; i < navts.Length; i++)
            {
                // Each pass re-queries the whole strip, and hierarchy order decides which active
                // tab becomes slot i.
                navts[i] = NavTags.GetComponentsInChildren<NavTagsItem>(true).Where(x => x.gameObject.activeSelf).ElementAt(i);
            }
            NavTags.items = navts;
            if (taskinfo.IsAritcleTask())
            {
                // Each tab change clears Content first, so switching tabs replaces the rows rather
                // than appending to them.
                this.NavTags.ForeachChange((item) =>
                {
                    UnityUtility.ClearImmediate(Content, true);
                    if (item.index == 0)
                    {
                        this.SetRank();
                    }
                    else
                    {
                        // Maps the tab's label back to a class key. First throws if no class has
                        // that name, and if two classes share a name, the first key found is used.
                        int cid = normal.ClassName.Where(x => x.Value == item.GetText()).First().Key;

                        this.SetRank(cid);
                    }

                }, true);
            }
            else if (taskinfo.TaskType == 6)
            {
                Controller.Call<Routes>().GetTestTaskRank(taskinfo.TaskID, datas => RankHandler(datas));
            }
            else
            {
                Controller.Call<Routes>().GetTaskRank(taskinfo.TaskID, datas => RankHandler(datas));
            }
        }

        private void SetRank(int cid = 0)
        {
            // A cid of 0 stands for the all-classes tab, so a class whose real ID is 0 would show
            // every entry here.
            if (cid == 0)
            {
                this.CreateRankTable(normal.rankDatas);
                return;
            }


            this.CreateRankTable(normal.rankDatas.Where(x => x.Cid == cid).ToArray());
        }

        /// <summary>
        /// 选择班级列表会影响到当前班级在班级内的排名
        /// </summary>
        /// <param name="rankDatas"></param>
        private void CreateRankTable(TaskStuInfo[] rankDatas)
        {
            // Rows come in worst-first order, and each row is moved to the top as it is added.
            // With scores 70, 90, 80 the sorted order is 70, 80, 90: 70 is added first with
            // position 3, and 90 is added last with position 1, ending up on top.
            TaskStuInfo[] temp = this.OrderByDatas(rankDatas);
            Table table = new Table("RankTable");
            table.style = TableStyle.striped;
            // Rows are built inside the callback, so they appear only once the table has been
            // created under Content.
            table.Created(Content, () =>
            {
                table.Show();
                RectTransform htr = table.CreateHtr();
                // Numbering starts at the entry count and counts down, which matches the reversed
                // display order.
                int pos = rankDatas.Length;

                foreach (var item in temp)
                {
                    var btr = table.CreateBtr();
                    UnityUtility.FindChild<Text>(btr.GetChild(0), string.Empty).text = pos.ToString();
                    UnityUtility.FindChild<Text>(btr.GetChild(1), string.Empty).text = item.RealName;
                    UnityUtility.FindChild<Text>(btr.GetChild(2), string.Empty).text = item.ClassName;
                    UnityUtility.FindChild<Text>(btr.GetChild(3), string.Empty).text = item.Score.ToString("f2") + "分";
                    UnityUtility.FindChild<Text>(btr.GetChild(4), string.Empty).text = RabbitUtility.FormatTime(item.UseTime, "HH:mm:ss");
                    btr.SetAsFirstSibling();
                    pos--;
                }
            });
        }

        private TaskStuInfo[] OrderByDatas(TaskStuInfo[] rankDatas)
        {
            // Sorts by score ascending and, within equal scores, by use time descending. Ties
            // therefore put the slower entry earlier, which gives it the larger position number,
            // so the faster student ranks higher.
            return rankDatas.OrderBy(x => x.Score).ThenByDescending(x => x.UseTime).ToArray();
        }

        public override void LoadNormalData()
        {
            base.LoadNormalData();

        }

        /// <summary>
        /// Server ranks are shown in the order they arrive, with no re-sorting, and numbered 1, 2,
        /// 3 in that order.
        /// </summary>
        private void RankHandler(RankInfo[] datas)
        {
            ranks = datas;
            this.NavTags.ForeachChange((item) =>
            {
                if (item.index == 0)
                {
                    UnityUtility.ClearImmediate(Content, true);
                    Table table = new Table("RankTable");
                    table.style = TableStyle.striped;
                    table.Created(Content, () =>
                    {
                        table.Show();
                        RectTransform htr = table.CreateHtr();
                        int pos = 0;
                        foreach (var item1 in ranks)
                        {
                            var btr = table.CreateBtr();
                            UnityUtility.FindChild<Text>(btr.GetChild(0), string.Empty).text = (++pos).ToString();
                            UnityUtility.FindChild<Text>(btr.GetChild(1), string.Empty).text = item1.RealName;
                            UnityUtility.FindChild<Text>(btr.GetChild(2), string.Empty).text = item1.ClassName;
                            // For type 6, the raw TotalScore is shown, and a locally recorded use
                            // time for the student's Uid takes priority over the server's UseTime.
                            if (taskinfo.TaskType == 6)
                            {
                                UnityUtility.FindChild<Text>(btr.GetChild(3), string.Empty).text = item1.TotalScore.ToString("f2");
                                if (normal.StudentTaskUseTime.ContainsKey(item1.Uid))
                                {
                                    UnityUtility.FindChild<Text>(btr.GetChild(4), string.Empty).text =
                                        RabbitUtility.FormatTime(normal.StudentTaskUseTime[item1.Uid], "HH:mm:ss");
                                }
                                else
                                {
                                    UnityUtility.FindChild<Text>(btr.GetChild(4), string.Empty).text =
                                        RabbitUtility.FormatTime(item1.UseTime, "HH:mm:ss");
                                }
                            }
                            else
                            {
                                // Other types scale the score by 10 / lorePoints. For example,
                                // TotalScore 6 with lorePoints 4 gives 6 × 2.5 = 15.00. A
                                // lorePoints of 0 makes this a float division by zero, which does
                                // not throw.
                                UnityUtility.FindChild<Text>(btr.GetChild(3), string.Empty).text = (item1.TotalScore * (10f / normal.lorePoints)).ToString("f2");
                                UnityUtility.FindChild<Text>(btr.GetChild(4), string.Empty).text = RabbitUtility.FormatTime(item1.UseTime, "HH:mm:ss");
                            }
                        }
                    });
                }
                else
                {
                    UnityUtility.ClearImmediate(Content, true);
                    Table table = new Table("RankTable");
                    table.style = TableStyle.striped;
                    table.Created(Content, () =>
                    {
                        // Finds the class whose name equals this tab's label, then numbers only
                        // that class's ranks from 1, keeping server order.
                        foreach (var clsPair in normal.ClassName)
                        {
                            if (clsPair.Value == UnityUtility.FindChild<Text>(item, string.Empty).text)
                            {
                                int pos = 0;
                                foreach (var item1 in ranks)
                                {
                                    if (item1.Cid == clsPair.Key)
                                    {
                                        var btr = table.CreateBtr();
                                        UnityUtility.FindChild<Text>(btr.GetChild(0), string.Empty).text = (++pos).ToString();
                                        UnityUtility.FindChild<Text>(btr.GetChild(1), string.Empty).text = item1.RealName;
                                        UnityUtility.FindChild<Text>(btr.GetChild(2), string.Empty).text = item1.ClassName;
                                        if (taskinfo.TaskType == 6)
                                        {
                                            UnityUtility.FindChild<Text>(btr.GetChild(3), string.Empty).text = item1.TotalScore.ToString("f2");
                                            if (normal.StudentTaskUseTime.ContainsKey(item1.Uid))
                                            {
                                                UnityUtility.FindChild<Text>(btr.GetChild(4), string.Empty).text =
                                                    RabbitUtility.FormatTime(normal.StudentTaskUseTime[item1.Uid], "HH:mm:ss");
                                            }
                                            else
                                            {
                                                UnityUtility.FindChild<Text>(btr.GetChild(4), string.Empty).text =
                                                    RabbitUtility.FormatTime(item1.UseTime, "HH:mm:ss");
                                            }
                                        }
                                        else
                                        {
                                            UnityUtility.FindChild<Text>(btr.GetChild(3), string.Empty).text = (item1.TotalScore * (10f / normal.lorePoints)).ToString("f2");
                                            UnityUtility.FindChild<Text>(btr.GetChild(4), string.Empty).text = RabbitUtility.FormatTime(item1.UseTime, "HH:mm:ss");
                                        }
                                    }
                                }
                            }
                        }
                        // In this branch, Show and the header row come after the body rows,
                        // whereas the all-classes branch creates them first.
                        table.Show();
                        RectTransform htr = table.CreateHtr();
                    });
                }
            }, true);
        }
    }
}
