/*
 * Tests of the framework pieces that need no server: SQLiteDB storing rows by key,
 * RabbitScrollRect asking for pages, NavTags showing one panel at a time, and Collapse resizing
 * with its toggle. The UI tests build their GameObjects by hand through Child. Each one calls
 * PlayerLoop.Reset first and then steps frames with PlayerLoop.Frame, so scroll checks see updated
 * positions.
 */
using System;
using System.IO;
using System.Linq;
using BralaDor;
using ObvaZa;
using RabbitSQLite.Rabbit;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The framework the jobs rest on: the local store, the UI components.</summary>
    public class FrameworkTests
    {
        [Fact]
        public void RowsAreStoredByTheirKey()
        {
            // A new temporary file name on every run keeps rows from earlier runs out of the
            // counts.
            var db = new SQLiteDB(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db"));
            db.Save(new[]
            {
                new UserInfo { ID = 1, Name = "liming", IdentityType = IdentityType.Teacher },
                new UserInfo { ID = 2, Name = "wanghong", IdentityType = IdentityType.Student },
            });
            // Saving ID 1 again replaces that row rather than adding one, so the count stays 2 and
            // the name reads liming2.
            db.Save(new[] { new UserInfo { ID = 1, Name = "liming2", IdentityType = IdentityType.Teacher } });

            Assert.Equal(2, db.Load<UserInfo>().Length);
            UserInfo one = db.Load<UserInfo>("ID", 1).Single();
            Assert.Equal("liming2", one.Name);
            Assert.Equal(IdentityType.Teacher, one.IdentityType);

            // SourcesInfo is loaded by its tid column, not by its id.
            db.Save(new[] { new SourcesInfo { id = 7, tid = 1001, zikan = "12:30" } });
            Assert.Equal("12:30", db.Load<SourcesInfo>("tid", 1001).Single().zikan);
            db.Delete<UserInfo>("ID", 2);
            Assert.Empty(db.Load<UserInfo>("ID", 2));
        }

        /// <summary>
        /// Gives each child a width of 100 and the requested height; passing false to SetParent
        /// keeps those local values unchanged.
        /// </summary>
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
            // The content is 300 high inside a 100-high viewport, so the list can scroll.
            scroll.content = Child(go.transform, "Content", 300);
            scroll.content.pivot = new Vector2(0.5f, 1);
            scroll.horizontal = false;
            scroll.downFlushData = true;
            int pages = 0;
            scroll.onFlushData += () => pages++;
            // One frame lets the scroll rect settle before positions are set.
            PlayerLoop.Frame();

            scroll.verticalNormalizedPosition = 0.5f;
            PlayerLoop.Frame();
            // Halfway down asks for nothing; reaching 0, the bottom, asks for one page.
            Assert.Equal(0, pages);
            scroll.verticalNormalizedPosition = 0;
            PlayerLoop.Frame();
            Assert.Equal(1, pages);

            scroll.verticalNormalizedPosition = 0.5f;
            PlayerLoop.Frame();
            scroll.verticalNormalizedPosition = 0;
            PlayerLoop.Frame();
            // Leaving and returning to the bottom before EndLoadData asks for no further page; the
            // count stays 1.
            Assert.Equal(1, pages);

            // EndLoadData allows the next request; with the content grown to 600 and scrolled to
            // the end, the count reaches 2.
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
            // The callback reports tag 0 straight after this call, before any toggle has changed.
            bar.ForeachChange(item => shown = item, true);
            Assert.Equal(0, shown.index);

            // Switching tag 2 on turns tag 0 off, hides its panel and shows panel 2.
            bar.items[2].toggle.isOn = true;
            Assert.Equal(2, shown.index);
            Assert.Same(bar.items[2], bar.ActiveItem());
            Assert.False(bar.items[0].toggle.isOn);
            Assert.False(bar.items[0].Panel.gameObject.activeSelf);
            Assert.True(bar.items[2].Panel.gameObject.activeSelf);

            shown = null;
            // Selecting the tag that is already active still fires the callback.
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
            // Collapse is added only after its toggle and items exist, and the LayoutElement it
            // sizes is then read from the same object.
            go.AddComponent<Collapse>();
            var height = go.GetComponent<LayoutElement>();
            Assert.False(items.gameObject.activeSelf);
            // When closed the height is only the 60-high toggle; when open it is 60 + 2 × 40 =
            // 140.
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
