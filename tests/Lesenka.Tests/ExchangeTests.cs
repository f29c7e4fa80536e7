using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ExchangeStandIn;
using Lesenka;
using Lesenka.Bot;
using Lesenka.Bot.Hitbtc;
using Xunit;

/// <summary>The exchange clients, through IBot, on the stand-in exchange (stubs/Exchange).</summary>
public class ExchangeTests : IDisposable
{
    // BotCreate keeps one client per exchange until the form it was made for closes.
    private readonly Form _form = new Form();
    /// <summary>
    /// Updates are added on stream threads while the test thread reads them, hence a concurrent
    /// queue.
    /// </summary>
    private readonly ConcurrentQueue<Order> _updates = new ConcurrentQueue<Order>();

    public ExchangeTests()
    {
        TestKeys.Activate();
        _form.Show();
        Market.Reset();
        // SymbolSettingsComeFromTheExchangesFilters reads back 0.000001, 9000, 0.01 and 10 from
        // this line.
        Market.AddSymbol("BTCUSDT", "BTC", "USDT", 0.00000100m, 9000.00000000m, 0.00000100m, 0.01000000m, 1000000.00000000m, 0.01000000m, 10.00000000m);
        Market.AddSymbol("BTCUSD", "BTC", "USD", 0.00001m, 1000m, 0.00001m, 0.01m, 1000000m, 0.01m, 0m);
        // Bid 50000 and ask 50010, one unit each, on both pairs.
        Market.SetBook("BTCUSDT", 50000m, 1m, 50010m, 1m);
        Market.SetBook("BTCUSD", 50000m, 1m, 50010m, 1m);
        Market.SetBalance("USDT", 1000m);
        Market.SetBalance("USD", 1000m);
        Market.SetBalance("BTC", 0.1m);
        // The clients take the symbol filters from the exchange only when their file is absent.
        foreach (var file in new[] { "BinanceExchangeInfo.xml", "HitbtcExchangeInfo.xml" })
            File.Delete(Path.Combine(Application.StartupPath, file));
        // A client BotCreate still keeps from another test would not read them again: a new one does, for all.
        new BotBinance("", "").Dispose();
    }

    public void Dispose()
    {
        _form.Close();
        _form.Dispose();
    }

    /// <summary>
    /// Hooks OrderUpdate and waits up to 5 s for the first Reconnect, which is taken as the user
    /// stream being up. Both handlers stay attached for the rest of the client's life.
    /// </summary>
    private IBot Start(IBot bot)
    {
        var started = new ManualResetEventSlim();
        bot.OrderUpdate += (s, o) => _updates.Enqueue(new Order(o));
        bot.Reconnect += (s, e) => started.Set();
        bot.StartUserStream();
        Assert.True(started.Wait(5000));
        return bot;
    }

    private static void WaitFor(Func<bool> condition)
    {
        // Up to 100 checks 50 ms apart, about 5 s; the final assert makes a timeout fail the test.
        for (var i = 0; i < 100 && !condition(); i++) Thread.Sleep(50);
        Assert.True(condition());
    }

    /// <summary>
    /// Any recorded update for the id counts, not only the latest one.
    /// </summary>
    private bool Updated(string clientOrderId, Func<Order, bool> state) => _updates.Any(u => u.ClientOrderId == clientOrderId && state(u));

    private static Balance Balance(IBot bot, string asset)
    {
        Assert.True(bot.GetBalance(out var balances));
        return balances.Single(b => b.Asset == asset);
    }

    [Fact]
    public void ABinanceLimitOrderRestsThenFillsWhenThePriceCrossesIt()
    {
        var bot = Start(BotCreate.CreateBot(0, _form));
        var placed = bot.PlaceOrderSpot("BTCUSDT", OrderSide.Buy, OrderType.Limit, 0.01m, "ladder1", 49000m, TimeInForce.GoodTillCancel);
        Assert.Equal(OrderStatus.New, placed.Status);
        Assert.Equal(OrderStatus.New, bot.GetOrderSpot("BTCUSDT", placed.OrderId, "ladder1").Status);
        // 0.01 × 49000 = 490 USDT is held while the order rests.
        Assert.Equal(490m, Balance(bot, "USDT").Locked);

        // The ask crosses the order with less on the book than the order wants, then with enough.
        Market.SetBook("BTCUSDT", 48980m, 1m, 48990m, 0.004m);
        // The ask crosses 49000 with only 0.004 offered, so the 0.01 order is expected to fill in
        // part.
        WaitFor(() => Updated("ladder1", u => u.Status == OrderStatus.PartiallyFilled && u.QuantityFilled == 0.004m));
        Market.SetBook("BTCUSDT", 48980m, 1m, 48990m, 1m);
        WaitFor(() => Updated("ladder1", u => u.Status == OrderStatus.Filled && u.QuantityFilled == 0.01m));

        var order = bot.GetOrderSpot("BTCUSDT", placed.OrderId, "ladder1");
        Assert.Equal(OrderStatus.Filled, order.Status);
        Assert.Equal(0.01m, order.QuantityFilled);
        // The fill keeps the order's own price of 49000, not the 48990 ask.
        Assert.Equal(49000m, order.Price);
        var usdt = Balance(bot, "USDT");
        // 1000 − 490 = 510 USDT; BTC gains 0.01 less 0.1 %.
        Assert.Equal(510m, usdt.Free);
        Assert.Equal(0m, usdt.Locked);
        Assert.Equal(0.1m + 0.01m * 0.999m, Balance(bot, "BTC").Free);
    }

    [Fact]
    public void AFillReachesTheListenersOnceWithTheOrdersNewState()
    {
        // A client of its own: its user stream alone feeds the listeners.
        var bot = Start(new BotBinance("k", "s"));
        bot.PlaceOrderSpot("BTCUSDT", OrderSide.Buy, OrderType.Limit, 0.01m, "once1", 49000m, TimeInForce.GoodTillCancel);
        WaitFor(() => Updated("once1", u => u.Status == OrderStatus.New));
        Market.SetBook("BTCUSDT", 48980m, 1m, 48990m, 1m);
        WaitFor(() => Updated("once1", u => u.Status == OrderStatus.Filled));
        // Leaves time for a repeated update to arrive before the count is checked.
        Thread.Sleep(200);
        // Exactly two updates for once1, New then Filled, with the fill not delivered twice.
        Assert.Equal(new[] { OrderStatus.New, OrderStatus.Filled }, _updates.Where(u => u.ClientOrderId == "once1").Select(u => u.Status).ToArray());
        bot.Dispose();
    }

    [Fact]
    public void ABinanceLimitMakerOrderRestsAtItsPrice()
    {
        IBot bot = BotCreate.CreateBot(0, _form);
        var order = bot.PlaceOrderSpot("BTCUSDT", OrderSide.Buy, OrderType.LimitMaker, 0.01m, "maker1", 49000m, TimeInForce.GoodTillCancel);
        // Type, status and price are compared as one tuple.
        Assert.Equal((OrderType.LimitMaker, OrderStatus.New, 49000m), (order.Type, order.Status, order.Price));
    }

    [Fact]
    public void AClientTwoFormsGotStaysWhileOneOfThemIsOpen()
    {
        var first = new Form();
        first.Show();
        var bot = BotCreate.CreateBot(1, first);
        // The client for exchange 1 made for first is handed out again for _form.
        Assert.Same(bot, BotCreate.CreateBot(1, _form));
        first.Close();
        // Closing first does not drop the client, since _form is still open.
        Assert.Same(bot, BotCreate.CreateBot(1, _form));
    }

    [Fact]
    public void ASecondFuturesSignalClosesThePositionAndOpensTheOtherWay()
    {
        var folder = Path.Combine(Application.StartupPath, "OrderFutures");
        // Futures writes its orders as files under this folder; clearing it makes the counts start
        // from zero.
        if (Directory.Exists(folder)) Directory.Delete(folder, true);
        var futures = new Futures(_form);
        var errors = new ConcurrentQueue<string>();
        futures.ErrorSWC += (s, e) => errors.Enqueue(e);
        futures.MyPlace("BTCUSDT", 0.01m, OrderSide.Buy, 5);
        WaitFor(() => Directory.Exists(folder) && Directory.GetFiles(folder).Length == 1);
        futures.MyPlace("BTCUSDT", 0.01m, OrderSide.Sell, 5);
        // After the opposite signal the folder is expected to hold three files.
        WaitFor(() => Directory.GetFiles(folder).Length == 3);
        Assert.Empty(errors);
    }

    [Fact]
    public void PriceRequestsAtOnceSubscribeTheSymbolsBookOnce()
    {
        // Five rounds, each with a new client, to repeat the race.
        for (var round = 0; round < 5; round++)
        {
            var bot = Start(new BotBinance("k", "s"));
            var ticks = 0;
            bot.SubscribeBook("BTCUSDT", 1, "x", b => Interlocked.Increment(ref ticks));
            // Several bots on the pair ask its price at the same time, as at a start.
            var go = new ManualResetEventSlim();
            // Eight threads wait on go and then ask the price together.
            var asking = Enumerable.Range(0, 8).Select(i => new Thread(() => { go.Wait(); bot.GetCurrentKurs("BTCUSDT", out _, out _, true); })).ToList();
            asking.ForEach(t => t.Start());
            go.Set();
            asking.ForEach(t => t.Join());
            // The ask differs from the constructor's 50010 and from every earlier round, so each
            // round makes exactly one book change.
            Market.SetBook("BTCUSDT", 50000m, 1m, 50020m + round, 1m);
            WaitFor(() => ticks > 0);
            Thread.Sleep(200);
            // A single tick means the concurrent requests made one subscription, not several.
            Assert.Equal(1, ticks);
            bot.Dispose();
        }
    }

    [Fact]
    public void ABinanceCancelAnswersWithTheFillSoFarAndTheStreamCarriesTheOrdersOwnId()
    {
        var bot = Start(BotCreate.CreateBot(0, _form));
        var placed = bot.PlaceOrderSpot("BTCUSDT", OrderSide.Sell, OrderType.Limit, 0.05m, "ladder2", 50500m, TimeInForce.GoodTillCancel);
        // The bid meets the 0.05 sell at 50500 with 0.02, a partial fill.
        Market.SetBook("BTCUSDT", 50500m, 0.02m, 50510m, 1m);
        WaitFor(() => Updated("ladder2", u => u.QuantityFilled == 0.02m));

        var canceled = bot.CancelOrderSpot("BTCUSDT", placed.OrderId, "ladder2");
        Assert.Equal(OrderStatus.Canceled, canceled.Status);
        Assert.Equal(0.02m, canceled.QuantityFilled);
        WaitFor(() => Updated("ladder2", u => u.ExecutionType == ExecutionType.Canceled && u.Status == OrderStatus.Canceled));
        var btc = Balance(bot, "BTC");
        // 0.1 − 0.02 sold leaves 0.08 BTC free; the unfilled 0.03 is no longer locked.
        Assert.Equal(0.08m, btc.Free);
        Assert.Equal(0m, btc.Locked);
        // Cancelling an order that is already cancelled is expected to throw.
        Assert.Throws<Exception>(() => bot.CancelOrderSpot("BTCUSDT", placed.OrderId, "ladder2"));
    }

    [Fact]
    public void ABinanceMarketOrderFillsAtOnceAtTheBook()
    {
        IBot bot = BotCreate.CreateBot(0, _form);
        // A market sell with price 0 fills against the 50000 bid: 0.01 × 50000 = 500 USDT, less
        // 0.1 %.
        var order = bot.PlaceOrderSpot("BTCUSDT", OrderSide.Sell, OrderType.Market, 0.01m, "trail1", 0m, TimeInForce.GoodTillCancel);
        Assert.Equal(OrderStatus.Filled, order.Status);
        Assert.Equal(0.01m, order.QuantityFilled);
        Assert.Equal(50000m, order.Price);
        Assert.Equal(1000m + 500m * 0.999m, Balance(bot, "USDT").Free);
    }

    [Fact]
    public void SymbolSettingsComeFromTheExchangesFilters()
    {
        IBot bot = BotCreate.CreateBot(0, _form);
        var s = bot.GetSettingSymbol("BTCUSDT");
        Assert.Equal(0.00000100m, s.LotSizeFilter.StepSize);
        Assert.Equal(9000m, s.LotSizeFilter.MaxQuantity);
        Assert.Equal(0.01m, s.PriceFilter.TickSize);
        Assert.Equal(10m, s.MinNotionalFilter.MinNotional);
        // An unknown symbol yields null rather than an exception.
        Assert.Null(bot.GetSettingSymbol("NOPEUSDT"));
    }

    [Fact]
    public void AnUnknownSymbolGivesNoPriceAndAnOrderBreakingAFilterOrTheBalanceIsRefused()
    {
        IBot bot = BotCreate.CreateBot(0, _form);
        Assert.False(bot.GetCurrentKurs("NOPEUSDT", out var ask, out var bid, false));
        // 0.0000015 is not a multiple of the 0.000001 step.
        var e = Assert.Throws<Exception>(() => bot.PlaceOrderSpot("BTCUSDT", OrderSide.Buy, OrderType.Limit, 0.0000015m, "x1", 49000m, TimeInForce.GoodTillCancel));
        Assert.Contains("LOT_SIZE", e.Message);
        // 1 BTC at 49000 needs 49000 USDT, against the 1000 held.
        e = Assert.Throws<Exception>(() => bot.PlaceOrderSpot("BTCUSDT", OrderSide.Buy, OrderType.Limit, 1m, "x2", 49000m, TimeInForce.GoodTillCancel));
        Assert.Contains("insufficient balance", e.Message);
    }

    [Fact]
    public void OnePassThroughHitbtc()
    {
        // Exchange 1 is the HitBTC client here; its BTCUSD step is 0.00001.
        IBot bot = BotCreate.CreateBot(1, _form);
        Assert.Equal(0.00001m, bot.GetSettingSymbol("BTCUSD").LotSizeFilter.StepSize);
        // The ladder looks up the price before the streams start; BTCUSDT is HitBTC's BTCUSD.
        Assert.True(bot.GetCurrentKurs("BTCUSDT", out var ask, out var bid, true));
        // 50010 is the ask set on BTCUSD in the constructor.
        Assert.Equal(50010m, ask);
        Start(bot);
        var books = new ConcurrentQueue<BookPrice>();
        bot.SubscribeBook("BTCUSD", 7, "wait", b => books.Enqueue(new BookPrice { BestAskPrice = b.BestAskPrice }));

        var buy = bot.PlaceOrderSpot("BTCUSD", OrderSide.Buy, OrderType.Limit, 0.01m, "hit1", 49000m, TimeInForce.GoodTillCancel);
        var sell = bot.PlaceOrderSpot("BTCUSD", OrderSide.Sell, OrderType.Limit, 0.01m, "hit2", 52000m, TimeInForce.GoodTillExpiredOrCanceled);
        // The time-in-force asked for is expected back unchanged.
        Assert.Equal(TimeInForce.GoodTillExpiredOrCanceled, sell.TimeInForce);
        Assert.Equal("hit2", bot.GetOrderSpot("BTCUSD", sell.OrderId, "hit2").ClientOrderId);
        // An ask of 48990 crosses the 49000 buy; the 52000 sell stays resting.
        Market.SetBook("BTCUSD", 48980m, 1m, 48990m, 1m);
        WaitFor(() => books.Any(b => b.BestAskPrice == 48990m));
        WaitFor(() => Updated("hit1", u => u.Status == OrderStatus.Filled && u.QuantityFilled == 0.01m));
        var order = bot.GetOrderSpot("BTCUSD", buy.OrderId, "hit1");
        Assert.Equal("hit1", order.ClientOrderId);
        Assert.Equal(OrderStatus.Filled, order.Status);

        var canceled = bot.CancelOrderSpot("BTCUSD", sell.OrderId, "hit2");
        Assert.Equal(OrderStatus.Canceled, canceled.Status);
        WaitFor(() => Updated("hit2", u => u.ExecutionType == ExecutionType.Canceled));
        // 1000 − 490 = 510 USD; the cancelled sell's BTC is free again, so only the buy's gain is
        // added.
        Assert.Equal(510m, Balance(bot, "USD").Free);
        Assert.Equal(0.1m + 0.01m * 0.999m, Balance(bot, "BTC").Free);

        // The same id and tag as the subscription are used to remove it.
        bot.UnSubscribeBook("BTCUSD", 7, "wait");
        Market.SetBook("BTCUSD", 48000m, 1m, 48010m, 1m);
        // Waits for a book change that should no longer reach the callback.
        Thread.Sleep(300);
        Assert.DoesNotContain(books, b => b.BestAskPrice == 48010m);
    }

    [Fact]
    public void AHitbtcStreamWhoseTickersStoppedIsBuiltAgainEveryTwoSeconds()
    {
        // The reference pair's last ticker came a minute ago, and the market no longer has the pair.
        BotHitbtc.BookPrices.RemoveAll(b => b.Symbol == "BTCUSD");
        // The ticker is dated a minute back; after Reset no new one can come for the pair.
        BotHitbtc.BookPrices.Add(new BookPrice { Symbol = "BTCUSD", TimeUpdate = DateTime.Now.AddMinutes(-1) });
        Market.Reset();
        IBot bot = BotCreate.CreateBot(1, _form);
        var builds = 0;
        // Counts every build, including the first build that Start waits for.
        bot.Reconnect += (s, e) => Interlocked.Increment(ref builds);
        Start(bot);
        Thread.Sleep(3000);
        // The first build plus one rebuild about two seconds later fall within the three seconds.
        Assert.Equal(2, builds);
    }
}
