/*
 * Shows completion, score and knowledge-point statistics for one task type in a class. Initialize
 * reads ClassTaskObj, TaskInfoList and NormalData from the view data and hooks the nav tags; tab 0
 * opens the task panel, which fetches the data once. TypeTasksHandler gets the class's tasks of
 * the type, trims list.list, then requests each task's ranking. Each reply adds to three running
 * totals. The reply for the array's last task writes the labels and animates the rings with
 * whatever has been added by then.
 */
using BralaDor;
using RabbitSQLite;
using ObvaZa;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace ObvaZa
{
    public class ClassTaskObj : SQLObject
    {
        public int CID;
        public int typeID;

        public Dictionary<int, string> TaskTypeName;
        public Dictionary<int, HashSet<int>> TypeTasks;
        public Dictionary<int, HashSet<int>> taskLores;

        public int Students;
    }

    /// <summary>
    /// Carries the task list, which TypeTasksHandler trims to this type. Initialize resets tasks
    /// and normals to empty lists.
    /// </summary>
    public class TaskInfoList : SQLObject
    {
        public List<TaskInfo> list;
        public List<int> tasks;
        public List<TaskNormalData> normals;

        public string tasktype;
        public int typeid;
    }
}


public class ClassTaskDetailsView : ShareView, IAutomationField
{
    [ViewField]
    private RectTransform Content, CompleteTable, ScoreTable, LorePointTable, TaskPanel, ScorePanel;
    [ViewField]
    private BralaDor.NavTags NavTags;

    [ViewField]
    private Button TaskTitle;

    [ViewField]
    private Text ScoreTableText, LorePointTableText, CompleteTableText;

    [ViewField]
    private Text CompleteTableLabel, ScoreTableLabel;

    HashSet<int> LoresInType = new HashSet<int>();

    Dictionary<int, Dictionary<int, float>> LorePointStudentAccuracy = new Dictionary<int, Dictionary<int, float>>();

    Dictionary<int, HashSet<int>> StudentCompleteLorePoints = new Dictionary<int, HashSet<int>>();

    ClassTaskObj cto;
    TaskInfoList list;

    AssetBundle icos;

    Layer curClass;

    ClassTaskInfo[] classtasks;

    /// <summary>
    /// Limits the fetch to the first time tab 0 is chosen.
    /// </summary>
    bool taskPanelLoaded;

    public ClassTaskDetailsView(string name) : base(name)
    {
        this.DontCache = true;
    }
    protected override void Initialize(GameObject go)
    {
        base.Initialize(go);
        cto = data.GetData<ClassTaskObj>();
        list = data.GetData<TaskInfoList>();
        icos = data.GetData<NormalData>().icos;
        TitleName = list.tasktype;
        TaskTitle.FindChild<Text>("TaskTitleText").text = "  任务类型:" + TitleName;

        list.tasks = new List<int>();
        list.normals = new List<TaskNormalData>();

        NavTags.ForeachChange(item =>
        {
            switch (item.index)
            {
                case 0:
                    SetTaskPanel();
                    break;
                case 1:
                    SetScorePanel();
                    break;
            }
        }, true);
    }

    void SetScorePanel()
    {

    }

    void SetTaskPanel()
    {
        // Listeners are cleared first, so choosing the tab again does not stack navigation
        // handlers.
        TaskTitle.onClick.RemoveAllListeners();
        TaskTitle.onClick.AddListener(() =>
        {
            Controller.Call<Page>().ToTaskListView(this, data);
        });

        if (!taskPanelLoaded)
        {
            taskPanelLoaded = true;
            TypeTasksHandler(list.typeid, data.GetData<ClassInfo>().Cid);
        }

    }

    /// <summary>
    /// 获取同一类型任务
    /// </summary>
    public void TypeTasksHandler(int type, int cid)
    {
        Debug.LogError("start:" + DateTime.Now);
        PercentageInfo percentage = new PercentageInfo();
        percentage.array = UserMger.Ins.percentage;
        percentage.Apply(type);
        // Running totals shared by every rank callback below.
        float taskcompeletes = 0, score = 0, lorecompeletes = 0;

        Controller.Call<Routes>().GetClassTypeTaskInfo(cid, type, tasks =>
        {
            // Of this type, keeps only the entries whose TaskID the server returned; other types
            // stay for their own details. An entry is added once per matching server task, so a
            // repeated TaskID adds it repeatedly.
            List<TaskInfo> tmpinfos = new List<TaskInfo>();
            foreach (var infoitem in list.list)
            {
                if (infoitem.TaskType != type)
                    tmpinfos.Add(infoitem);
                foreach (ClassTaskInfo taskitem in tasks)
                {
                    if (infoitem.TaskID == taskitem.TaskID)
                    {
                        tmpinfos.Add(infoitem);
                    }
                }
            }
            list.list = tmpinfos;
            classtasks = tasks;
            int totalLores = 0;
            // 100 points per task: 4 tasks give 400.
            int totalScore = tasks.Length * 100;
            foreach (var task in tasks)
            {
                // Equals 10 / LoreNumber, e.g. 5 points give 2. A LoreNumber of 0 gives float
                // infinity.
                float taskpercent = 100f/ (task.LoreNumber * 10);

                totalLores += task.LoreNumber;

                Controller.Call<Routes>().GetTaskRank(task.TaskID, ranks =>
                {
                    RankInfo[] array = ranks.Where(x => x.Cid == cid).ToArray();
                    // Divisor per task: the ranks of this class times the task count, e.g. 20
                    // ranks and 4 tasks give 80. No ranks gives 0, and the sums become NaN.
                    float alllen = array.Length * tasks.Length;

                    Debug.LogError("taskpercent" + taskpercent);

                    // Example: rank scores summing to 1500 give 1500 / 80 = 18.75, and times
                    // taskpercent 2 that adds 37.5.
                    score += GetScore(array) / alllen * taskpercent;
                    lorecompeletes += GetCompeleteLore(array) / alllen;

                    // Ranks whose completed points equal their total count as complete. With 10 of
                    // 20 over 4 tasks, each task adds 0.125, so four such tasks sum to 0.5, shown
                    // as 50.00%.
                    taskcompeletes += array.Where(x => x.LorePointID.Length == x.TotalLoreCount).Count() / alllen;

                    // Matches by TaskID, so the labels are written when the last task's reply
                    // runs, whatever order the replies arrive in.
                    if (task.TaskID == tasks[tasks.Length - 1].TaskID)
                    {

                        ScoreTableText.text = string.Format("任务总分: {0} 分", totalScore);
                        LorePointTableText.text = string.Format("知识点：{0} 个", totalLores);
                        CompleteTableText.text = string.Format("任务总数：{0} 个", tasks.Length);

                        CompleteTableLabel.text = string.Format("<color=#4374E8FF><size=38>{0}%</size></color>\n平均完成率", (100 * taskcompeletes).ToString("f2"));
                        ScoreTableLabel.text = string.Format("<color=#4374E8FF><size=38>{0}分</size></color>\n平均得分", score.ToString("f2"));

                        LorePointTable.FindFree<Text>("OutText").text = string.Format("{0}个", lorecompeletes.ToString("f2"));
                        LorePointTable.FindFree<Text>("InText").text = string.Format("{0}%", score.ToString("f2"));

                        // Each ring is 1 - value * (1 - ratio): full at value 0 and equal to its
                        // ratio at value 1. For example, ratio 0.4 gives 0.7 at value 0.5.
                        RabbitUtility.PlayMove(value =>
                        {
                            float cval1 = value * (1 - taskcompeletes);
                            CompleteTable.FindFree<Image>("OutCircle").fillAmount = 1 - cval1;

                            float sval1 = value * (1 - score / 100);
                            ScoreTable.FindFree<Image>("OutCircle").fillAmount = 1 - sval1;

                            // The knowledge ring uses the completed points relative to the average points per task.
                            float lpoval1 = value * (1 - lorecompeletes * tasks.Length / totalLores);
                            // Example: 4 tasks, 20 points in all and lorecompeletes 3 give 3 * 4 /
                            // 20 = 0.6.
                            LorePointTable.FindFree<Image>("OutCircle").fillAmount = 1 - lpoval1;

                            // The inner ring repeats the score ratio used by ScoreTable.
                            float lpival1 = value * (1 - score / 100);
                            LorePointTable.FindFree<Image>("InCircle").fillAmount = 1 - lpival1;
                        });
                    }
                });
            }

        });

    }
    public override void Back()
    {
        base.Back();
        // Turns the wrapper's loading state off after going back.
        ViewWrapper.LoadingState(false);
    }
    /// <summary>
    /// Counts the completed points across all given ranks by summing their LorePointID lengths.
    /// </summary>
    int GetCompeleteLore(RankInfo[] infos) 
    {
        int count = 0;
        foreach (RankInfo item in infos)
        {
            count += item.LorePointID.Length;
        }
        return count;
    }

    /// <summary>
    /// Sum of TotalScore over the given ranks; 0 for an empty array.
    /// </summary>
    float GetScore(RankInfo[] infos) 
    {
        float count = 0;
        foreach (RankInfo item in infos)
        {
            count += item.TotalScore;
        }
        return count;
    }
}
