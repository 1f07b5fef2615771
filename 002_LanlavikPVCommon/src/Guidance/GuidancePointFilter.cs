using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Guidance
{
    /// <summary>Filter of the guidance points.</summary>
    public class GuidancePointFilter : FilterBase
    {
        /// <summary>Guidances whose points are kept (null: all).</summary>
        public List<Guid> GuidanceIds { get; set; }
    }
}
