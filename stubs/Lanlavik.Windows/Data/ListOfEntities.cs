// Stand-in for the maker's framework class Lanlavik.Windows.Data.ListOfEntities<TEntity>: the entities a list module
// shows, the entity of its view.
using System.Collections.Generic;

namespace Lanlavik.Windows.Data
{
    public class ListOfEntities<TEntity> : List<TEntity>
    {
        public ListOfEntities()
        {
        }

        public ListOfEntities(IEnumerable<TEntity> entities) : base(entities)
        {
        }
    }
}
