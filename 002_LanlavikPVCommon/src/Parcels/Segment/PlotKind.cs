using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Common.Parcels.Segment
{
    /// <summary>
    /// Kinds of the crop segments of a plot (PV.Plot.PVPlotKindId), as the plot import completes them: the main and
    /// secondary crops (the main and secondary plots), the border, which has a map object of its own, and the destroyed
    /// and regrowing crops, which take a destruction mode. The code gives no number for the last three: they take the
    /// bits past those of <see cref="PVPlotKinds"/>.
    /// </summary>
    public enum PlotKind
    {
        MainCrop = PVPlotKinds.Main,
        SecondaryCrop = PVPlotKinds.Secondary,
        Border = 134217728,
        Destruction = 268435456,
        Regrowth = 536870912
    }
}
