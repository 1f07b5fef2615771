using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.List
{
    /// <summary>
    /// The list loading service (<see cref="ILoadListService"/>) the operation lookups call.
    /// </summary>
    public static class ILoadListServiceHelper
    {
        /// <summary>The service's instance, as <see cref="ServiceProviderHelper{T}"/> gives it.</summary>
        public static ILoadListService Instance
        {
            get { return ServiceProviderHelper<ILoadListService>.Instance; }
        }
    }
}
