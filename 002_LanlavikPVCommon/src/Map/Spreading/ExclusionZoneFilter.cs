/*
 * Narrows exclusion zones by lists of exclusion cause ids and SpeKindIds, both null until a caller
 * sets them.
 */
using System;
using System.Collections.Generic;
using Lanlavik.IC.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Parcels;

namespace Lanlavik.PV.Common.Map.Spreading
{
    /// <summary>Filter of the exclusion zones.</summary>
    public class ExclusionZoneFilter : FilterBase
    {
        public List<Guid> ExclusionCauseIds { get; set; }

        public List<Guid> SpeKindIds { get; set; }
    }
}
