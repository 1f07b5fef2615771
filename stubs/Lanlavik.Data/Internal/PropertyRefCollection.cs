// Stand-in for the maker's framework class Lanlavik.Data.Internal.PropertyRefCollection: the property references of an entity, created on first access.
using System.Collections.Generic;

namespace Lanlavik.Data.Internal
{
    public class PropertyRefCollection : List<PropertyRef>
    {
        public PropertyRef this[string propertyName]
        {
            get
            {
                PropertyRef propertyRef = Find(p => p.PropertyName == propertyName);
                if (propertyRef == null)
                {
                    propertyRef = new PropertyRef(propertyName);
                    Add(propertyRef);
                }

                return propertyRef;
            }
        }
    }
}
