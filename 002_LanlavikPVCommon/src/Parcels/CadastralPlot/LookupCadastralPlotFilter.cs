using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.CadastralPlot
{
    /// <summary>Filter of the cadastral plots.</summary>
    public class LookupCadastralPlotFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {

        /// <summary>The farm groups whose cadastral plots are loaded (levels All and Filter).</summary>
        public List<Guid> FarmGroupIds { get; set; }

        /// <summary>The harvest year whose cadastral plots are loaded (levels All and Filter).</summary>
        public Guid HarvestYearId { get; set; }

        /// <summary>Only the cadastral plots with a map object.</summary>
        public bool OnlyWithGeometry { get; set; }

        /// <summary>The cadastral plots already affected elsewhere, left out of the lookup unless selected (null: none left out).</summary>
        public List<Guid> AffectedIds { get; set; }
    }
}
