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

        public override string ToString() => Name;
    }
}
