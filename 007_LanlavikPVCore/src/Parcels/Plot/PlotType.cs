using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Kinds of plot (PV.Plot.PVPlotKindId) the plot rules join to a main plot by its MainPlotId: the plot cultivated
    /// with the main crop is its secondary plot, as the PER synthesis joins it.
    /// </summary>
    public enum PlotType
    {
        PlotCultivatedWithMainCrop = PVPlotKinds.Secondary
    }
}
