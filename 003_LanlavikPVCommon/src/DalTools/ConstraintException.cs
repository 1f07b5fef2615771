using System;

namespace Lanlavik.PV.Common.DalTools
{
    /// <summary>
    /// Thrown when a constraint of the database is violated.
    /// </summary>
    public class ConstraintException : Exception
    {
        public ConstraintException() { }

        public ConstraintException(string message) : base(message) { }

        public ConstraintException(string message, Exception innerException) : base(message, innerException) { }
    }
}
