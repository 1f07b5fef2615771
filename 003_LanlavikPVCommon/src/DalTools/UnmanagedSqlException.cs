using System;

namespace Lanlavik.PV.Common.DalTools
{
    /// <summary>
    /// Thrown when a SQL error of a kind the handler does not manage occurs.
    /// </summary>
    public class UnmanagedSqlException : Exception
    {
        public UnmanagedSqlException() { }

        public UnmanagedSqlException(string message) : base(message) { }

        public UnmanagedSqlException(string message, Exception innerException) : base(message, innerException) { }
    }
}
