// Stand-in for the maker's framework class Lanlavik.Windows.Controls.LookupHelper: opens the lookup of a kind (KindId) from
// code, outside any lookup field, with keys preselected (SelectedKeys), and gives back the keys the user chose. It stands
// as the property its lookup is bound to, so that a lookup module's Initialize handlers are registered for it
// (LookupEvents[helper].Initialize), and it owns an object context of its own (InstanceFor); its manager reads the kind's
// items without showing it (the load tests).
using System.Collections;
using Lanlavik.ComponentModel;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Managers;

namespace Lanlavik.Windows.Controls
{
    public class LookupHelper : DescriptableObjectContextOwnerBase, IPropertyDescriptor, ILookupManagerProvider
    {
        private LookupManagerBase _manager;

        /// <summary>A helper opening lookups with no module or view behind it.</summary>
        public static LookupHelper CreateHelper()
        {
            return CreateHelper(null);
        }

        /// <summary>A helper opening lookups for the module or view given (the entity view the lookup is initialized
        /// with).</summary>
        public static LookupHelper CreateHelper(object owner)
        {
            return new LookupHelper { Owner = owner };
        }

        /// <summary>The module or view the lookup is opened for.</summary>
        public object Owner { get; private set; }

        /// <summary>The name of the kind of lookup opened.</summary>
        public string KindId { get; set; }

        /// <summary>Whether several keys may be chosen.</summary>
        public bool IsMultiSelection { get; set; }

        /// <summary>The keys preselected when the lookup opens; the keys chosen once it is closed with OK.</summary>
        public IList SelectedKeys { get; set; }

        /// <summary>Opens the lookup and waits until it is closed.</summary>
        public void Show()
        {
            ShowDialog();
        }

        /// <summary>Opens the lookup of the kind through the host that shows it, and waits until it is closed; the
        /// selected keys are those chosen when it is closed with OK. A kind no host shows is closed at once with
        /// Cancel.</summary>
        public DialogResult ShowDialog()
        {
            LookupKind kind = LookupKindsManager.GetKind(KindId);
            if (kind.ShowModal == null)
                return DialogResult.Cancel;
            return kind.ShowModal(this);
        }

        /// <summary>The manager of the helper's kind (made once the kind is set), which reads its items.</summary>
        LookupManagerBase ILookupManagerProvider.Manager => _manager ??= new LookupManagerBase(LookupKindsManager.GetKind(KindId));

        string IPropertyDescriptor.Name => KindId;

        object IPropertyDescriptor.GetValue(object view) => SelectedKeys;
    }
}
