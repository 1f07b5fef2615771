namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>Where a fertilizing datum comes from.</summary>
    public enum FertiDataSourceKind
    {
        None,
        Unknown,
        Entered,
        Tool,
        Analysis,
        Calculation,
        Estimation,
        ArbitratorSource,
        ByDefault,
        ByResidueAnalysis,
        DefaultCropGD,
        DefaultSoil1_10000,
        EditableField,
        EnrichmentFacts,
        NoSource,
        NotDefined,
        NotFound,
        RefTable,
        SoilAnalysisRealised,
        UndefinedSource,
        UserInput,
        Biomass = 21
    }
}
