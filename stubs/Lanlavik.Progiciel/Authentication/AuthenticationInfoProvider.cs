// Stand-in for the maker's framework class Lanlavik.Progiciel.Authentication.AuthenticationInfoProvider: the tenant of
// an application is its name, followed by "/" and the client id when the context has one.
using Lanlavik.Progiciel.ServiceModel;

namespace Lanlavik.Progiciel.Authentication
{
    public class AuthenticationInfoProvider : IAuthenticationInfoProvider
    {
        public string GetTenantScheme(string applicationName, ClientContext clientContext)
            => GetTenantScheme(applicationName, clientContext?.ClientId);

        public string GetTenantScheme(string applicationName, ServiceContext serviceContext)
            => GetTenantScheme(applicationName, serviceContext?.ClientId);

        private static string GetTenantScheme(string applicationName, string clientId)
            => string.IsNullOrEmpty(clientId) ? applicationName : applicationName + "/" + clientId;
    }
}
