namespace Lanlavik.PV.Common.Analysis.SoilAnalysis
{
    /// <summary>The group a soil analysis value belongs to: elements, granulometry or micronutrients.</summary>
    public enum AnalysisDataKind
    {
        Elements,
        GranulometricData,
        Micronutrients
    }
}
