using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Filter of the regrowth lookup.</summary>
    public class LookupRegrowthFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
    }
}
