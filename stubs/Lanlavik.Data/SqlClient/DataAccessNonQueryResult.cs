// Stand-in for the maker's framework class Lanlavik.Data.SqlClient.DataAccessNonQueryResult: the rows a command touched.
namespace Lanlavik.Data.SqlClient
{
    public class DataAccessNonQueryResult : System.IDisposable
    {
        public DataAccessNonQueryResult(BusinessResult businessResult)
        {
            BusinessResult = businessResult;
        }

        public BusinessResult BusinessResult { get; }

        public int CommandResult { get; set; }

        /// <summary>The constraint violations of the command left to the caller: none, a SQL error goes to the session's handler.</summary>
        public System.Collections.ObjectModel.Collection<DataAccessViolation> Violations { get; } = new System.Collections.ObjectModel.Collection<DataAccessViolation>();

        /// <summary>Nothing to release: the command has run when the result is made.</summary>
        public void Dispose()
        {
        }
    }
}
