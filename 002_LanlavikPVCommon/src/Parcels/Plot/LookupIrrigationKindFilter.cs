using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Filter of the irrigation kind lookup.</summary>
    public class LookupIrrigationKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
    }
}
