using System;
using System.Data;

namespace Lanlavik.PV.Common.DalTools
{
    /// <summary>The reads of SqlQueryService as extensions of a data reader.</summary>
    public static class DataReaderExtensions
    {
        /// <summary>The Guid of the column; Guid.Empty for DBNull.</summary>
        public static Guid GetGuidFromDataReader(this IDataReader dataReader, string columnName)
        {
            return SqlQueryService.GetGuidFromDataReader(dataReader, columnName);
        }

        /// <summary>The Guid of the column; null for DBNull.</summary>
        public static Guid? GetNullableGuidFromDataReader(this IDataReader dataReader, string columnName)
        {
            return SqlQueryService.GetNullableGuidFromDataReader(dataReader, columnName);
        }

        /// <summary>The string of the column; null for DBNull.</summary>
        public static string GetStringFromDataReader(this IDataReader dataReader, string columnName)
        {
            return SqlQueryService.GetStringFromDataReader(dataReader, columnName);
        }

        /// <summary>The bytes of the column; null for DBNull.</summary>
        public static byte[] GetSqlBytesFromDataReader(this IDataReader dataReader, string columnName)
        {
            return SqlQueryService.GetSqlBytesFromDataReader(dataReader, columnName);
        }

        /// <summary>The double of the column; <paramref name="defaultValue"/> for DBNull.</summary>
        public static double GetDoubleFromDataReader(this IDataReader dataReader, string columnName, double defaultValue = -1)
        {
            return SqlQueryService.GetDoubleFromDataReader(dataReader, columnName, defaultValue);
        }
    }
}
