// Stand-in for the maker's framework class Lanlavik.Data.Internal.EntityRefCollection: the entity references of a result, created on first access.
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.Data.Internal
{
    public class EntityRefCollection : List<EntityRef>
    {
        public EntityRef this[object entity]
        {
            get
            {
                EntityRef entityRef = Find(e => ReferenceEquals(e.Entity, entity));
                if (entityRef == null)
                {
                    entityRef = new EntityRef(entity);
                    Add(entityRef);
                }

                return entityRef;
            }
        }

        /// <summary>The violations of that kind on the entities referenced.</summary>
        public BusinessViolationCollection AllViolations(int errorKind)
        {
            return new BusinessViolationCollection(this.SelectMany(entityRef => entityRef.AllViolations()).Where(violation => violation.ErrorKind == errorKind));
        }
    }
}
