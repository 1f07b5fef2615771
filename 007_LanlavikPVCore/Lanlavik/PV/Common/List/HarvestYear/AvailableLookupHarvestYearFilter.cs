/*
 * A filter for available harvest years, built on the non-generic LookupFilterBase. It carries the
 * HarvestYearUsage, the farm ids, the current harvest year and a last-year-only flag; FarmIds
 * stays null until it is assigned.
 */
using Lanlavik.PV.Common.Parcels.Plot;
using System;
using Lanlavik.PV.Common.Settings;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.HarvestYear
{
    public class AvailableLookupHarvestYearFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase
    {
        public HarvestYearUsage HarvestYearUsage { get; set; }

        public List<Guid> FarmIds { get; set; }

        public Guid CurrentHarvestYearId { get; set; }

        public bool ShowOnlyLastHarvestYear { get; set; }

    }
}
