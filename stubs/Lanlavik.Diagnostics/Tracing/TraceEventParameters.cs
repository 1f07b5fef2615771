// Stand-in for the maker's framework class Lanlavik.Diagnostics.Tracing.TraceEventParameters: the properties of a traced event.
using System.Collections.Generic;

namespace Lanlavik.Diagnostics.Tracing
{
    public class TraceEventParameters
    {
        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();

        public void SetProperty(string name, string value)
        {
            Properties[name] = value;
        }
    }
}
