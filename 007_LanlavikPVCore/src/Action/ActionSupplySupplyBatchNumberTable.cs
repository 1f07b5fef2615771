/*
 * Builds a four-column DataTable linking an action's supply to a supply batch number within a
 * domain, and appends rows to it from plain arguments.
 */
using System;
using System.Data;
using System.Data.Common;

namespace Lanlavik.PV.Core.Action
{
    public static class ActionSupplySupplyBatchNumberTable
    {
        public static DataTable Create()
        {
            var tbl = new DataTable();
            // If adding a column fails, the table is disposed before the exception is rethrown.
            try
            {
                tbl.Locale = System.Globalization.CultureInfo.InvariantCulture;
                tbl.Columns.Add("ActionId", typeof(Guid));
                tbl.Columns.Add("SupplyId", typeof(Guid));
                tbl.Columns.Add("SupplyBatchNumberId", typeof(Guid));
                tbl.Columns.Add("DomainId", typeof(int));
            }
            catch
            {
                tbl.Dispose();
                throw;
            }
            return tbl;
        }

        /// <summary>
        /// Each call appends exactly one row; repeated argument sets are not filtered and produce
        /// duplicate rows.
        /// </summary>
        public static void Insert(DataTable tbl, int domainId, Guid actionId, Guid supplyId, Guid supplyBatchNumberId)
        {
            var row = tbl.NewRow();
            row["DomainId"] = domainId;
            row["ActionId"] = actionId;
            row["SupplyId"] = supplyId;
            row["SupplyBatchNumberId"] = supplyBatchNumberId;
            tbl.Rows.Add(row);
        }
    }
}
