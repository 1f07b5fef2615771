/*
 * Writes each log message to the trace output at TraceLevel.High, with no formatting or filtering.
 */
using Lanlavik.Diagnostics;

namespace Lanlavik.PV.Core.Robot.Log
{
    /// <summary>
    /// Logger très simple.
    /// </summary>
    public sealed class SimpleLogger : ILogger
    {
        /// <inheritdoc />
        public void Log(string message)
        {
            Trace.WriteLine(message, TraceLevel.High);
        }
    }
}
