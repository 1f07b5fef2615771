// Stand-in for the maker's framework class Lanlavik.Windows.Lookups.UICustomLookupModule: a lookup module whose entities
// and filter are shown through plain entity views (see LookupModule).
using Lanlavik.Windows.Data;

namespace Lanlavik.Windows.Lookups
{
    public abstract class UICustomLookupModule<TModule, TEntity, TKey, TFilter>
        : LookupModule<TModule, TEntity, EntityViewBase<TEntity>, TKey, TFilter, EntityViewBase<TFilter>>
        where TEntity : class where TFilter : class
    {
    }
}
