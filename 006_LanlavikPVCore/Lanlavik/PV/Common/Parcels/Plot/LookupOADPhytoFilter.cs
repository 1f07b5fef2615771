using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Filter of the crop-protection advice tool lookup.</summary>
    public class LookupOADPhytoFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {

        /// <summary>Only the OAD phyto kinds visible in the settings.</summary>
        public bool OnlyVisible { get; set; }

        /// <summary>Only the kinds of this category (None: every category).</summary>
        public OADPhytoCategory OADPhytoCategory { get; set; }

        /// <summary>The farm whose OAD pages the lookup's links open.</summary>
        public Guid FarmId { get; set; }
    }
}
