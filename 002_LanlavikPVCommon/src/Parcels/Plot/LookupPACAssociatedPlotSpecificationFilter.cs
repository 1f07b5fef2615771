using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Filter of the associated plot PAC specification lookup.</summary>
    public class LookupPACAssociatedPlotSpecificationFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        /// <summary>The plots left out of the list.</summary>
        public HashSet<Guid> ExcludedPlotIds { get; set; }

        /// <summary>The islet whose plots are listed, when set.</summary>
        public Guid? IsletId { get; set; }
    }
}
