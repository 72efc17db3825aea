// Replacement for the platform's web server: the console program.
using System;
using System.Threading;

namespace PlatformServer
{
    public static class Program
    {
        /// <summary>
        /// Server [port] [--stop-use CODE] [--maintain CODE]: port defaults to ServerPort of
        /// Config.json; --stop-use marks the apk info with VersionCode CODE stopped (State 0),
        /// --maintain marks it under maintenance (Maintain 1). Runs until Ctrl+C or SIGTERM.
        /// </summary>
        public static int Main(string[] args)
        {
            Console.WriteLine("Replacement for the platform's web server (in-memory store, seed.json).");
            var server = new Server();
            int port = server.Config.ServerPort;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--stop-use" && i + 1 < args.Length)
                    server.Store.MarkApk(int.Parse(args[++i]), "State", 0);
                else if (args[i] == "--maintain" && i + 1 < args.Length)
                    server.Store.MarkApk(int.Parse(args[++i]), "Maintain", 1);
                else
                    port = int.Parse(args[i]);
            }
            server.Start(port);
            Console.WriteLine("Listening on http://127.0.0.1:{0}/{1}", port, server.Config.ServerPath);

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
            stop.Wait();
            server.Stop();
            return 0;
        }
    }
}
