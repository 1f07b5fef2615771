using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Engine.Economic.Margin;
using Lanlavik.PV.Engine.Economic.Margin.Loader;
using Xunit;

namespace Lanlavik.PV.Engine.Tests;

/// <summary>The other credits and costs a margin spreads over the supports: found per farm and year and per item, over the surface they cover.</summary>
public class OtherCreditCostTests
{
    private static readonly EconomicItem Interests = new(MainEconomicItemKind.Interests, null, Guid.NewGuid(), true);
    private static readonly EconomicItem Insurance = new(MainEconomicItemKind.FarmInsuranceCost, null, Guid.NewGuid(), true);

    [Fact]
    public void Costs_are_found_per_farm_and_year_and_per_item_over_the_surface_of_their_supports()
    {
        Guid farm = Guid.NewGuid(), year = Guid.NewGuid();
        var loan = new OtherCreditCost { Id = Guid.NewGuid(), FarmId = farm, HarvestYearId = year, EconomicItem = Interests, TotalAmount = 300m, TotalSurface = 50m };
        loan.Supports[Guid.NewGuid()] = new OtherCreditCostSupport { Surface = 4.5m };
        loan.Supports[Guid.NewGuid()] = new OtherCreditCostSupport { Surface = 1.5m };
        var policy = new OtherCreditCost { Id = Guid.NewGuid(), FarmId = farm, HarvestYearId = year, EconomicItem = Insurance, TotalSurface = 12m };
        var costs = new OtherCreditCosts();
        costs.Add(loan);
        costs.Add(policy);

        Assert.Equal(6m, loan.TotalSurface);                           // the supports' surfaces, not the one set
        Assert.Equal(12m, policy.TotalSurface);                        // no support: the surface set
        Assert.Equal(new[] { loan, policy }, costs.Get(farm, year));
        Assert.Equal(new[] { policy }, costs.Get(farm, year, Insurance.Id));
        Assert.Null(costs.Get(farm, Guid.NewGuid()));
        Assert.Same(loan, costs.Get(loan.Id));
        Assert.Throws<ArgumentException>(() => costs.Add(loan));      // one entry per cost
    }
}
