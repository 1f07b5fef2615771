using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Common.Map.Config.SRS
{
    /// <summary>Filter of the spatial reference system lookup: a country, and whether the geographic systems are wanted.</summary>
    public class LookupSrsFilter : LookupFilterBase<int>
    {
        public ManagedCountry ManagedCountry { get; set; }

        public bool IsGeoSystemNeeded { get; set; }
    }
}
