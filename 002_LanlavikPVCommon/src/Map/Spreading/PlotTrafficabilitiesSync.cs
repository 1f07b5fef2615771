using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.Spreading
{
    /// <summary>The trafficability areas of one plot, the unit the devices synchronise them by.</summary>
    public class PlotTrafficabilitiesSync
    {
        public Guid PlotId { get; set; }

        public List<TrafficabilitySync> Areas { get; set; } = new List<TrafficabilitySync>();
    }
}
