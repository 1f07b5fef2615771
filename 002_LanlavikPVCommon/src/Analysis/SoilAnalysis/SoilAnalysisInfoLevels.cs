namespace Lanlavik.PV.Common.Analysis.SoilAnalysis
{
    /// <summary>The part of a soil analysis a value belongs to (where its violations are written).</summary>
    public enum SoilAnalysisInfoLevels
    {
        Granulometry,

        Elements,

        Micronutrients,
        Description = 4,
        Sample = 8,
        Lines = 16,
        Values = 32,
        CommonNecessary = Description,
        ElementsInformations = Elements,
        Value = Values,
        CropInfo = 64,
        Unit = 128,
        /// <summary>The analyses as the map shows them (their description).</summary>
        SoilAnalysis = Description
    }
}
