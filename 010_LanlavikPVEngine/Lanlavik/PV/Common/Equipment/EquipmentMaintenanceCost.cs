using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Equipment
{
    /// <summary>
    /// Cost of one equipment maintenance: the supplier, farm labour and supply costs, their total, and their
    /// split by farm, by farm labour and by supply (the tuple keys are farm id and farm labour or supply id).
    /// </summary>
    public class EquipmentMaintenanceCost
    {
        public Guid EquipmentMaintenanceId { get; set; }
        public Guid EquipmentId { get; set; }
        public Guid HarvestYearId { get; set; }

        public decimal FarmLaborCost { get; set; }
        public decimal SupplyCost { get; set; }
        public decimal SupplierCost { get; set; }
        public decimal TotalCost { get; set; }

        public Dictionary<Guid, decimal> CostByFarmLabor { get; set; }
        public Dictionary<Guid, decimal> CostBySupply { get; set; }
        public Dictionary<Guid, decimal> SupplyCostByFarm { get; set; }
        public Dictionary<Guid, decimal> FarmLaborCostByFarm { get; set; }
        public Dictionary<Guid, decimal> FarmLaborDurationByFarm { get; set; }
        public Dictionary<Guid, decimal> SupplierCostByFarm { get; set; }

        public Dictionary<Tuple<Guid, Guid>, decimal> FarmSupplyCosts { get; set; }
        public Dictionary<Tuple<Guid, Guid>, decimal> FarmSupplyQuantities { get; set; }
        public Dictionary<Tuple<Guid, Guid>, decimal> FarmFarmLaborCosts { get; set; }
        public Dictionary<Tuple<Guid, Guid>, decimal> FarmFarmLaborDurations { get; set; }
    }
}
