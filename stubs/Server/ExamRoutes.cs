// Part of the replacement for the platform's web server: the routes of examinations, the question
// bank, article and art examination questions, assessment scores and exam ranks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PlatformServer
{
    public static class ExamRoutes
    {
        public static void Add(Server s)
        {
            LoadSeed(s.Store, Path.Combine(AppContext.BaseDirectory, "seed-exams.json"));
            s.Get("getassessinfoscopy", BankTopics, auth: true);
            s.Post("getassessinfosbyidscopy", AssessesByIds, auth: true);
            s.Get("getassesscopy-{tid}", c => c.Store.Table("assesses").Where(a => (int)a["Tid"] == c.Int("tid") && (int)a["CourseID"] == 0).Select(Assess), auth: true);
            s.Get("lorelib/getarticleassess/{art}/{mode}", ArticleAssesses, auth: true);
            s.Get("exam/getassess/{tid}/{course}/{mode}/{type}", CourseAssesses, auth: true);
            s.Get("gettaskassessinfo-{taskid}", TaskTopics, auth: true);
            s.Post("settesttaskdata", SetTestTaskData, auth: true);
            s.Post("settesttasktimescore", SetTestTaskTimeScore, auth: true);
            s.Get("gettesttasktimescore-{taskid}", TestTaskTimeScores, auth: true);
            s.Get("gettesttaskrank-{taskid}", TestTaskRank, auth: true);
            s.Get("gettesttaskoption/{taskid}/{uid}", TestTaskOptions, auth: true);
            s.Post("settestmoreassess", c => KeepAnswers(c, "testassessanswers"), auth: true);
            s.Post("setmoreassess", c => KeepAnswers(c, "assessanswers"), auth: true);
            s.Post("addtaskdata", AddTaskData, auth: true);
            s.Get("getreviewdata/{taskid}/{uid}/{tid}", ReviewData, auth: true);
            s.Get("taskbook/taskdata/{taskid}", c => ArticleTaskDetails(c, true), auth: true);
            s.Get("taskbook/stutaskdata/{taskid}", c => ArticleTaskDetails(c, false), auth: true);
            s.Get("taskbook/gettasklore/{taskid}", ArticleTaskLores, auth: true);
            s.Get("taskbook/gettaskstudent/{taskid}/{uid}/{cid}", ArticleTaskStudents, auth: true);
            s.Get("taskbook/getcontentcount/{taskid}", ArticleContentCounts, auth: true);
            s.Get("taskbook/gettempuserdata/{taskid}/{cid}", c => ArticleRecords(c).Where(r => c.Int("cid") == 0 || (int)r["Cid"] == c.Int("cid"))
                .Select(r => new JObject { ["Uid"] = r["Uid"], ["Cid"] = r["Cid"], ["LoreID"] = r["LoreID"], ["Kind"] = r["Kind"], ["UseTime"] = r["UseTime"] }), auth: true);
            s.Get("taskbook/getuseravgcrate/{taskid}/{uid}/{cid}", c => ArticleRecords(c).Where(r => (c.Int("uid") == 0 || (int)r["Uid"] == c.Int("uid")) && (c.Int("cid") == 0 || (int)r["Cid"] == c.Int("cid")))
                .GroupBy(r => (int)r["Uid"]).Select(g => new JObject { ["UID"] = g.Key, ["CRNUM"] = g.Sum(r => (int)r["Right"]), ["ASSNUM"] = g.Sum(r => (int)r["Total"]) }), auth: true);
            s.Get("taskbook/getloreavgcrate/{taskid}/{cid}/{uid}", c => ArticleRecords(c).Where(r => (c.Int("uid") == 0 || (int)r["Uid"] == c.Int("uid")) && (c.Int("cid") == 0 || (int)r["Cid"] == c.Int("cid")))
                .GroupBy(r => (int)r["LoreID"]).Select(g => new JObject { ["LOREID"] = g.Key, ["CRNUM"] = g.Sum(r => (int)r["Right"]), ["ASSNUM"] = g.Sum(r => (int)r["Total"]) }), auth: true);
            s.Post("taskbook/setusertaskassessdata", SetArticleAssessData, auth: true);
        }

        /// <summary>Adds each array of the seed file to the table of that name.</summary>
        static void LoadSeed(Store store, string path)
        {
            if (!File.Exists(path))
                return;
            foreach (var p in JObject.Parse(File.ReadAllText(path)).Properties())
                if (p.Value is JArray arr)
                    store.Table(p.Name).AddRange(arr.OfType<JObject>());
        }

        /// <summary>The bank as TopicInfo[]: each question's id, type and lore point (teachers' own questions left out).</summary>
        static object BankTopics(Call c)
        {
            return c.Store.Table("assesses").Where(a => (int)a["CourseID"] == 0).Select(a => new JObject
            {
                ["AssessID"] = a["ID"],
                ["TypeID"] = a["TypeID"],
                ["LoreID"] = a["Tid"],
                ["Score"] = 0
            });
        }

        /// <summary>A question as the app's AssessInfo, with its right options as RightAnswer.</summary>
        static JObject Assess(JObject a)
        {
            var options = (JArray)a["Array"];
            return new JObject
            {
                ["ID"] = a["ID"],
                ["Tid"] = a["Tid"],
                ["Subject"] = a["Subject"],
                ["Type"] = a["Type"],
                ["CreateTime"] = a["CreateTime"],
                ["Array"] = options.DeepClone(),
                ["RightAnswer"] = new JArray(options.Where(o => (int)o["Answer"] != 0).Select(o => o.DeepClone()))
            };
        }

        /// <summary>Form json: an int[] of question ids; answers those questions in that order.</summary>
        static object AssessesByIds(Call c)
        {
            var ids = JsonConvert.DeserializeObject<int[]>(c.Str("json") ?? "[]") ?? new int[0];
            return ids.Select(id => c.Store.FindById("assesses", id)).Where(a => a != null).Select(Assess);
        }

        /// <summary>The questions an article (by lore point) asks in the given mode.</summary>
        static object ArticleAssesses(Call c)
        {
            return c.Store.Table("articleassesses")
                .Where(r => (int)r["ArtID"] == c.Int("art") && (int)r["Mode"] == c.Int("mode"))
                .Select(r => c.Store.FindById("assesses", (int)r["AssessID"]))
                .Where(a => a != null).Select(Assess);
        }

        /// <summary>
        /// ArtExamAssess[] of a course: mode info/company the bank's questions whose lore point
        /// lies under course id1 = course; mode dir/mine the teacher's own questions of the
        /// individualized course.
        /// </summary>
        static object CourseAssesses(Call c)
        {
            int course = c.Int("course");
            IEnumerable<JObject> rows;
            if (c.Str("type") == "mine")
            {
                rows = c.Store.Table("assesses").Where(a => (int)a["CourseID"] == course && (int)a["Uid"] == c.Int("tid"));
            }
            else
            {
                var lores = new HashSet<int>(c.Store.Table("layers").Where(l => (int)l["id1"] == course).Select(l => (int)l["id3"]));
                rows = c.Store.Table("assesses").Where(a => (int)a["CourseID"] == 0 && lores.Contains((int)a["Tid"]));
            }
            return rows.Select(a => new JObject
            {
                ["AssessID"] = a["ID"],
                ["LoreID"] = a["Tid"],
                ["Dir"] = a["Dir"],
                ["Type"] = a["TypeID"],
                ["Difficulty"] = a["Difficulty"]
            });
        }

        /// <summary>The task with that TaskID (kept by the task routes), or null.</summary>
        static JObject Task(Call c, int taskId)
        {
            return c.Store.Table("tasks").FirstOrDefault(t => (int?)t["TaskID"] == taskId);
        }

        /// <summary>TopicInfo[] of an examination task: its questions with their scores.</summary>
        static object TaskTopics(Call c)
        {
            JObject task = Task(c, c.Int("taskid"));
            return task?["AssessInfos"] ?? new JArray();
        }

        /// <summary>
        /// Form json: TestAssessCommitData (Uid, TaskID, UseTime, TotalScore, assess). Keeps it as
        /// the user's result of the task, replacing an earlier one. Refused (DataError) when the
        /// json is empty or names no task or another user.
        /// </summary>
        static object SetTestTaskData(Call c)
        {
            JObject data = ParseObject(c.Str("json"));
            if (data == null || Task(c, (int?)data["TaskID"] ?? 0) == null || (int?)data["Uid"] != (int)c.User["ID"])
                return Result.Fail(ErrorCode.InsertFaild);
            KeepResult(c, (int)data["TaskID"], (int)data["Uid"], (long)data["UseTime"], (float)data["TotalScore"], data["assess"] as JArray);
            return Result.Ok();
        }

        /// <summary>Form json: ExaminationTimeInfo (TaskID, Uid, UseTime, TotalScore); kept as the user's result.</summary>
        static object SetTestTaskTimeScore(Call c)
        {
            JObject data = ParseObject(c.Str("json"));
            if (data == null || Task(c, (int?)data["TaskID"] ?? 0) == null || (int?)data["Uid"] != (int)c.User["ID"])
                return Result.Fail(ErrorCode.InsertFaild);
            KeepResult(c, (int)data["TaskID"], (int)data["Uid"], (long)data["UseTime"], (float)data["TotalScore"], null);
            return Result.Ok();
        }

        static void KeepResult(Call c, int taskId, int uid, long useTime, float score, JArray assess)
        {
            var table = c.Store.Table("testresults");
            JObject row = table.FirstOrDefault(r => (int)r["TaskID"] == taskId && (int)r["Uid"] == uid);
            if (row == null)
                row = c.Store.Add("testresults", new JObject { ["TaskID"] = taskId, ["Uid"] = uid, ["assess"] = new JArray() });
            row["UseTime"] = useTime;
            row["TotalScore"] = score;
            if (assess != null)
                row["assess"] = assess;
        }

        static IEnumerable<JObject> Results(Call c)
        {
            int taskId = c.Int("taskid");
            return c.Store.Table("testresults").Where(r => (int)r["TaskID"] == taskId);
        }

        /// <summary>ExaminationTimeInfo[] of a task: each user's use time and total score.</summary>
        static object TestTaskTimeScores(Call c)
        {
            return Results(c).Select(r => new JObject
            {
                ["TaskID"] = r["TaskID"],
                ["Uid"] = r["Uid"],
                ["UseTime"] = r["UseTime"],
                ["TotalScore"] = r["TotalScore"]
            });
        }

        /// <summary>RankInfo[] of a task, highest score first, then the shorter use time.</summary>
        static object TestTaskRank(Call c)
        {
            JObject task = Task(c, c.Int("taskid"));
            return Results(c)
                .OrderByDescending(r => (float)r["TotalScore"]).ThenBy(r => (long)r["UseTime"])
                .Select(r =>
                {
                    JObject user = c.Store.FindById("users", (int)r["Uid"]);
                    JObject cls = StudentClass(c, (int)r["Uid"], (int)r["TaskID"], (int?)task?["Tid"] ?? 0);
                    return new JObject
                    {
                        ["TaskID"] = r["TaskID"],
                        ["Uid"] = r["Uid"],
                        ["RealName"] = user?["RealName"],
                        ["TotalScore"] = r["TotalScore"],
                        ["UseTime"] = r["UseTime"],
                        ["Cid"] = cls?["ID"] ?? 0,
                        ["ClassName"] = cls?["ClassName"] ?? ""
                    };
                });
        }

        /// <summary>
        /// The class (table classes) through which the student received the task (table usertasks
        /// of TaskRoutes), else a class of the task's teacher tid that the student is in, or null.
        /// </summary>
        static JObject StudentClass(Call c, int uid, int taskId, int tid)
        {
            JObject sent = c.Store.Table("usertasks").FirstOrDefault(u => (int)u["Uid"] == uid && (int)u["TaskID"] == taskId);
            if (sent != null && c.Store.FindById("classes", (int)sent["Cid"]) != null)
                return c.Store.FindById("classes", (int)sent["Cid"]);
            Func<JToken, string[]> ids = t => ((string)t ?? "").Split(',');
            return c.Store.Table("classes").FirstOrDefault(k =>
                ids(k["StuIDs"]).Contains(uid.ToString()) && ids(k["TeaIDs"]).Contains(tid.ToString()));
        }

        /// <summary>PersonalAnswerInfo[]: one row per option the user chose in the task.</summary>
        static object TestTaskOptions(Call c)
        {
            int uid = c.Int("uid");
            JObject row = Results(c).FirstOrDefault(r => (int)r["Uid"] == uid);
            var answers = new JArray();
            if (row == null)
                return answers;
            foreach (JObject a in row["assess"])
                foreach (var n in (JArray)a["Numbers"] ?? new JArray())
                    answers.Add(new JObject
                    {
                        ["Uid"] = uid,
                        ["TaskID"] = row["TaskID"],
                        ["LorePointID"] = a["LorePointID"],
                        ["AssessID"] = a["AssessID"],
                        ["Number"] = n
                    });
            return answers;
        }

        /// <summary>Form json: AssessData[] (AssessID, Numbers) of the session's user, kept in table.</summary>
        static object KeepAnswers(Call c, string table)
        {
            JArray answers = ParseArray(c.Str("json"));
            if (answers == null)
                return Result.Fail(ErrorCode.InsertFaild);
            foreach (JObject a in answers)
                c.Store.Add(table, new JObject { ["Uid"] = c.User["ID"], ["AssessID"] = a["AssessID"], ["Numbers"] = a["Numbers"] });
            return Result.Ok();
        }

        /// <summary>
        /// Form uid, taskid, loreid, stid, score, json (the answers): the user's score of a part
        /// (source type stid, 7 the assessment) of a lore point in a task, kept in the task routes'
        /// table sourcescores (which getsourcescore reads), replacing an earlier one, with the
        /// answers. Refused when uid is not the session's user or the task was not sent to them.
        /// </summary>
        static object AddTaskData(Call c)
        {
            int uid = c.Int("uid"), taskId = c.Int("taskid");
            if (uid != (int)c.User["ID"] || !c.Store.Table("usertasks").Any(r => (int)r["Uid"] == uid && (int)r["TaskID"] == taskId))
                return Result.Fail(ErrorCode.InsertFaild);
            JObject row = c.Store.Table("sourcescores").FirstOrDefault(r => (int)r["Uid"] == uid && (int)r["TaskID"] == taskId
                && (int)r["LorePointID"] == c.Int("loreid") && (int)r["SourceTypeID"] == c.Int("stid"));
            if (row == null)
                row = c.Store.Add("sourcescores", new JObject { ["Uid"] = uid, ["TaskID"] = taskId, ["LorePointID"] = c.Int("loreid"), ["SourceTypeID"] = c.Int("stid") });
            float score;
            float.TryParse(c.Str("score"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out score);
            row["Score"] = score;
            row["Answers"] = ParseArray(c.Str("json")) ?? new JArray();
            return Result.Ok();
        }

        /// <summary>The answers (AssessData[]) a user gave on a lore point's assessment (part 7) in a task.</summary>
        static object ReviewData(Call c)
        {
            JObject row = c.Store.Table("sourcescores").FirstOrDefault(r => (int)r["TaskID"] == c.Int("taskid")
                && (int)r["Uid"] == c.Int("uid") && (int)r["LorePointID"] == c.Int("tid") && (int)r["SourceTypeID"] == 7);
            return row?["Answers"] ?? new JArray();
        }

        /// <summary>The articles (lorearticles of the library routes) of an article task, in the order of its ArtIDs, as ArticleInfo.</summary>
        static List<JObject> TaskArticles(Call c, JObject task)
        {
            var ids = task?["ArtIDs"] as JArray ?? new JArray();
            return ids.Select(id => c.Store.Table("lorearticles").FirstOrDefault(a => (int)a["ArtID"] == (int)id)).Where(a => a != null)
                .Select(a => new JObject
                {
                    ["ArtID"] = a["ArtID"],
                    ["AgoArtID"] = a["ArtID"],
                    ["TaskID"] = task["TaskID"],
                    ["LoreID"] = a["LoreID"],
                    ["Dir"] = a["Dir"] ?? "",
                    ["Mode"] = a["Mode"],
                    ["Title"] = a["Title"]
                }).ToList();
        }

        /// <summary>The students an article task was sent to (usertasks), one row per student and class.</summary>
        static IEnumerable<JObject> Receivers(Call c, int taskId)
        {
            return c.Store.Table("usertasks").Where(r => (int)r["TaskID"] == taskId);
        }

        /// <summary>The records (articletaskdata) of the task in the path.</summary>
        static IEnumerable<JObject> ArticleRecords(Call c)
        {
            int taskId = c.Int("taskid");
            return c.Store.Table("articletaskdata").Where(r => (int)r["TaskID"] == taskId);
        }

        /// <summary>
        /// TeacherTaskDetailsInfo of an article task: the task, the classes it was sent to, its
        /// articles and, for the teacher, the share of the receivers' contents done as "NN%".
        /// </summary>
        static object ArticleTaskDetails(Call c, bool teacher)
        {
            JObject task = Task(c, c.Int("taskid"));
            if (task == null)
                return new JObject();
            var sent = Receivers(c, (int)task["TaskID"]).ToList();
            var classes = sent.Select(r => (int)r["Cid"]).Distinct().Select(id => c.Store.FindById("classes", id)).Where(k => k != null)
                .Select(k => new JObject { ["Cid"] = k["ID"], ["ClassName"] = k["ClassName"] });
            var info = (JObject)task.DeepClone();
            info["TaskTypeName"] = c.Store.Table("tasktypes").FirstOrDefault(t => (int)t["id"] == (int)task["TaskType"])?["name"] ?? "";
            var articles = TaskArticles(c, task);
            int contents = sent.Count * articles.Count;
            int done = c.Store.Table("articletaskdata").Count(r => (int)r["TaskID"] == (int)task["TaskID"]);
            return new JObject
            {
                ["data"] = info,
                ["class"] = new JArray(classes),
                ["article"] = new JArray(articles),
                ["taskfinishcrate"] = teacher ? (contents == 0 ? 0 : done * 100 / contents) + "%" : ""
            };
        }

        /// <summary>ArticleTaskInfo[]: the lore points of an article task with their names (layers).</summary>
        static object ArticleTaskLores(Call c)
        {
            JObject task = Task(c, c.Int("taskid"));
            var ids = (task?["LorePointIDs"] as JArray ?? new JArray()).Select(t => (int)t);
            return ids.Select(id => new JObject
            {
                ["LorePointID"] = id,
                ["Name"] = c.Store.Table("layers").FirstOrDefault(l => (int)l["id3"] == id)?["name3"] ?? ""
            });
        }

        /// <summary>
        /// TaskStuInfo[] of an article task (filtered by uid and cid unless 0): each receiver's
        /// score out of 100 (the mean of their article scores over the task's articles) and use time.
        /// </summary>
        static object ArticleTaskStudents(Call c)
        {
            int taskId = c.Int("taskid");
            int articles = TaskArticles(c, Task(c, taskId)).Count;
            return Receivers(c, taskId).Where(r => (c.Int("uid") == 0 || (int)r["Uid"] == c.Int("uid")) && (c.Int("cid") == 0 || (int)r["Cid"] == c.Int("cid")))
                .Select(r =>
                {
                    var mine = ArticleRecords(c).Where(d => (int)d["Uid"] == (int)r["Uid"]).ToList();
                    return new JObject
                    {
                        ["Uid"] = r["Uid"],
                        ["Cid"] = r["Cid"],
                        ["ClassName"] = c.Store.FindById("classes", (int)r["Cid"])?["ClassName"] ?? "",
                        ["RealName"] = c.Store.FindById("users", (int)r["Uid"])?["RealName"] ?? "",
                        ["Score"] = articles == 0 ? 0f : mine.Sum(d => (float)d["Score"]) / articles,
                        ["UseTime"] = mine.Sum(d => (float)d["UseTime"])
                    };
                });
        }

        /// <summary>ContentCountInfo[]: per lore point of an article task, the number of its articles to do.</summary>
        static object ArticleContentCounts(Call c)
        {
            return TaskArticles(c, Task(c, c.Int("taskid"))).GroupBy(a => (int)a["LoreID"])
                .Select(g => new JObject { ["LoreID"] = g.Key, ["Total"] = g.Count() });
        }

        /// <summary>
        /// Form json: ArticleScoreInfo (taskid, artid, mode, kind, usetime, ass: assessid, answer
        /// with a "1" per picked option in option order). Scores the answers against the bank's
        /// right options (right / all × 100) and keeps the record of the session's user and that
        /// article, replacing an earlier one. Refused when the task was not sent to the user or
        /// does not hold the article.
        /// </summary>
        static object SetArticleAssessData(Call c)
        {
            JObject info = ParseObject(c.Str("json"));
            int uid = (int)c.User["ID"];
            JObject task = info == null ? null : Task(c, (int?)info["taskid"] ?? 0);
            JObject sent = task == null ? null : Receivers(c, (int)task["TaskID"]).FirstOrDefault(r => (int)r["Uid"] == uid);
            JObject article = sent == null ? null : TaskArticles(c, task).FirstOrDefault(a => (int)a["ArtID"] == (int?)info["artid"]);
            if (article == null)
                return Result.Fail(ErrorCode.InsertFaild);
            var answers = info["ass"] as JArray ?? new JArray();
            int right = answers.Count(a =>
            {
                JObject q = c.Store.FindById("assesses", (int?)a["assessid"] ?? 0);
                return q != null && string.Concat(q["Array"].Select(o => (int)o["Answer"] != 0 ? "1" : "0")) == (string)a["answer"];
            });
            var table = c.Store.Table("articletaskdata");
            table.RemoveAll(r => (int)r["Uid"] == uid && (int)r["TaskID"] == (int)task["TaskID"] && (int)r["ArtID"] == (int)article["ArtID"] && (string)r["Kind"] == (string)info["kind"]);
            c.Store.Add("articletaskdata", new JObject
            {
                ["Uid"] = uid,
                ["Cid"] = sent["Cid"],
                ["TaskID"] = task["TaskID"],
                ["ArtID"] = article["ArtID"],
                ["LoreID"] = article["LoreID"],
                ["Kind"] = info["kind"],
                ["UseTime"] = (float?)info["usetime"] ?? 0f,
                ["Right"] = right,
                ["Total"] = answers.Count,
                ["Score"] = answers.Count == 0 ? 0f : right * 100f / answers.Count,
                ["Answers"] = answers
            });
            return Result.Ok();
        }

        static JObject ParseObject(string json)
        {
            try { return string.IsNullOrEmpty(json) ? null : JObject.Parse(json); }
            catch (JsonException) { return null; }
        }

        static JArray ParseArray(string json)
        {
            try { return string.IsNullOrEmpty(json) ? null : JArray.Parse(json); }
            catch (JsonException) { return null; }
        }
    }
}
