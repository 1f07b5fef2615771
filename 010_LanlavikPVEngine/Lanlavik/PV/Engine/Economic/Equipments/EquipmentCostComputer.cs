using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Engine.Economic.Margin.Loader;
using Lanlavik.PV.Engine.Economic.Utility;

namespace Lanlavik.PV.Engine.Economic.Equipments
{
    /// <summary>
    /// Cost of the equipments per harvest year from their realized maintenances, and the equipment prices the
    /// margin takes from them.
    /// </summary>
    public static class EquipmentCostComputer
    {
        /// <summary>
        /// Adds the cost of each maintenance (supplier, labour and supplies) to its equipment in the requested harvest
        /// years: a maintenance depreciated over N harvest years puts a Nth of its cost in the depreciation of each
        /// requested year of its span (from its own year on); any other maintenance puts its whole cost in its own
        /// year's cost. harvestYears is needed only when some maintenance is depreciated.
        /// </summary>
        public static Dictionary<HarvestYearIdEquipmentId, EquipmentCost> Compute(
            HashSet<Guid> harvestYearIds, HarvestYears harvestYears, IEnumerable<EquipmentMaintenance> maintenances,
            EquipmentRepartitions repartitions, SupplyPrices supplyPrices, ThirdPrices thirdPrices, SupplyCostKind supplyCostKind)
        {
            var result = new Dictionary<HarvestYearIdEquipmentId, EquipmentCost>();
            if (maintenances == null)
            {
                return result;
            }

            foreach (var maintenance in maintenances)
            {
                var maintenanceCost = MaintenanceCostComputer.Compute(maintenance, repartitions, supplyPrices, thirdPrices, supplyCostKind);
                int? yearCount = maintenance.DepreciationHarvestYearCount;
                if (yearCount > 0)
                {
                    int firstYear = harvestYears.Get(maintenance.HarvestYearId).YearId;
                    foreach (var harvestYearId in harvestYearIds)
                    {
                        int year = harvestYears.Get(harvestYearId).YearId;
                        if (year >= firstYear && year < firstYear + yearCount.Value)
                        {
                            GetCost(result, maintenance.EquipmentId, harvestYearId).TotalDepreciation += maintenanceCost.TotalCost / yearCount.Value;
                        }
                    }
                }
                else if (harvestYearIds.Contains(maintenance.HarvestYearId))
                {
                    GetCost(result, maintenance.EquipmentId, maintenance.HarvestYearId).TotalCost += maintenanceCost.TotalCost;
                }
            }

            return result;
        }

        /// <summary>Gives each cost the total duration and worked surface of its equipment in its harvest year; a cost with no usage keeps zero.</summary>
        public static void CopyEquipmentUsages(IEnumerable<EquipmentCost> costs, EquipmentUsages usages)
        {
            if (usages == null)
            {
                return;
            }

            foreach (var cost in costs)
            {
                var usage = usages.Get(cost.HarvestYearId, cost.EquipmentId);
                if (usage != null)
                {
                    cost.Duration = usage.TotalDuration;
                    cost.WorkedSurface = usage.TotalSurface;
                }
            }
        }

        /// <summary>
        /// One price per equipment and harvest year: the recorded price plus the maintenance cost of the year spread
        /// over the hours (hour-unit equipment) or the surface worked that year; with no use that year the
        /// maintenance cost is not spread. The depreciations of the year go with it.
        /// </summary>
        public static EquipmentPrices ComputeEquipmentPrices(IEnumerable<Equipment> equipments, Dictionary<HarvestYearIdEquipmentId, EquipmentCost> costs)
        {
            var result = new EquipmentPrices();
            if (equipments == null)
            {
                return result;
            }

            foreach (var equipment in equipments)
            {
                var price = new EquipmentPrice
                {
                    EquipmentId = equipment.EquipmentId,
                    HarvestYearId = equipment.HarvestYearId,
                    IsHourUnit = equipment.IsHourUnit,
                    Price = equipment.UserPrice,
                    PurchaseDepreciation = equipment.PurchaseDepreciation,
                };
                if (costs != null && costs.TryGetValue(new HarvestYearIdEquipmentId(equipment.HarvestYearId, equipment.EquipmentId), out var cost))
                {
                    price.MaintenanceDepreciation = cost.TotalDepreciation;
                    decimal use = equipment.IsHourUnit ? cost.Duration : cost.WorkedSurface;
                    if (use != 0)
                    {
                        price.Price += cost.TotalCost / use;
                    }
                }

                result.Add(price);
            }

            return result;
        }

        private static EquipmentCost GetCost(Dictionary<HarvestYearIdEquipmentId, EquipmentCost> costs, Guid equipmentId, Guid harvestYearId)
        {
            var key = new HarvestYearIdEquipmentId(harvestYearId, equipmentId);
            if (!costs.TryGetValue(key, out var cost))
            {
                cost = new EquipmentCost { EquipmentId = equipmentId, HarvestYearId = harvestYearId };
                costs.Add(key, cost);
            }

            return cost;
        }
    }
}
