using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ExchangeStandIn;
using Lesenka;
using Lesenka.Bot;
using Xunit;

public class RevisionTests
{
    private static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true)[0];

    private static DataRow Row(Form form, string asset) =>
        ((DataTable)Find<DataGridView>(form, "dgvBalance").DataSource).Rows.Cast<DataRow>().Single(r => (string)r["Валюта"] == asset);

    [Fact]
    public void ListsBalancesAndOpenOrdersAndAfterAFillShowsThePreviousStockTaking()
    {
        Market.Reset();
        Market.AddSymbol("BTCUSDT", "BTC", "USDT", 0.00000100m, 9000.00000000m, 0.00000100m, 0.01000000m, 1000000.00000000m, 0.01000000m, 10.00000000m);
        Market.SetBook("BTCUSDT", 50000m, 1m, 50010m, 1m);
        Market.SetBalance("USDT", 1000m);
        Market.SetBalance("BTC", 0.1m);
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mdb");
        File.Copy(Path.Combine(Application.StartupPath, "Clear", "Data.mdb"), file);
        var sql = new SQL.AdoDB();
        sql.SetConnectionString("Provider=Microsoft.Jet.OlEDB.4.0;Data Source = " + file);

        IBot bot = new BotBinance("key", "secret");
        bot.PlaceOrderSpot("BTCUSDT", OrderSide.Sell, OrderType.Limit, 0.04m, "rev1", 50500m, TimeInForce.GoodTillCancel);
        using (var form = new Revision(null, bot, sql))
        {
            form.Show();
            Assert.Equal(0.06m, (decimal)Row(form, "BTC")["Свободно"]);
            Assert.Equal(0.04m, (decimal)Row(form, "BTC")["В ордерах"]);
            Assert.Equal(DBNull.Value, Row(form, "BTC")["Прошлая ревизия"]);
            var orders = Find<DataGridView>(form, "dgvOrders");
            Assert.Equal("BTCUSDT", orders.Rows.Cast<DataGridViewRow>().Single().Cells["Пара"].Value);

            // The bid reaches the order: it fills, and the next stock-taking shows the amounts before it.
            Market.SetBook("BTCUSDT", 50500m, 1m, 50510m, 1m);
            Find<Button>(form, "btn_Revision").PerformClick();
            Assert.Equal(0.06m, (decimal)Row(form, "BTC")["Всего"]);
            Assert.Equal(0.1m, (decimal)Row(form, "BTC")["Прошлая ревизия"]);
            Assert.Equal(1000m + 2020m * 0.999m, (decimal)Row(form, "USDT")["Всего"]);
            Assert.Equal(1000m, (decimal)Row(form, "USDT")["Прошлая ревизия"]);
            Assert.Equal(0, orders.Rows.Count);
            Assert.Equal(4, sql.GetScalarInt("SELECT COUNT(*) FROM [Revision]"));
            form.Close();
        }
        File.Delete(file);
    }
}
