using System;

namespace Lanlavik.PV.Common.Map.Config
{
    /// <summary>The chart a legend variable is drawn with on the map (PV.LegendGraph).</summary>
    public class LegendChart
    {
        public Guid LegendId { get; set; }

        public int ChartId { get; set; }
    }
}
