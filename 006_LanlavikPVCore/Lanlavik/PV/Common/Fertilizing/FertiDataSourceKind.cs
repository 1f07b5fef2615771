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
        // Names the supply, fertilizing and economic screens use; numbers chosen past the others.
        ANALYZE = 21,
        CALC = 22,
        Calculated = 23,
        Custom = 24,
        Default = 25,
        ESTIMATED = 26,
        Estimate = 27,
        Estimated = 28,
        FullMeasured = 29,
        Measurement = 30,
        OldSoilAnalysis = 31,
        SoilAnalysis = 32,
        Biomass = 33
    }
}
