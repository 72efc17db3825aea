// Part of the replacement for the platform's web server: the route table and what a handler gets.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json.Linq;

namespace PlatformServer
{
    public delegate object Handler(Call call);

    public sealed class Route
    {
        public string Method;
        public Regex Pattern;
        public Handler Handler;
        /// <summary>Answered with 401 when the request's session has no user.</summary>
        public bool Auth;
        /// <summary>A HEAD runs the handler (files: the app reads Content-Length).</summary>
        public bool RunOnHead;
    }

    /// <summary>
    /// Method + path pattern → handler. "{name}" matches one path segment part, "{*name}" the rest
    /// of the path: "userinfo/{uid}", "logininfo-{uid}", "source/{*file}".
    /// </summary>
    public sealed class RouteTable
    {
        readonly List<Route> routes = new List<Route>();

        public Route Add(string method, string pattern, Handler handler, bool auth = false)
        {
            string rx = Regex.Replace(Regex.Escape(pattern), @"\\\{(\\\*)?(\w+)}", m =>
                string.Format(m.Groups[1].Success ? "(?<{0}>.+)" : "(?<{0}>[^/]+?)", m.Groups[2].Value));
            var route = new Route
            {
                Method = method,
                Pattern = new Regex("^" + rx + "$"),
                Handler = handler,
                Auth = auth
            };
            routes.Add(route);
            return route;
        }

        public Route Match(string method, string path, out Dictionary<string, string> values)
        {
            values = new Dictionary<string, string>();
            foreach (var r in routes)
            {
                if (r.Method != method)
                    continue;
                Match m = r.Pattern.Match(path);
                if (!m.Success)
                    continue;
                foreach (var name in r.Pattern.GetGroupNames())
                    if (!char.IsDigit(name[0]))
                        values[name] = m.Groups[name].Value;
                return r;
            }
            return null;
        }
    }

    /// <summary>One request as a handler sees it: route values, query, form, session and user.</summary>
    public sealed class Call
    {
        public readonly Server Server;
        public readonly Store Store;
        public readonly HttpListenerRequest Request;
        public readonly Dictionary<string, string> Values;
        public readonly NameValueCollection Query;
        public readonly NameValueCollection Form = new NameValueCollection();
        /// <summary>The session the request's cookies name, or null when they name none.</summary>
        public Session Session;
        /// <summary>Set-Cookie lines added to the answer.</summary>
        public readonly List<string> SetCookies = new List<string>();

        public Call(Server server, HttpListenerRequest request, Dictionary<string, string> values)
        {
            Server = server;
            Store = server.Store;
            Request = request;
            Values = values;
            Query = request.QueryString;
            if (request.HasEntityBody && request.ContentType != null &&
                request.ContentType.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
            {
                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                Form = HttpUtility.ParseQueryString(body, Encoding.UTF8);
            }
            Session = server.Sessions.Find(request.Headers["Cookie"]);
        }

        /// <summary>The logged-in user of the session, or null.</summary>
        public JObject User
        {
            get { return Session == null || Session.UserId == 0 ? null : Store.FindById("users", Session.UserId); }
        }

        /// <summary>A route value, else a form field, else a query parameter; null if none.</summary>
        public string Str(string name)
        {
            string v;
            if (Values.TryGetValue(name, out v))
                return v;
            return Form[name] ?? Query[name];
        }

        public int Int(string name)
        {
            int v;
            int.TryParse(Str(name), out v);
            return v;
        }

        /// <summary>Sends the session's cookies back (XSRF-TOKEN and platform_session).</summary>
        public void SendSessionCookies()
        {
            SetCookies.Add(string.Format("XSRF-TOKEN={0}; path=/", Session.Xsrf));
            SetCookies.Add(string.Format("platform_session={0}; path=/; httponly", Session.Id));
        }
    }

    public sealed class Session
    {
        public string Id;
        public string Xsrf;
        /// <summary>0 for a guest.</summary>
        public int UserId;
    }

    /// <summary>Sessions by platform_session id; a request must send back both cookies of its session.</summary>
    public sealed class Sessions
    {
        readonly Dictionary<string, Session> all = new Dictionary<string, Session>();

        public Session Create(int userId)
        {
            lock (all)
            {
                var s = new Session { Id = NewToken(), Xsrf = NewToken(), UserId = userId };
                all[s.Id] = s;
                return s;
            }
        }

        public void Remove(Session s)
        {
            lock (all)
                all.Remove(s.Id);
        }

        /// <summary>The session named by a Cookie header, e.g. "XSRF-TOKEN=a;platform_session=b;".</summary>
        public Session Find(string cookieHeader)
        {
            if (string.IsNullOrEmpty(cookieHeader))
                return null;
            var cookies = new Dictionary<string, string>();
            foreach (var part in cookieHeader.Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq > 0)
                    cookies[part.Substring(0, eq).Trim()] = part.Substring(eq + 1).Trim();
            }
            string id, xsrf;
            Session s;
            if (!cookies.TryGetValue("platform_session", out id) || !cookies.TryGetValue("XSRF-TOKEN", out xsrf))
                return null;
            lock (all)
            {
                if (!all.TryGetValue(id, out s) || s.Xsrf != xsrf)
                    return null;
            }
            return s;
        }

        static string NewToken()
        {
            return Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
        }
    }
}
