using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Map.SNA
{
    /// <summary>
    /// The client's way to the IInputSnaService contract: the service the current service provider gives for it.
    /// </summary>
    public static class IInputSnaServiceHelper
    {
        public static IInputSnaService Instance => ServiceProviderHelper<IInputSnaService>.Instance;
    }
}
