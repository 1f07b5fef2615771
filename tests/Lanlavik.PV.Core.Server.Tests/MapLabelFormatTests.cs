/*
 * Tests the label formatters, which read columns of a data record by ordinal and produce text or
 * null. One helper turns named, typed values into a one-row data reader positioned on that row.
 * Another builds the WKB of a square whose area is known, so area results can be traced by hand.
 * The constructor sets the invariant culture so that numbers use a dot as the decimal separator.
 */
using System.Data;
using Xunit;
using System.Globalization;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Labels;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;

namespace Lanlavik.PV.Core.Server.Tests;

/// <summary>
/// The parts of a map object's label, each read from the label query's record.
/// </summary>
public class MapLabelFormatTests
{
    /// <summary>
    /// xUnit creates a new instance of the class for each test, so this runs before every test.
    /// </summary>
    public MapLabelFormatTests()
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
    }

    private static IDataRecord Record(params (string Name, Type Type, object Value)[] columns)
    {
        var table = new DataTable();
        foreach (var column in columns)
        {
            table.Columns.Add(column.Name, column.Type);
        }

        // Null values become DBNull, so a missing column value reads the way it does from a
        // database reader.
        table.Rows.Add(columns.Select(c => c.Value ?? DBNull.Value).ToArray());
        var reader = table.CreateDataReader();
        // Read moves the reader onto the single row, so the reader can be returned as that row's
        // record.
        reader.Read();
        return reader;
    }

    private static byte[] Square(double side)
    {
        // The ring ends on its first coordinate because a polygon shell must be closed.
        var polygon = new GeometryFactory().CreatePolygon(new[]
        {
            new Coordinate(0, 0), new Coordinate(side, 0), new Coordinate(side, side), new Coordinate(0, side), new Coordinate(0, 0),
        });
        return new WKBWriter().Write(polygon);
    }

    [Fact]
    public void StringFormat_applies_the_format_and_gives_null_for_an_empty_text()
    {
        // "N2" rounds 12.345 to 12.35 under the invariant culture.
        Assert.Equal("12.35", new StringFormat(0, "N2").Format(Record(("Value", typeof(decimal), 12.345m))));
        Assert.Null(new StringFormat(0, null).Format(Record(("Code", typeof(string), ""))));
    }

    [Fact]
    public void UnitFormat_adds_the_unit_after_a_space_and_drops_the_whole_part_for_a_null_value()
    {
        var format = new UnitFormat(0, new LiteralFormat("N1"), new LiteralFormat("ha"));
        // The unit text comes after one space. With a null unit literal, as on the next line,
        // nothing is appended.
        Assert.Equal("12.5 ha", format.Format(Record(("Area", typeof(decimal), 12.5m))));
        Assert.Equal("12.5", new UnitFormat(0, new LiteralFormat("N1"), new LiteralFormat(null)).Format(Record(("Area", typeof(decimal), 12.5m))));
        Assert.Null(format.Format(Record(("Area", typeof(decimal), null))));
    }

    [Fact]
    public void AreaWkbFormat_gives_the_geometry_area_times_the_factor()
    {
        var format = new AreaWkbFormat(0, 1, 0.0001, "{0:0.00} ha");
        // A square of side √25000 has an area of 25000. Times the factor 0.0001 that gives 2.5,
        // written as "2.50 ha".
        Assert.Equal("2.50 ha", format.Format(Record(("Wkb", typeof(byte[]), Square(Math.Sqrt(25000))), ("SrsId", typeof(string), "EPSG:2154"))));
        Assert.Null(format.Format(Record(("Wkb", typeof(byte[]), null), ("SrsId", typeof(string), null))));
    }

    [Fact]
    public void AreaWkbFormat_takes_an_srs_index_of_minus_one_as_no_srs()
    {
        // -1 stands in the srs ordinal's place, and the record has only the Wkb column. The area
        // still comes out as 2.50.
        var format = new AreaWkbFormat(0, -1, 0.0001, "{0:0.00} ha");
        Assert.Equal("2.50 ha", format.Format(Record(("Wkb", typeof(byte[]), Square(Math.Sqrt(25000))))));
    }

    [Fact]
    public void IAESETFormatter_weights_each_infrastructure_kind_by_its_measure()
    {
        // Iae puts Wkb, SrsId, IAEKindId, Coefficient, SIELength and SIESurface at ordinals 0 to
        // 5, the same order as the first six arguments.
        var format = new IAESETFormatter(0, 1, 2, 3, 4, 5, 1, "{0:0.##}");
        IDataRecord Iae(object kind) => Record(
            ("Wkb", typeof(byte[]), Square(10)), ("SrsId", typeof(string), "EPSG:2154"), ("IAEKindId", typeof(int), kind),
            ("Coefficient", typeof(decimal), 0.5m), ("SIELength", typeof(decimal), 0.02m), ("SIESurface", typeof(decimal), 3m));

        // With a 10 by 10 square (area 100), coefficient 0.5, length 0.02 and surface 3, each kind
        // gives its own figure. Area protection gives 0.5, a riparian buffer 200000 and shared
        // fallow land 1.5.
        Assert.Equal("0.5", format.Format(Iae((int)AnimalEscapeKind.AreaProtection)));
        Assert.Equal("200000", format.Format(Iae((int)AnimalEscapeKind.RiparianBuffer)));
        Assert.Equal("1.5", format.Format(Iae((int)AnimalEscapeKind.FallowLandShared)));
        // An unknown kind id (99) gives 100, the square's area, and a null kind gives 0.
        Assert.Equal("100", format.Format(Iae(99)));
        Assert.Equal("0", format.Format(Iae(null)));
    }
}
