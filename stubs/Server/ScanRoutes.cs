// Part of the replacement for the platform's web server: the routes of the QR and AR scans and the
// model view, the web view's page messages and uploads. Lore QR links live in the table
// "loreqrcodes" (loreid, link, md5), materials' models in "itemmodels" (MatID and the ModelInfo
// fields), scores a page sends in "taskloresourcedata", uploads in "files" (ID, md5, name, Url) with
// their bytes under FilesDir/upload (and upload/ico), served by FileRoutes.
using System;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PlatformServer
{
    public static class ScanRoutes
    {
        public static void Add(Server s)
        {
            s.Post("getloreqrcode", GetLoreQRCode);
            s.Post("setloreqrcode", SetLoreQRCode, auth: true);
            s.Get("qrschoollore-{sid}", c => c.Store.Table("schoollores").Where(r => (int)r["SchoolID"] == c.Int("sid")));
            s.Routes.Add("GET", s.Config.Material + "getitemmodel/{id}/{lang}", c => c.Store.Table("itemmodels").Where(r => (int)r["MatID"] == c.Int("id")));
            s.Post("taskbook/setusertaskloresourcedata", SetTaskLoreSourceData, auth: true);
            s.Get("checkmd5/{md5}", c => Result.Ok((string)c.Store.Table("files").FirstOrDefault(r => (string)r["md5"] == c.Str("md5"))?["ID"] ?? "Null"));
            s.Post("uploadfile", UploadFile);
        }

        /// <summary>Stores the user's score of one task lore source, replacing the one sent before.</summary>
        static object SetTaskLoreSourceData(Call c)
        {
            int uid = (int)c.User["ID"];
            var rows = c.Store.Table("taskloresourcedata");
            rows.RemoveAll(r => (int)r["uid"] == uid && (int)r["taskid"] == c.Int("taskid") && (int)r["loreid"] == c.Int("loreid")
                && (int)r["artid"] == c.Int("artid") && (string)r["kind"] == c.Str("kind") && (string)r["md5"] == c.Str("md5"));
            var row = new JObject { ["uid"] = uid };
            foreach (string key in new[] { "taskid", "loreid", "artid", "mode" })
                row[key] = c.Int(key);
            foreach (string key in new[] { "dir", "kind", "md5" })
                row[key] = c.Str(key);
            row["score"] = float.Parse(c.Str("score") ?? "0", System.Globalization.CultureInfo.InvariantCulture);
            row["usetime"] = double.Parse(c.Str("usetime") ?? "0", System.Globalization.CultureInfo.InvariantCulture);
            c.Store.Add("taskloresourcedata", row);
            return Result.Ok();
        }

        /// <summary>
        /// FileResultData: type "have" names a kept file by fileid; "nohave" sends the file (multipart
        /// field "file"), kept as upload/MD5.ext and, where the app reads a head icon (GetImage), as
        /// upload/ico/MD5.ext. The answer's json is the file's ID and Url.
        /// </summary>
        static object UploadFile(Call c)
        {
            var fields = c.Request.ContentType != null && c.Request.ContentType.StartsWith("multipart/form-data")
                ? Multipart(c).ToDictionary(p => p.Name, p => p.Data) : c.Form.AllKeys.ToDictionary(k => k, k => Encoding.UTF8.GetBytes(c.Form[k]));
            Func<string, string> text = k => fields.ContainsKey(k) ? Encoding.UTF8.GetString(fields[k]) : null;
            JObject file = null;
            if (text("type") == "have")
                file = c.Store.FindById("files", int.TryParse(text("fileid"), out int id) ? id : 0);
            else if (text("type") == "nohave" && fields.ContainsKey("file") && text("filename") != null)
            {
                string ext = text("filetype") ?? Path.GetExtension(text("filename"));
                string md5 = Keep(c, fields["file"], ext, "upload", "upload/ico");
                file = c.Store.Table("files").FirstOrDefault(r => (string)r["md5"] == md5)
                    ?? c.Store.Add("files", new JObject { ["md5"] = md5, ["name"] = text("filename"), ["Url"] = "upload/" + md5 + ext });
            }
            if (file == null)
                return Result.Fail(ErrorCode.InsertFaild);
            return new JObject { ["error"] = "0", ["json"] = new JObject { ["ID"] = file["ID"], ["Url"] = file["Url"] } };
        }

        /// <summary>Keeps bytes as MD5.ext in each folder under FilesDir and answers their MD5.</summary>
        internal static string Keep(Call c, byte[] bytes, string ext, params string[] folders)
        {
            string md5 = LibraryRoutes.Md5(bytes);
            foreach (string folder in folders)
            {
                Directory.CreateDirectory(Path.Combine(c.Server.FilesDir, folder));
                File.WriteAllBytes(Path.Combine(c.Server.FilesDir, folder, md5 + ext), bytes);
            }
            return md5;
        }

        /// <summary>The parts of a multipart/form-data body: field name, file name (null for a plain field) and bytes.</summary>
        internal static System.Collections.Generic.List<(string Name, string FileName, byte[] Data)> Multipart(Call c)
        {
            string boundary = c.Request.ContentType.Split(new[] { "boundary=" }, StringSplitOptions.None)[1].Trim('"');
            byte[] body;
            using (var ms = new MemoryStream())
            {
                c.Request.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }
            var parts = new System.Collections.Generic.List<(string Name, string FileName, byte[] Data)>();
            byte[] mark = Encoding.ASCII.GetBytes("--" + boundary);
            int at = body.AsSpan().IndexOf(mark);
            while (at >= 0)
            {
                int start = at + mark.Length + 2;
                int next = start > body.Length ? -1 : body.AsSpan(start).IndexOf(mark);
                if (next < 0)
                    break;
                next += start;
                int headEnd = body.AsSpan(start, next - start).IndexOf(Encoding.ASCII.GetBytes("\r\n\r\n"));
                string head = Encoding.UTF8.GetString(body, start, headEnd);
                int name = head.IndexOf("name=\"") + 6, file = head.IndexOf("filename=\"") + 10;
                int dataStart = start + headEnd + 4;
                parts.Add((head.Substring(name, head.IndexOf('"', name) - name), file < 10 ? null : head.Substring(file, head.IndexOf('"', file) - file),
                    body.AsSpan(dataStart, next - 2 - dataStart).ToArray()));
                at = next;
            }
            return parts;
        }

        /// <summary>
        /// The lore of a scanned link (QrResultData): its LoreID, md5 (a personal video's, else
        /// empty) and SchoolID, the asking user's school when it holds the lore, else the first
        /// school that does (0 when none). Null for an unknown link.
        /// </summary>
        static object GetLoreQRCode(Call c)
        {
            string link = c.Str("link");
            JObject code = c.Store.Table("loreqrcodes").FirstOrDefault(r => (string)r["link"] == link);
            if (code == null)
                return null;
            int lore = (int)code["loreid"];
            var schools = c.Store.Table("schoollores").Where(r => (int)r["LoreID"] == lore).Select(r => (int)r["SchoolID"]).ToList();
            JObject user = c.User;
            int sid = user != null && schools.Contains((int)user["Sid"]) ? (int)user["Sid"] : schools.FirstOrDefault();
            return new JObject { ["LoreID"] = lore, ["SchoolID"] = sid, ["md5"] = (string)code["md5"] ?? "" };
        }

        /// <summary>Form json: LoreUrl[] (loreid, link). Each link is stored for its lore, replacing the lore's old link.</summary>
        static object SetLoreQRCode(Call c)
        {
            JArray urls = JsonConvert.DeserializeObject<JArray>(c.Str("json") ?? "[]");
            foreach (JObject url in urls.OfType<JObject>())
            {
                int lore = (int)url["loreid"];
                JObject code = c.Store.Table("loreqrcodes").FirstOrDefault(r => (int)r["loreid"] == lore);
                if (code == null)
                    c.Store.Add("loreqrcodes", new JObject { ["loreid"] = lore, ["link"] = (string)url["link"] });
                else
                    code["link"] = (string)url["link"];
            }
            return Result.Ok();
        }
    }
}
