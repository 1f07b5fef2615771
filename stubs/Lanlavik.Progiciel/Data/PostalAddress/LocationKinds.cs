// Stand-in for the maker's framework enum Lanlavik.Progiciel.Data.PostalAddress.LocationKinds: the kinds of places a
// country's postal addresses are made of (its regions of the first and second levels, its cities, their localities and
// sub-localities), as flags.
using System;

namespace Lanlavik.Progiciel.Data.PostalAddress
{
    [Flags]
    public enum LocationKinds
    {
        None = 0,
        RegionLevel1 = 1,
        RegionLevel2 = 2,
        City = 4,
        Locality = 8,
        SubLocality = 16,
        All = RegionLevel1 | RegionLevel2 | City | Locality | SubLocality
    }
}
