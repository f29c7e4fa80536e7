// Stands in for ChartArea and Axis of System.Windows.Forms.DataVisualization.Charting (Mono's build is an empty shell).
// Only what MyChart uses: the area's two axes with a fixed Minimum/Maximum, NaN meaning "from the data".
namespace System.Windows.Forms.DataVisualization.Charting
{
    public class ChartArea
    {
        public ChartArea(string name)
        {
            Name = name;
            AxisX = new Axis(this);
            AxisY = new Axis(this);
        }

        public string Name { get; set; }
        public Axis AxisX { get; }
        public Axis AxisY { get; }
        internal Chart Owner { get; set; }
    }

    public class Axis
    {
        private readonly ChartArea _area;
        private double _minimum = double.NaN, _maximum = double.NaN;

        internal Axis(ChartArea area) { _area = area; }

        public double Minimum
        {
            get => _minimum;
            set { _minimum = value; _area.Owner?.Invalidate(); }
        }

        public double Maximum
        {
            get => _maximum;
            set { _maximum = value; _area.Owner?.Invalidate(); }
        }
    }
}
