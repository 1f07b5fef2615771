using Lanlavik.PV.Common.Parcels.Plot;
using System;
using Lanlavik.PV.Common.Settings;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.HarvestYear
{
    public class AvailableLookupHarvestYearFilter
    {
        public object HarvestYearUsage { get; set; }

        public List<Guid> FarmIds { get; set; }

        public Guid CurrentHarvestYearId { get; set; }

        public bool ShowOnlyLastHarvestYear { get; set; }

        public object LoadingLevel { get; set; }

        public bool RespectThreshold { get; set; }

        public DefaultFilterSettings DefaultFilterSettings { get; set; }

        public PlotFilterSettings PlotFilterSettings { get; set; }

        public string InseeCode { get; set; }
    }
}
