using System;
using System.Linq;
using ObvaZa;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
    public class TaskTests
    {
        readonly ITestOutputHelper log;
        public TaskTests(ITestOutputHelper log) { this.log = log; }

        /// <summary>Opens the Task tab and lets its lists load.</summary>
        static void TaskTab(App app)
        {
            app.Lines("click UI/Views/MainView/Bottom/navTabs/Task", "wait 1");
        }

        /// <summary>Teacher 1's task on Slab formwork (1001), type 1, sent to students 2 and 31 of class 11.</summary>
        static void SentTask(PlatformServer.Server s)
        {
            s.Store.Add("tasks", Newtonsoft.Json.Linq.JObject.Parse(@"{""ID"": 7, ""TaskID"": 7, ""Tid"": 1, ""TeacherName"": ""Li Ming"", ""TaskName"": ""Slab formwork week 1"",
                ""TaskContent"": ""Read and practise"", ""TaskType"": 1, ""DataSourceID"": 1, ""CourseName"": ""Concrete Works"", ""LorePointIDs"": [1001],
                ""StartTime"": """", ""EndTime"": """", ""CreateTime"": ""2024-10-01 09:00:00""}"));
            foreach (int uid in new[] { 2, 31 })
                s.Store.Add("usertasks", new Newtonsoft.Json.Linq.JObject { ["TaskID"] = 7, ["Cid"] = 11, ["Uid"] = uid });
        }

        [Fact]
        public void TeacherMakesATaskAndSendsItToAClass()
        {
            using (var app = new App())
            {
                app.LogIn("13900000001", "teacher123");
                TaskTab(app);
                // The empty list offers "create" in its table; TaskView lists the task types from the server.
                app.Lines("click Text", "wait 1");
                Assert.Contains("学+练", app.Lines("dump"));
                app.Lines("click UI/Views/TaskView/Next", "wait 1",
                    "toggle UI/Views/SelectCourse/TotalClassPanel/ModalBody/Padding/Grid/CheckBox", "click UI/Views/SelectCourse/Next", "wait 1");
                // The second lore point (Slab formwork; the first is paid) and the second class (Formwork 2024).
                app.Lines("toggle UI/Views/SelectLorePoint/RightPanel/Viewport/Content/CheckBox[1]", "click UI/Views/SelectLorePoint/Next", "wait 1",
                    "toggle UI/Views/MakeTask/Collapse/Item[1]/toggle");
                app.Lines("toggle UI/Views/MakeTask/RightPanel/Viewport/Content/11_2", "toggle UI/Views/MakeTask/RightPanel/Viewport/Content/11_31",
                    "type UI/Views/MakeTask/TaskName Slab formwork week 1", "type UI/Views/MakeTask/TaskContent Read and practise",
                    "type UI/Views/MakeTask/courseName Concrete Works", "toggle UI/Views/MakeTask/noTime");
                string dump = app.Lines("click UI/Views/MakeTask/SaveAndSend", "wait 2", "dump");
                log.WriteLine(dump);
                Assert.True(ViewWrapper.curView is MainView);
                Assert.Contains("Teacher  text=\"Li Ming [班级:Formwork 2024]\"", dump);
                Assert.Contains("Task  text=\"Slab formwork week 1\"", dump);
                var task = app.Server.Store.Table("tasks").Single(t => (int)t["Tid"] == 1);
                Assert.Equal(new[] { 1001 }, task["LorePointIDs"].ToObject<int[]>());
                Assert.Equal(new[] { 2, 31 }, app.Server.Store.Table("usertasks").Where(r => (int)r["TaskID"] == (int)task["TaskID"]).Select(r => (int)r["Uid"]).OrderBy(x => x));
            }
        }

        [Fact]
        public void MakeTaskRefusesATaskWithoutAName()
        {
            using (var app = new App())
            {
                app.LogIn("13900000001", "teacher123");
                TaskTab(app);
                app.Lines("click Text", "wait 1", "click UI/Views/TaskView/Next", "wait 1",
                    "toggle UI/Views/SelectCourse/TotalClassPanel/ModalBody/Padding/Grid/CheckBox", "click UI/Views/SelectCourse/Next", "wait 1");
                // The second lore point (Slab formwork; the first is paid) and the second class (Formwork 2024).
                app.Lines("toggle UI/Views/SelectLorePoint/RightPanel/Viewport/Content/CheckBox[1]", "click UI/Views/SelectLorePoint/Next", "wait 1",
                    "toggle UI/Views/MakeTask/Collapse/Item[1]/toggle");
                string dump = app.Lines("toggle UI/Views/MakeTask/RightPanel/Viewport/Content/11_2", "toggle UI/Views/MakeTask/noTime",
                    "click UI/Views/MakeTask/SaveAndSend", "wait 1", "dump");
                Assert.Contains("请填写完整的信息.", dump);
                Assert.DoesNotContain(app.Server.Store.Table("tasks"), t => (int)t["Tid"] == 1);
            }
        }

        [Fact]
        public void StudentReceivesTheTaskWithItsProgress()
        {
            using (var app = new App(SentTask))
            {
                app.LogIn("13900000002", "student123");
                TaskTab(app);
                string dump = app.Lines("dump");
                log.WriteLine(dump);
                Assert.Contains("Task  text=\"Slab formwork week 1\"", dump);
                Assert.Contains("Percentage  text=\"0%\"", dump);
            }
        }

        [Fact]
        public void StudentScoresRankTheClassAndAPartIsScoredOnce()
        {
            using (var app = new App(SentTask))
            {
                app.LogIn("13900000002", "student123");
                var routes = BralaDor.Controller.Call<Routes>();
                var results = new System.Collections.Generic.List<ResultData>();
                routes.SendUserTaskLoreSourceScore(2, 7, 1001, 1, 5, results.Add);
                Assert.True(PlayerLoop.RunUntil(() => results.Count == 1, 10f));
                routes.SendUserTaskLoreUseTime(2, 7, 1001, 120, results.Add);
                routes.SendUserTaskLoreSourceScore(2, 7, 1001, 1, 5, results.Add);
                routes.SendUserTaskLoreSourceScore(2, 8, 1001, 1, 5, results.Add);
                Assert.True(PlayerLoop.RunUntil(() => results.Count == 4, 10f));
                Assert.True(results[0].Success() && results[1].Success());
                Assert.Equal(ServerErrorCode.DuplicationData, results[2].GetErrorCode());
                Assert.False(results[3].Success());

                RankInfo[] rank = null;
                routes.GetTaskRank(7, r => rank = r);
                Assert.True(PlayerLoop.RunUntil(() => rank != null, 10f));
                Assert.Equal(new[] { "Zhang Wei", "Wang Fang" }, rank.Select(r => r.RealName));
                Assert.Equal(5f, rank[0].TotalScore);
                Assert.Equal(120, rank[0].UseTime);
                Assert.Empty(rank[0].LorePointID);
                TaskInfo[] mine = null;
                routes.GetUserTask(2, t => mine = t);
                Assert.True(PlayerLoop.RunUntil(() => mine != null, 10f));
                Assert.Equal(1, mine.Single().CurrentSrcPoint);
                Assert.Equal(3, mine.Single().TotalSrcPoint);
            }
        }
    }
}
