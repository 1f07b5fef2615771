using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.ZDH
{
    /// <summary>Filter of the ZDH density lookup.</summary>
    public class LookupZDHDensityFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
    }
}
