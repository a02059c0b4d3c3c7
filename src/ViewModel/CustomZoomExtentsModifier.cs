using SciChart.Charting.ChartModifiers;
using SciChart.Core.Utility.Mouse;
using System;

namespace DallaVel.ViewModel
{
    public class CustomZoomExtentsModifier : ZoomExtentsModifier
    {
        public static event EventHandler SciChartManualZoom;

        /// <summary>
        /// Raises the shared event and marks the click handled. SciChart's built-in zoom extents
        /// then does not run, and ChartViewModel sets the ranges itself.
        /// </summary>
        public override void OnModifierDoubleClick(ModifierMouseArgs e)
        {
            if (SciChartManualZoom != null)
                SciChartManualZoom(this, EventArgs.Empty);

            //setting handled to true will disable the standard zoom behavior, which in our case is normal scaling behavior combined with zoomextents
            e.Handled = true;
        }
    }
}
