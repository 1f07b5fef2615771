namespace Lanlavik.PV.Common.Lookup
{
    /// <summary>One list loaded for the client's loading lists: the filter it was loaded with and its entities.</summary>
    public class LookupLoadingEntity
    {
        public LookupFilterBase Filter { get; set; }

        public LookupEntityCollection Entities { get; set; }

        /// <summary>The lookup the entry's list is of.</summary>
        public LookupEntityType Type { get; set; }

        /// <summary>Whether the entry's list is loaded (the client caches a batch once every entry of it is).</summary>
        public bool Loaded { get; set; }
    }
}
