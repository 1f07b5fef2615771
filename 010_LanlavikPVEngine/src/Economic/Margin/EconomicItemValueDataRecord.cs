/*
 * Describes a three-column SqlDataRecord layout of support Guid, economic item Guid and decimal
 * value, and turns one EconomicItemValue into a row of that layout.
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.SqlClient.Server;
using Lanlavik.Data.SqlClient;

namespace Lanlavik.PV.Engine.Economic.Margin
{
    internal static class EconomicItemValueDataRecord
    {
        public static SqlMetaData[] CreateMetaData()
        {
            SqlMetaData[] metaData =
            {
                new SqlMetaData("SupportId", SqlDbTypeHelper.GetSqlDBType(typeof(Guid))),
                new SqlMetaData("EconomicItemId", SqlDbTypeHelper.GetSqlDBType(typeof(Guid))),
                new SqlMetaData("Value", SqlDbTypeHelper.GetSqlDBType(typeof(decimal)), 38, 7), 
            };
            return metaData;
        }

        public static List<SqlDataRecord> CreateSqlDataRecord()
        {
            List<SqlDataRecord> result = new List<SqlDataRecord>();
                
            return result;
        }

        public static SqlDataRecord CreateRecord(SqlMetaData[] metaData, EconomicItemValue item)
        {
            SqlDataRecord sqlDataRecord = new SqlDataRecord(metaData);
            // Ordinals 0, 1 and 2 must follow the column order in CreateMetaData.
            sqlDataRecord.SetValue(0, item.Support.Id);
            sqlDataRecord.SetValue(1, item.EconomicItem.Id);
            sqlDataRecord.SetValue(2, item.Value);
            
            return sqlDataRecord;
        }
    }
}
