/*
 * Builds and fills an in-memory DataTable of map objects with their bounds, area, projection and
 * WKB geometry. Create defines the schema, and the Insert overloads append one row per object
 * under the sheet id they are given.
 */
using System.Collections.Generic;
using System.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Core.Map;

public static class MapObjectDataTable {
    public static DataTable Create() {
        var tbl = new DataTable();

        // On any failure while defining columns the table is disposed and the exception rethrown.
        try {
            tbl.Locale = System.Globalization.CultureInfo.InvariantCulture;
            tbl.Columns.Add("Id", typeof(System.Guid));
            tbl.Columns.Add("SheetId", typeof(System.Guid));
            tbl.Columns.Add("ObjectBusinessKindId", typeof(System.Guid));
            tbl.Columns.Add("SpatialReferenceSystemId", typeof(int));
            tbl.Columns.Add("Xmin", typeof(double));
            tbl.Columns.Add("Ymin", typeof(double));
            tbl.Columns.Add("Xmax", typeof(double));
            tbl.Columns.Add("Ymax", typeof(double));
            tbl.Columns.Add("MapSurface", typeof(double));
            tbl.Columns.Add("BellatroWKB", typeof(byte[]));
        } catch {
            tbl.Dispose();
            throw;
        }

        return tbl;
    }
    /// <summary>
    /// Wraps a single object with Yield so that one object goes through the same loop as a
    /// collection.
    /// </summary>
    public static void Insert(DataTable tbl, System.Guid? sheetId, PVMapObject mo) => Insert(tbl, sheetId, mo.Yield());
    public static void Insert(DataTable tbl, System.Guid? sheetId, IEnumerable<PVMapObject> mos) {
        // The projection is cached across iterations and recomputed only when SrsId differs from
        // the previous object's, so SrsIds A, A, B cause two GetProjection calls. While SrsId is
        // still null, as on a first object with no SrsId, the projection stays 0.
        string? lastSrsId = null;
        var projection = 0;

        foreach (PVMapObject mo in mos) {
            DataRow row = tbl.NewRow();
            row["Id"] = mo.Id;
            // A null sheet id is stored as NULL, so objects may be stored without a sheet.
            row["SheetId"] = (object)sheetId ?? System.DBNull.Value;
            row["ObjectBusinessKindId"] = mo.ObjectBusinessKindId;
            if (lastSrsId != mo.SrsId) {
                lastSrsId = mo.SrsId;
                projection = (int)PVProjectionHelper.GetProjection(mo.SrsId);
            }
            // The projection value from PVProjectionHelper is stored, not the raw SrsId string.
            row["SpatialReferenceSystemId"] = projection;
            // The bounding box maps Left/Bottom to Xmin/Ymin and Right/Top to Xmax/Ymax.
            row["Xmin"] = mo.Bounding.Left;
            row["Ymin"] = mo.Bounding.Bottom;
            row["Xmax"] = mo.Bounding.Right;
            row["Ymax"] = mo.Bounding.Top;
            row["MapSurface"] = mo.Area;
            row["BellatroWKB"] = mo.Wkb;
            tbl.Rows.Add(row);
        }
    }
}
