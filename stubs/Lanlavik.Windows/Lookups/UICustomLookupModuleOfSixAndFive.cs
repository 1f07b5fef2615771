// Stand-in for the maker's framework classes Lanlavik.Windows.Lookups.UICustomLookupModule with their own entity view (and
// filter view) types, and without a filter: lookup modules shown through the views given (see UILookupModuleBase).
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups.Internal;

namespace Lanlavik.Windows.Lookups
{
    public abstract class UICustomLookupModule<TModule, TEntity, TEntityView, TKey, TFilter, TFilterView>
        : LookupModule<TModule, TEntity, TEntityView, TKey, TFilter, TFilterView>
        where TEntity : class where TFilter : class
    {
    }

    public abstract class UICustomLookupModule<TModule, TEntity, TEntityView, TKey, TFilter>
        : LookupModule<TModule, TEntity, TEntityView, TKey, TFilter, EntityViewBase<TFilter>>
        where TEntity : class where TFilter : class
    {
    }

    /// <summary>A lookup module loading its entities with no filter.</summary>
    public abstract class UICustomLookupModule<TModule, TEntity, TKey>
        : LookupModule<TModule, TEntity, EntityViewBase<TEntity>, TKey, LookupParamsEmpty, EntityViewBase<LookupParamsEmpty>>
        where TEntity : class
    {
    }
}
