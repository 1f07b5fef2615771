using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>Plot kinds as the plot selection print names them: the farm's (main) plots.</summary>
    public enum PlotKinds
    {
        Exploitation = PVPlotKinds.Main
    }
}
