using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Equipment
{
    /// <summary>A maintenance of an equipment: operation, dates, status, supplies, farm labors and supplier.</summary>
    public class EquipmentMaintenance
    {
        /// <summary>The table of the maintenances (schema PV).</summary>
        public const string DatabaseTableName = "EquipmentMaintenance";

        public Guid Id { get; set; }

        public Guid EquipmentId { get; set; }

        public Guid HarvestYearId { get; set; }

        public Guid OperationId { get; set; }

        public DateTime StartingDate { get; set; }

        public DateTime OrderDate { get; set; }

        /// <summary>A Status value; 0 when none.</summary>
        public int StatusId { get; set; }

        public List<EquipmentMaintenanceSupply> Supplies { get; set; }

        public List<EquipmentMaintenanceFarmLabor> FarmLabors { get; set; }

        public EquipmentMaintenanceSupplier Supplier { get; set; }

        /// <summary>Duration of the maintenance (hours); null when not entered.</summary>
        public int? Duration { get; set; }

        /// <summary>The spreading of the maintenance's cost over several harvest years; null when it is not spread.</summary>
        public EquipmentMaintenanceDepreciation Depreciation { get; set; }

        public string Comment { get; set; }

        /// <summary>A copy of the maintenance whose lists are lists of their own (their items shared).</summary>
        public EquipmentMaintenance Clone()
        {
            var clone = (EquipmentMaintenance)MemberwiseClone();
            clone.Supplies = Supplies == null ? null : new List<EquipmentMaintenanceSupply>(Supplies);
            clone.FarmLabors = FarmLabors == null ? null : new List<EquipmentMaintenanceFarmLabor>(FarmLabors);
            return clone;
        }
    }
}
