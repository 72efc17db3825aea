// Part of the replacement for the platform's web server: the source and lore library, movies, lore
// articles and the model looker's files. Its seed is seed-library.json beside the
// program; the files of its sources are made from that seed into FilesDir/source, named by their
// MD5 and type, and its other kept files (libraryfiles) under FilesDir.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace PlatformServer
{
    public static class LibraryRoutes
    {
        /// <summary>Rows a page of the library lists.</summary>
        public const int PageSize = 10;

        public static void Add(Server s)
        {
            Seed(s, Path.Combine(AppContext.BaseDirectory, "seed-library.json"));
            s.Get("getsourceinfo/{tid}/{type}", SourceInfo);
            s.Get("getsourcesearch-{page}-{search}-{type}", SourceSearch);
            s.Get("getsourcetypecopy", c => c.Store.Table("sourcetypes"));
            s.Get("gettotalloresource", TotalLoreSource);
            s.Get("movielook-{id}", MovieLook);
            s.Get("movielookcopy-{id}", MovieLook);
            s.Get("lorelib/getarticle/{search}/{page}", ArticleSearch);
            s.Get("lorelib/getlorearticle/{tid}", c => Articles(c).Where(a => (int)a["LoreID"] == c.Int("tid")));
            s.Get("getarticlelore", c => Articles(c).Select(a => (int)a["LoreID"]).Distinct().Select(id => new JObject { ["LoreID"] = id }));
            s.Get("taskbook/training", c => c.Store.Table("coursemenus"));
            s.Get("lessonpre/getusercata/{uid}/{course}/{cata}", UserCatalogue, auth: true);
            s.Get("lessonpre/getchapter/{course}", c => Menu(c, "mychapter"));
            s.Get("lessonpre/getcourselore/{course}", c => Menu(c, "mylore"));
            s.Get("lessonpre/getlorearticle/{lore}/{type}", c => Articles(c).Where(a => (int)a["LoreID"] == c.Int("lore")));
            s.Get("lessonpre/getuseropelog/art", c => Articles(c).Where(a => (int)a["CURUID"] == (int)c.User["ID"]), auth: true);
            s.Routes.Add("GET", s.Config.ServerPath + "storage/walkclass/XML/{*file}", LookerFile).RunOnHead = true;
        }

        /// <summary>The looker's Catalogue.xml, maintree and chapters' Introduce.xml (GetServerXMLUrl), kept in FilesDir/xml.</summary>
        static object LookerFile(Call c)
        {
            string root = Path.GetFullPath(Path.Combine(c.Server.FilesDir, "xml"));
            string path = Path.GetFullPath(Path.Combine(root, c.Str("file")));
            if (!path.StartsWith(root + Path.DirectorySeparatorChar) || !File.Exists(path))
                return Answer.Status(404, "{\"message\":\"Not Found\"}");
            return Answer.Bytes(File.ReadAllBytes(path), "application/octet-stream");
        }

        /// <summary>
        /// Loads the seed's tables into the store, writes each row of "libraryfiles" (path under FilesDir)
        /// and makes each source file, as Content gives them. MD5 and SourceID are filled in.
        /// </summary>
        static void Seed(Server s, string path)
        {
            if (!File.Exists(path))
                return;
            var root = JObject.Parse(File.ReadAllText(path));
            foreach (var p in root.Properties())
                if (p.Value is JArray arr)
                    foreach (JObject row in arr.OfType<JObject>())
                        s.Store.Add(p.Name, row);
            foreach (var file in s.Store.Table("libraryfiles"))
            {
                string name = Path.Combine(s.FilesDir, (string)file["path"]);
                Directory.CreateDirectory(Path.GetDirectoryName(name));
                File.WriteAllBytes(name, Content(file, (string)file["path"]));
            }
            string dir = Path.Combine(s.FilesDir, "source");
            Directory.CreateDirectory(dir);
            foreach (var source in s.Store.Table("sources"))
            {
                foreach (JObject file in (JArray)source["file"] ?? new JArray())
                {
                    byte[] bytes = Content(file, (string)file["Name"]);
                    string md5 = Md5(bytes);
                    File.WriteAllBytes(Path.Combine(dir, md5 + (string)file["Type"]), bytes);
                    file["MD5"] = md5;
                    file["SourceID"] = source["id"].ToString();
                    file.Remove("seconds");
                    file.Remove("text");
                }
            }
        }

        /// <summary>A seed file's bytes: "seconds" gives an MP4 of that length (named name), "text" that text.</summary>
        static byte[] Content(JObject file, string name)
        {
            return file["seconds"] != null ? Mp4((int)file["seconds"], name) : Encoding.UTF8.GetBytes((string)file["text"] ?? "");
        }

        /// <summary>The bytes' MD5 in lower-case hex, the name a kept file goes by.</summary>
        internal static string Md5(byte[] bytes)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(bytes).Select(b => b.ToString("x2")));
        }

        /// <summary>An MP4 of ftyp, moov with an mvhd of the given length (timescale 1000), and a free box naming it.</summary>
        static byte[] Mp4(int seconds, string name)
        {
            var o = new List<byte>();
            Action<uint> u32 = v => o.AddRange(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v });
            Action<string> tag = t => o.AddRange(Encoding.ASCII.GetBytes(t));
            u32(20); tag("ftyp"); tag("isom"); u32(0x200); tag("isom");
            u32(8 + 108); tag("moov");
            u32(108); tag("mvhd");
            u32(0); u32(0); u32(0); u32(1000); u32((uint)seconds * 1000);
            o.AddRange(new byte[80]);
            byte[] text = Encoding.UTF8.GetBytes(new string('.', 128) + name);
            u32((uint)(8 + text.Length)); tag("free"); o.AddRange(text);
            return o.ToArray();
        }

        /// <summary>The sources of one type (RequireSourceType: 1 label, 2 movie, 3 other).</summary>
        static IEnumerable<JObject> Sources(Call c, int type)
        {
            return c.Store.Table("sources").Where(r => (int)r["type"] == type);
        }

        /// <summary>SourcesInfo[] of the lore point tid and the type.</summary>
        static object SourceInfo(Call c)
        {
            return Sources(c, c.Int("type")).Where(r => (int)r["tid"] == c.Int("tid"));
        }

        /// <summary>
        /// SourcesInfo[] of the type whose name holds the search, in any case ("null" for all), newest first,
        /// one page of PageSize: pages count from 1, and 0 is the first page too.
        /// </summary>
        static object SourceSearch(Call c)
        {
            string search = c.Str("search");
            var rows = Sources(c, c.Int("type"));
            if (search != "null")
                rows = rows.Where(r => ((string)r["sourceName"] ?? "").Contains(search, StringComparison.OrdinalIgnoreCase));
            return Page(rows.OrderByDescending(r => (string)r["createtime"]), c.Int("page"));
        }

        static IEnumerable<JObject> Page(IEnumerable<JObject> rows, int page)
        {
            return rows.Skip(Math.Max(page - 1, 0) * PageSize).Take(PageSize);
        }

        /// <summary>
        /// LoreSource[]: each lore point that has sources, with the source type ids (stid) it has,
        /// comma separated in order.
        /// </summary>
        static object TotalLoreSource(Call c)
        {
            return c.Store.Table("sources").GroupBy(r => (int)r["tid"]).OrderBy(g => g.Key).Select(g => new JObject
            {
                ["LoreID"] = g.Key,
                ["SourceTypeIDs"] = string.Join(",", g.Select(r => (int)r["stid"]).Distinct().OrderBy(x => x))
            });
        }

        /// <summary>Counts one look at the source id; Success with the new count, else ServerNotFond.</summary>
        static object MovieLook(Call c)
        {
            JObject source = c.Store.Table("sources").FirstOrDefault(r => (int)r["id"] == c.Int("id"));
            if (source == null)
                return Result.Fail(ErrorCode.ServerNotFond);
            source["look"] = (int)source["look"] + 1;
            return Result.Ok(((int)source["look"]).ToString());
        }

        static IEnumerable<JObject> Articles(Call c)
        {
            return c.Store.Table("lorearticles");
        }

        /// <summary>PageArticle: the articles whose title holds the search, in any case ("nul" for all), one page of PageSize.</summary>
        static object ArticleSearch(Call c)
        {
            string search = c.Str("search");
            var rows = Articles(c);
            if (search != "nul")
                rows = rows.Where(a => ((string)a["Title"] ?? "").Contains(search, StringComparison.OrdinalIgnoreCase));
            return new JObject { ["data"] = new JArray(Page(rows.OrderBy(a => (int)a["ArtID"]), c.Int("page"))) };
        }

        /// <summary>The catalogue rows (LoreMenuInfo) of the course with that Dir.</summary>
        static object Menu(Call c, string dir)
        {
            return c.Store.Table("loremenus").Where(m => (int)m["CourseID"] == c.Int("course") && (string)m["Dir"] == dir);
        }

        /// <summary>
        /// The catalogue of the course, chapters and lore points: "my" the user's own (rows with his
        /// Uid), "nul" the school's (Uid 0). Only the session's own user's is given.
        /// </summary>
        static object UserCatalogue(Call c)
        {
            int uid = c.Int("uid");
            if (uid != (int)c.User["ID"])
                return new JArray();
            int owner = c.Str("cata") == "my" ? uid : 0;
            return c.Store.Table("loremenus").Where(m => (int)m["CourseID"] == c.Int("course") && (int)m["Uid"] == owner);
        }
    }
}
