using System;
using Microsoft.AspNet.SignalR.Client;

namespace Lesenka
{
    /// <summary>
    /// The hub of the maker's server as SignalR connects to it: commands for the server (the
    /// dictionary's CommandForServer and its values, e.g. SendTelegram with TextTelegram).
    /// </summary>
    public class MyHub
    {
        private readonly IHubProxy _proxy;

        public MyHub(IHubProxy proxy)
        {
            _proxy = proxy;
        }

        /// <summary>Sends the command and waits for the hub's answer; throws when it fails or none comes.</summary>
        public void RunToServer_HUB(SerializableDictionary<string, string> command)
        {
            if (!_proxy.Invoke("RunToServer_HUB", command).Wait(30000))
                throw new TimeoutException("RunToServer_HUB: no answer from the hub");
        }
    }
}
