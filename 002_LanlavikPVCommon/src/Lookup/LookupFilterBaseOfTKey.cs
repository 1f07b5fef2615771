using System.Collections.Generic;

namespace Lanlavik.PV.Common.Lookup
{
    /// <summary>Base of the lookup filters whose items are keyed by <typeparamref name="TKey"/>: how much to load, the keys asked
    /// for, the keys already chosen, a text the label starts with or contains, and the kinds of data (referential, user...).</summary>
    public class LookupFilterBase<TKey> : LookupFilterBase
    {
        public LoadingLevel LoadingLevel { get; set; }

        public HashSet<TKey> IdsToLoad { get; set; }

        public HashSet<TKey> SelectedKeys { get; set; }

        public string FilterValue { get; set; }

        public DataKinds DataKinds { get; set; }

        /// <summary>Length the typed text must reach before the lookup shows an error for it.</summary>
        public int FilterValueMinLength { get; set; }
    }
}
