using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ExchangeStandIn;
using Lesenka;
using Lesenka.Bot;
using TypeLib;
using Xunit;

/// <summary>The ladder: a Worker on the stand-in exchange, its bot from BotCreate, its orders in Order.mdb.</summary>
public class WorkerTests : IDisposable
{
    // BotCreate keeps one bot per exchange for the process, tied to a form's life.
    private static readonly Form Owner = new Form();
    private static IBot _bot;
    private readonly EventHandler<Order> _refresh;
    private Worker _worker;
    // Each test its own Work row: a worker of an earlier test may still end a pass.
    private int _key;
    private readonly ConcurrentQueue<LogTrace> _trace = new ConcurrentQueue<LogTrace>();

    public WorkerTests()
    {
        Thread.CurrentThread.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("ru-RU");
        Market.Reset();
        Market.AddSymbol("BTCUSDT", "BTC", "USDT", 0.00000100m, 9000.00000000m, 0.00000100m, 0.01000000m, 1000000.00000000m, 0.01000000m, 10.00000000m);
        Market.SetBook("BTCUSDT", 50000m, 1m, 50010m, 1m);
        Market.SetBalance("USDT", 1000m);
        // The Binance clients share one table of symbol filters, read by the last one made (from the exchange when its file is absent).
        File.Delete(Path.Combine(Application.StartupPath, "BinanceExchangeInfo.xml"));
        new BotBinance("", "").Dispose();
        if (_bot == null)
        {
            File.Delete(Path.Combine(Application.StartupPath, "Order.mdb"));
            MyProg.Start();
            TestKeys.Activate();
            _bot = BotCreate.CreateBot(0, Owner);
            var started = new ManualResetEventSlim();
            _bot.Reconnect += (s, e) => started.Set();
            _bot.StartUserStream();
            Assert.True(started.Wait(5000));
        }
        // What BotList will do: an order's update makes its worker look again.
        _refresh = (s, o) => _worker?.Refresh(o.ClientOrderId);
        _bot.OrderUpdate += _refresh;
        Book(50000m, 50010m);
    }

    public void Dispose()
    {
        _bot.OrderUpdate -= _refresh;
        _worker?.Dispose();
    }

    private static void WaitFor(Func<bool> condition)
    {
        var time = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(time.Elapsed.TotalSeconds < 20, "timed out");
            Thread.Sleep(50);
        }
    }

    /// <summary>Moves the book and waits until the bot's price stream has it.</summary>
    private static void Book(decimal bid, decimal ask)
    {
        Market.SetBook("BTCUSDT", bid, 1m, ask, 1m);
        WaitFor(() => _bot.GetCurrentKurs("BTCUSDT", out var a, out var b, false) && a == ask && b == bid);
    }

    private Dictionary<string, object> Key => new Dictionary<string, object> { { "@keyWork", _key } };

    private DataRow[] Jobs(string where) => MyProg.sqlBot.GetDataTable($"Select * From [Work_Job] Where keyWork = @keyWork AND {where} Order By [Level]", Key).Select();

    private static decimal D(DataRow row, string column) => Convert.ToDecimal(row[column]);

    private int Work(string column) => MyProg.sqlBot.GetScalarInt($"Select {column} From [Work] Where keyWork = @keyWork", Key);

    /// <summary>The Work row CreateWorker inserts for the pair it offers (USDT grown on BTCUSDT), then Start and StartManual.</summary>
    private Worker StartWorker(decimal trailingProc = 0)
    {
        var cfg = new SettingWork
        {
            Val1 = "BTC", Val2 = "USDT", strateg = 1, depositOrderVal = "USDT", depositOrder = 12, limitDeposit = 1000, KolOrder = 4, firstStep = 0.2M,
            orderStep = 0.35M, plusStep = 0.15M, profit = 0.7M, trailing = 0.1M, martingale = 10, Birga = 0, trailingProc = trailingProc, trailingProcUp = trailingProc
        };
        Assert.True(MyProg.sqlBot.RunSql("Insert Into [Work] (Val1, Val2, strateg, xmlCurrentSetting, Mode, Birga) Values (@Val1, @Val2, @strateg, @xml, @Mode, @Birga)",
            new Dictionary<string, object> { { "@Val1", cfg.Val1 }, { "@Val2", cfg.Val2 }, { "@strateg", cfg.strateg }, { "@xml", MyXml.ObjectToXml(cfg) }, { "@Mode", 0 }, { "@Birga", 0 } }));
        _key = MyProg.sqlBot.GetScalarInt("Select Max([keyWork]) From [Work]");
        _worker = new Worker(_key, _bot, MyProg.sqlBot);
        _worker.TraceLog += (s, l) => _trace.Enqueue(l);
        _worker.Start();
        _worker.StartManual();
        WaitFor(() => Jobs("mode = 0").Length == 4);
        return _worker;
    }

    [Fact]
    public void StartPlacesTheFirstOrderOffThePriceAndTopsTheLadderUpToItsOrderCount()
    {
        StartWorker();
        var ladder = Jobs("mode = 0");
        Assert.Equal(new[] { 0, 1, 2, 3 }, ladder.Select(r => Convert.ToInt32(r["Level"])));
        Assert.All(ladder, r => Assert.Equal((int)OrderSide.Buy, Convert.ToInt32(r["Side"])));
        // 12 USDT of BTC, 0.2 % under the ask 50010; each next order lower and bigger.
        Assert.Equal(49909.98m, D(ladder[0], "Price"));
        Assert.Equal(0.00024m, D(ladder[0], "Quantity"));
        Assert.All(ladder.Skip(1).Zip(ladder, (r, prev) => D(r, "Price") < D(prev, "Price") && D(r, "Quantity") > D(prev, "Quantity")), Assert.True);
        Assert.Equal(1, Work("Mode"));
    }

    [Fact]
    public void AFillOfTheFirstOrderBringsTheSellBackAtTheProfitPriceWhoseFillClosesTheCycle()
    {
        var worker = StartWorker();
        Book(49900m, 49909.98m);
        WaitFor(() => Jobs("Side = 1").Length == 1);
        // What the first order bought less the fee, to be sold for what it cost plus the profit.
        CalcLesenka.CalcBackForProfit(worker.CurrentSetting, worker.SK, 0.00024m * 0.999m, 0.00024m * 49909.98m, out var quantity, out var price, out _);
        var back = Jobs("Side = 1").Single();
        Assert.Equal(quantity, D(back, "Quantity"));
        Assert.Equal(price, D(back, "Price"));

        Book(price, price + 1m);
        WaitFor(() => Jobs("CurrentWorkID = 1 AND mode = 0").Length == 4);
        Assert.Equal(1, Work("CurrentWorkID"));
        Assert.Equal(Math.Round(quantity * price * 0.999m - 0.00024m * 49909.98m, 10), Math.Round(D(Jobs("CurrentWorkID = 0 AND Level = 0 AND Side = 0").Single(), "Profit"), 10));
    }

    [Fact]
    public void StartStopWithNoFillsCancelsTheOrdersAndStopsTheWorkerWhichRunsAgainWhenStarted()
    {
        var worker = StartWorker();
        worker.StartStop();
        WaitFor(() => worker.Status == Worker.BotStatus.Stop);
        Assert.Equal(0, Work("Mode"));
        Assert.All(Jobs("1 = 1"), r => Assert.Equal(20, Convert.ToInt32(r["mode"])));
        Assert.True(_bot.GetOpenOrders(out var open));
        Assert.Empty(open);

        worker.Start();
        worker.StartManual();
        WaitFor(() => Jobs("CurrentWorkID = 1 AND mode = 0").Length == 4);
    }

    [Fact]
    public void AnOrderCancelledOutsideTheBotStopsTheWorkerWhichRunsAgainWhenStarted()
    {
        var worker = StartWorker();
        var first = Jobs("Level = 0").Single();
        new BotBinance("k", "s").CancelOrderSpot("BTCUSDT", Convert.ToInt64(first["OrderId"]), first["ClientOrderId"].ToString());
        WaitFor(() => worker.Status == Worker.BotStatus.Stop);
        Assert.Empty(Jobs("mode < 10"));

        worker.Start();
        worker.StartManual();
        WaitFor(() => Jobs("CurrentWorkID = 1 AND mode = 0").Length == 4);
    }

    [Fact]
    public void AnOrderCancelledOutsideTheBotStopsItsTrailingStopToo()
    {
        var worker = StartWorker(0.1m);
        var trailing = Worker.WorkerTrailing.TState.cancel;
        worker.TrailingUpdate += (s, a) => trailing = a.Mode;
        Book(49900m, 49909.98m);
        WaitFor(() => trailing == Worker.WorkerTrailing.TState.waitStart);
        var order = Jobs("Level = 1").Single();
        new BotBinance("k", "s").CancelOrderSpot("BTCUSDT", Convert.ToInt64(order["OrderId"]), order["ClientOrderId"].ToString());
        WaitFor(() => worker.Status == Worker.BotStatus.Stop);
        // The bid passes the sell-back price and turns back: the stopped worker sells nothing.
        Book(50600m, 50610m);
        Book(50500m, 50510m);
        Thread.Sleep(2000);
        Assert.Empty(Jobs("Side = 1"));
    }

    [Fact]
    public void AChangedFeeRecountsTheFeesOfTheFilledOrders()
    {
        var worker = StartWorker();
        Book(49900m, 49909.98m);
        WaitFor(() => Jobs("Side = 1").Length == 1);
        var setting = SettingWork.FromObject(worker.CurrentSetting);
        setting.trailing = 0.2m;
        worker.EditSetting(setting);
        // 0.2 % of the 0.00024 BTC the first order bought.
        Assert.Equal(0.00000048m, D(Jobs("Level = 0 AND Side = 0").Single(), "Comission1"));
    }

    [Fact]
    public void ABotIsMadeOnTheOnlyExchangeWhoseKeysTheActivationGave()
    {
        // The activation stores an exchange given no keys with an empty secret.
        MyProg.SettingKey.Data.YOURSECRETCrypt_Binance = "";
        // Were both offered, the choice is cancelled.
        var cancel = new System.Windows.Forms.Timer { Interval = 100 };
        cancel.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList().ForEach(f => f.DialogResult = DialogResult.Cancel);
        cancel.Start();
        try
        {
            Assert.Equal((int)KeyBirga.Hitbtc, Worker.QuestionGetBirga());
        }
        finally
        {
            cancel.Dispose();
            MyProg.SettingKey.Data.YOURSECRETCrypt_Binance = "api-secret";
        }
    }

    [Fact]
    public void ManualReloadRestartsTheFirstOrderAtTheNewPrice()
    {
        var worker = StartWorker();
        Book(50190m, 50200m);
        worker.ManualReload();
        WaitFor(() => Jobs("CurrentWorkID = 1 AND mode = 0").Length == 4);
        Assert.Equal(50099.6m, D(Jobs("CurrentWorkID = 1 AND Level = 0").Single(), "Price"));
        Assert.All(Jobs("CurrentWorkID = 0"), r => Assert.Equal(20, Convert.ToInt32(r["mode"])));
    }

    [Fact]
    public void UserBuySellPlacesTheMarketOrderAtLevelMinusOne()
    {
        var worker = StartWorker();
        WaitFor(() => _trace.Any(l => l.Message.Contains("===== Exit =====")));
        // The user answers the amount prompt with 20 USDT.
        var answer = new System.Windows.Forms.Timer { Interval = 100 };
        answer.Tick += (s, e) =>
        {
            var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.AcceptButton != null);
            if (dialog == null) return;
            answer.Stop();
            dialog.Controls.OfType<TextBox>().Single().Text = "20";
            dialog.AcceptButton.PerformClick();
        };
        answer.Start();
        worker.UserBuySell();
        answer.Dispose();

        var order = Jobs("Level = -1").Single();
        Assert.Equal((int)OrderType.Market, Convert.ToInt32(order["Type"]));
        Assert.Equal(0.0004m, D(order, "QuantityFilled"));
        // The worker sells the order back with the rest, once, without an error.
        WaitFor(() => Jobs("Side = 1").Any());
        Assert.Single(Jobs("Side = 1"));
        Assert.DoesNotContain(_trace, l => l.Error);
    }

    [Fact]
    public void WithTrailingTheMarketSellBackClosesTheCycleAndItsTelegramTextReachesTheHub()
    {
        var info = new SerializableDictionary<string, string>();
        info.SetParameter("idBot", "1234567890");
        var connected = new ManualResetEventSlim();
        new SignalR(info).ConnectionStateChanged += (o, s) => { if (s.Contains("new: Connected")) connected.Set(); };
        Assert.True(connected.Wait(20000));

        var worker = StartWorker(0.1m);
        var trailing = Worker.WorkerTrailing.TState.cancel;
        worker.TrailingUpdate += (s, a) => trailing = a.Mode;
        Book(49900m, 49909.98m);
        // The bid passes the sell-back price: the trailing stop follows it; then it turns back past the stop.
        WaitFor(() =>
        {
            Market.SetBook("BTCUSDT", 50600m, 1m, 50610m, 1m);
            return trailing == Worker.WorkerTrailing.TState.running;
        });
        Book(50500m, 50510m);
        WaitFor(() => Jobs("CurrentWorkID = 1 AND mode = 0").Length == 4);

        Assert.Equal((int)OrderType.Market, Convert.ToInt32(Jobs("Side = 1").Single()["Type"]));
        var log = File.ReadAllText(Path.Combine(Application.StartupPath, "StandInServer.log"));
        var smile = char.ConvertFromUtf32(0x1F601);
        Assert.Contains($"TextTelegram: {smile}{smile}{smile} BTCUSDT up USDT", log);
        Assert.Contains($"Профит {(0.000239m * 50500m * 0.999m - 0.00024m * 49909.98m).ToStringTrim()}", log);
    }
}
