namespace Lanlavik.PV.Common.Lookup
{
    /// <summary>One list loaded for the client's loading lists: the filter it was loaded with and its entities.</summary>
    public class LookupLoadingEntity
    {
        public LookupFilterBase Filter { get; set; }

        public LookupEntityCollection Entities { get; set; }

        /// <summary>What the entry's list is of: a <see cref="LookupEntityType"/> for the lookup lists (the client switches on
        /// it), or the entity's <see cref="System.Type"/> for the object contexts (the client compares it with typeof).</summary>
        public object Type { get; set; }

        /// <summary>Whether the entry's list is loaded (the client caches a batch once every entry of it is).</summary>
        public bool Loaded { get; set; }
    }
}
