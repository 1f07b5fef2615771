using Lanlavik.Windows.Lookups.Internal;

namespace Lanlavik.PV.Common.Lookup
{
    /// <summary>
    /// The product's lookup module of entities given through their own views and filtered through a filter view: the
    /// module loads its entities with the filter its Initialize handlers set (LoadEntities), turns keys into entities
    /// (KeyToEntity) and entities into the text shown (ViewToText).
    /// </summary>
    public abstract class LookupModuleBase<TModule, TEntity, TEntityView, TKey, TFilter, TFilterView>
        : UILookupModuleBase<TModule, TEntity, TEntityView, TKey, TFilter, TFilterView>
        where TEntity : class where TFilter : class
    {
    }
}
