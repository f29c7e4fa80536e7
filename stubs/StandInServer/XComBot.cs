// Stand-in for the maker's XComBot service (WCF REST, JSON; contract in XBotSrv/src/xCoinBotContract.cs),
// only the paths the program calls: TestConnected and GetBot/{idBot}. It stands in for a licence server
// and so refuses every key: GetBot always answers Code -1 with a refusal text.
using System.Net;
using Newtonsoft.Json;

namespace StandInServer
{
    public static class XComBot
    {
        public static void Handle(HttpListenerContext ctx, string op)
        {
            if (ctx.Request.HttpMethod == "GET" && op == "TestConnected")
            {
                // A bare WCF JSON string result.
                Json(ctx, "Connected");
            }
            else if (ctx.Request.HttpMethod == "GET" && op.StartsWith("GetBot/") && op.Length > 7)
            {
                string id = WebUtility.UrlDecode(op.Substring(7));
                Program.Log("XComBot GetBot " + id + ": refused");
                Json(ctx, new { Code = -1, CodeDescr = "Ключ " + id + " не зарегистрирован. Активация отклонена." });
            }
            else
            {
                Program.Reply(ctx, 404, "text/plain", "Endpoint not found.");
            }
        }

        private static void Json(HttpListenerContext ctx, object o)
        {
            Program.Reply(ctx, 200, "application/json", JsonConvert.SerializeObject(o));
        }
    }
}
