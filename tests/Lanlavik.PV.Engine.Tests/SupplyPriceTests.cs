/*
 * Builds inputs and outputs by hand and links each output to the input it draws from, on both
 * sides. It checks the ending stock price of each harvest year, the order and chaining of the
 * inputs, and the cost of an output.
 */
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Engine.Economic.Price;
using Lanlavik.PV.Engine.Economic.Utility;
using Xunit;

namespace Lanlavik.PV.Engine.Tests;

/// <summary>Supply prices: the entries of each harvest year, what the outputs draw from them, and the price of the stock left.</summary>
public class SupplyPriceTests
{
    private static readonly HarvestYear Year2024 = new() { YearId = 2024, HarvestYearId = Guid.NewGuid() };
    private static readonly HarvestYear Year2025 = new() { YearId = 2025, HarvestYearId = Guid.NewGuid() };

    private static Input Entry(HarvestYear year, decimal quantity, decimal price) =>
        new() { HarvestYear = year, Date = new DateTime(year.YearId, 3, 1), ItemKind = ItemKind.Invoice, Quantity = quantity, Price = price };

    /// <summary>
    /// The draw is recorded on both sides with the same quantity, in the output's Origins and in
    /// the input's Consommations.
    /// </summary>
    private static Output Draw(HarvestYear year, Input from, decimal quantity, ItemKind kind = ItemKind.Withdrawal, decimal? price = null)
    {
        var output = new Output { HarvestYear = year, ItemKind = kind, Quantity = quantity, Price = price };
        output.Origins[from] = quantity;
        from.Consommations[output] = quantity;
        return output;
    }

    [Fact]
    public void Ending_stock_is_priced_at_the_average_of_what_is_left_up_to_that_year()
    {
        // Old entry: 100 at 2. A draw of 30 in its own year leaves 70, and a draw of 20 in the
        // next year leaves 50.
        var old = Entry(Year2024, 100, 2m);
        var recent = Entry(Year2025, 50, 4m);
        Draw(Year2024, old, 30);
        Draw(Year2025, old, 20);
        var inputs = new SuppliesInputs().Get(new Supply { Id = Guid.NewGuid() });
        inputs.Add(Year2024, new List<Input> { old });
        inputs.Add(Year2025, new List<Input> { recent });

        Assert.Equal(2m, inputs.GetEndingStockPrice(Year2024));               // 70 left, the 2025 draw and entry not counted
        Assert.Equal(3m, inputs.GetEndingStockPrice(Year2025));               // (50 x 2 + 50 x 4) / 100
        Assert.Equal(new[] { old, recent }, inputs.OrderedInputs);
        // Ordering chains the older entry to the later one through NextInput.
        Assert.Same(recent, old.NextInput);
        Assert.Equal(0m, new HarvestYearInputs().GetEndingStockPrice(Year2025)); // no stock, no price
    }

    [Fact]
    public void An_output_costs_its_entries_price_and_a_return_the_gap_to_its_own_price()
    {
        var entry = Entry(Year2025, 10, 5m);
        // A withdrawal costs its draws at the entry price: 3 x 5 = 15.
        Assert.Equal(15m, Draw(Year2025, entry, 3).GetTotalCost());
        Assert.Equal(16m, Draw(Year2025, entry, 2, ItemKind.Return, -3m).GetTotalCost());   // (5 - -3) x 2
        var unpriced = Draw(Year2025, entry, 1, ItemKind.Return);
        Assert.Throws<InvalidOperationException>(() => unpriced.GetTotalCost());        // a return needs its price
    }
}
