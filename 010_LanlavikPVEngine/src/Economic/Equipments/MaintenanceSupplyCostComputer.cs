/*
 * Computes the supply cost of one maintenance for each farm of its equipment's farm group. For
 * every supply and farm, the repartition percentage scales the supply quantity, and the price for
 * that supply, harvest year and farm turns the quantity into a cost. The result holds the total,
 * sums per supply and per farm, and per farm and supply pair cost and quantity maps.
 */
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Engine.Economic.Margin.Loader;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Economic.Equipments
{
	public class MaintenanceSupplyCost
	{
		public Guid EquipmentMaintenanceId { get; set; }
		public decimal TotalCost { get; set; }
		public Dictionary<Guid, decimal> CostBySupply { get; set; }
		public Dictionary<Guid, decimal> CostByFarm { get; set; }
		public Dictionary<Tuple<Guid, Guid>, decimal> FarmSupplyCosts { get; set; }
		public Dictionary<Tuple<Guid, Guid>, decimal> FarmSupplyQuantities { get; set; }
	}

	internal static class MaintenanceSupplyCostComputer
	{
		public static MaintenanceSupplyCost Compute(EquipmentMaintenance maintenance, EquipmentRepartitions repartitions, SupplyPrices supplyPrices, SupplyCostKind supplyCostKind)
		{
			var result = new MaintenanceSupplyCost
			{
				CostBySupply = new Dictionary<Guid, decimal>(),
				CostByFarm = new Dictionary<Guid, decimal>(),
				FarmSupplyCosts = new Dictionary<Tuple<Guid, Guid>, decimal>(),
				FarmSupplyQuantities = new Dictionary<Tuple<Guid, Guid>, decimal>(),
			};

			result.EquipmentMaintenanceId = maintenance.Id;
			result.TotalCost = 0;

			var farmIds = repartitions.GetFarmIds(maintenance.FarmGroupId);
			// Without a farm list, the result keeps a zero total and empty maps.
			if (farmIds == null)
			{
				return result;
			}

			foreach (var farmId in farmIds)
			{
				// Each farm starts at 0 so that it appears in CostByFarm even when none of its
				// supplies has a price.
				result.CostByFarm.Add(farmId, 0);
			}

			foreach (var supply in maintenance.Supplies)
			{
				// Add throws on a repeated key, so supply ids must be unique within a maintenance.
				result.CostBySupply.Add(supply.SupplyId, 0);

				foreach (var farmId in farmIds)
				{
					var farmPercentage = repartitions.Get(farmId, maintenance.EquipmentId, maintenance.HarvestYearId);
					var supplyPrice = supplyPrices.Get(supply.SupplyId, maintenance.HarvestYearId, farmId);
					// When a farm has no price, the pair is skipped and gets no entry in
					// FarmSupplyCosts or FarmSupplyQuantities.
					if (supplyPrice != null)
					{
						var price = supplyCostKind == SupplyCostKind.BV ? supplyPrice.ComputedPrice : supplyPrice.Price;
						// For example, a percentage of 0.5, a quantity of 10 and a price of 3 give
						// a quantity of 5 and a cost of 15. That cost is added to the total, the
						// supply sum and the farm sum.
						var quantity = farmPercentage.GetValueOrDefault() * supply.Quantity.GetValueOrDefault();
						var cost = quantity * price;
						result.TotalCost += cost;
						result.CostBySupply[supply.SupplyId] += cost;
						result.CostByFarm[farmId] += cost;

						var keys = new Tuple<Guid, Guid>(farmId, supply.SupplyId);
						result.FarmSupplyCosts.Add(keys, cost);
						result.FarmSupplyQuantities.Add(keys, quantity);
					}
				}
			}

			return result;
		}
	}
}
