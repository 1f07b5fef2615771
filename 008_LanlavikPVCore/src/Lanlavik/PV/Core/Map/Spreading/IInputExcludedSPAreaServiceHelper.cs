using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>
    /// The client's way to the IInputExcludedSPAreaService contract: the service the current service provider gives for it.
    /// </summary>
    public static class IInputExcludedSPAreaServiceHelper
    {
        public static IInputExcludedSPAreaService Instance => ServiceProviderHelper<IInputExcludedSPAreaService>.Instance;
    }
}
