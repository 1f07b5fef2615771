/*
 * Builds a DataTable of leaf analysis headers and fills it from LeafAnalysis objects, one row per
 * analysis. Create declares nine columns and Insert writes them by name, so the table passed to
 * Insert must come from Create.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

using Lanlavik.PV.Common.Analysis.Leaf;

namespace Lanlavik.PV.Core.Analysis.Leaf
{
    public static class LeafAnalysisTable
    {
        public static DataTable Create()
        {
            var tbl = new DataTable();
            try
            {
                tbl.Locale = CultureInfo.InvariantCulture;
                tbl.Columns.Add("Id", typeof(Guid));
                tbl.Columns.Add("FarmGroupId", typeof(Guid));
                tbl.Columns.Add("LaboratoryId", typeof(Guid));
                tbl.Columns.Add("AnalysisDate", typeof(DateTime));
                tbl.Columns.Add("CollectDate", typeof(DateTime));
                tbl.Columns.Add("Name", typeof(string));
                tbl.Columns.Add("Number", typeof(string));
                tbl.Columns.Add("Comment", typeof(string));
                tbl.Columns.Add("IsVisible", typeof(short));
            }
            catch
            {
                tbl.Dispose();
                throw;
            }
            return tbl;
        }

        /// <summary>
        /// Appends the items in list order by delegating to the single-item overload.
        /// </summary>
        internal static void Insert(DataTable tbl, IList<LeafAnalysis> leafAnalysis)
        {
            foreach (var item in leafAnalysis)
            {
                Insert(tbl, item);
            }
        }

        internal static void Insert(DataTable tbl, LeafAnalysis leafAnalysis)
        {
            var row = tbl.NewRow();
            row["Id"] = leafAnalysis.Id;
            row["FarmGroupId"] = leafAnalysis.Description.FarmGroupId;
            row["AnalysisDate"] = leafAnalysis.Description.AnalysisDate;
            row["CollectDate"] = leafAnalysis.Description.CollectDate;
            row["Name"] = leafAnalysis.Description.Name;
            row["IsVisible"] = leafAnalysis.Description.IsVisible;
            // A laboratory for which IsNullOrEmpty reports true is stored as DBNull.Value instead
            // of its value.
            if (leafAnalysis.Description.LaboratoryId.IsNullOrEmpty())
                row["LaboratoryId"] = DBNull.Value;
            else
                row["LaboratoryId"] = leafAnalysis.Description.LaboratoryId;

            // Null and empty strings are treated alike: both Number and Comment store
            // DBNull.Value, so a blank number reads back as missing, in line with the uniqueness
            // rule that skips empty numbers.
            if (string.IsNullOrEmpty(leafAnalysis.Description.Number))
                row["Number"] = DBNull.Value;
            else
                row["Number"] = leafAnalysis.Description.Number;
            if (string.IsNullOrEmpty(leafAnalysis.Description.Comment))
                row["Comment"] = DBNull.Value;
            else
                row["Comment"] = leafAnalysis.Description.Comment;
            tbl.Rows.Add(row);
        }
    }
}
