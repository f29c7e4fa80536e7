using System;
using System.ServiceModel;
using System.Xml;
using TelvoRaServiceUpdate;

namespace TypeLib.ServiceTelvoRa
{
    /// <summary>
    /// The update service of the maker's server (TelvoRa.AdressTelvoRa(), port 5123, path /Update).
    /// </summary>
    public static class Update
    {
        public static string Url()
        {
            return TelvoRa.AdressTelvoRa().TrimEnd('/') + ":5123/Update";
        }

        /// <summary>
        /// A channel factory of the update service; the times are in seconds. The answers carry
        /// whole files, so their size is not limited.
        /// </summary>
        public static ChannelFactory<TelvoRaUpdateContract> GetChannelWCF(int openTime, int closeTime, int sendTime, int receiveTime)
        {
            var binding = new BasicHttpBinding
            {
                OpenTimeout = TimeSpan.FromSeconds(openTime),
                CloseTimeout = TimeSpan.FromSeconds(closeTime),
                SendTimeout = TimeSpan.FromSeconds(sendTime),
                ReceiveTimeout = TimeSpan.FromSeconds(receiveTime),
                MaxReceivedMessageSize = int.MaxValue,
                MaxBufferSize = int.MaxValue,
                ReaderQuotas = XmlDictionaryReaderQuotas.Max
            };
            return new ChannelFactory<TelvoRaUpdateContract>(binding, new EndpointAddress(Url()));
        }

        /// <summary>
        /// Whether the update service answers now.
        /// </summary>
        public static bool LastConnect()
        {
            var cf = GetChannelWCF(5, 5, 5, 5);
            try
            {
                cf.CreateChannel().TestConnected();
                cf.Close();
                return true;
            }
            catch (Exception e)
            {
                cf.Abort();
                new Dbg().SendLogExept(e);
                return false;
            }
        }

        /// <summary>
        /// A setting the maker's server gives the client idKlient (its lock and unlock lists, its
        /// update licence). That server can't be had here, so every name gets the default its caller
        /// gives: the licence and lock checks stay in force, and no local setting passes them.
        /// </summary>
        public static string GetAdminSetting(string name, string def, long idKlient)
        {
            return def;
        }
    }

    /// <summary>
    /// The developer's machine (MyProg.JalnetixDebug), where the start asks before it updates.
    /// </summary>
    public static class MySetCafe
    {
        public static bool JalnetixDebug => global::Lesenka.MyProg.JalnetixDebug;
    }
}
