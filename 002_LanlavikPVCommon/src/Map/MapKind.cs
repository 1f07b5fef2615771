namespace Lanlavik.PV.Common.Map
{
    /// <summary>
    /// The maps of the application (stored as the map's id, PV.Map / MapId). The last five are the maps a map
    /// print is made of (a print document kind gives one of them; ZoneOnly prints the printing zones alone).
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
        ParcellaryPlot,
        IsletPlot,
        Soil,
        ZoneOnly,
    }
}
