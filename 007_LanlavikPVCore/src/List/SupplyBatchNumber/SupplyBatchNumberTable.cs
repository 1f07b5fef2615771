using System;
using System.Data;
using System.Globalization;

namespace Lanlavik.PV.Core.List.SupplyBatchNumber
{
    /// <summary>
    /// Provides static method to create and add row in DataTable SupplyBatchNumberTable
    /// integrate TVP table type SupplyBatchNumberTableType 
    /// </summary>
    public static class SupplyBatchNumberTable
    {
        /// <summary>
        /// Create the architecture of DataTable SupplyBatchNumberTable
        /// </summary>
        /// <returns>architecture of SupplyBatchNumberTable</returns>
        /// <remarks>
        /// Remarks:
        /// Doing operations like SqlBulkCopy.WriteToServer(dataTable) directly on the returning table
        /// will raise an exception as the primary keys are in an Unspecified state.
        /// To avoid this exception, give an explicit value to primary keys 
        /// prior to SqlBulkCopy.WriteToServer(dataTable)</remarks>
        public static DataTable Create()
        {
            // The table's column names and types are expected to line up with the
            // PV.SupplyBatchNumberTableType table type, because the table is passed as that
            // table-valued parameter.
            DataTable tbl = new DataTable();
            try
            {
                // The invariant culture keeps the table's string comparisons and formatting the
                // same whatever culture the server thread runs under.
                tbl.Locale = CultureInfo.InvariantCulture;
                tbl.Columns.Add("Id", typeof(Guid));
                tbl.Columns.Add("SupplyId", typeof(Guid));
                tbl.Columns.Add("FarmGroupId", typeof(Guid));
                tbl.Columns.Add("DomainId", typeof(Int32));
                tbl.Columns.Add("Code", typeof(String));
            }
            catch
            {
                // On a failure while the columns are added, the half-built table is disposed here
                // so it never leaks, and the exception is rethrown unchanged.
                tbl.Dispose();
                throw;
            }
            return tbl;
        }


        /// <summary>
        /// Insert row in DataTable SupplyBatchNumberTable
        /// </summary>
        /// <param name="tbl">instance of DataTable SupplyBatchNumberTable</param>
        /// <param name="data">values of the row to insert</param>
        public static void Insert(DataTable tbl, SupplyBatchNumberTableData data)
        {
            // Values are set by column name, so the order of assignment does not matter; a name
            // absent from Create would throw when it is set.
            DataRow row = tbl.NewRow();
            row["DomainId"] = data.DomainId;
            row["SupplyId"] = data.SupplyId;
            row["Id"] = data.Id;
            row["Code"] = data.Code;
            row["FarmGroupId"] = data.FarmGroupId;
            // The row only becomes part of the table once it is added; NewRow alone leaves it
            // detached.
            tbl.Rows.Add(row);
        }
    }
}
