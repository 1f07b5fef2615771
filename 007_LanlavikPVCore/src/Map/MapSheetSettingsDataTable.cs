/*
 * Builds and fills an in-memory DataTable of map sheet settings rows. Create defines the columns,
 * and Insert writes one row per settings item by those same column names, so it needs a table made
 * by Create. Flags become 1 or 0 shorts, enums become ints, and ids that GuidHelper reports as
 * null or empty become database NULLs.
 */
using System.Collections.Generic;
using System.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config;

namespace Lanlavik.PV.Core.Map;

public static class MapSheetSettingsDataTable {
    public static DataTable Create() {
        var tbl = new DataTable();

        // A failure while adding columns disposes the table before rethrowing.
        try {
            tbl.Locale = System.Globalization.CultureInfo.InvariantCulture;
            tbl.Columns.Add("Id", typeof(System.Guid));
            tbl.Columns.Add("MapCategorySheetId", typeof(System.Guid));
            tbl.Columns.Add("ThirdId", typeof(System.Guid));
            tbl.Columns.Add("IsVisible", typeof(short));
            tbl.Columns.Add("IsActivated", typeof(short));
            tbl.Columns.Add("AspectDisplayKindId", typeof(int));
            tbl.Columns.Add("ThemeVariableId", typeof(System.Guid));
            tbl.Columns.Add("SortVariable", typeof(string));
            tbl.Columns.Add("ListSortDirection", typeof(int));
            tbl.Columns.Add("ThemeValueWidth", typeof(double));
            tbl.Columns.Add("Opacity", typeof(double));
            tbl.Columns.Add("IsGraphEnable", typeof(short));
        } catch {
            tbl.Dispose();
            throw;
        }

        return tbl;
    }
    public static void Insert(DataTable tbl, System.Guid? thirdId, IEnumerable<MapSheetSettings> settings) {
        foreach (MapSheetSettings item in settings) {
            DataRow row = tbl.NewRow();
            // Boolean flags are written as 1 or 0 for the short columns.
            row["IsActivated"] = item.IsActivated ? 1 : 0;
            row["IsVisible"] = item.IsVisible ? 1 : 0;
            row["Id"] = item.Id;
            row["MapCategorySheetId"] = item.MapCategorySheetId;
            // The enum is stored as its underlying int value, and so is SortDirection below.
            row["AspectDisplayKindId"] = (int)item.AspectDisplayKind;
            // A theme variable id that is null or empty is stored as DBNull, so the row has no
            // theme variable.
            row["ThemeVariableId"] = GuidHelper.IsNullOrEmpty(item.ThemeVariableId) ? System.DBNull.Value : item.ThemeVariableId;
            row["SortVariable"] = item.SortVariable;
            row["ListSortDirection"] = (int)item.SortDirection;
            row["ThemeValueWidth"] = item.SurfaceWidth;
            // The same thirdId goes into every row of the batch, and becomes DBNull when null or
            // empty.
            row["ThirdId"] = GuidHelper.IsNullOrEmpty(thirdId) ? System.DBNull.Value : thirdId;
            row["Opacity"] = item.Opacity;
            row["IsGraphEnable"] = item.IsGraphEnable ? 1 : 0;
            tbl.Rows.Add(row);
        }
    }
}
