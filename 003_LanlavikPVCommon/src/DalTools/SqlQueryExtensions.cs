using System.Collections.Generic;
using Lanlavik.Data;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Common.DalTools
{
    /// <summary>The runs of SqlQueryService as extensions of the SQL text they run.</summary>
    public static class SqlQueryExtensions
    {
        /// <summary>
        /// Runs the query in a session on the connection (null: a new one) and reads one column of every row; the SQL
        /// errors go to the result.
        /// </summary>
        /// <param name="query">The SQL text.</param>
        /// <param name="columnName">The column read (its default value for DBNull).</param>
        /// <param name="connection">The connection to run on (null: a new one).</param>
        /// <param name="br">Receives the SQL errors.</param>
        /// <param name="sqlParams">The parameters of the query.</param>
        /// <returns>The values of the column, in the order of the rows.</returns>
        public static List<T> ExecuteReader<T>(this string query, string columnName, ConnectBase connection, BusinessResult br, params SqlParameter[] sqlParams)
        {
            return SqlQueryService.ExecuteReader<T>(query, columnName, connection, br, sqlParams);
        }
    }
}
