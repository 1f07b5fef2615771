using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Target
{
    /// <summary>The filter of the target kind lookup (its provider loads every kind: the level and ids only tell the kinds
    /// kept apart in its cache).</summary>
    public class LookupTargetKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
    }
}
