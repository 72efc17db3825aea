/*
 * End-to-end tests of article task 9. Each test builds an App whose server holds the task from
 * Seed, signs student 2 in and opens the task's card through OpenTask, then acts through typed
 * lines and checks the text dump and the server's articletaskdata table. The quiz path has a fixed
 * order: the lore point's toggle must first bring up ShowWebView, OpenQuiz then sends the page URL
 * that opens AssessView, and Pick chooses answers before the Submit line taps the button.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using ObvaZa;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
    /// <summary>Article tasks: the student's details and article quiz.</summary>
    public class ArticleTaskTests
    {
        readonly ITestOutputHelper output;
        public ArticleTaskTests(ITestOutputHelper output) { this.output = output; }

        /// <summary>Article task 9 of teacher 1 on the article Slab props spacing (2, lore point 1001, asking questions 3 and 4), sent to students 2 and 31 of class 11.</summary>
        static void Seed(PlatformServer.Server s)
        {
            // The taskid, loreid and artid in OpenQuiz's URL repeat this row's ID, LorePointIDs
            // and ArtIDs.
            s.Store.Add("tasks", JObject.Parse(@"{""ID"": 9, ""TaskID"": 9, ""Tid"": 1, ""TeacherName"": ""Li Ming"", ""TaskName"": ""Read about slab props"", ""TaskType"": 1,
                ""DataSourceID"": 2, ""LorePointIDs"": [1001], ""ArtIDs"": [2], ""StartTime"": """", ""EndTime"": """", ""CreateTime"": ""2024-10-01 09:00:00""}"));
            // Both students are in class 11, so the ranking test can place one against the other.
            foreach (int uid in new[] { 2, 31 })
                s.Store.Add("usertasks", new JObject { ["TaskID"] = 9, ["Cid"] = 11, ["Uid"] = uid });
        }

        /// <summary>Taps the active option whose label reads text; a handler's exception is logged as Unity's event system does.</summary>
        internal static void Pick(string text)
        {
            // First throws when no active label has that text; the active filter skips inactive
            // labels that read the same.
            var label = Object.FindObjectsOfType<Text>().First(t => t.text == text && t.gameObject.activeInHierarchy);
            // Setting isOn raises the toggle's change handlers at once; a label with no Toggle
            // above it gives null and ends in the same logged exception.
            try { label.GetComponentInParent<Toggle>().isOn = true; }
            catch (System.NullReferenceException e) { Debug.LogException(e); }
            PlayerLoop.Frame();
        }

        /// <summary>Signs the student in and taps the task's card on the Task tab.</summary>
        static void OpenTask(App app)
        {
            app.LogIn("13900000002", "student123");
            app.Lines("click UI/Views/MainView/Bottom/navTabs/Task", "wait 1", "click UI/Views/MainView/ViewPanel/TaskPanel/Panel1/TaskItem/Ico", "wait 1");
            Assert.True(app.Reach<ArticleTaskDetails>());
        }

        /// <summary>The article page asks for its quiz as it does when the student reaches its end.</summary>
        static void OpenQuiz(App app)
        {
            app.Lines("page uniwebview://assessgroup?taskid=9&loreid=1001&artid=2&mode=0&dir=&md5=art2&kind=rabbit-assess");
            Assert.True(app.Reach<AssessView>());
            // Runs one more second so the quiz's option labels exist before Pick searches for
            // them.
            PlayerLoop.RunFor(1);
        }

        const string Submit = "click UI/Views/AssessView/Content/AssessPanel/Contents/Viewport/Content/Subject/submit/Button";

        [Fact]
        public void StudentOpensTheArticleOfATaskAndAnswersItsQuiz()
        {
            using (var app = new App(Seed))
            {
                OpenTask(app);
                string dump = app.Lines("wait 1", "dump");
                output.WriteLine(dump);
                Assert.Contains("ArticleName  text=\"Slab props spacing\"", dump);
                // No answers are seeded, so the task's progress starts at 0.0%.
                Assert.Contains("Percentage  text=\"0.0%\"", dump);
                app.Lines("toggle UI/Views/ArticleTaskDetails/LoresItemContent/LoreItem/toggle", "wait 1");
                Assert.True(app.Reach<ShowWebView>());
                OpenQuiz(app);
                Pick("A.Props and bearers");
                Pick("A.Clean");
                dump = app.Lines(Submit, "wait 2", "dump");
                // A submitted quiz shows this prompt; tapping the modal's sure button then shows
                // the marked answers.
                Assert.Contains("提交成功，是否查看答案?", dump);
                dump = app.Lines("click UI/ImageModal/sure", "wait 1", "dump");
                output.WriteLine(dump);
                Assert.Contains("我的答案：A</color>     <color=#3E963F>正确答案：A,C", dump);
                var kept = app.Server.Store.Table("articletaskdata").Single();
                // One row is kept, for student 2, the account OpenTask signs in as, and the test
                // expects a Score of 50 for the two answers picked.
                Assert.Equal(50f, (float)kept["Score"]);
                Assert.Equal(2, (int)kept["Uid"]);
            }
        }

        [Fact]
        public void StudentSeesTheirRankAndTheRateOfEachLorePoint()
        {
            using (var app = new App(s =>
            {
                Seed(s);
                // Student 2 answered the article's quiz half right in two minutes, student 31 all right in one.
                s.Store.Add("articletaskdata", JObject.Parse(@"{""Uid"": 2, ""Cid"": 11, ""TaskID"": 9, ""ArtID"": 2, ""LoreID"": 1001, ""Kind"": ""rabbit-assess"",
                    ""UseTime"": 120, ""Right"": 1, ""Total"": 2, ""Score"": 50, ""Answers"": []}"));
                s.Store.Add("articletaskdata", JObject.Parse(@"{""Uid"": 31, ""Cid"": 11, ""TaskID"": 9, ""ArtID"": 2, ""LoreID"": 1001, ""Kind"": ""rabbit-assess"",
                    ""UseTime"": 60, ""Right"": 2, ""Total"": 2, ""Score"": 100, ""Answers"": []}"));
            }))
            {
                OpenTask(app);
                string dump = app.Lines("wait 1", "toggle UI/Views/ArticleTaskDetails/NavTags/Item (1)", "wait 2", "dump");
                output.WriteLine(dump);
                // Student 31 scored 100 against student 2's 50, so the signed-in student 2 is
                // ranked second.
                Assert.Contains("RankNum  text=\"第 <size=120>2</size> 名\"", dump);
                Assert.Contains("Score  text=\"50.00/100\"", dump);
                // The rate is Right over Total from student 2's row: 1 of 2 gives 50.0%.
                Assert.Contains("Rate  text=\"50.0%\"", dump);
                // The chart of the student's rate on each lore point.
                Assert.Contains("TopLabel  text=\"知识点正确率\"", dump);
                Assert.Contains("Title  text=\"50%\"", dump);
            }
        }

        [Fact]
        public void AnArticleQuizWithNoAnswerIsNotSent()
        {
            using (var app = new App(Seed))
            {
                OpenTask(app);
                app.Lines("toggle UI/Views/ArticleTaskDetails/LoresItemContent/LoreItem/toggle", "wait 1");
                Assert.True(app.Reach<ShowWebView>());
                OpenQuiz(app);
                // With no option picked, the submit shows this refusal and nothing reaches the
                // table.
                Assert.Contains("您未进行作答无法提交", app.Lines(Submit, "wait 1", "dump"));
                Assert.Empty(app.Server.Store.Table("articletaskdata"));
            }
        }
    }
}
