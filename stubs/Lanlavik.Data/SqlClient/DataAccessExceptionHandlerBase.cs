// Stand-in for the maker's framework class Lanlavik.Data.SqlClient.DataAccessExceptionHandlerBase: what a session calls when a command fails.
using Microsoft.Data.SqlClient;

namespace Lanlavik.Data.SqlClient
{
    public abstract class DataAccessExceptionHandlerBase
    {
        /// <summary>Analyses a SQL error of a command; true when the exception must be thrown on.</summary>
        public abstract bool Analyzes(SqlException exception, BusinessResult businessResult);
    }
}
