// Stand-in for the SciChart chart package: the range that the chart's axes show.
namespace SciChart.Data.Model
{
    /// <summary>
    /// A range of doubles from Min to Max.
    /// </summary>
    public class DoubleRange
    {
        public DoubleRange(double min, double max)
        {
            Min = min;
            Max = max;
        }

        public double Min { get; set; }
        public double Max { get; set; }
    }
}
