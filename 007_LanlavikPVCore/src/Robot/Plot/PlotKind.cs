using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Core.Robot.Plot
{
    /// <summary>
    /// The stored plot kinds (PV.Plot.PVPlotKindId, <see cref="PVPlotKinds"/>) the plot test copier picks its source plots by.
    /// </summary>
    public static class PlotKind
    {
        /// <summary>The fruit tree plots: the ligneous plots.</summary>
        public const int FruitTree = (int)PVPlotKinds.Ligneous;
    }
}
