// Stands in for System.Windows.Forms.DataVisualization.Charting.Chart, whose Mono build throws and draws nothing.
// Only what Frm_main.Designer.cs and MyChart use: a control painting its Line series with GDI+ over the first ChartArea.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public class Chart : Control, ISupportInitialize
    {
        public Chart()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            ChartAreas = new ChartAreaCollection(this);
            Series = new SeriesCollection(this);
        }

        public ChartAreaCollection ChartAreas { get; }
        public SeriesCollection Series { get; }

        public void BeginInit() { }
        public void EndInit() { Invalidate(); }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Like the real control, nothing is drawn without a chart area.
            if (ChartAreas.Count == 0) return;
            // Every series is drawn in this first area here, while the library places each series
            // in the area its ChartArea name gives.
            var area = ChartAreas[0];
            var points = Series.SelectMany(s => s.Points).ToList();
            double xMin = Pick(area.AxisX.Minimum, points.Select(p => p.XValue).DefaultIfEmpty(0).Min());
            double xMax = Pick(area.AxisX.Maximum, points.Select(p => p.XValue).DefaultIfEmpty(1).Max());
            double yMin = Pick(area.AxisY.Minimum, points.Select(p => p.YValues[0]).DefaultIfEmpty(0).Min());
            double yMax = Pick(area.AxisY.Maximum, points.Select(p => p.YValues[0]).DefaultIfEmpty(1).Max());
            Widen(ref xMin, ref xMax);
            Widen(ref yMin, ref yMax);
            // A margin above and below the data, so that lines at its edges are not hidden by the axis.
            double margin = (yMax - yMin) * 0.05;
            if (double.IsNaN(area.AxisY.Minimum)) yMin -= margin;
            if (double.IsNaN(area.AxisY.Maximum)) yMax += margin;
            bool dates = Series.Any(s => s.XValueType == ChartValueType.DateTime);

            var g = e.Graphics;
            // Only the two ends of each axis are labelled and no grid is drawn, while the library
            // labels and grids each interval.
            string yLow = Label(yMin, false), yHigh = Label(yMax, false);
            int left = (int)Math.Max(g.MeasureString(yLow, Font).Width, g.MeasureString(yHigh, Font).Width) + 6;
            int bottom = Font.Height + 6;
            var plot = new Rectangle(left, 8, Math.Max(1, Width - left - 12), Math.Max(1, Height - bottom - 8));

            using (var axis = new Pen(ForeColor))
            using (var text = new SolidBrush(ForeColor))
            {
                g.DrawLine(axis, plot.Left, plot.Top, plot.Left, plot.Bottom);
                g.DrawLine(axis, plot.Left, plot.Bottom, plot.Right, plot.Bottom);
                g.DrawString(yHigh, Font, text, 2, plot.Top - Font.Height / 2);
                g.DrawString(yLow, Font, text, 2, plot.Bottom - Font.Height / 2);
                string xLow = Label(xMin, dates), xHigh = Label(xMax, dates);
                g.DrawString(xLow, Font, text, plot.Left, plot.Bottom + 3);
                g.DrawString(xHigh, Font, text, plot.Right - g.MeasureString(xHigh, Font).Width, plot.Bottom + 3);
            }

            g.SetClip(plot);
            // Series of any other chart type are left out here, while the library draws them.
            foreach (var s in Series.Where(s => s.ChartType == SeriesChartType.Line && s.Points.Count > 0))
            {
                var pts = s.Points.Select(p => new PointF(
                    Scale(p.XValue, xMin, xMax, plot.Left, plot.Right),
                    Scale(p.YValues[0], yMin, yMax, plot.Bottom, plot.Top))).ToArray();
                // An unset colour gives blue here, while the library takes it from its palette.
                using (var pen = new Pen(s.Color.IsEmpty ? Color.Blue : s.Color, s.BorderWidth))
                {
                    if (pts.Length == 1)
                        g.FillEllipse(new SolidBrush(pen.Color), pts[0].X - 2, pts[0].Y - 2, 4, 4);
                    else
                        g.DrawLines(pen, pts);
                }
            }
            g.ResetClip();
        }

        private static double Pick(double set, double auto) => double.IsNaN(set) ? auto : set;

        private static void Widen(ref double min, ref double max)
        {
            if (max > min) return;
            double pad = min == 0 ? 1 : Math.Abs(min) * 0.01;
            min -= pad;
            max += pad;
        }

        private static float Scale(double v, double min, double max, int from, int to) =>
            (float)Math.Max(-1e6, Math.Min(1e6, from + (v - min) / (max - min) * (to - from)));

        private static string Label(double v, bool date) =>
            date ? DateTime.FromOADate(v).ToString("dd.MM HH:mm") : v.ToString("G8");
    }

    /// <summary>
    /// This collection has no lookup by name, while the library's ChartAreas offers
    /// ChartAreas["name"].
    /// </summary>
    public class ChartAreaCollection : Collection<ChartArea>
    {
        private readonly Chart _owner;
        internal ChartAreaCollection(Chart owner) { _owner = owner; }

        protected override void InsertItem(int index, ChartArea item)
        {
            item.Owner = _owner;
            base.InsertItem(index, item);
            _owner.Invalidate();
        }
    }

    public class SeriesCollection : Collection<Series>
    {
        private readonly Chart _owner;
        internal SeriesCollection(Chart owner) { _owner = owner; }

        protected override void InsertItem(int index, Series item)
        {
            item.Owner = _owner;
            base.InsertItem(index, item);
            _owner.Invalidate();
        }

        protected override void ClearItems()
        {
            foreach (var s in this) s.Owner = null;
            base.ClearItems();
            _owner.Invalidate();
        }
    }
}
