/*
 * End-to-end UI tests for the match, the production and major shows, and the school banner
 * courses. Each test builds an App, optionally passing a callback that edits the server's Store.
 * It then drives screens with scripted Lines commands (click, toggle, select, type, wait, back,
 * dump) and checks the dump text and the server tables. The helpers Student, SchoolBanner and
 * MatchOfficeSends bring the app to a starting screen. Every test disposes its App through using.
 */
using System.Linq;
using BralaDor;
using ObvaZa;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Competitions, the production and major show, and individualization.</summary>
    public class MatchTests
    {
        /// <summary>
        /// Logs in as the student, opens the Lore tab and taps Banner0, then asserts MatchView was
        /// reached. The optional callback goes straight to the App constructor so a test can change
        /// the server data. The caller owns the returned App and must dispose it.
        /// </summary>
        static App Student(System.Action<PlatformServer.Server> more = null)
        {
            var app = new App(more);
            app.LogIn("13900000002", "student123");
            app.Lines("click UI/Views/MainView/Bottom/navTabs/Lore", "wait 1", "click Banner0", "wait 2");
            Assert.True(app.Reach<MatchView>());
            return app;
        }

        /// <summary>
        /// Task is the path of the public task card in the match task list. Banner is the path of
        /// the school's button in the Lore panel's ad strip.
        /// </summary>
        const string Task = "UI/Views/MatchTaskView/Center/PublicTaskItem";
        const string Banner = "UI/Views/MainView/ViewPanel/LorePanel/ViewPanel/Viewport/Content/ADPanel_Content/HBCJBtn";

        /// <summary>Logs the student in (the home strip gets the school's banner when the login ends) and taps that banner.</summary>
        static App SchoolBanner(System.Action<PlatformServer.Server> more = null, string phone = "13900000002")
        {
            // Unlike Student, this asserts no target view, because
            // ASchoolWithoutItsOwnCoursesGetsNoBanner expects the banner to be missing. The phone
            // parameter lets a test log in as another account.
            var app = new App(more);
            app.LogIn(phone, "student123");
            app.Lines("click UI/Views/MainView/Bottom/navTabs/Lore", "wait 1", "click " + Banner, "wait 2");
            return app;
        }

        [Fact]
        public void AStudentOpensTheMatchAndEntersATask()
        {
            // A match of one task (task 3 dropped) shows its card.
            using (var app = Student(s => s.Store.Table("tasks").RemoveAll(t => (int)t["ID"] == 3)))
            {
                // The dump is taken before any click, so it shows the match button and the most
                // liked card as they are first listed.
                string dump = app.Lines("dump");
                Assert.Contains("MatchBtn  text=\"Formwork Knowledge Cup 2024\"", dump);
                Assert.Contains("TitleTxt  text=\"Pouring order on site\"", dump); // the most liked first
                app.Lines("click MatchBtn", "wait 2");
                Assert.True(app.Reach<MatchTaskView>());
                string tasks = app.Lines("dump");
                Assert.Contains("IsStart  text=\"竞赛进行中\"", tasks);
                Assert.DoesNotContain("CreatePublicTaskItem", tasks); // the manager's only
                app.Lines("click " + Task, "wait 2");
                // Tapping the task must write a matchusers row for user 2 and task 2 before the
                // answer view is awaited.
                Assert.Contains(app.Server.Store.Table("matchusers"), r => (int)r["Uid"] == 2 && (int)r["TaskID"] == 2);
                // RunUntil polls for at most 10 seconds until the answer view is current.
                Assert.True(PlayerLoop.RunUntil(() => ViewWrapper.curView is CopyExaminationAnswerView, 10f));
                // Task 2's questions: 1 (single, 10 points; A is right) and 4; only the first is answered.
                app.Lines("wait 2", "toggle UI/Views/CopyExaminationAnswerView/Contents/Viewport/Content/Subject[0]/content/options/0",
                    "click UI/Views/CopyExaminationAnswerView/Bottom/Content/CommitButton", "wait 1", "click UI/ImageModal/sure", "wait 2");
                Assert.Contains("提交成功，比赛结束后将统一公布成绩", app.Lines("dump"));
                // The stored score of 10 comes from question 1 alone: option 0 (A) is toggled and
                // worth 10 points, and unanswered question 4 adds nothing.
                Assert.Equal(10, (int)app.Server.Store.Table("matchscores").Single(r => (int)r["Uid"] == 2)["Score"]);
            }
        }

        [Fact]
        public void OnlySignedUpUsersEnterAndEachAnswersOnce()
        {
            // With blockusers cleared the student belongs to no signed-up block, so entry is
            // refused. No matchusers row is written.
            using (var app = Student(s => s.Store.Table("blockusers").Clear()))
            {
                app.Lines("click MatchBtn", "wait 2", "click " + Task, "wait 1");
                Assert.Contains("Body  text=\"您未报名参加此次毕设大赛！暂无权限进入该场考试\"", app.Lines("dump"));
                Assert.DoesNotContain(app.Server.Store.Table("matchusers"), r => (int)r["Uid"] == 2);
            }
            // The second case uses a fresh, unedited server. The teacher already holds a score for
            // task 2, so the "already answered" message is shown instead.
            using (var app = new App())
            {
                app.LogIn("13900000001", "teacher123"); // has a score in task 2
                app.Lines("click UI/Views/MainView/Bottom/navTabs/Lore", "wait 1", "click Banner0", "wait 2", "click MatchBtn", "wait 2", "click " + Task, "wait 1");
                Assert.Contains("Body  text=\"您已完成本次竞赛作答，请耐心等待公布成绩！\"", app.Lines("dump"));
            }
        }

        /// <summary>
        /// Path prefix of the send screen, shared by MatchOfficeSends and the two send tests.
        /// </summary>
        const string Send = "UI/Views/SendMatchTaskView/";

        /// <summary>The match office opens the match, makes a random exam of two Column formwork questions and reaches its send screen.</summary>
        static App MatchOfficeSends()
        {
            var app = new App();
            app.LogIn("13900000047", "manager123");
            // The script creates a public task with random subjects. It picks source node 3 and a
            // lore point, asks for 2 single-choice questions at 5 points each, and then passes the
            // preview.
            app.Lines("click UI/Views/MainView/Bottom/navTabs/Lore", "wait 1", "click Banner0", "wait 2", "click MatchBtn", "wait 2",
                "click UI/Views/MatchTaskView/Center/CreatePublicTaskItem", "wait 2", "click UI/Views/SetExaminationView/RandomSubjectSelect", "wait 1",
                "toggle UI/Views/ExaminationCollapseView/SourceCollapse/Items/3/Items/Node/toggle",
                "click UI/Views/ExaminationCollapseView/SourceCollapse/Items/Button/Button", "wait 1",
                "click UI/Views/SetExaminationView/RandomSubjectContent/SubjectItem/SelectLorePoint", "wait 1",
                "toggle UI/Views/ExaminationSelectLorePoint/RightPanel/Viewport/Content/CheckBox", "click UI/Views/ExaminationSelectLorePoint/Next", "wait 1",
                "type UI/Views/SetExaminationView/RandomSingle 2", "type UI/Views/SetExaminationView/RandomSingleScore 5",
                "click UI/Views/SetExaminationView/RandomCreate", "wait 2", "click UI/Views/ExaminationPreview/Next", "wait 2");
            Assert.True(app.Reach<SendMatchTaskView>());
            // Only the name and the no-time toggle are set here. The block is left to each test,
            // since its absence is what AMatchTaskWithoutABlockIsNotSent checks.
            app.Lines("type " + Send + "TaskName Final round", "toggle " + Send + "noTime");
            return app;
        }

        [Fact]
        public void TheMatchOfficeSendsAMatchTaskToABlock()
        {
            using (var app = MatchOfficeSends())
            {
                // Block 3 is toggled, and the modal's sure button confirms the send.
                app.Lines("toggle " + Send + "MatchBlockGroup/3", "click " + Send + "SaveAndSend", "wait 1", "click UI/ImageModal/sure", "wait 2");
                Assert.True(PlayerLoop.RunUntil(() => ViewWrapper.curView is MainView, 10f));
                var task = app.Server.Store.Table("tasks").Single(t => (string)t["TaskName"] == "Final round");
                // MatchID, BlockID and Tid are compared as one array, expected to be 1, 3 and 47.
                Assert.Equal(new[] { 1, 3, 47 }, new[] { (int)task["MatchID"], (int)task["BlockID"], (int)task["Tid"] });
                // The AssessIDs are sorted before comparing, so the order they are stored in does
                // not matter. They should be 1 and 2, one per random question.
                Assert.Equal(new[] { 1, 2 }, task["AssessInfos"].Select(a => (int)a["AssessID"]).OrderBy(x => x));
            }
        }

        [Fact]
        public void AMatchTaskWithoutABlockIsNotSent()
        {
            using (var app = MatchOfficeSends())
            {
                // With no block chosen, the save stops at the "fill in all information" message,
                // and no task named "Final round" is stored.
                app.Lines("click " + Send + "SaveAndSend", "wait 1", "click UI/ImageModal/sure", "wait 1");
                Assert.Contains("请填写完整的信息.", app.Lines("dump"));
                Assert.DoesNotContain(app.Server.Store.Table("tasks"), t => (string)t["TaskName"] == "Final round");
            }
        }

        [Fact]
        public void TheSchoolBannerOpensTheSchoolsCoursesDownToALorePoint()
        {
            using (var app = SchoolBanner())
            {
                Assert.True(app.Reach<SchoolIndividualizationView>());
                app.Lines("click UI/Views/SchoolIndividualizationView/Grid/LevelItem", "wait 2");
                Assert.True(app.Reach<IndividualizationCollapseView>());
                Assert.Contains("Text  text=\"Working at height\"", app.Lines("dump"));
                app.Lines("toggle UI/Views/IndividualizationCollapseView/scrollRect/Viewport/Content/Type/Items/Node/toggle", "wait 2");
                Assert.True(app.Reach<LorelibView>());
                // The dump escapes the line break, so the expected text carries a literal
                // backslash-n between the lore point and the sized course name.
                Assert.Contains("current  text=\"Before work starts\\n<size=22>Slab formwork</size>\"", app.Lines("dump"));
            }
        }

        [Fact]
        public void ASchoolWithoutItsOwnCoursesGetsNoBanner()
        {
            using (var app = SchoolBanner(s => s.Store.Table("indicourses").Clear()))
            {
                // With indicourses cleared the banner is never activated. The click command
                // reports "no active object", and MainView stays current.
                Assert.Contains("no active object " + Banner, app.Lines("click " + Banner));
                Assert.True(ViewWrapper.curView is MainView);
            }
        }

        [Fact]
        public void School1655GetsTheHBCJBannerAndItsFixedCourses()
        {
            // Logging in with 13900000003 makes the same banner open HBCJLevelView, whose items
            // are fixed course nodes such as 1941.
            using (var app = SchoolBanner(phone: "13900000003"))
            {
                Assert.True(app.Reach<HBCJLevelView>());
                app.Lines("click UI/Views/HBCJLevelView/Item1", "wait 2");
                Assert.True(app.Reach<HBCJCollapseView>());
                Assert.Contains("Text  text=\"建筑工程安全生产管理\"", app.Lines("dump"));
                app.Lines("toggle UI/Views/HBCJCollapseView/Content/ParentItem/Items/1941/toggle", "wait 2");
                Assert.True(app.Reach<LorelibView>());
                Assert.Contains("Title  text=\"土方开挖\"", app.Lines("wait 2", "dump")); // the lesson's label
            }
        }

        [Fact]
        public void TheMajorShowListsArticlesNewestFirstAndKeepsALike()
        {
            using (var app = Student())
            {
                app.Lines("click ShowBtn", "wait 2");
                Assert.True(app.Reach<MajorShowView>());
                string dump = app.Lines("dump");
                // Position in the dump stands for list order: the newer article must appear before
                // the older one.
                Assert.True(dump.IndexOf("My first slab model") < dump.IndexOf("Pouring order on site"));
                app.Lines("toggle UI/Views/MajorShowView/ViewPanel/Viewport/Content/Body/MajorShowItem/LikeToggle");
                // The like count rises to 3 as soon as the toggle is flipped, before anything is
                // sent.
                Assert.Contains("LikeTxt  text=\"3\"", app.Lines("dump"));
                app.Lines("back", "wait 2"); // the like is sent when the card goes
                // Going back destroys the card, and that is when the like for article 502 reaches
                // articlegoods.
                Assert.Contains(app.Server.Store.Table("articlegoods"), r => (int)r["ArtID"] == 502 && (int)r["Uid"] == 2);
            }
        }

        [Fact]
        public void TheProductionShowListsDesignsNewestFirstAndKeepsALike()
        {
            using (var app = Student())
            {
                app.Lines("click InteractionBtn", "wait 3");
                Assert.True(app.Reach<ProductionShowView>());
                string dump = app.Lines("dump");
                Assert.True(dump.IndexOf("Our team's slab model.") < dump.IndexOf("Timber formwork for a round column."));
                app.Lines("toggle UI/Views/ProductionShowView/ViewPanel/Viewport/Content/ProducItem/LikeToggle", "back", "wait 2");
                Assert.Contains(app.Server.Store.Table("designgoods"), r => (int)r["Did"] == 2 && (int)r["Uid"] == 2);
                // The like both adds a designgoods row and raises the stored Good count of design
                // 2 to 2.
                Assert.Equal(2, (int)app.Server.Store.FindById("designs", 2)["Good"]);
                // A post with a picture is kept and listed first, its picture served back.
                string picked = System.IO.Path.Combine(app.DataPath, "picked.png");
                // An 8x8 texture encoded as PNG is written into DataPath. Its path is later handed
                // to the photo picker callback.
                System.IO.File.WriteAllBytes(picked, new Texture2D(8, 8).EncodeToPNG());
                // Shown again, the liked card says nothing about the like.
                Assert.DoesNotContain("您已经点赞过此条动态！", app.Lines("click InteractionBtn", "wait 1", "dump"));
                app.Lines("wait 2", "click UI/Views/ProductionShowView/ShowBtn", "wait 1", "click UI/Views/AddCommentView/pics/AddImageItem/Add");
                // OnPhotoPicked is called directly with the file's path, as the device picker
                // would report it.
                DevMger.ins.OnPhotoPicked(picked);
                app.Lines("type UI/Views/AddCommentView/InputField Props set out today.", "click UI/Views/AddCommentView/Submit", "wait 3");
                // The MD5 is read from the first file of the last stored design, which is the new
                // post. The dump must then show a file named after it.
                string md5 = (string)app.Server.Store.Table("designs").Last()["Files"][0]["MD5"];
                dump = app.Lines("dump");
                Assert.Contains(md5 + ".png", dump);
                // The new post must be listed above the existing slab model card.
                Assert.True(dump.IndexOf("Props set out today.") < dump.IndexOf("Our team's slab model."));
                // Sharing a card reads back its count (the button's first child): no throw.
                GameObject.Find("ProductionShowView").transform.Find("ViewPanel/Viewport/Content/ProducItem/ShareBtn").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            }
        }

        [Fact]
        public void TheProductionShowsFollowTabListsTheFollowedAuthorsAndUnfollows()
        {
            using (var app = Student())
            {
                const string Show = "UI/Views/ProductionShowView/";
                // The second head tab and then the second bottom tab switch the list to designs by
                // followed authors.
                app.Lines("click InteractionBtn", "wait 3", "toggle " + Show + "HeadNavTags/Item (1)", "wait 2", "toggle " + Show + "ButtomNavTags/Item (1)", "wait 3");
                string dump = app.Lines("dump");
                Assert.Contains("Timber formwork for a round column.", dump); // by user 1, whom the student follows
                Assert.DoesNotContain("Our team's slab model.", dump);
                app.Lines("toggle " + Show + "ViewPanel/Viewport/Content/ProducItem/AttentionToggle", "back", "wait 2"); // sent when the card goes
                // Going back sends the unfollow, so the row for user 2 following user 1 must be
                // gone.
                Assert.DoesNotContain(app.Server.Store.Table("follows"), f => (int)f["Uid"] == 2 && (int)f["FollowUid"] == 1);
            }
        }
    }
}
