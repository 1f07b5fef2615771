// Stand-in for the maker's framework interface Lanlavik.Progiciel.ServiceModel.IAuthenticationInfoProvider: the tenant an application signs in to.
namespace Lanlavik.Progiciel.ServiceModel
{
    public interface IAuthenticationInfoProvider
    {
        /// <summary>The authentication scheme of the tenant of <paramref name="serviceContext"/> for an application ("PV").</summary>
        string GetTenantScheme(string applicationName, ServiceContext serviceContext);

        /// <summary>The tenant an application signs in to for a client context (the client side, 001).</summary>
        string GetTenantScheme(string applicationName, ClientContext clientContext);
    }
}
