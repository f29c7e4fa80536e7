// Stand-in for the maker's SignalR 2 hub (ASP.NET SignalR server, which can't be had): speaks the SignalR 2
// protocol as Microsoft.AspNet.SignalR.Client 2.4.2 uses it (negotiate, connect/reconnect over serverSentEvents
// or longPolling, start, send of hub invocations with their replies, ping, abort) and prints each connection
// and each command it receives (the Telegram texts among them).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandInServer
{
    public static class SignalRHub
    {
        private const int KeepAliveSeconds = 10, PollSeconds = 110;

        private class Conn
        {
            public string Id;
            public long Cursor;
            public volatile bool Aborted;
            public readonly BlockingCollection<string> Out = new BlockingCollection<string>();

            public string Response(IEnumerable<string> messages, bool init = false)
            {
                return "{\"C\":\"" + (++Cursor) + "\"" + (init ? ",\"S\":1" : "") + (Aborted ? ",\"D\":1" : "") +
                       ",\"M\":[" + string.Join(",", messages) + "]}";
            }
        }

        private static readonly ConcurrentDictionary<string, Conn> Conns = new ConcurrentDictionary<string, Conn>();

        public static void Handle(HttpListenerContext ctx, string op)
        {
            var q = ctx.Request.QueryString;
            string token = q["connectionToken"] ?? "";
            switch (op.TrimEnd('/'))
            {
                case "negotiate":
                    string id = Guid.NewGuid().ToString();
                    Conns[id] = new Conn { Id = id };
                    // The negotiate reply never offers WebSockets (TryWebSockets false), unlike an
                    // ASP.NET SignalR server on a host that supports them, so the client only
                    // tries serverSentEvents or longPolling, the two transports this stub serves.
                    Json(ctx, new
                    {
                        Url = Program.Setting("SignalRPath", "/signalr/").TrimEnd('/'),
                        ConnectionToken = id,
                        ConnectionId = id,
                        KeepAliveTimeout = 2.0 * KeepAliveSeconds,
                        DisconnectTimeout = 30.0,
                        ConnectionTimeout = (double)PollSeconds,
                        TryWebSockets = false,
                        ProtocolVersion = q["clientProtocol"] ?? "1.5",
                        TransportConnectTimeout = 5.0,
                        LongPollDelay = 0.0
                    });
                    return;
                case "connect":
                case "reconnect":
                case "poll":
                    if (!Conns.TryGetValue(token, out var c)) { Program.Reply(ctx, 403, "text/plain", "Unrecognized user identity."); return; }
                    if (op != "poll") Program.Log("hub " + op + " " + c.Id + " transport=" + q["transport"] + " hubs=" + q["connectionData"] + " " + Extras(q));
                    if (q["transport"] == "serverSentEvents") Stream(ctx, c, op == "connect");
                    else if (q["transport"] == "longPolling") Poll(ctx, c, op == "connect");
                    else Program.Reply(ctx, 400, "text/plain", "Protocol error: Unknown transport.");
                    return;
                // Start answers without looking at connectionToken, unlike an ASP.NET SignalR
                // server, which refuses a request whose token it can't read; here an unknown or
                // missing token still gets "started".
                case "start":
                    Json(ctx, new { Response = "started" });
                    return;
                case "ping":
                    Json(ctx, new { Response = "pong" });
                    return;
                case "send":
                    if (!Conns.TryGetValue(token, out c)) { Program.Reply(ctx, 403, "text/plain", "Unrecognized user identity."); return; }
                    Received(c, FormValue(Program.ReadBody(ctx.Request), "data"));
                    Program.Reply(ctx, 200, "application/json", "");
                    return;
                case "abort":
                    if (Conns.TryRemove(token, out c))
                    {
                        c.Aborted = true;
                        c.Out.CompleteAdding();
                        Program.Log("hub abort " + c.Id);
                    }
                    Program.Reply(ctx, 200, "application/json", "");
                    return;
                default:
                    Program.Reply(ctx, 400, "text/plain", "Protocol error: Unknown transport.");
                    return;
            }
        }

        /// <summary>A hub invocation {H, M, A, I}: printed, and answered with its result {I, R} over the connection.</summary>
        private static void Received(Conn c, string data)
        {
            var inv = JObject.Parse(data);
            var sb = new StringBuilder("hub " + inv["H"] + "." + inv["M"] + " from " + c.Id);
            foreach (var arg in (inv["A"] as JArray) ?? new JArray())
            {
                if (arg is JObject o) foreach (var p in o.Properties()) sb.Append("\n    " + p.Name + ": " + (p.Value.Type == JTokenType.String ? (string)p.Value : p.Value.ToString(Formatting.None)).Replace("\n", "\n      "));
                else sb.Append("\n    " + arg.ToString(Formatting.None));
            }
            Program.Log(sb.ToString());
            if (inv["I"] != null)
                c.Out.Add(JsonConvert.SerializeObject(new { I = (string)inv["I"], R = new { Code = 0, CodeDescr = inv["M"] + " received" } }));
        }

        private static void Stream(HttpListenerContext ctx, Conn c, bool init)
        {
            var res = ctx.Response;
            res.ContentType = "text/event-stream";
            res.SendChunked = true;
            try
            {
                Write(res, "data: initialized\n\n");
                if (init) Write(res, "data: " + c.Response(new string[0], true) + "\n\n");
                while (!c.Aborted)
                {
                    string m;
                    if (c.Out.TryTake(out m, KeepAliveSeconds * 1000)) Write(res, "data: " + c.Response(new[] { m }) + "\n\n");
                    else if (!c.Aborted) Write(res, "data: {}\n\n");
                }
            }
            catch (Exception) { /* the client went away; a reconnect can come */ }
            try { res.Close(); } catch { }
        }

        private static void Poll(HttpListenerContext ctx, Conn c, bool init)
        {
            var list = new List<string>();
            if (!init && c.Out.TryTake(out var m, PollSeconds * 1000))
            {
                list.Add(m);
                while (c.Out.TryTake(out m)) list.Add(m);
            }
            Program.Reply(ctx, 200, "application/json", c.Response(list, init));
        }

        private static void Write(HttpListenerResponse res, string s)
        {
            byte[] b = Encoding.UTF8.GetBytes(s);
            res.OutputStream.Write(b, 0, b.Length);
            res.OutputStream.Flush();
        }

        private static void Json(HttpListenerContext ctx, object o)
        {
            Program.Reply(ctx, 200, "application/json", JsonConvert.SerializeObject(o));
        }

        private static string FormValue(string form, string name)
        {
            foreach (var part in form.Split('&'))
            {
                int i = part.IndexOf('=');
                if (i > 0 && WebUtility.UrlDecode(part.Substring(0, i)) == name) return WebUtility.UrlDecode(part.Substring(i + 1));
            }
            return "";
        }

        /// <summary>The query-string values the client added to the protocol's own (e.g. the program's info).</summary>
        private static string Extras(System.Collections.Specialized.NameValueCollection q)
        {
            var own = new[] { "transport", "clientProtocol", "connectionToken", "connectionData", "messageId", "groupsToken", "tid", "_" };
            return string.Join(" ", q.AllKeys.Where(k => k != null && !own.Contains(k)).Select(k => k + "=" + q[k]));
        }
    }
}
