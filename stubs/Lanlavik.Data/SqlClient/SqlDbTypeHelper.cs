// Stand-in for Lanlavik.Data.SqlClient.SqlDbTypeHelper (the maker's data framework).
using System;
using System.Collections.Generic;
using System.Data;

namespace Lanlavik.Data.SqlClient
{
    /// <summary>The SQL Server type of a .NET type, for the columns of table-valued parameters.</summary>
    public static class SqlDbTypeHelper
    {
        private static readonly Dictionary<Type, SqlDbType> Types = new Dictionary<Type, SqlDbType>
        {
            { typeof(Guid), SqlDbType.UniqueIdentifier },
            { typeof(int), SqlDbType.Int },
            { typeof(short), SqlDbType.SmallInt },
            { typeof(long), SqlDbType.BigInt },
            { typeof(byte), SqlDbType.TinyInt },
            { typeof(bool), SqlDbType.Bit },
            { typeof(decimal), SqlDbType.Decimal },
            { typeof(double), SqlDbType.Float },
            { typeof(float), SqlDbType.Real },
            { typeof(DateTime), SqlDbType.DateTime },
            { typeof(string), SqlDbType.NVarChar },
            { typeof(byte[]), SqlDbType.VarBinary }
        };

        /// <summary>The SQL type of the given type (or of its underlying type when nullable).</summary>
        public static SqlDbType GetSqlDBType(Type type)
        {
            Type underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (Types.TryGetValue(underlying, out SqlDbType sqlDbType))
                return sqlDbType;
            throw new ArgumentException("No SQL type for " + type.FullName + ".", nameof(type));
        }
    }
}
