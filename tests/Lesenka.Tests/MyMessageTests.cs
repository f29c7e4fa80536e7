/*
 * Tests the MyMessage dialog. GetObject and GetInt show it modally and return only once it closes,
 * so each test's Shown handler clicks a button or reads its text. Buttons reads the children of
 * panel_button in their Controls order.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using TypeLib;
using Xunit;

public class MyMessageTests
{
    /// <summary>
    /// Ask has three labels mapped to DialogResult values; timeAutoclose 0 means no countdown.
    /// </summary>
    private static MyMessage Ask(int timeAutoclose) =>
        new MyMessage("Удалить бота?", MyMessage.StatusWarning.Question, null, new[] { "Да", "Нет", "Отмена" },
            new object[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel }, 2, 3, timeAutoclose);

    private static Button[] Buttons(Form f) => f.Controls.Find("panel_button", true)[0].Controls.Cast<Button>().ToArray();

    [Fact]
    public void TheAnswerIsTheValueOfTheButtonPressed()
    {
        var msg = Ask(0);
        msg.Shown += (s, e) => Buttons(msg)[2].PerformClick();
        Assert.Equal(DialogResult.Cancel, msg.GetObject());
        // A Question-status dialog gets this English title.
        Assert.Equal("Attention to the question", msg.Text);
    }

    [Fact]
    public void TheAnswerIsTheCallersOwnValue()
    {
        // Button values can be any objects; here the caller gets back its own string.
        var msg = new MyMessage("Куда?", MyMessage.StatusWarning.Question, null, new[] { "Binance", "HitBTC" }, new object[] { "binance", "hitbtc" }, 1, 0);
        msg.Shown += (s, e) => Buttons(msg)[1].PerformClick();
        Assert.Equal("hitbtc", msg.GetObject());
    }

    [Fact]
    public void WithATimeTheDefaultButtonCountsDownAndAnswers()
    {
        var msg = Ask(1);
        string shown = null;
        msg.Shown += (s, e) => shown = Buttons(msg)[1].Text;
        var watch = Stopwatch.StartNew();
        // After about one second the countdown answers without a click, and GetInt returns 2. The
        // button at index 1 shows the remaining seconds after its label, and the 0.5–5 s range
        // allows for timer slack.
        Assert.Equal(2, msg.GetInt());
        Assert.Equal("Нет 1", shown);
        Assert.InRange(watch.Elapsed.TotalSeconds, 0.5, 5);
    }
}
