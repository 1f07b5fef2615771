using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Operation
{
    /// <summary>An operation of the farm's lists: its kind, order and which fields its actions show (short, 1 = shown).</summary>
    public class Operation
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public int OperationKindId { get; set; }

        public Guid? NationalId { get; set; }

        public int Order { get; set; }

        public short IsVisible { get; set; }

        public bool IsMovable { get; set; }

        public bool IsDepreciable { get; set; }

        public short DisplayTarget { get; set; }

        public short DisplayDrenchVolume { get; set; }

        public short DisplayPMG { get; set; }

        public short IsHarvestVisible { get; set; }

        public short IsFertilizerQuantityVisible { get; set; }

        public short DisplayBatchNumber { get; set; }

        public OperationSupplyKindCollection OperationSupplyKinds { get; set; }

        public OperationEquipmentCollection OperationEquipments { get; set; }

        public OperationThirdCollection OperationThirds { get; set; }
    }
}
