using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Filter of the sensitive area kind lookup.</summary>
    public class LookupSensitiveAreaKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
    }
}
