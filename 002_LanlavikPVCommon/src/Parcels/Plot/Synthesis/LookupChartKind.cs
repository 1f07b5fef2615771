using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.Synthesis
{
    /// <summary>A kind of chart of the plot synthesis.</summary>
    public class LookupChartKind
    {
        public ChartKind Id { get; set; }

        public string Name { get; set; }
    }
}
