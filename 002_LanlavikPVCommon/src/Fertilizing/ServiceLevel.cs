namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>What a call of the fertilization service does and computes (flags).</summary>
    [System.Flags]
    public enum ServiceLevel
    {
        Normal = 0,
        BookLette = 1,
        CalcNeededOnly = 2,
        Engine = 4,
        FertiPlotRecalculation = 8,
        FertilizingCalc = 16,
        Full = 32,
        IgnoreViolation = 64,
        Minimum_Layer = 128,
        PV2_Maxi = 256,
        PV2eNivExpert = 512,
        Precise = 1024,
        SimulationFertilisationUnique = 2048,
        SimulationTest = 4096,
        UpdatePlotCrop = 8192,
        WS = 16384,
        WithSowing = 32768,
        // Names the supply, fertilizing and economic screens use; the next free bits.
        Any = 65536,
        Company = 131072,
        Compute = 262144,
        Constant = 524288,
        Element = 1048576,
        Gap = 2097152,
        Order = 4194304,
        Recommendation = 8388608,
        Save = 16777216,
        WineList = 33554432
    }
}
