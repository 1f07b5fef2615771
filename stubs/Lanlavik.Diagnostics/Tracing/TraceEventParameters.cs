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

        /// <summary>Sets the property to the values given, separated by commas.</summary>
        public void SetProperty<T>(string name, System.Collections.Generic.IEnumerable<T> values)
        {
            Properties[name] = values == null ? null : string.Join(",", values);
        }
    }
}
