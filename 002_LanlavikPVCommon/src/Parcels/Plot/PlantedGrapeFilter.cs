using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Filter of the planted grapes, on themselves and on their plots.</summary>
    public class PlantedGrapeFilter : FilterBase
    {
        public HashSet<Guid> PlotIds { get; set; }

        public AreaFilter PlotArea { get; set; }

        public List<Guid> PlotIsletIds { get; set; }

        public List<string> PlotCityIds { get; set; }

        public DateTime? PlotDate { get; set; }

        public List<Guid> PlotCropIds { get; set; }

        public List<Guid> PlotPACCropIds { get; set; }

        public List<Guid> PlotVarietyIds { get; set; }

        public List<Guid> PlotOADFertilizingIds { get; set; }

        public List<Guid> PlotSpecificationIds { get; set; }

        public List<Guid> PlotSupportIds { get; set; }

        public PlantedGrapeInfoLevels PlantedGrapeInfoLevels { get; set; }
    }
}
