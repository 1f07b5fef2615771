using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Filter of the plot kind lookup.</summary>
    public class LookupPVPlotKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
        /// <summary>The plot kinds the lookup offers (the plot screen's initializer sets them).</summary>
        public PVPlotKinds PVPlotKinds { get; set; }
    }
}
