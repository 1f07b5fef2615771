using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Engine.DataAccess.PAC
{
    /// <summary>The plot kind the PAC indicator load takes (PV.Plot.PVPlotKindId): the main plots.</summary>
    public enum MainPVPlotKind
    {
        Main = PVPlotKinds.Main
    }
}
