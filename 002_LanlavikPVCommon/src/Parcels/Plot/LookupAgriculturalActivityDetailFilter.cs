using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Filter of the agricultural activity detail lookup.</summary>
    public class LookupAgriculturalActivityDetailFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<short>
    {
    }
}
