// Stand-in for the maker's framework class Lanlavik.Data.SqlClient.DataReaderHelper: typed reads of a column by name.
using System;
using System.Data;
using System.Globalization;
using System.Text.Json;

namespace Lanlavik.Data.SqlClient
{
    public static class DataReaderHelper
    {
        public static T GetValue<T>(this IDataRecord record, string columnName) => GetValue(record, columnName, default(T));

        /// <summary>The column's value converted to T; the default given when it is NULL.</summary>
        public static T GetValue<T>(this IDataRecord record, string columnName, T defaultValue)
        {
            object value = record[columnName];
            if (value == null || value == DBNull.Value)
                return defaultValue;
            return (T)ConvertTo(value, typeof(T));
        }

        public static T? GetNullableValue<T>(this IDataRecord record, string columnName) where T : struct
        {
            object value = record[columnName];
            if (value == null || value == DBNull.Value)
                return null;
            return (T)ConvertTo(value, typeof(T));
        }

        public static string GetStringValue(this IDataRecord record, string columnName) => GetValue<string>(record, columnName, null);

        public static Guid GetGuidValue(this IDataRecord record, string columnName) => GetValue(record, columnName, Guid.Empty);

        /// <summary>The enum member of the column's number; T's default when it is NULL.</summary>
        public static T GetEnumValue<T>(this IDataRecord record, string columnName) where T : struct, Enum => GetValue(record, columnName, default(T));

        public static T GetJsonObject<T>(this IDataRecord record, string columnName)
        {
            string json = GetStringValue(record, columnName);
            return string.IsNullOrEmpty(json) ? default : JsonSerializer.Deserialize<T>(json);
        }

        private static object ConvertTo(object value, Type type)
        {
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsInstanceOfType(value))
                return value;
            if (target.IsEnum)
                return Enum.ToObject(target, Convert.ChangeType(value, Enum.GetUnderlyingType(target), CultureInfo.InvariantCulture));
            if (target == typeof(Guid))
                return value is byte[] bytes ? new Guid(bytes) : Guid.Parse(value.ToString());
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }
}
