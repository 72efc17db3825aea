/*
 * Drives the program end to end through typed input lines against the in-process server, covering
 * sign-up by phone code and by WeChat, sign-in and sign-out, password recovery and change,
 * personal data edits, QQ and phone binding, and the authorized device screen. Every test starts
 * its App through Start, which leaves the Mine tab open, then clicks, types, toggles, selects and
 * waits, and searches the text that "dump" prints. What the server kept is read back from
 * App.Server.Store under a lock on the store, through Code for SMS codes and LoginOf for login
 * rows. The two third-party tests set SHARESDK_USER_ID before starting and clear it in a finally
 * block, because an environment variable outlives the test within the process.
 */
using System;
using ObvaZa;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class AccountTests
    {
        /// <summary>The last code the server sent to phone by SMS.</summary>
        static string Code(App app, string phone)
        {
            // The store is locked while it is read because the in-process server answers the
            // program's requests alongside the test. FindLast takes the last matching row, so a
            // phone that was sent two codes gives the later one.
            lock (app.Server.Store)
                return (string)app.Server.Store.Table("smscodes").FindLast(r => (string)r["phone"] == phone)["code"];
        }

        /// <summary>Starts the program for the first time, closes the intro and opens the Mine tab.</summary>
        static App Start(Action<PlatformServer.Server> seed = null)
        {
            var app = new App(seed);
            // Waits at most ten seconds of frames for the MainBigPage intro of a first start. The
            // result is not checked, so the lines below run either way.
            PlayerLoop.RunUntil(() => GameObject.Find("MainBigPage") != null, 10f);
            // Closing the intro and opening Mine puts the "Name" entry on screen, which the tests
            // click to reach the login screen.
            app.Lines("click Close", "wait 1", "click UI/Views/MainView/Bottom/navTabs/Mine", "wait 1");
            return app;
        }

        static JObject LoginOf(App app, string identifier)
        {
            // Find returns the first logins row whose identifier matches. The tests pass both
            // phone numbers and third-party ids such as "qq-2002" here.
            lock (app.Server.Store)
                return app.Server.Store.Table("logins").Find(l => (string)l["identifier"] == identifier);
        }

        [Fact]
        public void RegisterWithAPhoneCode()
        {
            using (var app = Start())
            {
                // The "verification" click has to come before Code is called, because Code reads
                // the smscodes row that this request leaves for the phone.
                app.Lines("click Name", "wait 1", "click register", "wait 1", "type user 13900000009", "wait 1", "click verification", "wait 1");
                // Picking the major goes through the search view: typing "Building" filters the
                // list, and the entry for that major is clicked.
                app.Lines("type verification " + Code(app, "13900000009"), "type password abc123", "click next", "wait 1",
                    "toggle tea", "click major", "wait 1", "type UI/Views/SearchSelect/SourceSearch Building", "wait 1",
                    "click SourceSearch/List/Building Construction", "wait 1");
                // The dump shows the courses of the chosen major in courseOutput, which proves the
                // major was applied before the role is switched.
                Assert.Contains("courseOutput  text=\"Site Safety  Formwork  \"", app.Lines("dump"));
                // The tea toggle came first for the major step, and "toggle stu" now makes the
                // account a student. That is why the name later shows [学生].
                app.Lines("toggle stu", "type name 张三", "select grade 0", "select sex 1", "click complete", "wait 1", "click startlearn", "wait 2");
                Assert.True(UserMger.Ins.isLogin);
                // "select sex 1" picked the second dropdown option, yet the stored Sex is 0. The
                // dropdown index and the stored value are different numbers.
                Assert.Equal(0, UserMger.Ins.User.Sex); // 女
                Assert.Contains("Name  text=\"张三  [学生]\"", app.Lines("dump"));
                Assert.Equal("张三", UserMger.Ins.User.RealName);
                Assert.Equal(3, (int)LoginOf(app, "13900000009")["identity_type"]);
            }
        }

        [Fact]
        public void RegisterRefusesATakenPhoneAndAWrongCode()
        {
            using (var app = Start())
            {
                app.Lines("click Name", "wait 1", "click register", "wait 1", "type user 13900000009", "wait 1", "click verification", "wait 1");
                // The test relies on 000000 differing from the code the server sent.
                string dump = app.Lines("type verification 000000", "type password abc123", "click next", "wait 1", "dump");
                Assert.Contains("验证码错误", dump);
                // Typing the taken phone is enough to show the message: after "wait 1", with no
                // other click, the dump already holds it.
                dump = app.Lines("click sure", "wait 1", "type user 13900000002", "wait 1", "dump");
                Assert.Contains("手机号已被注册！", dump);
                // The field keeps the refused number, and the asserts below confirm that the
                // screen stays on RegisterAccount.
                Assert.Contains("user  input=\"13900000002\"", dump);
                Assert.IsType<RegisterAccount>(ViewWrapper.curView);
            }
        }

        [Fact]
        public void LogInAndOutFromTheMineTab()
        {
            using (var app = Start())
            {
                string dump = app.Lines("click Name", "wait 1", "type user 13900000002", "type pass wrong123", "click login", "wait 1", "dump");
                Assert.Contains("登录失败，账号或密码错误！", dump);
                Assert.False(UserMger.Ins.isLogin);
                // After the error notice is closed, the user field still holds the phone, so only
                // the password is typed again.
                dump = app.Lines("click sure", "wait 1", "type pass student123", "click login", "wait 2", "dump");
                Assert.True(UserMger.Ins.isLogin);
                Assert.Contains("Zhang Wei  [学生]", dump);
                dump = app.Lines("click Logout", "wait 1", "dump");
                Assert.False(UserMger.Ins.isLogin);
                Assert.Contains("已退出当前账号.", dump);
                Assert.Contains("请登录", dump);
                // Logging in a second time and opening the Lore tab checks that the view is
                // rebuilt after a sign-out.
                dump = app.Lines("click sure", "wait 1", "click Name", "wait 1", "type user 13900000002", "type pass student123", "click login", "wait 2",
                    "click UI/Views/MainView/Bottom/navTabs/Lore", "wait 1", "dump");
                Assert.Contains("HBCJBtn", dump); // the school's banner again, with its indicators
                Assert.Contains("ADToggle", dump);
            }
        }

        [Fact]
        public void FindThePasswordBackWithAPhoneCode()
        {
            using (var app = Start())
            {
                // The recovery screen is reached with the "remenber" button. InputField1 takes the
                // phone, and Check requests the code that Code reads back.
                app.Lines("click Name", "wait 1", "click remenber", "wait 1", "type InputField1 13900000002", "click Check", "wait 1");
                // The set-password view is addressed by full paths because its InputField1,
                // InputField2 and Submit share names with the recovery fields typed just before.
                app.Lines("type InputField2 " + Code(app, "13900000002"), "click Submit", "wait 1",
                    "type UI/Views/SetpasswordView/InputField1 newpass1", "type UI/Views/SetpasswordView/InputField2 newpass1",
                    "click UI/Views/SetpasswordView/Submit", "wait 1", "click sure", "wait 1");
                // Once the new password is set, the program returns to LoginView, where the new
                // password must work.
                Assert.IsType<LoginView>(ViewWrapper.curView);
                app.Lines("type user 13900000002", "type pass newpass1", "click login", "wait 2");
                Assert.True(UserMger.Ins.isLogin);
            }
        }

        [Fact]
        public void ChangeThePasswordInTheSafetySettings()
        {
            using (var app = Start())
            {
                // App.LogIn throws instead of returning false when sign-in fails, so no assert is
                // needed here.
                app.LogIn("13900000002", "student123");
                string dump = app.Lines("click UI/Views/MainView/ViewPanel/MinePanel/div4/System", "wait 1", "click SafeItem", "wait 1", "click RePassWordItem", "wait 1",
                    "type oldpass wrong123", "type pass newpass1", "type repass newpass1", "click Submit", "wait 1", "dump");
                Assert.Contains("原密码错误！", dump);
                // The pass and repass fields keep what was typed earlier, so only the old password
                // is typed again.
                dump = app.Lines("click sure", "wait 1", "type oldpass student123", "click Submit", "wait 2", "dump");
                Assert.Contains("密码设置成功，请重新登录！", dump);
                Assert.False(UserMger.Ins.isLogin);
                // The expected credential is built with the same MD5Encrypt32 helper the program
                // uses, so the store holds the hash and not the plain text.
                Assert.Equal(BralaDor.RegexUtility.MD5Encrypt32("newpass1"), (string)LoginOf(app, "13900000002")["credential"]);
            }
        }

        [Fact]
        public void EditThePersonalData()
        {
            using (var app = Start())
            {
                app.LogIn("13900000001", "teacher123");
                string dump = app.Lines("click Ico", "wait 1", "dump");
                // User 1 of the seed is the teacher Li Ming, as the name and job show.
                Assert.Contains("name_Text  text=\"Li Ming\"", dump);
                Assert.Contains("job_Text  text=\"老师\"", dump);
                app.Lines("click UI/Views/PersonalData/btn", "wait 1", "click SNO", "wait 1", "type InputField T009", "click sure", "wait 1",
                    "click UI/Views/EditInfoView/Sex", "wait 1", "select Dropdown 0", "click UI/SelectModal/sure", "wait 1");
                // SelectModal must be gone after its sure button. Otherwise the save click below
                // would land on the modal.
                Assert.Null(GameObject.Find("SelectModal"));
                app.Lines("click UI/Views/EditInfoView/btn", "wait 2");
                Assert.Equal("T009", UserMger.Ins.User.SNO);
                // Both the client's user and users row 1 in the store must hold the new SNO, which
                // shows the save reached the server.
                lock (app.Server.Store)
                    Assert.Equal("T009", (string)app.Server.Store.FindById("users", 1)["SNO"]);
            }
        }

        [Fact]
        public void BindQQThenSignInWithIt()
        {
            // The variable is set before the App starts so the whole run sees it. The finally
            // block clears it even when an assert fails.
            Environment.SetEnvironmentVariable("SHARESDK_USER_ID", "qq-2002");
            try
            {
                using (var app = Start())
                {
                    app.LogIn("13900000002", "student123");
                    app.Lines("click UI/Views/MainView/ViewPanel/MinePanel/div3/Binding", "wait 1", "click QQ", "wait 1", "click sure", "wait 1");
                    // The binding stores a logins row under the QQ id that points at user 2, the
                    // student signed in above.
                    Assert.Equal(2, (int)LoginOf(app, "qq-2002")["USER_ID"]);
                    // After logging out, the QQ button must sign in as user 2 through that row
                    // alone, with no phone or password.
                    app.Lines("click Logout", "wait 1", "click Name", "wait 1", "click qqlogin", "wait 2");
                    Assert.True(UserMger.Ins.isLogin);
                    Assert.Equal(2, UserMger.Ins.User.ID);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("SHARESDK_USER_ID", null);
            }
        }

        [Fact]
        public void RegisterThroughWeChat()
        {
            Environment.SetEnvironmentVariable("SHARESDK_USER_ID", "wx-3003");
            try
            {
                using (var app = Start())
                {
                    // The WeChat id has no login row yet, so after "sure" the program asks for a
                    // name and a grade, as registration does.
                    app.Lines("click Name", "wait 1", "click wechatlogin", "wait 1", "click sure", "wait 1",
                        "type name 李四", "select grade 0", "click complete", "wait 1", "click startlearn", "wait 2");
                    Assert.True(UserMger.Ins.isLogin);
                    Assert.Equal("李四", UserMger.Ins.User.RealName);
                    Assert.Equal(5, (int)LoginOf(app, "wx-3003")["identity_type"]);
                    // The account created through WeChat then binds a phone, and setting a
                    // password afterwards ends on LoginView.
                    app.Lines("click UI/Views/MainView/ViewPanel/MinePanel/div3/Binding", "wait 1", "click Phone", "wait 1", "type PhoneNum 13900000009", "click Check", "wait 1");
                    app.Lines("type IDCode " + Code(app, "13900000009"), "click Submit", "wait 1", "click sure", "wait 1",
                        "type InputField1 newpass1", "type InputField2 newpass1", "click UI/Views/SetpasswordView/Submit", "wait 1");
                    // Reach returns false after ten seconds rather than throwing, so its result is
                    // asserted.
                    Assert.True(app.Reach<LoginView>());
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("SHARESDK_USER_ID", null);
            }
        }

        [Fact]
        public void BindingATakenPhoneIsRefused()
        {
            using (var app = Start())
            {
                app.LogIn("13900000001", "teacher123");
                app.Lines("click UI/Views/MainView/ViewPanel/MinePanel/div3/Binding", "wait 1", "click Phone", "wait 1", "type PhoneNum 13900000002", "click Check", "wait 1");
                // The code is still sent to the taken phone, so Code finds it. The refusal comes
                // only when Submit is clicked.
                string dump = app.Lines("type IDCode " + Code(app, "13900000002"), "click Submit", "wait 1", "dump");
                Assert.Contains("绑定失败,当前手机号已绑定", dump);
            }
        }

        [Fact]
        public void TheAuthorizedDeviceShowsTheSession()
        {
            using (var app = Start())
            {
                app.LogIn("13900000002", "student123");
                string dump = app.Lines("click UI/Views/MainView/ViewPanel/MinePanel/div4/System", "wait 1", "click SafeItem", "wait 1", "click AuthorizedItem", "wait 1", "dump");
                // The authorized device screen lists the current session cookie, whose name
                // appears in the dump.
                Assert.Contains("platform_session=", dump);
            }
        }
    }
}
