// Stand-in for the maker's framework class Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<TEntity, TView, TValue>:
// a view property read from and written to the entity property of the same name. The Initialize handlers added to it run
// when a lookup editing the property is initialized, whatever module opened it.
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.Windows.Data.PropertyDescription
{
    public class EntityValueProperty<TEntity, TView, TValue> : ViewBase<TEntity>.EntityValueProperty<TView, TValue>, ILookupInitializeSource where TEntity : class
    {
        public EntityValueProperty(string name) : base(name)
        {
        }

        /// <summary>The Initialize handlers of the lookups editing the property (added and removed with += and -=), each
        /// taking the filter of its lookup kind.</summary>
        public LookupInitializeHandlers Initialize { get; set; } = LookupInitializeHandlers.Empty;
    }
}
