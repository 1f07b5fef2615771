namespace Lanlavik.PV.Common.Analysis.SoilAnalysis
{
    /// <summary>
    /// Methods of a soil analysis (PV_System.AnalysisMethod, PV.SoilAnalysis_AnalysisData.AnalysisMethodId): their names,
    /// upper-cased, are what the ferti engine takes for the phosphorus analysis (P2O5AnalysisKind). NA (1) is the number
    /// the soil analysis save counts as no method; the numbers of the phosphorus methods are chosen.
    /// </summary>
    public enum AnalysisMethod
    {
        NA = 1,
        Dyer = 2,
        JoretHebert = 3,
        Olsen = 4
    }
}
