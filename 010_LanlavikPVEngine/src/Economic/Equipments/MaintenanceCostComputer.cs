/*
 * Computes the cost of one equipment maintenance by combining the supply cost and the farm labor
 * cost from their own computers with the supplier cost. It then spreads the supplier cost over the
 * farms of the equipment's farm group using the repartition percentages.
 */
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Engine.Economic.Margin.Loader;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Economic.Equipments
{
	public static class MaintenanceCostComputer
	{
		public static EquipmentMaintenanceCost Compute(EquipmentMaintenance maintenance, EquipmentRepartitions repartitions, SupplyPrices supplyPrices, ThirdPrices thirdPrices, SupplyCostKind supplyCostKind)
		{
			var equipmentSupplyCost = MaintenanceSupplyCostComputer.Compute(maintenance, repartitions, supplyPrices, supplyCostKind);
			var farmLaborCost = FarmLaborCostComputer.Compute(maintenance, repartitions, thirdPrices);

			var result = new EquipmentMaintenanceCost
			{
				EquipmentMaintenanceId = maintenance.Id,
				EquipmentId = maintenance.EquipmentId,
				HarvestYearId = maintenance.HarvestYearId,
				FarmLaborCost = farmLaborCost.TotalCost,
				SupplyCost = equipmentSupplyCost.TotalCost,
				SupplierCost = maintenance.SupplierCost.GetValueOrDefault(0),
				TotalCost = 0,
				CostByFarmLabor = farmLaborCost.CostByFarmLabor,
				CostBySupply = equipmentSupplyCost.CostBySupply,
				SupplyCostByFarm = equipmentSupplyCost.CostByFarm,
				FarmLaborCostByFarm = farmLaborCost.CostByFarm,
				FarmLaborDurationByFarm = farmLaborCost.DurationByFarm,
				SupplierCostByFarm = new Dictionary<Guid, decimal>(),
				FarmSupplyCosts = equipmentSupplyCost.FarmSupplyCosts,
				FarmSupplyQuantities = equipmentSupplyCost.FarmSupplyQuantities,
				FarmFarmLaborCosts = farmLaborCost.FarmFarmLaborCosts,
				FarmFarmLaborDurations = farmLaborCost.FarmFarmLaborDurations,
			};

			// The total is summed after the initializer because it needs the three parts already
			// stored. For example, supplier 100, labor 40 and supplies 60 give 200.
			result.TotalCost = result.SupplierCost + result.FarmLaborCost + result.SupplyCost;

			// When the farm group has no farm list, SupplierCostByFarm stays empty. Otherwise each
			// farm gets its percentage times the supplier cost, a missing percentage counting as
			// 0: a supplier cost of 200 and a percentage of 0.25 give 50.
			var farmIds = repartitions.GetFarmIds(maintenance.FarmGroupId);
			if (farmIds != null)
			{
				foreach (var farmId in farmIds)
				{
					var percentage = repartitions.Get(farmId, maintenance.EquipmentId, maintenance.HarvestYearId);
					result.SupplierCostByFarm.Add(farmId, percentage.GetValueOrDefault() * result.SupplierCost);
				}
			}

			return result;
		}
	}
}
