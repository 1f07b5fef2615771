using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.Spreading
{
    /// <summary>A trafficability area of a plot as the devices synchronise it: its map object, status and causes.</summary>
    public class TrafficabilitySync
    {
        public Guid Id { get; set; }

        public Guid MapObjectId { get; set; }

        public int TrafficabilityByStatus { get; set; }

        public List<ExcludedAreaCause> Causes { get; set; } = new List<ExcludedAreaCause>();
    }
}
