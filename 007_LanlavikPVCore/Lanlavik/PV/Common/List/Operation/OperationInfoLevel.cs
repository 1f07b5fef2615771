using System;

namespace Lanlavik.PV.Common.List.Operation
{
    /// <summary>
    /// What an operation lookup loads with the operations: their thirds, equipment and supply kinds; the import and the
    /// recognition also ask for the kind, drenching volume, PMG and density units, display target and harvest of an
    /// operation, and the smartphone merge for the operation itself.
    /// </summary>
    [Flags]
    public enum OperationInfoLevel
    {
        None = 0,
        Third = 1,
        Equipment = 2,
        SupplyKind = 4,
        OperationKind = 8,
        DrenchingVolume = 16,
        PmgAndOrDensityUnit = 32,
        /// <summary>The PMG and density units (the recognition's name of <see cref="PmgAndOrDensityUnit"/>).</summary>
        PMGandDensityUnitInfo = PmgAndOrDensityUnit,
        DisplayTarget = 64,
        Harvest = 128,
        Operation = 256,
        /// <summary>The crop groups of the operation (the fertilizing screen's retake of previous intakes; the next free
        /// bit).</summary>
        CropGroup = 512
    }
}
