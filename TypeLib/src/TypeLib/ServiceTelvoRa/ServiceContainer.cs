using System.Threading;
using System.Threading.Tasks;

namespace TypeLib.ServiceTelvoRa
{
    /// <summary>
    /// A service of the maker's server: its URL (address + ":" + port and path) and whether the
    /// service answered the last connection test. After a failure the caller asks for a new test
    /// after a delay (StartCheck).
    /// </summary>
    public class ServiceContainer
    {
        /// <summary>Tests whether the service at the URL answers.</summary>
        public delegate bool TestConnect(string adress);

        private readonly string _url;
        private readonly string _name;
        private readonly TestConnect _test;
        private int _checkPending;

        public bool Connect { get; private set; }

        public ServiceContainer(string adress, string port, bool checkNow, string name, TestConnect test)
        {
            _url = adress.TrimEnd('/') + ":" + port.Trim('/') + "/";
            _name = name;
            _test = test;
            if (checkNow)
                Check();
        }

        public string CurrentUrl()
        {
            return _url;
        }

        /// <summary>Tests the service again after ms milliseconds; one such test waits at a time.</summary>
        public void StartCheck(int ms)
        {
            if (Interlocked.Exchange(ref _checkPending, 1) == 1)
                return;
            Task.Delay(ms).ContinueWith(t =>
            {
                Interlocked.Exchange(ref _checkPending, 0);
                Check();
            });
        }

        private void Check()
        {
            Connect = _test(_url);
            if (!Connect)
                Dbg.StatLog.Info($"{_name}: no connection with {_url}");
        }
    }
}
