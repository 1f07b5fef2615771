using System;

namespace Lanlavik.PV.Common.Analysis.SoilAnalysis
{
    /// <summary>A soil analysis (PV.SoilAnalysis): its description and the map object of its sampling place.</summary>
    public class SoilAnalysis
    {
        public Guid Id { get; set; }

        /// <summary>Map object of the sampling place; empty when it has none.</summary>
        public Guid MapObjectId { get; set; }

        public SoilAnalysisDescription Description { get; set; } = new SoilAnalysisDescription();
    }
}
