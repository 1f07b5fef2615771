using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third
{
    /// <summary>The filter of the third kind lookup (its provider loads every third kind once: the level and ids tell the queries
    /// apart in its cache).</summary>
    public class LookupThirdKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
    }
}
