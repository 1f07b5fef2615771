/*
 * Builds the in-memory DataTable that AddBatchNumbers sends as a table-valued parameter. Create
 * sets up the three-column schema, and Insert appends one row from a data object, so only tables
 * made by Create can take rows from Insert.
 */
namespace Lanlavik.PV.Core.Economic.Supply
{
    using Lanlavik.PV.Common.Economic.Supply;
    using System;
    using System.Data;

    /// <summary>
    /// One batch-number link for one supply-entry line in one domain.
    /// </summary>
    public class ItemSupplyEntrySupplyBatchNumberTableData
    {
        public int DomainId { get; set; }

        public Guid SupplyBatchNumberId { get; set; }

        public Guid ItemSupplyEntryId { get; set; }
    }

    public static class ItemSupplyEntrySupplyBatchNumberTable
    {
        /// <summary>
        /// The caller owns the returned table and must dispose it; AddBatchNumbers does this with a
        /// using block.
        /// </summary>
        public static DataTable Create()
        {
            DataTable tbl = new DataTable();

            // If setting up the schema throws, the half-built table is disposed before the
            // exception is rethrown.
            try
            {
                tbl.Locale = System.Globalization.CultureInfo.InvariantCulture;
                tbl.Columns.Add("SupplyBatchNumberId", typeof(Guid));
                tbl.Columns.Add("ItemSupplyEntryId", typeof(Guid));
                tbl.Columns.Add("DomainId", typeof(int));
            }
            catch
            {
                tbl.Dispose();
                throw;
            }

            return tbl;
        }

        public static void Insert(DataTable tbl, ItemSupplyEntrySupplyBatchNumberTableData data)
        {
            // The column lookups by name fail unless the table came from Create.
            DataRow dr = tbl.NewRow();
            dr["DomainId"] = data.DomainId;
            dr["SupplyBatchNumberId"] = data.SupplyBatchNumberId;
            dr["ItemSupplyEntryId"] = data.ItemSupplyEntryId;
            tbl.Rows.Add(dr);
        }
    }
}
