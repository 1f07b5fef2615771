/*
 * Checks the rows that MapObjectDataTable and LabelPositionTableTypeFactory produce for the saves.
 * Insert appends one row per map object and turns the "EPSG:n" text of SrsId into the integer n.
 * It stores the bounding rectangle as four double columns and the WKB bytes unchanged. An object
 * in a system that is not accepted is refused with ArgumentException, and no row is added for it.
 * The label position factory creates and fills its table in a single call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Lanlavik.IC.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Labels;
using Lanlavik.PV.Core.Map;
using Xunit;

namespace Lanlavik.PV.Core.Server.Tests;

/// <summary>
/// The table-valued parameters the map objects and their label positions are saved with: the stored id of each object's
/// spatial reference system, its bounds and geometry; the domain and the anchor and base of each label position.
/// </summary>
public class MapObjectTableTypeTests
{
    [Fact]
    public void Map_object_rows_store_the_id_of_each_objects_spatial_reference_system_its_bounds_and_geometry()
    {
        var sheetId = Guid.NewGuid();
        // Left, Bottom, Right and Top of the bounds become Xmin, Ymin, Xmax and Ymax.
        var lambert = new PVMapObject
        {
            Id = Guid.NewGuid(),
            SrsId = "EPSG:2154",
            Bounding = new Rectangle2d { Left = 650000, Bottom = 6860000, Right = 650100, Top = 6860050 },
            Area = 5000,
            Wkb = new byte[] { 1, 2, 3 },
        };
        var sameSystem = new PVMapObject { Id = Guid.NewGuid(), SrsId = "EPSG:2154", Bounding = new Rectangle2d(), Wkb = new byte[] { 4 } };
        // The prefix is in lower case here, and the id is still read as 4326, so the prefix match
        // ignores case.
        var wgs84 = new PVMapObject { Id = Guid.NewGuid(), SrsId = "epsg:4326", Bounding = new Rectangle2d(), Wkb = new byte[] { 5 } };

        using DataTable table = MapObjectDataTable.Create();
        // Insert takes a whole list here and a single object in the next test.
        MapObjectDataTable.Insert(table, sheetId, new List<PVMapObject> { lambert, sameSystem, wgs84 });

        Assert.Equal(new object[] { 2154, 2154, 4326 }, new[] { table.Rows[0]["SpatialReferenceSystemId"], table.Rows[1]["SpatialReferenceSystemId"], table.Rows[2]["SpatialReferenceSystemId"] });
        DataRow row = table.Rows[0];
        Assert.Equal(lambert.Id, row["Id"]);
        Assert.Equal(sheetId, row["SheetId"]);
        Assert.Equal(new object[] { 650000d, 6860000d, 650100d, 6860050d }, new[] { row["Xmin"], row["Ymin"], row["Xmax"], row["Ymax"] });
        // The area 5000 is stored as the double 5000 in MapSurface.
        Assert.Equal(5000d, row["MapSurface"]);
        Assert.Equal(new byte[] { 1, 2, 3 }, row["BellatroWKB"]);
    }

    [Fact]
    public void A_map_object_of_a_table_without_sheet_is_stored_with_no_sheet_and_one_in_a_system_the_product_does_not_store_is_refused()
    {
        using DataTable table = MapObjectDataTable.Create();
        var withoutSheet = new PVMapObject { Id = Guid.NewGuid(), SrsId = "EPSG:3857", Bounding = new Rectangle2d() };
        var utm = new PVMapObject { Id = Guid.NewGuid(), SrsId = "EPSG:32631", Bounding = new Rectangle2d() };

        // A null sheet id is stored as DBNull in SheetId.
        MapObjectDataTable.Insert(table, null, withoutSheet);

        Assert.Equal(DBNull.Value, Assert.Single(table.Rows.Cast<DataRow>())["SheetId"]);
        Assert.Equal(3857, table.Rows[0]["SpatialReferenceSystemId"]);
        // EPSG:32631 is refused. The row count stays at one, so the refused object leaves no row
        // behind.
        Assert.Throws<ArgumentException>(() => MapObjectDataTable.Insert(table, Guid.NewGuid(), utm));
        Assert.Equal(1, table.Rows.Count);
    }

    [Fact]
    public void Label_position_rows_carry_the_domain_given_and_each_positions_anchor_and_base_and_no_positions_are_refused()
    {
        var mapObjectId = Guid.NewGuid();
        var settingsId = Guid.NewGuid();
        var position = new LabelPosition
        {
            MapObjectId = mapObjectId,
            MapSheetSettingsId = settingsId,
            Anchor = new Point2d(1.5, 2.5),
            Base = new Point2d(3.5, 4.5),
        };

        using DataTable table = LabelPositionTableTypeFactory.CreateDataTableWithRows(new[] { position, position }, 42);

        // The same position passed twice gives two rows, so no deduplication takes place.
        Assert.Equal(2, table.Rows.Count);
        DataRow row = table.Rows[1];
        // ItemArray lists the columns in order. First come the map object id and the settings id,
        // then the domain 42 given to the factory, then anchor x and y and base x and y.
        Assert.Equal(new object[] { mapObjectId, settingsId, 42, 1.5, 2.5, 3.5, 4.5 }, row.ItemArray);
        Assert.Throws<ArgumentNullException>(() => LabelPositionTableTypeFactory.CreateDataTableWithRows(null, 42));
    }
}
