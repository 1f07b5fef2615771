using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.FarmLabor
{
    /// <summary>The filter of the farm labor kind lookup (its provider loads every farm labor kind once: the level and ids tell the queries
    /// apart in its cache).</summary>
    public class LookupFarmLaborKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
    }
}
