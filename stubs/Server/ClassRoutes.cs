// Part of the replacement for the platform's web server: the class routes — create, edit
// and delete a class, list a teacher's, a student's and a school's classes, apply, pass or refuse an
// application, follow a class as a teacher, list and remove members.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace PlatformServer
{
    /// <summary>
    /// Table "classes": one row per class with the app's ClassInfo fields (Cid = ID; TeaID the
    /// creator; TeaIDs every teacher of the class, the creator first, and StuIDs the students, both
    /// comma-joined ids). Table "applies": ID, Uid, Cid, CreateTime and State (0 waiting, 1 passed,
    /// 2 refused).
    /// </summary>
    public static class ClassRoutes
    {
        public static void Add(Server s)
        {
            s.Post("createclass", CreateClass, auth: true);
            s.Post("reclassinfo", ReClassInfo, auth: true);
            s.Get("deleteclass/{cid}", DeleteClass, auth: true);
            s.Get("teacherclassinfo-{tid}", c => TeacherClasses(c.Store, c.Int("tid")), auth: true);
            s.Get("userclassinfo-{uid}", StudentClasses, auth: true);
            s.Get("schoolclassinfo/{sid}/{type}", SchoolClasses, auth: true);
            s.Get("classuserinfo-{cid}", ClassUsers, auth: true);
            s.Get("teacherclassuserinfo-{tid}", TeacherClassUsers, auth: true);
            s.Get("getteacherinfo-{tid}", TeacherInfo, auth: true);
            s.Get("applyclass/{cid}/{uid}", ApplyClass, auth: true);
            s.Get("getapplyusers-{cid}", c => ApplyUsers(c.Store, c.Int("cid")), auth: true);
            s.Get("passapply/{id}/{state}", PassApply, auth: true);
            s.Get("teacherfollow/{uid}/{cid}", TeacherFollow, auth: true);
            s.Get("unclassuser/{cid}/{uid}", UnClassUser, auth: true);
        }

        static List<int> Ids(JToken joined)
        {
            return ((string)joined ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
        }

        static string Join(IEnumerable<int> ids)
        {
            return string.Join(",", ids);
        }

        /// <summary>The class as ClassInfo for the teacher tid: TeaID tid, SuperMger if tid created it.</summary>
        static JObject AsTeacherRow(Store store, JObject cls, int tid)
        {
            var row = (JObject)cls.DeepClone();
            row["TeaID"] = tid;
            row["ClassIdentityType"] = (int)cls["TeaID"] == tid ? 1 : 0;
            return row;
        }

        static string Now()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>Form json: a ClassInfo. Stores it as a class of the session's teacher; json gives the new Cid.</summary>
        static object CreateClass(Call c)
        {
            var info = JObject.Parse(c.Str("json") ?? "{}");
            JObject user = c.User;
            var major = c.Store.FindById("majors", (int?)info["MajorID"] ?? 0);
            var row = new JObject
            {
                ["Sid"] = user["Sid"],
                ["TeaID"] = user["ID"],
                ["TeaIDs"] = ((int)user["ID"]).ToString(),
                ["StuIDs"] = "",
                ["ClassName"] = info["ClassName"],
                ["College"] = info["College"],
                ["Info"] = info["ClassContent"],
                ["ClassContent"] = info["ClassContent"],
                ["GradeID"] = info["GradeID"],
                ["MajorID"] = info["MajorID"],
                ["MajorName"] = major != null ? major["Name"] : info["MajorName"],
                ["Headpath"] = (string)info["Headpath"] ?? "",
                ["RealName"] = user["RealName"],
                ["CreateTime"] = Now(),
            };
            c.Store.Add("classes", row);
            row["Cid"] = row["ID"];
            return Result.Ok(((int)row["ID"]).ToString());
        }

        /// <summary>Form json: a ClassInfo; changes the stored class Cid's details, else UpdateFaild.</summary>
        static object ReClassInfo(Call c)
        {
            var info = JObject.Parse(c.Str("json") ?? "{}");
            JObject cls = c.Store.FindById("classes", (int?)info["Cid"] ?? 0);
            if (cls == null)
                return Result.Fail(ErrorCode.UpdateFaild);
            foreach (var f in new[] { "ClassName", "College", "ClassContent", "GradeID", "MajorID", "Headpath" })
                cls[f] = info[f];
            cls["Info"] = info["ClassContent"];
            var major = c.Store.FindById("majors", (int?)info["MajorID"] ?? 0);
            cls["MajorName"] = major != null ? major["Name"] : info["MajorName"];
            return Result.Ok();
        }

        /// <summary>Removes the class and its applications; ServerNotFond when there is none.</summary>
        static object DeleteClass(Call c)
        {
            JObject cls = c.Store.FindById("classes", c.Int("cid"));
            if (cls == null)
                return Result.Fail(ErrorCode.ServerNotFond);
            c.Store.Table("classes").Remove(cls);
            c.Store.Table("applies").RemoveAll(a => (int)a["Cid"] == (int)cls["ID"]);
            return Result.Ok();
        }

        /// <summary>
        /// The classes the teacher created or follows, as ClassInfo for that teacher, each with its
        /// waiting applications (array) and their count.
        /// </summary>
        static List<JObject> TeacherClasses(Store store, int tid)
        {
            var list = new List<JObject>();
            foreach (var cls in store.Table("classes").Where(x => Ids(x["TeaIDs"]).Contains(tid)))
            {
                var row = AsTeacherRow(store, cls, tid);
                var applies = ApplyUsers(store, (int)cls["ID"]);
                row["ApplyCount"] = applies.Count;
                row["array"] = JArray.FromObject(applies);
                list.Add(row);
            }
            return list;
        }

        /// <summary>The classes the student is in, as a Member.</summary>
        static object StudentClasses(Call c)
        {
            int uid = c.Int("uid");
            return c.Store.Table("classes").Where(x => Ids(x["StuIDs"]).Contains(uid)).Select(x =>
            {
                var row = (JObject)x.DeepClone();
                row["ClassIdentityType"] = 0;
                return row;
            }).ToList();
        }

        /// <summary>
        /// The school's classes, one row per class and teacher (the creator's first): TeaID and
        /// TeaIDs that teacher, SuperMger on the creator's row. The app folds the rows by Cid.
        /// type is the asker's IdentityType.
        /// </summary>
        static object SchoolClasses(Call c)
        {
            int sid = c.Int("sid");
            var list = new List<JObject>();
            foreach (var cls in c.Store.Table("classes").Where(x => (int)x["Sid"] == sid))
            {
                foreach (int tid in Ids(cls["TeaIDs"]))
                {
                    var row = AsTeacherRow(c.Store, cls, tid);
                    row["TeaIDs"] = tid.ToString();
                    list.Add(row);
                }
            }
            return list;
        }

        static JObject PublicUser(Store store, JObject user)
        {
            return store.UserInfo(user, null, false);
        }

        /// <summary>The class's students as UserInfo[] (empty for an unknown class).</summary>
        static object ClassUsers(Call c)
        {
            JObject cls = c.Store.FindById("classes", c.Int("cid"));
            if (cls == null)
                return new JArray();
            return Ids(cls["StuIDs"]).Select(id => c.Store.FindById("users", id)).Where(u => u != null)
                .Select(u => PublicUser(c.Store, u)).ToList();
        }

        /// <summary>
        /// Flat LayerTree rows of the teacher's classes and their students: id0/name0 the class,
        /// id1/name1 a student (a class without students gives no row).
        /// </summary>
        static object TeacherClassUsers(Call c)
        {
            int tid = c.Int("tid");
            var rows = new JArray();
            foreach (var cls in c.Store.Table("classes").Where(x => Ids(x["TeaIDs"]).Contains(tid)))
            {
                foreach (int uid in Ids(cls["StuIDs"]))
                {
                    JObject u = c.Store.FindById("users", uid);
                    if (u == null)
                        continue;
                    rows.Add(new JObject { ["id0"] = cls["ID"], ["name0"] = cls["ClassName"], ["id1"] = uid, ["name1"] = u["RealName"] });
                }
            }
            return rows;
        }

        /// <summary>A teacher's UserInfo (no credential); null for no such teacher.</summary>
        static object TeacherInfo(Call c)
        {
            JObject u = c.Store.FindById("users", c.Int("tid"));
            if (u == null || (int)u["IdentityType"] != 2)
                return null;
            return PublicUser(c.Store, u);
        }

        /// <summary>
        /// The user applies to join the class: InClass when already a student of it, DuplicationData
        /// while an application of theirs waits, ServerNotFond for an unknown class or user.
        /// </summary>
        static object ApplyClass(Call c)
        {
            JObject cls = c.Store.FindById("classes", c.Int("cid"));
            int uid = c.Int("uid");
            if (cls == null || c.Store.FindById("users", uid) == null)
                return Result.Fail(ErrorCode.ServerNotFond);
            if (Ids(cls["StuIDs"]).Contains(uid))
                return Result.Fail(ErrorCode.InClass);
            if (c.Store.Table("applies").Any(a => (int)a["Cid"] == (int)cls["ID"] && (int)a["Uid"] == uid && (int)a["State"] == 0))
                return Result.Fail(ErrorCode.DuplicationData);
            c.Store.Add("applies", new JObject { ["Uid"] = uid, ["Cid"] = cls["ID"], ["CreateTime"] = Now(), ["State"] = 0 });
            return Result.Ok();
        }

        /// <summary>The class's waiting applications as UserApplyInfo[] (ID is the application's).</summary>
        static List<JObject> ApplyUsers(Store store, int cid)
        {
            var list = new List<JObject>();
            foreach (var a in store.Table("applies").Where(a => (int)a["Cid"] == cid && (int)a["State"] == 0))
            {
                JObject u = store.FindById("users", (int)a["Uid"]);
                if (u == null)
                    continue;
                list.Add(new JObject
                {
                    ["ID"] = a["ID"],
                    ["Uid"] = ((int)u["ID"]).ToString(),
                    ["Cid"] = cid.ToString(),
                    ["Sid"] = ((int)u["Sid"]).ToString(),
                    ["RealName"] = u["RealName"],
                    ["Sex"] = u["Sex"],
                    ["SNO"] = u["SNO"],
                    ["SchoolName"] = u["SchoolName"],
                    ["MajorName"] = u["MajorName"],
                    ["CreateTime"] = a["CreateTime"],
                    ["IdentityType"] = u["IdentityType"],
                });
            }
            return list;
        }

        /// <summary>
        /// Passes (state 0) or refuses (any other state) a waiting application. Passing adds the user
        /// to the class's students; InsertFaild when they are in it already. ServerNotFond when the
        /// application is unknown or handled.
        /// </summary>
        static object PassApply(Call c)
        {
            JObject a = c.Store.FindById("applies", c.Int("id"));
            if (a == null || (int)a["State"] != 0)
                return Result.Fail(ErrorCode.ServerNotFond);
            JObject cls = c.Store.FindById("classes", (int)a["Cid"]);
            if (cls == null)
                return Result.Fail(ErrorCode.ServerNotFond);
            int uid = (int)a["Uid"];
            if (c.Int("state") != 0)
            {
                a["State"] = 2;
                return Result.Ok();
            }
            a["State"] = 1;
            var students = Ids(cls["StuIDs"]);
            if (students.Contains(uid))
                return Result.Fail(ErrorCode.InsertFaild);
            students.Add(uid);
            cls["StuIDs"] = Join(students);
            return Result.Ok();
        }

        /// <summary>The teacher follows the class (joins its teachers); DuplicationData when already one of them.</summary>
        static object TeacherFollow(Call c)
        {
            JObject cls = c.Store.FindById("classes", c.Int("cid"));
            int uid = c.Int("uid");
            if (cls == null)
                return Result.Fail(ErrorCode.ServerNotFond);
            var teachers = Ids(cls["TeaIDs"]);
            if (teachers.Contains(uid))
                return Result.Fail(ErrorCode.DuplicationData);
            teachers.Add(uid);
            cls["TeaIDs"] = Join(teachers);
            return Result.Ok();
        }

        /// <summary>
        /// Takes the user out of the class (its students, or its following teachers); ServerNotFond
        /// when they are not in it. The creator cannot be taken out.
        /// </summary>
        static object UnClassUser(Call c)
        {
            JObject cls = c.Store.FindById("classes", c.Int("cid"));
            int uid = c.Int("uid");
            if (cls == null)
                return Result.Fail(ErrorCode.ServerNotFond);
            var students = Ids(cls["StuIDs"]);
            var teachers = Ids(cls["TeaIDs"]);
            if (students.Remove(uid))
                cls["StuIDs"] = Join(students);
            else if (uid != (int)cls["TeaID"] && teachers.Remove(uid))
                cls["TeaIDs"] = Join(teachers);
            else
                return Result.Fail(ErrorCode.ServerNotFond);
            return Result.Ok();
        }
    }
}
