// Part of the replacement for the platform's web server: the routes the app calls at start-up and
// login. Each other group of routes has its own file like this one and one line in Server's constructor.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace PlatformServer
{
    public static class StartRoutes
    {
        public static void Add(Server s)
        {
            s.Get("getapk", AllApks);
            s.Get("getapkinfo", NewestApk);
            s.Get("session", SessionState);
            s.Post("weblogin", WebLogin);
            s.Get("userinfo/{uid}", UserInfo, auth: true);
            s.Get("logininfo-{uid}", LoginInfo, auth: true);
            s.Get("getschool", c => c.Store.Table("schools"));
            s.Get("getmajor", c => c.Store.Table("majors"));
            s.Get("getgrade", c => c.Store.Table("grades"));
            s.Get("resource/schoolcourse/{sid}", SchoolCourse, auth: true);
            s.Get("gettypeinfo", c => c.Store.Table("layers"));
            s.Get("getschoollore/{sid}", c => c.Store.Table("schoollores").Where(r => (int)r["SchoolID"] == c.Int("sid")));
        }

        /// <summary>Every apk info, newest VersionCode first (the app reads infos[0] as the newest).</summary>
        static object AllApks(Call c)
        {
            return c.Store.Table("apks").OrderByDescending(a => (int)a["VersionCode"]);
        }

        /// <summary>The newest apk info still in use (State 1), else the newest of all.</summary>
        static object NewestApk(Call c)
        {
            var apks = c.Store.Table("apks").OrderByDescending(a => (int)a["VersionCode"]).ToList();
            return apks.FirstOrDefault(a => (int)a["State"] == 1) ?? apks.FirstOrDefault();
        }

        /// <summary>Success with the user's ID when the cookies name a logged-in session, else ServerNotFond.</summary>
        static object SessionState(Call c)
        {
            JObject user = c.User;
            if (user == null)
                return Result.Fail(ErrorCode.ServerNotFond);
            return Result.Ok(((int)user["ID"]).ToString());
        }

        /// <summary>
        /// Form user (a login identifier) and pass (RegexUtility.MD5Encrypt32 of the password,
        /// compared with the login's stored credential). Success regenerates the session for that
        /// user and answers the UserInfo in json; a failure keeps the request's session (or starts
        /// a guest one). Both cookies are sent either way.
        /// </summary>
        static object WebLogin(Call c)
        {
            string user = c.Str("user") ?? "";
            string pass = c.Str("pass") ?? "";
            JObject login = c.Store.Table("logins").FirstOrDefault(l => (string)l["identifier"] == user);
            JObject result;
            if (login == null)
            {
                result = Result.Fail(ErrorCode.ServerNotFond);
            }
            else if (!string.Equals((string)login["credential"], pass, StringComparison.OrdinalIgnoreCase))
            {
                result = Result.Fail(ErrorCode.PasswordError);
            }
            else
            {
                JObject row = c.Store.FindById("users", (int)login["USER_ID"]);
                string ip = c.Request.RemoteEndPoint.Address.ToString();
                login["LAST_IP"] = ip;
                row["LastIP"] = ip;
                if (c.Session != null)
                    c.Server.Sessions.Remove(c.Session);
                c.Session = c.Server.Sessions.Create((int)row["ID"]);
                result = Result.Ok(c.Store.UserInfo(row, login, true));
            }
            if (c.Session == null)
                c.Session = c.Server.Sessions.Create(0);
            c.SendSessionCookies();
            return result;
        }

        /// <summary>A user as UserInfo; the credential only for the session's own user.</summary>
        static object UserInfo(Call c)
        {
            JObject user = c.Store.FindById("users", c.Int("uid"));
            if (user == null)
                return null;
            return c.Store.UserInfo(user, null, (int)user["ID"] == (int)c.User["ID"]);
        }

        /// <summary>The logins (LoginInfo[]) of the session's own user; another user's are not given.</summary>
        static object LoginInfo(Call c)
        {
            int uid = c.Int("uid");
            if (uid != (int)c.User["ID"])
                return new JArray();
            return c.Store.Table("logins").Where(l => (int)l["USER_ID"] == uid);
        }

        /// <summary>
        /// Success, with the school's own (individualization) courses in json, when the school has
        /// any; else ServerNotFond.
        /// </summary>
        static object SchoolCourse(Call c)
        {
            int sid = c.Int("sid");
            var courses = c.Store.Table("indicourses").Where(r => (int)r["Sid"] == sid).ToList();
            if (courses.Count == 0)
                return Result.Fail(ErrorCode.ServerNotFond);
            return Result.Ok(courses);
        }
    }
}
