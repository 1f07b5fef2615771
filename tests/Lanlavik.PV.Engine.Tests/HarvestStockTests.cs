/*
 * Checks harvest stock and price over a two-year chain. HarvestStockComputer starts the current
 * year from the previous year's stock and applies the current year's movements.
 * HarvestPriceComputer averages the prices of the invoiced movements, weighted by quantity. Both
 * read the same Movements collection for one harvest and one year.
 */
using Lanlavik.PV.Common.Economic.Harvest;
using Lanlavik.PV.Engine.Economic.Harvest;
using Lanlavik.PV.Engine.Economic.Harvest.Conteneur;
using Lanlavik.PV.Engine.Economic.Utility;
using Xunit;
using HarvestMovement = Lanlavik.PV.Engine.Economic.Harvest.Movement;
using UtilityHarvest = Lanlavik.PV.Engine.Economic.Utility.Harvest;

namespace Lanlavik.PV.Engine.Tests;

/// <summary>Harvest stock valuation: stock carried over the years, then the average price of the invoiced movements.</summary>
public class HarvestStockTests
{
    /// <summary>
    /// Both tests look movements up by this one harvest instance.
    /// </summary>
    private static readonly UtilityHarvest Wheat = new() { Id = Guid.NewGuid(), Name = "wheat" };

    [Fact]
    public void Stock_carries_over_from_the_previous_year_and_prices_average_the_invoices()
    {
        var year1 = new HarvestYear { HarvestYearId = Guid.NewGuid(), YearId = 2024 };
        // PreviousHarvestYear links year2 to year1, which is how year1's stocked 100 becomes
        // year2's beginning stock.
        var year2 = new HarvestYear { HarvestYearId = Guid.NewGuid(), YearId = 2025, PreviousHarvestYear = year1 };
        var movements = new Movements();
        void Add(HarvestYear year, ItemKind kind, decimal quantity, decimal? price = null) =>
            movements.Add(new HarvestMovement { Harvest = Wheat, HarvestYear = year, Kind = kind, Quantity = quantity, Price = price });

        Add(year1, ItemKind.StockedAction, 100);
        Add(year2, ItemKind.DeliveredAction, 40);
        Add(year2, ItemKind.StockedAction, 60);
        Add(year2, ItemKind.DeliveredInvoice, 10, 100);
        Add(year2, ItemKind.StockgedInvoice, 30, 200);
        Add(year2, ItemKind.PickedInvoice, 20);

        var stock = new HarvestStockComputer().Compute(Wheat, year2, movements);

        // 100 carried + production 100 - delivered 40 - stocked invoice 30 - picked 20; the delivered invoice is not counted.
        Assert.Equal(100, stock.BeginStock);
        Assert.Equal(110, stock.EndingStock);

        // Only the three invoice lines count for the price, 10 + 30 + 20 = 60 units in all.
        var price = new HarvestPriceComputer { Movements = movements }.Compute(Wheat, Guid.NewGuid(), year2);
        // (10 x 100 + 30 x 200 + 20 x 0) / 60: a priceless line weighs its quantity at zero.
        Assert.Equal(7000m / 60m, price.AveragePrice);
    }

    [Fact]
    public void A_harvest_with_no_movement_has_no_stock_and_no_price()
    {
        var year = new HarvestYear { HarvestYearId = Guid.NewGuid() };
        var movements = new Movements();

        // With no movement the stock is 0, while the average price is null rather than 0.
        Assert.Equal(0, new HarvestStockComputer().Compute(Wheat, year, movements).EndingStock);
        Assert.Null(new HarvestPriceComputer { Movements = movements }.Compute(Wheat, Guid.NewGuid(), year).AveragePrice);
    }
}
