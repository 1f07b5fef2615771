// Stand-in for the maker's framework class Lanlavik.Data.SqlClient.SqlParameterHelper: builds typed SqlClient parameters.
using System;
using System.Data;
using Microsoft.Data.SqlClient;

namespace Lanlavik.Data.SqlClient
{
    public static class SqlParameterHelper
    {
        /// <summary>An int parameter; a null value is sent as DBNull.</summary>
        public static SqlParameter GetParameter(string name, int? value)
            => new SqlParameter(name, SqlDbType.Int) { Value = value.HasValue ? value.Value : DBNull.Value };
    }
}
