namespace Lanlavik.PV.Common.Parcels
{
    /// <summary>The plot kind a surface unit is set for (PlotKindSurfaceUnit.PlotKindId).</summary>
    public enum PlotKindSurfaceUnitType
    {
        Undefined = 0,
        Plot = 1,
        Islet = 2,
        CadastralPlot = 3,
        CropPlots = 4
    }
}
