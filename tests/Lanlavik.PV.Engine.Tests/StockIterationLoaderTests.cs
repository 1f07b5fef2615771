/*
 * Builds supply movements in memory, links them, and passes them with a printing filter and a sort
 * to StockIterationLoader.BuildRows. The test then checks the STOCK and QUANTITE columns of the
 * returned rows. Only movements of the filtered harvest year are listed, but the stock column
 * counts earlier movements of other years as well.
 */
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Economic.Stock;
using Lanlavik.PV.Engine.Economic.Utility;
using Lanlavik.Reporting.Data.ReportDescription;
using PV.Engine.Entities.Printing.DalFilters;
using Xunit;
using StockMovement = Lanlavik.PV.Engine.Economic.Stock.Movement;

namespace Lanlavik.PV.Engine.Tests;

/// <summary>Rows of the supply stock movements report: the period kept, the stock after each movement and the report's sort.</summary>
public class StockIterationLoaderTests
{
    private static readonly Farm Farm = new() { Id = Guid.NewGuid(), ManagedFarms = new HashSet<Farm>() };
    private static readonly Supply Seed = new() { Id = Guid.NewGuid(), Name = "seed" };
    private static readonly Guid Year = Guid.NewGuid();

    /// <summary>
    /// Every movement shares one supply, farm and price, so only the day, kind, quantity and
    /// harvest year tell them apart.
    /// </summary>
    private static StockMovement Movement(int day, ItemKind kind, decimal quantity, Guid harvestYearId) => new()
    {
        Id = Guid.NewGuid(), Date = new DateTime(2025, 4, day), ItemKind = kind, Quantity = quantity, Price = 2m,
        Supply = Seed, Farm = Farm, HarvestYearId = harvestYearId,
    };

    [Fact]
    public void Harvest_year_movements_come_with_the_stock_after_them_in_the_report_order()
    {
        var movements = new SupplyMovements();
        movements.Add(Movement(1, ItemKind.Invoice, 10, Guid.NewGuid()));   // another harvest year: counted in the stock, not listed
        movements.Add(Movement(2, ItemKind.Invoice, 5, Year));
        movements.Add(Movement(3, ItemKind.Withdrawal, 4, Year));
        // Links are built once all movements are added and before BuildRows reads them.
        movements.BuildLinks();
        var filter = new ItemStockPriceSupplyPrintingFilter { SupplyId = Seed.Id, FarmId = Farm.Id, HarvestYearId = Year, PeriodKindId = 1 };
        var orderBy = new SortDescriptionCollection { new SortDescription { FieldName = "DATE_MOUVEMENT", SortDirection = SortDirection.Descending } };

        var rows = StockIterationLoader.BuildRows(movements, filter, new List<Guid> { Farm.Id }, orderBy);

        // Stock after each listed movement: 10 + 5 = 15 after the entry and 15 - 4 = 11 after the
        // withdrawal; the descending date sort puts the withdrawal first.
        Assert.Equal(new object[] { 11m, 15m }, rows.Select(row => row["STOCK"]));
        // Quantities are listed unsigned, so the withdrawal shows 4, not -4.
        Assert.Equal(new object[] { 4m, 5m }, rows.Select(row => row["QUANTITE"]));
    }
}
