using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Filter of the grassing kind lookup.</summary>
    public class LookupGrassingKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
    }
}
