// Stand-in for the maker's framework attribute Lanlavik.Data.DependOn: a computed view property whose change is
// announced whenever one of the named properties (or property paths) changes.
using System;

namespace Lanlavik.Data
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = true)]
    public class DependOnAttribute : Attribute
    {
        public DependOnAttribute(params string[] propertyNames)
        {
            PropertyNames = propertyNames;
        }

        public string[] PropertyNames { get; }
    }
}
