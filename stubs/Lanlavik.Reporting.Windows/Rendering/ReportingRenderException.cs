// Stand-in for Lanlavik.Reporting.Rendering.ReportingRenderException: the error of a document's rendering (its message
// says what failed, as the printer missing on the system).
using System;

namespace Lanlavik.Reporting.Rendering
{
    public class ReportingRenderException : Exception
    {
        public ReportingRenderException(string message) : base(message)
        {
        }

        public ReportingRenderException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
