/*
 * Builds the in-memory table passed on as rows of the PV.PlotMileosResultTableType table type.
 * Create returns an empty table whose columns follow the table type. Insert then appends one row
 * per MileosIndices of a plot, and callers can call it once for each plot before handing the table
 * on. Missing values are written as DBNull, so the database receives NULL for them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Lanlavik.PV.Engine.Mileos.Entities;

namespace Lanlavik.PV.Engine.Mileos
{
    /// <summary>
    /// The rows of the table type PV.PlotMileosResultTableType: the Mileos indices of the plots, one row per plot and
    /// result date, as the Mileos DAL deletes, inserts and merges them into PV.PlotMileosResult.
    /// </summary>
    public static class PlotMileosResultDataTable
    {
        /// <summary>An empty table with the columns of the table type, in its order.</summary>
        public static DataTable Create()
        {
            var tbl = new DataTable();
            try
            {
                // Invariant culture keeps value formatting and comparisons in the table
                // independent of the machine's regional settings.
                tbl.Locale = CultureInfo.InvariantCulture;
                // Column names and types must line up with the table type, since rows are passed
                // on in this shape.
                tbl.Columns.Add("Id", typeof(Guid));
                tbl.Columns.Add("PlotId", typeof(Guid));
                tbl.Columns.Add("DomainId", typeof(int));
                tbl.Columns.Add("ResultDate", typeof(DateTime));
                tbl.Columns.Add("ContaminationIndex", typeof(decimal));
                tbl.Columns.Add("SporulationPotential", typeof(decimal));
                tbl.Columns.Add("ProducedSpores", typeof(decimal));
                tbl.Columns.Add("SporulationIndex", typeof(decimal));
                tbl.Columns.Add("Protection", typeof(int));
                tbl.Columns.Add("Rain", typeof(decimal));
                tbl.Columns.Add("RemainingRainfastness", typeof(decimal));
                tbl.Columns.Add("Risk", typeof(int));
                tbl.Columns.Add("Advice", typeof(string));
                tbl.Columns.Add("TypeProductAdviced", typeof(string));
                tbl.Columns.Add("TreatmentDateAdviced", typeof(DateTime));
                tbl.Columns.Add("CumulativeContaminationWeight", typeof(decimal));
                tbl.Columns.Add("MileosResultOriginId", typeof(int));
                tbl.Columns.Add("UpdateAt", typeof(DateTime));
                tbl.Columns.Add("Status", typeof(string));
                tbl.Columns.Add("IsFromScheduledTask", typeof(bool));
            }
            catch
            {
                // If adding a column throws, the half-built table is disposed before the exception
                // is rethrown, so a caller never receives a partial table.
                tbl.Dispose();
                throw;
            }
            return tbl;
        }

        /// <summary>Adds a row per indices of the plot (a new id each); a missing value is DBNull.</summary>
        public static void Insert(DataTable tbl, int domainId, Guid plotId, List<MileosIndices> indices)
        {
            // A null list adds nothing, just as an empty list does.
            if (indices == null)
                return;

            foreach (MileosIndices item in indices)
            {
                DataRow dr = tbl.NewRow();
                // Each row gets a fresh Guid, so inserting the same indices twice yields two rows
                // with different ids.
                dr["Id"] = Guid.NewGuid();
                dr["PlotId"] = plotId;
                dr["DomainId"] = domainId;
                dr["ResultDate"] = item.Date;
                // Nullable numbers go through ValueOrNull: 3.5m stays 3.5m and null becomes
                // DBNull.Value, because a DataRow value column rejects a C# null.
                dr["ContaminationIndex"] = ValueOrNull(item.ContaminationIndex);
                dr["SporulationPotential"] = ValueOrNull(item.SporulationPotential);
                dr["ProducedSpores"] = ValueOrNull(item.ProducedSpores);
                dr["SporulationIndex"] = ValueOrNull(item.SporulationIndex);
                dr["Protection"] = ValueOrNull(item.Protection);
                dr["Rain"] = ValueOrNull(item.Rain);
                dr["RemainingRainfastness"] = ValueOrNull(item.RemainingRainfastness);
                dr["Risk"] = ValueOrNull(item.Risk);
                // Strings can't use ValueOrNull, which accepts only nullable value types, so they
                // are cast to object to allow the fallback to DBNull.
                dr["Advice"] = (object)item.Advice ?? DBNull.Value;
                dr["TypeProductAdviced"] = (object)item.TypeProductAdviced ?? DBNull.Value;
                dr["TreatmentDateAdviced"] = ValueOrNull(item.TreatmentDateAdviced);
                dr["CumulativeContaminationWeight"] = ValueOrNull(item.CumulativeContaminationWeight);
                // Origin is an enum stored as its integer value and, unlike most fields, is never
                // null.
                dr["MileosResultOriginId"] = (int)item.Origin;
                // UpdatedAt fills the column named UpdateAt.
                dr["UpdateAt"] = ValueOrNull(item.UpdatedAt);
                dr["Status"] = (object)item.Status ?? DBNull.Value;
                dr["IsFromScheduledTask"] = item.IsFromScheduledTask;
                tbl.Rows.Add(dr);
            }
        }

        /// <summary>
        /// Returns the boxed value when present and DBNull.Value otherwise; a null int? gives
        /// DBNull.Value and 2 gives a boxed 2.
        /// </summary>
        private static object ValueOrNull<T>(T? value) where T : struct => value.HasValue ? value.Value : DBNull.Value;
    }
}
