// Part of the replacement for the platform's web server: class and single chat, the comments of
// designs (dynamics) and articles, and the user's messages. Seed rows are in seed-chat.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PlatformServer
{
    /// <summary>
    /// Tables: classchats (ClassChatInfo), eachchats (EachChatInfo), dynamiccomments
    /// (DynamicCommentInfo, ID = Cid), articlecomments (ArticleCommentInfo, ID = CID),
    /// artcommentgoods (Uid, CID), messages (MessageInfo plus the Uid it is for).
    /// Lists are pages of 10, newest first; times are "yyyy-MM-dd HH:mm:ss" in whole seconds.
    /// </summary>
    public static class ChatRoutes
    {
        const int PageSize = 10;
        const string TimeFormat = "yyyy-MM-dd HH:mm:ss";

        public static void Add(Server s)
        {
            LoadSeed(s.Store, Path.Combine(AppContext.BaseDirectory, "seed-chat.json"));
            s.Post("addclasschat", AddClassChat, auth: true);
            s.Get("getclasschat/{cid}/{page}", GetClassChat, auth: true);
            s.Get("getduringchat/{cid}/{time}", GetDuringClassChat, auth: true);
            s.Post("addeachchat", AddEachChat, auth: true);
            s.Get("geteachchat/{uid}/{other}/{page}", GetEachChat, auth: true);
            s.Get("getduringeachchat/{uid}/{other}/{time}", GetDuringEachChat, auth: true);
            s.Post("givecomment", GiveDynamicComment, auth: true);
            s.Get("getmatchcomment/{did}/{page}", c => DynamicPage(c, c.Int("did"), 0), auth: true);
            s.Get("getmatchsecondcomment/{did}/{parent}/{page}", c => DynamicPage(c, c.Int("did"), c.Int("parent")), auth: true);
            s.Get("lorelib/getcomment/{artid}/{type}/{page}", c => ArticlePage(c, c.Int("artid"), 0), auth: true);
            s.Get("lorelib/getsecondcomment/{cid}/{page}", c => ArticlePage(c, 0, c.Int("cid")), auth: true);
            s.Post("lorelib/addartcomment", GiveArticleComment, auth: true);
            s.Get("lorelib/deleteartcomment/{cid}", DeleteArticleComment, auth: true);
            s.Get("lorelib/givegood/{cid}", GiveArtCommentGood, auth: true);
            s.Get("getmessage-{uid}", GetMessage, auth: true);
        }

        /// <summary>Adds the rows of every table in the seed file (if there is one) to the store.</summary>
        static void LoadSeed(Store store, string path)
        {
            if (!File.Exists(path))
                return;
            foreach (var p in JObject.Parse(File.ReadAllText(path)).Properties())
                if (p.Value is JArray rows)
                    foreach (var row in rows.OfType<JObject>())
                        store.Add(p.Name, row);
        }

        static string Now()
        {
            return DateTime.Now.ToString(TimeFormat, CultureInfo.InvariantCulture);
        }

        static DateTime Time(JToken t)
        {
            return DateTime.ParseExact((string)t, TimeFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>One page (1-based) of rows, newest (highest ID) first, with the total.</summary>
        static List<JObject> Page(IEnumerable<JObject> rows, int page, out int total)
        {
            var all = rows.OrderByDescending(r => (int)r["ID"]).ToList();
            total = all.Count;
            return all.Skip((Math.Max(page, 1) - 1) * PageSize).Take(PageSize).ToList();
        }

        static JObject User(Call c, int uid)
        {
            return c.Store.FindById("users", uid) ?? new JObject();
        }

        #region class chat

        /// <summary>
        /// Form classid and content; stores the message of the session's user and answers it
        /// (ClassChatInfo). A user who is not in the class is refused (InsertFaild).
        /// </summary>
        static object AddClassChat(Call c)
        {
            int cid = c.Int("classid");
            string content = c.Str("content");
            JObject me = c.User;
            if (string.IsNullOrEmpty(content) || !InClass(c, cid, (int)me["ID"]))
                return Result.Fail(ErrorCode.InsertFaild);
            return c.Store.Add("classchats", new JObject
            {
                ["Uid"] = me["ID"],
                ["Content"] = content,
                ["ClassID"] = cid,
                ["CreateTime"] = Now(),
                ["RealName"] = me["RealName"],
                ["HeadPath"] = me["Headpath"]
            });
        }

        /// <summary>ClassChatInfos: total and one page of the class's messages, newest first.</summary>
        static object GetClassChat(Call c)
        {
            int cid = c.Int("cid");
            if (!InClass(c, cid, (int)c.User["ID"]))
                return new JObject { ["total"] = 0, ["error"] = ErrorCode.ServerNotFond, ["list"] = new JArray() };
            int total;
            var list = Page(c.Store.Table("classchats").Where(r => (int)r["ClassID"] == cid), c.Int("page"), out total);
            return new JObject { ["total"] = total, ["error"] = 0, ["list"] = JArray.FromObject(list) };
        }

        /// <summary>The class's messages created after time, oldest first (none for a non-member).</summary>
        static object GetDuringClassChat(Call c)
        {
            int cid = c.Int("cid");
            if (!InClass(c, cid, (int)c.User["ID"]))
                return new JArray();
            DateTime after = Time(c.Str("time"));
            return c.Store.Table("classchats")
                .Where(r => (int)r["ClassID"] == cid && Time(r["CreateTime"]) > after)
                .OrderBy(r => (int)r["ID"]);
        }

        /// <summary>
        /// Whether the user is a teacher (TeaID, TeaIDs) or a student (StuIDs) of the class, as the
        /// classes table of ClassRoutes keeps them.
        /// </summary>
        static bool InClass(Call c, int cid, int uid)
        {
            JObject cls = c.Store.FindById("classes", cid);
            if (cls == null)
                return false;
            string id = uid.ToString();
            return (int?)cls["TeaID"] == uid
                || ((string)cls["TeaIDs"] ?? "").Split(',').Contains(id)
                || ((string)cls["StuIDs"] ?? "").Split(',').Contains(id);
        }

        #endregion

        #region single chat

        /// <summary>
        /// Form otheruid and content; stores the session's user's message to that user and answers
        /// it (EachChatInfo). An unknown receiver or an empty message is refused (InsertFaild).
        /// </summary>
        static object AddEachChat(Call c)
        {
            JObject me = c.User;
            JObject other = c.Store.FindById("users", c.Int("otheruid"));
            string content = c.Str("content");
            if (other == null || string.IsNullOrEmpty(content))
                return Result.Fail(ErrorCode.InsertFaild);
            return c.Store.Add("eachchats", new JObject
            {
                ["Uid"] = me["ID"],
                ["OtherUid"] = other["ID"],
                ["Content"] = content,
                ["CreateTime"] = Now(),
                ["RealName"] = me["RealName"],
                ["HeadPath"] = me["Headpath"],
                ["OtherRealName"] = other["RealName"],
                ["OtherHeadPath"] = other["Headpath"]
            });
        }

        /// <summary>Messages between uid and other, both ways; only the session's own uid gets any.</summary>
        static IEnumerable<JObject> Between(Call c)
        {
            int uid = c.Int("uid"), other = c.Int("other");
            if (uid != (int)c.User["ID"])
                return new JObject[0];
            return c.Store.Table("eachchats").Where(r =>
                ((int)r["Uid"] == uid && (int)r["OtherUid"] == other) || ((int)r["Uid"] == other && (int)r["OtherUid"] == uid));
        }

        /// <summary>EachChatInfos: total and one page of the two users' messages, newest first.</summary>
        static object GetEachChat(Call c)
        {
            int total;
            var list = Page(Between(c), c.Int("page"), out total);
            return new JObject { ["total"] = total, ["list"] = JArray.FromObject(list) };
        }

        /// <summary>The two users' messages created after time, oldest first.</summary>
        static object GetDuringEachChat(Call c)
        {
            DateTime after = Time(c.Str("time"));
            return Between(c).Where(r => Time(r["CreateTime"]) > after).OrderBy(r => (int)r["ID"]);
        }

        #endregion

        #region comments

        /// <summary>
        /// Form json, a DynamicCommentInfo (Did, ParentId, Comment); stores the session's user's
        /// comment and answers it with its Cid. A reply tells the parent comment's author in a message.
        /// </summary>
        static object GiveDynamicComment(Call c)
        {
            var info = JObject.Parse(c.Str("json") ?? "{}");
            JObject me = c.User;
            string text = (string)info["Comment"];
            int parentId = (int?)info["ParentId"] ?? 0;
            JObject parent = parentId == 0 ? null : c.Store.FindById("dynamiccomments", parentId);
            if (string.IsNullOrEmpty(text) || (parentId != 0 && parent == null))
                return null;
            var row = c.Store.Add("dynamiccomments", new JObject
            {
                ["Did"] = (int?)info["Did"] ?? 0,
                ["Uid"] = me["ID"],
                ["ParentId"] = parentId,
                ["Comment"] = text,
                ["CreateTime"] = Now()
            });
            if (parent != null)
                Notify(c, (int)parent["Uid"], "评论回复", string.Format("{0}回复了您的评论: {1}", me["RealName"], text));
            return DynamicComment(c, row);
        }

        /// <summary>A stored dynamic comment as DynamicCommentInfo, with its author's data.</summary>
        static JObject DynamicComment(Call c, JObject row)
        {
            JObject u = User(c, (int)row["Uid"]);
            var info = (JObject)row.DeepClone();
            info["Cid"] = row["ID"];
            info["RealName"] = u["RealName"];
            info["Sex"] = u["Sex"];
            info["SchoolName"] = u["SchoolName"];
            info["HeadPath"] = u["Headpath"];
            return info;
        }

        /// <summary>CommentInfos: the comments of a design under parentId (0: the first level).</summary>
        static object DynamicPage(Call c, int did, int parentId)
        {
            int total;
            var list = Page(c.Store.Table("dynamiccomments").Where(r => (int)r["Did"] == did && (int)r["ParentId"] == parentId), c.Int("page"), out total);
            return new JObject { ["total"] = total, ["list"] = new JArray(list.Select(r => DynamicComment(c, r))) };
        }

        /// <summary>
        /// Form ParentId, ArtID and Content; stores the session's user's comment and answers
        /// {"item": ArticleCommentInfo}. A reply tells the parent comment's author in a message.
        /// </summary>
        static object GiveArticleComment(Call c)
        {
            JObject me = c.User;
            int parentId = c.Int("ParentId");
            string text = c.Str("Content");
            JObject parent = parentId == 0 ? null : c.Store.FindById("articlecomments", parentId);
            if (string.IsNullOrEmpty(text) || (parentId != 0 && parent == null))
                return null;
            var row = c.Store.Add("articlecomments", new JObject
            {
                ["ArtID"] = parent != null ? (int)parent["ArtID"] : c.Int("ArtID"),
                ["ParentId"] = parentId,
                ["Content"] = text,
                ["Uid"] = me["ID"],
                ["CommentTime"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString()
            });
            if (parent != null)
                Notify(c, (int)parent["Uid"], "评论回复", string.Format("{0}回复了您的评论: {1}", me["RealName"], text));
            return new JObject { ["item"] = ArticleComment(c, row) };
        }

        /// <summary>
        /// A stored article comment as ArticleCommentInfo: CID, author data, countgood, the number
        /// of replies, and isGood 1 when the session's user liked it, else 2.
        /// </summary>
        static JObject ArticleComment(Call c, JObject row)
        {
            int cid = (int)row["ID"];
            JObject u = User(c, (int)row["Uid"]);
            var goods = c.Store.Table("artcommentgoods").Where(g => (int)g["CID"] == cid).ToList();
            var info = (JObject)row.DeepClone();
            info["CID"] = cid;
            info["RealName"] = u["RealName"];
            info["HeadPath"] = u["Headpath"];
            info["SchoolName"] = u["SchoolName"];
            info["countgood"] = goods.Count;
            info["commentNumber"] = c.Store.Table("articlecomments").Count(r => (int)r["ParentId"] == cid);
            info["isGood"] = goods.Any(g => (int)g["Uid"] == (int)c.User["ID"]) ? 1 : 2;
            return info;
        }

        /// <summary>ArticleCommentInfos: an article's first-level comments, or the replies to cid.</summary>
        static object ArticlePage(Call c, int artId, int parentId)
        {
            int total;
            var rows = c.Store.Table("articlecomments").Where(r => parentId != 0
                ? (int)r["ParentId"] == parentId
                : (int)r["ArtID"] == artId && (int)r["ParentId"] == 0);
            var list = Page(rows, c.Int("page"), out total);
            return new JObject { ["total"] = total, ["data"] = new JArray(list.Select(r => ArticleComment(c, r))) };
        }

        /// <summary>Deletes the session's user's own comment and its replies; another's is refused.</summary>
        static object DeleteArticleComment(Call c)
        {
            JObject row = c.Store.FindById("articlecomments", c.Int("cid"));
            if (row == null || (int)row["Uid"] != (int)c.User["ID"])
                return Result.Fail(ErrorCode.UpdateFaild);
            int cid = (int)row["ID"];
            c.Store.Table("articlecomments").RemoveAll(r => (int)r["ID"] == cid || (int)r["ParentId"] == cid);
            c.Store.Table("artcommentgoods").RemoveAll(g => (int)g["CID"] == cid);
            return Result.Ok();
        }

        /// <summary>One like per user and comment; a second one is refused (DuplicationData).</summary>
        static object GiveArtCommentGood(Call c)
        {
            int cid = c.Int("cid");
            int uid = (int)c.User["ID"];
            if (c.Store.FindById("articlecomments", cid) == null)
                return Result.Fail(ErrorCode.ServerNotFond);
            var goods = c.Store.Table("artcommentgoods");
            if (goods.Any(g => (int)g["CID"] == cid && (int)g["Uid"] == uid))
                return Result.Fail(ErrorCode.DuplicationData);
            c.Store.Add("artcommentgoods", new JObject { ["CID"] = cid, ["Uid"] = uid });
            return Result.Ok();
        }

        #endregion

        #region messages

        /// <summary>Stores a message for a user (not for one's own action on one's own comment).</summary>
        static void Notify(Call c, int uid, string title, string message)
        {
            if (uid == (int)c.User["ID"])
                return;
            c.Store.Add("messages", new JObject
            {
                ["Uid"] = uid,
                ["Title"] = title,
                ["Message"] = message,
                ["CreateTime"] = Now(),
                ["IsRead"] = 0
            });
        }

        /// <summary>MessageInfo[]: the session's own user's messages (another user's are not given).</summary>
        static object GetMessage(Call c)
        {
            int uid = c.Int("uid");
            if (uid != (int)c.User["ID"])
                return new JArray();
            return c.Store.Table("messages").Where(m => (int)m["Uid"] == uid);
        }

        #endregion
    }
}
