using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.Spreading
{
    /// <summary>
    /// A trafficability area of a plot (PV.Trafficability), drawn by a map object: a plot has one area by trafficability
    /// status, with the causes (the objects nearby and their distances) that give it.
    /// </summary>
    public class Trafficability
    {
        /// <summary>The table of the trafficability areas.</summary>
        public const string EntityName = "PV.Trafficability";

        public Guid Id { get; set; }

        public Guid PlotId { get; set; }

        public Guid MapObjectId { get; set; }

        /// <summary>The trafficability status the area stands for.</summary>
        public int TrafficabilityByStatus { get; set; }

        public List<ExcludedAreaCause> Causes { get; set; } = new List<ExcludedAreaCause>();
    }
}
