/*
 * Turns PlotFilter settings into the WHERE text and parameters of a PlotQueryBuilder. The filters
 * either go through PlotFilterHelper.SetFilterNoSync or are set on the builder directly. The tests
 * cover precedence between farms and farm groups, the kind bit mask, the area bound, the Id
 * loading level and the support filter.
 */
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Progiciel.ServiceModel;
using Xunit;

namespace Lanlavik.PV.Common.Server.Tests;

// The plot query from a plot filter: kinds as a bit mask, farms before farm groups, the area bounds.
public class PlotQueryBuilderTests
{
    public PlotQueryBuilderTests()
    {
        // Every query filters on DomainId, so each test first gets a context with domain 7.
        ServiceContext.Current = new ServiceContext { DomainId = 7 };
    }

    /// <summary>
    /// Selects only the plot id, applies the filter without syncing, and builds the query, so the
    /// WHERE text and parameters can be read back.
    /// </summary>
    private static PlotQueryBuilder Build(PlotFilter filter)
    {
        var qb = new PlotQueryBuilder();
        qb.Fields.Set("PV.Plot.Id");
        PlotFilterHelper.SetFilterNoSync(qb, filter);
        qb.Build();
        return qb;
    }

    [Fact]
    public void APlotFilterBecomesTheConditionsOfThePlotQuery()
    {
        Guid farm = Guid.NewGuid(), year = Guid.NewGuid();
        var filter = new PlotFilter
        {
            MapFilter = new MapFilter(),
            DefaultFilterSettings = new DefaultFilterSettings { FarmIds = new List<Guid> { farm }, FarmGroupIds = new List<Guid> { Guid.NewGuid() }, HarvestYearId = year },
            Area = new AreaFilter { Min = 2 },
        };
        // Main must become the mask 1 in the kind condition.
        filter.PlotFilterSettings.Kinds = PVPlotKinds.Main;

        PlotQueryBuilder qb = Build(filter);

        Assert.Contains("FROM PV.Plot", qb.From);
        Assert.Contains("PV.Plot.DomainId = @DomainId", qb.Where);
        Assert.Contains("PV.Plot.FarmId = @FarmId", qb.Where);
        // With farms given, the farm group list is ignored.
        Assert.DoesNotContain("FarmGroupId", qb.Where);
        Assert.Contains("PV.Plot.HarvestYearId = @HarvestYearId", qb.Where);
        Assert.Contains("AND (PV.Plot.PVPlotKindId & 1) <> 0", qb.Where);
        // Area Min 2 must become a lower bound of 2.
        Assert.Contains(">= 2", qb.Where);
        Assert.Equal(farm, qb.Params.Single(p => p.ParameterName == "@FarmId").Value);
    }

    [Fact]
    public void WithNothingSelectedOnTheMapTracesAreLeftOutAndAllOtherKindsGiveNoCondition()
    {
        // An empty map filter leaves Kinds at ActivePlot, which writes no kind condition at all.
        PlotQueryBuilder qb = Build(new PlotFilter { MapFilter = new MapFilter() });

        Assert.Equal(PVPlotKinds.ActivePlot, qb.Kinds);
        Assert.DoesNotContain("PVPlotKindId", qb.Where);
    }

    [Fact]
    public void AtIdLevelOnlyTheIdsAreKept()
    {
        Guid id = Guid.NewGuid();

        // At the Id loading level the farm list is dropped and only the id condition is kept.
        PlotQueryBuilder qb = Build(new PlotFilter
        {
            LoadingLevel = LoadingLevel.Id,
            Ids = new HashSet<Guid> { id },
            DefaultFilterSettings = new DefaultFilterSettings { FarmIds = new List<Guid> { Guid.NewGuid() } },
        });

        Assert.Null(qb.FarmIds);
        Assert.Contains("PV.Plot.Id = @Id", qb.Where);
    }

    [Fact]
    public void AWholeCropCycleQueryKeepsItsSupportFilter()
    {
        Guid support = Guid.NewGuid();
        // Here the builder is set up directly, with a whole crop cycle, ids and supports. The
        // support condition and its parameter must survive.
        var qb = new PlotQueryBuilder { CropCycleComplete = true, Ids = new List<Guid> { Guid.NewGuid() }, SupportIds = new List<Guid> { support } };
        qb.Fields.Set("PV.Plot.Id");

        qb.Build();

        Assert.Contains("PV.Plot.SupportId = @SupportId", qb.Where);
        Assert.Equal(support, qb.Params.Single(p => p.ParameterName == "@SupportId").Value);
    }
}
