using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Filter of the orchard planting date lookup.</summary>
    public class LookupOrchardPlantingDateFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<short>
    {
        /// <summary>The harvest year the list is loaded for.</summary>
        public Guid HarvestYearId { get; set; }
    }
}
