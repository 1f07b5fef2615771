using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Engine.Economic.Stock;
using Lanlavik.PV.Engine.Economic.Utility;
using Xunit;
using StockMovement = Lanlavik.PV.Engine.Economic.Stock.Movement;

namespace Lanlavik.PV.Engine.Tests;

/// <summary>Supply stock of a farm: the movements chained by date, the stock after a movement and its value at the latest purchase prices.</summary>
public class SupplyStockTests
{
    private static readonly Farm Farm = new() { Id = Guid.NewGuid(), ManagedFarms = new HashSet<Farm>() };
    private static readonly Supply Fungicide = new() { Id = Guid.NewGuid(), Name = "fungicide" };

    private static StockMovement Movement(int day, ItemKind kind, decimal quantity, decimal? price = null, Guid? id = null) => new()
    {
        Id = id ?? Guid.NewGuid(), Date = new DateTime(2025, 4, day), ItemKind = kind, Quantity = quantity, Price = price,
        Supply = Fungicide, Farm = Farm, HarvestYearId = Guid.Empty,
    };

    [Fact]
    public void Stock_after_the_last_movement_is_valued_at_the_most_recent_purchase_prices()
    {
        var movements = new SupplyMovements();
        var withdrawal = Movement(3, ItemKind.Withdrawal, 5);
        movements.Add(withdrawal);                              // added first, but a later date and an outgoing kind
        movements.Add(Movement(1, ItemKind.Invoice, 10, 2m));
        movements.Add(Movement(3, ItemKind.Invoice, 10, 3m));
        movements.Add(Movement(2, ItemKind.Entry, 2));
        movements.BuildLinks();

        var last = movements.GetLastMovement(new DateTime(2025, 4, 30));
        Assert.Same(withdrawal, last);                          // on day 3 the purchase comes before the withdrawal
        var stock = last.GetAfterStock(new List<Guid> { Farm.Id });
        Assert.Equal(13m, stock);                               // 10 - 2 + 10 - 5
        Assert.Equal(10m * 3m + 3m * 2m, last.GetValue(stock)); // the newest purchase first, then the older one
        Assert.Null(movements.GetLastMovement(new DateTime(2025, 3, 31)));
    }

    [Fact]
    public void The_same_movement_added_twice_is_merged_at_the_weighted_average_price()
    {
        var id = Guid.NewGuid();
        var movements = new SupplyMovements();
        movements.Add(Movement(1, ItemKind.Invoice, 10, 2m, id));
        movements.Add(Movement(1, ItemKind.Invoice, 30, 4m, id));

        var merged = movements.Get(id, Fungicide.Id, Farm.Id);
        Assert.Equal((40m, 3.5m), (merged.Quantity, merged.Price));
        Assert.Equal(1, movements.Count);
    }
}
