/*
 * Checks client map pieces. The sheet and object business kind lookups load once through
 * ILoadMapService and then filter and sort in memory. IntervalsGenerator cuts a numeric range into
 * coloured legend bands. CoordinateParser reads typed coordinates in three notations.
 * VirtualSheetSourceContent.Store puts downloaded WFS features on a sheet of a PVMapEngine. Each
 * service is replaced by a ServiceFake contract registered in ServiceProvider.Instance before the
 * provider using it is built.
 */
using Lanlavik.IC.Core.Geometries;
using System.Drawing;
using Lanlavik.Data;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Config;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.ServiceModel;
using Xunit;

namespace Lanlavik.PV.Core.Client.Tests;

public class MapClientTests
{
    /// <summary>
    /// Builds a lookup sheet with a fresh id; its business kind decides on which maps the sheet is
    /// listed.
    /// </summary>
    private static LookupSheet Sheet(string name, SheetBusinessKindKind kind) => new LookupSheet
    {
        Id = Guid.NewGuid(),
        Name = name,
        SheetBusinessKind = new SheetBusinessKind { SheetBusinessKindKind = kind }
    };

    [Fact]
    public void SheetLookup_LoadsEverySheetOnce_ThenFiltersAccentsMapAndHiddenSheets_SortedByName()
    {
        LookupSheet orchard = Sheet("Verger", SheetBusinessKindKind.CropPlot);
        LookupSheet softWheat = Sheet("blé tendre", SheetBusinessKindKind.CropPlot);
        LookupSheet durum = Sheet("Blé dur", SheetBusinessKindKind.CropPlot);
        LookupSheet planning = Sheet("Blé planning", SheetBusinessKindKind.PlanningRea);
        var (service, fake) = ServiceFake<ILoadMapService>.Create();
        fake.Answer(nameof(ILoadMapService.LoadSheets), args =>
        {
            // The second argument of LoadSheets is an out result; an empty BusinessResult reports
            // success.
            args[1] = new BusinessResult();
            return new LookupSheetCollection { orchard, softWheat, durum, planning };
        });
        ServiceProvider.Instance.Register(service);
        var provider = new LookupSheetDataProvider();

        // On the GeoSituation map the search "ble" keeps both wheat sheets but not the PlanningRea
        // sheet, and Verger does not match.
        List<LookupSheet> wheat = provider.GetEntities(new LookupSheetFilter { FilterValue = "ble", MapId = (int)MapKind.GeoSituation }, out BusinessResult br).ToList();
        // With no text and no map id, only the hidden orchard is dropped.
        List<LookupSheet> notHidden = provider.GetEntities(new LookupSheetFilter { SheetsToHideIds = new HashSet<Guid> { orchard.Id } }, out _).ToList();

        Assert.True(br.IsSuccess);
        // Accents and case are ignored; the planning sheet shows on the planning map only; the names are sorted.
        Assert.Equal(new[] { "Blé dur", "blé tendre" }, wheat.Select(s => s.Name));
        // The sort ignores case and accents, so "Blé planning" falls between "Blé dur" and "blé
        // tendre".
        Assert.Equal(new[] { "Blé dur", "Blé planning", "blé tendre" }, notHidden.Select(s => s.Name));
        // One service call serves both reads, and the indexer finds a sheet by id in that same
        // loaded set.
        Assert.Equal(1, fake.Calls[nameof(ILoadMapService.LoadSheets)]);
        Assert.Same(durum, provider[durum.Id]);
    }

    [Fact]
    public void NumericLegendIntervals_SplitTheRangeByTheIncrement_WithColoursBetweenTheEnds()
    {
        var generator = new IntervalsGenerator
        {
            MinValue = 0m,
            MaxValue = 10m,
            Increment = 4m,
            MinAspect = new Aspect { AspectSurface = new AspectSurface { FillColor = Color.FromArgb(255, 0, 0), LineColor = Color.Black } },
            MaxAspect = new Aspect { AspectSurface = new AspectSurface { FillColor = Color.FromArgb(255, 255, 0), LineColor = Color.Black } }
        };

        generator.Execute();

        // 10 / 4 rounds to 3 bands; the last one stops at the maximum.
        Assert.Equal(new decimal?[] { 0m, 4m, 8m }, generator.Intervals.Select(i => i.Min));
        Assert.Equal(new decimal?[] { 4m, 8m, 10m }, generator.Intervals.Select(i => i.Max));
        // The fill colours go from red towards yellow, each band its own aspect.
        Assert.Equal(new[] { 64, 128, 191 }, generator.Intervals.Select(i => (int)i.Aspect.AspectSurface.FillColor.G));
        // Each band's aspect and its surface share one id, and the three ids differ, so no band
        // reuses another's aspect.
        Assert.All(generator.Intervals, i => Assert.Equal(i.Aspect.Id, i.Aspect.AspectSurface.Id));
        Assert.Equal(3, generator.Intervals.Select(i => i.Aspect.Id).Distinct().Count());

        // An increment larger than the range, or an inverted range, gives no intervals.
        generator.Increment = 11m;
        generator.Execute();
        // A run that makes no band sets Intervals to null rather than keeping the previous bands.
        Assert.Null(generator.Intervals);
        generator.Increment = 4m;
        // A minimum of 12 above the maximum of 10 inverts the range.
        generator.MinValue = 12m;
        generator.Execute();
        Assert.Null(generator.Intervals);
    }

    [Fact]
    public void ObjectBusinessKindLookup_KeepsTheSheetKindsObjectsOfTheGeometriesAsked_AndTheNamesStartingAsTyped()
    {
        Guid sheetKindId = Guid.NewGuid();
        // Every kind belongs to sheetKindId unless another sheet kind is passed.
        LookupObjectBusinessKind Kind(string name, GeometryType geometry, Guid? sheetKind = null) =>
            new() { Id = Guid.NewGuid(), Name = name, GeometryType = geometry, SheetBusinessKindId = sheetKind ?? sheetKindId };
        LookupObjectBusinessKind meadow = Kind("Prairie", GeometryType.Polygon);
        LookupObjectBusinessKind field = Kind("Parcelle", GeometryType.Polygon);
        LookupObjectBusinessKind well = Kind("Puits", GeometryType.Point);
        LookupObjectBusinessKind otherSheet = Kind("Prairie voisine", GeometryType.Polygon, Guid.NewGuid());
        var (service, fake) = ServiceFake<ILoadMapService>.Create();
        fake.Answer(nameof(ILoadMapService.LoadObjectBusinessKinds), _ =>
            new BusinessResult<LookupObjectBusinessKindCollection>(new LookupObjectBusinessKindCollection { meadow, field, well, otherSheet }));
        ServiceProvider.Instance.Register(service);
        var provider = new LookupObjectBusinessKindDataProvider();

        List<LookupObjectBusinessKind> surfaces = provider.GetEntities(new LookupObjectBusinessKindFilter
        {
            SheetBusinessKindId = sheetKindId, OnlyAssociated = true, ObjectKinds = new List<GeometryType> { GeometryType.Polygon }
        }, out BusinessResult br).ToList();
        // The typed text loses its accents; the names are compared from their start, whatever the case.
        List<LookupObjectBusinessKind> typed = provider.GetEntities(new LookupObjectBusinessKindFilter
        {
            SheetBusinessKindId = sheetKindId, OnlyAssociated = true, FilterValue = "prâ"
        }, out _).ToList();

        Assert.True(br.IsSuccess);
        // The point kind and the kind of the other sheet kind are left out; meadow and field keep
        // the service's order.
        Assert.Equal(new[] { meadow, field }, surfaces);
        // Prairie and Prairie voisine start with "pra" once the circumflex is dropped; Parcelle
        // and Puits do not.
        Assert.Equal(new[] { meadow, otherSheet }, typed);
    }

    [Fact]
    public void CoordinateParser_ReadsDecimalPlanarAndSexagesimalCoordinates()
    {
        // Surrounding spaces are ignored; the first number is read as latitude and the second as
        // longitude, so X is -1.25 and Y is 45.5.
        Assert.True(CoordinateParser.TryParse(" 45.5, -1.25 ", out var decimalPos, out var decimalKind));
        Assert.Equal(Lanlavik.PV.Core.Map.SideBar.Create.ProjSystemType.GeographicDecimal, decimalKind);
        Assert.Equal((-1.25, 45.5), (decimalPos.X, decimalPos.Y));

        // A pair of large numbers with no comma is read as planar X and Y, in the order given.
        Assert.True(CoordinateParser.TryParse("652000 6862000", out var planarPos, out var planarKind));
        Assert.Equal(Lanlavik.PV.Core.Map.SideBar.Create.ProjSystemType.Planar, planarKind);
        Assert.Equal((652000d, 6862000d), (planarPos.X, planarPos.Y));

        // 3d 30' is 3 + 30/60 = 3.5 degrees; W makes it negative and puts it on X, while 45d N
        // goes to Y.
        Assert.True(CoordinateParser.TryParse("3d 30' W, 45d N", out var dmsPos, out var dmsKind));
        Assert.Equal(Lanlavik.PV.Core.Map.SideBar.Create.ProjSystemType.GeographicDms, dmsKind);
        Assert.Equal((-3.5, 45d), (dmsPos.X, dmsPos.Y));

        // 75 minutes is out of range, so the whole text is refused.
        Assert.False(CoordinateParser.TryParse("45d 75' N, 3d E", out _, out _));
    }

    [Fact]
    public void NumericLegendIntervals_CoverTheWholeRange_WhenTheLastStepIsShort()
    {
        var generator = new IntervalsGenerator
        {
            MinValue = 0m,
            MaxValue = 10m,
            Increment = 3m,
            MinAspect = new Aspect { AspectSurface = new AspectSurface { FillColor = Color.Red, LineColor = Color.Black } },
            MaxAspect = new Aspect { AspectSurface = new AspectSurface { FillColor = Color.Yellow, LineColor = Color.Black } }
        };

        generator.Execute();

        // 10 / 3 makes a fourth, shorter band from 9 to 10, so no value of the range is left without a colour.
        Assert.Equal(new decimal?[] { 0m, 3m, 6m, 9m }, generator.Intervals.Select(i => i.Min));
        Assert.Equal(new decimal?[] { 3m, 6m, 9m, 10m }, generator.Intervals.Select(i => i.Max));
    }

    [Fact]
    public void VirtualSheetStore_DropsTheFeaturesOfAGeometryWithNoBusinessKind_AndLoadsTheOthers()
    {
        // Builds a WFS feature with one geometry under the key "geom", going from WKT through WKB
        // and tagged EPSG:3857.
        static Lanlavik.IC.Core.Web.Wfs.Feature Feature(string gmlId, string wkt)
        {
            var feature = new Lanlavik.IC.Core.Web.Wfs.Feature(gmlId);
            byte[] wkb = new NetTopologySuite.IO.WKBWriter().Write(new NetTopologySuite.IO.WKTReader().Read(wkt));
            feature.Geometries.Add(new KeyValuePair<string, GeometryBase>("geom", GeometryBase.FromWKB(wkb, "EPSG:3857")));
            return feature;
        }
        var engine = new PVMapEngine(new Lanlavik.IC.Core.MapEngine());
        Guid sheetId = Guid.NewGuid();
        // The sheet source knows a kind for surfaces only: a downloaded well (a point) has none.
        var surfaces = new ObjectBusinessKind { Id = Guid.NewGuid(), GeometryType = GeometryType.Polygon, Aspect = new Aspect { Id = Guid.NewGuid() } };
        var content = new Lanlavik.PV.Core.Map.Loading.VirtualSheetSourceContent(engine, null, null, new[] { surfaces });
        // Reset names the sheet that Store then writes to, as the Get(sheetId) below shows.
        content.Reset(sheetId);
        var mapped = new Dictionary<string, Guid>();

        content.Store(new List<Lanlavik.IC.Core.Web.Wfs.Feature>
        {
            Feature("well.1", "POINT(5 5)"),
            Feature("parcel.1", "POLYGON((0 0, 10 0, 10 10, 0 10, 0 0))")
        }, mapped);

        // Only the parcel gets an id in the map; the point, whose geometry has no kind, is neither
        // mapped nor stored.
        Assert.Equal("parcel.1", Assert.Single(mapped).Key);
        // The stored geometry takes the aspect of its business kind.
        Assert.Equal(surfaces.Aspect.Id, engine.Content.Map.Sheets.Get(sheetId).Get(mapped["parcel.1"]).IdAspect);
    }
}
