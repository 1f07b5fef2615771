// Stand-in for the framework's first-level region of a postal address (Lanlavik.Progiciel.Data.PostalAddress.RegionLevel1,
// the French region): its code, its name and the ISO code of its country.
namespace Lanlavik.Progiciel.Data.PostalAddress
{
    public class RegionLevel1
    {
        public string Code { get; set; }

        public string Name { get; set; }

        public string CountryCodeISO { get; set; }
    }
}
