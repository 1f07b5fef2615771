using System;

namespace Lanlavik.PV.Common.List.Unit
{
    /// <summary>
    /// Kinds of unit. Values as in 018 (Lanlavik.PV.ParcelActivity.Orchestrator.Activities.Enums.UnitKinds);
    /// I is the unit count (Unit), Package is added here.
    /// </summary>
    [Flags]
    public enum UnitKinds
    {
        Undefined = 0,
        None = 1,
        Weight = 2,
        Volume = 4,
        Surface = 8,
        Unit = 16,
        Length = 32,
        Ratio = 64,
        WRatio = 128,
        Meq = 256,
        Package = 512,
        ProductPlant = 1024,
        I = Unit,
        Quantity = 2048,
        Mass = Weight,
        Liquid = Volume,
        Pack = Package,
        /// <summary>A unit per volume (the engine's injected inputs are per volume).</summary>
        PerVolume = 4096,
        SingleUnit = Unit,
        Unknown = Undefined,
        Supply = 8192,
        // The kinds the analysis DALs pick their default units by (with the unit's conversion): a concentration
        // (mg/l) is a per-volume unit, milliequivalents per 100 g a meq unit, mg/kg a weight ratio, ppm a ratio.
        Concentration = PerVolume,
        MillieqPer100g = Meq,
        MilligramPerKilogram = WRatio,
        PartsPerMillion = Ratio,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        AnalysisContent = 16384,
        Distance = Length,
        LinearWorkMeasure = 32768,
        NoRatio = 65536,
        PlotSurface = 131072,
        SURFACE = Surface,
        Undefine = Undefined,
        VolumicBiomassLinearYield = 262144,
        VolumicBiomassSurfaceYield = 524288,
        VolumicFlatYield = 1048576,
        VolumicLinearYield = 2097152,
        VolumicSurfaceYield = 4194304,
        VolumicSurfaceYieldInverse = 8388608,
        WorkMeasure = 16777216
    }
}
