using Lanlavik.IC.Core.Geometries;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.HarvestYear
{
    public class LookupHarvestYearFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        /// <summary>Whether the client shows the visible harvest years alone (the service loads them all).</summary>
        public bool GetOnlyVisible { get; set; }
    

        /// <summary>One harvest year is left out of the list (HarvestYearIdToDiscard).</summary>
        public bool DiscardOneHarvestYear { get; set; }

        /// <summary>The harvest year left out when DiscardOneHarvestYear is set.</summary>
        public Guid? HarvestYearIdToDiscard { get; set; }

        /// <summary>The harvest years before the current one (CurrentYearId) are left out.</summary>
        public bool DiscardBackHarvestYears { get; set; }

        /// <summary>The year of the current harvest year.</summary>
        public int? CurrentYearId { get; set; }
    }
}
