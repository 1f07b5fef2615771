using System;

namespace Lanlavik.PV.Common.Analysis.IrrigationWater
{
    /// <summary>An analysis of irrigation water: its description and the values measured.</summary>
    public class IrrigationWaterAnalysis
    {
        public Guid Id { get; set; }

        public IrrigationWaterAnalysisDescription Description { get; set; } = new IrrigationWaterAnalysisDescription();

        public IrrigationWaterAnalysisElements Elements { get; set; } = new IrrigationWaterAnalysisElements();

        /// <summary>A copy of the analysis whose description and values are objects of their own.</summary>
        public IrrigationWaterAnalysis Clone()
        {
            var clone = (IrrigationWaterAnalysis)MemberwiseClone();
            clone.Description = Description?.Copy();
            clone.Elements = Elements?.Copy();
            return clone;
        }
    }
}
