// Stand-in for the framework's list of first-level regions (Lanlavik.Progiciel.Data.PostalAddress.RegionLevel1Collection).
using System.Collections.Generic;

namespace Lanlavik.Progiciel.Data.PostalAddress
{
    public class RegionLevel1Collection : List<RegionLevel1>
    {
    }
}
