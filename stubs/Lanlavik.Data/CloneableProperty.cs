// Stand-in for the maker's framework class Lanlavik.Data.CloneableProperty: a property met by a deep copy
// (CloneableManager.DeepCopy with a filter): the type that holds it and its name.
using System;

namespace Lanlavik.Data
{
    public class CloneableProperty
    {
        public CloneableProperty(Type hostType, string propertyName)
        {
            HostType = hostType;
            PropertyName = propertyName;
        }

        /// <summary>The type the property is declared on (the object copied that holds it).</summary>
        public Type HostType { get; }

        /// <summary>The name of the property.</summary>
        public string PropertyName { get; }
    }
}
