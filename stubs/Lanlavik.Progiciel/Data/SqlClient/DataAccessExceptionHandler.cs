// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.SqlClient.DataAccessExceptionHandler: reads the SQL error, then lets OnAnalyzes decide.
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Microsoft.Data.SqlClient;

namespace Lanlavik.Progiciel.Data.SqlClient
{
    public class DataAccessExceptionHandler : DataAccessExceptionHandlerBase
    {
        public override bool Analyzes(SqlException exception, BusinessResult businessResult)
            => OnAnalyzes(SqlExceptionHandler.Analyze(exception, businessResult), businessResult);

        /// <summary>Records the violations the SQL error gives on the result (the handler of an entity kind adds its own).</summary>
        public void Analyze(SqlException exception, BusinessResult businessResult)
        {
            Analyzes(exception, businessResult);
        }

        /// <summary>True when the exception must be thrown on.</summary>
        public virtual bool OnAnalyzes(SqlExceptionHandler exceptionHandler, BusinessResult br) => true;
    }
}
