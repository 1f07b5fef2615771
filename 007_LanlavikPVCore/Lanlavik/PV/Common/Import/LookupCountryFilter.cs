namespace Lanlavik.PV.Common.Import
{
    /// <summary>Filter of the country lookup of the import (the countries a file's coordinates and formats may belong to).</summary>
    public class LookupCountryFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
    }
}
