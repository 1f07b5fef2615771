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
    }
}
