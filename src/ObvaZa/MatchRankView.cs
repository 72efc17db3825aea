/*
 * Shows the ranking table for one match task. Initialize reads the TaskInfo from the view data,
 * and LoadNormalData requests the ranking by MatchID and TaskID. It then builds a striped Table
 * under Content with a header row and one body row per result, in the order returned.
 */
using UnityEngine;
using UnityEngine.UI;
using BralaDor;
using RabbitSQLite;

namespace ObvaZa
{
    public class MatchRankView : ScrollView, IAutomationField
    {

        [BralaDor.ViewField]
        private RectTransform Content;

        TaskInfo task;
        public MatchRankView(string name) : base(name)
        {
            TitleName = string.Empty;
            DontCache = true;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            task = data.GetData<TaskInfo>();
            LoadNormalData();
        }
        public override void LoadNormalData()
        {
            base.LoadNormalData();
            Call<Routes>().ShowMatchRank(task.MatchID, task.TaskID, datas =>
            {
                Table table = new Table("MatchRankTable");
                table.style = TableStyle.striped;
                table.Created(Content, () =>
                {
                    table.Show();

                    RectTransform headRow = table.CreateHtr();

                    // Rank numbers are 1, 2, 3, ... in the order the results arrive; the code
                    // itself does not sort them.
                    int v = 0;
                    foreach (MatchRankInfo match in datas)
                    {
                        var rowItem = table.CreateBtr();


                        rowItem.GetChild(0).FindChild<Text>().text = (++v).ToString();
                        rowItem.GetChild(1).FindChild<Text>().text = match.Uid.ToString();
                        // The third column always shows the literal text "TeamName".
                        rowItem.GetChild(2).FindChild<Text>().text = "TeamName";
                        // Score is an int, so "f2" always prints two zero decimals; 87 becomes
                        // "87.00".
                        rowItem.GetChild(3).FindChild<Text>().text = match.Score.ToString("f2");
                        rowItem.GetChild(4).FindChild<Text>().text = RabbitUtility.FormatTime(match.UseTime, "HH:mm:ss");
                        
                    }
                });
            });
        }
    }

    /// <summary>
    /// One ranking entry returned by ShowMatchRank. MatchTaskView compares its Uid with the current
    /// user's ID.
    /// </summary>
    public class MatchRankInfo : SQLObject
    {
        public int MatchID;
        public int TaskID;
        public int Uid;
        public int Score;
        public int UseTime;
        public int Sid;
    }
}
