namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>Where a value of the fertilization of a plot comes from.</summary>
    public enum FertiDataSourceKind
    {
        None = 0,
        Analysis = 1,
        ArbitratorSource = 2,
        ByDefault = 3,
        ByResidueAnalysis = 4,
        Calculation = 5,
        DefaultCropGD = 6,
        DefaultSoil1_10000 = 7,
        EditableField = 8,
        EnrichmentFacts = 9,
        Entered = 10,
        Estimation = 11,
        NoSource = 12,
        NotDefined = 13,
        NotFound = 14,
        RefTable = 15,
        SoilAnalysisRealised = 16,
        Tool = 17,
        UndefinedSource = 18,
        Unknown = 19,
        UserInput = 20
    }
}
