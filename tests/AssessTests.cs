using System.Linq;
using Newtonsoft.Json.Linq;
using ObvaZa;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
    /// <summary>The assessment of a lore point in a task (AssessView, AssessPanel, AssessScoreModal) and the wrong answers it keeps (WrongAssessView).</summary>
    public class AssessTests
    {
        readonly ITestOutputHelper output;
        public AssessTests(ITestOutputHelper output) { this.output = output; }

        /// <summary>Task 8 of teacher 1 (type 2: the quiz is the whole lore point) on Slab formwork, sent to student 2.</summary>
        static void Seed(PlatformServer.Server s)
        {
            s.Store.Add("tasks", JObject.Parse(@"{""ID"": 8, ""TaskID"": 8, ""Tid"": 1, ""TeacherName"": ""Li Ming"", ""TaskName"": ""Slab quiz"", ""TaskType"": 2,
                ""DataSourceID"": 1, ""LorePointIDs"": [1001], ""StartTime"": """", ""EndTime"": """", ""CreateTime"": ""2024-10-01 09:00:00""}"));
            s.Store.Add("usertasks", new JObject { ["TaskID"] = 8, ["Cid"] = 11, ["Uid"] = 2 });
        }

        /// <summary>Signs the student in, taps task 8's card on the Task tab and its lore point Slab formwork, whose page opens the quiz of a type 2 task (or after the lines onPage).</summary>
        static void OpenQuiz(App app, params string[] onPage)
        {
            app.LogIn("13900000002", "student123");
            app.Lines("click UI/Views/MainView/Bottom/navTabs/Task", "wait 1", "click UI/Views/MainView/ViewPanel/TaskPanel/Panel1/TaskItem/Ico", "wait 1");
            Assert.True(app.Reach<TaskDetails>());
            app.Lines("wait 1", "toggle LoreItem/1001", "wait 1");
            app.Lines(onPage);
            Assert.True(app.Reach<AssessView>());
            PlayerLoop.RunFor(1);
        }

        /// <summary>The active option whose label reads text (the questions are clones of one template, so a path cannot tell them apart).</summary>
        static Toggle Option(string text)
        {
            return Object.FindObjectsOfType<Text>().First(t => t.text == text && t.gameObject.activeInHierarchy).GetComponentInParent<Toggle>();
        }

        /// <summary>Taps the option whose label reads text.</summary>
        static void Pick(string text)
        {
            Option(text).isOn = true;
            PlayerLoop.Frame();
        }

        const string Submit = "click UI/Views/AssessView/Content/AssessPanel/Contents/Viewport/Content/Subject/submit/Button";

        [Fact]
        public void StudentTakesTheQuizOfALorePointAndTheScoreIsKept()
        {
            using (var app = new App(Seed))
            {
                OpenQuiz(app);
                // Question 3 (single, A right) answered right, question 4 (multi, A and C right) with A only: half of 10.
                Pick("A.Props and bearers");
                Pick("A.Clean");
                // The picks are kept: the quiz opened again shows them.
                app.Lines("back", "wait 1", "toggle LoreItem/1001", "wait 1");
                Assert.True(app.Reach<AssessView>());
                Assert.True(Option("A.Clean").isOn);
                string dump = app.Lines(Submit, "wait 2", "dump");
                Assert.Contains("totalScore  text=\"<size=60>5.0</size>", dump);
                Assert.Contains("总分10 准确率50%", dump);
                var kept = app.Server.Store.Table("sourcescores").Single(r => (int)r["TaskID"] == 8 && (int)r["Uid"] == 2);
                Assert.Equal(5f, (float)kept["Score"]);
                Assert.Equal(7, (int)kept["SourceTypeID"]);
                Assert.Equal(new[] { 0 }, kept["Answers"].First(a => (int)a["AssessID"] == 4)["Numbers"].ToObject<int[]>());
            }
        }

        [Fact]
        public void AStudyAndExamTaskOpensTheQuizFromTheLorePointsButton()
        {
            using (var app = new App(s => { Seed(s); s.Store.Table("tasks").Single(t => (int)t["TaskID"] == 8)["TaskType"] = 3; }))
            {
                OpenQuiz(app, "wait 1", "click UI/Views/LorelibView/pricBtn");
                Assert.Contains("Slab formwork is carried by", app.Lines("dump"));
            }
        }

        [Fact]
        public void AWrongAnswerGoesToTheWrongBookWhereItIsAnsweredAgain()
        {
            using (var app = new App(Seed))
            {
                OpenQuiz(app);
                Pick("A.Props and bearers");
                Pick("A.Clean");
                app.Lines(Submit, "wait 2", "click UI/AssessScoreModal/Close", "wait 1", "back", "wait 1", "back", "wait 1", "back", "wait 2");
                Assert.True(PlayerLoop.RunUntil(() => ViewWrapper.curView is MainView, 10f));
                app.Lines("click UI/Views/MainView/Bottom/navTabs/Mine", "wait 1", "click WrongBtn", "wait 1");
                Assert.True(app.Reach<WrongbookView>());
                app.Lines("click UI/Views/WrongbookView/scrollRect/Viewport/Content/CourseItem", "wait 1");
                Assert.True(app.Reach<WrongAssessView>());
                Pick("A.Clean");
                Pick("C.Oiled");
                string dump = app.Lines("click UI/Views/WrongAssessView/Contents/Viewport/Content/SubjectItem/submit", "dump");
                output.WriteLine(dump);
                Assert.DoesNotContain("Props and bearers", dump);
                Assert.Contains("我的答案：A,C</color>     <color=#3E963F>正确答案：A,C", dump);
                Assert.Contains("StateFalse  isOn=true", dump);
            }
        }

        [Fact]
        public void ALowerQuizScoreThanTheKeptOneIsShownButNotSent()
        {
            using (var app = new App(s =>
            {
                Seed(s);
                s.Store.Add("sourcescores", JObject.Parse(@"{""Uid"": 2, ""TaskID"": 8, ""LorePointID"": 1001, ""SourceTypeID"": 7, ""Score"": 10}"));
            }))
            {
                OpenQuiz(app);
                Pick("B.The rebar");
                string dump = app.Lines(Submit, "wait 2", "dump");
                Assert.Contains("总分10 准确率0%", dump);
                Assert.Equal(10f, (float)app.Server.Store.Table("sourcescores").Single()["Score"]);
            }
        }

        [Fact]
        public void AQuizOfATaskNotSentToTheStudentIsRefused()
        {
            using (var app = new App(Seed))
            {
                OpenQuiz(app);
                app.Server.Store.Table("usertasks").Clear();
                Pick("A.Props and bearers");
                string dump = app.Lines(Submit, "wait 2", "dump");
                Assert.Contains("提交失败，请重试。", dump);
                Assert.Empty(app.Server.Store.Table("sourcescores"));
            }
        }
    }
}
