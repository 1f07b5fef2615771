// Stand-in for the maker's framework enum Lanlavik.Data.SqlClient.SqlExceptionKind: the kinds of SQL Server errors told apart.
namespace Lanlavik.Data.SqlClient
{
    public enum SqlExceptionKind
    {
        Unknown,
        ConstraintViolation,
        CustomError,
        ForeignKeyViolation,
        PrimaryKeyViolation
    }
}
