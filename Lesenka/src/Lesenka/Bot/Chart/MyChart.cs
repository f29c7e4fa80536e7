namespace Lesenka.Bot.Chart
{
    // Inside the namespace, so that "Chart" names the control and not the namespace Lesenka.Bot.Chart.
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using System.Windows.Forms.DataVisualization.Charting;

    /// <summary>
    /// The main window's price chart. The pair's price is asked from the bot's rate function at each
    /// SetChart and then every few seconds, kept per symbol for the longest span offered, and drawn
    /// over the span chosen in cmbTime with a horizontal line per open order.
    /// Labels: lblPrice current price, lblMax/lblMin highest/lowest in the span, lblChange change
    /// over the span, lblLadder nearest ladder order (above the price for strateg 0, below
    /// otherwise), lblBuyBack nearest order on the other side (the buyback), each with its distance
    /// from the price in %.
    /// </summary>
    public class MyChart
    {
        /// <summary>The bot's mid price of a pair; false when it could not be had.</summary>
        public delegate bool GetKurs(string symbol, out decimal mediumPrice);

        public class MyLine
        {
            public MyLine(decimal price, Color color)
            {
                Price = price;
                Color = color;
            }

            public decimal Price { get; }
            public Color Color { get; }
        }

        private static readonly (string Text, TimeSpan Span)[] Spans =
        {
            ("15 мин", TimeSpan.FromMinutes(15)),
            ("1 час", TimeSpan.FromHours(1)),
            ("4 часа", TimeSpan.FromHours(4)),
            ("12 часов", TimeSpan.FromHours(12)),
            ("24 часа", TimeSpan.FromDays(1)),
        };

        private readonly Chart _chart;
        private readonly ComboBox _cmbTime;
        private readonly Label[] _labels;
        private readonly Timer _timer = new Timer { Interval = 5000 };
        private readonly Dictionary<string, List<(DateTime Time, decimal Price)>> _history = new Dictionary<string, List<(DateTime, decimal)>>();
        private string _symbol;
        private DateTime _to;
        private GetKurs _kurs;
        private List<MyLine> _lines = new List<MyLine>();
        private byte _strateg;

        public MyChart(Chart chart, ComboBox cmbTime, Label lblPrice, Label lblMax, Label lblMin, Label lblChange, Label lblLadder, Label lblBuyBack)
        {
            _chart = chart;
            _cmbTime = cmbTime;
            _labels = new[] { lblPrice, lblMax, lblMin, lblChange, lblLadder, lblBuyBack };
            _chart.ChartAreas.Add(new ChartArea("Price"));
            _cmbTime.Items.AddRange(Spans.Select(x => (object)x.Text).ToArray());
            _cmbTime.SelectedIndex = 1;
            _cmbTime.SelectedIndexChanged += (s, e) => Draw();
            _timer.Tick += (s, e) =>
            {
                Sample();
                Draw();
            };
            _chart.Disposed += (s, e) => _timer.Dispose();
        }

        public void SetChart(string symbol, DateTime to, GetKurs kurs, List<MyLine> lines, byte strateg)
        {
            _symbol = symbol;
            _to = to;
            _kurs = kurs;
            _lines = lines;
            _strateg = strateg;
            Sample();
            Draw();
            _timer.Start();
        }

        private List<(DateTime Time, decimal Price)> History()
        {
            if (!_history.TryGetValue(_symbol, out var list))
                _history[_symbol] = list = new List<(DateTime, decimal)>();
            return list;
        }

        private void Sample()
        {
            if (!_kurs(_symbol, out var price) || price <= 0) return;
            var list = History();
            var now = DateTime.Now;
            list.Add((now, price));
            list.RemoveAll(x => x.Time < now - Spans[Spans.Length - 1].Span);
        }

        private void Draw()
        {
            if (_symbol == null) return;
            var end = _to < DateTime.Now ? _to : DateTime.Now;
            var start = end - Spans[Math.Max(0, _cmbTime.SelectedIndex)].Span;
            var all = History();
            var shown = all.Where(x => x.Time >= start && x.Time <= end).ToList();

            _chart.Series.Clear();
            _chart.ChartAreas[0].AxisX.Minimum = start.ToOADate();
            _chart.ChartAreas[0].AxisX.Maximum = end.ToOADate();
            var price = new Series(_symbol) { ChartType = SeriesChartType.Line, XValueType = ChartValueType.DateTime, Color = Color.Blue, BorderWidth = 2 };
            foreach (var p in shown)
                price.Points.AddXY(p.Time, (double)p.Price);
            _chart.Series.Add(price);
            foreach (var line in _lines)
            {
                var s = new Series("Order " + line.Price) { ChartType = SeriesChartType.Line, XValueType = ChartValueType.DateTime, Color = line.Color };
                s.Points.AddXY(start, (double)line.Price);
                s.Points.AddXY(end, (double)line.Price);
                _chart.Series.Add(s);
            }

            if (all.Count == 0)
            {
                foreach (var l in _labels) l.Text = "-";
                return;
            }
            decimal now = all[all.Count - 1].Price;
            _labels[0].Text = $"{_symbol} {now.ToStringTrim()}";
            if (shown.Count > 0)
            {
                _labels[1].Text = $"Max {shown.Max(x => x.Price).ToStringTrim()}";
                _labels[2].Text = $"Min {shown.Min(x => x.Price).ToStringTrim()}";
                _labels[3].Text = $"{(shown[shown.Count - 1].Price - shown[0].Price) / shown[0].Price * 100:+0.00;-0.00;0.00}%";
            }
            else
                _labels[1].Text = _labels[2].Text = _labels[3].Text = "-";
            var above = _lines.Where(x => x.Price >= now).OrderBy(x => x.Price).FirstOrDefault();
            var below = _lines.Where(x => x.Price < now).OrderByDescending(x => x.Price).FirstOrDefault();
            _labels[4].Text = Distance("Лесенка", _strateg == 0 ? above : below, now);
            _labels[5].Text = Distance("Откуп", _strateg == 0 ? below : above, now);
        }

        private static string Distance(string name, MyLine line, decimal now) =>
            line == null ? $"{name} -" : $"{name} {line.Price.ToStringTrim()} ({(line.Price - now) / now * 100:+0.00;-0.00;0.00}%)";
    }
}
