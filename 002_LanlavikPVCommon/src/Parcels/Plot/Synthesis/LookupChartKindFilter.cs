using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.Synthesis
{
    /// <summary>Filter of the chart kind lookup.</summary>
    public class LookupChartKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<ChartKind>
    {
    }
}
