// Stand-in for the maker's framework class Lanlavik.Data.SqlClient.SqlBusinessViolation: one SQL Server error, read into its parts.
namespace Lanlavik.Data.SqlClient
{
    public class SqlBusinessViolation
    {
        public SqlExceptionKind Kind { get; set; }

        public int ErrorNumber { get; set; }

        public string ErrorMessage { get; set; }

        public string ConstraintName { get; set; }

        public string TableName { get; set; }

        public string ColumnName { get; set; }
    }
}
