/*
 * Tests of the SQL text and parameters that the SNA, fertilising plot, cadastral plot, ZDH and
 * spreading unit query builders write. Each test fills a builder from a filter through its helper
 * and, where it checks SQL, calls Build before reading From, Where and Params. Lower-level cases
 * call QueryBuilderHelper and AreaFilterQueryHelper directly. The domain id comes from the static
 * ServiceContext.Current, so each class sets it before its builders run.
 */
using Lanlavik.IC.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Map.SNA;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Progiciel.ServiceModel;
using Microsoft.Data.SqlClient;
using Xunit;

namespace Lanlavik.PV.Common.Server.Tests;

// The SQL text and parameters the map and parcel query builders write from a business filter.
public class QueryBuilderTests
{
    public QueryBuilderTests()
    {
        ServiceContext.Current = new ServiceContext { DomainId = 7 };
    }

    [Fact]
    public void ASnaFilterBecomesJoinsAndConditionsOfTheSnaQuery()
    {
        // One farm, two farm groups, a harvest year, a sheet and a rectangle. Together they test
        // each kind of condition: scalar parameters, a table parameter for the groups, and a
        // joined table of bounding boxes.
        Guid farm = Guid.NewGuid(), group = Guid.NewGuid(), year = Guid.NewGuid(), sheet = Guid.NewGuid();
        var qb = new SnaQueryBuilder();
        // PV.Third.Label is among the fields, and the test expects an INNER JOIN to PV.Third along
        // with it.
        qb.Fields.Set("PV.Sna.Id", "PV.Third.Label");
        SnaFilterHelper.SetFilter(qb, new SnaFilter
        {
            DefaultFilterSettings = new DefaultFilterSettings { FarmIds = new List<Guid> { farm }, FarmGroupIds = new List<Guid> { group, Guid.NewGuid() }, HarvestYearId = year },
            GeometryBounding = new Rectangle2d(0, 0, 10, 10),
        }, sheet);

        qb.Build();

        Assert.Contains("FROM PV.Sna", qb.From);
        Assert.Contains("INNER JOIN PV.MapObject", qb.From);
        Assert.Contains("INNER JOIN PV.Farm", qb.From);
        Assert.Contains("INNER JOIN PV.Third", qb.From);
        Assert.Contains("PV.Sna.DomainId = @DomainId", qb.Where);
        Assert.Contains("PV.Sna.FarmId = @FarmId", qb.Where);
        Assert.Contains("PV.Sna.HarvestYearId = @HarvestYearId", qb.Where);
        Assert.Contains("PV.Farm.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)", qb.Where);
        Assert.Contains("PV.MapObject.SheetId = @SheetId", qb.Where);
        Assert.Contains("INNER JOIN @BoundingBoxes BB", qb.Where);
        var values = qb.Params.ToDictionary(p => p.ParameterName, p => p.Value);
        // The values are checked in a fixed order of names. 7 is the domain set in the
        // constructor, and the sheet is the Guid passed to SetFilter.
        Assert.Equal(new object[] { 7, farm, sheet, year }, new[] { "@DomainId", "@FarmId", "@SheetId", "@HarvestYearId" }.Select(n => values[n]));
        // Table-valued parameters are only checked by name, since their values are tables rather
        // than single Guids.
        Assert.Contains("@FarmGroupIds", values.Keys);
        Assert.Contains("@BoundingBoxes", values.Keys);
    }

    [Fact]
    public void ANullSnaFilterClearsTheBuilderButKeepsTheSheet()
    {
        Guid sheet = Guid.NewGuid();
        // The builder starts with a farm list and a sheet, to show which of the two a null filter
        // resets.
        var qb = new SnaQueryBuilder { FarmIds = new List<Guid> { Guid.NewGuid() }, SheetId = sheet };

        // The Guid passed here as the sheet is not what the builder keeps when the filter is null.
        // The assert below expects the original sheet.
        SnaFilterHelper.SetFilter(qb, null, Guid.NewGuid());

        Assert.Null(qb.FarmIds);
        Assert.Equal(sheet, qb.SheetId);
    }

    [Fact]
    public void AnEmptyIdListMatchesNoRowAndASingleIdIsAParameter()
    {
        var helper = new QueryBuilderHelper();
        helper.Reset();
        Guid id = Guid.NewGuid();

        // An empty list is written as "AND 1 = 0" and adds no parameter, so the query matches no
        // row.
        helper.WhereCondition("PV.Plot", "Id", new List<Guid>(), false);
        // With the flag true the condition also lets NULL through. A single id is written as "=
        // @FarmId" rather than as a list.
        helper.WhereCondition("PV.Plot", "FarmId", new List<Guid> { id }, true);

        string sql = helper.Sb.ToString();
        Assert.Contains("AND 1 = 0", sql);
        Assert.Contains("AND ((PV.Plot.FarmId IS NULL) OR (PV.Plot.FarmId = @FarmId))", sql);
        // Only one parameter exists, because the empty list in the first call added none.
        SqlParameter parameter = Assert.Single(helper.Params);
        Assert.Equal(id, parameter.Value);
    }

    /// <summary>
    /// -1 stands for an unset bound here. Min 10 with Max -1 gives only the "&gt;=" condition, and
    /// the reverse gives only "&lt;=". ISNULL counts a missing surface as 0.
    /// </summary>
    [Theory]
    [InlineData(10, -1, "ISNULL(PV.Plot.Surface, 0) >= 10")]
    [InlineData(-1, 2.5, "ISNULL(PV.Plot.Surface, 0) <= 2.5")]
    public void AnAreaFilterGivesOneConditionPerBoundSet(double min, double max, string expected)
    {
        var conditions = AreaFilterQueryHelper.Conditions(new AreaFilter { Min = (decimal)min, Max = (decimal)max }, "PV.Plot.Surface");

        Assert.Equal(expected, Assert.Single(conditions));
    }

    [Fact]
    public void AnEmptyAreaFilterGivesNoCondition()
    {
        // An AreaFilter left at its defaults gives an empty list, so no area condition is added.
        Assert.Empty(AreaFilterQueryHelper.Conditions(new AreaFilter(), "PV.Plot.Surface"));
    }

    [Fact]
    public void ASmallFertiPlotLoadIsRestrictedToItsIds()
    {
        Guid id = Guid.NewGuid();
        var qb = new Lanlavik.PV.Common.Fertilizing.FertiPlotQueryBuilder();
        qb.Fields.Set("PV.FertiPlot.Id");
        // At LoadingLevel.Small with Ids set, the query is restricted to those ids by a scalar
        // @Id.
        Lanlavik.PV.Common.Fertilizing.FertiPlotFilterHelper.SetFilterNoSync(qb, new Lanlavik.PV.Common.Fertilizing.FertiPlotFilter { LoadingLevel = LoadingLevel.Small, Ids = new HashSet<Guid> { id } });

        qb.Build();

        Assert.Contains("PV.FertiPlot.Id = @Id", qb.Where);
        Assert.Equal(id, qb.Params.Single(p => p.ParameterName == "@Id").Value);
    }

    [Fact]
    public void AFertiPlotQueryWithABoundingRectangleKeepsOnlyThePlotsMeetingIt()
    {
        // The rectangle is set straight on the builder, without a helper, and Build must still
        // join PV.MapObject.
        var qb = new Lanlavik.PV.Common.Fertilizing.FertiPlotQueryBuilder { GeometryBounding = new Rectangle2d(0, 0, 10, 10) };
        qb.Fields.Set("PV.FertiPlot.Id");

        qb.Build();

        Assert.Contains("JOIN PV.MapObject", qb.From);
        Assert.Contains("PV.MapObject.Xmax < @Left0", qb.Where);
        // Only names ending in 0 are kept, which are those the builder writes for this rectangle.
        // They must come in the order Bottom, Top, Left, Right.
        Assert.Equal(new[] { "@Bottom0", "@Top0", "@Left0", "@Right0" }, qb.Params.Select(p => p.ParameterName).Where(n => n.EndsWith("0")));
    }

    [Fact]
    public void TheCadastralPlotIdsOfASheetAreOnlyThoseOfThatSheet()
    {
        Guid sheet = Guid.NewGuid();
        var qb = new Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlotQueryBuilder();
        // A default filter, but the sheet passed here must reach a SheetId condition through a
        // join to PV.MapObject.
        Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlotFilterHelper.SetFilter(qb, new Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlotFilter(), sheet);
        qb.Fields.Set("PV.CadastralPlot.MapObjectId");

        qb.Build();

        Assert.Contains("JOIN PV.MapObject", qb.From);
        Assert.Contains("PV.MapObject.SheetId = @SheetId", qb.Where);
        Assert.Equal(sheet, qb.Params.Single(p => p.ParameterName == "@SheetId").Value);
    }
}

// The ZDH query: the synchronisation filter of an id-level load takes precedence over the default settings.
public class ZdhQueryBuilderTests
{
    /// <summary>
    /// At the id level the helper must take its ids and farm groups from SyncFilter. The farm in
    /// DefaultFilterSettings must not appear in the query.
    /// </summary>
    [Fact]
    public void AnIdLevelSyncFilterGivesTheIdsAndFarmGroupsAndTheDefaultSettingsAreIgnored()
    {
        // This class has no constructor, so the test sets the shared context itself.
        ServiceContext.Current = new ServiceContext { DomainId = 7 };
        Guid id = Guid.NewGuid(), group = Guid.NewGuid();
        var qb = new Lanlavik.PV.Common.Map.ZDH.ZDHQueryBuilder();
        qb.Fields.Set("PV.Zdh.Id");
        var filter = new FilterBase
        {
            FilterInfoLevels = FilterInfoLevels.FilterInfoIds,
            SyncFilter = new SyncFilter { IdsToLoad = new List<Guid> { id }, FarmGroupIds = new List<Guid> { group } },
            DefaultFilterSettings = new DefaultFilterSettings { FarmIds = new List<Guid> { Guid.NewGuid() } },
            MapFilter = new MapFilter(),
        };

        Lanlavik.PV.Common.Map.ZDH.ZdhFilterHelper.SetFilter(qb, filter, null);
        qb.Build();

        // FarmIds stays null even though the default settings held a farm. Those settings are
        // ignored at this level.
        Assert.Null(qb.FarmIds);
        // The farm group condition is on PV.Farm, so the join is needed even without any farm id.
        Assert.Contains("INNER JOIN PV.Farm", qb.From);
        Assert.Contains("PV.Zdh.Id = @Id", qb.Where);
        Assert.Contains("PV.Farm.FarmGroupId = @FarmGroupId", qb.Where);
        Assert.DoesNotContain("PV.Zdh.FarmId", qb.Where);
    }
}

// The spreading unit filter: the lookup's "none" choices become NULL matches.
public class SpreadingUnitFilterHelperTests
{
    /// <summary>
    /// In the lookup lists, the "none" entries must turn into the builder's Null flags and be
    /// removed from the id lists.
    /// </summary>
    [Fact]
    public void TheNoneChoicesOfLandLendersAndCulturalPracticesBecomeNullMatches()
    {
        Guid lender = Guid.NewGuid();
        var qb = new Lanlavik.PV.Common.Map.Spreading.SpreadingUnitQueryBuilder();

        Lanlavik.PV.Common.Map.Spreading.SpreadingUnitFilterHelper.SetFilter(qb, new Lanlavik.PV.Common.Map.Spreading.SpreadingUnitFilter
        {
            LandLenderIds = new List<Guid> { lender, Lanlavik.PV.Common.Lookup.LookupFilterBase.NoneValueGuidId },
            CulturalPracticeIds = new List<int> { 3, int.MaxValue },
            HavingGrassingGap = Lanlavik.PV.Common.Map.Spreading.HavingGrassingGaps.Yes,
        }, null);

        Assert.True(qb.LandLenderNull);
        // Only the real lender remains, so the NULL match and the id list are separate parts of
        // the query.
        Assert.Equal(new[] { lender }, qb.LandLenderIds);
        Assert.True(qb.CulturalPracticeNull);
        Assert.Equal(new[] { 3 }, qb.CulturalPracticeIds);
        Assert.True(qb.GrassingGap);
    }
}
