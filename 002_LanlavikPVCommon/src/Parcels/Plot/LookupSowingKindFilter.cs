using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Filter of the sowing kind lookup.</summary>
    public class LookupSowingKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
    }
}
