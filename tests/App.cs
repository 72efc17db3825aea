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

        /// <summary>Runs frames until the current view is a T; false after 10 seconds.</summary>
        public bool Reach<T>() where T : View
        {
            return PlayerLoop.RunUntil(() => ViewWrapper.curView is T && ((ShareView)ViewWrapper.curView).IsShowed, 10f);
        }

        /// <summary>Types input lines as a user would (see UnityEngine.TouchScreen); returns what they printed.</summary>
        public string Lines(params string[] lines)
        {
            var output = new StringWriter();
            foreach (var line in lines)
            {
                TouchScreen.Execute(line, output);
            }
            return output.ToString();
        }

        public void Dispose()
        {
            Server.Stop();
            PlayerLoop.Reset();
        }
    }
}
