/*
 * Backs a live pressure-over-time chart: one XY series plus the visible X and Y ranges and two
 * text labels for the latest point. PlotDataPoints appends incoming samples and makes the axes
 * follow the data. ResetDataPlot returns everything to fixed default ranges. ToggleChart swaps in
 * a stored series with ranges from its DataLimits. A double-click on a chart with
 * CustomZoomExtentsModifier triggers Command_ZoomExtents, which fits the axes to the current
 * series.
 */
using GalaSoft.MvvmLight;
using DallaVel.Model;
using SciChart.Charting;
using SciChart.Charting.Model.DataSeries;
using SciChart.Data.Model;
using System;

namespace DallaVel.ViewModel
{
    public class ChartViewModel : ViewModelBase
    {
        /// <summary>
        /// Default visible lengths used when the chart is empty or reset. DEFAULT_XAXIS_LEN also
        /// serves as the Y headroom in Calculate_YAxisRange and as the Y snapping step in
        /// Command_ZoomExtents.
        /// </summary>
        private const double DEFAULT_XAXIS_LEN = 10.00;
        private const double DEFAULT_YAXIS_LEN = 20.00;

        public ChartViewModel()
        {
            ChartData = new XyDataSeries<double, double> { SeriesName = "IOP (mmHg)" };
            // The event is static, so this handler runs for a double-click on any chart that uses
            // CustomZoomExtentsModifier, whichever instance is showing it.
            CustomZoomExtentsModifier.SciChartManualZoom += Command_ZoomExtents;
        }

        // ChartData
        private IDataSeries<double, double> _ChartData;
        public IDataSeries<double, double> ChartData
        {
            get { return _ChartData; }
            set { Set(ref _ChartData, value); }
        }

        // Chart Parameter 1 - containing parameters of the last data collected, if available
        private string latestTimeUnit = "0";
        public string LatestTimeUnit
        {
            get { return latestTimeUnit; }
            set { Set(ref latestTimeUnit, value); }
        }

        private string latestIopValue = string.Empty;
        public string LatestIopValue
        {
            get { return latestIopValue; }
            set { Set(ref latestIopValue, value); }
        }

        // XAxis_VisibleRange
        private DoubleRange _XAxis_VisibleRange;
        public DoubleRange XAxis_VisibleRange
        {
            get { return _XAxis_VisibleRange; }
            set { Set(ref _XAxis_VisibleRange, value); }
        }

        // YAxis_VisibleRange
        private DoubleRange _YAxis_VisibleRange;
        public DoubleRange YAxis_VisibleRange
        {
            get { return _YAxis_VisibleRange; }
            set { Set(ref _YAxis_VisibleRange, value); }
        }

        /// <summary>
        /// The value -1 marks that no point has been plotted yet. The first PlotDataPoints call
        /// stores its tick here, so that point lands at x = 0.
        /// </summary>
        private int baseTime = -1;  // base time from which all ticks are measured to
                                    // allow for time reporting of the different reports

        private void Calculate_XAxisRange(bool toggleSide = false, double xMax = double.NaN)
        {
            // Padding is 15% of the current series' XMax, even when toggleSide supplies its own
            // maximum. Example without toggle: XMax 9 gives padding 1.35; since 9 > 8.65 the range
            // is 0 to 10.35. XMax 8 gives padding 1.2; 8 is not above 8.8, so the range stays 0 to
            // 10.
            double xMaxVal = (double)ChartData.XMax, xPadding = 0.15 * xMaxVal;

            if (toggleSide)
            {
                xMaxVal = xMax;
                XAxis_VisibleRange = new DoubleRange(0.0, xMaxVal + xPadding);
            }
            else
            {
                if (xMaxVal > DEFAULT_XAXIS_LEN - xPadding)
                {
                    XAxis_VisibleRange = new DoubleRange(0.0, xMaxVal + xPadding);
                }
                else
                {
                    XAxis_VisibleRange = new DoubleRange(0.0, DEFAULT_XAXIS_LEN);
                }
            }
        }

        /// <summary>
        /// The top of the range is the maximum plus a fixed 10, with no percentage. For example,
        /// YMax 18 gives a range of 0 to 28. With toggleSide the supplied yMax replaces the series
        /// maximum.
        /// </summary>
        public void Calculate_YAxisRange(bool toggleSide = false, double yMax = double.NaN)
        {
            var yMaxValue = (double)ChartData.YMax;

            if (toggleSide)
            {
                yMaxValue = yMax;
            }
            YAxis_VisibleRange = new DoubleRange(0.0, yMaxValue + DEFAULT_XAXIS_LEN);
        }

        public bool ChartDataExists()
        {
            if (ChartData != null && ChartData.Count > 0)
            {
                return true;
            }
            return false;
        }

        private void Command_ZoomExtents(object sender, EventArgs e)
        {
            // An empty series has no usable maxima, so the default 10 by 20 window is shown
            // instead.
            if (ChartData.Count == 0)
            {
                XAxis_VisibleRange = new DoubleRange(0.0, DEFAULT_XAXIS_LEN);
                YAxis_VisibleRange = new DoubleRange(0.0, DEFAULT_YAXIS_LEN);
            }
            else
            {
                var xMax = (double)ChartData.XMax;
                var xPadding = 0.16 * xMax;
                XAxis_VisibleRange = new DoubleRange(0.0, xMax + xPadding);
                var yMax = (double)ChartData.YMax;
                // Example: yMax 23 gives 23 + (10 - 3) = 30. An exact multiple still moves up a
                // full step, so 30 becomes 40.
                yMax = yMax + (DEFAULT_XAXIS_LEN - yMax % DEFAULT_XAXIS_LEN);   // snap to next multiple of the axis length
                YAxis_VisibleRange = new DoubleRange(0.0, yMax);
            }
        }

        public void PlotDataPoints(int ticks, double iop)
        {
            // Example: the first call with ticks 2000 sets the base, so x = 0. A later call with
            // ticks 5000 plots at x = (5000 - 2000) / 1000 = 3.0.
            if (baseTime == -1) baseTime = ticks;

            // Suspending updates batches the append and the range changes into one chart refresh
            // when the using block ends.
            using (_ChartData.SuspendUpdates())
            {
                try
                {
                    ChartData.Append((ticks - baseTime) / 1000.0, new double[] { iop });
                }
                catch (Exception e)
                {
                    DataLogger.WriteLine("ChartViewModel::PlotDataPoints(), ticks = " + ticks + ", iop = " + iop.ToString("F3") + ", basetime = " + baseTime + ", Exception: " + e.Message, true);
                }

                Calculate_XAxisRange();
                Calculate_YAxisRange();
                LatestTimeUnit = ((ticks - baseTime) / 1000.0).ToString();
                LatestIopValue = iop.ToString("F1");
            }
        }

        public void ResetDataPlot()
        {
            ChartData.Clear();
            baseTime = -1;

            XAxis_VisibleRange = new DoubleRange(0.0, DEFAULT_XAXIS_LEN);
            YAxis_VisibleRange = new DoubleRange(0.0, DEFAULT_YAXIS_LEN);

            LatestIopValue = string.Empty;
            LatestTimeUnit = string.Empty;
        }

        /// <summary>
        /// The stored series replaces the current one first, so the XMax-based padding in
        /// Calculate_XAxisRange comes from the new series. If the final elapsed time is NaN, the
        /// method returns before checking the IOP. In that case, as in the IOP NaN case, both
        /// labels keep their previous text.
        /// </summary>
        public void ToggleChart(IDataSeries<double, double> chartData, DataLimits dataLimits)
        {
            ChartData = chartData;
            Calculate_XAxisRange(true, dataLimits.MaxElapsedTimeValue);
            Calculate_YAxisRange(true, dataLimits.MaxIOPValue);
            if (Double.IsNaN(dataLimits.FinalElapsedTimeValue))
            {
                DataLogger.WriteLine("ChartViewModel::ToggleChart(), cannot determine last x value for chart.", true);
                return;
            }

            if (Double.IsNaN(dataLimits.FinalIOPValue))
            {
                DataLogger.WriteLine("ChartViewModel::ToggleChart(), cannot determine last y value for chart.", true);
                return;
            }
            LatestTimeUnit = dataLimits.FinalElapsedTimeValue.ToString();
            LatestIopValue = dataLimits.FinalIOPValue.ToString("F1");
        }
    }
}
