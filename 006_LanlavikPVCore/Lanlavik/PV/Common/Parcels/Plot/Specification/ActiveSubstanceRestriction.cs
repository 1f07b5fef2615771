using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.Specification
{
    /// <summary>A restriction of active substances a specification sets.</summary>
    public class ActiveSubstanceRestriction
    {
        public Guid Id { get; set; }

        public Guid SpecificationId { get; set; }

        /// <summary>The crop the restriction is on (the active substances are chosen among those used on it).</summary>
        public Guid CropId { get; set; }

        public List<Guid> ActiveSubstanceIds { get; set; }

        public string ActiveSubstanceNames { get; set; }
    }
}
