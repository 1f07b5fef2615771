/*
 * Builds and fills an in-memory DataTable of label styling rows, each tied to a map sheet settings
 * id. Create defines the columns and Insert writes values by those exact column names, so a table
 * passed to Insert must come from Create.
 */
using System.Collections.Generic;
using System.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map.Labels;

namespace Lanlavik.PV.Core.Map;

public static class LabelAspectDataTable {
    public static DataTable Create() {
        var tbl = new DataTable();

        // If adding a column throws, the half-built table is disposed before the exception is
        // rethrown, so a caller never receives a partial schema.
        try {
            tbl.Locale = System.Globalization.CultureInfo.InvariantCulture;
            tbl.Columns.Add("MapSheetSettingsId", typeof(System.Guid));
            tbl.Columns.Add("FontName", typeof(string));
            tbl.Columns.Add("FontSize", typeof(int));
            tbl.Columns.Add("FontColor", typeof(int));
            tbl.Columns.Add("IsBoldFont", typeof(short));
            tbl.Columns.Add("Opacity", typeof(double));
            tbl.Columns.Add("BackgroundColor", typeof(int));
        } catch {
            tbl.Dispose();
            throw;
        }

        return tbl;
    }
    public static void Insert(DataTable tbl, IEnumerable<System.Tuple<System.Guid, LabelAspect>> aspects) {
        foreach (System.Tuple<System.Guid, LabelAspect> item in aspects) {
            DataRow row = tbl.NewRow();
            row["MapSheetSettingsId"] = item.Item1;
            row["FontName"] = item.Item2.FontName.ToString();
            row["FontSize"] = item.Item2.FontSize;
            // Colors are stored as the int that ColorConverter.FromColor produces, matching the
            // int column type.
            row["FontColor"] = ColorConverter.FromColor(item.Item2.FontColor);
            // The bold flag is stored as 1 or 0 in a short column rather than as a bool.
            row["IsBoldFont"] = item.Item2.IsBold ? 1 : 0;
            row["Opacity"] = item.Item2.Opacity;
            row["BackgroundColor"] = ColorConverter.FromColor(item.Item2.BackGroundColor);
            tbl.Rows.Add(row);
        }
    }
}
