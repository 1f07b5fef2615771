using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// The stored plot kinds (PV.Plot.PVPlotKindId, <see cref="PVPlotKinds"/>) under the names the plot services and the
    /// import give them, as numbers to compare with the plots' kind ids.
    /// </summary>
    public static class PlotKinds
    {
        /// <summary>A parcel cut out of a main plot: the secondary plot.</summary>
        public const int Parcel = (int)PVPlotKinds.Parcel;

        /// <summary>The cadastral plot, whose surface unit the unit settings give by plot kind.</summary>
        public const int CadastralPlot = (int)PVPlotKinds.CadastralPlot;

        /// <summary>
        /// The temporary grassland sown on a main plot, which shares its surface and takes its EDI code with "#" added,
        /// the code the parcels rules give the direct-seeded (next undersown) plot.
        /// </summary>
        public const int TemporaryGrassLand = (int)PVPlotKinds.NextUndersown;

        /// <summary>
        /// The agricultural parcel, the main plot: with the atypical surfaces, the plots classified by fertilisation method.
        /// </summary>
        public const int AgriculturalParcel = (int)PVPlotKinds.Main;

        /// <summary>
        /// The atypical surface, the farmer's own (virtual) plot, which the ferti plots load beside the main plots.
        /// </summary>
        public const int AtypicalSurface = (int)PVPlotKinds.Generic;
    }
}
