// Stands in for Series, DataPoint and their enums of System.Windows.Forms.DataVisualization.Charting
// (Mono's build is an empty shell). Only what MyChart uses; a change of points repaints the owning Chart.
using System.Collections.ObjectModel;
using System.Drawing;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public enum SeriesChartType { Line }

    public enum ChartValueType { Auto, DateTime }

    public class Series
    {
        public Series(string name)
        {
            Name = name;
            Points = new DataPointCollection(this);
        }

        public string Name { get; set; }
        public SeriesChartType ChartType { get; set; }
        public ChartValueType XValueType { get; set; }
        public Color Color { get; set; }
        public int BorderWidth { get; set; } = 1;
        public DataPointCollection Points { get; }
        internal Chart Owner { get; set; }
    }

    public class DataPoint
    {
        public DataPoint(double xValue, double yValue)
        {
            XValue = xValue;
            YValues = new[] { yValue };
        }

        public double XValue { get; set; }
        public double[] YValues { get; set; }
    }

    public class DataPointCollection : Collection<DataPoint>
    {
        private readonly Series _series;
        internal DataPointCollection(Series series) { _series = series; }

        /// <summary>A DateTime x is kept as an OLE Automation date, as the chart's axes count time.</summary>
        public int AddXY(DateTime xValue, double yValue)
        {
            Add(new DataPoint(xValue.ToOADate(), yValue));
            return Count - 1;
        }

        protected override void InsertItem(int index, DataPoint item)
        {
            base.InsertItem(index, item);
            _series.Owner?.Invalidate();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            _series.Owner?.Invalidate();
        }
    }
}
