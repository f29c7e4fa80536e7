using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace TypeLib
{
    public static class MyInternet
    {
        /// <summary>
        /// The machine's own IPv4 address to serve on: the exe config's appSettings "LocalIp" when set,
        /// else the first address of a working network card that has a gateway, else of any working card,
        /// else 127.0.0.1. Nothing is sent anywhere to find it.
        /// </summary>
        public static string LocalCorrectIp()
        {
            var ip = ConfigurationManager.AppSettings["LocalIp"];
            if (!string.IsNullOrWhiteSpace(ip)) return ip.Trim();

            var addresses = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetIPProperties())
                .OrderByDescending(p => p.GatewayAddresses.Any(g => !g.Address.Equals(IPAddress.Any)))
                .SelectMany(p => p.UnicastAddresses.Select(u => u.Address))
                .Where(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a));
            return (addresses.FirstOrDefault() ?? IPAddress.Loopback).ToString();
        }
    }
}
