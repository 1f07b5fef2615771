// Stand-in for the maker's framework class Lanlavik.Windows.Lookups.LookupModule: the base of the lookup modules shown
// through the entity and filter views they name (see UILookupModuleBase); its LookupEvents are the lookup kind's.
using Lanlavik.Windows.Lookups.Internal;

namespace Lanlavik.Windows.Lookups
{
    public abstract class LookupModule<TModule, TEntity, TEntityView, TKey, TFilter, TFilterView>
        : UILookupModuleBase<TModule, TEntity, TEntityView, TKey, TFilter, TFilterView>
        where TEntity : class where TFilter : class
    {
    }
}
