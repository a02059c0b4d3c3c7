// Stand-in for the SciChart chart package: the zoom extents modifier that the program derives from,
// and the mouse arguments it is handed.
using SciChart.Core.Utility.Mouse;

namespace SciChart.Charting.ChartModifiers
{
    /// <summary>
    /// A chart modifier that the chart surface calls on a double-click. This stand-in has no zoom of
    /// its own: derived classes decide what a double-click does.
    /// </summary>
    public class ZoomExtentsModifier
    {
        public virtual void OnModifierDoubleClick(ModifierMouseArgs e)
        {
        }
    }
}

namespace SciChart.Core.Utility.Mouse
{
    /// <summary>
    /// A mouse event handed to a chart modifier. Handled tells the chart that the modifier has dealt
    /// with it.
    /// </summary>
    public class ModifierMouseArgs
    {
        public bool Handled { get; set; }
    }
}
