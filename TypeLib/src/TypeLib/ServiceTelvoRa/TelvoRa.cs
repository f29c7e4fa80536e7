using System.Configuration;

namespace TypeLib.ServiceTelvoRa
{
    /// <summary>
    /// Where the maker's server is: the address (scheme and host) from the setting AdressTelvoRa of
    /// the exe's config, http://server.example when it has none.
    /// </summary>
    public static class TelvoRa
    {
        public static string AdressTelvoRa()
        {
            return ConfigurationManager.AppSettings["AdressTelvoRa"] ?? "http://server.example";
        }
    }

    /// <summary>
    /// The names of the maker's services by their id, for messages.
    /// </summary>
    public static class TelvoRaAllService
    {
        public static string Description(int id)
        {
            switch (id)
            {
                case 53: return "XComBot (" + TelvoRa.AdressTelvoRa() + ":5123/XComBot)";
                default: return "id " + id;
            }
        }
    }
}
