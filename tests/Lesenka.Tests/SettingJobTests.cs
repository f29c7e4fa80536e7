using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ExchangeStandIn;
using Lesenka;
using Lesenka.Bot;
using Xunit;

/// <summary>The bot's settings dialog Frm_SettingJob on a worker's setting, on the stand-in exchange.</summary>
public class SettingJobTests : IDisposable
{
    private readonly IBot _bot;
    private readonly SettingWork _setting;
    private Frm_SettingJob _form;

    public SettingJobTests()
    {
        // The rounding (SettingSymbolExchange.GetCorrect*) trims with the comma of the users' Russian culture; the refresh runs on a pool thread.
        Thread.CurrentThread.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("ru-RU");
        Market.Reset();
        Market.AddSymbol("BTCUSDT", "BTC", "USDT", 0.00001m, 9000m, 0.00001m, 0.01m, 1000000m, 0.01m, 10m);
        Market.SetBook("BTCUSDT", 50000m, 1m, 50010m, 1m);
        // Without this file the bot takes the symbol settings from the market set up above, not
        // from one left by an earlier test.
        File.Delete(Path.Combine(Application.StartupPath, "BinanceExchangeInfo.xml"));
        _bot = new BotBinance("key", "secret");
        _setting = new SettingWork
                   {
                     Val1 = "BTC", Val2 = "USDT", strateg = 1, KolOrder = 5, firstStep = 1, orderStep = 1, plusStep = 0.5m,
                     martingale = 50, profit = 1, depositOrder = 100, depositOrderVal = "USDT", limitDeposit = 1000,
                     SVal = _bot.GetSettingSymbol("BTCUSDT"),
                   };
    }

    public void Dispose()
    {
        // The form is null when a test never opened it.
        _form?.Dispose();
        _bot.Dispose();
    }

    private T Get<T>(string name) where T : Control => (T)_form.Controls.Find(name, true).Single();

    private static void WaitFor(Func<bool> condition)
    {
        // The refresh writes back through Invoke: the message loop must run while waiting.
        for (var sw = Stopwatch.StartNew(); !condition() && sw.ElapsedMilliseconds < 5000; Thread.Sleep(10))
            Application.DoEvents();
        Assert.True(condition());
    }

    private void Refreshed()
    {
        // The refresh is over once Btn_RefreshPrice is enabled again.
        WaitFor(() => Get<Button>("Btn_RefreshPrice").Enabled);
        // btn_Lesenka enabled means the setting passed; otherwise textBox_Info says why.
        Assert.True(Get<Button>("btn_Lesenka").Enabled, Get<TextBox>("textBox_Info").Text);
    }

    private void Open()
    {
        _form = new Frm_SettingJob(null, _setting, null, _bot);
        _form.Show();
        Refreshed();
    }

    [Fact]
    public void ApplyRaisesUpdateSettingWithTheEditedSettingWork()
    {
        Open();
        SettingWork updated = null;
        _form.UpdateSetting += (s, e) => updated = e.SettingWork;
        Get<TextBox>("KolOrder").Text = "7";
        Get<ComboBox>("depositOrderVal").SelectedItem = "BTC";
        // Typed with a comma, as the ru-RU culture set above expects.
        Get<TextBox>("depositOrder").Text = "0,002";
        Get<TextBox>("Primechanie").Text = "ночью";
        Get<Button>("btn_Store").PerformClick();

        // Edited fields come back changed, and the untouched ones keep their values: limitDeposit,
        // strateg, the Symbol made from Val1 and Val2, and the same SVal.
        Assert.Equal(new object[] { 7, "BTC", 0.002m, 1000m, "ночью", "BTCUSDT", (byte)1, _setting.SVal },
                     new object[] { updated.KolOrder, updated.depositOrderVal, updated.depositOrder, updated.limitDeposit, updated.Primechanie, updated.Symbol, updated.strateg, updated.SVal });
        // Storing closes the dialog.
        Assert.True(_form.IsDisposed);
    }

    [Fact]
    public void TheSymbolFilterEditorsChangeIsStoredWithTheBot()
    {
        Open();
        Get<Button>("btn_symbolCfg").PerformClick();
        // The filter editor opens as a window owned by the dialog.
        var editor = _form.OwnedForms.OfType<Frm_SymbolExchange>().Single();
        editor.Controls.Find("LotSize MinQuantity", true).Single().Text = "0,001";
        editor.Controls.Find("MinNotional", true).Single().Text = "20";
        // The editor's only button saves its changes.
        editor.Controls.OfType<Button>().Single().PerformClick();

        var stored = _bot.GetSettingSymbol("BTCUSDT");
        // The two edited fields change; MaxQuantity and TickSize keep the market's values.
        Assert.Equal(new[] { 0.001m, 9000m, 0.01m, 20m },
                     new[] { stored.LotSizeFilter.MinQuantity, stored.LotSizeFilter.MaxQuantity, stored.PriceFilter.TickSize, stored.MinNotionalFilter.MinNotional });
    }
}
