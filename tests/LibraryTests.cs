using System.Linq;
using BralaDor;
using ObvaZa;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class LibraryTests
    {
        const string Movies = "UI/Views/SourceLibView/Panels/Movie/MoviePanel/Viewport/Content/";

        /// <summary>Signs the student in (unless signedOut) and opens the source library (on its article tab) from the home title's search button, then the tab.</summary>
        static App Tab(string tab, System.Action<PlatformServer.Server> seed = null, bool signedOut = false)
        {
            var app = new App(seed);
            if (!signedOut)
                app.LogIn("13900000002", "student123");
            else
                app.Lines("wait 2", "click UI/Views/MainBigPage/Close", "wait 1");
            app.Lines("click UI/Views/MainView/Bottom/navTabs/Lore", "wait 1", "click UI/Title/Custom_Center/SearchBtn", "wait 1");
            if (tab != "Article")
                app.Lines("toggle UI/Views/SourceLibView/NavTags/" + tab, "wait 1");
            return app;
        }

        /// <summary>Home → 土建施工类 → Concrete Works, its first chapter (Formwork) unfolded.</summary>
        static readonly string[] Collapse = { "click UI/Views/MainView/Bottom/navTabs/Lore", "wait 1", "click UI/Views/MainView/ViewPanel/LorePanel/TotalClassItem3", "wait 1",
            "click UI/Views/TwoLevelView/Grid/Item", "wait 2", "toggle UI/Views/SourceCollapseView/ViewPanel/Viewport/Content/Type/toggle", "wait 1" };

        /// <summary>Signs the student in and opens the source library's movie tab from the home page's movie "More".</summary>
        static App MovieTab()
        {
            var app = new App(App.Bought);
            app.LogIn("13900000002", "student123");
            app.Lines("click UI/Views/MainView/Bottom/navTabs/Lore", "wait 1", "click UI/Views/MainView/ViewPanel/LorePanel/MoviePanel/More", "wait 1");
            return app;
        }

        /// <summary>The text of the field in each of the tab's three pooled rows, null for a row not in use.</summary>
        static string[] Rows(string tab, string field = "TitleName")
        {
            var content = GameObject.Find("SourceLibView").transform.Find("Panels/" + tab + "/" + tab + "Panel/Viewport/Content");
            return Enumerable.Range(0, 3).Select(i => content.Find("Row" + i)).Select(t => t.gameObject.activeSelf ? t.Find(field).GetComponent<Text>().text : null).ToArray();
        }

        static void Search(App app, string text)
        {
            app.Lines("type UI/Views/SourceLibView/SourceSearch " + text, "click UI/Views/SourceLibView/SourceSearchBtn", "wait 1");
        }

        [Fact]
        public void TheArticleTabListsTheStoredArticlesAndSearchesThem()
        {
            using (var app = Tab("Article"))
            {
                Assert.Equal(new[] { "Bracing column forms", "Slab props spacing", "Striking slab forms" }, Rows("Article", "InfoText"));
                Search(app, "Striking");
                Assert.Equal(new[] { "Striking slab forms", null, null }, Rows("Article", "InfoText"));
            }
        }

        [Fact]
        public void TheLabelTabListsTheStoredLabelsAndSearchesThem()
        {
            using (var app = Tab("Label"))
            {
                Assert.Equal(new[] { "Slab formwork drawings", "Column formwork drawings", "多塔作业" }, Rows("Label"));
                Search(app, "Column");
                Assert.Equal(new[] { "Column formwork drawings", null, null }, Rows("Label"));
            }
        }

        /// <summary>An other source without files (so without extensions) is left out of the list.</summary>
        [Fact]
        public void TheOtherTabListsTheStoredFilesButNoneWithoutFiles()
        {
            using (var app = Tab("Other", s => s.Store.Add("sources", new JObject { ["id"] = 7, ["type"] = 3, ["stid"] = 5, ["tid"] = 41, ["sourceName"] = "Empty other", ["createtime"] = "2024-09-07 10:00:00", ["zikan"] = "2024-09-07 10:00:00", ["file"] = new JArray() })))
            {
                Assert.Equal(new[] { "Formwork checklist", null, null }, Rows("Other"));
                Search(app, "check");
                Assert.Equal(new[] { "Formwork checklist", null, null }, Rows("Other"));
            }
        }

        /// <summary>
        /// With 13 articles the first page shows 10; scrolling to the end loads the last 3, and
        /// scrolling to the end again adds nothing.
        /// </summary>
        [Fact]
        public void ScrollingToTheEndLoadsTheNextPageUntilTheLast()
        {
            System.Action<PlatformServer.Server> more = s =>
            {
                for (int i = 4; i <= 13; i++)
                    s.Store.Add("lorearticles", new JObject { ["ArtID"] = i, ["LoreID"] = 41, ["Title"] = "Article " + i, ["MD5"] = "art" + i, ["Type"] = ".html" });
            };
            using (var app = Tab("Article", more))
            {
                var list = GameObject.Find("SourceLibView").transform.Find("Panels/Article/ArticlePanel").GetComponent<RabbitScrollRect>();
                System.Func<float> height = () => list.content.sizeDelta.y;
                float page = height();
                for (int i = 0; i < 2; i++)
                {
                    list.verticalNormalizedPosition = 0;
                    app.Lines("wait 1");
                }
                Assert.Equal(new[] { "Article 11", "Article 12", "Article 13" }, Rows("Article", "InfoText"));
                Assert.Equal(page * 13 / 10, height(), 1);
                // An empty search lists the first page again.
                Search(app, "");
                list.verticalNormalizedPosition = 1;
                app.Lines("wait 1");
                Assert.Equal(new[] { "Bracing column forms", "Slab props spacing", "Striking slab forms" }, Rows("Article", "InfoText"));
            }
        }

        [Fact]
        public void TheMovieTabListsTheStoredMoviesNewestFirstAndSearchesThem()
        {
            using (var app = MovieTab())
            {
                Assert.Equal(new[] { "Pouring a slab", "Slab formwork", "Column formwork" }, Rows("Movie"));
                Search(app, "slab");
                Assert.Equal(new[] { "Pouring a slab", "Slab formwork", null }, Rows("Movie"));
            }
        }

        /// <summary>
        /// Opening a movie opens its lore point and plays it with the length of the served file:
        /// 41 is free and 1001 bought by the student's school, so both play unlimited; 1002 is
        /// neither and stays limited.
        /// </summary>
        [Theory]
        [InlineData(2, true, "00:12")]
        [InlineData(1, true, "00:20")]
        [InlineData(0, false, "00:30")]
        public void AMoviePlaysAndItsLorePointIsOpenOnlyWhenFreeOrBought(int row, bool open, string length)
        {
            using (var app = MovieTab())
            {
                app.Lines("click " + Movies + "Row" + row + "/InfoText");
                Assert.True(app.Reach<LorelibView>());
                Assert.Equal(open, ViewWrapper.curView.data.GetData<SourceInfo>().Limited);
                Assert.Contains("TimeLong  text=\"时长 : " + length + "\"", app.Lines("wait 2", "dump"));
            }
        }

        /// <summary>Signed out, the first movie opens as a preview; the second asks for a login.</summary>
        [Fact]
        public void SignedOutUsersGetOnePreview()
        {
            using (var app = Tab("Movie", null, true))
            {
                app.Lines("click " + Movies + "Row2/InfoText");
                Assert.True(app.Reach<LorelibView>());
                string dump = app.Lines("back", "wait 1", "click " + Movies + "Row1/InfoText", "wait 1", "dump");
                Assert.Contains("如需查看更多资源请先登录。", dump);
                Assert.True(app.Reach<LoginView>());
            }
        }

        /// <summary>
        /// An article opens as its page; the page's video link plays the movie it names full
        /// screen (landscape, no title bar).
        /// </summary>
        [Fact]
        public void AnArticlesVideoLinkPlaysTheMovieFullScreen()
        {
            using (var app = Tab("Article"))
            {
                app.Lines("click UI/Views/SourceLibView/Panels/Article/ArticlePanel/Viewport/Content/Row2/InfoText", "wait 1");
                Assert.True(app.Reach<ShowWebView>());
                var web = Object.FindObjectOfType<UniWebView>();
                Assert.EndsWith("/platform/lorelib/article/3", web.Url);
                string md5 = (string)app.Server.Store.Table("sources").First(r => (int)r["id"] == 1)["file"][0]["MD5"];
                app.Lines("page uniwebview://video=/upload/" + md5 + ".mp4&0");
                Assert.True(app.Reach<MovieView>());
                app.Lines("wait 1");
                Assert.Equal(ScreenOrientation.LandscapeLeft, Screen.orientation);
                Assert.False(ViewWrapper.Title.ahp.activeSelf);
            }
        }

        /// <summary>An article's quiz outside a task is scored on the device, out of 100.</summary>
        [Fact]
        public void AnArticlesQuizOutsideATaskIsScoredOutOfAHundred()
        {
            using (var app = Tab("Article"))
            {
                app.Lines("click UI/Views/SourceLibView/Panels/Article/ArticlePanel/Viewport/Content/Row1/InfoText", "wait 1", "page uniwebview://assessgroup?mode=0");
                Assert.True(app.Reach<AssessView>());
                PlayerLoop.RunFor(1);
                ArticleTaskTests.Pick("A.Props and bearers");
                ArticleTaskTests.Pick("A.Clean");
                string dump = app.Lines("click UI/Views/AssessView/Content/AssessPanel/Contents/Viewport/Content/Subject/submit/Button", "wait 1", "dump");
                Assert.Contains("<size=60>50.0</size>", dump);
            }
        }

        /// <summary>
        /// The article page's model link opens the looker on model 951: its catalogue's chapters
        /// are listed, and a chapter shows its introduction.
        /// </summary>
        [Fact]
        public void AnArticlesModelLinkOpensTheLookerWithItsChapters()
        {
            using (var app = Tab("Article"))
            {
                app.Lines("click UI/Views/SourceLibView/Panels/Article/ArticlePanel/Viewport/Content/Row0/InfoText", "wait 1");
                Assert.True(app.Reach<ShowWebView>());
                app.Lines("page uniwebview://ModelViewer");
                Assert.True(app.Reach<LookerView>());
                string dump = app.Lines("wait 2", "dump");
                Assert.Contains("Label  text=\"Treads\"", dump);
                Assert.True(PlayerLoop.RunUntil(() => Camera.main.GetComponent<ModelFocus>() != null, 10f));
                app.Lines("toggle UI/Views/LookerView/RightContent/ModelToggle[1]", "wait 2");
                Assert.Equal("Stringers carry the treads.", GameObject.Find("Draw").GetComponent<TEXDraw>().text);
            }
        }

        /// <summary>The home page's third label (多塔作业, lore point 166) opens with its drawing and text; a movie card with its movie, of the served length.</summary>
        [Fact]
        public void AHomeLabelAndMovieCardOpenTheirContent()
        {
            using (var app = new App())
            {
                app.LogIn("13900000002", "student123");
                app.Lines("click UI/Views/MainView/Bottom/navTabs/Lore", "wait 1", "click ImageInfoItem3Btn");
                Assert.True(app.Reach<LorelibView>());
                // The words panel lays its text out with no-break spaces.
                string dump = app.Lines("wait 2", "dump").Replace('\u00a0', ' ');
                Assert.Contains("Content  text=\"Working zones of several tower cranes.\"", dump);
                Assert.Contains("FitterImageItem", dump);
                app.Lines("back", "wait 1", "click ShowMovieInfoItem2");
                Assert.True(app.Reach<LorelibView>());
                dump = app.Lines("wait 1", "dump");
                Assert.Contains("Author  text=\"作者乙\"", dump);
                Assert.Contains("TimeLong  text=\"时长 : 01:04\"", dump);
            }
        }

        /// <summary>The course tree names its lore points; one (41) opens under its chapter's and its own name with its text and movie.</summary>
        [Fact]
        public void ATreesLorePointOpensUnderItsNamesWithItsContent()
        {
            using (var app = new App(App.Bought))
            {
                app.LogIn("13900000002", "student123");
                Assert.Contains("Text  text=\"Column formwork\"", app.Lines(Collapse.Append("dump").ToArray()));
                app.Lines("toggle UI/Views/SourceCollapseView/ViewPanel/Viewport/Content/Type/Items/41/toggle");
                Assert.True(app.Reach<LorelibView>());
                string dump = app.Lines("wait 2", "dump");
                Assert.Contains("current  text=\"Formwork\\n<size=22>Column formwork</size>\"", dump);
                Assert.Contains("TimeLong  text=\"时长 : 00:12\"", dump);
                // Slab formwork's other material is offered beside its quiz.
                app.Lines("back", "wait 1", "toggle UI/Views/SourceCollapseView/ViewPanel/Viewport/Content/Type/Items/1001/toggle");
                Assert.True(app.Reach<LorelibView>());
                app.Lines("wait 2", "click UI/Views/LorelibView/otherBtn");
                Assert.True(app.Reach<OtherView>());
            }
        }

        /// <summary>An other source's lore point lists its file; the file's row downloads the served file and opens a copy.</summary>
        [Fact]
        public void AnOtherSourcesFileIsDownloadedAndOpened()
        {
            using (var app = Tab("Other"))
            {
                app.Lines("click UI/Views/SourceLibView/Panels/Other/OtherPanel/Viewport/Content/Row0/InfoText");
                Assert.True(app.Reach<LorelibView>());
                app.Lines("wait 1", "click UI/Views/LorelibView/otherBtn");
                Assert.True(app.Reach<OtherView>());
                app.Lines("wait 1", "click UI/Views/OtherView/Content/OtherPanel/Content/OtherSourceItem");
                Assert.True(app.Reach<LoadSourceView>());
                app.Lines("click UI/Views/LoadSourceView/Load", "wait 2", "click UI/Views/LoadSourceView/Open");
                Assert.Equal("1. Props plumb. 2. Joints tight. 3. Release agent applied.", System.IO.File.ReadAllText(app.DataPath + "/Temp/Formwork checklist.doc"));
            }
        }

        /// <summary>
        /// Download with no lore point ticked says so and opens nothing; the download list with
        /// nothing downloading says so too.
        /// </summary>
        [Fact]
        public void DownloadWithNothingTickedSaysSo()
        {
            using (var app = new App())
            {
                app.LogIn("13900000002", "student123");
                string dump = app.Lines(Collapse.Concat(new[] { "toggle UI/Views/SourceCollapseView/LoadToggle", "click UI/Views/SourceCollapseView/LoadMovieButton", "wait 1", "dump" }).ToArray());
                Assert.Contains("未选择所需要下载知识点", dump);
                Assert.IsType<SourceCollapseView>(ViewWrapper.curView);
                dump = app.Lines("click UI/Views/SourceCollapseView/LookLoadBtn", "wait 1", "dump");
                Assert.IsType<LoadMovieView>(ViewWrapper.curView);
                Assert.Contains("当前没有正在缓存的知识点！", dump);
            }
        }

        /// <summary>
        /// Home → 土建施工类 → Concrete Works, download mode, tick lore point 1001 (Slab formwork), download: the lore
        /// is saved in the user's folder and its movie, as served, in the movie pool (with the
        /// 100 bytes Encrpty inserts).
        /// </summary>
        [Fact]
        public void ALorePointsMovieIsDownloadedForOfflineUse()
        {
            using (var app = new App())
            {
                app.LogIn("13900000002", "student123");
                const string Node = "UI/Views/SourceCollapseView/ViewPanel/Viewport/Content/Type/Items/1001/SelectToggle";
                app.Lines(Collapse);
                app.Lines("toggle UI/Views/SourceCollapseView/LoadToggle", "toggle " + Node, "click UI/Views/SourceCollapseView/LoadMovieButton");
                Assert.True(app.Reach<LoadMovieView>());
                string movie = System.IO.Path.Combine(app.Server.FilesDir, "source", "6dcab3c6497195be65ec777f874d83ea.mp4");
                string pooled = app.DataPath + "/PersonalData/MoviePool/6dcab3c6497195be65ec777f874d83ea.rtvideo";
                Assert.True(PlayerLoop.RunUntil(() => System.IO.File.Exists(pooled), 10f));
                Assert.Equal(System.IO.File.ReadAllBytes(movie), PublicController.Decrpty(pooled));
                Assert.True(System.IO.File.Exists(app.DataPath + "/PersonalData/2/LoadedLores/lore_1001"));
                // Reopened (查看下载), the download list shows its new, empty list.
                Assert.Contains("当前没有正在缓存的知识点！", app.Lines("back", "wait 1", "click UI/Views/SourceCollapseView/LookLoadBtn", "wait 1", "dump"));
                app.Lines("click UI/Modal/sure", "wait 1");
                // The course opened again still lists both of its chapter's lore points.
                string tree = app.Lines("back", "wait 1", "back", "wait 1", "click UI/Views/TwoLevelView/Grid/Item", "wait 2", "toggle UI/Views/SourceCollapseView/ViewPanel/Viewport/Content/Type/toggle", "wait 1", "dump");
                Assert.Contains("Text  text=\"Column formwork\"", tree);
                Assert.Contains("Text  text=\"Slab formwork\"", tree);

                // Mine → 已下载知识点 lists it; tapping it opens the lore point.
                app.Lines("back", "wait 1", "back", "wait 1");
                Assert.IsType<MainView>(ViewWrapper.curView);
                string dump = app.Lines("click UI/Views/MainView/Bottom/navTabs/Mine", "wait 1", "click UI/Views/MainView/ViewPanel/MinePanel/div3/OwnedLore", "wait 1", "dump");
                Assert.Contains("NameLabel  text=\"Slab formwork\"", dump);
                app.Lines("click LoreButton");
                Assert.True(app.Reach<LorelibView>());
                var lore = ViewWrapper.curView.data.GetData<SourceInfo>();
                Assert.Equal(new { select = SelectSourceType.NormalLore, tid = 1001 }, new { lore.select, lore.tid });
            }
        }

        /// <summary>With nothing downloaded, 已下载知识点 says so.</summary>
        [Fact]
        public void OwnedLoresSaysWhenNothingIsDownloaded()
        {
            using (var app = new App())
            {
                app.LogIn("13900000002", "student123");
                string dump = app.Lines("click UI/Views/MainView/Bottom/navTabs/Mine", "wait 1", "click UI/Views/MainView/ViewPanel/MinePanel/div3/OwnedLore", "wait 1", "dump");
                Assert.Contains("您还没有缓存知识点，快去添加吧！", dump);
            }
        }

        /// <summary>
        /// A label opens its lore point (41) with its drawings; tapping a drawing shows it in the
        /// image viewer, and Close closes the viewer.
        /// </summary>
        [Fact]
        public void ALabelsDrawingIsViewedFullScreen()
        {
            using (var app = Tab("Label"))
            {
                app.Lines("click UI/Views/SourceLibView/Panels/Label/LabelPanel/Viewport/Content/Row1/InfoText");
                Assert.True(app.Reach<LorelibView>());
                app.Lines("wait 2", "click FitterImageItem", "wait 1");
                var drawing = GameObject.Find("FitterImageItem").GetComponent<Image>().sprite;
                var shown = GameObject.Find("TextureModal").transform.Find("Viewport/Content/MainTexture").GetComponent<Image>().sprite;
                Assert.NotNull(drawing);
                Assert.Same(drawing, shown);
                app.Lines("click UI/Views/LorelibView/TextureModal/Close", "wait 1");
                Assert.Null(GameObject.Find("TextureModal"));
            }
        }
    }
}
