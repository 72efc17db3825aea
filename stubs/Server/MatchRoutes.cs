// Part of the replacement for the platform's web server: the routes of the competition, production
// and major show and individualization screens. Seed rows are in seed-match.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PlatformServer
{
    /// <summary>
    /// Tables: matches (MatchInfo), matchblocks (MatchBlockInfo), the match's tasks (TaskInfo rows of
    /// tasks with a MatchID, as SendMatchTaskView makes them through createtask; their AssessInfos are
    /// the questions gettaskassessinfo answers),
    /// blockusers (Uid signed up for the competition), matchusers (Uid, TaskID: entered a task),
    /// matchscores (MatchRankInfo), articleblocks (ArticleBlockInfo), matcharticles
    /// (MatchArticleInfo plus Province; CommentNumber counted from articlecomments), articlegoods (ArtID, Uid), follows (Uid follows FollowUid),
    /// designs (ProducItemInfo; Comment counted from dynamiccomments), designgoods (Did, Uid), indichapters (IndiviChapterInfo plus Cid),
    /// indilores (IndiviLoreInfo); the courses are indicourses of seed.json. Pages hold 10 rows, from 1.
    /// </summary>
    public static class MatchRoutes
    {
        const int PageSize = 10;

        public static void Add(Server s)
        {
            string seed = Path.Combine(AppContext.BaseDirectory, "seed-match.json");
            if (File.Exists(seed))
                foreach (var p in JObject.Parse(File.ReadAllText(seed)).Properties())
                    if (p.Value is JArray arr)
                        s.Store.Table(p.Name).AddRange(arr.OfType<JObject>());

            s.Get("getmatchinfo", c => c.Store.Table("matches"), auth: true);
            s.Get("getmatchtaskid/{matchid}", c => c.Store.Table("tasks").Where(t => (int?)t["MatchID"] == c.Int("matchid")), auth: true);
            s.Get("showmatchrank/{matchid}/{taskid}", MatchRank, auth: true);
            s.Get("checkusermatchtask/{uid}/{taskid}", c => Result.Ok(Entered(c, c.Int("uid"), c.Int("taskid")) ? "true" : "false"), auth: true);
            s.Get("lorelib/getblockuser/{uid}", c => c.Store.Table("blockusers").Any(b => (int)b["Uid"] == c.Int("uid")) ? Result.Ok() : Result.Fail(ErrorCode.ServerNotFond), auth: true);
            s.Get("addusermatchtask/{uid}/{taskid}", AddUserMatchTask, auth: true);
            s.Post("setmatchtaskresult", SetMatchTaskResult, auth: true);
            s.Get("getblock/{matchid}", c => c.Store.Table("matchblocks").Where(b => (int)b["MatchID"] == c.Int("matchid")), auth: true);
            s.Get("getmatchblock", c => c.Store.Table("articleblocks"), auth: true);
            s.Get("getmatcharticle/{uid}/{type}/{blockid}/{province}/{page}", MatchArticles, auth: true);
            s.Get("lorelib/givegoods/{artid}", GiveArticleGood, auth: true);
            s.Get("lorelib/fansattention/{uid}/{other}", Follow, auth: true);
            s.Get("getmatchdesign/{type}/{uid}/{orderby}/{page}", MatchDesigns, auth: true);
            s.Get("getfollowdesign/{uid}/{page}", c => DesignPage(c, Following(c, c.Int("uid")).Contains, false), auth: true);
            s.Post("givegood", GiveDesignGood, auth: true);
            s.Post("uploadpics", UploadPics, auth: true);
            s.Get("resource/getcourses", c => c.Store.Table("indicourses").Where(r => (int)r["Sid"] == (int)c.User["Sid"]), auth: true);
            s.Get("resource/getchapter/{cid}", c => c.Store.Table("indichapters").Where(r => (int)r["Cid"] == c.Int("cid")), auth: true);
            s.Get("resource/getlore/{zid}", c => c.Store.Table("indilores").Where(r => (int)r["Zid"] == c.Int("zid")), auth: true);
        }

        static JObject MatchTask(Call c, int taskid)
        {
            return c.Store.Table("tasks").FirstOrDefault(t => (int?)t["TaskID"] == taskid && (int?)t["MatchID"] > 0);
        }

        static bool Entered(Call c, int uid, int taskid)
        {
            return c.Store.Table("matchusers").Any(m => (int)m["Uid"] == uid && (int)m["TaskID"] == taskid);
        }

        /// <summary>The task's scores, best first; equal scores by the shorter time.</summary>
        static object MatchRank(Call c)
        {
            return c.Store.Table("matchscores")
                .Where(r => (int)r["MatchID"] == c.Int("matchid") && (int)r["TaskID"] == c.Int("taskid"))
                .OrderByDescending(r => (int)r["Score"]).ThenBy(r => (int)r["UseTime"]);
        }

        /// <summary>Enters the user into a match task; DuplicationData when already in, ServerNotFond for no such task.</summary>
        static object AddUserMatchTask(Call c)
        {
            int uid = c.Int("uid"), taskid = c.Int("taskid");
            if (MatchTask(c, taskid) == null)
                return Result.Fail(ErrorCode.ServerNotFond);
            if (Entered(c, uid, taskid))
                return Result.Fail(ErrorCode.DuplicationData);
            c.Store.Add("matchusers", new JObject { ["Uid"] = uid, ["TaskID"] = taskid });
            return Result.Ok();
        }

        /// <summary>
        /// Form json: MatchScoreInfo (TaskID, Uid, Score, UseTime). Kept as the user's one score of
        /// that task (rounded to whole points); a second one is refused with DuplicationData.
        /// </summary>
        static object SetMatchTaskResult(Call c)
        {
            var info = JObject.Parse(c.Str("json") ?? "{}");
            int taskid = (int?)info["TaskID"] ?? 0, uid = (int?)info["Uid"] ?? 0;
            JObject task = MatchTask(c, taskid);
            JObject user = c.Store.FindById("users", uid);
            if (task == null || user == null)
                return Result.Fail(ErrorCode.ServerNotFond);
            if (c.Store.Table("matchscores").Any(r => (int)r["TaskID"] == taskid && (int)r["Uid"] == uid))
                return Result.Fail(ErrorCode.DuplicationData);
            c.Store.Add("matchscores", new JObject
            {
                ["MatchID"] = task["MatchID"],
                ["TaskID"] = taskid,
                ["Uid"] = uid,
                ["Score"] = (int)Math.Round((double?)info["Score"] ?? 0),
                ["UseTime"] = (int?)info["UseTime"] ?? 0,
                ["Sid"] = user["Sid"]
            });
            return Result.Ok();
        }

        static HashSet<int> Following(Call c, int uid)
        {
            return new HashSet<int>(c.Store.Table("follows").Where(f => (int)f["Uid"] == uid).Select(f => (int)f["FollowUid"]));
        }

        /// <summary>
        /// Articles of a block (0: all) and province: type "new" newest first, "hot" most liked
        /// first, "my" the user's own, "mycare" those of the authors the user follows (both newest
        /// first). isgood is 1 when the user liked the article, else 2; isfans 1 when the user
        /// follows its author.
        /// </summary>
        static object MatchArticles(Call c)
        {
            int uid = c.Int("uid"), block = c.Int("blockid"), province = c.Int("province"), page = Math.Max(1, c.Int("page"));
            string type = c.Str("type");
            var follows = Following(c, uid);
            var rows = c.Store.Table("matcharticles").Where(a => (int)a["Province"] == province && (block == 0 || (string)a["BlockID"] == block.ToString()));
            if (type == "my")
                rows = rows.Where(a => (int)a["Uid"] == uid);
            else if (type == "mycare")
                rows = rows.Where(a => follows.Contains((int)a["Uid"]));
            rows = type == "hot" ? rows.OrderByDescending(a => (int)a["GoodNumber"]) : rows.OrderByDescending(a => (string)a["ApplyTime"]);
            var all = rows.ToList();
            var list = all.Skip((page - 1) * PageSize).Take(PageSize).Select(a =>
            {
                var row = (JObject)a.DeepClone();
                row["isgood"] = c.Store.Table("articlegoods").Any(g => (int)g["ArtID"] == (int)a["ArtID"] && (int)g["Uid"] == uid) ? 1 : 2;
                row["isfans"] = follows.Contains((int)a["Uid"]) ? 1 : 0;
                row["CommentNumber"] = c.Store.Table("articlecomments").Count(r => (int)r["ArtID"] == (int)a["ArtID"]);
                return row;
            });
            return new JObject { ["total"] = all.Count, ["list"] = new JArray(list) };
        }

        /// <summary>The session user likes an article once; a second like is refused with DuplicationData.</summary>
        static object GiveArticleGood(Call c)
        {
            int artid = c.Int("artid"), uid = (int)c.User["ID"];
            JObject art = c.Store.Table("matcharticles").FirstOrDefault(a => (int)a["ArtID"] == artid);
            if (art == null)
                return Result.Fail(ErrorCode.ServerNotFond);
            if (c.Store.Table("articlegoods").Any(g => (int)g["ArtID"] == artid && (int)g["Uid"] == uid))
                return Result.Fail(ErrorCode.DuplicationData);
            c.Store.Add("articlegoods", new JObject { ["ArtID"] = artid, ["Uid"] = uid });
            art["GoodNumber"] = (int)art["GoodNumber"] + 1;
            return Result.Ok(art["GoodNumber"].ToString());
        }

        /// <summary>User uid follows other, or stops following when already following; json "1" or "0" after.</summary>
        static object Follow(Call c)
        {
            int uid = c.Int("uid"), other = c.Int("other");
            if (uid != (int)c.User["ID"] || c.Store.FindById("users", other) == null || uid == other)
                return Result.Fail(ErrorCode.UpdateFaild);
            var follows = c.Store.Table("follows");
            JObject row = follows.FirstOrDefault(f => (int)f["Uid"] == uid && (int)f["FollowUid"] == other);
            if (row != null)
            {
                follows.Remove(row);
                return Result.Ok("0");
            }
            c.Store.Add("follows", new JObject { ["Uid"] = uid, ["FollowUid"] = other });
            return Result.Ok("1");
        }

        /// <summary>Designs: type 1 everyone's, 2 the user's own; orderby 1 newest first, 2 most liked first.</summary>
        static object MatchDesigns(Call c)
        {
            int uid = c.Int("uid");
            Func<int, bool> author = c.Int("type") == 2 ? (Func<int, bool>)(a => a == uid) : (a => true);
            return DesignPage(c, author, c.Int("orderby") == 2);
        }

        /// <summary>A page of designs by the authors chosen, for the user in the route (uid): isgood 1 when liked, else 2; isfans 1 when followed.</summary>
        static object DesignPage(Call c, Func<int, bool> author, bool hot)
        {
            int uid = c.Int("uid"), page = Math.Max(1, c.Int("page"));
            var follows = Following(c, uid);
            var rows = c.Store.Table("designs").Where(d => author((int)d["Uid"]));
            rows = hot ? rows.OrderByDescending(d => (int)d["Good"]) : rows.OrderByDescending(d => (string)d["CreateTime"]);
            var all = rows.ToList();
            var list = all.Skip((page - 1) * PageSize).Take(PageSize).Select(d =>
            {
                var row = (JObject)d.DeepClone();
                row["isgood"] = c.Store.Table("designgoods").Any(g => (int)g["Did"] == (int)d["ID"] && (int)g["Uid"] == uid) ? 1 : 2;
                row["isfans"] = follows.Contains((int)d["Uid"]) ? 1 : 0;
                row["Comment"] = c.Store.Table("dynamiccomments").Count(r => (int)r["Did"] == (int)d["ID"]);
                return row;
            });
            return new JObject { ["total"] = all.Count, ["list"] = new JArray(list) };
        }

        /// <summary>
        /// A post of the production show, multipart Uid (the session's user), Content and its pictures
        /// ("file" parts), kept as upload/ico/MD5.ext where the cards load them: a new designs row.
        /// The answer's json lists the pictures' ID and Url.
        /// </summary>
        static object UploadPics(Call c)
        {
            var parts = ScanRoutes.Multipart(c);
            Func<string, string> text = k => parts.Where(p => p.Name == k).Select(p => System.Text.Encoding.UTF8.GetString(p.Data)).FirstOrDefault();
            JObject user = c.User;
            if (text("Uid") != user["ID"].ToString())
                return Result.Fail(ErrorCode.InsertFaild);
            var files = new JArray(parts.Where(p => p.FileName != null).Select((p, i) => new JObject
            {
                ["ID"] = i + 1,
                ["Name"] = p.FileName,
                ["Type"] = Path.GetExtension(p.FileName),
                ["MD5"] = ScanRoutes.Keep(c, p.Data, Path.GetExtension(p.FileName), "upload/ico")
            }));
            c.Store.Add("designs", new JObject
            {
                ["Uid"] = user["ID"],
                ["Sex"] = (int?)user["Sex"] == 1,
                ["Content"] = text("Content"),
                ["CreateTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                ["Good"] = 0,
                ["Share"] = 0,
                ["RealName"] = user["RealName"],
                ["SchoolName"] = user["SchoolName"],
                ["HeadPath"] = user["Headpath"],
                ["Files"] = files
            });
            return new JObject { ["error"] = "0", ["json"] = new JArray(files.Select(f => new JObject { ["ID"] = f["ID"], ["Url"] = "upload/ico/" + f["MD5"] + f["Type"] })) };
        }

        /// <summary>Form json: DynamicInfo (Did, GoodUid, Type "good"). A user likes a design once.</summary>
        static object GiveDesignGood(Call c)
        {
            var info = JObject.Parse(c.Str("json") ?? "{}");
            int did = (int?)info["Did"] ?? 0, uid = (int?)info["GoodUid"] ?? 0;
            JObject design = c.Store.FindById("designs", did);
            if (design == null || uid != (int)c.User["ID"])
                return Result.Fail(ErrorCode.ServerNotFond);
            if (c.Store.Table("designgoods").Any(g => (int)g["Did"] == did && (int)g["Uid"] == uid))
                return Result.Fail(ErrorCode.DuplicationData);
            c.Store.Add("designgoods", new JObject { ["Did"] = did, ["Uid"] = uid });
            design["Good"] = (int)design["Good"] + 1;
            return Result.Ok(design["Good"].ToString());
        }
    }
}
