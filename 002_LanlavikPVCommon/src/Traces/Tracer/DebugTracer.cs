using System.Diagnostics;

namespace Lanlavik.PV.Common.Traces.Tracer
{
    /// <summary>
    /// A class dedicated to the log with DEBUG.Trace
    /// </summary>
    public sealed class DebugTracer : ITracer
    {
        /// <summary>
        /// Writes a message
        /// </summary>
        /// <param name="message">The value to write.</param>
        public void WriteLine(string message)
        {
        }
    }
}
