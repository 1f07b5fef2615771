/*
 * Tests the economic pieces a margin uses, on in-memory data only. Prices runs the equipment cost
 * steps in the margin computer's order and returns the prices per equipment and year. Two private
 * methods of EconomicComputer are reached by reflection with hand-set EconomicData. A
 * SupplyMovements list is linked, then queried for the stock after a date, its value and the
 * period sums. The amounts are chosen so each expected number can be traced by hand.
 */
using System.Reflection;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Rules.EquipmentPlanning;
using Lanlavik.PV.Engine.Economic;
using Lanlavik.PV.Engine.Economic.Equipments;
using Lanlavik.PV.Engine.Economic.Margin;
using Lanlavik.PV.Engine.Economic.Margin.Loader;
using Lanlavik.PV.Engine.Economic.Stock;
using Lanlavik.PV.Engine.Economic.Utility;
using Xunit;
using StockMovement = Lanlavik.PV.Engine.Economic.Stock.Movement;

namespace Lanlavik.PV.Engine.Tests;

/// <summary>
/// The equipment prices a margin takes (recorded price, the year's maintenance per unit of use, depreciated
/// maintenances spread over their years), the share of a depreciation or of a farm cost a support takes, and a supply
/// stock valued from the movements as the stock loader kinds them.
/// </summary>
public class EconomicEngineTests
{
    /// <summary>
    /// One farm group holding two equipment ids; the harvest years 2024 to 2026 each get their own
    /// id.
    /// </summary>
    private static readonly Guid Group = Guid.NewGuid(), Tractor = Guid.NewGuid(), Sprayer = Guid.NewGuid();
    private static readonly HarvestYear Year2024 = new() { YearId = 2024, HarvestYearId = Guid.NewGuid() };
    private static readonly HarvestYear Year2025 = new() { YearId = 2025, HarvestYearId = Guid.NewGuid() };
    private static readonly HarvestYear Year2026 = new() { YearId = 2026, HarvestYearId = Guid.NewGuid() };

    private static EquipmentPrices Prices(Equipments equipments, EquipmentUsages usages, params EquipmentMaintenance[] maintenances)
    {
        // All three years are known, so a maintenance started in 2024 can still be spread into
        // 2025 and 2026, although only those two years are computed.
        var harvestYears = new HarvestYears();
        harvestYears.Add(Year2024);
        harvestYears.Add(Year2025);
        harvestYears.Add(Year2026);
        var repartitions = new EquipmentRepartitions();
        // The group's second list holds the equipment ids; the first is a fresh id the tests never
        // use.
        repartitions.AddFarmGroup(Group, new List<Guid> { Guid.NewGuid() }, new List<Guid> { Tractor, Sprayer });
        var maintenanceList = new EquipmentMaintenances();
        maintenanceList.AddRange(maintenances);

        // As the margin computer does it: maintenance costs of the years asked for, the years' use, then the prices.
        var costs = EquipmentCostComputer.Compute(new HashSet<Guid> { Year2025.HarvestYearId, Year2026.HarvestYearId }, harvestYears,
            maintenanceList, repartitions, new SupplyPrices(), new ThirdPrices(), SupplyCostKind.ComputedPrice);
        // The usage durations copied into the costs are what the year's maintenance is divided by:
        // 200 over 50 hours in the first test.
        EquipmentCostComputer.CopyEquipmentUsages(costs.Values, usages);
        return EquipmentCostComputer.ComputeEquipmentPrices(equipments, costs);
    }

    /// <summary>
    /// Maintenance of the group starting in the given year. A null depreciation count charges it to
    /// that year only; otherwise it is spread over that many years from it.
    /// </summary>
    private static EquipmentMaintenance Maintenance(Guid equipmentId, HarvestYear year, decimal supplierCost, int? depreciationYears = null) => new()
    {
        Id = Guid.NewGuid(), EquipmentId = equipmentId, HarvestYearId = year.HarvestYearId, FarmGroupId = Group,
        SupplierCost = supplierCost, StartingDate = new DateTime(year.YearId, 2, 1), DepreciationHarvestYearCount = depreciationYears,
    };

    /// <summary>
    /// Equipment priced per hour (IsHourUnit), so a maintenance is shared over TotalDuration, not
    /// TotalSurface. The purchase depreciation defaults to 0.
    /// </summary>
    private static Equipment Equipment(Guid id, HarvestYear year, decimal userPrice, decimal purchaseDepreciation = 0) => new()
    {
        EquipmentId = id, FarmGroupId = Group, HarvestYearId = year.HarvestYearId, UserPrice = userPrice, IsHourUnit = true,
        PurchaseDepreciation = purchaseDepreciation,
    };

    [Fact]
    public void The_equipment_price_adds_the_year_maintenance_per_hour_of_use_and_spreads_depreciated_maintenance_over_its_years()
    {
        var equipments = new Equipments();
        equipments.Add(Equipment(Tractor, Year2025, 30m, 500m));
        equipments.Add(Equipment(Tractor, Year2026, 30m));
        var usages = new EquipmentUsages();
        // Only 2025 has a use: 50 hours over 20 ha.
        usages.Add(Year2025.HarvestYearId, Tractor, new EquipmentActionUse { TotalDuration = 50m, TotalSurface = 20m });

        var prices = Prices(equipments, usages,
            Maintenance(Tractor, Year2025, 200m),       // in its year: 200 over the 50 hours worked
            Maintenance(Tractor, Year2024, 300m, 3));   // 100 a year from 2024 to 2026

        // For 2025, the recorded 30 plus 200 / 50 = 4 gives 34; dividing by the 20 ha would give
        // 40. The 2024 maintenance adds 300 / 3 = 100 as maintenance depreciation, and the
        // purchase depreciation of 500 is passed through.
        var price2025 = prices.Get(Tractor, Year2025.HarvestYearId);
        Assert.Equal((34m, 100m, 500m), (price2025.Price, price2025.MaintenanceDepreciation, price2025.PurchaseDepreciation));
        // For 2026 there is no use and no maintenance of its own, so the price stays 30. The 100 a
        // year from 2024 still reaches it, and no purchase depreciation was given.
        var price2026 = prices.Get(Tractor, Year2026.HarvestYearId);
        Assert.Equal((30m, 100m, 0m), (price2026.Price, price2026.MaintenanceDepreciation, price2026.PurchaseDepreciation));
    }

    [Fact]
    public void Without_a_price_or_a_use_nothing_is_added_and_an_equipment_not_loaded_has_no_price()
    {
        var equipments = new Equipments();
        equipments.Add(Equipment(Tractor, Year2025, 0m));      // no price recorded for the year
        equipments.Add(Equipment(Sprayer, Year2025, 12m));

        // No usages at all, so the sprayer's 400 of maintenance has no hours to be shared over.
        var prices = Prices(equipments, new EquipmentUsages(), Maintenance(Sprayer, Year2025, 400m));

        Assert.Equal(0m, prices.Get(Tractor, Year2025.HarvestYearId).Price);
        Assert.Equal(12m, prices.Get(Sprayer, Year2025.HarvestYearId).Price);   // not used that year: its maintenance is not spread
        // Get returns null for a pair never loaded, here the tractor in 2026.
        Assert.Null(prices.Get(Tractor, Year2026.HarvestYearId));              // the margin adds nothing for it
    }

    [Fact]
    public void A_depreciation_is_shared_by_the_group_surface_when_the_year_use_of_the_equipment_is_missing_or_zero()
    {
        var support = new Support { Id = Guid.NewGuid(), FarmGroupId = Group, HarvestYearId = Year2025.HarvestYearId, Surface = 5m };
        var farmGroups = new FarmGroups();
        farmGroups.Add(new FarmGroup { HarvestYearId = Year2025.HarvestYearId, FarmGroupId = Group, PlotTotalSurface = 20m });
        var usages = new EquipmentUsages();
        usages.Add(Year2025.HarvestYearId, Sprayer, new EquipmentActionUse { TotalDuration = 0m, TotalSurface = 0m });
        var computer = new EconomicComputer(new EconomicItemHierarchy()) { EconomicData = new EconomicData { EquipmentUsages = usages, FarmGroups = farmGroups } };
        var used = new List<ActionSupportEquipment> { new() { Support = support, WorkedSurface = 5m, Duration = 2m } };
        // Calls the private DispatchEquipmentDepreciation with the 2025 equipment, the support,
        // its use and an amount of 1000, and returns the support's share.
        decimal Depreciation(Guid equipmentId) => (decimal)typeof(EconomicComputer).GetMethod("DispatchEquipmentDepreciation", BindingFlags.NonPublic | BindingFlags.Instance)!
            .Invoke(computer, new object[] { Equipment(equipmentId, Year2025, 0m), support, used, 1000m })!;

        // Worked: 1000 × 5 ha of the support / 20 ha of the group = 250. The tractor has no usage
        // entry and the sprayer has one of 0 hours; both fall back on that surface share.
        Assert.Equal(250m, Depreciation(Tractor));     // used on the support, but no use recorded for the year
        Assert.Equal(250m, Depreciation(Sprayer));     // a use of 0 hours over 0 ha
    }

    [Fact]
    public void A_farm_cost_over_no_surface_gives_the_supports_no_share()
    {
        // A plot support of 5 ha on a farm that has a 600 insurance cost recorded over a total
        // surface of 0.
        var support = new Support { Id = Guid.NewGuid(), FarmId = Guid.NewGuid(), HarvestYearId = Year2025.HarvestYearId, PVPlotKind = PVPlotKinds.PLOT, Surface = 5m };
        var supports = new Supports();
        supports.Add(support);
        var costs = new OtherCreditCosts();
        costs.Add(new OtherCreditCost
        {
            Id = Guid.NewGuid(), FarmId = support.FarmId, HarvestYearId = support.HarvestYearId, TotalAmount = 600m, TotalSurface = 0m,
            EconomicItem = new EconomicItem(MainEconomicItemKind.FarmInsuranceCost, null, Guid.NewGuid(), true),
        });
        var computer = new EconomicComputer(new EconomicItemHierarchy()) { EconomicData = new EconomicData { OtherCreditCosts = costs } };
        var values = new EconomicItemValues(new EconomicItemHierarchy(), supports, SupplyCostKind.WAC, HarvestPriceKind.PurchasePrice);
        // The private values store is set by reflection before the call, since the test reads the
        // support's share back from it.
        typeof(EconomicComputer).GetField("_economicItemValues", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(computer, values);

        typeof(EconomicComputer).GetMethod("ComputeOtherCreditCost", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(computer, new object[] { support });

        // With a total surface of 0, the 600 gives the support no share and the stored value is 0.
        Assert.Equal(0m, values.GetEconomicItem(MainEconomicItemKind.FarmInsuranceCost, support, false).Value);
    }

    [Fact]
    public void A_stock_is_valued_from_the_loader_kinds_an_inventory_resetting_it_to_its_count()
    {
        var farm = new Farm { Id = Guid.NewGuid() };
        var supply = new Supply { Id = Guid.NewGuid(), Name = "nitrogen" };
        var movements = new SupplyMovements();
        // Adds a movement of the supply on the farm on the given day of the month all movements
        // share. A price is given for receipts only.
        void Add(int day, ItemKind kind, decimal quantity, decimal? price = null) => movements.Add(new StockMovement
        {
            Id = Guid.NewGuid(), Date = new DateTime(2025, 3, day), ItemKind = kind, Quantity = quantity, Price = price,
            Supply = supply, Farm = farm, HarvestYearId = Year2025.HarvestYearId,
        });

        Add(1, ItemKind.NewReceiptMovement, 10, 2m);
        Add(2, ItemKind.NewSpentMovement, 3);           // an action's consumption
        Add(3, ItemKind.NewSoldeMovement, 5);           // inventory: 5 counted where 7 were expected
        Add(4, ItemKind.NewReceiptMovement, 4, 3m);
        Add(5, ItemKind.NewEquipmentMovement, 1);       // a maintenance's consumption
        // BuildLinks runs once all movements are in, before any of the queries below.
        movements.BuildLinks();

        var last = movements.GetLastMovement(new DateTime(2025, 3, 31));
        var stock = last.GetAfterStock(farm.ManagedFarmsIds());
        // Traced: 10 received and 3 spent leave 7, the inventory resets it to the 5 counted, 4
        // received make 9, and 1 used by a maintenance leaves 8.
        Assert.Equal(8m, stock);                                    // 5 counted + 4 - 1
        // The 8 left are valued newest purchase first: the 4 bought at 3 give 12, and the other 4
        // are taken from the 10 bought at 2, giving 8, so 20 in all.
        Assert.Equal(4m * 3m + 4m * 2m, last.GetValue(stock));      // newest purchase first, then the older one
        var period = movements.Interval(new DateTime(2025, 3, 1), new DateTime(2025, 3, 31));
        // Over the month: consumption 3 + 1 = 4, invoiced quantity 10 + 4 = 14, and a stock gap of
        // 5 − 7 = −2 from the inventory.
        Assert.Equal((4m, 14m, -2m), (period.Sum(item => item.GetConsumption()), period.Sum(item => item.GetInvoice()), period.Sum(item => item.GetGapStock())));
    }
}
