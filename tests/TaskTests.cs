/*
 * Drives the whole app through scripted UI commands against a test server whose store each test
 * seeds first, and checks how tasks are made, sent, done, ranked, filtered, found and deleted.
 * Seeding helpers (SentTask, DoneTask, QuizTask) add rows to the tasks, usertasks, sourcescores
 * and loreusetimes tables before the App starts. Navigation helpers (TaskTab, OpenMakeTask,
 * NameTask, OpenArticleTask) replay click, toggle, select and type lines, so a user must be logged
 * in before TaskTab, and OpenMakeTask must run before NameTask. Each test then asserts on the text
 * of a "dump", on the static ViewWrapper.curView and on the server's tables.
 */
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
        /// <summary>
        /// Only receives dumps for reading after a failed run; no assertion depends on what is
        /// written to it.
        /// </summary>
        readonly ITestOutputHelper log;
        public TaskTests(ITestOutputHelper log) { this.log = log; }

        /// <summary>Opens the Task tab and lets its lists load.</summary>
        static void TaskTab(App app)
        {
            // The one-second wait lets the tab's lists arrive from the server before a caller
            // dumps them; without it a dump can miss the task cards.
            app.Lines("click UI/Views/MainView/Bottom/navTabs/Task", "wait 1");
        }

        /// <summary>Teacher 1's task on Slab formwork (1001), type 1, sent to students 2 and 31 of class 11.</summary>
        static void SentTask(PlatformServer.Server s)
        {
            // Task 7 belongs to teacher 1 (Tid) and covers the single lore point 1001; its empty
            // StartTime and EndTime give it no time window.
            s.Store.Add("tasks", Newtonsoft.Json.Linq.JObject.Parse(@"{""ID"": 7, ""TaskID"": 7, ""Tid"": 1, ""TeacherName"": ""Li Ming"", ""TaskName"": ""Slab formwork week 1"",
                ""TaskContent"": ""Read and practise"", ""TaskType"": 1, ""DataSourceID"": 1, ""CourseName"": ""Concrete Works"", ""LorePointIDs"": [1001],
                ""StartTime"": """", ""EndTime"": """", ""CreateTime"": ""2024-10-01 09:00:00""}"));
            // One usertasks row per student, both in class 11; the teacher views count these rows,
            // which is why the sent count later reads "2人".
            foreach (int uid in new[] { 2, 31 })
                s.Store.Add("usertasks", new Newtonsoft.Json.Linq.JObject { ["TaskID"] = 7, ["Cid"] = 11, ["Uid"] = uid });
        }

        /// <summary>SentTask, with student 2 done with every part of lore point 1001 (text 5, movie 2, quiz 3) in 90 seconds.</summary>
        static void DoneTask(PlatformServer.Server s)
        {
            // DoneTask builds on SentTask, so the two usertasks rows exist before scores are added
            // for student 2.
            SentTask(s);
            // Source types 1, 2 and 7 get scores 5, 2 and 3, summing to 10; with two students sent
            // and one done, the teacher view shows a best of 100 and an average of 50.
            foreach (var part in new[] { 1, 2, 7 })
                s.Store.Add("sourcescores", new Newtonsoft.Json.Linq.JObject { ["Uid"] = 2, ["TaskID"] = 7, ["LorePointID"] = 1001, ["SourceTypeID"] = part, ["Score"] = part == 1 ? 5f : part == 2 ? 2f : 3f });
            // A single 90-second row for student 2; spread over the class's two students it gives
            // the 45.0 time the class tab shows.
            s.Store.Add("loreusetimes", new Newtonsoft.Json.Linq.JObject { ["Uid"] = 2, ["TaskID"] = 7, ["LorePoint"] = 1001, ["UseTime"] = 90L });
        }

        /// <summary>
        /// Signs the teacher in and opens MakeTask from the empty Task tab's "create" link: TaskView
        /// (the task types from the server), the course, the second lore point (Slab formwork, which
        /// App.Bought buys; the first is paid) and the second class (Formwork 2024) opened.
        /// </summary>
        static void OpenMakeTask(App app)
        {
            // The teacher account is needed because only it shows the "create" link on an empty
            // Task tab.
            app.LogIn("13900000001", "teacher123");
            TaskTab(app);
            // "click Text" hits the empty tab's create link, which opens TaskView.
            app.Lines("click Text", "wait 1");
            // Confirms the task types have come from the server before Next is pressed; otherwise
            // TaskView would have no type to go on with.
            Assert.Contains("学+练", app.Lines("dump"));
            // CheckBox[1] picks the second lore point, the bought one, and Item[1] expands the
            // second class so its student toggles, named class_student such as 11_2, exist for the
            // caller.
            app.Lines("click UI/Views/TaskView/Next", "wait 1",
                "toggle UI/Views/SelectCourse/TotalClassPanel/ModalBody/Padding/Grid/CheckBox", "click UI/Views/SelectCourse/Next", "wait 1",
                "toggle UI/Views/SelectLorePoint/RightPanel/Viewport/Content/CheckBox[1]", "click UI/Views/SelectLorePoint/Next", "wait 1",
                "toggle UI/Views/MakeTask/Collapse/Item[1]/toggle");
        }

        /// <summary>
        /// Fills the name, content and course fields and ticks noTime, so a save needs no start or
        /// end date; the test without a name shows that MakeTask refuses to save otherwise.
        /// </summary>
        static void NameTask(App app)
        {
            app.Lines("type UI/Views/MakeTask/TaskName Slab formwork week 1", "type UI/Views/MakeTask/TaskContent Read and practise",
                "type UI/Views/MakeTask/courseName Concrete Works", "toggle UI/Views/MakeTask/noTime");
        }

        [Fact]
        public void TeacherMakesATaskAndSendsItToAClass()
        {
            // App.Bought seeds the purchase that lets the second lore point be picked.
            using (var app = new App(App.Bought))
            {
                OpenMakeTask(app);
                // Both students of class 11 are picked, so two usertasks rows are expected.
                app.Lines("toggle UI/Views/MakeTask/RightPanel/Viewport/Content/11_2", "toggle UI/Views/MakeTask/RightPanel/Viewport/Content/11_31");
                NameTask(app);
                // Two seconds give the save, the send and the return to the tab time to finish
                // before the dump.
                string dump = app.Lines("click UI/Views/MakeTask/SaveAndSend", "wait 2", "dump");
                log.WriteLine(dump);
                // A successful SaveAndSend leaves MakeTask and returns to MainView.
                Assert.True(ViewWrapper.curView is MainView);
                Assert.Contains("Teacher  text=\"Li Ming [班级:Formwork 2024]\"", dump);
                Assert.Contains("Task  text=\"Slab formwork week 1\"", dump);
                // Single also asserts that teacher 1 owns exactly one task after the save.
                var task = app.Server.Store.Table("tasks").Single(t => (int)t["Tid"] == 1);
                Assert.Equal(new[] { 1001 }, task["LorePointIDs"].ToObject<int[]>());
                // Sorting the uids makes the check independent of the order the rows were stored
                // in.
                Assert.Equal(new[] { 2, 31 }, app.Server.Store.Table("usertasks").Where(r => (int)r["TaskID"] == (int)task["TaskID"]).Select(r => (int)r["Uid"]).OrderBy(x => x));
            }
        }

        [Fact]
        public void MakeTaskRefusesATaskWithoutAName()
        {
            using (var app = new App(App.Bought))
            {
                OpenMakeTask(app);
                // noTime is ticked and a student picked, so only the missing name can trigger the
                // prompt.
                string dump = app.Lines("toggle UI/Views/MakeTask/RightPanel/Viewport/Content/11_2", "toggle UI/Views/MakeTask/noTime",
                    "click UI/Views/MakeTask/SaveAndSend", "wait 1", "dump");
                Assert.Contains("请填写完整的信息.", dump);
                // A refused task must leave no row for teacher 1 in the store.
                Assert.DoesNotContain(app.Server.Store.Table("tasks"), t => (int)t["Tid"] == 1);
            }
        }

        [Fact]
        public void StudentReceivesTheTaskWithItsProgress()
        {
            // SentTask has no scores, so the student's card must start at 0%.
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
        public void StudentDoesTheTaskAndIsRanked()
        {
            using (var app = new App(SentTask))
            {
                app.LogIn("13900000002", "student123");
                TaskTab(app);
                // The card opens TaskDetails; its lore point opens the library, whose text scores 10 x 0.5
                // once: opened again, the part already scored is not sent again.
                app.Lines("click UI/Views/MainView/ViewPanel/TaskPanel/Panel1/TaskItem/Ico", "wait 2", "toggle 1001", "wait 3", "click UI/Title/BackBtn", "wait 2",
                    "toggle 1001", "wait 3", "click UI/Title/BackBtn", "wait 2");
                // NavTags Item (1) is the rank tab of TaskDetails.
                string dump = app.Lines("toggle UI/Views/TaskDetails/NavTags/Item (1)", "wait 2", "dump");
                log.WriteLine(dump);
                // Student 2 is the only one with a score, so ranks first.
                Assert.Contains("RankNum  text=\"第 <size=120>1</size> 名\"", dump);
                Assert.Contains("Score  text=\"50.00/100\"", dump);
                Assert.Contains("Text  text=\"Wang Fang\"", dump);
                // Single proves the second opening of the lore point stored no second score row.
                Assert.Single(app.Server.Store.Table("sourcescores"), r => (int)r["TaskID"] == 7);
                Assert.Single(app.Server.Store.Table("loreusetimes"), r => (int)r["TaskID"] == 7);
            }
        }

        [Fact]
        public void TeacherSeesTheClassTaskList()
        {
            // Adds QuizTask in the same class 11, so the class has a task of type 1 and one of
            // type 2 to list separately.
            using (var app = new App(s => { DoneTask(s); QuizTask(s, 11); }))
            {
                app.LogIn("13900000001", "teacher123");
                // Class 11 (the second of the teacher's classes), its study details, the type 学+练.
                app.Lines("click UI/Views/MainView/Bottom/navTabs/Class", "wait 2", "click UI/Views/MainView/ViewPanel/ClassPanel/ViewPanel/Viewport/Content/Panel1/ClassInfoItem[1]/MainShow", "wait 2",
                    "click UI/Title/Custom_Right/Plus", "click Item 1: 学习详情", "wait 2", "click UI/Views/ClassTaskView/Grid/ClassTaskSmallItem", "wait 2");
                string dump = app.Lines("dump");
                // One of the two students done gives 50.00% completion and, with the done one at
                // 100, a 50.00 average.
                Assert.Contains("<size=38>50.00%</size></color>\\n平均完成率", dump);
                Assert.Contains("<size=38>50.00分</size></color>\\n平均得分", dump);
                // TaskTitle opens the type's task list, whose card opens the task's progress.
                dump = app.Lines("click TaskTitle", "wait 2", "click UI/Views/TaskListView/Content/TaskItem/Ico", "wait 2", "dump");
                log.WriteLine(dump);
                Assert.Contains("Percentage  text=\"<size=24>50.0%</size>\"", dump);
                // The next type's details still list its own task.
                dump = app.Lines("back", "wait 1", "back", "wait 1", "back", "wait 1", "click UI/Views/ClassTaskView/Grid/ClassTaskSmallItem[1]", "wait 2",
                    "click TaskTitle", "wait 2", "dump");
                // Three backs return to ClassTaskView, where ClassTaskSmallItem[1] is the type-2
                // entry holding the quiz task.
                log.WriteLine(dump);
                Assert.Contains("Task  text=\"Slab quiz\"", dump);
            }
        }

        [Fact]
        public void TeacherSeesTheTaskDetails()
        {
            using (var app = new App(DoneTask))
            {
                app.LogIn("13900000001", "teacher123");
                TaskTab(app);
                string dump = app.Lines("click UI/Views/MainView/ViewPanel/TaskPanel/Panel1/TaskItem/Ico", "wait 3", "dump");
                log.WriteLine(dump);
                // The teacher's card opens TeacherTaskView rather than the student's TaskDetails.
                Assert.True(ViewWrapper.curView is TeacherTaskView);
                // Sent to 2, one done: the class completes 50%, its best score is 100 and its average 50.
                Assert.Contains("SendNum  text=\"2人\"", dump);
                Assert.Contains("CompleteNum  text=\"1人\"", dump);
                Assert.Contains("Title  text=\"50%\"", dump);
                Assert.Contains("HighestTitle  text=\"100\"", dump);
                Assert.Contains("EqualTitle  text=\"50\"", dump);
                // The class's tab: its average score, lore points done and time, from its own answers.
                dump = app.Lines("toggle UI/Views/TeacherTaskView/NavTags/Item(1)", "wait 3", "dump");
                // 100 and 0 over two students give an average score of 50.0.
                Assert.Contains("Slider  text=\"50.0\"", dump);
                // One lore point done by one of two students gives 0.5 per student.
                Assert.Contains("Slider  text=\"0.5\"", dump);
                // The 90 seconds of student 2 over two students give 45.0.
                Assert.Contains("Slider  text=\"45.0\"", dump);
                // Its class count opens the rank: a tab a class, a row a student.
                app.Lines("click UI/Views/TeacherTaskView/BtnParent/TaskSmallItem[1]");
                // The rank view is opened by the tap, so the test asserts it is reached before
                // dumping it.
                Assert.True(app.Reach<TaskRankView>());
                dump = app.Lines("dump");
                // The rank has one tab per class, labelled with the class name.
                Assert.Contains("Label  text=\"Formwork 2024\"", dump);
                Assert.Contains("Text  text=\"Zhang Wei\"", dump);
            }
        }

        [Fact]
        public void TheOverviewOfTwoClassesCountsEachClassOnItsOwn()
        {
            // DoneTask, also sent to class 901, whose one student (2) is done: 100 there, 50 in class 11.
            using (var app = new App(s => { DoneTask(s); s.Store.Add("usertasks", new Newtonsoft.Json.Linq.JObject { ["TaskID"] = 7, ["Cid"] = 901, ["Uid"] = 2 }); }))
            {
                app.LogIn("13900000001", "teacher123");
                TaskTab(app);
                string dump = app.Lines("click UI/Views/MainView/ViewPanel/TaskPanel/Panel1/TaskItem/Ico", "wait 3", "dump");
                log.WriteLine(dump);
                // Each class's completed students over its own size: 1 of 2, and 1 of 1.
                Assert.Matches("班级知识点学习个数统计图[\\s\\S]*?HighestTitle  text=\"0.5\"[\\s\\S]*?HighestTitle  text=\"1\"", dump);
            }
        }

        [Fact]
        public void StudentFindsTheTaskMovieInTheLearningRecord()
        {
            using (var app = new App(SentTask))
            {
                app.LogIn("13900000002", "student123");
                TaskTab(app);
                // The task's lore point shows its movie, which the library keeps in the record.
                app.Lines("click UI/Views/MainView/ViewPanel/TaskPanel/Panel1/TaskItem/Ico", "wait 2", "toggle 1001", "wait 3",
                    "click UI/Title/BackBtn", "wait 1", "click UI/Title/BackBtn", "wait 1", "toggle UI/Views/MainView/Bottom/navTabs/Mine", "wait 1");
                string dump = app.Lines("click UI/Views/MainView/ViewPanel/MinePanel/div3/LearnRemenber", "wait 2", "dump");
                // The record button opens the LearnRemenber view.
                Assert.True(ViewWrapper.curView is LearnRemenber);
                // The movie watched in the library is listed in the record under its lore point's
                // title.
                Assert.Contains("TitleName  text=\"Slab formwork\"", dump);
            }
        }

        [Fact]
        public void TeacherDeletesTheTask()
        {
            using (var app = new App(DoneTask))
            {
                app.LogIn("13900000001", "teacher123");
                TaskTab(app);
                // TeacherTaskView's title menu deletes it after the modal's confirmation.
                app.Lines("click UI/Views/MainView/ViewPanel/TaskPanel/Panel1/TaskItem/Ico", "wait 3", "click UI/Title/Custom_Right/Plus", "click Item 0: 删除任务", "wait 1");
                // The delete item first asks for confirmation; nothing is removed until "sure".
                Assert.Contains("请确认删除任务！", app.Lines("dump"));
                app.Lines("click sure", "wait 2");
                // Deleting must remove the task row itself.
                Assert.DoesNotContain(app.Server.Store.Table("tasks"), t => (int)t["TaskID"] == 7);
                // The task's score rows go with it, so no sourcescores row of task 7 may remain.
                Assert.DoesNotContain(app.Server.Store.Table("sourcescores"), r => (int)r["TaskID"] == 7);
            }
        }

        [Fact]
        public void TeacherSavesATaskWithoutSendingIt()
        {
            using (var app = new App(App.Bought))
            {
                OpenMakeTask(app);
                NameTask(app);
                // "Saved; stay on this page?" No: back to the Task tab's not-sent list.
                app.Lines("click UI/Views/MakeTask/Save", "wait 1", "click cancel", "wait 2");
                string dump = app.Lines("dump");
                log.WriteLine(dump);
                // The not-sent list is the one selected after a plain Save.
                Assert.Contains("NotSent  isOn=true", dump);
                Assert.Contains("Task  text=\"Slab formwork week 1\"", dump);
                var task = app.Server.Store.Table("tasks").Single(t => (int)t["Tid"] == 1);
                // A plain Save stores the task without any usertasks row.
                Assert.DoesNotContain(app.Server.Store.Table("usertasks"), r => (int)r["TaskID"] == (int)task["TaskID"]);
                // Its card opens the editor, through which it is sent later.
                app.Lines("click UI/Views/MainView/ViewPanel/TaskPanel/Panel2/TaskItem/Ico", "wait 2", "click UI/Views/SelectCourse/Next", "wait 2",
                    "click UI/Views/SelectLorePoint/Next", "wait 2", "toggle UI/Views/MakeTask/Collapse/Item[1]/toggle",
                    "toggle UI/Views/MakeTask/RightPanel/Viewport/Content/11_2", "click UI/Views/MakeTask/SaveAndSend", "wait 2");
                // Single asserts that sending adds exactly one row, for student 2.
                Assert.Equal(2, (int)app.Server.Store.Table("usertasks").Single(r => (int)r["TaskID"] == (int)task["TaskID"])["Uid"]);
            }
        }

        /// <summary>A second task of teacher 1, "Slab quiz" (type 2, id 8), sent to student 2 in class cid.</summary>
        static void QuizTask(PlatformServer.Server s, int cid)
        {
            // Task 8 has TaskType 2 and no content or course name, so it lands under a different
            // type from task 7.
            s.Store.Add("tasks", Newtonsoft.Json.Linq.JObject.Parse(@"{""ID"": 8, ""TaskID"": 8, ""Tid"": 1, ""TeacherName"": ""Li Ming"", ""TaskName"": ""Slab quiz"", ""TaskType"": 2,
                ""DataSourceID"": 1, ""LorePointIDs"": [1001], ""StartTime"": """", ""EndTime"": """", ""CreateTime"": ""2024-10-02 09:00:00""}"));
            // The cid argument places the quiz in class 11 for the type tests or in class 901 for
            // the class filter.
            s.Store.Add("usertasks", new Newtonsoft.Json.Linq.JObject { ["TaskID"] = 8, ["Cid"] = cid, ["Uid"] = 2 });
        }

        [Fact]
        public void StudentSearchesTheTasksByName()
        {
            using (var app = new App(s => { SentTask(s); QuizTask(s, 11); }))
            {
                app.LogIn("13900000002", "student123");
                TaskTab(app);
                // Before the search both tasks are listed.
                Assert.Contains("Task  text=\"Slab quiz\"", app.Lines("dump"));
                // The word "week" appears only in the first task's name.
                string dump = app.Lines("type UI/Views/MainView/ViewPanel/TaskPanel/SourceSearch week", "click UI/Views/MainView/ViewPanel/TaskPanel/SourceSearchBtn", "wait 1", "dump");
                Assert.Contains("Task  text=\"Slab formwork week 1\"", dump);
                Assert.DoesNotContain("Slab quiz", dump);
            }
        }

        [Fact]
        public void TeacherFiltersTheSentTasksByClass()
        {
            using (var app = new App(s => { SentTask(s); QuizTask(s, 901); }))
            {
                app.LogIn("13900000001", "teacher123");
                TaskTab(app);
                // The side panel's class Formwork 2024-1 (901) keeps the task sent to it.
                string dump = app.Lines("toggle UI/Views/MainView/ViewPanel/TaskPanel/SelectToggle", "toggle UI/Views/MainView/ViewPanel/TaskPanel/Filters/Class/ClassItems/901",
                    "click UI/Views/MainView/ViewPanel/TaskPanel/Sure", "wait 1", "dump");
                log.WriteLine(dump);
                Assert.Contains("Task  text=\"Slab quiz\"", dump);
                Assert.DoesNotContain("Slab formwork week 1", dump);
                // Reset, the type 学+练 (1) keeps the other one.
                dump = app.Lines("toggle UI/Views/MainView/ViewPanel/TaskPanel/SelectToggle", "click UI/Views/MainView/ViewPanel/TaskPanel/Reset",
                    "toggle UI/Views/MainView/ViewPanel/TaskPanel/Filters/Type/TypeItems/1", "click UI/Views/MainView/ViewPanel/TaskPanel/Sure", "wait 1", "dump");
                Assert.Contains("Task  text=\"Slab formwork week 1\"", dump);
                Assert.DoesNotContain("Slab quiz", dump);
            }
        }

        /// <summary>
        /// Signs the teacher in and picks from TaskView's source 文章 (articles): the course, the lore
        /// point Slab formwork (1001) of the chapter Formwork, and opens CopyMakeTask on the second
        /// class (Formwork 2024); pick the article at index art (-1: none).
        /// </summary>
        static void OpenArticleTask(App app, int art)
        {
            // Only the teacher has the create link on the Task tab.
            app.LogIn("13900000001", "teacher123");
            TaskTab(app);
            const string Pick = "UI/Views/CopySelectLorePoint/";
            // sourceType 1 switches TaskView to articles, which leads through the Copy views
            // instead of SelectCourse and SelectLorePoint.
            app.Lines("click Text", "wait 1", "select UI/Views/TaskView/sourceType 1", "click UI/Views/TaskView/Next", "wait 1",
                "toggle UI/Views/CopySelectCourse/Grid/CheckBox", "click UI/Views/CopySelectCourse/Next", "wait 1",
                "toggle " + Pick + "Item/toggle", "toggle " + Pick + "Item/Items/Row[1]/toggle", "wait 1");
            // A negative index skips the article pick, so Next is pressed with none chosen.
            if (art >= 0)
                app.Lines("toggle " + Pick + "RightPanel/Viewport/Content/ArticleItem[" + art + "]/Check");
            // Expanding the second class only matters when Next has led on to CopyMakeTask.
            app.Lines("click " + Pick + "Next", "wait 1", "toggle UI/Views/CopyMakeTask/Collapse/Item[1]/toggle");
        }

        [Fact]
        public void TeacherSendsAnArticleTaskAndTheStudentGetsIt()
        {
            using (var app = new App())
            {
                // Index 0 picks the first listed article.
                OpenArticleTask(app, 0);
                // One student, a name and noTime are enough for CopyMakeTask to save and send.
                app.Lines("toggle UI/Views/CopyMakeTask/RightPanel/Viewport/Content/11_2", "type UI/Views/CopyMakeTask/TaskName Slab props reading",
                    "toggle UI/Views/CopyMakeTask/noTime", "click UI/Views/CopyMakeTask/SaveAndSend", "wait 2");
                Assert.True(ViewWrapper.curView is MainView);
                var task = app.Server.Store.Table("tasks").Single(t => (int)t["Tid"] == 1);
                // The article picked at index 0 is stored by its id, 2, in ArtIDs.
                Assert.Equal(new[] { 2 }, task["ArtIDs"].ToObject<int[]>());
                // The lore point picked with the article is kept as well.
                Assert.Equal(new[] { 1001 }, task["LorePointIDs"].ToObject<int[]>());
                // The student's card opens the article task's details.
                app.Lines("click UI/Views/MainView/Bottom/navTabs/Mine", "wait 1", "click Logout", "wait 0.5", "click Modal/sure");
                app.LogIn("13900000002", "student123");
                TaskTab(app);
                // Single over the dump's lines asserts the task card is listed once.
                Assert.Single(app.Lines("dump").Split('\n'), l => l.Contains("Slab props reading"));
                app.Lines("click UI/Views/MainView/ViewPanel/TaskPanel/Panel1/TaskItem/Ico", "wait 2");
                string dump = app.Lines("dump");
                log.WriteLine(dump);
                // An article task opens ArticleTaskDetails, not TaskDetails.
                Assert.True(ViewWrapper.curView is ArticleTaskDetails);
                Assert.Contains("ArticleName  text=\"Slab props spacing\"", dump);
            }
        }

        [Fact]
        public void AnotherCoursePickedAfterGoingBackShowsItsOwnLorePoints()
        {
            // A second course, Site Works (20), with its chapter Scaffolds.
            using (var app = new App(s =>
            {
                // A second course, id 20, with one top-level chapter (PID 0) holding no lore
                // points.
                s.Store.Add("coursemenus", Newtonsoft.Json.Linq.JObject.Parse(@"{""CourseID"": 20, ""Name"": ""Site Works"", ""Type"": ""dir"", ""Sid"": 1}"));
                s.Store.Add("loremenus", Newtonsoft.Json.Linq.JObject.Parse(@"{""ID"": 200, ""CourseID"": 20, ""Name"": ""Scaffolds"", ""Uid"": 1, ""PID"": 0, ""Dir"": ""mychapter"", ""CType"": ""dir""}"));
            }))
            {
                app.LogIn("13900000001", "teacher123");
                TaskTab(app);
                // Picks the first course, goes back, then picks the second; the lore point list
                // must be rebuilt for the new course.
                string dump = app.Lines("click Text", "wait 1", "select UI/Views/TaskView/sourceType 1", "click UI/Views/TaskView/Next", "wait 1",
                    "toggle UI/Views/CopySelectCourse/Grid/CheckBox", "click UI/Views/CopySelectCourse/Next", "wait 1", "back", "wait 1",
                    "toggle UI/Views/CopySelectCourse/Grid/CheckBox[1]", "click UI/Views/CopySelectCourse/Next", "wait 1", "dump");
                log.WriteLine(dump);
                // Only the second course's chapter may be shown.
                Assert.Contains("Text  text=\"Scaffolds\"", dump);
                // The first course's chapter must not remain from the first visit.
                Assert.DoesNotContain("Text  text=\"Formwork\"", dump);
            }
        }

        [Fact]
        public void ArticleTaskNeedsAnArticle()
        {
            using (var app = new App())
            {
                OpenArticleTask(app, -1);
                // With no article picked, Next shows this prompt.
                Assert.Contains("请选择至少一篇文章", app.Lines("dump"));
                // The prompt keeps the teacher on CopySelectLorePoint rather than moving on to
                // CopyMakeTask.
                Assert.True(ViewWrapper.curView is CopySelectLorePoint);
            }
        }
    }
}
