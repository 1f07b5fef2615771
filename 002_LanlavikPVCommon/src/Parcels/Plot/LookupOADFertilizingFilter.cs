using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Filter of the fertilizing advice tool lookup.</summary>
    public class LookupOADFertilizingFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {

        /// <summary>Only the OAD used by the plots (or by the fertilized plots) of the farms in the harvest year.</summary>
        public bool IsUsedInPlotOnly { get; set; }

        public bool IsUsedInFertiPlotOnly { get; set; }

        /// <summary>The farms of those plots; none: the plots of no farm.</summary>
        public List<Guid> FarmIds { get; set; } = new List<Guid>();

        public Guid HarvestYearId { get; set; }
    }
}
