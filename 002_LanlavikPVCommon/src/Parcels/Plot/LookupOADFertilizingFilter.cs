using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Filter of the fertilizing advice tool lookup.</summary>
    public class LookupOADFertilizingFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
    }
}
