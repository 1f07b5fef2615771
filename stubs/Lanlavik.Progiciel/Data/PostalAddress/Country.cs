// Stand-in for the framework's country of a postal address (Lanlavik.Progiciel.Data.PostalAddress.Country): its ISO code
// and its name.
namespace Lanlavik.Progiciel.Data.PostalAddress
{
    public class Country
    {
        public string CodeISO { get; set; }

        public string Name { get; set; }
    }
}
