// Stand-in for the maker's framework class Lanlavik.Diagnostics.Tracing.TraceEventParameters (not served by any
// registry): the properties of a traced event.
using System.Collections.Generic;

namespace Lanlavik.Diagnostics.Tracing
{
    public class TraceEventParameters
    {
        public IDictionary<string, string> Properties { get; } = new Dictionary<string, string>();

        /// <summary>Sets a property of the event (the last value set wins).</summary>
        public void SetProperty(string name, string value) => Properties[name] = value;
    }
}
