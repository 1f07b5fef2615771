// Stand-in for the framework's second-level region of a postal address (Lanlavik.Progiciel.Data.PostalAddress.RegionLevel2,
// the French department): its code, which the soil kinds list, its name and the code of its first-level region.
namespace Lanlavik.Progiciel.Data.PostalAddress
{
    public class RegionLevel2
    {
        public string Code { get; set; }

        public string Name { get; set; }

        public string RegionLevel1Code { get; set; }
    }
}
