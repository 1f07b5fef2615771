using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>Filter of the fertilisation plots.</summary>
    public class FertiPlotFilter : FilterBase
    {
        public List<Guid> CropIds { get; set; }

        public List<Guid> VarietyIds { get; set; }

        public List<string> CityIds { get; set; }

        public List<Guid> OADFertilizingIds { get; set; }

        public HashSet<Guid> PlotIds { get; set; }

        /// <summary>True when the fertilisation plots are being created (from their plots) rather than loaded.</summary>
        public bool IsFertiPlotCreating { get; set; }

        public FertiPlotInfoLevels FertiPlotInfoLevels { get; set; }

        /// <summary>Which advices the plots are loaded with.</summary>
        public FertiPlotAdviceKind FertiPlotAdviceKind { get; set; }

        /// <summary>1 when the plots of a closed advice are loaded.</summary>
        public short? IsClosedAdvice { get; set; }

        /// <summary>True when no criterion of the business filter is set (no crop, variety, city or advice tool): the
        /// fertilisation plots are then kept by the default filter alone.</summary>
        public bool IsEmpty()
        {
            return (CropIds == null || CropIds.Count == 0)
                && (VarietyIds == null || VarietyIds.Count == 0)
                && (CityIds == null || CityIds.Count == 0)
                && (OADFertilizingIds == null || OADFertilizingIds.Count == 0);
        }
    }
}
