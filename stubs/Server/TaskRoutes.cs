// Part of the replacement for the platform's web server: the routes of teaching tasks:
// task types and source weights, making, changing, deleting and sending a task, the teacher's and
// the student's task lists, the class task lists, the student's progress and the task rank.
// Tables: tasks (TaskInfo rows, ID = TaskID), usertasks (Uid, Cid, TaskID: who received a task
// through which class), sourcescores (TempSourceInfo rows), loreusetimes (TaskLoreUseTimeInfo
// rows), tasktypes, percentages; read: classes (ClassInfo rows), users, layers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PlatformServer
{
    public static class TaskRoutes
    {
        public static void Add(Server s)
        {
            LoadSeed(s.Store, Path.Combine(AppContext.BaseDirectory, "seed-tasks.json"));
            s.Get("tasktype", c => c.Store.Table("tasktypes"));
            s.Get("getpercentage", c => c.Store.Table("percentages"));
            s.Post("createtask", CreateTask, auth: true);
            s.Post("updatetask", UpdateTask, auth: true);
            s.Post("deletetask", DeleteTasks, auth: true);
            s.Post("addusertask", AddUserTask, auth: true);
            s.Post("taskbook/createtask", c => SaveNewTask(c, null), auth: true);
            s.Post("taskbook/edittask", c => SaveNewTask(c, FindTask(c, (int?)ParseTask(c)?["TaskID"] ?? 0)), auth: true);
            s.Post("taskbook/addusertask", SendNewTask, auth: true);
            s.Get("taskbook/gettaskdata/{taskid}", NewTaskData, auth: true);
            s.Get("gettask-{tid}-{type}/{page}", TeacherTaskPage, auth: true);
            s.Get("gettask-{tid}", c => TeacherTasks(c, c.Int("tid")).Select(t => TeacherView(c, t)), auth: true);
            s.Get("gettotaltask", TotalTasks, auth: true);
            s.Get("getusertask-{uid}", c => StudentTasks(c, c.Int("uid")), auth: true);
            s.Get("getusertaskinfo-{uid}", c => StudentTasks(c, c.Int("uid")), auth: true);
            s.Get("getusertaskdata-{uid}/{taskid}", c => StudentTasks(c, c.Int("uid")).Where(t => (int)t["TaskID"] == c.Int("taskid")), auth: true);
            s.Get("getusertaskdata-{uid}", c => StudentTasks(c, c.Int("uid")), auth: true);
            s.Get("gettasklore-{taskid}", c => TaskLores(c, FindTask(c, c.Int("taskid"))), auth: true);
            s.Get("gettasklore", SessionTaskLores, auth: true);
            s.Get("gettaskuser-{taskid}", TaskUsers, auth: true);
            s.Get("gettaskrank-{taskid}", c => Rank(c, FindTask(c, c.Int("taskid"))), auth: true);
            s.Get("getloresrcitem-{taskid}", LoreSourceItems, auth: true);
            s.Get("gettaskloreusetime-{taskid}", c => c.Store.Table("loreusetimes").Where(r => (int)r["TaskID"] == c.Int("taskid")), auth: true);
            s.Post("setloreusetime", SetLoreUseTime, auth: true);
            s.Post("setsourcescore", SetSourceScore, auth: true);
            s.Post("getsourcescore", GetSourceScore, auth: true);
            s.Get("gettaskfilterclass/{type}/{uid}", c => UserClasses(c, c.Int("uid")), auth: true);
            s.Get("gettaskfiltermajor/{type}/{uid}", c => UserClasses(c, c.Int("uid")).GroupBy(r => (int)r["MajorID"])
                .Select(g => new JObject { ["MajorID"] = g.Key, ["MajorName"] = g.First()["MajorName"] }), auth: true);
            s.Get("gettaskfiltergrade/{type}/{uid}", c => UserClasses(c, c.Int("uid")).Select(r => (int)r["GradeID"]).Distinct()
                .Select(id => new JObject { ["GradeID"] = id, ["GradeName"] = c.Store.FindById("grades", id)?["Name"] }), auth: true);
            s.Get("gettaskfiltercourse/{type}/{uid}", c => Courses(c, c.Int("type") == 2 ? TeacherTasks(c, c.Int("uid")) : StudentTasks(c, c.Int("uid"))), auth: true);
            s.Get("getnottaskfiltercourse-{tid}", c => Courses(c, TeacherTasks(c, c.Int("tid")).Where(t => Receivers(c, (int)t["TaskID"]).Count == 0)), auth: true);
            s.Post("gettaskfiltersearch", c => FilterTasks(c, true), auth: true);
            s.Post("getnottaskfiltersearch", c => FilterTasks(c, false), auth: true);
            s.Get("getclasstaskinfo-{cid}", c => ClassTasks(c, c.Int("cid"), 0), auth: true);
            s.Get("getclasstasktypeinfo-{cid}-{type}", c => ClassTasks(c, c.Int("cid"), c.Int("type")), auth: true);
        }

        static void LoadSeed(Store store, string path)
        {
            if (!File.Exists(path))
                return;
            foreach (var p in JObject.Parse(File.ReadAllText(path)).Properties())
                if (p.Value is JArray arr)
                    store.Table(p.Name).AddRange(arr.OfType<JObject>());
        }

        static JObject FindTask(Call c, int taskId)
        {
            return c.Store.Table("tasks").FirstOrDefault(t => (int?)t["TaskID"] == taskId);
        }

        static JObject FindClass(Call c, int cid)
        {
            return c.Store.Table("classes").FirstOrDefault(r => (int?)r["Cid"] == cid);
        }

        static List<int> Ids(JToken list)
        {
            return ((string)list ?? "").Split(',').Where(x => x.Length > 0).Select(int.Parse).ToList();
        }

        /// <summary>The classes a user teaches (TeaID or TeaIDs).</summary>
        static IEnumerable<JObject> TeacherClasses(Call c, int uid)
        {
            return c.Store.Table("classes").Where(r => (int?)r["TeaID"] == uid || Ids(r["TeaIDs"]).Contains(uid));
        }

        /// <summary>The classes a user teaches or is a student of (the task filters' classes).</summary>
        static List<JObject> UserClasses(Call c, int uid)
        {
            return c.Store.Table("classes").Where(r => TeacherClasses(c, uid).Contains(r) || Ids(r["StuIDs"]).Contains(uid)).ToList();
        }

        /// <summary>CourseInfo[] of the courses the tasks were made for.</summary>
        static object Courses(Call c, IEnumerable<JObject> tasks)
        {
            return tasks.Where(t => !string.IsNullOrEmpty((string)t["CourseName"])).GroupBy(t => (string)t["CourseName"])
                .Select(g => new JObject { ["CourseID"] = (int?)g.First()["CourseID"] ?? 0, ["CourseName"] = g.Key });
        }

        /// <summary>"yyyy-MM-dd HH:mm" (as the time pickers give it) as "yyyy-MM-dd HH:mm:ss"; empty stays empty.</summary>
        static string Time(string text)
        {
            DateTime d;
            if (string.IsNullOrEmpty(text) || !DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
                return "";
            return d.ToString("yyyy-MM-dd HH:mm:ss");
        }

        static JObject ParseTask(Call c)
        {
            try { return JObject.Parse(c.Str("json") ?? ""); }
            catch (JsonException) { return null; }
        }

        /// <summary>Copies what a teacher sets on a task (TaskInfo fields) onto the stored row.</summary>
        static void SetFields(JObject row, JObject info)
        {
            foreach (var name in new[] { "TaskName", "TaskContent", "TaskType", "DataSourceID", "CourseID", "CourseName", "LorePointIDs", "ArtIDs", "AssessInfos", "ExamAddress", "MatchID", "BlockID" })
                if (info[name] != null)
                    row[name] = info[name].DeepClone();
            row["StartTime"] = Time((string)info["StartTime"]);
            row["EndTime"] = Time((string)info["EndTime"]);
        }

        /// <summary>
        /// Form json: a TaskInfo. Stores it as the session teacher's task and answers it with its
        /// TaskID and CreateTime; an empty answer (the app's failure) when it has no name.
        /// </summary>
        static object CreateTask(Call c)
        {
            JObject info = ParseTask(c);
            if (info == null || string.IsNullOrEmpty((string)info["TaskName"]))
                return "";
            var row = new JObject
            {
                ["Tid"] = c.User["ID"],
                ["TeacherName"] = c.User["RealName"],
                ["CreateTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                ["LorePointIDs"] = new JArray(),
                ["DelState"] = 0
            };
            SetFields(row, info);
            c.Store.Add("tasks", row);
            row["TaskID"] = row["ID"];
            return TeacherView(c, row);
        }

        /// <summary>Form json: a TaskInfo with its TaskID; only the task's own teacher may change it.</summary>
        static object UpdateTask(Call c)
        {
            JObject info = ParseTask(c);
            JObject row = info == null ? null : FindTask(c, (int?)info["TaskID"] ?? 0);
            if (row == null || (int)row["Tid"] != (int)c.User["ID"] || string.IsNullOrEmpty((string)info["TaskName"]))
                return "";
            SetFields(row, info);
            return TeacherView(c, row);
        }

        /// <summary>Form json: the TaskIDs to delete; only the session teacher's own are deleted, with what students did on them.</summary>
        static object DeleteTasks(Call c)
        {
            int[] ids;
            try { ids = JsonConvert.DeserializeObject<int[]>(c.Str("json") ?? "") ?? new int[0]; }
            catch (JsonException) { return Result.Fail(ErrorCode.UpdateFaild); }
            int me = (int)c.User["ID"];
            var own = c.Store.Table("tasks").Where(t => ids.Contains((int)t["TaskID"]) && (int)t["Tid"] == me).ToList();
            if (own.Count == 0)
                return Result.Fail(ErrorCode.ServerNotFond);
            var gone = own.Select(t => (int)t["TaskID"]).ToList();
            c.Store.Table("tasks").RemoveAll(t => gone.Contains((int)t["TaskID"]));
            foreach (var table in new[] { "usertasks", "sourcescores", "loreusetimes" })
                c.Store.Table(table).RemoveAll(r => gone.Contains((int)r["TaskID"]));
            return Result.Ok();
        }

        /// <summary>
        /// Form taskID and json, a list of "classID_userID": sends the task to those students of the
        /// session teacher's classes. Refused when the task is not the teacher's, the list is empty,
        /// or a student is not in that class.
        /// </summary>
        static object AddUserTask(Call c)
        {
            JObject task = FindTask(c, c.Int("taskID"));
            if (task == null || (int)task["Tid"] != (int)c.User["ID"])
                return Result.Fail(ErrorCode.ServerNotFond);
            string[] users;
            try { users = JsonConvert.DeserializeObject<string[]>(c.Str("json") ?? "") ?? new string[0]; }
            catch (JsonException) { return Result.Fail(ErrorCode.InsertFaild); }
            var pairs = new List<int[]>();
            foreach (var u in users)
            {
                string[] parts = u.Split('_');
                int cid, uid;
                if (parts.Length != 2 || !int.TryParse(parts[0], out cid) || !int.TryParse(parts[1], out uid))
                    return Result.Fail(ErrorCode.InsertFaild);
                JObject cls = FindClass(c, cid);
                if (cls == null || !TeacherClasses(c, (int)c.User["ID"]).Contains(cls) || !Ids(cls["StuIDs"]).Contains(uid))
                    return Result.Fail(ErrorCode.InsertFaild);
                pairs.Add(new[] { cid, uid });
            }
            if (pairs.Count == 0)
                return Result.Fail(ErrorCode.InsertFaild);
            var table = c.Store.Table("usertasks");
            int taskId = (int)task["TaskID"];
            foreach (var p in pairs)
                if (!table.Any(r => (int)r["TaskID"] == taskId && (int)r["Uid"] == p[1]))
                    c.Store.Add("usertasks", new JObject { ["TaskID"] = taskId, ["Cid"] = p[0], ["Uid"] = p[1] });
            return Result.Ok();
        }

        /// <summary>
        /// Form json: a NewTaskInfo (an article task: LorePointID the picked articles as loreid, artid,
        /// dir; CourseIDs its course). Stores it as a new task of the session teacher (row null) or
        /// changes the teacher's own row, with LorePointIDs and ArtIDs from the picks; answers
        /// TaskResultData with its id. Refused without a name, or for another teacher's task.
        /// </summary>
        static object SaveNewTask(Call c, JObject row)
        {
            JObject info = ParseTask(c);
            if (info == null || string.IsNullOrEmpty((string)info["TaskName"]) || (row == null) != (((int?)info["TaskID"] ?? 0) == 0)
                || (row != null && (int)row["Tid"] != (int)c.User["ID"]))
                return Result.Fail(ErrorCode.InsertFaild);
            if (row == null)
            {
                row = c.Store.Add("tasks", new JObject { ["Tid"] = c.User["ID"], ["TeacherName"] = c.User["RealName"], ["CreateTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ["DelState"] = 0 });
                row["TaskID"] = row["ID"];
            }
            var picks = info["LorePointID"] as JArray ?? new JArray();
            var course = (info["CourseIDs"] as JArray ?? new JArray()).FirstOrDefault();
            int courseId = (int?)course?["courseid"] ?? 0;
            foreach (var name in new[] { "TaskName", "TaskContent", "TaskType", "DataSourceID" })
                row[name] = info[name];
            row["StartTime"] = Time((string)info["StartTime"]);
            row["EndTime"] = Time((string)info["EndTime"]);
            row["CourseID"] = courseId;
            row["CourseName"] = c.Store.Table("coursemenus").FirstOrDefault(m => (int)m["CourseID"] == courseId)?["Name"];
            row["CourseDir"] = course?["dir"];
            row["LorePointIDs"] = new JArray(picks.Select(p => (int)p["loreid"]).Distinct());
            row["ArtIDs"] = new JArray(picks.Select(p => (int)p["artid"]).Distinct());
            row["Arts"] = picks.DeepClone();
            var answer = Result.Ok();
            answer["id"] = row["TaskID"];
            return answer;
        }

        /// <summary>Form taskID, startTime, endTime and json (the "classID_userID" list): sets the times, then sends as addusertask.</summary>
        static object SendNewTask(Call c)
        {
            JObject task = FindTask(c, c.Int("taskID"));
            JObject result = (JObject)AddUserTask(c);
            if (task != null && (string)result["error"] == "0")
            {
                task["StartTime"] = Time(c.Str("startTime"));
                task["EndTime"] = Time(c.Str("endTime"));
            }
            return result;
        }

        /// <summary>The TaskInfo of an article task, for its editor: course its course (CourseID, Dir), lores its articles (LorePointID, ArtID, Dir).</summary>
        static object NewTaskData(Call c)
        {
            JObject task = FindTask(c, c.Int("taskid"));
            if (task == null)
                return new JObject();
            var info = (JObject)task.DeepClone();
            info["course"] = new JArray(new JObject { ["CourseID"] = task["CourseID"] ?? 0, ["Dir"] = task["CourseDir"] });
            info["lores"] = new JArray((task["Arts"] as JArray ?? new JArray()).Select(p => new JObject { ["LorePointID"] = p["loreid"], ["ArtID"] = p["artid"], ["Dir"] = p["dir"] }));
            return info;
        }

        static IEnumerable<JObject> TeacherTasks(Call c, int tid)
        {
            return c.Store.Table("tasks").Where(t => (int)t["Tid"] == tid).OrderByDescending(t => (string)t["CreateTime"]).ThenByDescending(t => (int)t["TaskID"]);
        }

        static List<JObject> Receivers(Call c, int taskId)
        {
            return c.Store.Table("usertasks").Where(r => (int)r["TaskID"] == taskId).ToList();
        }

        /// <summary>A task as its teacher sees it: with UserCount and the names of the classes it went to.</summary>
        static JObject TeacherView(Call c, JObject task)
        {
            var view = (JObject)task.DeepClone();
            var receivers = Receivers(c, (int)task["TaskID"]);
            view["UserCount"] = receivers.Count;
            view["ClassName"] = string.Join(",", receivers.Select(r => (int)r["Cid"]).Distinct()
                .Select(cid => (string)FindClass(c, cid)?["ClassName"]).Where(n => n != null));
            return view;
        }

        /// <summary>The tasks the session user made or that went to a class they teach, as their teacher sees them.</summary>
        static object TotalTasks(Call c)
        {
            int me = (int)c.User["ID"];
            var classes = TeacherClasses(c, me).Select(r => (int)r["Cid"]).ToList();
            var sent = c.Store.Table("usertasks").Where(r => classes.Contains((int)r["Cid"])).Select(r => (int)r["TaskID"]).ToList();
            return c.Store.Table("tasks").Where(t => (int)t["Tid"] == me || sent.Contains((int)t["TaskID"])).Select(t => TeacherView(c, t));
        }

        /// <summary>MultiTaskInfo of the teacher's tasks sent (type 1) or not yet sent (type 0), 10 a page from page 1.</summary>
        static object TeacherTaskPage(Call c)
        {
            bool sent = c.Int("type") == 1;
            var all = TeacherTasks(c, c.Int("tid")).Where(t => Receivers(c, (int)t["TaskID"]).Count > 0 == sent).ToList();
            int page = Math.Max(1, c.Int("page"));
            return new JObject
            {
                ["total"] = all.Count,
                ["list"] = new JArray(all.Skip((page - 1) * 10).Take(10).Select(t => TeacherView(c, t)))
            };
        }

        /// <summary>The source type weights of a task type.</summary>
        static List<JObject> Weights(Call c, int taskType)
        {
            return c.Store.Table("percentages").Where(p => (int)p["TaskTypeID"] == taskType).ToList();
        }

        static List<int> Lores(JObject task)
        {
            return task["LorePointIDs"] is JArray a ? a.Select(x => (int)x).ToList() : new List<int>();
        }

        static List<JObject> Scores(Call c, int taskId, int uid)
        {
            return c.Store.Table("sourcescores").Where(r => (int)r["TaskID"] == taskId && (int)r["Uid"] == uid).ToList();
        }

        /// <summary>
        /// The tasks a student received, each with the class it came through and the progress:
        /// TotalSrcPoint the weighted source types of all its lore points, CurrentSrcPoint those done,
        /// CurrentScore the points got and TotalScore 10 a lore point (an examination: its questions'
        /// scores and the result handed in).
        /// </summary>
        static IEnumerable<JObject> StudentTasks(Call c, int uid)
        {
            var list = new List<JObject>();
            foreach (var r in c.Store.Table("usertasks").Where(r => (int)r["Uid"] == uid))
            {
                JObject task = FindTask(c, (int)r["TaskID"]);
                if (task == null)
                    continue;
                var view = (JObject)task.DeepClone();
                var scores = Scores(c, (int)task["TaskID"], uid);
                int lores = Lores(task).Count;
                view["Cid"] = r["Cid"];
                view["ClassName"] = FindClass(c, (int)r["Cid"])?["ClassName"];
                view["TotalSrcPoint"] = lores * Weights(c, (int)task["TaskType"]).Count;
                view["CurrentSrcPoint"] = scores.Count;
                view["CurrentScore"] = scores.Sum(s => (float)s["Score"]);
                view["TotalScore"] = lores * 10;
                if (task["AssessInfos"] is JArray topics && topics.Count > 0)
                {
                    // An examination counts its questions' scores and the result the student handed in.
                    view["TotalScore"] = topics.Sum(t => (float)t["Score"]);
                    var result = c.Store.Table("testresults").FirstOrDefault(t => (int)t["TaskID"] == (int)task["TaskID"] && (int)t["Uid"] == uid);
                    view["CurrentScore"] = result != null ? (float)result["TotalScore"] : 0f;
                }
                list.Add(view);
            }
            return list.OrderByDescending(t => (string)t["CreateTime"]);
        }

        static string LoreName(Call c, int lore)
        {
            return (string)c.Store.Table("layers").FirstOrDefault(l => (int)l["id3"] == lore)?["name3"];
        }

        /// <summary>TaskLore[] of a task: its lore points with their names.</summary>
        static JArray TaskLores(Call c, JObject task)
        {
            if (task == null)
                return new JArray();
            return new JArray(Lores(task).Select(l => new JObject
            {
                ["TaskID"] = task["TaskID"],
                ["LorePointId"] = l,
                ["TaskTypeID"] = task["TaskType"],
                ["LoreName"] = LoreName(c, l)
            }));
        }

        /// <summary>The lore points of every task the session user made or received.</summary>
        static object SessionTaskLores(Call c)
        {
            int me = (int)c.User["ID"];
            var received = c.Store.Table("usertasks").Where(r => (int)r["Uid"] == me).Select(r => (int)r["TaskID"]).ToList();
            var all = new JArray();
            foreach (var t in c.Store.Table("tasks").Where(t => (int)t["Tid"] == me || received.Contains((int)t["TaskID"])))
                foreach (var l in TaskLores(c, t))
                    all.Add(l);
            return all;
        }

        /// <summary>UserInfo[] of the students a task was sent to.</summary>
        static object TaskUsers(Call c)
        {
            return Receivers(c, c.Int("taskid")).Select(r => c.Store.FindById("users", (int)r["Uid"])).Where(u => u != null)
                .Select(u => c.Store.UserInfo(u, null, false));
        }

        /// <summary>
        /// RankInfo[] of a task's students, best first (more points, then less time): TotalScore
        /// the points got, UseTime the seconds spent, LorePointID the lore points finished (every
        /// weighted source type done) and NotFinishLore the others.
        /// </summary>
        static JArray Rank(Call c, JObject task)
        {
            var rows = new List<JObject>();
            if (task == null)
                return new JArray();
            int taskId = (int)task["TaskID"];
            var lores = Lores(task);
            var types = Weights(c, (int)task["TaskType"]).Select(p => (int)p["SourceTypeID"]).ToList();
            foreach (var r in Receivers(c, taskId))
            {
                int uid = (int)r["Uid"];
                JObject user = c.Store.FindById("users", uid);
                var scores = Scores(c, taskId, uid);
                var done = lores.Where(l => types.All(t => scores.Any(s => (int)s["LorePointID"] == l && (int)s["SourceTypeID"] == t))).ToList();
                rows.Add(new JObject
                {
                    ["TaskID"] = taskId,
                    ["Uid"] = uid,
                    ["RealName"] = user?["RealName"],
                    ["TotalScore"] = scores.Sum(s => (float)s["Score"]),
                    ["UseTime"] = c.Store.Table("loreusetimes").Where(t => (int)t["TaskID"] == taskId && (int)t["Uid"] == uid).Sum(t => (long)t["UseTime"]),
                    ["ClassName"] = FindClass(c, (int)r["Cid"])?["ClassName"],
                    ["TotalLoreCount"] = lores.Count,
                    ["Cid"] = r["Cid"],
                    ["LorePointID"] = new JArray(done),
                    ["NotFinishLore"] = new JArray(lores.Except(done))
                });
            }
            return new JArray(rows.OrderByDescending(x => (float)x["TotalScore"]).ThenBy(x => (long)x["UseTime"]));
        }

        /// <summary>LoresrcInfo[]: every source type score got in a task, with the student's class.</summary>
        static object LoreSourceItems(Call c)
        {
            JObject task = FindTask(c, c.Int("taskid"));
            if (task == null)
                return new JArray();
            var receivers = Receivers(c, (int)task["TaskID"]);
            return c.Store.Table("sourcescores").Where(s => (int)s["TaskID"] == (int)task["TaskID"]).Select(s =>
            {
                int cid = (int?)receivers.FirstOrDefault(r => (int)r["Uid"] == (int)s["Uid"])?["Cid"] ?? 0;
                return new JObject
                {
                    ["Cid"] = cid,
                    ["Uid"] = s["Uid"],
                    ["TaskID"] = s["TaskID"],
                    ["TaskTypeID"] = task["TaskType"],
                    ["LorePointId"] = s["LorePointID"],
                    ["SourceTypeID"] = s["SourceTypeID"],
                    ["Score"] = s["Score"],
                    ["ClassName"] = FindClass(c, cid)?["ClassName"]
                };
            });
        }

        /// <summary>
        /// The task of form taskid when the session user is form uid, received it and it has lore
        /// point form loreid; else null (the post is refused).
        /// </summary>
        static JObject OwnTaskLore(Call c)
        {
            int uid = c.Int("uid");
            JObject task = FindTask(c, c.Int("taskid"));
            if (task == null || uid != (int)c.User["ID"] || !Lores(task).Contains(c.Int("loreid")))
                return null;
            if (!Receivers(c, (int)task["TaskID"]).Any(r => (int)r["Uid"] == uid))
                return null;
            return task;
        }

        /// <summary>Form uid, taskid, loreid, usetime (seconds): adds the time to what the student spent on that lore point.</summary>
        static object SetLoreUseTime(Call c)
        {
            if (OwnTaskLore(c) == null)
                return Result.Fail(ErrorCode.InsertFaild);
            long seconds;
            long.TryParse(c.Str("usetime"), out seconds);
            var row = c.Store.Table("loreusetimes").FirstOrDefault(r => (int)r["Uid"] == c.Int("uid") && (int)r["TaskID"] == c.Int("taskid") && (int)r["LorePoint"] == c.Int("loreid"));
            if (row == null)
                row = c.Store.Add("loreusetimes", new JObject { ["Uid"] = c.Int("uid"), ["TaskID"] = c.Int("taskid"), ["LorePoint"] = c.Int("loreid"), ["UseTime"] = 0L });
            row["UseTime"] = (long)row["UseTime"] + Math.Max(0, seconds);
            return Result.Ok();
        }

        /// <summary>
        /// Form uid, taskid, loreid, stid, score: the score a student got on a source type of a lore
        /// point of the task. Refused for a source type the task type does not weigh, and when that
        /// part was already scored (DuplicationData).
        /// </summary>
        static object SetSourceScore(Call c)
        {
            JObject task = OwnTaskLore(c);
            if (task == null || !Weights(c, (int)task["TaskType"]).Any(p => (int)p["SourceTypeID"] == c.Int("stid")))
                return Result.Fail(ErrorCode.InsertFaild);
            if (FindScore(c) != null)
                return Result.Fail(ErrorCode.DuplicationData);
            float score;
            float.TryParse(c.Str("score"), NumberStyles.Float, CultureInfo.InvariantCulture, out score);
            c.Store.Add("sourcescores", new JObject
            {
                ["Uid"] = c.Int("uid"),
                ["TaskID"] = c.Int("taskid"),
                ["LorePointID"] = c.Int("loreid"),
                ["SourceTypeID"] = c.Int("stid"),
                ["Score"] = score
            });
            return Result.Ok();
        }

        static JObject FindScore(Call c)
        {
            return c.Store.Table("sourcescores").FirstOrDefault(r => (int)r["Uid"] == c.Int("uid") && (int)r["TaskID"] == c.Int("taskid")
                && (int)r["LorePointID"] == c.Int("loreid") && (int)r["SourceTypeID"] == c.Int("stid"));
        }

        /// <summary>The TempSourceInfo of form uid, taskid, loreid, stid, or an empty answer when that part is not scored yet.</summary>
        static object GetSourceScore(Call c)
        {
            return (object)FindScore(c) ?? "";
        }

        /// <summary>ClassTaskInfo[] of the tasks sent to a class (of one task type unless 0), with their lore point counts.</summary>
        static object ClassTasks(Call c, int cid, int type)
        {
            var ids = c.Store.Table("usertasks").Where(r => (int)r["Cid"] == cid).Select(r => (int)r["TaskID"]).Distinct();
            return ids.Select(id => FindTask(c, id)).Where(t => t != null && (type == 0 || (int)t["TaskType"] == type))
                .Select(t => new JObject { ["TaskID"] = t["TaskID"], ["TaskType"] = t["TaskType"], ["LoreNumber"] = Lores(t).Count });
        }

        /// <summary>A filter time: "yyyy-MM-dd HH:mm", or the date picker's "yyyy-MM-dd" with "00:00" / "24:00" written straight after it.</summary>
        static DateTime? FilterTime(string text)
        {
            DateTime d;
            if (string.IsNullOrEmpty(text))
                return null;
            if (text.Length == 15 && text[10] != ' ')
                return DateTime.TryParse(text.Substring(0, 10), CultureInfo.InvariantCulture, DateTimeStyles.None, out d) ? d.AddHours(text.Substring(10) == "24:00" ? 24 : 0) : (DateTime?)null;
            return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out d) ? d : (DateTime?)null;
        }

        /// <summary>
        /// Form uid (the session user), type (1 student, 2 teacher), classids, gradeid, majorids,
        /// courseids, tasktypes, starttime, endtime: the student's tasks, or the teacher's sent ones
        /// (sent false: not yet sent), that match every filter given; a class, grade or major
        /// matches a task sent to such a class, a time the task's CreateTime.
        /// </summary>
        static object FilterTasks(Call c, bool sent)
        {
            int me = (int)c.User["ID"];
            if (c.Int("uid") != me)
                return new JArray();
            bool student = sent && c.Str("type") == "1";
            var tasks = student ? StudentTasks(c, me).ToList()
                : TeacherTasks(c, me).Where(t => Receivers(c, (int)t["TaskID"]).Count > 0 == sent).Select(t => TeacherView(c, t)).ToList();
            var classes = Ids(c.Str("classids"));
            var majors = Ids(c.Str("majorids"));
            var courses = Ids(c.Str("courseids"));
            var types = Ids(c.Str("tasktypes"));
            int grade = c.Int("gradeid");
            DateTime? from = FilterTime(c.Str("starttime")), to = FilterTime(c.Str("endtime"));
            return tasks.Where(t =>
            {
                var cids = student ? new List<int> { (int)t["Cid"] } : Receivers(c, (int)t["TaskID"]).Select(r => (int)r["Cid"]).ToList();
                var sentTo = cids.Select(cid => FindClass(c, cid)).Where(r => r != null).ToList();
                DateTime made;
                DateTime.TryParse((string)t["CreateTime"], CultureInfo.InvariantCulture, DateTimeStyles.None, out made);
                return (classes.Count == 0 || cids.Any(classes.Contains))
                    && (grade == 0 || sentTo.Any(r => (int)r["GradeID"] == grade))
                    && (majors.Count == 0 || sentTo.Any(r => majors.Contains((int)r["MajorID"])))
                    && (courses.Count == 0 || courses.Contains((int?)t["CourseID"] ?? 0))
                    && (types.Count == 0 || types.Contains((int)t["TaskType"]))
                    && (from == null || made >= from) && (to == null || made <= to);
            });
        }
    }
}
