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

        /// <summary>The key values of the entity (its Id property), or null when the entity has no Id.</summary>
        public Dictionary<string, object> IdEntity
        {
            get
            {
                var idProperty = Entity?.GetType().GetProperty("Id");
                return idProperty == null ? null : new Dictionary<string, object> { { "Id", idProperty.GetValue(Entity) } };
            }
        }

        public BusinessViolationCollection Violations { get; } = new BusinessViolationCollection();

        public PropertyRefCollection PropertiesRef { get; }

        /// <summary>The violations of the entity followed by those of its properties and of their child entities.</summary>
        public IEnumerable<BusinessViolation> AllViolations()
            => Violations.Concat(PropertiesRef.SelectMany(p => p.Violations.Concat(p.EntityChildRef.SelectMany(c => c.AllViolations()))));

        /// <summary>True when the entity, one of its properties or one of their child entities holds a violation of that level.</summary>
        public bool HasViolations(BusinessViolationLevel level) => AllViolations().Any(violation => violation.Level == level);
    }
}
