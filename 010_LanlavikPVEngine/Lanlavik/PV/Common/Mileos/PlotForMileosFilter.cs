using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Mileos
{
    /// <summary>The plots of a harvest year to send to the Mileos service, chosen by plot, farm or farm group.</summary>
    public class PlotForMileosFilter
    {
        public Guid HarvestYearId { get; set; }

        public HashSet<Guid> PlotIds { get; set; }

        public HashSet<Guid> FarmIds { get; set; }

        public List<Guid> FarmGroupIds { get; set; }
    }
}
