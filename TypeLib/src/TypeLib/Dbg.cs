using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace TypeLib
{
    /// <summary>
    /// Call trace of one method: the constructor notes the calling method and its arguments,
    /// AddTraceLine adds steps, and SendLogExept writes an exception with all of it to Log.txt beside
    /// the exe. StatLog writes single lines to the same log. Logging never throws.
    /// </summary>
    public class Dbg
    {
        public class Logger
        {
            private static readonly object Lock = new object();

            public void Error(string s) => Write("ERROR", s);
            public void Debug(string s) => Write("DEBUG", s);
            public void Info(string s) => Write("INFO", s);
            public void Trace(string s) => Write("TRACE", s);

            private static void Write(string level, string s)
            {
                try
                {
                    lock (Lock)
                        File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log.txt"),
                            $"{DateTime.Now:dd.MM.yyyy HH:mm:ss.fff} {level} {s}{Environment.NewLine}", Encoding.UTF8);
                }
                catch
                {
                }
            }
        }

        public static Logger StatLog { get; } = new Logger();

        private readonly string _method;
        private readonly object[] _args;
        private readonly StringBuilder _trace = new StringBuilder();

        public Dbg(params object[] args)
        {
            _args = args ?? new object[0];
            var frame = new StackTrace().GetFrames()?.Select(f => f.GetMethod())
                .FirstOrDefault(m => m != null && !typeof(Dbg).IsAssignableFrom(m.DeclaringType));
            _method = frame == null ? "" : $"{frame.DeclaringType?.FullName}.{frame.Name}";
        }

        public void AddTraceLine(string s)
        {
            _trace.AppendLine(s);
        }

        public void SendLogExept(Exception e)
        {
            try
            {
                StatLog.Error($"{_method}({string.Join(", ", _args.Select(a => a?.ToString() ?? "null"))}){Environment.NewLine}{_trace}{e}");
            }
            catch
            {
            }
        }
    }
}
