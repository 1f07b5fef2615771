using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Analysis.SoilAnalysis
{
    /// <summary>Filter of the soil analyses (the load reads the common filter settings of its base).</summary>
    public class SoilAnalysisFilter : FilterBase
    {
    }
}
