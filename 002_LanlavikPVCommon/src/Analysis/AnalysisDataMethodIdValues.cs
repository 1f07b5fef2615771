namespace Lanlavik.PV.Common.Analysis
{
    /// <summary>Analysis methods by their Id (PV.SoilAnalysis_AnalysisData.AnalysisMethodId).</summary>
    public enum AnalysisDataMethodIdValues
    {
        // No method: the soil analysis save counts a method id of 1 as none.
        NA = 1
    }
}
