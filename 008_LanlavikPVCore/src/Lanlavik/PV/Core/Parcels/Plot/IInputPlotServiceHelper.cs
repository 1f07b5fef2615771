using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// The client's way to the IInputPlotService contract: the service the current service provider gives for it.
    /// </summary>
    public static class IInputPlotServiceHelper
    {
        public static IInputPlotService Instance => ServiceProviderHelper<IInputPlotService>.Instance;
    }
}
