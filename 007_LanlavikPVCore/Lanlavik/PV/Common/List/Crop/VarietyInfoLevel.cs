using System;

namespace Lanlavik.PV.Common.List.Crop
{
    /// <summary>How much of a variety a lookup loads: the minimum (id, name) or everything (None).</summary>
    [Flags]
    public enum VarietyInfoLevel
    {
        None = 0,
        Minimum = 1,
        // The varieties with their catalogue data and species link, or whole (everything is read, as for None).
        CatalogDatasSpeciesLink = 2,
        Variety = 4
    }
}
