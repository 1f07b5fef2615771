using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Engine.DataAccess.PAC
{
    /// <summary>The plot kind the PAC eco-plan load takes (PV.Plot.PVPlotKindId): the main plots.</summary>
    public enum PVPlotId
    {
        Main = PVPlotKinds.Main
    }
}
