using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Filter of the cut kind lookup.</summary>
    public class LookupCutKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
    }
}
