/*
 * Builds SqlDataRecord rows for a seven-column table-valued parameter of equipment prices.
 * CreateMetaData defines the column schema, CreateSqlDataRecord supplies an empty list, and Insert
 * appends one record per price using that schema. Insert writes by ordinal, so its indexes must
 * stay in the same order as the metadata array.
 */
using System.Collections.Generic;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Microsoft.Data.SqlClient.Server;

namespace Lanlavik.PV.Engine.Economic.Equipments;

public static class EquipmentPriceDataRecord
{
    public static SqlMetaData[] CreateMetaData()
    {
        // The decimal columns use precision 18 and scale 7, and IsHourUnit is carried as an int
        // column instead of a bit.
        SqlMetaData[] sqlMetaData = new SqlMetaData[7]
        {
            new SqlMetaData("EquipmentId", Lanlavik.Data.SqlClient.SqlDbTypeHelper.GetSqlDBType(typeof (Guid))),
            new SqlMetaData("HarvestYearId", Lanlavik.Data.SqlClient.SqlDbTypeHelper.GetSqlDBType(typeof (Guid))),
            new SqlMetaData("DomainId", Lanlavik.Data.SqlClient.SqlDbTypeHelper.GetSqlDBType(typeof (int))),
            new SqlMetaData("Price", Lanlavik.Data.SqlClient.SqlDbTypeHelper.GetSqlDBType(typeof(decimal)), 18, 7),
            new SqlMetaData("IsHourUnit", Lanlavik.Data.SqlClient.SqlDbTypeHelper.GetSqlDBType(typeof(int))),
            new SqlMetaData("MaintenanceDepreciation", Lanlavik.Data.SqlClient.SqlDbTypeHelper.GetSqlDBType(typeof(decimal)), 18, 7),
            new SqlMetaData("PurchaseDepreciation", Lanlavik.Data.SqlClient.SqlDbTypeHelper.GetSqlDBType(typeof(decimal)), 18, 7),
        };
        return sqlMetaData;
    }

    public static List<SqlDataRecord> CreateSqlDataRecord()
    {
        return new List<SqlDataRecord>();
    }

    /// <summary>
    /// Appends to the caller's list and does not clear it. The DomainId column is taken from the
    /// current domain, not from the price, so every record gets the same domain.
    /// </summary>
    internal static void Insert(List<SqlDataRecord> datas, SqlMetaData[] metaData, IEnumerable<EquipmentPrice> prices)
    {
        foreach (var price in prices)
        {
            SqlDataRecord sqlDataRecord = new SqlDataRecord(metaData);
            sqlDataRecord.SetValue(0, price.EquipmentId);
            sqlDataRecord.SetValue(1, price.HarvestYearId);
            sqlDataRecord.SetValue(2, Lanlavik.PV.Common.DalTools.SqlQueryService.GetCurrentDomainId());
            sqlDataRecord.SetValue(3, price.Price);
            // Converts the bool to the 1/0 the int column expects.
            sqlDataRecord.SetValue(4, price.IsHourUnit ? 1 : 0);
            sqlDataRecord.SetValue(5, price.MaintenanceDepreciation);
            sqlDataRecord.SetValue(6, price.PurchaseDepreciation);
            datas.Add(sqlDataRecord);
        }
    }
}
