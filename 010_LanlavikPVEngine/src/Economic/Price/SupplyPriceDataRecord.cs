/*
 * Builds the rows of a table-valued parameter that carries computed supply prices to SQL Server.
 * CreateMetaData describes seven columns, CreateSqlDataRecord gives an empty row list, and Insert
 * appends one row per Price using that metadata. The caller creates the metadata and the list
 * first, then passes the same metadata to every Insert.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Microsoft.Data.SqlClient.Server;
using Lanlavik.PV.Engine.Economic.Utility;


namespace Lanlavik.PV.Engine.Economic.Price
{
    /// <summary>
    /// Manage the souble parameter for the stored procedure AnalysisSuppliesPrice
    /// </summary>
    static class SupplyPriceDataRecord
    {
        public static SqlMetaData[] CreateMetaData()
        {
            // The column order here must match the ordinals used in Insert. Both decimal columns
            // have precision 18 and scale 7, which leaves at most 11 integer digits.
            return new[]
                {
                    new SqlMetaData("HarvestYearId", SqlDbTypeHelper.GetSqlDBType(typeof(System.Guid))),
                    new SqlMetaData("DomainId", SqlDbTypeHelper.GetSqlDBType(typeof(int))),
                    new SqlMetaData("SupplyId", SqlDbTypeHelper.GetSqlDBType(typeof(System.Guid))),
                    new SqlMetaData("FarmId", SqlDbTypeHelper.GetSqlDBType(typeof(System.Guid))),
                    new SqlMetaData("WeightedAveragePrice", SqlDbTypeHelper.GetSqlDBType(typeof(decimal)), 18, 7),
                    new SqlMetaData("EndingStockPrice", SqlDbTypeHelper.GetSqlDBType(typeof(decimal)), 18, 7),
                    new SqlMetaData("IsUpdated", SqlDbTypeHelper.GetSqlDBType(typeof(short)))
                };
        }

        public static List<SqlDataRecord> CreateSqlDataRecord()
        {
            return new List<SqlDataRecord>();
        }

        internal static void Insert(List<SqlDataRecord> datas, SqlMetaData[] metaData, Price price)
        {
            var record = new SqlDataRecord(metaData);
            record.SetValue(0, price.HarvestYear.HarvestYearId);
            record.SetValue(1, SqlQueryService.GetCurrentDomainId());
            record.SetValue(2, price.Supply.Id);
            record.SetValue(3, price.FarmId);
            // A null average is handed to SetValue as is and skips the range check.
            record.SetValue(4, price.WeightedAveragePrice.HasValue ? ValidDecimal(price.WeightedAveragePrice.Value) : price.WeightedAveragePrice);
            record.SetValue(5, ValidDecimal(price.EndingStockPrice));
            record.SetValue(6, (short) (price.IsUpdated ? 1 : 0));

            datas.Add(record);
        }

        private static decimal ValidDecimal(decimal value)
        {
            // Values whose magnitude reaches 99999999999 would not fit the 11 integer digits of
            // decimal(18,7) and are stored as 0; e.g. 123456789012.5 becomes 0, while
            // 99999999998.5 is kept.
            return value >= 99999999999M || value <= -99999999999M
                       ? 0
                       : value;
        }
    }
}
