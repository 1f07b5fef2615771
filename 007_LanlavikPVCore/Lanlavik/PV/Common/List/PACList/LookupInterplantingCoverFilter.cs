/*
 * An int-keyed cover filter tied to one harvest year through a non-nullable Guid.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.PACList
{
    public class LookupInterplantingCoverFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
        public Guid HarvestYearId { get; set; }
    }
}
