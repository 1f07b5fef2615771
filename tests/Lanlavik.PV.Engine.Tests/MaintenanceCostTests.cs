/*
 * Checks MaintenanceCostComputer, which prices one equipment maintenance and splits it over the
 * farms of the equipment's group through EquipmentRepartitions. The supplier cost, the labour cost
 * (duration times the mechanic's price) and the supplies cost (quantity times a per-farm price
 * chosen by SupplyCostKind) are each scaled by every farm's share and summed into the total.
 */
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Engine.Economic.Equipments;
using Lanlavik.PV.Engine.Economic.Margin.Loader;
using Xunit;

namespace Lanlavik.PV.Engine.Tests;

/// <summary>Cost of an equipment maintenance shared between the farms of the equipment's group.</summary>
public class MaintenanceCostTests
{
    private static readonly Guid Group = Guid.NewGuid(), FarmA = Guid.NewGuid(), FarmB = Guid.NewGuid();
    private static readonly Guid Tractor = Guid.NewGuid(), Year = Guid.NewGuid(), Oil = Guid.NewGuid(), Mechanic = Guid.NewGuid();

    private static EquipmentMaintenance Maintenance()
    {
        var maintenance = new EquipmentMaintenance
        {
            Id = Guid.NewGuid(), EquipmentId = Tractor, HarvestYearId = Year, FarmGroupId = Group,
            SupplierCost = 100m, StartingDate = new DateTime(2025, 3, 10),
        };
        maintenance.Supplies.Add(new EquipmentMaintenanceSupply { SupplyId = Oil, Quantity = 8m });
        maintenance.FarmLabors.Add(new EquipmentMaintenanceFarmLabor { FarmLaborId = Mechanic, Duration = 4 });
        return maintenance;
    }

    private static EquipmentRepartitions Repartitions()
    {
        var repartitions = new EquipmentRepartitions();
        // AddFarmGroup lists the group's farms and equipment; Update then gives FarmA a 0.75 share
        // of the tractor for the year, and FarmB keeps the default share.
        repartitions.AddFarmGroup(Group, new List<Guid> { FarmA, FarmB }, new List<Guid> { Tractor });
        repartitions.Update(FarmA, Tractor, Year, 0.75m);
        return repartitions;
    }

    private static ThirdPrices LabourPrices()
    {
        var mechanic = new ThirdPrice { ThirdId = Mechanic };
        // The interval covers the maintenance starting date of 10 March, so the price of 20
        // applies to the 4 units of duration.
        mechanic.Add(new ThirdPriceInterval { StartingDate = new DateTime(2025, 1, 1), EndingDate = new DateTime(2025, 12, 31), Price = 20m });
        var prices = new ThirdPrices();
        prices.Add(mechanic);
        return prices;
    }

    [Fact]
    public void Maintenance_cost_adds_supplier_labour_and_supplies_split_by_the_farm_shares()
    {
        var supplyPrices = new SupplyPrices();
        supplyPrices.Add(new SupplyPrice { FarmId = FarmA, HarvestYearId = Year, SupplyId = Oil, Price = 3m, ComputedPrice = 5m });
        supplyPrices.Add(new SupplyPrice { FarmId = FarmB, HarvestYearId = Year, SupplyId = Oil, Price = 3m, ComputedPrice = 5m });

        // Traced: the supplier cost of 100 gives 75 to A and 50 to B; labour of 4 x 20 = 80 gives
        // 60 + 40 = 100; supplies of 8 x 5 = 40 give 30 + 20 = 50; the total is 250.
        var cost = MaintenanceCostComputer.Compute(Maintenance(), Repartitions(), supplyPrices, LabourPrices(), SupplyCostKind.BV);

        // Farm A takes 75 %, farm B the default half of the group: shares are not brought back to 100 %.
        Assert.Equal(new[] { 75m, 50m }, new[] { cost.SupplierCostByFarm[FarmA], cost.SupplierCostByFarm[FarmB] });
        Assert.Equal(0.75m * 4 * 20 + 0.5m * 4 * 20, cost.FarmLaborCost);
        // The average (computed) price is taken: 8 x 1.25 x 5.
        Assert.Equal(50m, cost.SupplyCost);
        Assert.Equal(100m + 100m + 50m, cost.TotalCost);
    }

    [Fact]
    public void A_supply_without_price_costs_nothing_and_the_recorded_price_kind_reads_the_purchase_price()
    {
        var supplyPrices = new SupplyPrices();
        supplyPrices.Add(new SupplyPrice { FarmId = FarmA, HarvestYearId = Year, SupplyId = Oil, Price = 3m, ComputedPrice = 5m });

        // Only FarmA has a supply price, and an empty ThirdPrices leaves the mechanic without a
        // labour price.
        var cost = MaintenanceCostComputer.Compute(Maintenance(), Repartitions(), supplyPrices, new ThirdPrices(), SupplyCostKind.RecordedUnitPurchasePrice);

        // The recorded purchase price is 3 instead of the computed 5: 0.75 x 8 x 3 = 18.
        Assert.Equal(0.75m * 8 * 3, cost.SupplyCostByFarm[FarmA]);
        Assert.Equal(0m, cost.SupplyCostByFarm[FarmB]);
        // No labour price: the labour costs nothing but its duration is still shared.
        Assert.Equal(0m, cost.FarmLaborCost);
        // FarmA's labour duration is 0.75 x 4 = 3.
        Assert.Equal(3m, cost.FarmLaborDurationByFarm[FarmA]);
    }
}
