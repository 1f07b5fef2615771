// Stand-in for the maker's framework class Lanlavik.Data.SqlClient.SqlExceptionHandler: reads a SqlException into violations by kind.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Data.SqlClient;

namespace Lanlavik.Data.SqlClient
{
    public class SqlExceptionHandler
    {
        private SqlExceptionHandler(SqlException exception)
        {
            Exception = exception;
        }

        public SqlException Exception { get; }

        public List<SqlBusinessViolation> SqlBusinessViolations { get; } = new List<SqlBusinessViolation>();

        public static SqlExceptionHandler Analyze(SqlException e, BusinessResult businessResult)
        {
            var handler = new SqlExceptionHandler(e);
            if (e == null)
                return handler;
            foreach (SqlError error in e.Errors)
                handler.SqlBusinessViolations.Add(Read(error.Number, error.Message));
            return handler;
        }

        /// <summary>As <see cref="Analyze(SqlException, BusinessResult)"/>, for the entity the command was run for (none when null).</summary>
        public static SqlExceptionHandler Analyze(SqlException e, BusinessResult businessResult, object entity)
        {
            return Analyze(e, businessResult);
        }

        /// <summary>Reads one error: 547 is a FOREIGN KEY or CHECK conflict, 2627/2601 a key violation, 50000 and above a RAISERROR of the product.</summary>
        public static SqlBusinessViolation Read(int number, string message)
        {
            var violation = new SqlBusinessViolation { ErrorNumber = number, ErrorMessage = message, Kind = SqlExceptionKind.Unknown };
            message ??= string.Empty;
            if (number == 547)
                violation.Kind = message.Contains("FOREIGN KEY") || message.Contains("REFERENCE") ? SqlExceptionKind.ForeignKeyViolation : SqlExceptionKind.ConstraintViolation;
            else if (number == 2627 || number == 2601)
                violation.Kind = message.Contains("PRIMARY KEY") ? SqlExceptionKind.PrimaryKeyViolation : SqlExceptionKind.ConstraintViolation;
            else if (number == 515)
                violation.Kind = SqlExceptionKind.ConstraintViolation;
            else if (number >= 50000)
                violation.Kind = SqlExceptionKind.CustomError;
            violation.ConstraintName = Match(message, "(?:constraint|index) ['\"]([^'\"]+)['\"]");
            violation.TableName = Match(message, "table ['\"]([^'\"]+)['\"]");
            violation.ColumnName = Match(message, "column ['\"]([^'\"]+)['\"]");
            return violation;
        }

        private static string Match(string message, string pattern)
        {
            var match = Regex.Match(message, pattern, RegexOptions.IgnoreCase);
            return match.Success ? match.Groups[1].Value : null;
        }
    }
}
