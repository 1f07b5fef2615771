using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Analysis.SoilAnalysis
{
    /// <summary>Filter of the soil analyses (the load reads the common filter settings of its base).</summary>
    public class SoilAnalysisFilter : FilterBase
    {
        /// <summary>The analysis loaded alone (every load level but MultiIdLoading).</summary>
        public System.Guid SoilAnalysisId { get; set; }

        /// <summary>The parts of the analyses read.</summary>
        public SoilAnalysisInfoLevels SoilAnalysisInfoLevels { get; set; }
    }
}
