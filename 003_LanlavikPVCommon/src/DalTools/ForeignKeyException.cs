using System;

namespace Lanlavik.PV.Common.DalTools
{
    /// <summary>
    /// Thrown when a foreign key constraint is violated.
    /// </summary>
    public class ForeignKeyException : Exception
    {
        public ForeignKeyException() { }

        public ForeignKeyException(string message) : base(message) { }

        public ForeignKeyException(string message, Exception innerException) : base(message, innerException) { }
    }
}
