/*
 * End-to-end tests of the class features. Each test builds an App whose server store holds one
 * seeded class (ID 50, taught by user 1). It then drives the UI with scripted lines ("click",
 * "type", "toggle", "wait", "back") and checks both the scene objects and the stored rows. Seed
 * returns the setup action handed to the App constructor. OpenClass150 and Manage chain together:
 * sign in, open the Class tab, search by class number, then optionally enter the manager page and
 * a title-menu option. A "wait" comes before a check whenever the UI or the server needs time to
 * answer.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using ObvaZa;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The class jobs: create, search and join, apply list, manage, look, share.</summary>
    public class ClassTests
    {
        /// <summary>Class 50 "Surveying 2025" of teacher 1 (class number 150) with the given students.</summary>
        static System.Action<PlatformServer.Server> Seed(string students = "", bool applied = false)
        {
            // Returns a setup action instead of seeding at once, so it can be passed to App
            // directly or combined with extra rows, as TeacherCreatesAClass does.
            return s =>
            {
                // StuIDs holds member user IDs as a string: "" means no members and "2" means user
                // 2 is a member. The class number shown in the UI is "1" followed by the ID, so 50
                // appears as 150.
                s.Store.Add("classes", JObject.FromObject(new
                {
                    ID = 50, Cid = 50, Sid = 1, TeaID = 1, TeaIDs = "1", StuIDs = students, ClassName = "Surveying 2025",
                    College = "Riverside Polytechnic", Info = "", ClassContent = "", GradeID = 1, MajorID = 1,
                    MajorName = "Building Construction", Headpath = "", RealName = "Li Ming", CreateTime = "2025-03-01 10:00:00"
                }));
                // The application starts with State 0; passing it is expected to set it to 1.
                if (applied)
                    s.Store.Add("applies", JObject.FromObject(new { Uid = 2, Cid = 50, CreateTime = "2025-03-02 10:00:00", State = 0 }));
            };
        }

        /// <summary>
        /// Reads the row from the server store on every call, so assertions see changes the UI made
        /// on the server.
        /// </summary>
        static JObject Class50(App app)
        {
            return app.Server.Store.FindById("classes", 50);
        }

        static string Modal()
        {
            // Evaluates to null when no active "Modal" object exists, because GameObject.Find only
            // finds active objects.
            return GameObject.Find("Modal")?.transform.Find("Body").GetComponent<Text>().text;
        }

        /// <summary>Signs in and opens the Class tab, showing only class 150 (search by class number).</summary>
        static void OpenClass150(App app, string phone, string password)
        {
            app.LogIn(phone, password);
            app.Lines("click UI/Views/MainView/Bottom/navTabs/Class", "wait 1");
            // Only this account switches to the School tag. Its search results are then read from
            // Panel2, while the others stay on their own list in Panel1.
            if (phone == "13900000002")
                app.Lines("click NavTags/School", "wait 1");
            // Searching the class number narrows the list to class 150 alone.
            app.Lines("type SourceSearch 150", "wait 1");
        }

        /// <summary>Opens class 150's manager page from the teacher's own list, then the title menu's option.</summary>
        static void Manage(App app, string option = null)
        {
            // Always signs in as the teacher of class 50, so its manager button is present.
            OpenClass150(app, "13900000001", "teacher123");
            app.Lines("click Panel1/ClassInfoItem/MgerBtn");
            // The title menu is only used after the manager page has been reached.
            Assert.True(app.Reach<ClassManager>());
            // A null option leaves the test on the manager page itself.
            if (option != null)
                app.Lines("click UI/Title/Custom_Right/Plus", "click " + option, "wait 1");
        }

        [Fact]
        public void TeacherCreatesAClass()
        {
            // Grades are listed by name, so the first one shown is 2023 (ID 7).
            using (var app = new App(s => { Seed()(s); s.Store.Add("grades", new JObject { ["ID"] = 7, ["Name"] = "2023" }); }))
            {
                app.LogIn("13900000001", "teacher123");
                app.Lines("click UI/Views/MainView/Bottom/navTabs/Class", "wait 1");
                // The teacher's title bar carries exactly one right-hand button, the Plus that
                // opens the menu.
                Assert.Equal(1, GameObject.Find("Custom_Right").transform.childCount); // one Plus
                app.Lines("click UI/Title/Custom_Right/Plus", "click Item 0: 创建班级");
                Assert.True(app.Reach<CreateClass>());
                app.Lines("type college Riverside Polytechnic", "type classname Masonry 2025", "click create");
                Assert.True(app.Reach<ClassManager>());
                // Single fails if creation stored no row or more than one row with this name.
                JObject made = app.Server.Store.Table("classes").Single(c => (string)c["ClassName"] == "Masonry 2025");
                // The new class belongs to the signed-in teacher 1 and school 1, and takes grade 7
                // because that grade is listed first.
                Assert.Equal(1, (int)made["TeaID"]);
                Assert.Equal(1, (int)made["Sid"]);
                Assert.Equal(7, (int)made["GradeID"]);
                Assert.Equal("Masonry 2025管理", GameObject.Find("Title").transform.Find("current").GetComponent<Text>().text);
                // The class number is "1" prefixed to the new ID; an ID of 51, for example, would
                // show as 151.
                Assert.Equal("1" + made["ID"], GameObject.Find("ClassID").GetComponent<Text>().text);
            }
        }

        [Fact]
        public void CreatingWithoutAClassNameIsRefused()
        {
            using (var app = new App(Seed()))
            {
                app.LogIn("13900000001", "teacher123");
                app.Lines("click UI/Views/MainView/Bottom/navTabs/Class", "wait 1",
                    "click UI/Title/Custom_Right/Plus", "click Item 0: 创建班级");
                Assert.True(app.Reach<CreateClass>());
                // The row count is taken before clicking, so the test can show that the refused
                // attempt added nothing.
                int before = app.Server.Store.Table("classes").Count;
                // Only the college is typed and the class name is left blank; the wait lets the
                // modal appear.
                app.Lines("type college Riverside Polytechnic", "click create", "wait 0.5");
                Assert.Equal("请填写完整的信息！", Modal());
                Assert.Equal(before, app.Server.Store.Table("classes").Count);
            }
        }

        [Fact]
        public void StudentFindsAClassByNumberAndApplies()
        {
            using (var app = new App(Seed()))
            {
                OpenClass150(app, "13900000002", "student123");
                var rows = GameObject.Find("Panel2").transform;
                // The search must yield exactly one row.
                Assert.Equal(1, rows.childCount);
                Assert.Equal("申请加入", rows.Find("ClassInfoItem/MgerBtn").GetComponentInChildren<Text>().text);
                // A non-member sees neither the info button nor the message marker.
                Assert.False(rows.Find("ClassInfoItem/InfoBtn").gameObject.activeSelf || rows.Find("ClassInfoItem/MSG").gameObject.activeSelf);
                app.Lines("click Panel2/ClassInfoItem/MgerBtn", "wait 0.5");
                Assert.Equal("加入班级申请成功，请耐心等待老师审核！", Modal());
                JObject apply = app.Server.Store.Table("applies").Single();
                Assert.Equal(2, (int)apply["Uid"]);
                // The application stores the class ID 50, not the displayed number 150.
                Assert.Equal(50, (int)apply["Cid"]);
            }
        }

        [Fact]
        public void ApplyingAgainIsRefusedAndAMemberCannotApply()
        {
            // The first App already holds a pending application from user 2. Applying again shows
            // a different modal and must not add a second row.
            using (var app = new App(Seed(applied: true)))
            {
                OpenClass150(app, "13900000002", "student123");
                app.Lines("click Panel2/ClassInfoItem/MgerBtn", "wait 0.5");
                Assert.Equal("加入班级申请已提交 请等待老师审核!", Modal());
                Assert.Single(app.Server.Store.Table("applies"));
            }
            // A separate App in which user 2 is already a member. The button is labelled as joined
            // and disabled, so clicking it stores no application.
            using (var app = new App(Seed("2")))
            {
                OpenClass150(app, "13900000002", "student123");
                var button = GameObject.Find("Panel2").transform.Find("ClassInfoItem/MgerBtn");
                Assert.Equal("已加入", button.GetComponentInChildren<Text>().text);
                Assert.False(button.GetComponent<Button>().interactable);
                app.Lines("click Panel2/ClassInfoItem/MgerBtn", "wait 0.5");
                Assert.Empty(app.Server.Store.Table("applies"));
            }
        }

        [Fact]
        public void TeacherPassesAnApplication()
        {
            using (var app = new App(Seed(applied: true)))
            {
                OpenClass150(app, "13900000001", "teacher123");
                // A pending application shows the MSG marker on the teacher's row and hides
                // Follow.
                Assert.True(GameObject.Find("Panel1").transform.Find("ClassInfoItem/MSG").gameObject.activeSelf);
                Assert.False(GameObject.Find("Panel1").transform.Find("ClassInfoItem/Follow").gameObject.activeSelf);
                app.Lines("click Panel1/ClassInfoItem/MgerBtn");
                Assert.True(app.Reach<ClassManager>());
                app.Lines("click UI/Title/Custom_Right/Plus", "click Item 1: 通知");
                Assert.True(app.Reach<ApplyListView>());
                // Child 0 of tbody is not an applicant row; it is the one child left once every
                // member is removed (see TeacherRemovesAMember). So the first real row is child 1.
                var row = GameObject.Find("ApplyTable").transform.Find("tbody").GetChild(1);
                Assert.Equal("Zhang Wei", row.Find("Name").GetComponent<Text>().text);
                // Ticking the row and confirming passes it: StuIDs goes from "" to "2", State from
                // 0 to 1, and the row's Button0 disappears.
                app.Lines("toggle Check", "click SelectOK", "wait 0.5");
                Assert.Equal("2", (string)Class50(app)["StuIDs"]);
                Assert.Equal(1, (int)app.Server.Store.Table("applies").Single()["State"]);
                Assert.Null(GameObject.Find("Button0"));
                // Goes back to the main view and switches tab away and back, so the class list
                // reloads and the marker is worked out again.
                app.Lines("back", "wait 1", "back", "wait 1", "toggle UI/Views/MainView/Bottom/navTabs/Lore", "toggle UI/Views/MainView/Bottom/navTabs/Class", "wait 2");
                Assert.False(GameObject.Find("Panel1").transform.Find("ClassInfoItem/MSG").gameObject.activeSelf);
            }
        }

        [Fact]
        public void PassingSomeoneAlreadyInTheClassDropsTheRow()
        {
            using (var app = new App(Seed("2", applied: true)))
            {
                // Here user 2 is already a member and also has a pending application.
                Manage(app, "Item 1: 通知");
                Assert.True(app.Reach<ApplyListView>());
                // Passing through the row's Button0 shows a non-modal note, removes the row, and
                // leaves StuIDs as "2" with no duplicate.
                app.Lines("click Button0", "wait 0.5");
                Assert.Equal("Zhang Wei 已经加入了班级", GameObject.Find("Nonmodal").transform.Find("Body").GetComponent<Text>().text);
                Assert.Null(GameObject.Find("Button0"));
                Assert.Equal("2", (string)Class50(app)["StuIDs"]);
            }
        }

        [Fact]
        public void TeacherRemovesAMember()
        {
            using (var app = new App(Seed("2")))
            {
                Manage(app);
                // Waits up to 5 seconds until at least one member row exists beyond child 0.
                PlayerLoop.RunUntil(() => GameObject.Find("ManagerTable")?.transform.Find("tbody").childCount > 1, 5f);
                var row = GameObject.Find("ManagerTable").transform.Find("tbody").GetChild(1);
                Assert.Equal("Zhang Wei", row.Find("User/Name").GetComponent<Text>().text);
                // Delete asks for confirmation in ImageModal, so the removal only happens after
                // "sure" is clicked.
                app.Lines("click ManagerTable/tbody/tr/Delete", "wait 0.5", "click ImageModal/sure", "wait 0.5");
                Assert.Equal("", (string)Class50(app)["StuIDs"]);
                // With the only member gone, tbody keeps just its first child.
                Assert.Equal(1, GameObject.Find("ManagerTable").transform.Find("tbody").childCount);
            }
        }

        [Fact]
        public void StudentLooksAtTheirClass()
        {
            using (var app = new App(Seed("2")))
            {
                app.LogIn("13900000002", "student123");
                // A member searches their own list in Panel1, without the School tag; for them
                // MgerBtn opens LookClass rather than the manager page.
                app.Lines("click UI/Views/MainView/Bottom/navTabs/Class", "wait 1", "type SourceSearch 150", "wait 1",
                    "click Panel1/ClassInfoItem/MgerBtn");
                Assert.True(app.Reach<LookClass>());
                PlayerLoop.RunUntil(() => GameObject.Find("LookTable")?.transform.Find("tbody").childCount > 1, 5f);
                Assert.Equal("Li Ming", GameObject.Find("LookClass").transform.Find("Name").GetComponent<Text>().text);
                // The look page shows the class number, 150, not the ID 50.
                Assert.Equal("150", GameObject.Find("LookClass").transform.Find("ClassID").GetComponent<Text>().text);
                var row = GameObject.Find("LookTable").transform.Find("tbody").GetChild(1);
                Assert.Equal("Zhang Wei", row.Find("User/Name").GetComponent<Text>().text);
            }
        }

        [Fact]
        public void TeacherSharesTheClass()
        {
            using (var app = new App(Seed("2")))
            {
                Manage(app, "Item 0: 分享二维码");
                Assert.True(app.Reach<ShareClass>());
                // The share page pads the class number to six digits, so 150 becomes 000150.
                Assert.Equal("班级编码：000150", GameObject.Find("ClassCode").GetComponent<Text>().text);
                app.Lines("click submit", "wait 1", "click QQShare");
                // The share result can take a while, so the modal text is polled for up to 10
                // seconds.
                Assert.True(PlayerLoop.RunUntil(() => Modal() == "分享成功！", 10f));
            }
        }

        [Fact]
        public void TeacherEditsTheClass()
        {
            using (var app = new App(Seed()))
            {
                Manage(app, "Item 2: 修改资料");
                Assert.True(app.Reach<ReClassView>());
                // Waits before typing, then replaces the class name and saves with create, which
                // returns to the manager page.
                app.Lines("wait 0.5", "type classname Surveying 2025B", "click create");
                Assert.True(app.Reach<ClassManager>());
                Assert.Equal("Surveying 2025B", (string)Class50(app)["ClassName"]);
            }
        }
    }
}
