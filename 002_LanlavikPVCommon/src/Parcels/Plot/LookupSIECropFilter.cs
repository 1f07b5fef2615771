using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Filter of the SIE crop lookup.</summary>
    public class LookupSIECropFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        /// <summary>The year of the harvest year: the crops valid that year are listed.</summary>
        public int HarvestYear { get; set; }

        /// <summary>The crop left out of the list (the one already chosen).</summary>
        public Guid ExcludedSIECropId { get; set; }

        /// <summary>Whether the crops that cannot be mixed are listed too.</summary>
        public bool DisplayUnmixableSIECrop { get; set; }
    }
}
