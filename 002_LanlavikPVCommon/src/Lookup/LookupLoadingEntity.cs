namespace Lanlavik.PV.Common.Lookup
{
    /// <summary>One list loaded for the client's loading lists: the filter it was loaded with and its entities.</summary>
    public class LookupLoadingEntity
    {
        public LookupFilterBase Filter { get; set; }

        public LookupEntityCollection Entities { get; set; }
    }
}
