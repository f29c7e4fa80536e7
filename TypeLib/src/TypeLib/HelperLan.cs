using System;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace TypeLib
{
    public static class HelperLan
    {
        /// <summary>
        /// This machine's address as the internet sees it: the answer of the IP-echo service named by
        /// the setting ExternalIpUrl of the exe's config; empty when there is none or it fails.
        /// </summary>
        public static string GetExternalIp()
        {
            try
            {
                var url = ConfigurationManager.AppSettings["ExternalIpUrl"];
                if (string.IsNullOrEmpty(url))
                    return "";
                using (var wc = new WebClient())
                    return wc.DownloadString(url).Trim();
            }
            catch (Exception e)
            {
                new Dbg().SendLogExept(e);
                return "";
            }
        }

        /// <summary>The first IPv4 address of this machine's name; empty when it has none.</summary>
        public static string LocalIP()
        {
            try
            {
                return Dns.GetHostAddresses(Dns.GetHostName()).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork)?.ToString() ?? "";
            }
            catch (Exception e)
            {
                new Dbg().SendLogExept(e);
                return "";
            }
        }
    }
}
