using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>
    /// The client's way to the IMapService contract: the service the current service provider gives for it.
    /// </summary>
    public static class IMapServiceHelper
    {
        public static IMapService Instance => ServiceProviderHelper<IMapService>.Instance;
    }
}
