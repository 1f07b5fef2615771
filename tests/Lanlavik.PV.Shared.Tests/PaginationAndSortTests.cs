using Lanlavik.PV.Shared.Extensions;
using Lanlavik.PV.Shared.Queries;
using Lanlavik.PV.Shared.Requests;
using Xunit;

namespace Lanlavik.PV.Shared.Tests;

/// <summary>
/// The bounds and sort rules the services apply to page, limit and sort text.
/// </summary>
public class PaginationAndSortTests
{
    private sealed record PageRequest(int Page, int Limit, string? Sort) : IPaginationRequest, ISortRequest;

    private sealed record Row(string Name, int Rank);

    [Theory]
    [InlineData(3, 20, 3, 20)]
    [InlineData(0, 0, 1, 50)]      // below the bounds: defaults
    [InlineData(-2, 500, 1, 200)]  // above the maximum: the maximum
    public void Page_and_limit_are_bounded(int page, int limit, int expectedPage, int expectedLimit)
    {
        var parameter = new PageRequest(page, limit, "name").ToPaginationParameter();
        var bounded = new PaginationParametersBounder(1, 50, 200).ToPaginationParameter(limit, page, "name");

        Assert.Equal(new PaginationParameter(expectedPage, expectedLimit, "name"), parameter);
        Assert.Equal(parameter, bounded);
    }

    [Fact]
    public void Sort_text_orders_by_each_field_in_turn()
    {
        Row[] rows = [new("b", 1), new("a", 2), new("c", 1)];

        var sorted = rows.OrderByString("rank.desc, Name").Select(r => r.Name);

        Assert.Equal(["a", "b", "c"], sorted);
        Assert.Throws<ArgumentException>(() => rows.OrderByString("name.up").ToList());
    }

    [Fact]
    public void Pagination_manager_writes_the_sort_and_the_page_into_sql_and_warns_of_what_it_drops()
    {
        var manager = new PaginationManager<Row>(3, 50, "name.desc, unknown, name");

        var sql = manager.AddPaginationToQuery("SELECT Name, Rank FROM Row");

        Assert.Equal(100, manager.Offset);
        Assert.Equal(SortDirection.DESC, Assert.Single(manager.SortedFields).Value);
        Assert.StartsWith("SELECT Name, Rank FROM Row ORDER BY name DESC", sql);
        Assert.Contains("OFFSET @Offset ROWS", sql);
        Assert.True(manager.Result.IsSuccess);
        Assert.Equal(["0", "0"], manager.Result.Warnings.Select(w => w.Code));
        Assert.Equal([100, 50], manager.GetSqlParameters().Values.Cast<int>());
    }
}
