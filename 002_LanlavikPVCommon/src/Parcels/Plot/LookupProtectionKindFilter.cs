using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Filter of the protection kind lookup.</summary>
    public class LookupProtectionKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
    }
}
