// Replacement for the platform's web server (not part of the app): answers the routes the app builds
// from Config.GetServerUrl, on 127.0.0.1, from an in-memory store seeded from seed.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PlatformServer
{
    /// <summary>
    /// The server: a store, the sessions and a route table, served by HttpListener on 127.0.0.1.
    /// Usable in-process: <c>var s = new Server(); s.Start(port); ... s.Stop();</c>
    /// </summary>
    public sealed class Server
    {
        public readonly ServerConfig Config;
        public readonly Store Store;
        public readonly Sessions Sessions = new Sessions();
        public readonly RouteTable Routes = new RouteTable();
        /// <summary>Folder where uploads are kept and served from.</summary>
        public readonly string FilesDir;
        public int Port { get; private set; }

        HttpListener listener;
        Thread loop;

        /// <summary>
        /// seedPath and filesDir default to seed.json and files/ beside the program; Config.json
        /// beside the program gives the paths the app builds (ServerPath, Source, Material).
        /// </summary>
        public Server(string seedPath = null, string filesDir = null)
        {
            string dir = AppContext.BaseDirectory;
            Config = ServerConfig.Load(Path.Combine(dir, "Config.json"));
            Store = Store.Load(seedPath ?? Path.Combine(dir, "seed.json"));
            FilesDir = filesDir ?? Path.Combine(dir, "files");
            StartRoutes.Add(this);
            FileRoutes.Add(this);
            AccountRoutes.Add(this);
            ClassRoutes.Add(this);
            SystemRoutes.Add(this);
            MatchRoutes.Add(this);
            ExamRoutes.Add(this);
            ChatRoutes.Add(this);
            LibraryRoutes.Add(this);
            TaskRoutes.Add(this);
            ScanRoutes.Add(this);
        }

        /// <summary>Adds a GET route under ServerPath, e.g. Get("userinfo/{uid}", c => ...).</summary>
        public void Get(string route, Handler handler, bool auth = false)
        {
            Routes.Add("GET", Config.ServerPath + route, handler, auth);
        }

        /// <summary>Adds a POST route under ServerPath.</summary>
        public void Post(string route, Handler handler, bool auth = false)
        {
            Routes.Add("POST", Config.ServerPath + route, handler, auth);
        }

        public void Start(int port)
        {
            Port = port;
            listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            loop = new Thread(Loop) { IsBackground = true, Name = "server" };
            loop.Start();
        }

        public void Stop()
        {
            if (listener == null)
                return;
            listener.Stop();
            listener.Close();
            loop.Join();
            listener = null;
        }

        void Loop()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
            }
        }

        void Serve(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            var res = ctx.Response;
            Answer answer;
            try
            {
                answer = Dispatch(req);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                answer = Answer.Status(500, new JObject { ["message"] = e.Message });
            }
            try
            {
                res.StatusCode = answer.Code;
                res.ContentType = answer.ContentType;
                foreach (var h in answer.Headers)
                    res.Headers.Add(h.Key, h.Value);
                foreach (var c in answer.Cookies)
                    res.Headers.Add("Set-Cookie", c);
                res.ContentLength64 = answer.Body.Length;
                if (req.HttpMethod != "HEAD")
                    res.OutputStream.Write(answer.Body, 0, answer.Body.Length);
                res.Close();
            }
            catch (Exception)
            {
                res.Abort();
            }
            Console.WriteLine("{0} {1} {2}", req.HttpMethod, req.Url.PathAndQuery, answer.Code);
        }

        Answer Dispatch(HttpListenerRequest req)
        {
            string path = Uri.UnescapeDataString(req.Url.AbsolutePath.TrimStart('/'));
            // A HEAD asks about the GET of the same path (the app sends one before each WebGet).
            string method = req.HttpMethod == "HEAD" ? "GET" : req.HttpMethod;
            Dictionary<string, string> values;
            Route route = Routes.Match(method, path, out values);
            if (route == null)
                return Answer.Status(404, new JObject { ["message"] = "Not Found" });
            // The MD5-cache HEAD carries no Rabbit-MD5 header, so the app always fetches the GET.
            if (req.HttpMethod == "HEAD" && !route.RunOnHead)
                return Answer.Json(new JObject());
            lock (Store)
            {
                var call = new Call(this, req, values);
                if (route.Auth && call.User == null)
                    return Answer.Status(401, new JObject { ["message"] = "Unauthenticated." });
                object result = route.Handler(call);
                Answer answer = result as Answer ?? Answer.Json(result);
                answer.Cookies.AddRange(call.SetCookies);
                return answer;
            }
        }
    }

    /// <summary>The paths of src/Resources/Config.json that the app builds its URLs from.</summary>
    public sealed class ServerConfig
    {
        public int ServerPort = 5080;
        public string ServerPath = "";
        public string Source = "";
        public string Material = "";

        public static ServerConfig Load(string path)
        {
            if (!File.Exists(path))
                return new ServerConfig();
            return JsonConvert.DeserializeObject<ServerConfig>(File.ReadAllText(path));
        }
    }

    /// <summary>What a handler answers when a JSON body with status 200 is not enough.</summary>
    public sealed class Answer
    {
        public int Code = 200;
        public string ContentType = "application/json; charset=utf-8";
        public byte[] Body = new byte[0];
        public Dictionary<string, string> Headers = new Dictionary<string, string>();
        public List<string> Cookies = new List<string>();

        public static Answer Json(object value)
        {
            string text = value as string ?? JsonConvert.SerializeObject(value);
            return new Answer { Body = Encoding.UTF8.GetBytes(text) };
        }

        public static Answer Status(int code, object value)
        {
            Answer a = Json(value);
            a.Code = code;
            return a;
        }

        public static Answer Bytes(byte[] data, string contentType)
        {
            return new Answer { Body = data, ContentType = contentType };
        }
    }
}
