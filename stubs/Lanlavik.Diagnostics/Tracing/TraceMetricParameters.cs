// Stand-in for the maker's framework class Lanlavik.Diagnostics.Tracing.TraceMetricParameters: the properties of a traced metric.
using System.Collections.Generic;

namespace Lanlavik.Diagnostics.Tracing
{
    public class TraceMetricParameters
    {
        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();

        public void SetProperty(string name, string value)
        {
            Properties[name] = value;
        }
    }
}
