using System;

namespace Lanlavik.PV.Common.Analysis.IrrigationWater
{
    /// <summary>Description of an irrigation water analysis: its number and dates.</summary>
    public class IrrigationWaterAnalysisDescription
    {
        public string Number { get; set; }

        public DateTime CollectDate { get; set; }

        public DateTime AnalysisDate { get; set; }

        public string Name { get; set; }

        public string Comment { get; set; }

        public Guid FarmGroupId { get; set; }

        /// <summary>Laboratory that made the analysis; null when unknown.</summary>
        public Guid? LaboratoryId { get; set; }

        /// <summary>Kind of irrigation; null when not said.</summary>
        public int? IrrigationKindId { get; set; }

        public bool IsVisible { get; set; }

        internal IrrigationWaterAnalysisDescription Copy() => (IrrigationWaterAnalysisDescription)MemberwiseClone();
    }
}
