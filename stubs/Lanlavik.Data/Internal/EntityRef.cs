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

        private Dictionary<string, object> _idEntity;

        /// <summary>The key values of the entity (its Id property; none when it has no Id), to which the code may add the key
        /// of the entity a violation is about (AddValue).</summary>
        public Dictionary<string, object> IdEntity
        {
            get
            {
                if (_idEntity == null)
                {
                    var idProperty = Entity?.GetType().GetProperty("Id");
                    _idEntity = idProperty == null ? new Dictionary<string, object>() : new Dictionary<string, object> { { "Id", idProperty.GetValue(Entity) } };
                }
                return _idEntity;
            }
        }

        public BusinessViolationCollection Violations { get; } = new BusinessViolationCollection();

        public PropertyRefCollection PropertiesRef { get; }

        /// <summary>The violations of the entity followed by those of its properties and of their child entities; those of the
        /// entity and of its properties carry the entity's key values (EntityRefKey), by which the callers find the entities
        /// violated.</summary>
        public IEnumerable<BusinessViolation> AllViolations()
            => Violations.Select(WithEntityKey).Concat(PropertiesRef.SelectMany(p => p.Violations.Select(WithEntityKey).Concat(p.EntityChildRef.SelectMany(c => c.AllViolations()))));

        /// <summary>Gives the violation the key values of the entity it is set on (a key it already holds is kept).</summary>
        private BusinessViolation WithEntityKey(BusinessViolation violation)
        {
            foreach (KeyValuePair<string, object> key in IdEntity)
            {
                if (!violation.EntityRefKey.ContainsKey(key.Key))
                {
                    violation.EntityRefKey[key.Key] = key.Value;
                }
            }
            return violation;
        }

        /// <summary>
        /// The violations of that error kind of the entity, its properties and their child entities; clearing the selection
        /// takes them off the entity.
        /// </summary>
        public BusinessViolationSelection AllViolations(int errorKind)
        {
            return new BusinessViolationSelection(AllViolations().Where(violation => violation.ErrorKind == errorKind), RemoveViolation);
        }

        /// <summary>Takes the violations of that error kind off the entity, its properties and their child entities.</summary>
        public void RemoveViolations(int errorKind)
        {
            AllViolations(errorKind).Clear();
        }

        /// <summary>Takes the violation off the entity, its properties and their child entities.</summary>
        private void RemoveViolation(BusinessViolation violation)
        {
            Violations.Remove(violation);
            foreach (PropertyRef property in PropertiesRef)
            {
                property.Violations.Remove(violation);
                foreach (EntityRef child in property.EntityChildRef)
                    child.RemoveViolation(violation);
            }
        }

        /// <summary>The violations of the entity, its properties and their child entities that are errors (no warning).</summary>
        public BusinessViolationCollection Errors() => new BusinessViolationCollection(AllViolations()).Errors();

        /// <summary>True when the entity, one of its properties or one of their child entities holds a violation of that level.</summary>
        public bool HasViolations(BusinessViolationLevel level) => AllViolations().Any(violation => violation.Level == level);
    }
}
