// Stand-in for the framework's list of second-level regions (Lanlavik.Progiciel.Data.PostalAddress.RegionLevel2Collection).
using System.Collections.Generic;

namespace Lanlavik.Progiciel.Data.PostalAddress
{
    public class RegionLevel2Collection : List<RegionLevel2>
    {
    }
}
