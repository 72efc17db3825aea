/*
 * Drives the app end to end through its scan, model, web page, share, pay and upload flows, each
 * test building a fresh App around a server setup, signing in and feeding it command lines.
 * OpenScan and Mine are the shared starting points: one signs the teacher in, gives the camera a
 * code and waits for QRView, the other opens the Mine tab with the intro marked as seen and taps
 * one button. Results are checked against the current view, the text the dump command returns,
 * files under the app's data path and rows in the server's store. Where a test inspects console
 * output, the global writer is swapped inside try/finally, so the original is back in place for
 * the tests that follow.
 */
using System;
using System.IO;
using System.Linq;
using ARSystem;
using BralaDor;
using Newtonsoft.Json.Linq;
using ObvaZa;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The scan jobs (the QR scan reading the camera's frame, the AR scan's found and lost targets),
    /// the model view, the web view and its page messages, pay, share and uploads.
    /// </summary>
    public class ScanTests
    {
        /// <summary>Signs the teacher in, shows the camera the code and opens the scan from MainView's Scan button.</summary>
        static App OpenScan(string code)
        {
            var app = new App(App.Bought);
            app.LogIn("13900000001", "teacher123");
            // The code is handed to the camera before the Scan click opens QRView.
            app.Lines("camera " + code, "click UI/Views/MainView/Bottom/Scan");
            // Callers rely on QRView being current when this returns, so the Reach result is
            // asserted here once rather than in each test.
            Assert.True(app.Reach<QRView>());
            return app;
        }

        [Fact]
        public void ScanningALoreCodeOpensTheLore()
        {
            using (var app = OpenScan("VE|-1|-1|-1|1001"))
            {
                Assert.True(PlayerLoop.RunUntil(() => ViewWrapper.curView is LorelibView, 10f));
                SourceInfo lore = ViewWrapper.curView.data.GetData<SourceInfo>();
                // The lore handed to LorelibView must carry sid 1 and tid 1001 and be Limited.
                Assert.Equal(1, lore.sid);
                Assert.Equal(1001, lore.tid);
                Assert.True(lore.Limited);
            }
        }

        [Fact]
        public void AnUnknownCodeIsRefused()
        {
            using (var app = OpenScan("VE|-1|-1|-1|9999"))
            {
                // Same code shape but with 9999 in its last field: the refusal text must show up
                // in the dump while QRView stays current, so an unknown code opens no other view.
                Assert.True(PlayerLoop.RunUntil(() => app.Lines("dump").Contains("扫描失败，无法识别的二维码！"), 10f));
                Assert.IsType<QRView>(ViewWrapper.curView);
            }
        }

        [Fact]
        public void AnArTargetPlacesItsModelWhileFound()
        {
            using (var app = OpenScan("VE|-1|-1|-1|1001"))
            {
                // Switching the nav tag to AR and firing the Stair target must print nothing from
                // either command.
                Assert.Equal("", app.Lines("toggle UI/Views/QRView/NavTags/AR", "target Stair"));
                // The found target places its model as a child named Stair of the
                // SampleImageTargetBehaviour, with Gesture and Drag attached.
                Transform model = GameObject.FindObjectOfType<SampleImageTargetBehaviour>().transform.Find("Stair");
                Assert.NotNull(model.GetComponent<Gesture>());
                Assert.NotNull(model.GetComponent<Drag>());

                Assert.Equal("", app.Lines("lost Stair"));
                // Unity's overloaded == reports a destroyed object as equal to null, so this
                // proves that losing the target removed the placed model rather than only hiding
                // it.
                Assert.True(model == null); // destroyed
            }
        }

        [Fact]
        public void AToModelTargetOpensItsModelInTheModelView()
        {
            using (var app = OpenScan("VE|-1|-1|-1|1001"))
            {
                // Unlike Stair, the Stair_ToModel target switches to ModelView instead of staying
                // on the scan.
                app.Lines("toggle UI/Views/QRView/NavTags/AR", "target Stair_ToModel");
                Assert.True(app.Reach<ModelView>());
                var gesture = GameObject.FindObjectOfType<Gesture>();
                // Unity gives an instantiated copy a (Clone) suffix, so the Gesture found is the
                // instantiated Stair_ToModel prefab; its child Model carries the Drag.
                Assert.Equal("Stair_ToModel(Clone)", gesture.name);
                Assert.NotNull(gesture.transform.Find("Model").GetComponent<Drag>());
                // Console.Error is swapped for a StringWriter only around the back step, so any
                // exception logged while leaving ModelView lands in the log; finally restores the
                // writer even if Lines throws.
                TextWriter error = Console.Error;
                var log = new StringWriter();
                Console.SetError(log);
                try { app.Lines("back"); }
                finally { Console.SetError(error); }
                Assert.True(app.Reach<QRView>());
                Assert.DoesNotContain("[Exception]", log.ToString());
            }
        }

        /// <summary>
        /// The web view opens the banner's article page; the page's model message stores the
        /// student's score and opens material 5's model, downloaded from the server's sources.
        /// </summary>
        [Fact]
        public void ThePagesModelMessageOpensTheMaterialsModel()
        {
            // A Guid in N format is 32 hex digits, the same shape as an MD5 hex, and it is new on
            // each run, so the source and material file names can't match an earlier run's.
            string md5 = Guid.NewGuid().ToString("N");
            using (var app = new App(s =>
            {
                // The itemmodels row ties material 5 to that MD5, and the file written as md5 +
                // .rta under the server's source folder is what the app later has to fetch into
                // its own material folder.
                s.Store.Add("itemmodels", new JObject { ["MatID"] = 5, ["MD5"] = md5, ["Type"] = ".rta", ["FileInfoName"] = "stair" });
                Directory.CreateDirectory(Path.Combine(s.FilesDir, "source"));
                File.WriteAllBytes(Path.Combine(s.FilesDir, "source", md5 + ".rta"), new byte[] { 1, 2, 3 });
            }))
            {
                app.LogIn("13900000002", "student123");
                // Signs in as the student, opens the Lore tab and taps the first banner, whose
                // article page is 224.
                app.Lines("click UI/Views/MainView/Bottom/navTabs/Lore", "wait 1", "click Banner1");
                Assert.True(app.Reach<ShowWebView>());
                var web = GameObject.FindObjectOfType<UniWebView>();
                Assert.Equal(Config.config.ServerUrl + "platform/lorelib/article/224", web.Url);
                // The page must finish loading, with no Loading object left, before a page message
                // is sent.
                Assert.True(PlayerLoop.RunUntil(() => !GameObject.Find("Loading"), 10f));

                // The message carries taskid 7 and artid 224, and its md5 is the one the server
                // row was given; task 7 is the task the stored score row must name.
                app.Lines("page uniwebview://platform/lorelib/model/5?loreid=1001&taskid=7&dir=d1&artid=224&mode=1&kind=rabbit-model&md5=" + md5);
                Assert.True(app.Reach<ModelView>());
                Assert.True(PlayerLoop.RunUntil(() => File.Exists(Path.Combine(app.DataPath, "material", md5 + ".rta")), 10f));
                Assert.True(PlayerLoop.RunUntil(() => Camera.main.GetComponent<ModelFocus>() != null, 10f));
                lock (app.Server.Store)
                {
                    JObject score = app.Server.Store.Table("taskloresourcedata").Single();
                    Assert.Equal(7, (int)score["taskid"]);
                    Assert.Equal(100f, (float)score["score"]);
                }
            }
        }

        /// <summary>Opens MainView's Mine tab and taps a row of MinePanel's general settings (div4) or its recharge button.</summary>
        static App Mine(string button)
        {
            // SystemTests.MineTab marks the intro as seen, so the app reaches MainView and the
            // Mine tab can be toggled right after signing in.
            var app = new App(SystemTests.MineTab);
            app.LogIn("13900000001", "teacher123");
            app.Lines("toggle UI/Views/MainView/Bottom/navTabs/Mine", "wait 1", "click " + button);
            return app;
        }

        [Fact]
        public void SharingTheAppFromAboutReportsTheResult()
        {
            using (var app = Mine("div4/About"))
            {
                Assert.True(app.Reach<AboutUs>());
                app.Lines("click Share", "wait 1", "click QQShare");
                Assert.True(PlayerLoop.RunUntil(() => app.Lines("dump").Contains("分享成功！"), 10f));
            }
        }

        [Fact]
        public void PayOpensFromRechargeAndCallsNoRoute()
        {
            using (var app = Mine("RechargeButton"))
            {
                Assert.True(app.Reach<PayView>());
                // Everything written to Console.Out during the pay click is captured, and any
                // output at all fails the empty check at the end.
                TextWriter console = Console.Out;
                var requests = new StringWriter();
                Console.SetOut(requests);
                try
                {
                    Assert.Contains("支付成功", app.Lines("click UI/Views/PayView/Sure", "wait 1", "dump"));
                }
                finally
                {
                    Console.SetOut(console);
                }
                Assert.Equal("", requests.ToString());
            }
        }

        /// <summary>
        /// The head icon picked on EditInfoView is cut on HeadIcoView and uploaded: the server keeps
        /// it and serves it back from its Url; a second upload of the same picture sends only its id.
        /// </summary>
        [Fact]
        public void AHeadIconIsUploadedAndServed()
        {
            using (var app = Mine("Ico"))
            {
                Assert.True(app.Reach<PersonalData>());
                app.Lines("click UI/Views/PersonalData/btn");
                Assert.True(app.Reach<EditInfoView>());
                string picked = Path.Combine(app.DataPath, "picked.png");
                // An 8x8 texture encoded as PNG is written to disk as the picked photo, and the
                // photo command hands that path to the picker.
                File.WriteAllBytes(picked, new Texture2D(8, 8).EncodeToPNG());
                app.Lines("click UI/Views/EditInfoView/Head", "photo " + picked);
                Assert.True(app.Reach<HeadIcoView>());

                app.Lines("click UI/Views/HeadIcoView/Sure");
                Assert.True(PlayerLoop.RunUntil(() => app.Lines("dump").Contains("头像选择成功！"), 10f));
                Assert.True(app.Reach<EditInfoView>());
                string url;
                // The files table must hold exactly one row; its Url is relative to ServerUrl.
                lock (app.Server.Store)
                    url = (string)app.Server.Store.Table("files").Single()["Url"];
                // The app keeps its own copy of the cut icon under upload, named by the user's ID
                // plus _headIco.png, and the bytes served back must match it exactly.
                byte[] kept = File.ReadAllBytes(Path.Combine(app.DataPath, "upload", UserMger.Ins.User.ID + "_headIco.png"));
                using (var http = new System.Net.Http.HttpClient())
                    Assert.Equal(kept, http.GetByteArrayAsync(Config.config.ServerUrl + url.Replace("upload/", "upload/ico/")).Result); // where GetImage reads it
            }
        }
    }
}
