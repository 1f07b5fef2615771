using System;

namespace Lanlavik.PV.Common.Parcels.CadastralPlot
{
    /// <summary>Kinds of cadastral plot, as flags (PV.CadastralPlot.PVCadastralPlotKindId is tested with a bit mask).</summary>
    [Flags]
    public enum PVCadastralPlotKind
    {
        None = 0,
        Plot = 1,
        Trace = 2,
        StockFarmingPlot = 4,
        SowingCropsPlot = 8,
        All = Plot | Trace | StockFarmingPlot | SowingCropsPlot,
        /// <summary>A standard cadastral plot (not a trace): the plot kind.</summary>
        CadastralPlotStandard = Plot,
        /// <summary>The cadastral plots themselves (not the traces), as the cadastral plot filter names them.</summary>
        CadastralPlot = Plot
    }
}
