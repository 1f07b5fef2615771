/*
 * Builds and fills an in-memory DataTable with four columns: maintenance id, supply id, batch
 * number id and domain id. The equipment maintenance supply code sends this table as a
 * table-valued parameter. Create supplies the table with these columns; Insert then adds one row
 * per maintenance and supply pair.
 */
using System;
using System.Data;
using System.Globalization;

namespace Lanlavik.PV.Core.Equipment
{
    public static class EquipmentMaintenanceSupplyBatchNumberTable
    {
        public static DataTable Create()
        {
            var tbl = new DataTable();
            try
            {
                tbl.Locale = CultureInfo.InvariantCulture;
                tbl.Columns.Add("EquipmentMaintenanceId", typeof(Guid));
                tbl.Columns.Add("SupplyId", typeof(Guid));
                tbl.Columns.Add("SupplyBatchNumberId", typeof(Guid));
                tbl.Columns.Add("DomainId", typeof(int));
            }
            catch
            {
                // If a column add fails, the partly built table is disposed before the exception
                // is rethrown, so a caller only ever receives a table on success.
                tbl.Dispose();
                throw;
            }
            return tbl;
        }

        public static void Insert(DataTable tbl, int domainId, Guid maintenanceId, Guid supplyId, Guid supplyBatchNumberId)
        {
            // Values are set by column name, so tbl must come from Create or carry the same column
            // names.
            var row = tbl.NewRow();

            row["DomainId"] = domainId;
            row["EquipmentMaintenanceId"] = maintenanceId;
            row["SupplyId"] = supplyId;
            row["SupplyBatchNumberId"] = supplyBatchNumberId;

            tbl.Rows.Add(row);
        }
    }
}
