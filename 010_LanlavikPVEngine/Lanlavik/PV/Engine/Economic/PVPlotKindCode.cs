using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Engine.Economic
{
    /// <summary>
    /// The plot kinds (PV.Plot.PVPlotKindId) whose surface makes a farm's cultivated surface, over which the other
    /// credits and costs with no support list are shared: the same kinds that take a share (main and secondary plots).
    /// </summary>
    public enum PVPlotKindCode
    {
        Walking = PVPlotKinds.Main,
        Walking_Foncier = PVPlotKinds.Secondary
    }
}
