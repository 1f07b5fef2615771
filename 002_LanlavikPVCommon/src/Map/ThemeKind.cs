namespace Lanlavik.PV.Common.Map
{
    /// <summary>Kind of a legend theme (list of values, numeric classes, raster...); its number is PV.ThemeKind.Id.</summary>
    public enum ThemeKind
    {
        IntraPlot,
        IntraPlotDaubUpdatedRaster,
        IntraPlotRaster,
        Intraparcellaire,
        List,
        Mono,
        Numeric,
        Numerical,
        Percentile,
        Raster,
        StringTheme,
        Variable,
    }
}
