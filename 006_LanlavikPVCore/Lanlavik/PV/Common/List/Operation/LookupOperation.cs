using System;

namespace Lanlavik.PV.Common.List.Operation
{
    /// <summary>An operation as listed in lookups.</summary>
    public class LookupOperation : Lanlavik.PV.Common.Lookup.LookupEntity
    {
        public string Name { get; set; }

        public string Code { get; set; }

        /// <summary>Place of the operation in the lists (PV.Operation.Order: new visible operations go after the last one).</summary>
        public int Order { get; set; }

        /// <summary>Value of <see cref="OperationKinds"/>.</summary>
        public int OperationKindId { get; set; }

        /// <summary>Whether the operation is a post-harvest treatment.</summary>
        public bool IsPostTreatment { get; set; }

        public OperationSupplyKindCollection OperationSupplyKinds { get; set; }

        public string KindName { get; set; }

        public Guid? NationalId { get; set; }

        public Guid? SPEKindId { get; set; }

        /// <summary>The kind of surface (PV.SurfaceKind) the operation's quantities are given per.</summary>
        public Guid SurfaceKindId { get; set; }

        public Guid? ZNTKindId { get; set; }

        public short IsHarvestVisible { get; set; }

        public int SupportKindId { get; set; }

        public short IsReferential { get; set; }

        public short IsVisible { get; set; }

        public short DisplayTarget { get; set; }

        public short DisplayDrenchVolume { get; set; }

        public short DisplayPMG { get; set; }

        public Guid? BurryingModeId { get; set; }

        public Guid? BurryingDelayId { get; set; }

        public Guid? MotivationId { get; set; }

        public string CodeEventKind { get; set; }

        public short IsFertilizerQuantityVisible { get; set; }

        public Guid AspectId { get; set; }

        public Guid PMGandDensityUnitId { get; set; }

        public short DisplayBatchNumber { get; set; }

        public bool IsDepreciable { get; set; }

        public string SiexCode { get; set; }

        public int? FunctionnalRightId { get; set; }

        public decimal? DrenchVolume { get; set; }

        public OperationThirdCollection OperationThirds { get; set; }

        public OperationEquipmentCollection OperationEquipments { get; set; }
    }
}
