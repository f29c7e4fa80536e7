// Stand-in for the maker's servers that can't be had: one HttpListener on this machine only, serving
// the XComBot service (XComBot.cs), the SignalR hub (SignalRHub.cs), the update service (UpdateService.cs)
// and an IP echo (below).
// A further service is added by one more Route(...) line in Main.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace StandInServer
{
    public static class Program
    {
        private static readonly Dictionary<string, string> Settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private static readonly List<KeyValuePair<string, Action<HttpListenerContext, string>>> Routes =
            new List<KeyValuePair<string, Action<HttpListenerContext, string>>>();

        /// <summary>A setting: Name=value on the command line first, then appSettings, then the default.</summary>
        public static string Setting(string name, string def)
        {
            return Settings.TryGetValue(name, out var v) ? v : ConfigurationManager.AppSettings[name] ?? def;
        }

        public static int Main(string[] args)
        {
            foreach (var a in args)
            {
                int i = a.IndexOf('=');
                if (i <= 0) { Console.Error.WriteLine("Arguments are Name=value (settings of App.config): " + a); return 2; }
                Settings[a.Substring(0, i).TrimStart('-', '/')] = a.Substring(i + 1);
            }

            int port = int.Parse(Setting("Port", "5123"));
            Route(Setting("XComBotPath", "/XComBot/"), XComBot.Handle);
            Route(Setting("SignalRPath", "/signalr/"), SignalRHub.Handle);
            Route(Setting("UpdatePath", "/Update"), UpdateService.Handle);
            Route(Setting("IpEchoPath", "/ip"), (ctx, rest) => Reply(ctx, 200, "text/plain", ctx.Request.RemoteEndPoint.Address.ToString()));

            var listener = new HttpListener();
            foreach (var host in Setting("Hosts", "127.0.0.1,localhost").Split(',').Select(h => h.Trim()).Where(h => h != ""))
            {
                // Only names that lead to this machine are served (e.g. server.example through the hosts entry).
                IPAddress[] addr;
                try { addr = Dns.GetHostAddresses(host); } catch (Exception e) { addr = new IPAddress[0]; Log("skip host " + host + ": " + e.Message); }
                if (addr.Length > 0 && addr.All(IPAddress.IsLoopback))
                    listener.Prefixes.Add("http://" + host + ":" + port + "/");
                else if (addr.Length > 0)
                    Log("skip host " + host + ": not this machine");
            }
            listener.Start();
            Log("listening on " + string.Join(" ", listener.Prefixes) + " paths " + string.Join(" ", Routes.Select(r => r.Key)));

            while (true)
            {
                var ctx = listener.GetContext();
                // Own thread per request: the hub's streams stay open for the whole connection.
                new Thread(() => Serve(ctx)) { IsBackground = true }.Start();
            }
        }

        private static void Route(string prefix, Action<HttpListenerContext, string> handler)
        {
            Routes.Add(new KeyValuePair<string, Action<HttpListenerContext, string>>(prefix, handler));
        }

        private static void Serve(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath;
            try
            {
                var r = Routes.FirstOrDefault(x => path.StartsWith(x.Key, StringComparison.OrdinalIgnoreCase));
                if (r.Value == null) Reply(ctx, 404, "text/plain", "Endpoint not found.");
                else r.Value(ctx, path.Substring(r.Key.Length));
            }
            catch (Exception e)
            {
                Log("error on " + ctx.Request.HttpMethod + " " + ctx.Request.Url + ": " + e.Message);
                try { Reply(ctx, 500, "text/plain", e.Message); } catch { }
            }
        }

        public static void Reply(HttpListenerContext ctx, int status, string contentType, string body)
        {
            byte[] b = Encoding.UTF8.GetBytes(body ?? "");
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = contentType + "; charset=utf-8";
            ctx.Response.ContentLength64 = b.Length;
            ctx.Response.OutputStream.Write(b, 0, b.Length);
            ctx.Response.Close();
        }

        public static string ReadBody(HttpListenerRequest req)
        {
            using (var r = new StreamReader(req.InputStream, Encoding.UTF8)) return r.ReadToEnd();
        }

        private static readonly object LogLock = new object();
        public static void Log(string s)
        {
            lock (LogLock) Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + s);
        }
    }
}
