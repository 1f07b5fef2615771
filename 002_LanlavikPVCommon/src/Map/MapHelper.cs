namespace Lanlavik.PV.Common.Map
{
    /// <summary>Helpers of the maps shared by the map prints (010) and the map screens (008).</summary>
    public static class MapHelper
    {
        /// <summary>
        /// The business kind of the main sheet of a map: the sheet whose objects the map is about (its filter gives the
        /// print's farms and harvest year, its objects are those of the legend). The plots' maps (plot, parcellary,
        /// islet, proximity, printing zone, crop work) show crop plots; the fertilizing, spreading and SIE maps their
        /// own plots; the ALRARIX and cadastral maps the ALRARIX parcels. Any other map has no main sheet (Undefined).
        /// </summary>
        public static SheetBusinessKindKind GetSheetBusinessKindKind(MapKind mapKind)
        {
            switch (mapKind)
            {
                case MapKind.Plot:
                case MapKind.ParcellaryPlot:
                case MapKind.Parcellary:
                case MapKind.Islet:
                case MapKind.IsletPlot:
                case MapKind.PlotOfProximity:
                case MapKind.PrintingZonePlot:
                case MapKind.WorkCropPlotting:
                case MapKind.Soil:
                case MapKind.SoilAnalysis:
                    return SheetBusinessKindKind.CropPlot;
                case MapKind.FertiPlot:
                    return SheetBusinessKindKind.FertilizingPlot;
                case MapKind.SpreadingUnit:
                case MapKind.Spreading:
                case MapKind.SpreadingMap:
                    return SheetBusinessKindKind.SPEPlot;
                case MapKind.SIEPlot:
                    return SheetBusinessKindKind.SIE;
                case MapKind.ALRARIXIslet:
                case MapKind.CadastralPlot:
                    return SheetBusinessKindKind.ParcelsALRARIX;
                default:
                    return SheetBusinessKindKind.Undefined;
            }
        }

        /// <summary>
        /// The map whose objects a sheet of that kind holds (the main sheet of its map screen); None for a sheet that is
        /// no map's main sheet.
        /// </summary>
        public static MapKind GetMapKind(SheetBusinessKindKind sheetBusinessKindKind)
        {
            switch (sheetBusinessKindKind)
            {
                case SheetBusinessKindKind.CropPlot:
                    return MapKind.Plot;
                case SheetBusinessKindKind.FertilizingPlot:
                    return MapKind.FertiPlot;
                case SheetBusinessKindKind.SPEPlot:
                    return MapKind.SpreadingMap;
                case SheetBusinessKindKind.SIE:
                    return MapKind.SIEPlot;
                case SheetBusinessKindKind.ParcelsALRARIX:
                    return MapKind.ALRARIXIslet;
                case SheetBusinessKindKind.Islet:
                    return MapKind.Islet;
                case SheetBusinessKindKind.CadastralPlots:
                    return MapKind.CadastralPlot;
                case SheetBusinessKindKind.SoilAnalysis:
                    return MapKind.SoilAnalysis;
                case SheetBusinessKindKind.Sna:
                    return MapKind.SnaPlot;
                case SheetBusinessKindKind.ZDH:
                    return MapKind.ZDHPlot;
                case SheetBusinessKindKind.PlantedGrape:
                    return MapKind.PlantedGrapeField;
                case SheetBusinessKindKind.PrintingZone:
                    return MapKind.PrintingZonePlot;
                case SheetBusinessKindKind.ExcludedArea:
                    return MapKind.ExcludedArea;
                case SheetBusinessKindKind.ExcludedZNTArea:
                    return MapKind.ExcludedZntArea;
                case SheetBusinessKindKind.ExclusionCause:
                    return MapKind.ExclusionCause;
                case SheetBusinessKindKind.ExclusionZNTZone:
                    return MapKind.ExclusionZntZone;
                case SheetBusinessKindKind.ExclusionZone:
                    return MapKind.ExclusionZone;
                default:
                    return MapKind.None;
            }
        }
    }
}
