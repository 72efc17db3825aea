/*
 * Tests chat, article comments, messages, the notebook and the wrong book by driving two users in
 * turn through one App. One user signs in, acts and signs out through SignOut, then the other
 * signs in and reads what the first one left, checked on screen and in the server's store.
 * ClassTab trims the seed to class 901, so the fixed Panel1 path finds its card. Bubbles reads the
 * texts of chat rows, split into ChatUserItem for one's own messages and ChatOtherItem for
 * everyone else's. Device and Post act as a second client: an HttpClient with its own cookie jar
 * posts to the same server while the app's chat stays open.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Collections.Generic;
using BralaDor;
using ObvaZa;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>Class and single chat, comments and messages: what one user sends, the other reads.</summary>
    public class ChatTests
    {
        /// <summary>
        /// This is the path of the first class card on the Class tab. With ClassTab leaving a
        /// single class, that card is class 901.
        /// </summary>
        const string Panel1 = "UI/Views/MainView/ViewPanel/ClassPanel/ViewPanel/Viewport/Content/Panel1/ClassInfoItem/MainShow";

        /// <summary>Only the chat seed's class 901 (teacher 1, student 2).</summary>
        static void ClassTab(PlatformServer.Server s)
        {
            // Removing every class except 901 leaves one card, so Panel1 cannot land on another
            // class.
            s.Store.Table("classes").RemoveAll(r => (int)r["ID"] != 901);
        }

        /// <summary>Signs in and opens class 901's chat from the Class tab.</summary>
        static void OpenClassChat(App app, string phone, string password)
        {
            app.LogIn(phone, password);
            app.Lines("click UI/Views/MainView/Bottom/navTabs/Class");
            // The card is clicked only after the Class tab has built its list. Until then, the
            // path would find nothing.
            Assert.True(PlayerLoop.RunUntil(() => GameObject.Find("ClassInfoItem") != null, 10f));
            app.Lines("click " + Panel1);
            Assert.True(app.Reach<ChatClassView>());
        }

        /// <summary>Goes back to MainView and signs out with the Mine tab's log-out button.</summary>
        static void SignOut(App app)
        {
            // Goes back at most five times and stops as soon as MainView is current. If MainView
            // is not reached, the sign-out is still tried, and the assert below decides.
            for (int i = 0; i < 5 && !(ViewWrapper.curView is MainView); i++)
                app.Lines("back", "wait 1");
            // The log-out shows a notice, and "Modal/sure" closes it before the next user signs
            // in.
            app.Lines("click UI/Views/MainView/Bottom/navTabs/Mine", "wait 1", "click Logout", "wait 0.5", "click Modal/sure");
            Assert.False(UserMger.Ins.isLogin);
        }

        static string[] Bubbles(string view, string item)
        {
            // GameObject.Find looks the view up by its name, and the rows are the direct children
            // of its content list.
            var content = GameObject.Find(view).transform.Find("ViewPanel/Viewport/Content");
            // Only rows active themselves are taken, so an inactive template clone is not read.
            // The texts come in sibling order, from the top of the list down.
            return content.Cast<Transform>().Where(t => t.name == item && t.gameObject.activeSelf)
                .Select(t => t.Find("Main/BG/WordTxt").GetComponent<Text>().text).ToArray();
        }

        [Fact]
        public void TeacherWritesInTheClassChatAndTheStudentReadsIt()
        {
            using (var app = new App(ClassTab))
            {
                OpenClassChat(app, "13900000001", "teacher123");
                // The seed holds one message from each user: the teacher's welcome, which is the
                // teacher's own, and the student's thanks.
                Assert.True(PlayerLoop.RunUntil(() => Bubbles("ChatClassView", "ChatUserItem").Length == 1 && Bubbles("ChatClassView", "ChatOtherItem").Length == 1, 10f));
                app.Lines("type UI/Views/ChatClassView/Buttom/InputField Pouring on Friday", "click UI/Views/ChatClassView/Buttom/EnterBtn", "wait 1");
                Assert.Equal(new[] { "Welcome to the class.", "Pouring on Friday" }, Bubbles("ChatClassView", "ChatUserItem"));
                // Uid 1 on the newest stored row is the teacher signed in, so the message was kept
                // under the sender.
                Assert.Equal(1, (int)app.Server.Store.Table("classchats").Last()["Uid"]);

                SignOut(app);
                OpenClassChat(app, "13900000002", "student123");
                // For the student, both teacher messages are others' rows: the seed's welcome and
                // the new one, in that order.
                Assert.True(PlayerLoop.RunUntil(() => Bubbles("ChatClassView", "ChatOtherItem").Length == 2, 10f));
                Assert.Equal(new[] { "Welcome to the class.", "Pouring on Friday" }, Bubbles("ChatClassView", "ChatOtherItem"));
                Assert.Equal(new[] { "Thank you, teacher." }, Bubbles("ChatClassView", "ChatUserItem"));
            }
        }

        /// <summary>The chat shows its newest page of ten; a drag down past the list's top loads the older page above it.</summary>
        [Fact]
        public void DraggingTheClassChatDownLoadsTheOlderPage()
        {
            using (var app = new App(s =>
            {
                ClassTab(s);
                // Adds ten teacher notes, "Note 10" to "Note 19". Starting at 10 gives two-digit
                // minutes, 09:10 to 09:19, so the times read in order as written.
                for (int i = 10; i < 20; i++)
                    s.Store.Add("classchats", new Newtonsoft.Json.Linq.JObject { ["Uid"] = 1, ["Content"] = "Note " + i, ["ClassID"] = 901, ["CreateTime"] = "2024-09-06 09:" + i + ":00" });
            }))
            {
                OpenClassChat(app, "13900000001", "teacher123");
                // Twelve rows exist: the seed's two and these ten. A page of ten shows only the
                // ten notes, all of them the teacher's own.
                Assert.True(PlayerLoop.RunUntil(() => Bubbles("ChatClassView", "ChatUserItem").Length == 10, 10f));
                app.Lines("drag UI/Views/ChatClassView/ViewPanel 0 -2000");
                // The older page adds the remaining two rows, giving 11 own bubbles with the
                // welcome on top and the student's single reply.
                Assert.True(PlayerLoop.RunUntil(() => Bubbles("ChatClassView", "ChatUserItem").Length == 11, 10f));
                Assert.Equal("Welcome to the class.", Bubbles("ChatClassView", "ChatUserItem")[0]);
                Assert.Equal(new[] { "Thank you, teacher." }, Bubbles("ChatClassView", "ChatOtherItem"));
            }
        }

        [Fact]
        public void StudentWritesToTheTeacherWhoAnswersWhileTheChatIsOpen()
        {
            using (var app = new App(ClassTab))
            {
                OpenClassChat(app, "13900000002", "student123");
                // To the student, the teacher's welcome is an other's row, and its avatar is what
                // the next click taps.
                Assert.True(PlayerLoop.RunUntil(() => Bubbles("ChatClassView", "ChatOtherItem").Length == 1, 10f));
                // The teacher's avatar in the class chat opens the single chat with the teacher.
                app.Lines("click UI/Views/ChatClassView/ViewPanel/Viewport/Content/ChatOtherItem/UserMsg/Ico");
                Assert.True(app.Reach<ChatSingleView>());
                // The title carries the name of the user chatted with, here the teacher Li Ming.
                Assert.Equal("与Li Ming的聊天", GameObject.Find("Title").transform.Find("current").GetComponent<Text>().text);
                app.Lines("type UI/Views/ChatSingleView/Buttom/InputField Is the test on Monday?", "click UI/Views/ChatSingleView/Buttom/EnterBtn");
                Assert.True(PlayerLoop.RunUntil(() => Bubbles("ChatSingleView", "ChatUserItem").Length == 1, 10f));
                Assert.Equal("Is the test on Monday?", Bubbles("ChatSingleView", "ChatUserItem")[0]);

                // The teacher answers from another device a second later (the poll asks for messages
                // after the newest one's second); the open chat polls it within 5 seconds.
                app.Lines("wait 1.1");
                // Each Device is a new client disposed right after its post. Its weblogin gives it
                // the teacher's session, so the server takes the message as from user 1, sent to
                // user 2.
                using (var teacher = Device(app, "13900000001", "teacher123"))
                    Post(app, teacher, "addeachchat", "otheruid", "2", "content", "Yes, at nine.");
                // Eight seconds leaves room above the five-second poll interval.
                Assert.True(PlayerLoop.RunUntil(() => Bubbles("ChatSingleView", "ChatOtherItem").Length == 1, 8f));
                Assert.Equal("Yes, at nine.", Bubbles("ChatSingleView", "ChatOtherItem")[0]);

                // A message the teacher sends just before the student's own still arrives with the next poll.
                app.Lines("wait 1.1");
                using (var teacher = Device(app, "13900000001", "teacher123"))
                    Post(app, teacher, "addeachchat", "otheruid", "2", "content", "Bring gloves.");
                // The student's message follows the teacher's within the same second. The assert
                // below expects the poll to pick up the teacher's message anyway.
                app.Lines("type UI/Views/ChatSingleView/Buttom/InputField Thanks", "click UI/Views/ChatSingleView/Buttom/EnterBtn");
                Assert.True(PlayerLoop.RunUntil(() => Bubbles("ChatSingleView", "ChatUserItem").Length == 2, 10f));
                Assert.True(PlayerLoop.RunUntil(() => Bubbles("ChatSingleView", "ChatOtherItem").Length == 2, 8f));
                // The two answers appear in the order they were sent.
                Assert.Equal(new[] { "Yes, at nine.", "Bring gloves." }, Bubbles("ChatSingleView", "ChatOtherItem"));
            }
        }

        /// <summary>Opens the comments of the major show's newest article (502) with its row's comment button.</summary>
        static void OpenArticleComments(App app)
        {
            // The second call in a test skips the navigation when the comment box closed back onto
            // MajorShowView.
            if (!(ViewWrapper.curView is MajorShowView))
            {
                app.Lines("click UI/Views/MainView/Bottom/navTabs/Lore", "wait 1", "click Banner0", "wait 2", "click ShowBtn");
                Assert.True(app.Reach<MajorShowView>());
            }
            app.Lines("click UI/Views/MajorShowView/ViewPanel/Viewport/Content/Body/MajorShowItem/CommentBtn");
            // CommentModel becomes the current view, so it is waited for like a view and not like
            // a GameObject.
            Assert.True(PlayerLoop.RunUntil(() => ViewWrapper.curView is CommentModel, 10f));
            // The extra second lets the box load its comments before they are read.
            app.Lines("wait 1");
        }

        static string[] Texts(string name)
        {
            // Gathers every Text under CommentModel with the given name, so each comment row adds
            // one entry.
            return GameObject.Find("CommentModel").GetComponentsInChildren<Text>().Where(t => t.name == name).Select(t => t.text).ToArray();
        }

        [Fact]
        public void TeacherCommentsAnArticleTheStudentRepliesAndTheTeacherReadsTheMessage()
        {
            using (var app = new App(ClassTab))
            {
                app.LogIn("13900000001", "teacher123");
                OpenArticleComments(app);
                // The teacher writes with the same box, and the one comment shown proves it was
                // stored and listed.
                app.Lines("type CommentModel/InputField Clear steps, thank you.", "click CommentModel/ShowBtn", "wait 1");
                Assert.Equal(new[] { "Clear steps, thank you." }, Texts("CommentText"));
                SignOut(app);

                app.LogIn("13900000002", "student123");
                OpenArticleComments(app);
                // The student sees the teacher's name on that comment.
                Assert.Equal(new[] { "Li Ming" }, Texts("NameTxt"));
                // Tapping the comment's text makes the next one a reply to it.
                app.Lines("click CommentModel/MainText", "type CommentModel/InputField I agree.", "click CommentModel/ShowBtn", "wait 1");
                // The reply is shown with the replier's colored name in front of the text.
                Assert.Contains("<color=#4274E7FF>Zhang Wei</color>的回复:I agree.", Texts("CommentText"));
                SignOut(app);

                app.LogIn("13900000001", "teacher123");
                app.Lines("click UI/Views/MainView/Bottom/navTabs/Mine", "wait 1", "click MsgBtn");
                Assert.True(PlayerLoop.RunUntil(() => ViewWrapper.curView is MessageView, 10f));
                app.Lines("wait 1");
                var rows = GameObject.Find("MessageView").GetComponentsInChildren<Text>().Where(t => t.name == "content").Select(t => t.text).ToArray();
                // The teacher's messages list the new reply notice first and then the seed's class
                // notice.
                Assert.Equal(new[] { "Zhang Wei回复了您的评论: I agree.", "Your class Formwork 2024-1 is set up." }, rows);
            }
        }

        [Fact]
        public void TheNotebookAndTheWrongBookListWhatTheUserKept()
        {
            using (var app = new App(ClassTab))
            {
                app.LogIn("13900000001", "teacher123");
                // Empty, they list no row.
                app.Lines("click UI/Views/MainView/Bottom/navTabs/Mine", "wait 1", "click WrongBtn");
                Assert.True(app.Reach<WrongbookView>());
                Assert.DoesNotContain("CourseItem", app.Lines("dump"));
                app.Lines("back", "wait 1", "click NoteBtn");
                Assert.True(app.Reach<NotebookView>());
                Assert.DoesNotContain("CourseItem", app.Lines("dump"));
                // The empty notebook leaves a modal open, and sure closes it before going back.
                app.Lines("click UI/Modal/sure", "back", "wait 1");
                // As a lore's collect toggle and a wrong answer in an assessment save them.
                RabbitUtility.SaveObject("/PersonalData/1/Notebook/lore_1001", new SourceInfo { tid = 1001, sid = 1 }, false);
                RabbitUtility.SaveObject("/PersonalData/1/Wrongbook/assess_5", new AssessInfo
                {
                    ID = 5, Tid = 1001, Subject = "Tie spacing of slab formwork?",
                    Array = new[] { new Option { Number = 1, Options = "300 mm" }, new Option { Number = 2, Options = "600 mm" } },
                    RightAnswer = new[] { new Option { Number = 1, Options = "300 mm", Answer = 1 } }
                });
                app.Lines("click UI/Views/MainView/Bottom/navTabs/Mine", "wait 1", "click NoteBtn");
                Assert.True(app.Reach<NotebookView>());
                // Rows are the courses of the kept lores; a course lists its kept lores.
                app.Lines("click UI/Views/NotebookView/scrollRect/Viewport/Content/CourseItem");
                Assert.True(app.Reach<NotebookLore>());
                // Lore 1001 is listed by its name alone.
                Assert.Equal(new[] { "Slab formwork" }, GameObject.Find("NotebookLore").GetComponentsInChildren<Text>().Select(t => t.text).ToArray());

                app.Lines("back", "wait 1", "back", "wait 1", "click WrongBtn");
                Assert.True(app.Reach<WrongbookView>());
                // The wrong book groups the saved question under the course of lore 1001, which
                // the seed names Concrete Works.
                Assert.Equal("Concrete Works", GameObject.Find("WrongbookView").GetComponentInChildren<Text>().text);
                app.Lines("click UI/Views/WrongbookView/scrollRect/Viewport/Content/CourseItem");
                Assert.True(PlayerLoop.RunUntil(() => ViewWrapper.curView is WrongAssessView, 10f));
                // The saved AssessInfo is shown by its Subject, in the title text of the question.
                Assert.Equal("Tie spacing of slab formwork?", GameObject.Find("WrongAssessView").transform.Find("Contents").GetComponentsInChildren<Text>().First(t => t.name == "title").text);
            }
        }

        [Fact]
        public void AnEmptyMessageIsNotSentAndALikeIsGivenOnce()
        {
            using (var app = new App(s =>
            {
                ClassTab(s);
                s.Store.Add("articlecomments", new Newtonsoft.Json.Linq.JObject
                {
                    ["ArtID"] = 502, ["ParentId"] = 0, ["Content"] = "Good figures.", ["Uid"] = 1, ["CommentTime"] = "1725500000"
                });
            }))
            {
                OpenClassChat(app, "13900000002", "student123");
                app.Lines("click UI/Views/ChatClassView/Buttom/EnterBtn", "wait 1");
                // An empty input sends nothing, so the store still holds only the seed's two chat
                // rows.
                Assert.Equal(2, app.Server.Store.Table("classchats").Count);
                app.Lines("back", "wait 1");

                OpenArticleComments(app);
                app.Lines("toggle LikeToggle");
                // The like count shows 1 on screen at once, but nothing is sent until the box
                // closes.
                Assert.Equal(new[] { "1" }, Texts("LikeTxt"));
                // The like is sent when the comment box closes.
                app.Lines("click CommentModel/Close", "wait 1");
                // Closing the box stores exactly one like row.
                Assert.Single(app.Server.Store.Table("artcommentgoods"));
                Assert.Contains("CommentTxt  text=\"1\"", app.Lines("dump")); // the card counts the stored comment
                OpenArticleComments(app);
                Assert.Equal(new[] { "1" }, Texts("LikeTxt"));
                app.Lines("toggle LikeToggle");
                // Toggling a like that is already given leaves it on rather than taking it back.
                Assert.True(GameObject.Find("LikeToggle").GetComponent<Toggle>().isOn);
                app.Lines("click CommentModel/Close", "wait 1");
                // Closing again adds no second row, so one user likes a comment only once.
                Assert.Single(app.Server.Store.Table("artcommentgoods"));
            }
        }

        /// <summary>Another device signed in as that user: an HttpClient holding its session cookies.</summary>
        static HttpClient Device(App app, string phone, string password)
        {
            // The handler's CookieContainer keeps the session cookie from weblogin and sends it
            // with each later post on this client.
            var client = new HttpClient(new HttpClientHandler { CookieContainer = new System.Net.CookieContainer() });
            // The password goes as its MD5Encrypt32 hash, the same form the store keeps. The login
            // reply is not checked.
            Post(app, client, "weblogin", "user", phone, "pass", RegexUtility.MD5Encrypt32(password));
            return client;
        }

        static string Post(App app, HttpClient client, string route, params string[] fields)
        {
            var form = new List<KeyValuePair<string, string>>();
            // The fields come in name, value pairs: ("otheruid", "2", "content", "Yes, at nine.")
            // gives two form entries. An odd count fails on the missing value.
            for (int i = 0; i < fields.Length; i += 2)
                form.Add(new KeyValuePair<string, string>(fields[i], fields[i + 1]));
            // The URL comes from the config, whose port the App set to its own server. The call
            // blocks on the response and returns the body as text.
            return client.PostAsync(Config.config.GetServerUrl(route), new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
        }
    }
}
