/*
 * Holds the seven granulometric fractions of one soil analysis, each a nullable decimal with its
 * own unit Id. The unit Id is a non-nullable Guid, so it is set even when its fraction is null.
 */
using System;

namespace Lanlavik.PV.Common.Analysis.SoilAnalysis
{
    /// <summary>Granulometric fractions of a soil analysis, each with its unit (null when not measured).</summary>
    public class SoilAnalysisGranulometry
    {
        public decimal? Clay { get; set; }

        public Guid ClayUnitId { get; set; }

        public decimal? CoarseSand { get; set; }

        public Guid CoarseSandUnitId { get; set; }

        public decimal? CoarseSilt { get; set; }

        public Guid CoarseSiltUnitId { get; set; }

        public decimal? Cobble { get; set; }

        public Guid CobbleUnitId { get; set; }

        public decimal? FineSand { get; set; }

        public Guid FineSandUnitId { get; set; }

        public decimal? FineSilt { get; set; }

        public Guid FineSiltUnitId { get; set; }

        public decimal? Gravel { get; set; }

        public Guid GravelUnitId { get; set; }
    }
}
