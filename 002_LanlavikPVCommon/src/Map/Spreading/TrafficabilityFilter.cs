using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Map.Spreading
{
    /// <summary>Filter of the trafficability areas.</summary>
    public class TrafficabilityFilter : FilterBase
    {
        /// <summary>The plots whose areas to take.</summary>
        public HashSet<Guid> PlotIds { get; set; }
    }
}
