/*
 * Converts an imported plot's map object, whose geometry is stored as WKB bytes, into a geographic
 * object through a static import method. The test checks the id, aspect, geometry, label text,
 * visibility and position on a polygon and on a line. The polygon's area shows the bytes were read
 * back as the same shape. The line shows that a label alone does not make the label visible.
 */
using Lanlavik.IC.Common;
using Lanlavik.IC.Core;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Core.Import;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using Xunit;

namespace Lanlavik.PV.Core.Server.Tests;

/// <summary>
/// The import compares the imported plots' map objects as geographic objects: the geometry read from its binary form,
/// the label shown on surfaces only, at the position the map object gives.
/// </summary>
public class ImportMapObjectConversionTests
{
    private static readonly GeometryFactory Factory = new GeometryFactory();

    [Fact]
    public void A_plot_map_object_becomes_a_geographic_object_labelled_where_it_says_and_a_line_gets_no_visible_label()
    {
        var id = Guid.NewGuid();
        var aspect = Guid.NewGuid();
        // A closed ring, first and last points equal, of a 10 by 10 square, so its area is 100.
        var square = Factory.CreatePolygon(new[] { new Coordinate(0, 0), new Coordinate(0, 10), new Coordinate(10, 10), new Coordinate(10, 0), new Coordinate(0, 0) });
        // SrsId is set but not asserted.
        var plot = new PVMapObject
        {
            Id = id,
            IdAspect = aspect,
            Wkb = new WKBWriter().Write(square),
            SrsId = "EPSG:2154",
            Label = "Grand champ",
            LabelPosition = new Common.Map.Labels.LabelPosition { Anchor = new Point2d(5, 5), Base = new Point2d(6, 5) },
        };
        // The line has a label but no label position.
        var hedge = new PVMapObject { Id = Guid.NewGuid(), Wkb = new WKBWriter().Write(Factory.CreateLineString(new[] { new Coordinate(0, 0), new Coordinate(10, 0) })), Label = "Haie" };

        GeoObject geoPlot = ImportService.PVMapObjectToGeoObject(plot);
        GeoObject geoHedge = ImportService.PVMapObjectToGeoObject(hedge);

        Assert.Equal(id, geoPlot.Id);
        Assert.Equal(aspect, geoPlot.IdAspect);
        // An area of exactly 100 shows the WKB bytes were read back as the same polygon.
        Assert.Equal(100, geoPlot.Geometry.Geometry.Area);
        Assert.True(geoPlot.LabelVisible);
        Assert.Equal("Grand champ", geoPlot.Label.Text);
        Assert.Equal(new Point2d(5, 5), geoPlot.LabelPosition.Anchor);
        Assert.Equal(new Point2d(6, 5), geoPlot.LabelPosition.Base);
        // The line's label stays hidden and, with no position given, LabelPosition stays null.
        Assert.False(geoHedge.LabelVisible);
        Assert.Null(geoHedge.LabelPosition);
    }
}
