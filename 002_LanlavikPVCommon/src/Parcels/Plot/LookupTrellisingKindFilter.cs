using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Filter of the trellising kind lookup.</summary>
    public class LookupTrellisingKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
    }
}
