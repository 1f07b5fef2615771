// Stand-in for the maker's framework interface Lanlavik.Progiciel.Authentication.IAuthenticationInfoProvider.
using Lanlavik.Progiciel.ServiceModel;

namespace Lanlavik.Progiciel.Authentication
{
    public interface IAuthenticationInfoProvider
    {
        /// <summary>The tenant an application signs in to for a client context.</summary>
        string GetTenantScheme(string applicationName, ClientContext clientContext);
    }
}
