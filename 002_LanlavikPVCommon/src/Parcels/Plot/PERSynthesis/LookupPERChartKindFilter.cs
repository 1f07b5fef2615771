using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.PERSynthesis
{
    /// <summary>Filter of the PER chart kind lookup.</summary>
    public class LookupPERChartKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<PERChartKind>
    {
    }
}
