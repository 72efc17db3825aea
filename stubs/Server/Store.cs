// Part of the replacement for the platform's web server: the in-memory store, seeded from seed.json.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PlatformServer
{
    /// <summary>
    /// Tables of JSON rows (users, logins, schools, majors, grades, apks, ...), each row with an
    /// integer "ID". The field names are those of the app's data classes, so a row is answered as
    /// it is stored unless a route says otherwise.
    /// </summary>
    public sealed class Store
    {
        readonly Dictionary<string, List<JObject>> tables = new Dictionary<string, List<JObject>>();

        /// <summary>Every array property of the seed's root object becomes a table.</summary>
        public static Store Load(string seedPath)
        {
            var store = new Store();
            var root = JObject.Parse(File.ReadAllText(seedPath));
            foreach (var p in root.Properties())
                if (p.Value is JArray arr)
                    store.tables[p.Name] = arr.OfType<JObject>().ToList();
            return store;
        }

        /// <summary>The rows of a table; an unknown table is created empty.</summary>
        public List<JObject> Table(string name)
        {
            List<JObject> t;
            if (!tables.TryGetValue(name, out t))
                tables[name] = t = new List<JObject>();
            return t;
        }

        public JObject FindById(string table, int id)
        {
            return Table(table).FirstOrDefault(r => (int?)r["ID"] == id);
        }

        /// <summary>Adds a row, giving it the next free ID when it has none.</summary>
        public JObject Add(string table, JObject row)
        {
            var t = Table(table);
            if (row["ID"] == null || (int)row["ID"] == 0)
                row["ID"] = t.Count == 0 ? 1 : t.Max(r => (int?)r["ID"] ?? 0) + 1;
            t.Add(row);
            return row;
        }

        /// <summary>Sets one field of the apk info with that VersionCode (command line --stop-use / --maintain).</summary>
        public void MarkApk(int versionCode, string field, int value)
        {
            foreach (var apk in Table("apks").Where(a => (int)a["VersionCode"] == versionCode))
                apk[field] = value;
        }

        /// <summary>
        /// A user as the app's UserInfo: the user row plus Identifier, LoginType and, when
        /// withCredential, Credential of the given login (the user's first login if null).
        /// A login's identity_type (LoginInfo: 3 phone, 4 QQ, 5 WeChat) is LoginType + 3.
        /// </summary>
        public JObject UserInfo(JObject user, JObject login, bool withCredential)
        {
            var info = (JObject)user.DeepClone();
            login = login ?? Table("logins").FirstOrDefault(l => (int)l["USER_ID"] == (int)user["ID"]);
            if (login != null)
            {
                info["Identifier"] = login["identifier"];
                info["LoginType"] = (int)login["identity_type"] - 3;
                if (withCredential)
                    info["Credential"] = login["credential"];
            }
            return info;
        }
    }

    /// <summary>
    /// The app's ResultData: {"error": code as text, "json": text}. error "0" is success; json
    /// carries a value or the JSON text of an object.
    /// </summary>
    public static class Result
    {
        public static JObject Ok(object json = null)
        {
            return Make(ErrorCode.Success, json);
        }

        public static JObject Fail(int code, object json = null)
        {
            return Make(code, json);
        }

        static JObject Make(int code, object json)
        {
            string text = json == null ? "" : json as string ?? JsonConvert.SerializeObject(json);
            return new JObject { ["error"] = code.ToString(), ["json"] = text };
        }
    }

    /// <summary>The numbers of the app's ServerErrorCode, as the server sends them in "error".</summary>
    public static class ErrorCode
    {
        public const int Success = 0;
        public const int ServerNotFond = 1;
        public const int PasswordError = 2;
        public const int OutOfRange = 3;
        public const int InsertFaild = 4;
        public const int DuplicationData = 5;
        public const int UpdateFaild = 6;
        public const int InClass = 7;
    }
}
