using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using BralaDor;
using ObvaZa;
using UnityEngine;

namespace Tests
{
    /// <summary>
    /// Starts the program as the host does, against an in-process server replacement on a free port,
    /// with a fresh persistent data folder.
    /// </summary>
    public sealed class App : IDisposable
    {
        public readonly PlatformServer.Server Server;
        public readonly string DataPath;

        public App(Action<PlatformServer.Server> seed = null, string dataPath = null)
        {
            PlayerLoop.Reset();
            DataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "app-" + Guid.NewGuid().ToString("N"));
            Application.persistentDataPath = DataPath;
            // A fresh process has no signed-in user: drop the one an earlier App left.
            typeof(UserMger).GetField("ins", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            Request.Cookie = null;
            // Nor a current view, a loading overlay held open, or loaded bundles (MainView adds its atlases once per process).
            ViewWrapper.curView = null;
            ViewWrapper.CloseLoadingState(false);
            ViewWrapper.atlasABPool.Clear();
            ViewWrapper.viewsABPool.Clear();
            ViewWrapper.itemsABPool.Clear();
            Config.LoadConfig("Config");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Config.config.ServerPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Server = new PlatformServer.Server();
            seed?.Invoke(Server);
            Server.Start(Config.config.ServerPort);
            Host.Program.Start();
        }

        /// <summary>A seed callback, the test's own purchase: school 1 has bought lore point 1001 (the seed holds none).</summary>
        public static void Bought(PlatformServer.Server s)
        {
            s.Store.Add("schoollores", new Newtonsoft.Json.Linq.JObject { ["SchoolID"] = 1, ["LoreID"] = 1001 });
        }

        /// <summary>Runs frames until the current view is a T; false after 10 seconds.</summary>
        public bool Reach<T>() where T : View
        {
            return PlayerLoop.RunUntil(() => ViewWrapper.curView is T && ((ShareView)ViewWrapper.curView).IsShowed, 10f);
        }

        /// <summary>Types input lines as a user would (see Host.Program.Execute and UnityEngine.TouchScreen); returns what they printed.</summary>
        public string Lines(params string[] lines)
        {
            var output = new StringWriter();
            foreach (var line in lines)
            {
                Host.Program.Execute(line, output);
            }
            return output.ToString();
        }

        /// <summary>
        /// Signs in as LoginView does: waits for the start to end (closing the first start's intro),
        /// opens the login screen from MainView's Mine tab (its "请登录" name), types the phone and password into its
        /// fields, taps its login button and waits until UserMger is signed in and the screen has
        /// gone back. Throws when that does not happen within 10 seconds.
        /// </summary>
        public void LogIn(string phone, string password)
        {
            PlayerLoop.RunUntil(() => (ViewWrapper.curView is MainView || GameObject.Find("MainBigPage") != null) && !UserMger.Ins.doing, 10f);
            if (!(ViewWrapper.curView is MainView))
                Lines("click UI/Views/MainBigPage/Close");
            if (!PlayerLoop.RunUntil(() => ViewWrapper.curView is MainView, 10f))
                throw new InvalidOperationException("LogIn: the start did not reach MainView");
            Lines("click UI/Views/MainView/Bottom/navTabs/Mine", "wait 0.5", "click UI/Views/MainView/ViewPanel/MinePanel/Name");
            if (!Reach<LoginView>())
                throw new InvalidOperationException("LogIn: LoginView did not open");
            Lines("type UI/Views/LoginView/user " + phone, "type UI/Views/LoginView/pass " + password,
                "click UI/Views/LoginView/login");
            if (!PlayerLoop.RunUntil(() => UserMger.Ins.isLogin && !(ViewWrapper.curView is LoginView), 10f))
                throw new InvalidOperationException("LogIn: " + phone + " was not signed in");
        }

        public void Dispose()
        {
            Server.Stop();
            PlayerLoop.Reset();
        }
    }
}
