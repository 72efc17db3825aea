// Part of the replacement for the platform's web server: the account routes — phone codes,
// register, bind, set and change password, edit the user's info, authorize a web login.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace PlatformServer
{
    /// <summary>
    /// Seeded from seed-accounts.json beside the program. Table "smscodes": the codes sent by SMS (ID, phone, code, time in unix seconds, verified: the
    /// unix time the code was checked right, 0 before). A sent code is printed on the console (the
    /// SMS the user gets). Table "courses": the courses of a major department (ID, Mid, Name); a
    /// major's DID names its department. Table "weblogins": web logins a signed-in user authorized
    /// (ID, Code, Uid, Time).
    /// </summary>
    public static class AccountRoutes
    {
        /// <summary>A code can be checked for 5 minutes after it is sent.</summary>
        const int CodeSeconds = 300;
        /// <summary>A checked code lets its phone register, bind or set a password for 10 minutes.</summary>
        const int VerifiedSeconds = 600;

        static readonly Random random = new Random();

        public static void Add(Server s)
        {
            string seed = Path.Combine(AppContext.BaseDirectory, "seed-accounts.json");
            foreach (var p in JObject.Parse(File.ReadAllText(seed)).Properties())
                if (p.Value is JArray rows)
                    foreach (JObject row in rows)
                        s.Store.Add(p.Name, row);
            s.Get("hasidentifier-{user}", HasIdentifier);
            s.Post("sendcode", SendCode);
            s.Get("getcode/{phone}/{code}", CheckCode);
            s.Get("getcourse", c => c.Store.Table("courses"));
            s.Post("register", Register);
            s.Post("setpassword", SetPassword);
            s.Post("changepassword", ChangePassword, auth: true);
            s.Post("bind", Bind, auth: true);
            s.Post("seruserinfo", SetUserInfo, auth: true);
            s.Post("mobweblogin", MobWebLogin, auth: true);
        }

        static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        static JObject Login(Call c, string identifier)
        {
            return c.Store.Table("logins").FirstOrDefault(l => (string)l["identifier"] == identifier);
        }

        /// <summary>Success when no login has that identifier (it is free to register), else DuplicationData.</summary>
        static object HasIdentifier(Call c)
        {
            return Login(c, c.Str("user")) == null ? Result.Ok() : Result.Fail(ErrorCode.DuplicationData);
        }

        /// <summary>
        /// Form phone (and type "findback" to find a password back or bind a phone). Without a type
        /// the phone must not be registered yet (else error 3). Sends a new 6-digit code: keeps it
        /// and prints it; answers SMessageInfo with Message "OK".
        /// </summary>
        static object SendCode(Call c)
        {
            string phone = c.Str("phone") ?? "";
            if (phone.Length != 11 || !phone.All(char.IsDigit))
                return new JObject { ["error"] = ErrorCode.ServerNotFond.ToString(), ["Message"] = "isv.MOBILE_NUMBER_ILLEGAL" };
            if (c.Str("type") != "findback" && Login(c, phone) != null)
                return new JObject { ["error"] = ErrorCode.OutOfRange.ToString(), ["Message"] = "isv.MOBILE_NUMBER_REGISTERED" };
            string code;
            lock (random)
                code = random.Next(0, 1000000).ToString("D6");
            c.Store.Add("smscodes", new JObject { ["phone"] = phone, ["code"] = code, ["time"] = Now(), ["verified"] = 0 });
            Console.WriteLine("SMS to {0}: code {1}", phone, code);
            string id = Guid.NewGuid().ToString("N");
            return new JObject { ["error"] = "0", ["Message"] = "OK", ["Code"] = "OK", ["RequestId"] = id, ["BizId"] = id };
        }

        static JObject LastCode(Call c, string phone)
        {
            return c.Store.Table("smscodes").LastOrDefault(r => (string)r["phone"] == phone);
        }

        /// <summary>
        /// Success when code is the last one sent to phone (which is then verified); error 2 when
        /// it is not, 3 when it is older than 5 minutes.
        /// </summary>
        static object CheckCode(Call c)
        {
            JObject sent = LastCode(c, c.Str("phone"));
            if (sent == null || (string)sent["code"] != c.Str("code"))
                return Result.Fail(ErrorCode.PasswordError);
            if (Now() - (long)sent["time"] > CodeSeconds)
                return Result.Fail(ErrorCode.OutOfRange);
            sent["verified"] = Now();
            return Result.Ok();
        }

        /// <summary>Whether a code sent to phone was checked right in the last 10 minutes.</summary>
        static bool Verified(Call c, string phone)
        {
            JObject sent = LastCode(c, phone);
            return sent != null && (long)sent["verified"] != 0 && Now() - (long)sent["verified"] <= VerifiedSeconds;
        }

        static JObject NewLogin(Call c, int loginType, string identifier, string credential, int uid)
        {
            return c.Store.Add("logins", new JObject
            {
                ["identity_type"] = loginType + 3,
                ["identifier"] = identifier,
                ["credential"] = credential,
                ["REG_TIME"] = Now(),
                ["REG_IP"] = c.Request.RemoteEndPoint.Address.ToString(),
                ["LAST_IP"] = c.Request.RemoteEndPoint.Address.ToString(),
                ["USER_ID"] = uid
            });
        }

        static string NameOf(Call c, string table, int id)
        {
            JObject row = c.Store.FindById(table, id);
            return row == null ? null : (string)row["Name"];
        }

        /// <summary>
        /// Form json: the UserInfo filled in by the registration screens. A taken identifier gives
        /// DuplicationData; a phone needs a code checked right first (else InsertFaild). Stores the
        /// user and its login and answers the UserInfo in json.
        /// </summary>
        static object Register(Call c)
        {
            JObject info = JObject.Parse(c.Str("json") ?? "{}");
            string identifier = (string)info["Identifier"];
            int loginType = (int?)info["LoginType"] ?? 0;
            if (string.IsNullOrEmpty(identifier) || string.IsNullOrEmpty((string)info["Credential"]))
                return Result.Fail(ErrorCode.InsertFaild);
            if (Login(c, identifier) != null)
                return Result.Fail(ErrorCode.DuplicationData);
            if (loginType == 0 && !Verified(c, identifier))
                return Result.Fail(ErrorCode.InsertFaild);
            string ip = c.Request.RemoteEndPoint.Address.ToString();
            JObject user = c.Store.Add("users", new JObject
            {
                ["RealName"] = info["RealName"],
                ["Name"] = info["RealName"],
                ["Sex"] = info["Sex"],
                ["RegTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                ["RegIP"] = ip,
                ["LastIP"] = ip,
                ["IdentityType"] = info["IdentityType"],
                ["Sid"] = info["Sid"],
                ["SchoolName"] = NameOf(c, "schools", (int?)info["Sid"] ?? 0),
                ["SNO"] = info["SNO"],
                ["MajorID"] = info["MajorID"],
                ["MajorName"] = NameOf(c, "majors", (int?)info["MajorID"] ?? 0),
                ["GradeID"] = info["GradeID"],
                ["CourseIDs"] = info["CourseIDs"] ?? "",
                ["Headpath"] = ""
            });
            JObject login = NewLogin(c, loginType, identifier, (string)info["Credential"], (int)user["ID"]);
            return Result.Ok(c.Store.UserInfo(user, login, true));
        }

        /// <summary>
        /// Form user (a phone) and pass (the new credential). The phone needs a code checked right
        /// first (ServerNotFond when it has no login, PasswordError when unchecked); the same
        /// credential again gives UpdateFaild. The checked code is used up.
        /// </summary>
        static object SetPassword(Call c)
        {
            string phone = c.Str("user");
            JObject login = Login(c, phone);
            if (login == null || (int)login["identity_type"] != 3)
                return Result.Fail(ErrorCode.ServerNotFond);
            if (!Verified(c, phone))
                return Result.Fail(ErrorCode.PasswordError);
            string pass = c.Str("pass") ?? "";
            if (string.Equals((string)login["credential"], pass, StringComparison.OrdinalIgnoreCase))
                return Result.Fail(ErrorCode.UpdateFaild);
            login["credential"] = pass;
            LastCode(c, phone)["verified"] = 0;
            return Result.Ok();
        }

        /// <summary>
        /// Form oldpass, user and pass: user must be a login of the session's user (else
        /// ServerNotFond) whose credential is oldpass (else PasswordError).
        /// </summary>
        static object ChangePassword(Call c)
        {
            JObject login = Login(c, c.Str("user"));
            if (login == null || (int)login["USER_ID"] != (int)c.User["ID"])
                return Result.Fail(ErrorCode.ServerNotFond);
            if (!string.Equals((string)login["credential"], c.Str("oldpass"), StringComparison.OrdinalIgnoreCase))
                return Result.Fail(ErrorCode.PasswordError);
            login["credential"] = c.Str("pass") ?? "";
            return Result.Ok();
        }

        /// <summary>
        /// Form json {ID, LoginType, Identity, Credential}: adds a login to the session's own user.
        /// A taken identifier gives DuplicationData; a login type the user already has, an empty
        /// identifier or a phone without a code checked right gives InsertFaild.
        /// </summary>
        static object Bind(Call c)
        {
            JObject info = JObject.Parse(c.Str("json") ?? "{}");
            int uid = (int)c.User["ID"];
            string identifier = (string)info["Identity"];
            int loginType = (int?)info["LoginType"] ?? 0;
            if ((int?)info["ID"] != uid)
                return Result.Fail(ErrorCode.UpdateFaild);
            if (string.IsNullOrEmpty(identifier))
                return Result.Fail(ErrorCode.InsertFaild);
            if (Login(c, identifier) != null)
                return Result.Fail(ErrorCode.DuplicationData);
            if (c.Store.Table("logins").Any(l => (int)l["USER_ID"] == uid && (int)l["identity_type"] == loginType + 3))
                return Result.Fail(ErrorCode.InsertFaild);
            if (loginType == 0 && !Verified(c, identifier))
                return Result.Fail(ErrorCode.InsertFaild);
            NewLogin(c, loginType, identifier, (string)info["Credential"], uid);
            return Result.Ok();
        }

        /// <summary>
        /// Form json: the edited UserInfo of the session's own user (else UpdateFaild); stores its
        /// RealName, Sex, SNO, MajorID (and the major's name) and Headpath.
        /// </summary>
        static object SetUserInfo(Call c)
        {
            JObject info = JObject.Parse(c.Str("json") ?? "{}");
            JObject user = c.User;
            if ((int?)info["ID"] != (int)user["ID"])
                return Result.Fail(ErrorCode.UpdateFaild);
            user["RealName"] = info["RealName"];
            user["Sex"] = info["Sex"];
            user["SNO"] = info["SNO"];
            user["MajorID"] = info["MajorID"];
            user["MajorName"] = NameOf(c, "majors", (int?)info["MajorID"] ?? 0);
            user["Headpath"] = info["Headpath"] ?? "";
            return Result.Ok();
        }

        /// <summary>
        /// Form json {Uid, Code}: the session's own user authorizes the web login of the 32-letter
        /// code (kept in "weblogins"); another Uid or code gives ServerNotFond.
        /// </summary>
        static object MobWebLogin(Call c)
        {
            JObject info = JObject.Parse(c.Str("json") ?? "{}");
            string code = (string)info["Code"] ?? "";
            if ((int?)info["Uid"] != (int)c.User["ID"] || code.Length != 32)
                return Result.Fail(ErrorCode.ServerNotFond);
            c.Store.Add("weblogins", new JObject { ["Code"] = code, ["Uid"] = c.User["ID"], ["Time"] = Now() });
            return Result.Ok();
        }
    }
}
