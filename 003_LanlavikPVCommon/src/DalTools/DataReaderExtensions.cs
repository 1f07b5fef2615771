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
    }
}
