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
        // Names the supply, fertilizing and economic screens use; the next free bits.
        Absolute = 16384,
        All = 32768,
        ContentHectare = 65536,
        Harvest = 131072,
        NONE = 262144,
        Number = 524288,
        PerHectare = 1048576,
        Radioactivity = 2097152,
        Third = 4194304,
        VolumePerSurface = 8388608,
        Yield = 16777216,
        DoseVolumicMass = 33554432,
        MassPerthousandSeeds = 67108864,
        UnitPerL = 134217728,
        Weights = 268435456
    }
}
