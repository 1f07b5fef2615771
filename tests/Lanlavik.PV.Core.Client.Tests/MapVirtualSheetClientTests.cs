/*
 * Checks VirtualSheetSourceContent, which turns WFS features into engine geometries. Store places
 * each feature whose kind has an aspect onto the sheet named by Reset. It records the new id under
 * the feature's gml id and keeps the feature's properties and kind under that new id. The static
 * Cleanup rewrites feature geometries in place.
 */
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Web.Wfs;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Loading;
using NetTopologySuite.IO;
using Xunit;
using GeometryType = Lanlavik.IC.Core.Geometries.GeometryType;

namespace Lanlavik.PV.Core.Client.Tests;

public class MapVirtualSheetClientTests
{
    private static GeometryBase Geometry(string wkt) => GeometryBase.FromWKB(new WKBWriter().Write(new WKTReader().Read(wkt)), "EPSG:3857");

    private static Feature Feature(string gmlId, string wkt, params (string Name, string Value)[] properties)
    {
        var feature = new Feature(gmlId);
        feature.Geometries.Add(new KeyValuePair<string, GeometryBase>("geom", Geometry(wkt)));
        foreach (var (name, value) in properties)
            feature.Properties.Add(new KeyValuePair<string, string>(name, value));
        return feature;
    }

    [Fact]
    public void Store_LoadsTheFeaturesOfAnAspectedKindOnTheSheet_AndMapsTheirGmlIds()
    {
        var engine = new PVMapEngine(new MapEngine());
        Guid sheetId = Guid.NewGuid();
        var surfaces = new ObjectBusinessKind { Id = Guid.NewGuid(), GeometryType = GeometryType.Polygon, Aspect = new Aspect { Id = Guid.NewGuid() } };
        var points = new ObjectBusinessKind { Id = Guid.NewGuid(), GeometryType = GeometryType.Point, Aspect = new Aspect { Id = Guid.Empty } };
        var content = new VirtualSheetSourceContent(engine, null, null, new[] { surfaces, points });
        content.Reset(sheetId);
        var mapped = new Dictionary<string, Guid>();

        content.Store(new List<Feature>
        {
            Feature("parcel.1", "POLYGON((0 0, 10 0, 10 10, 0 10, 0 0))", ("NAME", "Les Prés")),
            // A point: its kind has no aspect, so it is not drawn.
            Feature("well.1", "POINT(5 5)")
        }, mapped);

        // The content takes the SRS of the stored features.
        Assert.Equal("EPSG:3857", content.SrsId);
        Guid parcelId = Assert.Single(mapped).Value;
        Assert.Equal("parcel.1", mapped.Keys.Single());
        // The mapped id is the one under which the parcel was stored on the sheet.
        GeometryRef stored = engine.Content.Map.Sheets.Get(sheetId).Get(parcelId);
        Assert.Equal(surfaces.Aspect.Id, stored.IdAspect);
        // A 10 × 10 square, so its area is 100, compared to 6 decimals.
        Assert.Equal(100d, stored.Geometry.Area(), 6);
        // The feature's properties stay reachable through the new id.
        Assert.Equal("Les Prés", content.Items[parcelId].Properties.Single(item => item.Key == "NAME").Value);
        // The kind is found again from the new id, as the same instance.
        Assert.Same(surfaces, content.GetObjectBusinessKind(parcelId));
    }

    [Fact]
    public void Cleanup_CancelsTheOverlapOfAFeaturesOwnParts_AndLeavesOtherGeometries()
    {
        // Two squares of 100 overlapping by 50: even-odd, the overlap is taken out of both.
        var overlapping = Feature("zone.1", "MULTIPOLYGON(((0 0, 10 0, 10 10, 0 10, 0 0)), ((5 0, 15 0, 15 10, 5 10, 5 0)))");
        var line = Feature("road.1", "LINESTRING(0 0, 10 10)");

        VirtualSheetSourceContent.Cleanup(new List<Feature> { overlapping, line });

        // Each square is 100 and they share 5 × 10 = 50; removing the shared part from both leaves
        // 50 + 50 = 100, not the union's 150.
        Assert.Equal(100d, overlapping.Geometries[0].Value.Area(), 6);
        Assert.Equal("geom", overlapping.Geometries[0].Key);
        // The line is left as it was: from (0,0) to (10,10) its length is √200.
        Assert.Equal(Math.Sqrt(200d), line.Geometries[0].Value.Length(), 6);
    }
}
