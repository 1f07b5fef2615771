namespace Lanlavik.PV.Common.Parcels
{
    /// <summary>The plot kind a surface unit is set for (PlotKindSurfaceUnit.PlotKindId).</summary>
    public enum PlotKindSurfaceUnitType
    {
        Undefined = 0,
        Plot = 1,
        Islet = 2,
        CadastralPlot = 3,
        /// <summary>Any area drawn on the map (ZDH...).</summary>
        Area = 4
    }
}
