// Stand-in for the maker's framework class Lanlavik.ServiceModel.ServiceBase: base of the services the host exposes.
namespace Lanlavik.ServiceModel
{
    public abstract class ServiceBase : IServiceBase
    {
    }
}
