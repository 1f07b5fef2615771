// Stand-in for the maker's framework class Lanlavik.Data.Internal.EntityRef: violations set on one entity and on its properties.
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.Data.Internal
{
    public class EntityRef
    {
        public EntityRef(object entity)
        {
            Entity = entity;
            PropertiesRef = new PropertyRefCollection();
        }

        public object Entity { get; }

        public BusinessViolationCollection Violations { get; } = new BusinessViolationCollection();

        public PropertyRefCollection PropertiesRef { get; }

        /// <summary>The violations of the entity followed by those of its properties.</summary>
        public IEnumerable<BusinessViolation> AllViolations() => Violations.Concat(PropertiesRef.SelectMany(p => p.Violations));
    }
}
