using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using BralaDor;
using ObvaZa;
using RabbitSQLite.Rabbit;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The framework the jobs rest on: views through ViewWrapper, requests, the local store, the UI components.</summary>
    public class FrameworkTests
    {
        /// <summary>A started program past the intro page (its flag saved as a first start leaves it).</summary>
        static App Started(Action<PlatformServer.Server> seed = null)
        {
            string data = Path.Combine(Path.GetTempPath(), "app-" + Guid.NewGuid().ToString("N"));
            Application.persistentDataPath = data;
            RabbitUtility.SaveObject("MainBigPage", "save", false);
            var app = new App(seed, data);
            Assert.True(PlayerLoop.RunUntil(() => ViewWrapper.curView is MainView, 10f));
            return app;
        }

        [Fact]
        public void ViewWrapperCreatesBindsAndShowsAView()
        {
            using (var app = Started())
            {
                View main = ViewWrapper.curView;
                app.Lines("click UI/Views/MainView/Bottom/navTabs/Mine", "wait 1", "click UI/Views/MainView/ViewPanel/MinePanel/div4/Feedback");
                Assert.True(app.Reach<FeedbackView>());

                var view = (FeedbackView)ViewWrapper.curView;
                Assert.True(view.gameObject.activeInHierarchy);
                Assert.True(view.gameObject.transform.parent == ViewWrapper.Views);
                foreach (FieldInfo field in typeof(FeedbackView).GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                    .Where(f => f.IsDefined(typeof(ViewFieldAttribute))))
                {
                    var bound = (Component)field.GetValue(view);
                    Assert.Equal(field.Name, bound.name);
                    Assert.Contains(bound.transform, view.gameObject.GetComponentsInChildren<Transform>(true));
                }
                Assert.Same(main, view.LastView);
            }
        }

        [Fact]
        public void RequestsFinishOnTheMainThreadAndCarryTheLoginCookies()
        {
            using (var app = Started())
            {
                int mainThread = Thread.CurrentThread.ManagedThreadId;
                ResultData answer = null;
                int answeredOn = 0;
                Controller.Call<Routes>().WebLogin("13900000001", "teacher123".MD5Encrypt32(), r => { answer = r; answeredOn = Thread.CurrentThread.ManagedThreadId; });
                Assert.True(PlayerLoop.RunUntil(() => answer != null, 10f));
                Assert.True(answer.Success());
                Assert.Equal(mainThread, answeredOn);

                string header = Request.GetCookieHeader();
                Assert.Matches("^XSRF-TOKEN=[^;]+;platform_session=[^;]+;$", header);
                Assert.Equal(1, app.Server.Sessions.Find(header).UserId);

                string session = null;
                Controller.Call<Routes>().GetSession(json => session = json);
                Assert.True(PlayerLoop.RunUntil(() => session != null, 10f));
                Assert.True(RabbitJson.ConvertJson<ResultData>(session).Success());
            }
        }

        [Fact]
        public void RowsAreStoredByTheirKey()
        {
            var db = new SQLiteDB(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db"));
            db.Save(new[]
            {
                new UserInfo { ID = 1, Name = "liming", IdentityType = IdentityType.Teacher },
                new UserInfo { ID = 2, Name = "wanghong", IdentityType = IdentityType.Student },
            });
            db.Save(new[] { new UserInfo { ID = 1, Name = "liming2", IdentityType = IdentityType.Teacher } });

            Assert.Equal(2, db.Load<UserInfo>().Length);
            UserInfo one = db.Load<UserInfo>("ID", 1).Single();
            Assert.Equal("liming2", one.Name);
            Assert.Equal(IdentityType.Teacher, one.IdentityType);

            db.Save(new[] { new SourcesInfo { id = 7, tid = 1001, zikan = "12:30" } });
            Assert.Equal("12:30", db.Load<SourcesInfo>("tid", 1001).Single().zikan);
            db.Delete<UserInfo>("ID", 2);
            Assert.Empty(db.Load<UserInfo>("ID", 2));
        }

        [Fact]
        public void SigningInStoresTheSchoolsLoreTree()
        {
            using (var app = Started(App.Bought))
            {
                app.LogIn("13900000001", "teacher123");
                Assert.True(PlayerLoop.RunUntil(() => SourceSqlDataMger.Instance.IsBuyLorePoint(1001), 10f));
                Assert.False(SourceSqlDataMger.Instance.IsBuyLorePoint(1002));
                LayerTree[] trees = null;
                SourceSqlDataMger.Instance.Get<LayerTree>(t => trees = t);
                Assert.Equal(4, trees.Length);
                Assert.Equal(trees.Select(t => t.id1).Distinct(), SourceSqlDataMger.Instance.GetLayer1().Select(t => t.id1));
            }
        }

        static RectTransform Child(Transform parent, string name, float height)
        {
            var rt = new GameObject(name).AddComponent<RectTransform>();
            rt.SetParent(parent, false);
            rt.sizeDelta = new Vector2(100, height);
            return rt;
        }

        [Fact]
        public void ScrollingToTheEndAsksForOnePageAtATime()
        {
            PlayerLoop.Reset();
            var go = new GameObject("list");
            var scroll = go.AddComponent<RabbitScrollRect>();
            ((RectTransform)go.transform).sizeDelta = new Vector2(100, 100);
            scroll.viewport = (RectTransform)go.transform;
            scroll.content = Child(go.transform, "Content", 300);
            scroll.content.pivot = new Vector2(0.5f, 1);
            scroll.horizontal = false;
            scroll.downFlushData = true;
            int pages = 0;
            scroll.onFlushData += () => pages++;
            PlayerLoop.Frame();

            scroll.verticalNormalizedPosition = 0.5f;
            PlayerLoop.Frame();
            Assert.Equal(0, pages);
            scroll.verticalNormalizedPosition = 0;
            PlayerLoop.Frame();
            Assert.Equal(1, pages);

            scroll.verticalNormalizedPosition = 0.5f;
            PlayerLoop.Frame();
            scroll.verticalNormalizedPosition = 0;
            PlayerLoop.Frame();
            Assert.Equal(1, pages);

            scroll.EndLoadData();
            scroll.content.sizeDelta = new Vector2(100, 600);
            scroll.verticalNormalizedPosition = 0;
            PlayerLoop.Frame();
            Assert.Equal(2, pages);
        }

        [Fact]
        public void ATagShowsItsPanelAndHidesTheOthers()
        {
            PlayerLoop.Reset();
            var root = new GameObject("page").transform;
            var bar = new GameObject("tags").AddComponent<NavTags>();
            bar.transform.SetParent(root, false);
            for (int i = 0; i < 3; i++)
            {
                var tag = new GameObject("tag" + i);
                tag.transform.SetParent(bar.transform, false);
                tag.AddComponent<Toggle>();
                tag.AddComponent<NavTagsItem>().Panel = Child(root, "panel" + i, 100);
            }
            NavTagsItem shown = null;
            bar.ForeachChange(item => shown = item, true);
            Assert.Equal(0, shown.index);

            bar.items[2].toggle.isOn = true;
            Assert.Equal(2, shown.index);
            Assert.Same(bar.items[2], bar.ActiveItem());
            Assert.False(bar.items[0].toggle.isOn);
            Assert.False(bar.items[0].Panel.gameObject.activeSelf);
            Assert.True(bar.items[2].Panel.gameObject.activeSelf);

            shown = null;
            bar.items[2].Select();
            Assert.Equal(2, shown.index);
        }

        [Fact]
        public void ACollapseShowsItsItemsOnlyWhileOpen()
        {
            PlayerLoop.Reset();
            var go = new GameObject("course");
            Child(go.transform, "toggle", 60).gameObject.AddComponent<Toggle>().isOn = false;
            RectTransform items = Child(go.transform, "Items", 0);
            items.gameObject.AddComponent<VerticalLayoutGroup>();
            for (int i = 0; i < 2; i++)
                Child(items, "lore" + i, 0).gameObject.AddComponent<LayoutElement>().preferredHeight = 40;
            go.AddComponent<Collapse>();
            var height = go.GetComponent<LayoutElement>();
            Assert.False(items.gameObject.activeSelf);
            Assert.Equal(60, height.preferredHeight);

            Toggle toggle = go.transform.Find("toggle").GetComponent<Toggle>();
            toggle.isOn = true;
            Assert.True(items.gameObject.activeSelf);
            Assert.Equal(140, height.preferredHeight);

            toggle.isOn = false;
            Assert.False(items.gameObject.activeSelf);
            Assert.Equal(60, height.preferredHeight);
        }
    }
}
