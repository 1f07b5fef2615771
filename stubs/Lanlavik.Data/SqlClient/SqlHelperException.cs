// Stand-in for the maker's framework class Lanlavik.Data.SqlClient.SqlHelperException: wraps a SqlException of SqlHelper with a message.
using System;

namespace Lanlavik.Data.SqlClient
{
    public class SqlHelperException : Exception
    {
        public SqlHelperException(string message, Exception innerException) : base(message, innerException) { }
    }
}
