/*
 * Immutable log entry: a message, an error flag and a work key that defaults to 0.
 */
namespace Lesenka.Bot
{
    public class LogTrace
    {
        public int KeyWork { get;}
        public bool Error { get; }
        public string Message { get; }
        public LogTrace(string message, bool error, int keyWork = 0)
        {
            Message = message;
            Error = error;
            KeyWork = keyWork;
        }

    }
}
