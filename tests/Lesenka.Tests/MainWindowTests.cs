/*
 * Tests drive the main window Frm_main end to end against the in-process Market exchange. The
 * constructor gives every test a ru-RU culture, a reset book and set of balances, no cached
 * exchange info and no Order.mdb, and an activated key with a stored id. A test may then seed bots
 * with Bots, open the window with Open, click named controls, and poll with WaitFor. Results are
 * checked both in the window's lists and grids and through a separate BotBinance reading the same
 * market. Dispose stops every running bot and waits for the running list to empty before closing,
 * so no worker touches the market after the test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Binance.Net.Objects.Futures.FuturesData;
using ExchangeStandIn;
using Lesenka;
using Lesenka.Bot;
using TypeLib;
using Xunit;

/// <summary>The main window on the stand-in exchange, behind the key check as the activation leaves it.</summary>
public class MainWindowTests : IDisposable
{
    /// <summary>
    /// Dir is the exe folder, where the program looks for its data files.
    /// </summary>
    private static readonly string Dir = Application.StartupPath;
    private Frm_main _form;

    public MainWindowTests()
    {
        // Setting the default culture as well covers worker threads, so "1,5" and "0,01" parse as
        // decimals everywhere.
        Thread.CurrentThread.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("ru-RU");
        SetMarket();
        foreach (var file in new[] { "BinanceExchangeInfo.xml", "Order.mdb" })
            File.Delete(Path.Combine(Dir, file));
        // What the activation stores in key.xml, which the window's MyProg.Start reads.
        TestKeys.Activate();
        MyProg.SettingKey.Data.myId = 1234567890;
        // Store writes the changed Data back to key.xml before the window reads it.
        MyProg.SettingKey.Store();
    }

    /// <summary>The market as market.txt would set it.</summary>
    private static void SetMarket()
    {
        // Reset clears any book, order or balance left by a previous test.
        Market.Reset();
        Market.AddSymbol("BTCUSDT", "BTC", "USDT", 0.000001m, 9000m, 0.000001m, 0.01m, 1000000m, 0.01m, 10m);
        Market.AddSymbol("ETHUSDT", "ETH", "USDT", 0.0001m, 9000m, 0.0001m, 0.01m, 1000000m, 0.01m, 10m);
        // The books are bid 50000 / ask 50010 for BTCUSDT and 3000 / 3001 for ETHUSDT; later
        // expected prices (50100, a fill at 50010) come from these.
        Market.SetBook("BTCUSDT", 50000m, 1m, 50010m, 1m);
        Market.SetBook("ETHUSDT", 3000m, 10m, 3001m, 10m);
        Market.SetBalance("USDT", 1000m);
        Market.SetBalance("BTC", 0.05m);
        Market.SetBalance("ETH", 1m);
    }

    public void Dispose()
    {
        if (_form != null)
        {
            // The bots stop first (a cycle with no fill ends at once), so no pass of theirs outlives the test.
            foreach (var work in Find<ListBox>("listBox_Running").Items.Cast<Worker>().ToList()) work.StartStop();
            // A worker leaves the running list only when its stop completes, so this wait is what
            // guarantees no pass is still running.
            WaitFor(() => Find<ListBox>("listBox_Running").Items.Count == 0);
            Works.CloseProgram();
            _form.Close();
            _form.Dispose();
        }
        // Removing key.xml makes every test activate afresh.
        File.Delete(Path.Combine(Dir, "key.xml"));
    }

    /// <summary>
    /// Reflection reads the private works field; renaming that field breaks Dispose for every test
    /// that opened the window.
    /// </summary>
    private BotList Works => (BotList)typeof(Frm_main).GetField("works", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_form);

    private T Find<T>(string name, Form form = null) where T : Control => (T)(form ?? _form).Controls.Find(name, true)[0];

    /// <summary>
    /// WaitFor pumps messages every 20 ms so UI-thread handlers and timers run while it polls.
    /// After the timeout the condition is checked once more, and the assertion fails if it is still
    /// false.
    /// </summary>
    private static void WaitFor(Func<bool> condition, int seconds = 20)
    {
        var watch = Stopwatch.StartNew();
        while (!condition() && watch.Elapsed.TotalSeconds < seconds)
        {
            Application.DoEvents();
            Thread.Sleep(20);
        }
        Assert.True(condition());
    }

    /// <summary>Order.mdb with bots of the given pairs and Mode, as CreateWorker stores them.</summary>
    private static void Bots(params (string val1, byte mode)[] bots)
    {
        // The empty template database is copied from Clear\Order.mdb; File.Copy throws if
        // Order.mdb exists, which the constructor's delete prevents.
        File.Copy(Path.Combine(Dir, "Clear", "Order.mdb"), Path.Combine(Dir, "Order.mdb"));
        var sql = new SQL.AdoDB();
        sql.SetConnectionString("Provider=Microsoft.Jet.OlEDB.4.0;Data Source = " + Path.Combine(Dir, "Order.mdb"));
        // Every bot gets the same settings; only the coin and Mode differ. In these tests Mode 1
        // lists a bot as running, 0 as stopped, and 2 after a stop-after-cycle request. Birga 0
        // shows as "(Binance)".
        foreach (var (val1, mode) in bots)
        {
            var cfg = new SettingWork
            {
                Val1 = val1, Val2 = "USDT", depositOrderVal = "USDT", depositOrder = 12, limitDeposit = 1000, KolOrder = 4,
                firstStep = 0.2m, orderStep = 0.35m, plusStep = 0.15m, profit = 0.7m, trailing = 0.1m, martingale = 10
            };
            // Rows get keyWork in insertion order, which is why the tests address the first bot as
            // key 1 and the second as key 2.
            Assert.True(sql.RunSql("Insert Into [Work] (Val1, Val2, strateg, xmlCurrentSetting, Mode, Birga) Values (@Val1, 'USDT', 0, @xml, @Mode, 0)",
                new Dictionary<string, object> { { "@Val1", val1 }, { "@xml", MyXml.ObjectToXml(cfg) }, { "@Mode", mode } }));
        }
    }

    private void Open()
    {
        _form = new Frm_main();
        _form.Show();
        // DoEvents lets the window's Shown and loading handlers run before the test looks at its
        // controls.
        Application.DoEvents();
    }

    /// <summary>
    /// GetItemText gives the text the list displays for each item.
    /// </summary>
    private static string[] Texts(ListBox box) => box.Items.Cast<object>().Select(box.GetItemText).ToArray();

    private static Dictionary<string, object> Key(int keyWork) => new Dictionary<string, object> { { "@keyWork", keyWork } };

    /// <summary>
    /// Mode is read from the database, so an assertion on it checks that a stop request or run was
    /// persisted.
    /// </summary>
    private static int Mode(Worker work) => MyProg.sqlBot.GetScalarInt("Select Mode From [Work] Where keyWork = @keyWork", Key(work.KeyWork));

    private Worker Running(int index = 0) => (Worker)Find<ListBox>("listBox_Running").Items[index];

    private DataGridViewRow[] Orders => Find<DataGridView>("dataGridView_Orders").Rows.Cast<DataGridViewRow>().ToArray();

    [Fact]
    public void OpensWithTheBotsOfOrderMdbInItsTwoLists()
    {
        Bots(("BTC", 1), ("ETH", 0));
        Open();
        // The running list fills asynchronously after the window opens, hence the wait.
        WaitFor(() => Find<ListBox>("listBox_Running").Items.Count == 1);
        Assert.Equal(new[] { "1. BTCUSDT up BTC (Binance)" }, Texts(Find<ListBox>("listBox_Running")));
        Assert.Equal(new[] { "2. ETHUSDT up ETH (Binance)" }, Texts(Find<ListBox>("listBox_UnRunning")));
        // The running bot is the current one; its orders are shown.
        Assert.Equal("BTCUSDT up BTC", Find<Label>("strNamePara").Text);
        WaitFor(() => Orders.Length == 4);
    }

    [Fact]
    public void ABotCreatedWithItsPromptsAnsweredRunsFromTheStoppedListAndItsFirstOrderShows()
    {
        Open();
        var prompts = new List<string>();
        using (var answer = new System.Windows.Forms.Timer { Interval = 100 })
        {
            // Each tick answers every open modal dialog. It records the title and label texts,
            // fills the first text box ("btc" for the coin prompt containing "наращиваем", else
            // "usdt"), and confirms with OK. A dialog with no text box, such as the exchange
            // choice, is accepted with its default.
            answer.Tick += (s, e) =>
            {
                foreach (var dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    var text = string.Join(" ", new[] { dialog.Text }.Concat(dialog.Controls.OfType<Label>().Select(c => c.Text)));
                    prompts.Add(text);
                    var input = dialog.Controls.OfType<TextBox>().FirstOrDefault();
                    if (input != null) input.Text = text.Contains("наращиваем") ? "btc" : "usdt";
                    dialog.DialogResult = DialogResult.OK;
                }
            };
            answer.Start();
            // PerformClick returns only after the whole chain of prompts is answered, so the timer
            // must already be running.
            Find<Button>("btnNewJob").PerformClick();
        }
        // The exchange (Binance, the first), the coin, its pair, and the confirmation.
        Assert.Equal(new[] { "Внимание !!! Выберите биржу для бота", "Внимание Введите монету которую наращиваем", "Внимание Введите пару к BTC", "Внимание !!!" }, prompts);
        var stopped = Find<ListBox>("listBox_UnRunning");
        Assert.Equal(new[] { "1. BTCUSDT up BTC (Binance)" }, Texts(stopped));
        Assert.Equal(0, stopped.SelectedIndex);

        Find<Button>("btnRunUnRunning").PerformClick();
        // The first sell and the ladder above it (four orders in all).
        WaitFor(() => Orders.Length == 4);
        Assert.Empty(stopped.Items);
        // The keys passed to BotBinance here are arbitrary; it reads the same market. Prices are
        // sorted on both sides because the grid's row order is not fixed.
        Assert.True(new BotBinance("k", "s").GetOpenOrders(out var open));
        Assert.Equal(open.Select(o => o.Price).OrderBy(p => p), Orders.Select(r => (decimal)r.Cells["Price"].Value).OrderBy(p => p));
        Assert.All(Orders, r => Assert.Equal("Sell", r.Cells["Side"].Value));
        // Running the bot writes Mode 1 back to its row.
        Assert.Equal(1, Mode(Running()));
    }

    [Fact]
    public void ABotStopsAfterItsCycleAndTheStopCanBeCancelled()
    {
        Bots(("BTC", 1));
        Open();
        WaitFor(() => Orders.Length == 4);
        var work = Running();
        var first = work.ListJob[0].Price;
        // The first sell fills: the bot hears it from the user stream and puts up the buy-back.
        Market.SetBook("BTCUSDT", first, 1m, first + 10, 1m);
        WaitFor(() => work.ListJob.Any(x => x.Side == OrderSide.Buy));

        // The first click requests a stop after the cycle: Mode 2 and the list suffix. Cancelling
        // puts back Mode 1 and the Runned status.
        Find<Button>("btn_BotRunStop").PerformClick();
        Assert.Equal(2, Mode(work));
        Assert.EndsWith("стоп после цикла", Texts(Find<ListBox>("listBox_Running")).Single());
        Find<Button>("btn_BotCancelStop").PerformClick();
        Assert.Equal(1, Mode(work));
        Assert.Equal(Worker.BotStatus.Runned, work.Status);

        Find<Button>("btn_BotRunStop").PerformClick();
        var back = work.ListJob.Single(x => x.Side == OrderSide.Buy).Price;
        // An ask at the buy-back price fills it and ends the cycle. The pending stop then moves
        // the bot to the stopped list with Mode 0 and leaves no open order.
        Market.SetBook("BTCUSDT", back - 10, 1m, back, 1m);
        WaitFor(() => Find<ListBox>("listBox_UnRunning").Items.Count == 1);
        Assert.Empty(Find<ListBox>("listBox_Running").Items);
        Assert.Equal(0, Mode(work));
        Assert.True(new BotBinance("k", "s").GetOpenOrders(out var open));
        Assert.Empty(open);
    }

    [Fact]
    public void SettingsAppliedThroughTheDialogReachTheWorkerAndWork()
    {
        Bots(("BTC", 1), ("ETH", 0));
        Open();
        WaitFor(() => Orders.Length == 4);
        // Apply opens Frm_SettingJob for the bot behind the given button, types a profit and
        // stores it.
        void Apply(string button, string profit)
        {
            Find<Button>(button).PerformClick();
            var dialog = Application.OpenForms.OfType<Frm_SettingJob>().Single();
            Find<TextBox>("profit", dialog).Text = profit;
            Find<Button>("btn_Store", dialog).PerformClick();
        }
        decimal Stored(int key) => MyXml.XmlToObject<SettingWork>(MyProg.sqlBot.GetScalarString("Select xmlCurrentSetting From [Work] Where keyWork = @keyWork", Key(key))).profit;

        // "1,5" is 1.5 in ru-RU; the check covers both the live worker and the XML in its row.
        Apply("btnSettingJobRunning", "1,5");
        Assert.Equal(1.5m, Running().CurrentSetting.profit);
        Assert.Equal(1.5m, Stored(1));

        // A stopped bot takes them for its next run, and places nothing.
        Find<ListBox>("listBox_UnRunning").SelectedIndex = 0;
        Apply("btnSettingJobUnRunning", "2");
        Assert.Equal(2m, ((Worker)Find<ListBox>("listBox_UnRunning").Items[0]).CurrentSetting.profit);
        Assert.Equal(2m, Stored(2));
        // The pause gives a wrongly placed order time to appear before the market is read.
        Thread.Sleep(500);
        Assert.True(new BotBinance("k", "s").GetOpenOrders(out var open));
        Assert.DoesNotContain(open, o => o.Symbol == "ETHUSDT");
    }

    [Fact]
    public void ABotRunningWhenTheProgramExitsIsResumedAtTheNextStartWithItsOrdersStillOnTheExchange()
    {
        Bots(("ETH", 1));
        Open();
        WaitFor(() => Orders.Length == 4);
        // Order ids are sorted so the comparison after the restart does not depend on order.
        var placed = Running().ListJob.Select(x => x.OrderId).OrderBy(id => id).ToArray();
        Assert.True(new BotBinance("k", "s").GetBalance(out var balances));
        // btn_Close disposes the window. _form is reassigned by the next Open, so Dispose later
        // closes the new window.
        Find<Button>("btn_Close").PerformClick();
        Assert.True(_form.IsDisposed);

        // The next run: market.txt read again, then the kept accounts.
        SetMarket();
        Market.ReadAccounts();
        Open();
        WaitFor(() => Orders.Length == 4);
        Assert.True(new BotBinance("k", "s").GetOpenOrders(out var open));
        // The same ids show that orders were neither cancelled at exit nor replaced on resume.
        Assert.Equal(placed, open.Select(o => o.OrderId).OrderBy(id => id));
        Assert.True(new BotBinance("k", "s").GetBalance(out var kept));
        // Free and locked amounts must match per asset, so nothing was unlocked or re-reserved.
        Assert.Equal(balances.OrderBy(b => b.Asset).Select(b => (b.Asset, b.Free, b.Locked)), kept.OrderBy(b => b.Asset).Select(b => (b.Asset, b.Free, b.Locked)));

        var work = Running();
        // The level 0 order is the first sell; a bid at its price fills it.
        var first = work.ListJob.Single(x => x.Level == 0).Price;
        Market.SetBook("ETHUSDT", first, 10m, first + 1, 10m);
        WaitFor(() => work.ListJob.Any(x => x.Side == OrderSide.Buy));

        // The bot stops at the end of this cycle, which the buy-back ends, so no pass outlives the test.
        Find<Button>("btn_BotRunStop").PerformClick();
        var back = work.ListJob.Single(x => x.Side == OrderSide.Buy).Price;
        Market.SetBook("ETHUSDT", back - 1, 10m, back, 10m);
        WaitFor(() => Find<ListBox>("listBox_UnRunning").Items.Count == 1);
    }

    [Fact]
    public void TheSettingsOfANewBotPreviewItsLadderFromTheMarketPriceAndListItInTheLadderWindow()
    {
        Bots(("BTC", 0));
        Open();
        Find<ListBox>("listBox_UnRunning").SelectedIndex = 0;
        Find<Button>("btnSettingJobUnRunning").PerformClick();
        var dialog = Application.OpenForms.OfType<Frm_SettingJob>().Single();
        // The preview is ready once the refresh button is enabled again and price1 has text.
        WaitFor(() => Find<Button>("Btn_RefreshPrice", dialog).Enabled && Find<TextBox>("price1", dialog).Text != "");
        // The bot sells BTC first: the bid moved up by the first step of 0,2 %.
        Assert.Equal("50100", Find<TextBox>("price1", dialog).Text);
        Assert.DoesNotContain("ОШИБКА ФИЛЬТРА", Find<TextBox>("textBox_Info", dialog).Text);

        var work = (Worker)Find<ListBox>("listBox_UnRunning").Items[0];
        // The expected ladder is recomputed with the same CalcLesenka calls from price 50000, and
        // the grid of the ladder window must list the same prices in the same order.
        var komsa = CalcLesenka.ConvertSettingKomsa(work.MyBot.GetSettingKomsa("BTCUSDT"), work.CurrentSetting.trailing);
        CalcLesenka.CalcQuantity(work.CurrentSetting, komsa, 50000m, 1m, 50000m, work.MyBot, out var quantity);
        CalcLesenka.CalcJob(work.CurrentSetting, komsa, quantity, 50000m, -1, null, 0m, out var jobs, out _);
        Find<Button>("btn_Lesenka", dialog).PerformClick();
        // global:: makes Lesenka.Lesenka resolve to the class inside the namespace of the same
        // name. The ladder window is found among the dialog's owned forms.
        var grid = dialog.OwnedForms.OfType<global::Lesenka.Lesenka>().Single().Controls.OfType<DataGridView>().Single();
        Assert.Equal(jobs.Select(j => j.price), grid.Rows.Cast<DataGridViewRow>().Select(r => (decimal)r.Cells["price"].Value));
        dialog.Close();
    }

    [Fact]
    public void TheLogShowsTheWorkersLinesAndFiltersThemByTheSelectedBot()
    {
        Bots(("BTC", 1), ("ETH", 1));
        Open();
        WaitFor(() => Find<ListBox>("listBox_Running").Items.Count == 2);
        var log = Find<DataGridView>("dataGridView_logger");
        // Keys lists the distinct worker keys present in the log grid, sorted.
        int[] Keys() => log.Rows.Cast<DataGridViewRow>().Select(r => (int)r.Cells["KeyWork"].Value).Distinct().OrderBy(k => k).ToArray();
        // The filter box keeps its state from the last window (tmp\StorePositionMyForm.xml).
        Find<CheckBox>("checkBox1").Checked = false;
        WaitFor(() => Keys().Contains(1) && Keys().Contains(2));
        // The ETH worker, key 2, logs this line when it starts.
        Assert.Contains(log.Rows.Cast<DataGridViewRow>(), r => ((string)r.Cells["Note"].Value).StartsWith("run Worker -= ETH USDT =-"));

        // With the filter on, selecting a running bot leaves only its lines: index 1 is key 2,
        // index 0 is key 1.
        Find<CheckBox>("checkBox1").Checked = true;
        Find<ListBox>("listBox_Running").SelectedIndex = 1;
        Assert.Equal(new[] { 2 }, Keys());
        Find<ListBox>("listBox_Running").SelectedIndex = 0;
        Assert.Equal(new[] { 1 }, Keys());
        // Two running bots with four orders each make eight before Dispose stops them.
        WaitFor(() => new BotBinance("k", "s").GetOpenOrders(out var open) && open.Count == 8);
    }

    private static readonly string OrderFolder = Path.Combine(Dir, "OrderFutures");

    /// <summary>
    /// The webhook panel, there with swc.txt beside the exe, its server on port 80 of the set local address: its
    /// boxes filled in turn (each validated as the focus leaves it), the panel started, a signal (a buy) posted.
    /// </summary>
    private void RunPanel(bool demo, Action<ListBox, ListBox, ListBox> check, string endBy = "buy", string signal = "BTCUSDT сигнал BUY")
    {
        // Deleting the folder lets the tests count one order file and check that demo mode creates
        // none.
        if (Directory.Exists(OrderFolder)) Directory.Delete(OrderFolder, true);
        File.WriteAllText(Path.Combine(Dir, "swc.txt"), "");
        // swc.txt exists only while the window opens; that is when the panel's presence is
        // decided.
        try { Open(); }
        finally { File.Delete(Path.Combine(Dir, "swc.txt")); }
        Find<Button>("btn_VisSWC").PerformClick();
        Find<CheckBox>("demoRegim").Checked = demo;
        // Each box is focused before its text is set, so moving focus to the next box, and finally
        // to btn_Start, validates the one before.
        foreach (var (box, text) in new[] { ("swcVal01", "BTC"), ("swcSum01", "0,01"), ("swcEndBy01", endBy), ("swcEndSell01", "sell"), ("swcLeverage", "5") })
        {
            Assert.True(Find<TextBox>(box).Focus());
            Find<TextBox>(box).Text = text;
        }
        Assert.True(Find<Button>("btn_Start").Focus());
        // Only these three values are checked to survive validation unchanged.
        Assert.Equal(new[] { "BTC", "0,01", "5" }, new[] { "swcVal01", "swcSum01", "swcLeverage" }.Select(b => Find<TextBox>(b).Text));
        Find<Button>("btn_Start").PerformClick();

        WaitFor(() => Find<Label>("labelMyIp").Text == "127.0.0.1:80");
        // WebhookTests.Send posts the raw request to port 80; the server must answer 200 before
        // any event is listed.
        Assert.StartsWith("HTTP/1.1 200 OK\r\n", WebhookTests.Send(80, WebhookTests.Post(signal)));
        WaitFor(() => Find<ListBox>("listBoxHTTPEvent").Items.Count == 1);
        check(Find<ListBox>("listBoxEvent"), Find<ListBox>("listBoxHTTPEvent"), Find<ListBox>("listBox1"));
    }

    [Fact]
    public void APostEndingInTheBuySuffixPlacesAFuturesMarketBuyOfTheCoinListedInThePanel()
    {
        RunPanel(false, (events, http, sent) =>
        {
            // One line in the sent list and one file in OrderFolder mark the single placed order.
            WaitFor(() => sent.Items.Count == 1 && Directory.Exists(OrderFolder) && Directory.GetFiles(OrderFolder).Length == 1);
            Assert.EndsWith(" => BTCUSDT сигнал BUY", (string)http.Items[0]);
            Assert.EndsWith(" - By", (string)events.Items[0]);
            Assert.EndsWith(" PlaceOrder BTCUSDT Buy 0,01", (string)sent.Items[0]);
            // What the exchange answered, as the program keeps it: filled at the book's ask.
            var order = MyXml.ObjectFromFileXml<BinanceFuturesPlacedOrder>(Directory.GetFiles(OrderFolder)[0], out var ok);
            Assert.True(ok);
            // The quantity 0.01 comes from swcSum01, and the average price is the BTCUSDT ask of
            // 50010.
            Assert.Equal(("BTCUSDT", Binance.Net.Enums.OrderSide.Buy, Binance.Net.Enums.OrderStatus.Filled, 0.01m, 50010m), (order.Symbol, order.Side, order.Status, order.QuantityFilled, order.AvgPrice));
        });
    }

    [Fact]
    public void InDemoModeTheSignalIsListedButNoOrderIsPlaced()
    {
        RunPanel(true, (events, http, sent) =>
        {
            WaitFor(() => events.Items.Count == 1);
            // The pause and message pump give an order time to be listed if one were placed; demo
            // mode must leave the sent list empty and create no folder.
            Thread.Sleep(1000);
            Application.DoEvents();
            Assert.Empty(sent.Items);
            Assert.False(Directory.Exists(OrderFolder));
        });
    }

    [Fact]
    public void WithNoBuySuffixASellSignalSells()
    {
        // An empty buy suffix with a SELL signal is classed as a sell, shown as " - Sell".
        RunPanel(true, (events, http, sent) =>
        {
            WaitFor(() => events.Items.Count == 1);
            Assert.EndsWith(" - Sell", (string)events.Items[0]);
        }, "", "BTCUSDT сигнал SELL");
    }
}
