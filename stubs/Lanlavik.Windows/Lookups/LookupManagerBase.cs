// Stand-in for the maker's framework class Lanlavik.Windows.Lookups.LookupManagerBase: the link between a lookup field and
// the module behind its list, with the keys chosen in the field. The lookup's commands given a manager act on the field it
// links.
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Lookups.Managers;

namespace Lanlavik.Windows.Lookups
{
    public class LookupManagerBase : ILookupManagerProvider
    {
        public LookupManagerBase(Lookup lookup, ILookupModule module)
        {
            Lookup = lookup;
            Module = module;
        }

        /// <summary>The lookup field.</summary>
        public Lookup Lookup { get; }

        /// <summary>The module behind the list of the field.</summary>
        public ILookupModule Module { get; }

        /// <summary>The keys of the entities chosen in the field.</summary>
        public System.Collections.IList SelectedKeys { get; set; } = new System.Collections.ArrayList();

        LookupManagerBase ILookupManagerProvider.Manager => this;
    }
}
