// Stand-in for the maker's framework class Lanlavik.Windows.Lookups.LookupEvents<TFilter>: the events of a lookup module
// kind for each view property (or lookup control, or grid column) it is bound to (LookupEvents[property].Initialize).
using System.Collections.Concurrent;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.Windows.Lookups
{
    public class LookupEvents<TFilter>
    {
        private readonly ConcurrentDictionary<object, LookupPropertyEvents<TFilter>> _events = new ConcurrentDictionary<object, LookupPropertyEvents<TFilter>>();

        public LookupPropertyEvents<TFilter> this[IPropertyDescriptor property] => _events.GetOrAdd(property, p => new LookupPropertyEvents<TFilter>());

        /// <summary>The events of the lookup of a control or grid column (a lookup field of a page, a lookup column).</summary>
        public LookupPropertyEvents<TFilter> this[System.Windows.DependencyObject element] => _events.GetOrAdd(element, e => new LookupPropertyEvents<TFilter>());

        /// <summary>Raises Initialize for the property the lookup is bound to.</summary>
        public void RaiseInitialize(IPropertyDescriptor property, object sender, InitializeLookupModuleEventArgs<TFilter> e)
        {
            if (_events.TryGetValue(property, out LookupPropertyEvents<TFilter> events))
                events.RaiseInitialize(sender, e);
        }
    }
}
