// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.Startup.SamlAuthenticationParameter: the SAML sign-in
// parameters of a domain, handed on whole (no member is named by the code).
namespace Lanlavik.Progiciel.Data.Startup
{
    public class SamlAuthenticationParameter
    {
    }
}
