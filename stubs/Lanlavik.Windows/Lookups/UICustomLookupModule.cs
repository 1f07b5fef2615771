// Stand-in for the maker's framework class Lanlavik.Windows.Lookups.UICustomLookupModule: a lookup module whose entities
// and filter are shown through plain entity views (see UILookupModuleBase).
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups.Internal;

namespace Lanlavik.Windows.Lookups
{
    public abstract class UICustomLookupModule<TModule, TEntity, TKey, TFilter>
        : UILookupModuleBase<TModule, TEntity, EntityViewBase<TEntity>, TKey, TFilter, EntityViewBase<TFilter>>
        where TEntity : class where TFilter : class
    {
    }
}
