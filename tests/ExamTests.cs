/*
 * Exercises the student's side of an examination task against a seeded in-memory server: task 50
 * of teacher 1, sent to student 2, with question 1 worth 10 and question 4 worth 20. SeedExam
 * builds that task, and SeedAnswered adds a stored result of 10 that ExamTeacherTests also uses.
 * OpenExam signs student 2 in and walks from the Task tab card through ExaminationDetails to the
 * answering view. Tests then answer, commit and confirm, and read the testresults table and the
 * dumped UI text. Variations change the store before or during a run: a kept higher score, past or
 * near end times, a removed task.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using ObvaZa;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
    public class ExamTests
    {
        readonly ITestOutputHelper output;
        public ExamTests(ITestOutputHelper output) { this.output = output; }

        /// <summary>An examination task of teacher 1 with bank questions 1 (single, 10) and 4 (multi, 20), no time limit.</summary>
        static void SeedExam(PlatformServer.Server s)
        {
            // TotalScore 30 is the sum of the two AssessInfos (10 + 20); the empty StartTime and
            // EndTime leave the exam untimed until a test writes real times.
            s.Store.Add("tasks", JObject.Parse(@"{""ID"": 50, ""TaskID"": 50, ""TaskType"": 6, ""DataSourceID"": 1, ""TaskName"": ""Formwork quiz"",
                ""Tid"": 1, ""Cid"": 11, ""ClassName"": ""Class 11"", ""TeacherName"": ""Li Ming"", ""StartTime"": """", ""EndTime"": """",
                ""CreateTime"": ""2024-10-01 09:00:00"", ""TotalScore"": 30, ""LorePointIDs"": [41, 1001],
                ""AssessInfos"": [{""AssessID"": 1, ""TypeID"": 1, ""LoreID"": 41, ""Score"": 10}, {""AssessID"": 4, ""TypeID"": 2, ""LoreID"": 1001, ""Score"": 20}]}"));
            s.Store.Add("usertasks", new JObject { ["TaskID"] = 50, ["Cid"] = 11, ["Uid"] = 2 });
        }

        /// <summary>The exam, answered by student 2 in a minute: A (right) to question 1, A alone to question 4 (A and C): 10.</summary>
        internal static void SeedAnswered(PlatformServer.Server s)
        {
            SeedExam(s);
            // Numbers holds zero-based option indexes, so [0] is option A; question 4 would need
            // [0, 2] for A and C, which the ended-exam test sets.
            s.Store.Add("testresults", JObject.Parse(@"{""TaskID"": 50, ""Uid"": 2, ""UseTime"": 60, ""TotalScore"": 10,
                ""assess"": [{""AssessID"": 1, ""LorePointID"": 41, ""Numbers"": [0]}, {""AssessID"": 4, ""LorePointID"": 1001, ""Numbers"": [0]}]}"));
        }

        /// <summary>Signs the student in, taps the exam's card on the Task tab, then Start in its details.</summary>
        static void OpenExam(App app)
        {
            app.LogIn("13900000002", "student123");
            app.Lines("click UI/Views/MainView/Bottom/navTabs/Task", "wait 1", "click UI/Views/MainView/ViewPanel/TaskPanel/Panel1/TaskItem/Ico", "wait 1");
            Assert.True(app.Reach<ExaminationDetails>());
            // The three-second wait covers loading the paper before ExaminationAnswerView is
            // checked.
            app.Lines("click UI/Views/ExaminationDetails/Start", "wait 3");
            Assert.True(app.Reach<ExaminationAnswerView>());
        }

        /// <summary>
        /// Option 0 of the first question is A, the right answer to question 1, so this toggle
        /// alone is worth 10 points.
        /// </summary>
        const string FirstOptionOfFirstQuestion = "toggle UI/Views/ExaminationAnswerView/Contents/Viewport/Content/Subject/content/options/0";
        /// <summary>
        /// In every manual submission below, Commit is followed by the ImageModal's sure.
        /// </summary>
        const string Commit = "click UI/Views/ExaminationAnswerView/Bottom/Content/CommitButton";

        [Fact]
        public void AStudentAnswersAnExamAndGetsTheScoreOfTheRightAnswers()
        {
            using (var app = new App(SeedExam))
            {
                OpenExam(app);
                string dump = app.Lines(FirstOptionOfFirstQuestion, Commit, "wait 1", "click UI/ImageModal/sure", "wait 2", "dump");
                output.WriteLine(dump);
                // Question 1 (10) answered right, question 4 (20) left open: 10 of 30.
                Assert.Contains("totalScore  text=\"<size=60>10.0</size>", dump);
                // The modal shows the paper's total of 30 beside the earned 10.
                Assert.Contains("总分30", dump);
                var kept = app.Server.Store.Table("testresults").Single(r => (int)r["TaskID"] == 50 && (int)r["Uid"] == 2);
                Assert.Equal(10f, (float)kept["TotalScore"]);
                // The stored answer keeps index 0, the option picked for question 1.
                Assert.Equal(new[] { 0 }, kept["assess"].First(a => (int)a["AssessID"] == 1)["Numbers"].ToObject<int[]>());
                // The modal's answers button lays the answers beside the right ones.
                dump = app.Lines("click UI/ExaminationScoreModal/LookAnswer", "wait 1", "dump");
                Assert.Contains("我的答案：A</color>     <color=#3E963F>正确答案：A</color>", dump);
                // Question 4 was left open, so its answer is empty while the right one reads A,C.
                Assert.Contains("我的答案：</color>     <color=#3E963F>正确答案：A,C</color>", dump);
                // Back on the Task tab, the card has moved to the done tasks with the kept score.
                app.Lines("back", "wait 1", "back", "wait 2");
                Assert.True(PlayerLoop.RunUntil(() => ViewWrapper.curView is MainView, 10f));
                // The card's Percentage field shows the kept score of 10.0.
                Assert.Contains("Percentage  text=\"10.0\"", app.Lines("click UI/Views/MainView/ViewPanel/TaskPanel/NavTags/NotSent", "dump"));
            }
        }

        [Fact]
        public void AStudentSeesTheirRankScoreAndRateInTheExamDetails()
        {
            using (var app = new App(s =>
            {
                SeedAnswered(s);
                // A second receiver with a full 30 and an empty assess list, there only to outrank
                // student 2.
                s.Store.Add("usertasks", new JObject { ["TaskID"] = 50, ["Cid"] = 11, ["Uid"] = 31 });
                s.Store.Add("testresults", JObject.Parse(@"{""TaskID"": 50, ""Uid"": 31, ""UseTime"": 90, ""TotalScore"": 30, ""assess"": []}"));
            }))
            {
                app.LogIn("13900000002", "student123");
                app.Lines("click UI/Views/MainView/Bottom/navTabs/Task", "wait 1", "click UI/Views/MainView/ViewPanel/TaskPanel/Panel2/TaskItem/Ico", "wait 1");
                Assert.True(app.Reach<ExaminationDetails>());
                // Item (1) is the details view's results tab, filled after a short wait for the
                // server's reply.
                string dump = app.Lines("toggle UI/Views/ExaminationDetails/NavTags/Item (1)", "wait 2", "dump");
                output.WriteLine(dump);
                // Student 31 ranks first with 30; student 2 has 10 of 30 in a minute, question 1 right and question 4 (A and C) answered A only.
                Assert.Contains("RankNum  text=\"第 <size=120>2</size> 名\"", dump);
                Assert.Contains("Score  text=\"10/30\"", dump);
                // Rate counts right questions over all questions: 1 of 2 gives 50.00%, not the 10
                // of 30 score share.
                Assert.Contains("Rate  text=\"50.00%\"", dump);
                // UseTime of 60 seconds is formatted as 00:01:00.
                Assert.Contains("Time  text=\"00:01:00\"", dump);
            }
        }

        [Fact]
        public void AfterTheExamHasEndedTheStudentComparesTheirAnswersWithTheRightOnes()
        {
            using (var app = new App(s =>
            {
                SeedAnswered(s);
                // A window that closed in the past makes opening the exam show the time-passed
                // notice, and Start then lays the answers beside the right ones.
                s.Store.FindById("tasks", 50)["StartTime"] = "2024-10-01 09:00:00";
                s.Store.FindById("tasks", 50)["EndTime"] = "2024-10-02 09:00:00";
                // Question 4 answered with both of its right options, A and C.
                s.Store.Table("testresults")[0]["assess"][1]["Numbers"] = new JArray(0, 2);
            }))
            {
                app.LogIn("13900000002", "student123");
                app.Lines("click UI/Views/MainView/Bottom/navTabs/Task");
                Assert.True(PlayerLoop.RunUntil(() => GameObject.Find("TaskItem") != null, 10f));
                app.Lines("wait 1", "click UI/Views/MainView/ViewPanel/TaskPanel/Panel2/TaskItem/Ico");
                // The notice appears after the details load, so the test polls the dump for it.
                Assert.True(PlayerLoop.RunUntil(() => app.Lines("dump").Contains("任务作答时间已过，您的学习过程不再记录。"), 10f));
                Assert.True(app.Reach<ExaminationDetails>());
                app.Lines("click UI/Modal/sure", "click UI/Views/ExaminationDetails/Start");
                string dump = null;
                // Polls until question 4's right answer is drawn; dump is assigned inside the
                // lambda, so a timeout reports the last screen as the failure message.
                Assert.True(PlayerLoop.RunUntil(() => (dump = app.Lines("dump")).Contains("正确答案：A,C"), 10f), dump);
                // The trailing quote pins the end of question 1's line, so the line for A,C cannot
                // match it as a prefix.
                Assert.Contains("我的答案：A</color>     <color=#3E963F>正确答案：A</color>\"", dump);
                Assert.Contains("我的答案：A,C</color>     <color=#3E963F>正确答案：A,C</color>", dump);
            }
        }

        [Fact]
        public void ATimedExamIsSentWhenItsTimeRunsOut()
        {
            using (var app = new App(s =>
            {
                SeedExam(s);
                // The window opened a minute ago and closes in 30 seconds, in the same format as
                // the stored times.
                s.Store.FindById("tasks", 50)["StartTime"] = System.DateTime.Now.AddMinutes(-1).ToString("yyyy-MM-dd HH:mm:ss");
                s.Store.FindById("tasks", 50)["EndTime"] = System.DateTime.Now.AddSeconds(30).ToString("yyyy-MM-dd HH:mm:ss");
            }))
            {
                OpenExam(app);
                // At its last second the paper is sent without a tap (whether the answer comes back before
                // or after the end, which picks CommitModal or the score, is a race of that second).
                app.Lines(FirstOptionOfFirstQuestion);
                // Forty seconds outlasts the 30 seconds left, so the automatic send has time to
                // reach the store.
                Assert.True(PlayerLoop.RunUntil(() => app.Server.Store.Table("testresults").Count == 1, 40f));
                // Only option A of question 1 was picked before time ran out, which scores 10.
                Assert.Equal(10f, (float)app.Server.Store.Table("testresults").Single()["TotalScore"]);
            }
        }

        [Fact]
        public void ALowerScoreThanTheKeptOneIsShownButNotSent()
        {
            using (var app = new App(s =>
            {
                SeedExam(s);
                // A kept result of the full 30; committing with nothing picked scores 0, which is
                // lower.
                s.Store.Add("testresults", JObject.Parse(@"{""TaskID"": 50, ""Uid"": 2, ""UseTime"": 60, ""TotalScore"": 30, ""assess"": []}"));
            }))
            {
                OpenExam(app);
                string dump = app.Lines(Commit, "wait 1", "click UI/ImageModal/sure", "wait 2", "dump");
                Assert.Contains("ExaminationScoreModal", dump);
                // The kept 30 stays in the store.
                Assert.Equal(30f, (float)app.Server.Store.Table("testresults").Single(r => (int)r["TaskID"] == 50)["TotalScore"]);
            }
        }

        [Fact]
        public void AnAnswerToATaskTheServerNoLongerHasIsRefused()
        {
            using (var app = new App(SeedExam))
            {
                OpenExam(app);
                // The task is removed from the server after the paper is already open on the
                // device.
                app.Server.Store.Table("tasks").RemoveAll(t => (int)t["TaskID"] == 50);
                string dump = app.Lines(FirstOptionOfFirstQuestion, Commit, "wait 1", "click UI/ImageModal/sure", "wait 2", "dump");
                Assert.Contains("提交失败，请重试。", dump);
                // The refused submission leaves no result behind.
                Assert.Empty(app.Server.Store.Table("testresults"));
            }
        }
    }
}
