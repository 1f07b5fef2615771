/*
 * Builds in-memory DataTables of CuadernoAction fields tagged with a domain id. Create defines the
 * columns, and each call to Insert appends one row.
 */
using System;
using System.Data;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Action.Cuaderno;

namespace Lanlavik.PV.Core.Action.Cuaderno
{
    public static class CuadernoActionTable
    {
        /// <summary>
        /// If adding a column throws, the table is disposed before the exception is rethrown; on
        /// success the caller owns the table and must dispose it. The invariant locale makes
        /// formatting independent of the thread culture. If the table is sent as a table-valued
        /// parameter, the column order matters, because SqlClient maps DataTable columns by
        /// position.
        /// </summary>
        public static DataTable Create()
        {
            var tbl = new DataTable();
            try
            {
                tbl.Locale = System.Globalization.CultureInfo.InvariantCulture;
                tbl.Columns.Add("ActionId", typeof(Guid));
                tbl.Columns.Add("DomainId", typeof(int));
                tbl.Columns.Add("ValidationDate", typeof(DateTime));
                tbl.Columns.Add("ValidationComment", typeof(string));
                tbl.Columns.Add("ValidationConfirmation", typeof(bool));
                tbl.Columns.Add("ContractValidation", typeof(bool));
                tbl.Columns.Add("Validation", typeof(bool));
                tbl.Columns.Add("DryingDate", typeof(DateTime));
                tbl.Columns.Add("FloodingDate", typeof(DateTime));
            }
            catch
            {
                tbl.Dispose();
                throw;
            }
            return tbl;
        }

        /// <summary>
        /// Null fields are written as DBNull.Value because a DataRow rejects a plain null. The
        /// three booleans are always written. The row is added only at the end, so an assignment
        /// that throws leaves the table unchanged. cuadernoAction must not be null.
        /// </summary>
        public static void Insert(DataTable tbl, Guid actionId, int domainId, Common.Action.Cuaderno.CuadernoAction cuadernoAction)
        {
            var row = tbl.NewRow();
            row["ActionId"] = actionId;
            row["DomainId"] = domainId;

            if (cuadernoAction.ValidationDate != null)
            {
                row["ValidationDate"] = cuadernoAction.ValidationDate;
            }
            else
            {
                row["ValidationDate"] = DBNull.Value;
            }

            if (cuadernoAction.ValidationComment != null)
            {
                row["ValidationComment"] = cuadernoAction.ValidationComment;
            }
            else
            {
                row["ValidationComment"] = DBNull.Value;
            }

            row["ValidationConfirmation"] = cuadernoAction.ValidationConfirmation;
            row["ContractValidation"] = cuadernoAction.ContractValidation;
            row["Validation"] = cuadernoAction.Validation;

            if (cuadernoAction.DryingDate != null)
            {
                row["DryingDate"] = cuadernoAction.DryingDate;
            }
            else
            {
                row["DryingDate"] = DBNull.Value;
            }

            if (cuadernoAction.FloodingDate != null)
            {
                row["FloodingDate"] = cuadernoAction.FloodingDate;
            }
            else
            {
                row["FloodingDate"] = DBNull.Value;
            }

            tbl.Rows.Add(row);
        }
    }
}
