using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Equipment
{
    /// <summary>The filter of the equipment kind lookup (its provider loads every equipment kind once: the level and ids tell the queries
    /// apart in its cache).</summary>
    public class LookupEquipmentKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
    }
}
