// Stand-in for the maker's framework class Lanlavik.Data.SqlClient.DataAccessNonQueryResult: the rows a command touched.
namespace Lanlavik.Data.SqlClient
{
    public class DataAccessNonQueryResult
    {
        public DataAccessNonQueryResult(BusinessResult businessResult)
        {
            BusinessResult = businessResult;
        }

        public BusinessResult BusinessResult { get; }

        public int CommandResult { get; set; }
    }
}
