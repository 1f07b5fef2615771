namespace Lanlavik.PV.Common.Analysis.SoilAnalysis
{
    /// <summary>The part of a soil analysis a value belongs to (where its violations are written).</summary>
    public enum SoilAnalysisInfoLevels
    {
        Granulometry,

        Elements,

        Micronutrients
    }
}
