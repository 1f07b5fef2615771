// Stand-in for the maker's framework interface Lanlavik.Progiciel.ServiceModel.IAuthenticationInfoProvider.
namespace Lanlavik.Progiciel.ServiceModel
{
    public interface IAuthenticationInfoProvider
    {
        /// <summary>The authentication scheme of the tenant of <paramref name="serviceContext"/> for an application ("PV").</summary>
        string GetTenantScheme(string applicationName, ServiceContext serviceContext);
    }
}
