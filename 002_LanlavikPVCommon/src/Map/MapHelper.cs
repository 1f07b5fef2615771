using System;
using System.Collections.Generic;
using System.Drawing;
using Lanlavik.IC.Common;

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

        /// <summary>
        /// The theme of a legend variable from its stored code (PV.Variable.Code), which is the theme's name; a code no
        /// theme has (or none) gives the standard theme.
        /// </summary>
        public static Theme GetThemeFromCode(string code)
        {
            return Enum.TryParse(code, false, out Theme theme) && Enum.IsDefined(typeof(Theme), theme) && !int.TryParse(code, out _)
                ? theme
                : Theme.Standard;
        }

        /// <summary>
        /// The tile levels the intra-plot rasters are made and shown at, in ascending order: the first is the top level
        /// (coarser requests show nothing), the last the deepest; a level between two of them is not made. Chosen here
        /// (the product's own list is not in the code): 14 (a Sentinel pixel of 10 m spans about one screen pixel), 16,
        /// and 18 (the plot's edges to the metre).
        /// </summary>
        public static int[] GetIntraPlotTileLevels()
        {
            return new[] { 14, 16, 18 };
        }

        /// <summary>
        /// The lines of the Sentinel NDVI legend, in order: the fill colour of each NDVI class and the resource key of its
        /// label, from bare soil (red) to dense vegetation (dark green). Chosen here (the product's own classes are not
        /// in the code): five classes of 0.2; a key no resource holds is shown as it is.
        /// </summary>
        public static List<Tuple<Color, string>> GetSentinelLegendItems()
        {
            return new List<Tuple<Color, string>>
            {
                Tuple.Create(Color.FromArgb(215, 25, 28), "NDVI < 0.2"),
                Tuple.Create(Color.FromArgb(253, 174, 97), "NDVI 0.2 - 0.4"),
                Tuple.Create(Color.FromArgb(255, 255, 191), "NDVI 0.4 - 0.6"),
                Tuple.Create(Color.FromArgb(166, 217, 106), "NDVI 0.6 - 0.8"),
                Tuple.Create(Color.FromArgb(26, 150, 65), "NDVI > 0.8"),
            };
        }

        private const string PasswordKey = "Password";

        /// <summary>
        /// The connection string with its password encrypted as the framework keeps stored passwords (AESEncodingHelper);
        /// one without a password as it is.
        /// </summary>
        public static ConnectionString EncryptPwd(ConnectionString connectionString)
        {
            return TransformPwd(connectionString, Encrypt);
        }

        /// <summary>The stored connection string with its password decrypted; one without a password as it is.</summary>
        public static ConnectionString DecryptPwd(ConnectionString connectionString)
        {
            return TransformPwd(connectionString, Decrypt);
        }

        /// <summary>The text form of <see cref="DecryptPwd"/>: null or empty as it is.</summary>
        public static string DecryptCsPwd(string connectionString)
        {
            return string.IsNullOrEmpty(connectionString) ? connectionString : DecryptPwd(new ConnectionString(connectionString)).ToString();
        }

        private static ConnectionString TransformPwd(ConnectionString connectionString, Func<string, string> transform)
        {
            if (connectionString == null || string.IsNullOrEmpty(connectionString.TryGetValue(PasswordKey)?.Value))
            {
                return connectionString;
            }

            var builder = new ConnectionStringBuilder();
            foreach (ConnectionString.KeyValue item in connectionString)
            {
                builder.Add(item.Key, string.Equals(item.Key, PasswordKey, StringComparison.OrdinalIgnoreCase) ? transform(item.Value) : item.Value);
            }

            return builder.ToConnectionString();
        }

        private static string Encrypt(string password) => new AESEncodingHelper().EncryptToString(password);

        private static string Decrypt(string storedPassword) => new AESEncodingHelper().DecryptString(storedPassword);

        /// <summary>
        /// The printing format of a map report's page: its dimension, portrait or landscape, with or without the legends, in
        /// the order the formats are numbered (A4 portrait 1, A4 landscape 2, with legends 3 and 4, then A3...).
        /// </summary>
        public static PredefinedPrintingFormats GetPredefinedPrintingFormats(PageDimensions pageDimension, PageOrientations pageOrientation, bool hasLegends)
        {
            return (PredefinedPrintingFormats)(1 + (int)pageDimension * 4 + (int)pageOrientation + (hasLegends ? 2 : 0));
        }
    }
}
