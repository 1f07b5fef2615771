// Stand-in for the maker's framework class Lanlavik.Windows.Lookups.LookupPropertyEvents<TFilter>: the events of a lookup
// bound to one view property.
using System;

namespace Lanlavik.Windows.Lookups
{
    public class LookupPropertyEvents<TFilter>
    {
        public event EventHandler<InitializeLookupModuleEventArgs<TFilter>> Initialize;

        internal void RaiseInitialize(object sender, InitializeLookupModuleEventArgs<TFilter> e) => Initialize?.Invoke(sender, e);
    }
}
