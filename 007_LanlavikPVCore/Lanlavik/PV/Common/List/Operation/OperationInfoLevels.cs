using System;

namespace Lanlavik.PV.Common.List.Operation
{
    /// <summary>
    /// What an operation lookup loads with the operations: their thirds, equipment and supply kinds; the import and the
    /// recognition also ask for the kind, drenching volume, PMG and density units, display target and harvest of an
    /// operation, and the smartphone merge for the operation itself. The client's screens name the further parts they
    /// show (labels, details, compositions, crops, required items...): the levels pass past 32 flags, hence a long.
    /// </summary>
    [Flags]
    public enum OperationInfoLevels : long
    {
        None = 0,
        /// <summary>Nothing beyond what the loading level gives.</summary>
        Default = None,
        Third = 1,
        Equipment = 2,
        SupplyKind = 4,
        /// <summary>The supply kinds (the client's name of <see cref="SupplyKind"/>).</summary>
        SupplyKinds = SupplyKind,
        OperationKind = 8,
        DrenchingVolume = 16,
        PmgAndOrDensityUnit = 32,
        /// <summary>The PMG and density units (the recognition's name of <see cref="PmgAndOrDensityUnit"/>).</summary>
        PMGandDensityUnitInfo = PmgAndOrDensityUnit,
        DisplayTarget = 64,
        Harvest = 128,
        Operation = 256,
        OperationLabel = 1L << 9,
        Details = 1L << 10,
        DetailsCodes = 1L << 11,
        Main = 1L << 12,
        Description = 1L << 13,
        Definition = 1L << 14,
        InterventionBase = 1L << 15,
        Keying = 1L << 16,
        Correction = 1L << 17,
        Display = 1L << 18,
        Composition = 1L << 19,
        Generic = 1L << 20,
        LightPriceAndOperationSupplies = 1L << 21,
        LightPriceAndOperationThreshsolds = 1L << 22,
        ProductIdAndName = 1L << 23,
        OperationIdSurfaceKindAndName = 1L << 24,
        CropIdAndName = 1L << 25,
        Animal = 1L << 26,
        Plot = 1L << 27,
        Material = 1L << 28,
        CropGroup = 1L << 29,
        Product = 1L << 30,
        DeclaredFlows = 1L << 31,
        OperationItkNode = 1L << 32,
        OperationCrops = 1L << 33,
        Fertilization = 1L << 34,
        PhytoControl = 1L << 35,
        GrowthStageRequired = 1L << 36,
        PhytosanitaryRequired = 1L << 37,
        RequiredOperationRequired = 1L << 38,
        OperationRequeteData = 1L << 39,
        /// <summary>Every level.</summary>
        Full = (1L << 40) - 1
    }
}
