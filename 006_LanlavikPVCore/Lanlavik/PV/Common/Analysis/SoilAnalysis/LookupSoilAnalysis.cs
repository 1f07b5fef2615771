using System;

namespace Lanlavik.PV.Common.Analysis.SoilAnalysis
{
    /// <summary>A soil analysis in a lookup: its heading and the values the plot and fertilizing screens take from it
    /// (granulometry and element contents, each with its unit).</summary>
    public class LookupSoilAnalysis
    {
        public Guid Id { get; set; }

        public Guid FarmGroupId { get; set; }

        public string Name { get; set; }

        public string Number { get; set; }

        public DateTime? Date { get; set; }

        /// <summary>1 when the analysis is shown in the lookups (hidden ones are offered only while chosen).</summary>
        public int IsVisible { get; set; }

        /// <summary>Sampling depth, in metres.</summary>
        public decimal? SamplingDepth { get; set; }

        public decimal? Clay { get; set; }

        public Guid ClayUnitId { get; set; }

        public decimal? FineSilt { get; set; }

        public Guid FineSiltUnitId { get; set; }

        public decimal? CoarseSilt { get; set; }

        public Guid CoarseSiltUnitId { get; set; }

        public decimal? FineSand { get; set; }

        public Guid FineSandUnitId { get; set; }

        public decimal? CoarseSand { get; set; }

        public Guid CoarseSandUnitId { get; set; }

        public decimal? TotalCaCO3 { get; set; }

        public Guid TotalCaCO3UnitId { get; set; }

        public decimal? OrganicMatter { get; set; }

        public Guid OrganicMatterUnitId { get; set; }

        public decimal? TotalCarbon { get; set; }

        public Guid TotalCarbonUnitId { get; set; }

        public decimal? CNRatio { get; set; }

        public decimal? H2OpH { get; set; }

        public decimal? CEC { get; set; }

        public decimal? P2O5SoilContent { get; set; }

        public Guid? P2O5SoilContentUnitId { get; set; }

        /// <summary>The analysis method of the phosphorus content.</summary>
        public int? P2O5AnalysisKindId { get; set; }

        public decimal? K2OSoilContent { get; set; }

        public Guid? K2OSoilContentUnitId { get; set; }

        public decimal? MGOSoilContent { get; set; }

        public Guid? MGOSoilContentUnitId { get; set; }
    }
}
