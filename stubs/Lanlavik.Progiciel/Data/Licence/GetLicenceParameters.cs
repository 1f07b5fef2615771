// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.Licence.GetLicenceParameters: which licence is asked of the licence service.
namespace Lanlavik.Progiciel.Data.Licence
{
    public class GetLicenceParameters
    {
        public string ClientId { get; set; }

        public int DomainId { get; set; }

        public string ApplicationName { get; set; }
    }
}
