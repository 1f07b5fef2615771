using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Guidance
{
    /// <summary>Filter of the guidances.</summary>
    public class GuidanceFilter : FilterBase
    {
        /// <summary>Action supports whose guidances are kept.</summary>
        public List<Guid> ActionSupportIds { get; set; }

        /// <summary>The map objects of the free guidances are loaded with those of the guidances.</summary>
        public bool LoadGuidanceAndFreeGuidanceMapObjects { get; set; }

        /// <summary>Whether the guidances on a reference line or the free ones are loaded.</summary>
        public GuidanceKind GuidanceKind { get; set; }
    }
}
