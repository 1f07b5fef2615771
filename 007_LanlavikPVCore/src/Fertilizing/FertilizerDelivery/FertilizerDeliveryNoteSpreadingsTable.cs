/*
 * Builds an in-memory DataTable of spreading rows for fertilizer delivery notes and fills it one
 * row at a time from FertilzerDeliveryNoteSpreadingsTableData objects. Create defines twelve typed
 * columns and Insert writes to them by name. A column renamed or dropped in one method must be
 * changed in the other, or Insert throws on the unknown name. Nullable values in the data object
 * become DBNull.Value in the row.
 */
using Lanlavik.PV.Common.DalTools;
using System;
using System.Data;
using System.Globalization;

namespace Lanlavik.PV.Core.Fertilizing.FertilizerDelivery
{
    /// <summary> Spreadings table helpers. </summary>
    public static class FertilizerDeliveryNoteSpreadingsTable
    {
        /// <summary> Creates a table to insert spreadings. </summary>
        public static DataTable Create()
        {
            // The table is created before the try so the catch can dispose it if adding a column
            // fails. The exception is then rethrown, so the caller never receives a half-built
            // table.
            DataTable tbl = new DataTable();
            try
            {
                // An invariant locale keeps the table's culture-sensitive string comparisons, used
                // in sorting and filtering, the same on every machine.
                tbl.Locale = CultureInfo.InvariantCulture;
                tbl.Columns.Add("Id", typeof(Guid));
                tbl.Columns.Add("FertilizerDeliveryNoteId", typeof(Guid));
                tbl.Columns.Add("DomainId", typeof(int));
                tbl.Columns.Add("Date", typeof(DateTime));
                tbl.Columns.Add("PlotId", typeof(Guid));
                tbl.Columns.Add("CropId", typeof(Guid));
                tbl.Columns.Add("SPEKindId", typeof(Guid));
                tbl.Columns.Add("ZNTKindId", typeof(Guid));
                tbl.Columns.Add("WorkedSurface", typeof(decimal));
                tbl.Columns.Add("Quantity", typeof(decimal));
                tbl.Columns.Add("PlotName", typeof(string));
                tbl.Columns.Add("IsletName", typeof(string));
            }
            catch
            {
                tbl.Dispose();
                throw;
            }
            return tbl;
        }

        /// <summary> Inserts the data in the spreadings table. </summary>
        /// <param name="tbl"> The table. </param>
        /// <param name="data"> The data. </param>
        public static void Insert(DataTable tbl, FertilzerDeliveryNoteSpreadingsTableData data)
        {
            // NewRow gives a row with this table's schema but does not add it; the row joins Rows
            // only at the final Add, after every column is set.
            DataRow row = tbl.NewRow();
            row["DomainId"] = data.DomainId;
            row["Id"] = data.Id;
            row["FertilizerDeliveryNoteId"] = data.FertilizerDeliveryNoteId;
            // Every nullable field follows the same pattern: a present value is stored as is, and
            // a missing one is stored as DBNull.Value, the ADO.NET marker for a database null.
            if (data.Date.HasValue)
            {
                row["Date"] = data.Date;
            }
            else
            {
                row["Date"] = DBNull.Value;
            }
            if (data.CropId.HasValue)
            {
                row["CropId"] = data.CropId;
            }
            else
            {
                row["CropId"] = DBNull.Value;
            }
            // The string columns are assigned directly, with no HasValue branch.
            row["PlotName"] = data.PlotName;
            if (data.PlotId.HasValue)
            {
                row["PlotId"] = data.PlotId;
            }
            else
            {
                row["PlotId"] = DBNull.Value;
            }
            if (data.SPEKindId.HasValue)
            {
                row["SPEKindId"] = data.SPEKindId;
            }
            else
            {
                row["SPEKindId"] = DBNull.Value;
            }
            if (data.ZNTKindId.HasValue)
            {
                row["ZNTKindId"] = data.ZNTKindId;
            }
            else
            {
                row["ZNTKindId"] = DBNull.Value;
            }
            if (data.WorkedSurface.HasValue)
            {
                row["WorkedSurface"] = data.WorkedSurface;
            }
            else
            {
                row["WorkedSurface"] = DBNull.Value;
            }
            if (data.Quantity.HasValue)
            {
                row["Quantity"] = data.Quantity;
            }
            else
            {
                row["Quantity"] = DBNull.Value;
            }
            row["IsletName"] = data.IsletName;

            // Create defines no primary key, so a row whose Id is already in the table is not
            // rejected here.
            tbl.Rows.Add(row);
        }

    }

    /// <summary>
    /// Carries one spreading's values for Insert. The Guid and int members are always written.
    /// Nullable members can be left unset, and they then produce DBNull in the row.
    /// </summary>
    public class FertilzerDeliveryNoteSpreadingsTableData
    {
        #region Propriétés

        public Guid? CropId { get; set; }
        public DateTime? Date { get; set; }
        public int DomainId { get; set; }
        public Guid FertilizerDeliveryNoteId { get; set; }
        public Guid Id { get; set; }
        public Guid? PlotId { get; set; }
        public string PlotName { get; set; }
        public decimal? Quantity { get; set; }
        public Guid? SPEKindId { get; set; }
        public decimal? WorkedSurface { get; set; }
        public Guid? ZNTKindId { get; set; }
        public string IsletName { get; set; }

        #endregion
    }
}
