/*
 * Checks the Mine tab's general settings rows and the start-up version notices against a local
 * server. Start sets up each app with MineTab, which saves the MainBigPage key so the intro is
 * skipped, runs any extra setup, then waits for MainView and opens the Mine tab, from where the
 * div4 rows are clicked. Results are read from the dump text, from the server store's tables and
 * from SystemView's static switches.
 */
using System.Linq;
using BralaDor;
using ObvaZa;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Feedback, help, about, version instruction, settings and the version notices.</summary>
    public class SystemTests
    {
        /// <summary>Not the first start (MinePanel.prefab gives the general-settings row, div4).</summary>
        internal static void MineTab(PlatformServer.Server s)
        {
            // Saving MainBigPage is what marks the intro as seen; StartTests shows that a start
            // without it shows the intro instead of MainView.
            RabbitUtility.SaveObject("MainBigPage", "save", false);
        }

        static App Start(System.Action<PlatformServer.Server> more = null)
        {
            // MineTab always runs first and the caller's setup, if any, runs after it.
            var app = new App(s => { MineTab(s); more?.Invoke(s); });
            Assert.True(PlayerLoop.RunUntil(() => ViewWrapper.curView is MainView, 10f));
            app.Lines("toggle UI/Views/MainView/Bottom/navTabs/Mine", "wait 1");
            Assert.NotNull(GameObject.Find("MinePanel"));
            return app;
        }

        [Fact]
        public void FeedbackIsStoredAndTheViewCloses()
        {
            using (var app = Start())
            {
                // Signing in as the student makes the stored feedback carry Uid 2; the
                // empty-feedback test submits without signing in at all.
                app.LogIn("13900000002", "student123");
                app.Lines("click div4/Feedback");
                Assert.True(app.Reach<FeedbackView>());
                string dump = app.Lines("type InputField The movie of lore 41 stalls", "click Submit", "wait 1", "dump");
                Assert.Contains("Body  text=\"感谢您的反馈！\"", dump);
                var row = Assert.Single(app.Server.Store.Table("feedbacks"));
                Assert.Equal(2, (int)row["Uid"]);
                Assert.Equal("The movie of lore 41 stalls", (string)row["Content"]);
                app.Lines("click UI/ImageModal/sure");
                Assert.True(PlayerLoop.RunUntil(() => ViewWrapper.curView is MainView, 10f));
            }
        }

        [Fact]
        public void EmptyFeedbackIsRefused()
        {
            using (var app = Start())
            {
                app.Lines("click div4/Feedback");
                Assert.True(app.Reach<FeedbackView>());
                // With nothing typed, Submit brings up the empty-content notice and no feedbacks
                // row is written.
                Assert.Contains("Body  text=\"请输入反馈内容！\"", app.Lines("click Submit", "wait 1", "dump"));
                Assert.Empty(app.Server.Store.Table("feedbacks"));
            }
        }

        [Fact]
        public void HelpOpensTheSupportPage()
        {
            using (var app = Start())
            {
                app.Lines("click div4/Help");
                Assert.True(app.Reach<HelpService>());
                Assert.Contains("current  text=\"联系客服\"", app.Lines("dump"));
            }
        }

        [Fact]
        public void AboutShowsTheServersVersionAndItsInstruction()
        {
            using (var app = Start())
            {
                app.Lines("click div4/About");
                Assert.True(app.Reach<AboutUs>());
                string dump = app.Lines("wait 1", "click Version", "wait 1", "dump");
                // The server reports 1.0.9 and the locally loaded version code is also 9, so equal
                // versions lead to the no-update notice.
                Assert.Contains("Text  text=\"platform-1.0.9.apk1.0.9\"", dump);
                Assert.Contains("Body  text=\"最新版本无需更新\"", dump);
                Assert.Equal(9, VersionInfo.LoadVersionCode().VersionCode);
                app.Lines("click UI/ImageModal/sure", "click Instrution");
                Assert.True(app.Reach<VersionInstructionView>());
                Assert.Contains("Instruction  text=\"Class chat and notebook.\"", app.Lines("dump"));
            }
        }

        [Fact]
        public void AboutOffersAnUpdateWhenTheServersVersionIsNewer()
        {
            // Saving version 8 locally during setup puts the app one behind the server's 9, which
            // turns the Version row into the new-version label and puts 1.0.9 in the notice.
            using (var app = Start(s => new VersionInfo { VersionCode = 8, VersionName = "1.0.8", ApkName = "platform-1.0.8.apk" }.SaveVersionCode()))
            {
                app.Lines("click div4/About");
                Assert.True(app.Reach<AboutUs>());
                string dump = app.Lines("wait 1", "click Version", "wait 1", "dump");
                Assert.Contains("Version  text=\"有新版本\"", dump);
                Assert.Contains("Body  text=\"版本已经更新到1.0.9版本，请到应用商店更新\"", dump);
            }
        }

        [Fact]
        public void SettingsSwitchesAndTaskTypeSettings()
        {
            using (var app = Start())
            {
                // SystemView's switches are static and outlive a test, so both are set false
                // first; each click on Switch1 or Switch2 then flips only its own flag.
                SystemView.NeedPlayInWIFI = false;
                SystemView.PlayLoop = false;
                app.Lines("click div4/System");
                Assert.True(app.Reach<SystemView>());
                app.Lines("click Switch1");
                Assert.True(SystemView.NeedPlayInWIFI);
                Assert.False(SystemView.PlayLoop);
                app.Lines("click Switch1", "click Switch2");
                Assert.False(SystemView.NeedPlayInWIFI);
                Assert.True(SystemView.PlayLoop);
                app.Lines("click TaskTypeItem");
                Assert.True(app.Reach<TaskTypeSysView>());
                Assert.Contains("current  text=\"任务类型设置\"", app.Lines("dump"));
            }
        }

        [Fact]
        public void AVersionUnderMaintenanceShowsUpdating()
        {
            // Marking apk 9 with Maintain 1 sends start-up to UpdatingView, whereas StartTests'
            // State 0 mark leads to PleaseUpdateView.
            using (var app = new App(s => s.Store.MarkApk(9, "Maintain", 1)))
            {
                Assert.True(PlayerLoop.RunUntil(() => ViewWrapper.curView is UpdatingView, 10f));
            }
        }
    }
}
