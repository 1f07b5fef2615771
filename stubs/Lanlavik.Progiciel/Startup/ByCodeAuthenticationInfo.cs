// Stand-in for the maker's framework class Lanlavik.Progiciel.Startup.ByCodeAuthenticationInfo: sign-in information
// given by code (silent sign-in): the client authentication and the data set of the domain to open.
using Lanlavik.Progiciel.Data.Domain;

namespace Lanlavik.Progiciel.Startup
{
    public class ByCodeAuthenticationInfo
    {
        public ClientAuthenticationInfo AuthenticationInfo { get; set; }

        public string DomainDataSetLabel { get; set; }
    }
}
