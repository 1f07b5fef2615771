using System;

namespace Lanlavik.PV.Common.List.Unit
{
    /// <summary>
    /// Kinds of unit. Values as in 018 (Lanlavik.PV.ParcelActivity.Orchestrator.Activities.Enums.UnitKinds);
    /// I is the unit count (Unit), Package is added here.
    /// </summary>
    [Flags]
    public enum UnitKinds : long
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
        Weights = 268435456,
        /// <summary>The grouped plot input's yield units of a plot with no crop: cereal and forage units (the next free bits).</summary>
        Cereal = 536870912,
        Forage = 1073741824,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        AnalysisContent = 2147483648,
        Distance = Length,
        LinearWorkMeasure = 4294967296,
        NoRatio = 8589934592,
        PlotSurface = 17179869184,
        SURFACE = Surface,
        Undefine = Undefined,
        VolumicBiomassLinearYield = 34359738368,
        VolumicBiomassSurfaceYield = 68719476736,
        VolumicFlatYield = 137438953472,
        VolumicLinearYield = 274877906944,
        VolumicSurfaceYield = 549755813888,
        VolumicSurfaceYieldInverse = 1099511627776,
        WorkMeasure = 2199023255552,
        /// <summary>A plain number with decimals (a coefficient): the IAE kinds whose unit is one are drawn as polygons (the next free bit).</summary>
        Decimal = 4398046511104,
        // The settings screens' names: the kilogram (a weight), the weights per surface and per volume, the volumetric
        // densities (of sowing), the stations' units (the next free bits).
        Kg = Weight,
        AreaKg = 8796093022208,
        VolumeKg = 17592186044416,
        VolumetricDensity = 35184372088832,
        Station = 70368744177664,
        // The plot screen's names: the area units (the surface ones), and the calculation units (the next free bit).
        Area = Surface,
        Calculation = 140737488355328,
        // The numeric legends' units: a percentage (number chosen: the next free bit) and the surfaces.
        Percentage = 281474976710656,
        SurfaceArea = Surface,
        // The plot synthesis' units of its quantities: dry matter, measuring and mixed absolute units (the next free bits past the
        // plot and legend screens' 2^47 and 2^48).
        Dry = 562949953421312,
        Measuring = 1125899906842624,
        MixedAbsolute = 2251799813685248,
        // The map labels' units of fertilisation results and of the yield structure (the next free bits).
        Fertilization = 4503599627370496,
        YieldStructure = 9007199254740992,
        // The plot load tests' names: the production units of mass and of volume (aliases), the units the end user may
        // enter and those displayed in the application (the next free bits).
        OthersMass = Weight,
        OthersVolume = Volume,
        AllowEndUserInput = 18014398509481984,
        AreDisplazyedInApplication = 36028797018963968
    }
}
