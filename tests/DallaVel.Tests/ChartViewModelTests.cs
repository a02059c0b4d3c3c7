/*
 * Checks how ChartViewModel turns device ticks and pressure readings into plotted points, axis
 * ranges and display strings, how ResetDataPlot restores the empty defaults, and how a
 * double-click on CustomZoomExtentsModifier fits the axes to the data.
 */
using DallaVel.ViewModel;
using SciChart.Core.Utility.Mouse;
using Xunit;

namespace DallaVel.Tests
{
    public class ChartViewModelTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test starts with an empty chart.
        /// </summary>
        private readonly ChartViewModel chart = new ChartViewModel();

        /// <summary>
        /// Every range starts at zero. The max is compared to six decimal places, so a sum such as
        /// 17.04 + 10 passes despite rounding.
        /// </summary>
        private void AssertRange(double max, SciChart.Data.Model.DoubleRange range)
        {
            Assert.Equal(0.0, range.Min);
            Assert.Equal(max, range.Max, 6);
        }

        [Fact]
        public void PlottingMeasuresTimeFromTheFirstTickAndGrowsTheAxes()
        {
            // X is seconds since the first tick: (7500 - 5000) / 1000 = 2.5. The IOP text keeps
            // one decimal, so 17.04 shows as 17.0.
            chart.PlotDataPoints(5000, 12.0);
            chart.PlotDataPoints(7500, 17.04);

            Assert.Equal(new[] { 0.0, 2.5 }, chart.ChartData.XValues);
            Assert.Equal(new[] { 12.0, 17.04 }, chart.ChartData.YValues);
            Assert.Equal("2.5", chart.LatestTimeUnit);
            Assert.Equal("17.0", chart.LatestIopValue);
            AssertRange(10.0, chart.XAxis_VisibleRange);
            AssertRange(27.04, chart.YAxis_VisibleRange);

            // The lower reading leaves the Y range at 27.04 instead of shrinking it, while the
            // point at 20 s widens X to 23.
            chart.PlotDataPoints(25000, 16.0);
            AssertRange(23.0, chart.XAxis_VisibleRange);
            AssertRange(27.04, chart.YAxis_VisibleRange);
        }

        [Fact]
        public void ResetEmptiesThePlotAndRestartsTheTime()
        {
            chart.PlotDataPoints(5000, 12.0);
            chart.PlotDataPoints(9000, 30.0);

            chart.ResetDataPlot();

            Assert.False(chart.ChartDataExists());
            Assert.Equal(string.Empty, chart.LatestTimeUnit);
            AssertRange(10.0, chart.XAxis_VisibleRange);
            AssertRange(20.0, chart.YAxis_VisibleRange);

            // After a reset the next tick, 20000, becomes time zero again.
            chart.PlotDataPoints(20000, 12.0);
            Assert.Equal(new[] { 0.0 }, chart.ChartData.XValues);
        }

        [Fact]
        public void DoubleClickZoomsToTheDataExtents()
        {
            var args = new ModifierMouseArgs();
            chart.PlotDataPoints(0, 12.0);
            chart.PlotDataPoints(25000, 23.0);

            // The modifier gets no reference to chart, yet the assertions expect chart's ranges to
            // change.
            new CustomZoomExtentsModifier().OnModifierDoubleClick(args);

            Assert.True(args.Handled);
            AssertRange(29.0, chart.XAxis_VisibleRange);
            AssertRange(30.0, chart.YAxis_VisibleRange);

            chart.ResetDataPlot();
            chart.XAxis_VisibleRange = null;
            new CustomZoomExtentsModifier().OnModifierDoubleClick(new ModifierMouseArgs());
            AssertRange(10.0, chart.XAxis_VisibleRange);
            AssertRange(20.0, chart.YAxis_VisibleRange);
        }
    }
}
