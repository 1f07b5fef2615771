// Stand-in for the maker's framework class Lanlavik.Windows.Lookups.LookupKindsManager: the kinds of lookup of the
// application by name (a kind names the lookup module a field or cell opens); a kind asked for is made once and kept.
using System.Collections.Concurrent;

namespace Lanlavik.Windows.Lookups
{
    public static class LookupKindsManager
    {
        private static readonly ConcurrentDictionary<string, LookupKind> Kinds = new ConcurrentDictionary<string, LookupKind>();

        public static LookupKind GetKind(string name) => Kinds.GetOrAdd(name, n => new LookupKind(n));
    }

    /// <summary>A kind of lookup, known by its name.</summary>
    public class LookupKind
    {
        public LookupKind(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>How the lookup of this kind shows its content (a list dropped down by default).</summary>
        public LookupUIMode UIMode { get; set; }

        /// <summary>Shows the lookup of this kind modally for a helper (set by the host that declares the kind's module and
        /// window); returns how it was closed, the keys chosen being left in the helper's SelectedKeys.</summary>
        public System.Func<Controls.LookupHelper, DialogResult> ShowModal { get; set; }

        /// <summary>Loads the items of this kind's list for a manager, its selection property and source set (set by the
        /// host that declares the kind's module).</summary>
        public System.Func<LookupManagerBase, System.Collections.IList> LoadItems { get; set; }

        public override string ToString() => Name;
    }
}
