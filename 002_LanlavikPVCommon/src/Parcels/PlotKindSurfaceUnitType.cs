namespace Lanlavik.PV.Common.Parcels
{
    /// <summary>The plot kind a surface unit is set for (PlotKindSurfaceUnit.PlotKindId).</summary>
    public enum PlotKindSurfaceUnitType
    {
        Undefined = 0,
        Plot = 1,
        Islet = 2,
        CadastralPlot = 3,
        /// <summary>The surface worked by an action.</summary>
        Worked = 4,
        /// <summary>The surface of a plot left for spraying outside its buffer zones (ZNT).</summary>
        SPIPBU = 5,
        /// <summary>A classic (agricultural) plot.</summary>
        Classic = Plot
    }
}
