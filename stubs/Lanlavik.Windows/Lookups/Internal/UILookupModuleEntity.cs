// Stand-in for the maker's framework class Lanlavik.Windows.Lookups.Internal.UILookupModuleEntity<TEntity, TFilter>: what a
// lookup module's view shows: the filter it loads with and the entities it loaded.
using System.Collections.Generic;

namespace Lanlavik.Windows.Lookups.Internal
{
    public class UILookupModuleEntity<TEntity, TFilter>
    {
        public TFilter Filter { get; set; }

        public List<TEntity> Items { get; set; } = new List<TEntity>();
    }
}
