using System.Collections.Generic;

namespace Lanlavik.PV.Common.Lookup
{
    /// <summary>Base of the lookup filters whose items are keyed by <typeparamref name="TKey"/>: the keys asked for, the keys
    /// already chosen and the kinds of data (referential, user...); how much to load and the typed text are the base's.</summary>
    public class LookupFilterBase<TKey> : LookupFilterBase
    {
        public HashSet<TKey> IdsToLoad { get; set; }

        public HashSet<TKey> SelectedKeys { get; set; }

        public DataKinds DataKinds { get; set; }
    }
}
