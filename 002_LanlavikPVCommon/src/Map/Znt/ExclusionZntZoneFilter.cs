using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Map.Znt
{
    /// <summary>Filter of the ZNT exclusion zones.</summary>
    public class ExclusionZntZoneFilter : FilterBase
    {
        public List<Guid> ExclusionCauseIds { get; set; }
    }
}
