// Stand-in for the SciChart chart package: the chart's view classes that the main window uses. They
// hold the values that the window binds and draw nothing; a double-click on the surface is handed to
// its modifier.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Utility.Mouse;

namespace SciChart.Charting.Visuals
{
    /// <summary>
    /// The chart's surface: one line series, an X and a Y axis, and a modifier.
    /// </summary>
    public class SciChartSurface : Border
    {
        public static readonly DependencyProperty RenderableSeriesProperty = DependencyProperty.Register(
            "RenderableSeries", typeof(FastLineRenderableSeries), typeof(SciChartSurface));

        public static readonly DependencyProperty XAxisProperty = DependencyProperty.Register(
            "XAxis", typeof(NumericAxis), typeof(SciChartSurface));

        public static readonly DependencyProperty YAxisProperty = DependencyProperty.Register(
            "YAxis", typeof(NumericAxis), typeof(SciChartSurface));

        public static readonly DependencyProperty ChartModifierProperty = DependencyProperty.Register(
            "ChartModifier", typeof(ZoomExtentsModifier), typeof(SciChartSurface));

        public SciChartSurface()
        {
            // A background makes the whole surface take mouse clicks.
            Background = Brushes.White;
        }

        public FastLineRenderableSeries RenderableSeries
        {
            get { return (FastLineRenderableSeries)GetValue(RenderableSeriesProperty); }
            set { SetValue(RenderableSeriesProperty, value); }
        }

        public NumericAxis XAxis
        {
            get { return (NumericAxis)GetValue(XAxisProperty); }
            set { SetValue(XAxisProperty, value); }
        }

        public NumericAxis YAxis
        {
            get { return (NumericAxis)GetValue(YAxisProperty); }
            set { SetValue(YAxisProperty, value); }
        }

        public ZoomExtentsModifier ChartModifier
        {
            get { return (ZoomExtentsModifier)GetValue(ChartModifierProperty); }
            set { SetValue(ChartModifierProperty, value); }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            if (e.ClickCount == 2 && ChartModifier != null)
            {
                var args = new ModifierMouseArgs();
                ChartModifier.OnModifierDoubleClick(args);
                e.Handled = args.Handled;
            }
        }
    }
}

namespace SciChart.Charting.Visuals.Axes
{
    /// <summary>
    /// A numeric axis showing VisibleRange. A Freezable, so that its bindings reach the surface's
    /// DataContext.
    /// </summary>
    public class NumericAxis : Freezable
    {
        public static readonly DependencyProperty VisibleRangeProperty = DependencyProperty.Register(
            "VisibleRange", typeof(object), typeof(NumericAxis));

        public object VisibleRange
        {
            get { return GetValue(VisibleRangeProperty); }
            set { SetValue(VisibleRangeProperty, value); }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new NumericAxis();
        }
    }
}

namespace SciChart.Charting.Visuals.RenderableSeries
{
    /// <summary>
    /// A line through the points of DataSeries. A Freezable, so that its bindings reach the
    /// surface's DataContext.
    /// </summary>
    public class FastLineRenderableSeries : Freezable
    {
        public static readonly DependencyProperty DataSeriesProperty = DependencyProperty.Register(
            "DataSeries", typeof(object), typeof(FastLineRenderableSeries));

        public object DataSeries
        {
            get { return GetValue(DataSeriesProperty); }
            set { SetValue(DataSeriesProperty, value); }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new FastLineRenderableSeries();
        }
    }
}
