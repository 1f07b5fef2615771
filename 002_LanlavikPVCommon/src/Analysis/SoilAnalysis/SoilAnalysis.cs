using System;

namespace Lanlavik.PV.Common.Analysis.SoilAnalysis
{
    /// <summary>A soil analysis (PV.SoilAnalysis): its description, the map object of its sampling place and its measured values.</summary>
    public class SoilAnalysis
    {
        public Guid Id { get; set; }

        /// <summary>Map object of the sampling place; empty when it has none.</summary>
        public Guid MapObjectId { get; set; }

        /// <summary>Business kind of the map object of the sampling place.</summary>
        public Guid ObjectBusinessKindId { get; set; }

        public SoilAnalysisDescription Description { get; set; } = new SoilAnalysisDescription();

        public SoilAnalysisGranulometry Granulometry { get; set; }

        public SoilAnalysisElements Elements { get; set; }

        public SoilAnalysisMicronutrients Micronutrients { get; set; }
    }
}
