using System;

namespace Lanlavik.PV.Common.Printing
{
    /// <summary>Error raised while a printing iteration fills its data: the message gathers the iteration's error, the inner exception is the cause.</summary>
    public class IterationException : Exception
    {
        public IterationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
