// Stand-in for the maker's framework class Lanlavik.Windows.Lookups.LookupManagerBase: the link between a lookup field and
// the module behind its list, with the keys chosen in the field. The lookup's commands given a manager act on the field it
// links; a manager made for a kind alone (LookupHelper) reads the kind's items for the source its chooser gives.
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

        public LookupManagerBase(LookupKind kind)
        {
            Kind = kind;
        }

        /// <summary>The kind of lookup the manager was made for, without a field.</summary>
        public LookupKind Kind { get; }

        /// <summary>The property of the source the chosen keys are for.</summary>
        public Lanlavik.Windows.Data.PropertyDescription.InputPropertyDescriptor SelectionProperty { get; set; }

        private System.Func<LookupManagerBase, object> _selectionPropertySourceChooser;

        /// <summary>Makes the object the chooser gives the source of the selection property.</summary>
        public void ForceSelectionPropertySourceChooser(System.Func<LookupManagerBase, object> chooser)
        {
            _selectionPropertySourceChooser = chooser;
        }

        /// <summary>The object holding the selection property (from the chooser forced, if any).</summary>
        public object SelectionPropertySource => _selectionPropertySourceChooser?.Invoke(this);

        /// <summary>The items of the kind for this manager, as the host that declares the kind loads them; null when no
        /// host loads the kind.</summary>
        public System.Collections.IList Items => Kind?.LoadItems?.Invoke(this);

        /// <summary>The lookup field.</summary>
        public Lookup Lookup { get; }

        /// <summary>The module behind the list of the field.</summary>
        public ILookupModule Module { get; }

        /// <summary>The keys of the entities chosen in the field.</summary>
        public System.Collections.IList SelectedKeys { get; set; } = new System.Collections.ArrayList();

        LookupManagerBase ILookupManagerProvider.Manager => this;
    }
}
