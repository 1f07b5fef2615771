// Stand-in for the maker's framework class Lanlavik.Windows.Data.EntityCollection<TEntity>: a list of entities, the base
// of the entities a list module shows (ListOfEntities).
using System.Collections.Generic;

namespace Lanlavik.Windows.Data
{
    public class EntityCollection<TEntity> : List<TEntity>
    {
        public EntityCollection()
        {
        }

        public EntityCollection(IEnumerable<TEntity> entities) : base(entities)
        {
        }
    }
}
