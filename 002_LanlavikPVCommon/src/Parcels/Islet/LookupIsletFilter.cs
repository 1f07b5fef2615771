using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Islet
{
    /// <summary>Filter of the islets.</summary>
    public class LookupIsletFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        /// <summary>The farms whose islets are loaded.</summary>
        public List<Guid> FarmIds { get; set; }

        /// <summary>The harvest year the islets are loaded for (Guid.Empty: every year).</summary>
        public Guid HarvestYearId { get; set; }

        /// <summary>Whether the islets loaded by id bring every islet of their farms with them.</summary>
        public bool ExtendToAllIsletsSameFarms { get; set; }

        /// <summary>Only the islets holding plots, or holding SIE (the islet lookup skips the others after reading them).</summary>
        public bool UsedPlotOnly { get; set; }

        public bool UsedSIEOnly { get; set; }

        /// <summary>Only the islets with a geometry.</summary>
        public bool OnlyWithGeometry { get; set; }
    }
}
