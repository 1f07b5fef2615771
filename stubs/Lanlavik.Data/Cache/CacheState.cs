// Stand-in for the maker's framework enum Lanlavik.Data.CacheState: what a cache holds.
namespace Lanlavik.Data
{
    public enum CacheState
    {
        /// <summary>Nothing loaded yet.</summary>
        Default = 0,
        /// <summary>The name some providers give a cache still to be filled.</summary>
        Hit = Default,
        /// <summary>Filled with what was asked for.</summary>
        Filled = 1,
        /// <summary>Holds every entity.</summary>
        All = 2,
        /// <summary>Loaded.</summary>
        Loaded = 3,
        /// <summary>Brought up to date.</summary>
        Updated = 4,
        /// <summary>To be brought up to date again.</summary>
        NotUpdated = 5,
        /// <summary>Still valid.</summary>
        Valid = 6
    }
}
