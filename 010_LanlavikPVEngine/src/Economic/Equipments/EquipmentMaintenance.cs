using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Economic.Equipments
{
    /// <summary>
    /// One maintenance of an equipment (PV.EquipmentMaintenance), with the supplies used and the farm labour spent
    /// on it, as the maintenance cost computers read it.
    /// </summary>
    public class EquipmentMaintenance
    {
        public EquipmentMaintenance()
        {
            Supplies = new List<EquipmentMaintenanceSupply>();
            FarmLabors = new List<EquipmentMaintenanceFarmLabor>();
        }

        public Guid Id { get; set; }
        public Guid EquipmentId { get; set; }
        public Guid HarvestYearId { get; set; }
        public Guid FarmGroupId { get; set; }
        public int Duration { get; set; }
        public decimal? SupplierCost { get; set; }
        public DateTime StartingDate { get; set; }

        /// <summary>
        /// Number of harvest years the maintenance cost is spread over, when set.
        /// </summary>
        public int? DepreciationHarvestYearCount { get; set; }

        public List<EquipmentMaintenanceSupply> Supplies { get; private set; }
        public List<EquipmentMaintenanceFarmLabor> FarmLabors { get; private set; }
    }
}
