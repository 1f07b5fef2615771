using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Filter of the specific area kind lookup.</summary>
    public class LookupSpecificAreaKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
    }
}
