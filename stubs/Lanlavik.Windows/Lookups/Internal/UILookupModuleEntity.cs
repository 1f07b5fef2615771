// Stand-in for the maker's framework class Lanlavik.Windows.Lookups.Internal.UILookupModuleEntity<TEntity, TFilter>: what a
// lookup module's view shows: the filter it loads with (Params, also named Filter) and the entities it loaded, and the keys
// the user picked.
using System.Collections;
using System.Collections.Generic;

namespace Lanlavik.Windows.Lookups.Internal
{
    public class UILookupModuleEntity<TEntity, TFilter>
    {
        public TFilter Filter { get; set; }

        /// <summary>The filter the lookup loads with (the same as Filter).</summary>
        public TFilter Params
        {
            get => Filter;
            set => Filter = value;
        }

        /// <summary>The keys of the entities the user picked (the module's SelectedKeys).</summary>
        public IList SelectedKeys { get; set; }

        public List<TEntity> Items { get; set; } = new List<TEntity>();
    }
}
