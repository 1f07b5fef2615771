using System;

namespace Lanlavik.PV.Common.DalTools
{
    /// <summary>
    /// Thrown when a primary key constraint is violated.
    /// </summary>
    public class PrimaryKeyException : Exception
    {
        public PrimaryKeyException() { }

        public PrimaryKeyException(string message) : base(message) { }

        public PrimaryKeyException(string message, Exception innerException) : base(message, innerException) { }
    }
}
