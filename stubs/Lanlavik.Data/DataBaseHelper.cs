// Stand-in for the maker's framework class Lanlavik.Data.DataBaseHelper: turns an exception met while connecting to a
// domain's database into the business error that says why (server unreachable, login refused, database unavailable).
using System.Data.Common;
using Microsoft.Data.SqlClient;

namespace Lanlavik.Data
{
    public static class DataBaseHelper
    {
        /// <summary>Adds to the result the error the exception met on that connection stands for (its server and database named).</summary>
        public static void CheckDataBaseExceptionOnConnection(ConnectBase connect, DbException exception, BusinessResult result)
        {
            string where = connect?.CurrentConnection == null
                ? string.Empty
                : " (" + connect.CurrentConnection.DataSource + "/" + connect.CurrentConnection.Database + ")";
            int kind = BusinessErrorKinds.DatabaseRef.SqlExecutionError;
            if (exception is SqlException sqlException)
            {
                switch (sqlException.Number)
                {
                    case 18456: // Login failed
                    case 18452:
                        kind = BusinessErrorKinds.DatabaseRef.LoginFailed;
                        break;
                    case 4060: // Cannot open the database asked for
                    case 942:
                    case 952:
                        kind = BusinessErrorKinds.DatabaseRef.DatabaseUnavailable;
                        break;
                    case -2: // Time-out
                        kind = BusinessErrorKinds.DatabaseRef.Timeout;
                        break;
                    case 2:
                    case 53:
                    case 40:
                    case -1:
                    case 10060:
                    case 10061:
                    case 11001:
                        kind = BusinessErrorKinds.DatabaseRef.ServerUnreachable;
                        break;
                }
            }
            result.AddError(kind, (exception?.Message ?? string.Empty) + where);
        }
    }
}
