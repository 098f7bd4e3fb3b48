/*
 * Chart input for LinePlot: axis labels, integer Y limits, and parallel arrays where XValues[i]
 * pairs with YValues[i].
 */
using System;

namespace RadarTypeLiquidLevelGauge.Views.Controls
{
    /// <summary>
    /// グラフに描く値とその軸
    /// </summary>
    public class PlotData
    {
        public string XLabel { get; set; }

        public string YLabel { get; set; }

        public int MinimumY { get; set; }

        public int MaximumY { get; set; }

        public DateTime[] XValues { get; set; }

        public int[] YValues { get; set; }
    }
}
