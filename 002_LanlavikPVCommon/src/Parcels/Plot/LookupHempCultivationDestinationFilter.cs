using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Filter of the hemp cultivation destination lookup.</summary>
    public class LookupHempCultivationDestinationFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<short>
    {
        /// <summary>The harvest year the list is loaded for.</summary>
        public Guid HarvestYearId { get; set; }
    }
}
