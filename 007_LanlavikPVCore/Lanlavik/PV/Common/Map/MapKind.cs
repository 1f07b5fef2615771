namespace Lanlavik.PV.Common.Map
{
    /// <summary>
    /// The maps of the application (stored as the map's id, PV.Map / MapId).
    /// </summary>
    public enum MapKind
    {
        None = 0,
        Plot,
        Islet,
        CadastralPlot,
        SoilAnalysis,
        SpreadingUnit,
        Spreading,
        SpreadingMap,
        Incorporation,
        Aggregation,
        Import,
        Suivi,
        Tillage,
        Planning,
        PlantGrowth,
        WorkCropPlotting,
        Raster,
        Administrative,
        ALRARIXIslet,
        ExcludedArea,
        ExcludedZntArea,
        ExclusionCause,
        ExclusionZntZone,
        ExclusionZone,
        FertiPlot,
        GeoSituation,
        Parcellary,
        PlantedGrapeField,
        PlotOfProximity,
        PrintingZonePlot,
        SIEPlot,
        SnaPlot,
        ZDHPlot,
        Unknwon,
    }
}
