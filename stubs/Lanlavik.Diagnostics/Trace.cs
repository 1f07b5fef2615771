// Stand-in for the maker's framework class Lanlavik.Diagnostics.Trace (not served by any registry): events are written
// to the .NET trace listeners.
using System.Linq;
using Lanlavik.Diagnostics.Tracing;

namespace Lanlavik.Diagnostics
{
    public static class Trace
    {
        /// <summary>Records a named event with its properties.</summary>
        public static void TrackEvent(string eventName, TraceEventParameters parameters)
        {
            var properties = string.Join(", ", parameters.Properties.Select(p => $"{p.Key}={p.Value}"));
            System.Diagnostics.Trace.TraceInformation("{0} [{1}]", eventName, properties);
        }
    }
}
