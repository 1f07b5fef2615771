// Stand-in for the maker's framework class Lanlavik.ServiceModel.ServiceProviderHelper<T>: the service of a contract,
// as the current service provider gives it.
namespace Lanlavik.ServiceModel
{
    public static class ServiceProviderHelper<T> where T : class
    {
        public static T Instance => ServiceProvider.Instance.GetService<T>();
    }
}
