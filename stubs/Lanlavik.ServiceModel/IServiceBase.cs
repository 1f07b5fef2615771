// Stand-in for the maker's framework interface Lanlavik.ServiceModel.IServiceBase: what every service the host exposes is.
namespace Lanlavik.ServiceModel
{
    public interface IServiceBase
    {
    }
}
