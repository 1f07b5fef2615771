/*
 * Filters renewable energy lookups through the base lookup filter keyed by short.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.List.Operation
{
    public class LookupRenewableEnergyFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<short>
    {
    }
}
