// Stand-in for the maker's framework's registration of a module for the events of a lookup kind it names
// (module.LookupEvents<TModule, TEntity, TEntityView, TKey, TFilter, TFilterView>(property).Initialize += handler): the
// same events as TModule.LookupEvents[property], raised when a lookup of that kind is initialized for the property.
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups.Internal;

namespace Lanlavik.Windows.Lookups
{
    public static class ModuleLookupEventsExtensions
    {
        public static LookupPropertyEvents<TFilter> LookupEvents<TModule, TEntity, TEntityView, TKey, TFilter, TFilterView>(this IModuleLookupEventsOwner module, IPropertyDescriptor property)
            where TEntity : class where TFilter : class
        {
            return LookupEventsOfModule<TModule, TFilter>.Events[property];
        }
    }
}
