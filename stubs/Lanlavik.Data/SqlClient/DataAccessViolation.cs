// Stand-in for the maker's framework class Lanlavik.Data.SqlClient.DataAccessViolation: a data access error as the framework reports it.
namespace Lanlavik.Data.SqlClient
{
    public class DataAccessViolation
    {
        public SqlExceptionKind Kind { get; set; }

        public int ErrorNumber { get; set; }

        public string ErrorMessage { get; set; }

        public string ConstraintName { get; set; }

        public string TableName { get; set; }

        public string ColumnName { get; set; }
    }
}
