using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;

namespace TypeLib.ServiceTelvoRa
{
    /// <summary>
    /// One GET of a WCF REST service's operation: url + command, its JSON answer read into T.
    /// DownloadOk tells whether that worked; otherwise Error holds why and Data is default.
    /// </summary>
    public class GetParam<T>
    {
        public bool DownloadOk { get; private set; }
        public T Data { get; private set; }
        public string Error { get; private set; } = "";

        public GetParam(string url, string command)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url + command);
                request.Timeout = 30000;
                using (var response = request.GetResponse())
                using (var stream = response.GetResponseStream())
                using (var body = new MemoryStream())
                {
                    stream.CopyTo(body);
                    body.Position = 0;
                    Data = (T)new DataContractJsonSerializer(typeof(T)).ReadObject(body);
                }
                DownloadOk = true;
            }
            catch (Exception e)
            {
                Error = e.Message;
                new Dbg(url, command).SendLogExept(e);
            }
        }
    }
}
