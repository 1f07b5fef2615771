// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.Licence.InstalledLicenceBase: what every installed
// licence tells of where it is used (its language and country).
namespace Lanlavik.Progiciel.Data.Licence
{
    public class InstalledLicenceBase
    {
        public string Language { get; set; }

        public string Country { get; set; }
    }
}
