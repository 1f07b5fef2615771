/*
 * Tests of the SQL that the plot, islet and cadastral-plot query builders write when most filter
 * settings stay at their defaults. Each test fills a builder through a filter helper or its own
 * properties, calls Build, and then reads Where and Params. The constructor sets the static
 * ServiceContext.Current, which is state shared by every test in the process.
 */
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Progiciel.ServiceModel;
using Xunit;

namespace Lanlavik.PV.Common.Server.Tests;

// What the plot and islet queries take from filters left at their defaults: unset
// farm lists stay null, and a new islet filter writes a query.
public class FilterDefaultsTests
{
    /// <summary>
    /// xUnit makes a new instance for each fact, so this runs before every test and sets the shared
    /// static context to domain 7 again.
    /// </summary>
    public FilterDefaultsTests()
    {
        ServiceContext.Current = new ServiceContext { DomainId = 7 };
    }

    [Fact]
    public void APlotQueryOnFarmGroupsOnlySelectsTheirPlots()
    {
        Guid group = Guid.NewGuid();
        var qb = new PlotQueryBuilder();
        qb.Fields.Set("PV.Plot.Id");
        // Only FarmGroupIds is set and FarmIds is left null. One group must become an equality on
        // a scalar parameter. It must not produce "1 = 0", which is what an empty id list gives
        // (see QueryBuilderTests).
        PlotFilterHelper.SetFilterNoSync(qb, new PlotFilter { DefaultFilterSettings = new DefaultFilterSettings { FarmGroupIds = new List<Guid> { group } } });

        qb.Build();

        // A null FarmIds means no farm condition at all. An empty list would instead match no row.
        Assert.Null(qb.FarmIds);
        Assert.Contains("PV.Farm.FarmGroupId = @FarmGroupId", qb.Where);
        Assert.DoesNotContain("1 = 0", qb.Where);
        // With one group the Guid itself is the parameter value. The SNA test in QueryBuilderTests
        // shows that two groups become an IN over the table parameter @FarmGroupIds.
        Assert.Equal(group, qb.Params.Single(p => p.ParameterName == "@FarmGroupId").Value);
    }

    [Fact]
    public void AnIsletQueryFromANewFilterWithOnlyIdsSelectsThoseIslets()
    {
        Guid id = Guid.NewGuid();
        var filter = new IsletFilter();
        filter.Ids = new HashSet<Guid> { id };
        var qb = new IsletQueryBuilder();
        qb.Fields.Set("PV.Islet.Id");
        // The filter is new, with only Ids set, so its geometry choice stays at its default.
        IsletFilterHelper.SetFilter(qb, filter);

        qb.Build();

        // At Dont_Care the builder writes no "MapObjectId IS" condition, so islets are kept
        // whether or not they have a map object.
        Assert.Equal(GeometryFilter.Dont_Care, qb.GeometryFilter);
        Assert.Contains("PV.Islet.Id = @Id", qb.Where);
        Assert.DoesNotContain("MapObjectId IS", qb.Where);
        Assert.Equal(id, qb.Params.Single(p => p.ParameterName == "@Id").Value);
    }

    [Fact]
    public void IsletAndCadastralPlotQueriesWithNoGeometryModeAreBuiltWithoutAGeometryCondition()
    {
        Guid id = Guid.NewGuid();
        var islets = new IsletQueryBuilder();
        islets.Fields.Set("PV.Islet.Id");
        // ClearFilter resets the builder first, then Ids is set on the builder directly, without
        // any filter.
        IsletFilterHelper.ClearFilter(islets);
        islets.Ids = new List<Guid> { id };
        // GeometryFilter.None on the cadastral builder must also leave out any "MapObjectId IS"
        // condition.
        var cadastralPlots = new Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlotQueryBuilder { GeometryFilter = GeometryFilter.None, Ids = new List<Guid> { id } };
        cadastralPlots.Fields.Set("PV.CadastralPlot.Id");

        islets.Build();
        cadastralPlots.Build();

        Assert.Contains("PV.Islet.Id = @Id", islets.Where);
        Assert.DoesNotContain("MapObjectId IS", islets.Where);
        Assert.Contains("PV.CadastralPlot.Id = @Id", cadastralPlots.Where);
        Assert.DoesNotContain("MapObjectId IS", cadastralPlots.Where);
    }
}
