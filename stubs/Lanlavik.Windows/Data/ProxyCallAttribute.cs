// Stand-in for the maker's framework attribute Lanlavik.Windows.Data.ProxyCallAttribute: marks a plain property of a view
// (one not described by a view property) that the view's bindings reach through the view as they reach its described
// properties.
using System;

namespace Lanlavik.Windows.Data
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class ProxyCallAttribute : Attribute
    {
    }
}
