namespace Lanlavik.PV.Common.Analysis.SoilAnalysis
{
    /// <summary>The ids of the analysis data kinds as stored in PV_System.AnalysisData.AnalysisDataKindId.</summary>
    public enum AnalysisDataKindIdValues
    {
        ElementsAnalysisData = 1,
        GranulometricAnalysisData = 2,
        MicronutrientsAnalysisData = 3
    }
}
