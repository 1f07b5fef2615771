// Stand-in for the maker's framework extension IObjectProvider.InstanceOf<T>: what a module or context provides of a type:
// the service of a contract (an interface), else its object of T's own description, as a module's InstanceOf gives it.
using Lanlavik.ServiceModel;

namespace Lanlavik.ComponentModel
{
    public static class ObjectProviderExtensions
    {
        public static T InstanceOf<T>(this IObjectProvider provider) where T : class
        {
            return typeof(T).IsInterface ? ServiceProviderHelper<T>.Instance : provider.InstanceFor<T>();
        }
    }
}
