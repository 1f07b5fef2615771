/*
 * Filters water origin lookups through the base lookup filter keyed by short.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.List.Operation
{
    public class LookupWaterOriginFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<short>
    {
    }
}
