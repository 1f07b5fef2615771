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

        /// <summary>The filter of the planted grapes of the plots a plot filter keeps: its default settings, levels and
        /// synchronisation filter, and its plot criteria as criteria on the grapes' plots (the plot date is the filter
        /// date of its settings).</summary>
        public static PlantedGrapeFilter CreateFrom(PlotFilter plotFilter)
        {
            PlantedGrapeFilter filter = plotFilter.CopyFilterBase(new PlantedGrapeFilter());
            filter.PlotIds = plotFilter.Ids == null ? null : new HashSet<Guid>(plotFilter.Ids);
            filter.PlotArea = plotFilter.Area;
            filter.PlotIsletIds = plotFilter.IsletIds;
            filter.PlotCityIds = plotFilter.CityIds;
            filter.PlotDate = plotFilter.PlotFilterSettings?.FilterDate;
            filter.PlotCropIds = plotFilter.CropIds;
            filter.PlotPACCropIds = plotFilter.PACCropIds;
            filter.PlotVarietyIds = plotFilter.VarietyIds;
            filter.PlotOADFertilizingIds = plotFilter.OADFertilizingIds;
            filter.PlotSpecificationIds = plotFilter.SpecificationIds;
            filter.PlotSupportIds = plotFilter.SupportIds;
            return filter;
        }
    }
}
