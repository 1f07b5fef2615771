/*
 * Holds one operation of the farm's lists as settable data: its identity, kind and order, display
 * flags for its actions, optional links to zone kinds, motivation and burrying settings, and lists
 * of supply kinds, equipments and thirds.
 */
using Lanlavik.PV.Common.Map.Representation;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Operation
{
    /// <summary>An operation of the farm's lists: its kind, order and which fields its actions show (short, 1 = shown).</summary>
    public class Operation
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// An int kind id, while most links here are Guids.
        /// </summary>
        public int OperationKindId { get; set; }

        public Guid? NationalId { get; set; }

        public int Order { get; set; }

        public short IsVisible { get; set; }

        /// <summary>
        /// A bool, unlike the short flags around it.
        /// </summary>
        public bool IsMovable { get; set; }

        public bool IsDepreciable { get; set; }

        public short DisplayTarget { get; set; }

        public short DisplayDrenchVolume { get; set; }

        public short DisplayPMG { get; set; }

        public short IsHarvestVisible { get; set; }

        public short IsFertilizerQuantityVisible { get; set; }

        public short DisplayBatchNumber { get; set; }

        /// <summary>
        /// These three lists and Aspect stay null unless set.
        /// </summary>
        public OperationSupplyKindCollection OperationSupplyKinds { get; set; }

        public OperationEquipmentCollection OperationEquipments { get; set; }

        public OperationThirdCollection OperationThirds { get; set; }

        public Aspect Aspect { get; set; }

        public Guid? ZNTKindId { get; set; }

        public Guid? SPEKindId { get; set; }

        /// <summary>The kind of surface (PV.SurfaceKind) the operation's quantities are given per.</summary>
        public Guid SurfaceKindId { get; set; }

        public Guid? MotivationId { get; set; }

        public Guid? BurryingModeId { get; set; }

        public Guid? BurryingDelayId { get; set; }

        public string Code { get; set; }

        public string CodeEventKind { get; set; }

        /// <summary>
        /// A non-nullable Guid, so Guid.Empty until set.
        /// </summary>
        public Guid PMGandDensityUnitId { get; set; }

        public string SiexCode { get; set; }

        public int? FunctionnalRightId { get; set; }

        /// <summary>
        /// Nullable shorts, null when unset.
        /// </summary>
        public short? WaterOriginId { get; set; }

        public short? RenewableEnergyId { get; set; }

        /// <summary>
        /// Null when no volume is given; DisplayDrenchVolume is a separate flag.
        /// </summary>
        public decimal? DrenchVolume { get; set; }

        public bool DirectSowing { get; set; }

        public bool IsPostTreatment { get; set; }
    }
}
