namespace Lanlavik.PV.Common.Analysis.SoilAnalysis
{
    /// <summary>Granulometric analysis data; the number of each member is the Id of its analysis data (PV_System.AnalysisData).</summary>
    public enum GranulometricAnalysisDatas
    {
        Clay = 1,

        FineSilt = 2,

        CoarseSilt = 3,

        FineSand = 4,

        CoarseSand = 5,

        // Numbers chosen (the list table is not in the first commit).
        Gravel = 6,

        Pebble = 7,

        // The name the soil analysis DAL and its granulometry give pebbles.
        Cobble = Pebble
    }
}
