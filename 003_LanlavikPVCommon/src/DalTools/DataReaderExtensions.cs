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

        /// <summary>The int of the column.</summary>
        public static int GetIntFromDataReader(this IDataReader dataReader, string columnName)
        {
            return SqlQueryService.GetIntFromDataReader(dataReader, columnName);
        }

        /// <summary>The int of the column; null for DBNull.</summary>
        public static int? GetNullableIntFromDataReader(this IDataReader dataReader, string columnName)
        {
            return SqlQueryService.GetNullableIntFromDataReader(dataReader, columnName);
        }

        /// <summary>The smallint of the column.</summary>
        public static short GetSmallIntFromDataReader(this IDataReader dataReader, string columnName)
        {
            return SqlQueryService.GetSmallIntFromDataReader(dataReader, columnName);
        }

        /// <summary>The smallint of the column; null for DBNull.</summary>
        public static short? GetNullableSmallIntFromDataReader(this IDataReader dataReader, string columnName)
        {
            return SqlQueryService.GetNullableSmallIntFromDataReader(dataReader, columnName);
        }

        /// <summary>The bit of the column.</summary>
        public static bool GetBoolFromDataReader(this IDataReader dataReader, string columnName)
        {
            return SqlQueryService.GetBoolFromDataReader(dataReader, columnName);
        }

        /// <summary>The smallint of the column read as a flag (1 true).</summary>
        public static bool GetShortAsBoolFromDataReader(this IDataReader dataReader, string columnName)
        {
            return SqlQueryService.GetShortAsBoolFromDataReader(dataReader, columnName);
        }

        /// <summary>The decimal of the column.</summary>
        public static decimal GetDecimalFromDataReader(this IDataReader dataReader, string columnName)
        {
            return SqlQueryService.GetDecimalFromDataReader(dataReader, columnName);
        }

        /// <summary>The decimal of the column; null for DBNull.</summary>
        public static decimal? GetNullableDecimalFromDataReader(this IDataReader dataReader, string columnName)
        {
            return SqlQueryService.GetNullableDecimalFromDataReader(dataReader, columnName);
        }

        /// <summary>The date of the column, of the given kind.</summary>
        public static DateTime GetDateFromDataReader(this IDataReader dataReader, string columnName, DateTimeKind kind = DateTimeKind.Unspecified)
        {
            return SqlQueryService.GetDateFromDataReader(dataReader, columnName, kind);
        }

        /// <summary>The date of the column, of the given kind; null for DBNull.</summary>
        public static DateTime? GetNullableDateFromDataReader(this IDataReader dataReader, string columnName, DateTimeKind kind = DateTimeKind.Unspecified)
        {
            return SqlQueryService.GetNullableDateFromDataReader(dataReader, columnName, kind);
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

        /// <summary>The int of the column; -1 for DBNull.</summary>
        public static int GetInt32FromDataReader(this IDataReader dataReader, string columnName)
        {
            return SqlQueryService.GetInt32FromDataReader(dataReader, columnName);
        }
    }
}
