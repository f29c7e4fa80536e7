/*
 * Drives MyChart on a shown Form that holds a Chart, a time ComboBox and six labels. Rates come
 * through the Rate delegate, which records the symbol asked and returns _price, or fails when
 * _rateOk is false. The tests check the points each SetChart adds, order lines spanning the X
 * axis, label texts in ru-RU format, the timer refresh, the span choice and a failed rate.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Lesenka.Bot.Chart;
using Xunit;

public class ChartTests : IDisposable
{
    private readonly Form _form = new Form();
    private readonly Chart _chart = new Chart { Dock = DockStyle.Fill };
    private readonly ComboBox _cmbTime = new ComboBox { Dock = DockStyle.Top };
    private readonly Label[] _labels = Enumerable.Range(0, 6).Select(i => new Label()).ToArray();
    private readonly MyChart _myChart;
    /// <summary>
    /// One green line below the 100 start price and two red lines above it; strateg decides which
    /// of them is the ladder and which is the buy-back.
    /// </summary>
    private readonly List<MyChart.MyLine> _orders = new List<MyChart.MyLine>
    {
        new MyChart.MyLine(97m, Color.LimeGreen), new MyChart.MyLine(104m, Color.Red), new MyChart.MyLine(106m, Color.Red)
    };
    private decimal _price = 100m;
    private bool _rateOk = true;
    private string _asked;

    public ChartTests()
    {
        // The program runs in its users' culture (Russian: a decimal comma).
        Thread.CurrentThread.CurrentCulture = new CultureInfo("ru-RU");
        _form.Controls.Add(_chart);
        _form.Controls.Add(_cmbTime);
        _form.Controls.AddRange(_labels);
        _myChart = new MyChart(_chart, _cmbTime, _labels[0], _labels[1], _labels[2], _labels[3], _labels[4], _labels[5]);
        _form.Show();
    }

    public void Dispose() => _form.Dispose();

    private bool Rate(string symbol, out decimal price)
    {
        _asked = symbol;
        price = _price;
        return _rateOk;
    }

    /// <summary>
    /// to defaults to a day ahead, so the span ends now and the price taken now falls inside it.
    /// </summary>
    private void Set(byte strateg = 0, DateTime? to = null) =>
        _myChart.SetChart("ETHBTC", to ?? DateTime.Now.AddDays(1), Rate, _orders, strateg);

    private string[] Texts => _labels.Select(l => l.Text).ToArray();

    /// <summary>
    /// The axis limits are OLE Automation dates; converting them back gives the span that is shown.
    /// </summary>
    private TimeSpan Span => DateTime.FromOADate(_chart.ChartAreas[0].AxisX.Maximum) - DateTime.FromOADate(_chart.ChartAreas[0].AxisX.Minimum);

    [Fact]
    public void TheChartFollowsTheRateAndShowsOrderLinesAndFigures()
    {
        Set();
        _price = 102m;
        Set();

        Assert.Equal("ETHBTC", _asked);
        // Each SetChart with a good rate adds one point: first 100, then 102.
        Assert.Equal(new[] { 100.0, 102.0 }, _chart.Series[0].Points.Select(p => p.YValues[0]));
        var area = _chart.ChartAreas[0];
        Assert.Equal(new[] { (Color.LimeGreen, 97.0), (Color.Red, 104.0), (Color.Red, 106.0) },
            _chart.Series.Skip(1).Select(s => (s.Color, s.Points[0].YValues[0])));
        // Each order line has two points, at the axis minimum and maximum, so it crosses the whole
        // chart.
        Assert.All(_chart.Series.Skip(1), s => Assert.Equal(new[] { area.AxisX.Minimum, area.AxisX.Maximum }, s.Points.Select(p => p.XValue)));
        // Strateg 0 sells its ladder above the price and buys back below it.
        Assert.Equal(new[] { "ETHBTC 102", "Max 102", "Min 100", "+2,00%", "Лесенка 104 (+1,96%)", "Откуп 97 (-4,90%)" }, Texts);

        // With no order change the chart still asks the rate every few seconds.
        _price = 99m;
        var watch = Stopwatch.StartNew();
        // DoEvents lets the form's timer fire on this thread; after 15 s the loop stops and the
        // asserts below fail.
        while (_labels[0].Text != "ETHBTC 99" && watch.Elapsed < TimeSpan.FromSeconds(15))
        {
            Application.DoEvents();
            Thread.Sleep(20);
        }
        Assert.Equal(new[] { "ETHBTC 99", "Max 102", "Min 99", "-1,00%" }, Texts.Take(4));
        // The third point is the 99 taken by the timer.
        Assert.Equal(3, _chart.Series[0].Points.Count);
    }

    [Fact]
    public void AShortLadderBuysBelowThePriceAndBuysBackAbove()
    {
        _price = 102m;
        Set(strateg: 1);
        // With strateg 1 the roles swap: green 97 is the ladder and red 104 the buy-back, with the
        // same percentages.
        Assert.Equal(new[] { "Лесенка 97 (-4,90%)", "Откуп 104 (+1,96%)" }, Texts.Skip(4));
    }

    [Fact]
    public void TheTimeChoiceSetsTheSpanEndingNowOrAtTo()
    {
        Set();
        _cmbTime.SelectedIndex = 0;
        // The first choice is 15 minutes and the last is 24 hours; both end now and keep the
        // single point from Set.
        Assert.Equal(15, Math.Round(Span.TotalMinutes));
        _cmbTime.SelectedIndex = _cmbTime.Items.Count - 1;
        Assert.Equal(24, Math.Round(Span.TotalHours));
        Assert.Single(_chart.Series[0].Points);

        // A span ending an hour ago leaves out the price taken now.
        var to = DateTime.Now.AddHours(-1);
        Set(to: to);
        Assert.Equal(to, DateTime.FromOADate(_chart.ChartAreas[0].AxisX.Maximum), TimeSpan.FromSeconds(1));
        // The only point falls after the span's end, so none is drawn. The price label still shows
        // 100, while Max, Min and change show "-".
        Assert.Empty(_chart.Series[0].Points);
        Assert.Equal(new[] { "ETHBTC 100", "-", "-", "-" }, Texts.Take(4));
    }

    [Fact]
    public void ARateThatCannotBeHadAddsNoPrice()
    {
        _rateOk = false;
        Set();
        Assert.Empty(_chart.Series[0].Points);
        // Four series even with no rate: the price series and the three order lines.
        Assert.Equal(4, _chart.Series.Count);
        Assert.All(Texts, t => Assert.Equal("-", t));
    }
}
