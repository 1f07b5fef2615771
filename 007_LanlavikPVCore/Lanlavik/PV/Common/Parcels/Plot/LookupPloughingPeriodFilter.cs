/*
 * Int-keyed lookup filter that adds a harvest year Guid, which is Guid.Empty when unset.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    public class LookupPloughingPeriodFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
        public Guid HarvestYearId { get; set; }
    }
}
