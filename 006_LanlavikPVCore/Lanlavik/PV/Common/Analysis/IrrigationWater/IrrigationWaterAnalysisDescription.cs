using System;

namespace Lanlavik.PV.Common.Analysis.IrrigationWater
{
    /// <summary>Description of an irrigation water analysis: its number and dates.</summary>
    public class IrrigationWaterAnalysisDescription
    {
        public string Number { get; set; }

        public DateTime CollectDate { get; set; }

        public DateTime AnalysisDate { get; set; }

        internal IrrigationWaterAnalysisDescription Copy() => (IrrigationWaterAnalysisDescription)MemberwiseClone();
    }
}
