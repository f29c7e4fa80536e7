using System;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using TypeLib.ServiceTelvoRa;

namespace Lesenka
{
    /// <summary>
    /// The program's SignalR connection to the hub "MyHub" of the maker's server (the service's
    /// address, port 5123). The info dictionary goes with the connection as its query string. Each
    /// change of the connection's state is reported as "old: X new: Y"; a closed connection is
    /// started again after a minute. Hub is what the program sends its commands through (SR.MyHUB).
    /// </summary>
    public class SignalR
    {
        private const string HubPort = "5123";
        private readonly HubConnection _connection;

        public MyHub Hub { get; }

        public event EventHandler<string> ConnectionStateChanged;

        public SignalR(SerializableDictionary<string, string> info)
        {
            _connection = new HubConnection(TelvoRa.AdressTelvoRa() + ":" + HubPort + "/", info);
            Hub = new MyHub(_connection.CreateHubProxy("MyHub"));
            SR.MyHUB = Hub;
            _connection.StateChanged += s => ConnectionStateChanged?.Invoke(this, $"old: {s.OldState} new: {s.NewState}");
            _connection.Closed += () => Task.Delay(60000).ContinueWith(t => Start());
            Start();
        }

        private void Start()
        {
            _connection.Start().ContinueWith(t => new Dbg().SendLogExept(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
