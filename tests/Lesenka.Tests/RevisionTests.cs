using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ExchangeStandIn;
using Lesenka;
using Lesenka.Bot;
using Xunit;

public class RevisionTests : IDisposable
{
    private readonly string _file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mdb");
    private readonly SQL.AdoDB _sql = new SQL.AdoDB();

    public RevisionTests()
    {
        Market.Reset();
        Market.AddSymbol("BTCUSDT", "BTC", "USDT", 0.00000100m, 9000.00000000m, 0.00000100m, 0.01000000m, 1000000.00000000m, 0.01000000m, 10.00000000m);
        Market.SetBook("BTCUSDT", 50000m, 1m, 50010m, 1m);
        Market.SetBalance("USDT", 1000m);
        Market.SetBalance("BTC", 0.1m);
        // Each test works on its own copy of the clear database, deleted in Dispose.
        File.Copy(Path.Combine(Application.StartupPath, "Clear", "Data.mdb"), _file);
        _sql.SetConnectionString("Provider=Microsoft.Jet.OlEDB.4.0;Data Source = " + _file);
    }

    public void Dispose() => File.Delete(_file);

    private static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true)[0];

    private static DataRow Row(Form form, string asset) =>
        ((DataTable)Find<DataGridView>(form, "dgvBalance").DataSource).Rows.Cast<DataRow>().Single(r => (string)r["Валюта"] == asset);

    [Fact]
    public void ListsBalancesAndOpenOrdersAndAfterAFillShowsThePreviousStockTaking()
    {
        IBot bot = new BotBinance("key", "secret");
        // Selling 0.04 of the 0.1 BTC leaves 0.06 free and 0.04 held in the order.
        bot.PlaceOrderSpot("BTCUSDT", OrderSide.Sell, OrderType.Limit, 0.04m, "rev1", 50500m, TimeInForce.GoodTillCancel);
        using (var form = new Revision(null, bot, _sql))
        {
            form.Show();
            Assert.Equal(0.06m, (decimal)Row(form, "BTC")["Свободно"]);
            Assert.Equal(0.04m, (decimal)Row(form, "BTC")["В ордерах"]);
            // The first stock-taking has nothing before it, so the column is empty.
            Assert.Equal(DBNull.Value, Row(form, "BTC")["Прошлая ревизия"]);
            var orders = Find<DataGridView>(form, "dgvOrders");
            Assert.Equal("BTCUSDT", orders.Rows.Cast<DataGridViewRow>().Single().Cells["Пара"].Value);

            // The bid reaches the order: it fills, and the next stock-taking shows the amounts before it.
            Market.SetBook("BTCUSDT", 50500m, 1m, 50510m, 1m);
            Find<Button>(form, "btn_Revision").PerformClick();
            Assert.Equal(0.06m, (decimal)Row(form, "BTC")["Всего"]);
            Assert.Equal(0.1m, (decimal)Row(form, "BTC")["Прошлая ревизия"]);
            // The fill pays 0.04 × 50500 = 2020 USDT less 0.1%: 1000 + 2017.98 = 3017.98.
            Assert.Equal(1000m + 2020m * 0.999m, (decimal)Row(form, "USDT")["Всего"]);
            Assert.Equal(1000m, (decimal)Row(form, "USDT")["Прошлая ревизия"]);
            Assert.Equal(0, orders.Rows.Count);
            // Two assets in each of the two stock-takings, the one on opening and the one on the
            // button.
            Assert.Equal(4, _sql.GetScalarInt("SELECT COUNT(*) FROM [Revision]"));
            form.Close();
        }
        // The bot outlives the form it was given to and is disposed only after it.
        bot.Dispose();
    }

    [Fact]
    public void ClosingItLeavesTheMainWindowsClientTrading()
    {
        // The main window's client, as btn_revision_Click gets it, with its user stream started as BotList does.
        TestKeys.Activate();
        using (var main = new Form())
        {
            main.Show();
            IBot bot = BotCreate.CreateBot((int)KeyBirga.Binance, main);
            var started = new ManualResetEventSlim();
            var filled = new ManualResetEventSlim();
            bot.Reconnect += (s, e) => started.Set();
            bot.OrderUpdate += (s, o) => { if (o.ClientOrderId == "rev2" && o.Status == OrderStatus.Filled) filled.Set(); };
            bot.StartUserStream();
            // The order goes in only once the user stream is up, so its fill can come as an event.
            Assert.True(started.Wait(5000));
            bot.PlaceOrderSpot("BTCUSDT", OrderSide.Buy, OrderType.Limit, 0.01m, "rev2", 49000m, TimeInForce.GoodTillCancel);

            var revision = new Revision(main, bot, _sql);
            revision.Show();
            revision.Close();
            // The ask falls below the buy price of 49000, so the order fills.
            Market.SetBook("BTCUSDT", 48980m, 1m, 48990m, 1m);
            // The fill must still arrive after the revision window has closed.
            Assert.True(filled.Wait(5000));
            main.Close();
        }
    }
}
