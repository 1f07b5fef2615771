// Stand-in for the maker's framework class Lanlavik.Data.SqlClient.SqlParameterHelper: a typed SqlParameter from a .NET value.
using System;
using System.Data;
using Microsoft.Data.SqlClient;

namespace Lanlavik.Data.SqlClient
{
    public static class SqlParameterHelper
    {
        /// <summary>A parameter typed after the value's .NET type; null becomes DBNull.</summary>
        public static SqlParameter GetParameter<T>(string parameterName, T value)
        {
            var parameter = new SqlParameter(parameterName, ToDbType(typeof(T)));
            parameter.Value = (object)value ?? DBNull.Value;
            if (typeof(T) == typeof(string) && value != null)
                parameter.Size = Math.Max(((string)(object)value).Length, 1);
            return parameter;
        }

        private static SqlDbType ToDbType(Type type)
        {
            Type t = Nullable.GetUnderlyingType(type) ?? type;
            if (t.IsEnum) t = Enum.GetUnderlyingType(t);
            if (t == typeof(string)) return SqlDbType.NVarChar;
            if (t == typeof(int)) return SqlDbType.Int;
            if (t == typeof(short)) return SqlDbType.SmallInt;
            if (t == typeof(long)) return SqlDbType.BigInt;
            if (t == typeof(byte)) return SqlDbType.TinyInt;
            if (t == typeof(bool)) return SqlDbType.Bit;
            if (t == typeof(decimal)) return SqlDbType.Decimal;
            if (t == typeof(double)) return SqlDbType.Float;
            if (t == typeof(float)) return SqlDbType.Real;
            if (t == typeof(DateTime)) return SqlDbType.DateTime2;
            if (t == typeof(Guid)) return SqlDbType.UniqueIdentifier;
            if (t == typeof(byte[])) return SqlDbType.VarBinary;
            return SqlDbType.Variant;
        }
    }
}
