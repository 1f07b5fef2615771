/*
 * Tests of spreading code on the client: the check that every farm's advices are closed, the
 * computing of excluded areas from zones, and the copying of WFS features onto retrieval zones as
 * causes. Square builds the geometries as square polygons from WKT in EPSG:2154, and private steps
 * are reached through reflection.
 */
using Lanlavik.Data;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common.Advice;
using Lanlavik.PV.Core;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Map.Spreading.Compute;
using Lanlavik.ServiceModel;
using NetTopologySuite.IO;
using Xunit;

namespace Lanlavik.PV.Core.Client.Tests;

public class SpreadingClientTests
{
    [Fact]
    public void AllAdvicesClosed_IsFalseWhenOneFarmHasTwoClosedAdvicesAndTheOtherNone()
    {
        Guid twice = Guid.NewGuid(), none = Guid.NewGuid();
        var (contract, fake) = ServiceFake<IAdviceService>.Create();
        // The fake gives two advices of farm twice whenever the filter names that farm, and none
        // for farm none. Asked for both farms, the load returns two advices while one farm has
        // none, so counting advices against farms would wrongly report all closed.
        fake.Answer(nameof(IAdviceService.LoadAdvices), args =>
        {
            var filter = (AdviceFilter)args[0]!;
            var advices = new AdviceCollection();
            if (filter.DefaultFilterSettings.FarmIds.Contains(twice))
            {
                advices.Add(new Lanlavik.PV.Common.Advice.Advice { FarmId = twice });
                advices.Add(new Lanlavik.PV.Common.Advice.Advice { FarmId = twice });
            }
            return new BusinessResult<AdviceCollection>(advices);
        });
        ServiceProvider.Instance.Register(contract);

        // With both farms the answer is false because none has no advice; with twice alone it is
        // true.
        Assert.False(UpdatePlotSpeTool.AllAdvicesClosed(new List<Guid> { twice, none }));
        Assert.True(UpdatePlotSpeTool.AllAdvicesClosed(new List<Guid> { twice }));
    }

    [Fact]
    public void ExcludedAreaComputer_LinksASinglePolygonAreaOnlyToTheZonesOverlappingIt()
    {
        var kind = new SurfaceKind(Guid.NewGuid(), 1, default(Lanlavik.PV.Common.Map.ObjectKind), default(Lanlavik.PV.Common.Map.ObjectKind));
        // The target covers 0 to 10 on both axes. inside spans 2 to 7 and overlaps it; outside
        // spans 20 to 25 and does not.
        var inside = new Zone(Guid.NewGuid(), Square(2, 2, 5), null, kind, 10d);
        var outside = new Zone(Guid.NewGuid(), Square(20, 20, 5), null, kind, 10d);
        var result = new Result(new SpreadingTarget(Guid.NewGuid(), Square(0, 0, 10), 100m, Guid.NewGuid(), Guid.NewGuid(), Lanlavik.PV.Common.Map.Spreading.SpreadingAbilities.Enabled));
        result.Zones.Add(inside);
        result.Zones.Add(outside);

        new ExcludedAreaComputer().Execute(result);

        // There must be exactly one area, kept as a single Polygon, linked to inside only.
        ExcludedArea area = Assert.Single(result.ExcludedAreas.Values());
        Assert.IsType<Polygon>(area.Geometry);
        Assert.Equal(new IExclusionZone[] { inside }, area.Zones);
    }

    [Fact]
    public void WfsCauseCopy_GivesALaterZoneTheFeature_ThatOnlyLayInTheBoxOfAnEarlierZoneOfTheGroup()
    {
        var tool = new Lanlavik.PV.Core.Map.Spreading.CauseCopying.WfsObjectCauseCopyTool();
        var surfaces = new Lanlavik.PV.Common.Map.LookupObjectBusinessKind { Id = Guid.NewGuid(), GeometryType = Lanlavik.IC.Core.Geometries.GeometryType.Polygon };
        Guid farmGroup = Guid.NewGuid();
        // An L-shaped zone whose box holds the pond without touching it, then a zone of the same group around the pond.
        var lShaped = new Lanlavik.PV.Core.Map.Spreading.CauseCopying.ExtendedRetrievalZone { FarmGroupId = farmGroup, Geo = GeometryBase.FromGeometry(new WKTReader().Read("POLYGON((0 0, 10 0, 10 2, 2 2, 2 10, 0 10, 0 0))"), "EPSG:2154") };
        var around = new Lanlavik.PV.Core.Map.Spreading.CauseCopying.ExtendedRetrievalZone { FarmGroupId = farmGroup, Geo = Square(5, 5, 4) };
        // The pond square spans 6 to 8. It stays clear of the L, whose arms stop at 2, yet lies in
        // the L's 0 to 10 box and inside around's 5 to 9 square.
        var pond = new Lanlavik.IC.Core.Web.Wfs.Feature("pond.1");
        pond.Geometries.Add(new KeyValuePair<string, GeometryBase>("geom", Square(6, 6, 2)));
        var response = new Lanlavik.IC.Core.Web.Wfs.WfsClient.Response(Lanlavik.IC.Core.Web.WebResponseErrors.Success, string.Empty, default, null);
        response.FeatureCollection.Members.Add(pond);
        var generateCause = typeof(Lanlavik.PV.Core.Map.Spreading.CauseCopying.WfsObjectCauseCopyTool).GetMethod("GenerateCause", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!;

        // Both zones get the same response, in order, so the feature skipped for lShaped must
        // still reach around, and be generated just once.
        generateCause.Invoke(tool, new object[] { new[] { surfaces }, lShaped, response });
        generateCause.Invoke(tool, new object[] { new[] { surfaces }, around, response });

        Assert.Equal("pond.1", Assert.Single(tool.GeneratedCauses).SourceId);
    }

    private static GeometryBase Square(double x, double y, double side)
    {
        // Invariant formatting keeps a dot as the decimal separator whatever the culture, and the
        // ring repeats its first corner to close. Example: Square(2, 2, 5) gives the ring 2 2, 7
        // 2, 7 7, 2 7, 2 2.
        return GeometryBase.FromGeometry(new WKTReader().Read(FormattableString.Invariant(
            $"POLYGON(({x} {y}, {x + side} {y}, {x + side} {y + side}, {x} {y + side}, {x} {y}))")), "EPSG:2154");
    }
}
