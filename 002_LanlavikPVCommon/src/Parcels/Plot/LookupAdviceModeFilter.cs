using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Filter of the advice mode lookup.</summary>
    public class LookupAdviceModeFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
    }
}
