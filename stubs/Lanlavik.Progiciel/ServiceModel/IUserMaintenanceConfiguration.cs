// Stand-in for the maker's framework interface Lanlavik.Progiciel.ServiceModel.IUserMaintenanceConfiguration: the maintenance
// sign-in configuration an application gives its host.
namespace Lanlavik.Progiciel.ServiceModel
{
    public interface IUserMaintenanceConfiguration
    {
    }
}
