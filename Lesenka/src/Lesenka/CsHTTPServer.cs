/*
 * Accepts TCP connections on a background thread and serves each one on a pool task. The request
 * is parsed byte by byte through the RState steps into a Request, and the status is chosen from
 * the parse result, the method and the path. A short plain-text answer with Connection: close is
 * written, then the sending side is shut before the rest of the client's data is drained. The body
 * of an accepted POST is raised only after the connection is disposed, on that pool task, so
 * handlers run off the UI thread. Stop clears _run before stopping the listener, so the failing
 * accept is not logged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Lesenka
{
    /// <summary>
    /// The program's own small HTTP server for the signals of the webhook panel. Each connection carries
    /// one request, read through the RState steps. A POST (any path) and a GET of "/" are answered 200,
    /// other requests 404 and malformed ones 400; after a POST's answer its body is raised as PostHTTP.
    /// </summary>
    public class CsHTTPServer
    {
        /// <summary>
        /// Once the request line and headers run past this many bytes, Read stops and the request
        /// gets 400.
        /// </summary>
        private const int MaxHead = 16384;
        /// <summary>
        /// 1 &lt;&lt; 20 is 1048576 bytes: a larger Content-Length is refused, and Drain reads at
        /// most about this much.
        /// </summary>
        private const int MaxBody = 1 << 20;
        /// <summary>
        /// Milliseconds for each receive and send, so a silent client ends Read through an
        /// IOException.
        /// </summary>
        private const int Timeout = 10000;

        private readonly TcpListener _listener;
        /// <summary>
        /// Written by Stop on the caller's thread and read by the Listen loop on its own thread.
        /// </summary>
        private volatile bool _run;

        public event EventHandler<string> PostHTTP;

        public CsHTTPServer(int port, string ip)
        {
            _listener = new TcpListener(IPAddress.Parse(ip), port);
        }

        public void Start()
        {
            _listener.Start();
            _run = true;
            new Thread(Listen) { IsBackground = true, Name = "CsHTTPServer" }.Start();
        }

        public void Stop()
        {
            // Cleared before the listener stops, so the exception that ends the blocked accept is
            // taken as shutdown and not logged.
            _run = false;
            _listener.Stop();
        }

        private void Listen()
        {
            while (_run)
            {
                try
                {
                    var client = _listener.AcceptTcpClient();
                    // Each client runs on its own task, so a slow one does not hold up the next
                    // accept.
                    Task.Run(() => Serve(client));
                }
                catch (Exception e)
                {
                    if (_run) new Dbg().SendLogExept(e);
                }
            }
        }

        private void Serve(TcpClient client)
        {
            var request = new Request();
            // Stays BAD_REQUEST if parsing throws before a status is chosen, so no PostHTTP
            // follows.
            var code = RespState.BAD_REQUEST;
            try
            {
                using (client)
                {
                    client.ReceiveTimeout = client.SendTimeout = Timeout;
                    // Buffered so that the byte-by-byte reads in Read don't each go to the socket.
                    var stream = new BufferedStream(client.GetStream());
                    var state = Read(stream, request);
                    // && binds tighter than ||: any POST gets 200 but a GET only for the path "/";
                    // "GET /x" gets 404 and any unfinished parse gets 400.
                    code = state != RState.OK ? RespState.BAD_REQUEST
                        : request.Method == "POST" || request.Method == "GET" && request.Url == "/" ? RespState.OK
                        : RespState.NOT_FOUND;
                    Dbg.StatLog.Trace($"CsHTTPServer {request.Method} {request.Url}: {(int)code}" + (state != RState.OK ? $" at {state}" : ""));
                    Answer(client.GetStream(), code);
                    Drain(client);
                }
            }
            catch (Exception e)
            {
                new Dbg(request.Method, request.Url).SendLogExept(e);
            }
            // Outside the using, so the client is closed first; a parsed POST is raised even when
            // writing the answer or draining threw.
            if (code == RespState.OK && request.Method == "POST") PostHTTP?.Invoke(this, request.Body);
        }

        /// <summary>
        /// Reads one request; returns OK when all of it was read, else the step where it went wrong.
        /// </summary>
        private static RState Read(Stream s, Request r)
        {
            var state = RState.METHOD;
            var token = new StringBuilder();
            string key = null;
            try
            {
                // Runs while the step is one of the head steps, which come before BODY in RState.
                for (var head = 0; state < RState.BODY; head++)
                {
                    var b = s.ReadByte();
                    if (b < 0 || head > MaxHead) return state;
                    var c = (char)b;
                    // Printable ASCII from '!' to '~'; spaces and control characters end or reject
                    // URL and query tokens.
                    var url = c > ' ' && c < 127;
                    switch (state)
                    {
                        case RState.METHOD:
                            // The method is capital letters only and ends at a space, so "get /"
                            // fails at METHOD.
                            if (c == ' ' && token.Length > 0) { r.Method = Take(token); state = RState.URL; }
                            else if (c >= 'A' && c <= 'Z') token.Append(c);
                            else return state;
                            break;
                        case RState.URL:
                            if ((c == ' ' || c == '?') && token.Length > 0)
                            {
                                r.Url = WebUtility.UrlDecode(Take(token));
                                state = c == '?' ? RState.URLPARM : RState.VERSION;
                            }
                            else if (url && c != '?') token.Append(c);
                            else return state;
                            break;
                        case RState.URLPARM:
                            // A name without '=' gets an empty value: "/?a&b=1 " gives a = "" and
                            // b = "1"; a repeated name keeps its last value.
                            if (c == '=') { key = Take(token); state = RState.URLVALUE; }
                            else if (c == '&' || c == ' ')
                            {
                                if (token.Length > 0) r.Params[WebUtility.UrlDecode(Take(token))] = "";
                                if (c == ' ') state = RState.VERSION;
                            }
                            else if (url) token.Append(c);
                            else return state;
                            break;
                        case RState.URLVALUE:
                            if (c == '&' || c == ' ')
                            {
                                r.Params[WebUtility.UrlDecode(key)] = WebUtility.UrlDecode(Take(token));
                                state = c == ' ' ? RState.VERSION : RState.URLPARM;
                            }
                            else if (url) token.Append(c);
                            else return state;
                            break;
                        case RState.VERSION:
                            // The version line runs to LF and, once a trailing CR is dropped, must
                            // read like HTTP/1.1.
                            if (c != '\n') token.Append(c);
                            else if (Regex.IsMatch(Line(token), @"^HTTP/\d\.\d$")) state = RState.HEADERKEY;
                            else return state;
                            break;
                        case RState.HEADERKEY:
                            // A colon ends the name only if the name has no space; a bare LF ends
                            // the head on an empty line and rejects the request on a non-empty
                            // one.
                            if (c == ':' && token.Length > 0 && !token.ToString().Contains(" ")) { key = Take(token); state = RState.HEADERVALUE; }
                            else if (c != '\n') token.Append(c);
                            else if (Line(token) == "") state = RState.BODY;
                            else return state;
                            break;
                        case RState.HEADERVALUE:
                            if (c != '\n') token.Append(c);
                            else { r.Headers[key] = Line(token).Trim(); state = RState.HEADERKEY; }
                            break;
                    }
                }

                // A body only by Content-Length; chunked bodies are not read.
                if (r.Headers.ContainsKey("Transfer-Encoding")) return state;
                var length = 0;
                // NumberStyles.None takes digits only, with no sign or spaces; without the header
                // the body is empty.
                if (r.Headers.TryGetValue("Content-Length", out var len)
                    && (!int.TryParse(len, NumberStyles.None, CultureInfo.InvariantCulture, out length) || length > MaxBody)) return state;
                var body = new byte[length];
                // Read may return fewer bytes than asked, so the loop keeps reading until length
                // is filled.
                for (int read = 0, n; read < length; read += n)
                    if ((n = s.Read(body, read, length - read)) <= 0) return state;
                r.Body = Encoding.UTF8.GetString(body);
                return RState.OK;
            }
            catch (IOException)
            {
                // The client went silent or away before the end of the request.
                return state;
            }
        }

        private static string Take(StringBuilder sb)
        {
            var s = sb.ToString();
            sb.Clear();
            return s;
        }

        // A line ends with CRLF or a bare LF.
        private static string Line(StringBuilder sb) => Take(sb).TrimEnd('\r');

        private static void Answer(Stream s, RespState code)
        {
            var reason = code == RespState.OK ? "OK" : code == RespState.BAD_REQUEST ? "Bad Request" : "Not Found";
            // The answer body is the reason followed by CRLF, so for 200 the Content-Length is 4.
            var text = Encoding.UTF8.GetBytes(reason + "\r\n");
            var head = Encoding.ASCII.GetBytes($"HTTP/1.1 {(int)code} {reason}\r\nContent-Type: text/plain; charset=utf-8\r\n" +
                                              $"Content-Length: {text.Length}\r\nConnection: close\r\n\r\n");
            s.Write(head, 0, head.Length);
            s.Write(text, 0, text.Length);
            s.Flush();
        }

        /// <summary>
        /// Closes the sending side and reads what the client still sends (a rejected request's rest),
        /// for a short while: a socket closed with unread data resets the link and the answer is lost.
        /// </summary>
        private static void Drain(TcpClient client)
        {
            client.Client.Shutdown(SocketShutdown.Send);
            // A second of silence ends the drain.
            client.ReceiveTimeout = 1000;
            var buf = new byte[4096];
            try
            {
                // The count grows by the buffer size on each receive, so at most 256 receives of
                // 4096 bytes run.
                for (var total = 0; total < MaxBody; total += buf.Length)
                    if (client.Client.Receive(buf) <= 0) break;
            }
            catch (SocketException)
            {
            }
        }

        private class Request
        {
            public string Method = "";
            public string Url = "";
            public string Body = "";
            public readonly Dictionary<string, string> Params = new Dictionary<string, string>();
            /// <summary>
            /// Case-insensitive, so "content-length" and "Transfer-Encoding" are found in any
            /// spelling; Params stays case-sensitive.
            /// </summary>
            public readonly Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }
    }
}
