using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.List.Crop;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Filter of the PAC specification lookup.</summary>
    public class LookupPACSpecificationFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        /// <summary>The category of the PAC crop the specifications are offered for.</summary>
        public PACSpecificationCategory PACSpecificationCategory { get; set; }

        /// <summary>The kind of the PAC crop the specifications are offered for.</summary>
        public Guid? PACSpecificationKindId { get; set; }

        /// <summary>The harvest year the specifications must be valid in (null: only those still valid).</summary>
        public int? HarvestYear { get; set; }
    }
}
