/*
 * Builds the stock print's SQL with LoadStockPriceSupplyQueryBuilder and checks its text by
 * substring. A crop year values the stored stock of the harvest year at the supply price, while a
 * date range joins the #ComputeStock table and its recorded value. Functions held at Domain level
 * add FarmGroupId IS NULL filters. Builder is the shared setup: it sets the session's
 * ServiceContext, registers the given function ids at Domain level plus "44" at Write level, and
 * turns the supply filter on with a fixed ORDER BY. Tests change properties on the returned
 * builder before calling Build.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Engine.DataAccess.Stock;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Rights;
using Xunit;

namespace Lanlavik.PV.Engine.Tests;

/// <summary>The stock, price and nitrogen query of the stock print: its sources by period kind, its price column and the
/// supply kinds the user's domain-level rights leave out.</summary>
public class StockPriceSupplyQueryTests
{
    /// <summary>
    /// Each call makes a fresh FunctionManager, so rights never carry over between tests; only
    /// ServiceContext.Current is shared, and ??= keeps whatever context was already set.
    /// </summary>
    private static LoadStockPriceSupplyQueryBuilder Builder(PeriodKind periodKind, SupplyPriceKind priceKind, params string[] domainFunctions)
    {
        // The supply names are read translated into the session's language and country.
        ServiceContext.Current ??= new ServiceContext { Language = System.Globalization.CultureInfo.GetCultureInfo("fr-FR"), Country = "FR" };
        var functions = new FunctionManager();
        foreach (var id in domainFunctions)
            functions.AddFunction(new FunctionPV { Id = id, RightType = RightType.Domain });
        // Added at Write level, so the rights test can show that a function held at a level other
        // than Domain adds no filter.
        functions.AddFunction(new FunctionPV { Id = "44", RightType = RightType.Write });
        return new LoadStockPriceSupplyQueryBuilder
        {
            PeriodKind = periodKind, SupplyPriceKind = priceKind, FunctionManager = functions,
            FilterOnSupply = true, OrderBy = "ORDER BY NOM_APPRO",
        };
    }

    [Fact]
    public void A_crop_year_reads_the_stored_stock_of_the_harvest_year_and_values_it_at_the_mean_price()
    {
        var sql = Builder(PeriodKind.CropYear, SupplyPriceKind.MeanPrice).Build();

        // The value is stock times price, with a missing value of either taken as 0, so a supply
        // with stock but no price row is valued at 0.
        Assert.Contains("ISNULL(ActuelStockSupply.EndingStock, 0) * ISNULL(ActuelSupplyPrice.Price, 0) AS STOCK_FIN_VALEUR", sql);
        Assert.Contains("LEFT OUTER JOIN PV.StockSupply as ActuelStockSupply", sql);
        Assert.Contains("ActuelSupplyPrice.HarvestYearId = @HarvestYearId", sql);
        // A crop year reads PV.StockSupply directly and never builds the computed stock table.
        Assert.DoesNotContain("#ComputeStock", sql);
        // With FilterOnSupply set, the supplies come from the @SupplyIds table parameter.
        Assert.Contains("AND PV.Supply.Id IN (SELECT Id FROM @SupplyIds)", sql);
        // The ORDER BY clause is the last line, and Build ends it with Environment.NewLine.
        Assert.EndsWith("ORDER BY NOM_APPRO" + Environment.NewLine, sql);
    }

    [Fact]
    public void A_date_range_reads_the_computed_stock_table_and_its_recorded_value()
    {
        var builder = Builder(PeriodKind.Date, SupplyPriceKind.RecordedPrice);
        // Turned off before Build, to see the query with no supply filter.
        builder.FilterOnSupply = false;
        var sql = builder.Build();

        Assert.Contains("ISNULL(#ComputeStock.EndingStockValue, 0) AS STOCK_FIN_VALEUR", sql);
        Assert.Contains("LEFT OUTER JOIN #ComputeStock ON #ComputeStock.SupplyId = PV.Supply.Id", sql);
        Assert.DoesNotContain("ActuelStockSupply", sql);
        Assert.Contains("AND PV.Supply.Id IS NULL", sql);           // no supply filter: no row
        Assert.Equal(sql, builder.Build());                          // building again starts afresh
    }

    [Fact]
    public void Domain_level_rights_leave_out_farm_group_supplies_of_their_kind()
    {
        // With these two domain-level functions, the asserts show Fertilizer and OtherSupply
        // filters but no Seed filter.
        var sql = Builder(PeriodKind.CropYear, SupplyPriceKind.RecordedPrice, "41", "112").Build();

        Assert.Contains("AND PV.Fertilizer.FarmGroupId IS NULL", sql);
        Assert.Contains("AND PV.OtherSupply.FarmGroupId IS NULL", sql);
        Assert.DoesNotContain("PV.Seed.FarmGroupId IS NULL", sql);
        Assert.DoesNotContain("AND PV.Phyto.PhytoId IS NULL", sql);  // function 44 is held at another level
    }

    [Fact]
    public void For_the_nitrogen_declaration_the_rights_leave_out_farm_group_supplies_of_the_stock_as_of_the_effluents()
    {
        var builder = Builder(PeriodKind.CropYear, SupplyPriceKind.RecordedPrice, "41");
        builder.IsForNFluxDeclaration = true;
        var sql = builder.Build();

        // Depth is the nesting level of a clause: the open brackets minus the closed ones before
        // its first occurrence. For "WHERE (A OR PV.Supply.Id IN (", the head "WHERE (A " gives 1.
        // If the clause is missing, IndexOf gives -1 and the range throws, so the test fails.
        int Depth(string clause)
        {
            var head = sql[..sql.IndexOf(clause, StringComparison.Ordinal)];
            return head.Count(c => c == '(') - head.Count(c => c == ')');
        }

        Assert.Equal(1, Depth("OR PV.Supply.Id IN ("));                   // the effluents are an alternative inside the group
        Assert.Equal(0, Depth("AND PV.Fertilizer.FarmGroupId IS NULL"));  // the rights come after it and hold for both
    }
}
