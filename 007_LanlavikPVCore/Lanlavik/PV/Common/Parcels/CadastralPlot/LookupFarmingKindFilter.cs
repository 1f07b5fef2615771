using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.CadastralPlot
{
    /// <summary>Filter of the farming kinds lookup, keyed by the farming kind (the cadastral plot filter asks for those of its
    /// kinds, of the farms and harvest year of the user's default filter, used by cadastral plots).</summary>
    public class LookupFarmingKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<FarmingKind>
    {
        /// <summary>The farms whose cadastral plots the kinds are looked for on.</summary>
        public List<Guid> FarmIds { get; set; }

        /// <summary>The harvest year the cadastral plots are looked for in.</summary>
        public Guid HarvestYearId { get; set; }

        /// <summary>Only the kinds some cadastral plot of those farms is of.</summary>
        public bool UsedInCadastralPlotOnly { get; set; }
    }
}
