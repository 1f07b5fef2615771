using System;

namespace Lanlavik.PV.Common.Analysis.SoilAnalysis
{
    /// <summary>Description of a soil analysis: laboratory, dates, name, number, sampling depth, comment and visibility.</summary>
    public class SoilAnalysisDescription
    {
        public Guid ImageId { get; set; }

        public Guid FarmGroupId { get; set; }

        public Guid? LaboratoryId { get; set; }

        /// <summary>Date of the analysis.</summary>
        public DateTime? Date { get; set; }

        public DateTime? CollectDate { get; set; }

        public string Name { get; set; }

        public string Number { get; set; }

        /// <summary>Sampling depth, in the user's depth unit.</summary>
        public decimal? SamplingDepth { get; set; }

        public string Comment { get; set; }

        public bool? IsVisible { get; set; }
    }
}
