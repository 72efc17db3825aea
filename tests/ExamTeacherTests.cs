/*
 * Drives the teacher's side of an examination task through UI script lines and checks what the
 * in-memory server keeps. SetColumnFormworkScope signs teacher 1 in and walks from the Task tab
 * through task type, course and lore point, asserting after each selection screen that control is
 * back on SetExaminationView; most tests start from it. From there a test either builds a random
 * paper from per-type counts and scores or picks questions by hand. It then sends the paper or
 * only saves it, and reads the tasks and usertasks tables to see what was stored.
 */
using System.Linq;
using BralaDor;
using ObvaZa;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
    /// <summary>The teacher's examination path: set, select course and lore points, preview, send.</summary>
    public class ExamTeacherTests
    {
        readonly ITestOutputHelper output;
        public ExamTeacherTests(ITestOutputHelper output) { this.output = output; }

        /// <summary>Teacher 1 starts with no tasks, so the Task tab's empty table offers "create".</summary>
        const string Set = "UI/Views/SetExaminationView/";
        /// <summary>
        /// Prefix of the sending screen's controls; joined with names such as TaskName, noTime or
        /// SaveAndSend, it forms the paths the script lines type into, toggle or click.
        /// </summary>
        const string Send = "UI/Views/SendExaminationView/";

        /// <summary>
        /// Signs the teacher in, makes an examination (task type 6) from the Task tab, picks the
        /// course Concrete Works and narrows it to the lore point Column formwork (bank questions
        /// 1 and 2, both single choice), or with lorePoint 1 to Slab formwork (3 single, 4 multiple).
        /// </summary>
        static void SetColumnFormworkScope(App app, int lorePoint = 0)
        {
            app.LogIn("13900000001", "teacher123");
            // Option 5 of the taskType dropdown is the entry that leads to SetExaminationView,
            // which the next line asserts.
            app.Lines("click UI/Views/MainView/Bottom/navTabs/Task", "wait 1", "click Text", "wait 1",
                "select UI/Views/TaskView/taskType 5", "click UI/Views/TaskView/Next", "wait 1");
            Assert.True(app.Reach<SetExaminationView>());
            // Items/3 is the course node in the source tree, and the collapse view's Button
            // confirms the choice and returns to the settings screen.
            app.Lines("click " + Set + "RandomSubjectSelect", "wait 1",
                "toggle UI/Views/ExaminationCollapseView/SourceCollapse/Items/3/Items/Node/toggle",
                "click UI/Views/ExaminationCollapseView/SourceCollapse/Items/Button/Button", "wait 1");
            Assert.True(app.Reach<SetExaminationView>());
            // The index selects among the CheckBox entries by position, so lorePoint is a
            // zero-based list position and not a lore point ID.
            app.Lines("click " + Set + "RandomSubjectContent/SubjectItem/SelectLorePoint", "wait 1",
                "toggle UI/Views/ExaminationSelectLorePoint/RightPanel/Viewport/Content/CheckBox[" + lorePoint + "]",
                "click UI/Views/ExaminationSelectLorePoint/Next", "wait 1");
            Assert.True(app.Reach<SetExaminationView>());
        }

        [Fact]
        public void TeacherMakesARandomExamAndSendsItToAStudent()
        {
            using (var app = new App())
            {
                SetColumnFormworkScope(app);
                // The scope holds two single-choice bank questions, so the available count reads
                // /2; asking for more is refused, as MoreQuestionsThanTheScopeHoldsAreRefused
                // checks.
                Assert.Contains("RandomTypeNum  text=\"/2\"", app.Lines("dump"));
                // Two singles at 5 points each: the preview heading must read two questions at
                // five points per question, and each stored AssessInfo must carry Score 5.
                app.Lines("type " + Set + "RandomSingle 2", "type " + Set + "RandomSingleScore 5", "click " + Set + "RandomCreate", "wait 2");
                string preview = app.Lines("dump");
                output.WriteLine(preview);
                Assert.Contains("一、单选 (2题,5分/题)", preview);
                // The question text shows that the preview drew from the chosen lore point's bank.
                Assert.Contains("Column formwork is checked for plumb with a", preview);
                // 901_2 is the receiver row; the single usertasks row asserted at the end names
                // Uid 2.
                app.Lines("click UI/Views/ExaminationPreview/Next", "wait 2",
                    "type " + Send + "TaskName Formwork exam", "toggle " + Send + "noTime",
                    "toggle " + Send + "RightPanel/Viewport/Content/901_2", "click " + Send + "SaveAndSend", "wait 2");
                // The return to MainView follows server round trips, so the test polls for up to
                // ten seconds instead of relying on a fixed wait.
                Assert.True(PlayerLoop.RunUntil(() => ViewWrapper.curView is MainView, 10f));
                // Teacher 1 starts with no tasks, so Single on Tid 1 finds the one task just made;
                // a second task of that teacher would make it throw.
                var task = app.Server.Store.Table("tasks").Single(t => (int)t["Tid"] == 1);
                Assert.Equal("Formwork exam", (string)task["TaskName"]);
                // Both bank questions of the scope are drawn; they can be stored in either order,
                // hence the sort before comparing with 1 and 2.
                Assert.Equal(new[] { 1, 2 }, task["AssessInfos"].Select(a => (int)a["AssessID"]).OrderBy(x => x));
                Assert.All(task["AssessInfos"], a => Assert.Equal(5f, (float)a["Score"]));
                // The task records the chosen lore point 41, not the course.
                Assert.Equal(new[] { 41 }, task["LorePointIDs"].ToObject<int[]>());
                Assert.Equal(2, (int)app.Server.Store.Table("usertasks").Single(r => (int)r["TaskID"] == (int)task["TaskID"])["Uid"]);
            }
        }

        [Fact]
        public void ARandomExamTakesASecondQuestionType()
        {
            using (var app = new App())
            {
                SetColumnFormworkScope(app, 1);
                // The added TypeItem row's Type option 1 is multiple choice; its one question at
                // 10 points appears as the second section of the preview.
                app.Lines("type " + Set + "RandomSingle 1", "type " + Set + "RandomSingleScore 5", "click " + Set + "RandomTypeAdd", "wait 1",
                    "select " + Set + "RandomTypeContent/TypeItem/Type 1", "type " + Set + "RandomTypeContent/TypeItem/Single 1",
                    "type " + Set + "RandomTypeContent/TypeItem/SingleScore 10", "click " + Set + "RandomCreate", "wait 2");
                string preview = app.Lines("dump");
                Assert.Contains("二、多选 (1题,10分/题)", preview);
                Assert.Contains("Before pouring, slab formwork must be", preview);
            }
        }

        [Fact]
        public void TeacherPicksTheQuestionsOfAnExamAndSavesIt()
        {
            using (var app = new App())
            {
                app.LogIn("13900000001", "teacher123");
                app.Lines("click UI/Views/MainView/Bottom/navTabs/Task", "wait 1", "click Text", "wait 1",
                    "select UI/Views/TaskView/taskType 5", "click UI/Views/TaskView/Next", "wait 1");
                Assert.True(app.Reach<SetExaminationView>());
                // Each lore point's group in the topic picker is named after the lore point, and
                // the first TopicItem toggle in each group is ticked.
                const string Right = "UI/Views/ExaminationSelectTopcis/RightPanel/Viewport/Content/";
                string[] pick = { "click " + Set + "SelectSubjectSelect", "wait 1",
                    "toggle UI/Views/ExaminationCollapseView/SourceCollapse/Items/3/Items/Node/toggle",
                    "click UI/Views/ExaminationCollapseView/SourceCollapse/Items/Button/Button", "wait 1",
                    "click " + Set + "SelectTopics", "wait 2",
                    "toggle " + Right + "Column formwork/Items/TopicItem/Toggle", "toggle " + Right + "Slab formwork/Items/TopicItem/Toggle",
                    "click UI/Views/ExaminationSelectTopcis/Next", "wait 1" };
                // Switches the settings screen to hand-picked mode; the pick sequence is kept in
                // an array because it is replayed after the course row is deleted.
                app.Lines("toggle " + Set + "NavTags/Select");
                app.Lines(pick);
                Assert.True(app.Reach<SetExaminationView>());
                // One question from each of the two lore points gives 2 selected.
                Assert.Contains("SelectedTopicNum  text=\"2\"", app.Lines("dump"));
                // The course row deleted takes its picks with it; picked again, they are kept.
                Assert.Contains("SelectedTopicNum  text=\"0\"", app.Lines("click " + Set + "SelectSubjectContent/SelectSubjectItem/SubjectDelete", "wait 1", "dump"));
                app.Lines(pick);
                // SelectSingleScore gives every picked single 10 points, matching the Score check
                // below; Save stores without sending, and cancel closes the modal that follows.
                app.Lines("type " + Set + "SelectSingleScore 10", "click " + Set + "Create", "wait 1",
                    "type " + Send + "TaskName Formwork picks", "toggle " + Send + "noTime", "click " + Send + "Save", "wait 1",
                    "click UI/ImageModal/cancel", "wait 2");
                Assert.True(PlayerLoop.RunUntil(() => ViewWrapper.curView is MainView, 10f));
                var task = app.Server.Store.Table("tasks").Single(t => (int)t["Tid"] == 1);
                Assert.Equal("Formwork picks", (string)task["TaskName"]);
                // The first topic of each group is bank question 1 for Column formwork and bank
                // question 3 for Slab formwork.
                Assert.Equal(new[] { 1, 3 }, task["AssessInfos"].Select(a => (int)a["AssessID"]).OrderBy(x => x));
                Assert.All(task["AssessInfos"], a => Assert.Equal(10f, (float)a["Score"]));
                // The task is saved but not sent, so no student receives it.
                Assert.Empty(app.Server.Store.Table("usertasks"));
            }
        }

        /// <summary>The overview shown again before the answers are in draws its buttons once, when they arrive.</summary>
        [Fact]
        public void TheSentExamsOverviewDrawsItsButtonsOnce()
        {
            // Reuses the answered exam seed from ExamTests, so the overview has results to fetch.
            using (var app = new App(ExamTests.SeedAnswered))
            {
                app.LogIn("13900000001", "teacher123");
                app.Lines("click UI/Views/MainView/Bottom/navTabs/Task", "wait 1", "click UI/Views/MainView/ViewPanel/TaskPanel/Panel1/TaskItem/Ico");
                // Item(1) exists only once the teacher's task view has loaded, so the test polls
                // for it before toggling.
                Assert.True(PlayerLoop.RunUntil(() => GameObject.Find("Canvas/UI/Views/TeacherTaskView/NavTags/Item(1)") != null, 5f));
                // Switching to Item(1) and straight back to Item shows the overview again while
                // its answers are still on the way; the three-second wait lets them arrive.
                string dump = app.Lines("toggle UI/Views/TeacherTaskView/NavTags/Item(1)", "toggle UI/Views/TeacherTaskView/NavTags/Item", "wait 3", "dump");
                output.WriteLine(dump);
                // Exactly one line carries the task-name heading; drawing the buttons both on show
                // and on arrival would produce two.
                Assert.Single(dump.Split('\n'), l => l.Contains("text=\"任务名称\""));
            }
        }

        [Fact]
        public void MoreQuestionsThanTheScopeHoldsAreRefused()
        {
            using (var app = new App())
            {
                SetColumnFormworkScope(app);
                // Three singles are asked for where the scope holds two, and the warning appears
                // on typing.
                string dump = app.Lines("type " + Set + "RandomSingle 3", "dump");
                Assert.Contains("超出题库数量，请重新进行选择！", dump);
                // Even after the warning is dismissed and a score is set, RandomCreate is refused
                // with the check-the-paper message, and the settings view stays current.
                dump = app.Lines("click UI/Modal/sure", "type " + Set + "RandomSingleScore 5", "click " + Set + "RandomCreate", "wait 1", "dump");
                Assert.Contains("请检查试卷信息", dump);
                Assert.True(ViewWrapper.curView is SetExaminationView);
            }
        }

        /// <summary>A random paper sent from the settings' Next and refused for its missing name draws its questions again when sent with one.</summary>
        [Fact]
        public void ARandomPaperRefusedOnceIsSentWithItsQuestions()
        {
            using (var app = new App())
            {
                SetColumnFormworkScope(app);
                // Next from the settings skips the preview and goes straight to the sending
                // screen.
                app.Lines("type " + Set + "RandomSingle 2", "type " + Set + "RandomSingleScore 5", "click " + Set + "Next", "wait 2");
                Assert.True(app.Reach<SendExaminationView>());
                // Without a TaskName the send is refused with the fill-in-everything message.
                string dump = app.Lines("toggle " + Send + "noTime", "toggle " + Send + "RightPanel/Viewport/Content/901_2", "click " + Send + "SaveAndSend", "wait 1", "dump");
                Assert.Contains("请填写完整的信息.", dump);
                // Once named, the same screen sends again; the stored questions must still be 1
                // and 2, so the refusal did not lose the drawn paper.
                app.Lines("click UI/Modal/sure", "type " + Send + "TaskName Formwork exam", "click " + Send + "SaveAndSend", "wait 2");
                Assert.True(PlayerLoop.RunUntil(() => ViewWrapper.curView is MainView, 10f));
                var task = app.Server.Store.Table("tasks").Single(t => (int)t["Tid"] == 1);
                Assert.Equal(new[] { 1, 2 }, task["AssessInfos"].Select(a => (int)a["AssessID"]).OrderBy(x => x));
            }
        }

        [Fact]
        public void SendRefusesAStartThatIsNotLaterAndAPaperWithoutAName()
        {
            using (var app = new App())
            {
                SetColumnFormworkScope(app);
                app.Lines("type " + Set + "RandomSingle 1", "type " + Set + "RandomSingleScore 5", "click " + Set + "RandomCreate", "wait 2",
                    "click UI/Views/ExaminationPreview/Next", "wait 2");
                Assert.True(app.Reach<SendExaminationView>());
                // The time picker opens at the current minute: a start that is not later than now is refused.
                string dump = app.Lines("click " + Send + "startTime", "wait 1", "click " + Send + "TimePickerModal/TimePicker/OK", "wait 1", "dump");
                Assert.Contains("开始时间不能低于当前时间。", dump);
                // With the start refused and no name typed, SaveAndSend is refused as well.
                dump = app.Lines("click UI/Modal/sure", "toggle " + Send + "RightPanel/Viewport/Content/901_2", "click " + Send + "SaveAndSend", "wait 1", "dump");
                Assert.Contains("请填写完整的信息.", dump);
                // Neither refusal stores a task for teacher 1.
                Assert.DoesNotContain(app.Server.Store.Table("tasks"), t => (int)t["Tid"] == 1);
            }
        }
    }
}
