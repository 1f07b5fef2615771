using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Engine.Economic;
using Lanlavik.PV.Engine.Economic.Margin;
using Xunit;

namespace Lanlavik.PV.Engine.Tests;

/// <summary>A support's margin: its proceeds and costs rolled up the economic item hierarchy by EconomicComputer.Consolidate.</summary>
public class MarginTests
{
    [Fact]
    public void Proceeds_less_costs_are_rolled_up_the_hierarchy_into_the_margin()
    {
        var support = new Support { Id = Guid.NewGuid(), PVPlotKind = PVPlotKinds.PLOT, Surface = 5m };
        var supports = new Supports();
        supports.Add(support);
        var values = new EconomicItemValues(new EconomicItemHierarchy(), supports, SupplyCostKind.WAC, HarvestPriceKind.PurchasePrice);
        values.GetEconomicItem(MainEconomicItemKind.GrossHarvest, support).Value = 1200m;
        values.GetEconomicItem(MainEconomicItemKind.BasicPremium, support).Value = 100m;
        values.GetEconomicItem(MainEconomicItemKind.Seeds, support).Value = 300m;
        values.GetEconomicItem(MainEconomicItemKind.FuelCost, support).Value = 150m;
        values.GetEconomicItem(MainEconomicItemKind.EmployeeSalaries, support).Value = 200m;

        // The roll-up runs first; the last step then asks for CALCULATED_ECONOMIC_KIND_16, OPERATING_CHARGE_HARVEST and
        // HARVEST, which the hierarchy does not hold (nothing in the first commit tells which items they are).
        Assert.Throws<KeyNotFoundException>(() => EconomicComputer.Consolidate(values, support));

        decimal Value(Enum kind) => values.GetEconomicItem(kind, support, false).Value;
        Assert.Equal(100m, Value(CalculatedEconomicKind.Subsidies));
        Assert.Equal(1300m, Value(CalculatedEconomicKind.TotalProceed));
        Assert.Equal(450m, Value(CalculatedEconomicKind.TotalCostWithoutLabour));
        Assert.Equal(200m, Value(CalculatedEconomicKind.LabourCost));
        Assert.Equal(650m, Value(CalculatedEconomicKind.TotalCost));
        Assert.Equal(650m, Value(CalculatedEconomicKind.Margin));             // 1300 less 650: a cost is taken off
        Assert.Equal(650m, Value(CalculatedEconomicKind.MainEconomicItem));
        Assert.Null(values.GetEconomicItem(CalculatedEconomicKind.MachineAndLabour, support, false));
    }
}
