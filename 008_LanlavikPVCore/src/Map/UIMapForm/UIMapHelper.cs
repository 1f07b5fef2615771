/*
 * Static helpers for the map UI. They keep a nesting counter that suspends map selection-change
 * handling, turn sheet business kinds into a rights identifier and into menu and tool
 * capabilities, and render application drawing resources into GDI bitmaps for tool icons. They
 * also rebuild geometries from stored map objects, format areas and lengths in configured units,
 * shrink a raster's extent to what the map's projection can show, and build Web Mercator raster
 * layers with attribution. The lock counter is the only mutable shared state, so every
 * LockMapSelectionChanged call needs a matching UnlockMapSelectionChanged call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Lanlavik.IC.Common;
using Lanlavik.IC.Common.Algorithms;
using Lanlavik.IC.Common.Collections;
using Lanlavik.IC.Common.Linq;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Geometries.Operations;
using Lanlavik.IC.Core.Tools;
using Lanlavik.IC.Core.UI;
using Lanlavik.IC.Projections;
using Lanlavik.Progiciel.Windows;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Core.Rules;
using Lanlavik.PV.Core.Settings;
using Lanlavik.ServiceModel;
using Point = System.Windows.Point;
using Rectangle = System.Drawing.Rectangle;

namespace Lanlavik.PV.Core.Map.UIMapForm {
    /// <summary>
    /// Applicative shortcuts
    /// </summary>
    public static class UIMapHelper {
        #region Commons
        /// <summary>
        /// Nesting depth of selection-change locks, so that nested lock/unlock pairs only release
        /// when the outermost one unlocks. An unmatched unlock leaves the count negative, and the
        /// property below also reports a negative count as locked.
        /// </summary>
        private static int _lockMapSelectionChangedCount = 0;

        /// <summary>
        /// These identifiers are generated fresh when the class is first used. They only identify
        /// styles, aspects and filters within the current process and are not stable across runs.
        /// </summary>
        public static readonly Guid DistanceMeasureLabelStyleId = Guid.NewGuid();
        public static readonly Guid DiagWarningLabelStyleId = Guid.NewGuid();
        public static readonly Guid DiagValidLabelStyleId = Guid.NewGuid();
        public static readonly Guid SentinelDateAspectId = Guid.NewGuid();
        public static readonly Guid SentinelDateFilterId = Guid.NewGuid();

        public static bool IsMapSelectionChangedLocked {
            get { return _lockMapSelectionChangedCount != 0; }
        }

        public static void LockMapSelectionChanged() {
            _lockMapSelectionChangedCount++;
        }

        public static void UnlockMapSelectionChanged() {
            _lockMapSelectionChangedCount--;
        }

#endregion
        #region Business kinds

        /// <summary>
        /// Picks the rights identifier matching the sheet's link level and formats it with the
        /// invariant culture. For example, Farm level with FarmRightId 42 gives "42". Any other
        /// level, or a level whose identifier is unset, falls through to an empty string.
        /// </summary>
        public static string GetFunctionId(LookupSheet sheet) {
            switch (sheet.RightLinkLevel) {
                case RightLinkLevel.Farm:
                    if (sheet.SheetBusinessKind.FarmRightId.HasValue) {
                        return sheet.SheetBusinessKind.FarmRightId.Value.ToString(CultureInfo.InvariantCulture);
                    }
                    break;
                case RightLinkLevel.FarmGroup:
                    if (sheet.SheetBusinessKind.FarmGroupRightId.HasValue) {
                        return sheet.SheetBusinessKind.FarmGroupRightId.Value.ToString(CultureInfo.InvariantCulture);
                    }

                    break;
                case RightLinkLevel.Domain:
                    if (sheet.SheetBusinessKind.DomainRightId.HasValue) {
                        return sheet.SheetBusinessKind.DomainRightId.Value.ToString(CultureInfo.InvariantCulture);
                    }
                    break;
            }

            return string.Empty;
        }

        public static MapKind GetMapKind(SheetBusinessKindKind sheetBusinessKindKind) {
            return MapHelper.GetMapKind(sheetBusinessKindKind);
        }

        public static SheetBusinessKindKind GetSheetBusinessKindKind(MapKind mapKind) {
            return MapHelper.GetSheetBusinessKindKind(mapKind);
        }

        /// <summary>
        /// The five image and background kinds are the raster sheets that the rest of this class
        /// treats differently from vector sheets.
        /// </summary>
        public static bool IsRasterSheet(SheetBusinessKindKind sbkk) {
            return sbkk == SheetBusinessKindKind.Image || sbkk == SheetBusinessKindKind.Background
                || sbkk == SheetBusinessKindKind.ImageOverlay || sbkk == SheetBusinessKindKind.BackgroundOverlay
                || sbkk == SheetBusinessKindKind.ActionMapPlan;
        }

        /// <summary>
        /// Default using of "ToolSelect". 
        /// </summary>
        /// <param name="sheetBusinessKindKind">Kind of the <see cref="SheetBusinessKind"/></param>
        /// <returns>True if a standard "ToolSelect" function is needed</returns>
        public static bool GetToolSelectActiveState(SheetBusinessKindKind sheetBusinessKindKind) {
            // The standard selection tool is only active on non-raster sheets.
            return !IsRasterSheet(sheetBusinessKindKind);
        }

        public static bool HaveSelectAll(SheetBusinessKind sbk) {
            // Warning _ Il n'existe pas de possibilité de sélectionner tous les graphiques dans un rendu meencombre, on ignore l'entrée de menu "Sélectionner tout".
            return !(sbk.SheetBusinessKindType == SheetBusinessKindType.Synthesis ||
                     sbk.SheetBusinessKindKind == SheetBusinessKindKind.DefaultVector ||
                     sbk.SheetBusinessKindKind == SheetBusinessKindKind.DefaultText ||
                     sbk.SheetBusinessKindKind == SheetBusinessKindKind.SparseRaster ||
                     sbk.SheetBusinessKindKind == SheetBusinessKindKind.DenseRaster);
        }

        /// <summary>
        /// Zoom to fit needs the sheet to be flagged zoomable, with IsZoomable equal to exactly 1,
        /// and not to be one of the four default vector, text or raster kinds.
        /// </summary>
        public static bool HaveZoomToFit(SheetBusinessKind sbk) {
            return !(sbk.SheetBusinessKindKind == SheetBusinessKindKind.DefaultVector ||
                     sbk.SheetBusinessKindKind == SheetBusinessKindKind.DefaultText ||
                     sbk.SheetBusinessKindKind == SheetBusinessKindKind.SparseRaster ||
                     sbk.SheetBusinessKindKind == SheetBusinessKindKind.DenseRaster) &&
                   sbk.IsZoomable == 1;
        }

        /// <summary>
        /// Synthesis sheets never get user labels, whatever their kind.
        /// </summary>
        public static bool HaveUserLabels(LookupSheet lks) {
            if (lks.SheetBusinessKind.SheetBusinessKindType == SheetBusinessKindType.Synthesis) {
                return false;
            }

            // Every kind must be listed in one of the two groups: any kind missing from both
            // throws NotSupportedException, so a new sheet kind needs a case added here.
            switch (lks.SheetBusinessKind.SheetBusinessKindKind) {
                case SheetBusinessKindKind.CartoGraph:
                case SheetBusinessKindKind.CartoGraphSouche:
                case SheetBusinessKindKind.DefaultVector:
                case SheetBusinessKindKind.DefaultText:
                case SheetBusinessKindKind.SparseRaster:
                case SheetBusinessKindKind.DenseRaster:
                case SheetBusinessKindKind.TempAnalysisQuali:
                case SheetBusinessKindKind.TempAnalysisQuanti:
                case SheetBusinessKindKind.ShapeFileOverlay:
                case SheetBusinessKindKind.TempMapShapeFile:
                case SheetBusinessKindKind.RepresentationMap:
                case SheetBusinessKindKind.WmtsOverlay:
                case SheetBusinessKindKind.WmsOverlay:
                case SheetBusinessKindKind.OverlayMesure:
                case SheetBusinessKindKind.OverlayMesoSHPReseau:
                case SheetBusinessKindKind.OverlayMesoSHPParcelle:
                case SheetBusinessKindKind.OverlayMesoSHPBarriere:
                case SheetBusinessKindKind.OverlayMesoEVEXPF:
                case SheetBusinessKindKind.CartoDocFariWS:
                case SheetBusinessKindKind.CartoDocFariUnitCrew:
                case SheetBusinessKindKind.OverlayAntiddt1Raster:
                case SheetBusinessKindKind.OverlayAntiddt1Vector:
                case SheetBusinessKindKind.OverlayAntiddt1SPar:
                case SheetBusinessKindKind.OverlayAntiddt2:
                case SheetBusinessKindKind.RecordingAssistanceMapSchema:
                case SheetBusinessKindKind.ActionMapSintyaRecord:
                    return true;

                case SheetBusinessKindKind.Image:
                case SheetBusinessKindKind.Background:
                case SheetBusinessKindKind.ImageOverlay:
                case SheetBusinessKindKind.BackgroundOverlay:
                case SheetBusinessKindKind.ActionMapPlan:
                    return false;

                default:
                    throw new NotSupportedException();
            }
        }
        #endregion
        #region Toolmanager

        /// <summary>
        /// Each brush pattern's icon is read from a manifest resource named by its ResourceId in
        /// the resource assembly in the application folder. It is registered under that same
        /// ResourceId, and the bitmap is disposed as soon as LoadIcon returns.
        /// </summary>
        internal static void LoadIcon(ToolIO io, IEnumerable<BrushPattern> brushes) {
            foreach (BrushPattern bp in brushes) {
                using (var bitmap =
                    new Bitmap(Assembly.LoadFrom(Path.Combine(Lanlavik.Progiciel.Windows.Application.Current.ApplicationPath, "PV.Res.Unlocalized.dll")).GetManifestResourceStream(bp.ResourceId)))
                    io.LoadIcon(bp.ResourceId, bitmap);
            }
        }

        public static void LoadIcon(ToolIO io, string id, string resKey, int width, int height) {
            using (var bitmap = GetIcon(resKey, width, height))
                io.LoadIcon(id, bitmap);
        }

        /// <summary>
        /// Looks up resKey among the application resources as a DrawingImage and draws it stretched
        /// to width by height. It then renders the drawing at 96 DPI, so the pixel size equals the
        /// requested size, and round-trips it through PNG to get a GDI+ Bitmap. The caller owns and
        /// must dispose the returned bitmap.
        /// </summary>
        public static Bitmap GetIcon(string resKey, int width, int height) {
            var image = ((System.Windows.Application)Lanlavik.Progiciel.Windows.Application.Current).FindResource(resKey) as DrawingImage;
            using (MemoryStream ms = new MemoryStream()) {
                DrawingVisual drawingVisual = new DrawingVisual();
                // The drawing context must be closed before Render, or the drawn content is not
                // committed to the visual.
                DrawingContext drawingContext = drawingVisual.RenderOpen();
                drawingContext.DrawImage(image, new System.Windows.Rect(new System.Windows.Size(width, height)));
                drawingContext.Close();

                RenderTargetBitmap targetBitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Default);
                targetBitmap.Render(drawingVisual);

                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(targetBitmap));
                encoder.Save(ms);

                // GDI+ needs the stream to stay open for the whole life of a Bitmap built from it,
                // and this stream is disposed on return, so an independent copy is returned.
                using (var streamBitmap = new Bitmap(ms)) {
                    return new Bitmap(streamBitmap);
                }
            }
        }

        #endregion

        /// <summary>
        /// The WKB is decoded in the object's own spatial reference system. The label position is
        /// only copied when one is stored, so otherwise the GeoObject keeps its default placement.
        /// </summary>
        public static GeoObject PVMapObjectToGeoObject(PVMapObject pvMapObject) {
            var geometry = GeometryBase.FromWKB(pvMapObject.Wkb, pvMapObject.SrsId);
            var geoObject = new GeoObject(pvMapObject.Id, geometry, pvMapObject.IdAspect, Guid.Empty,
                                          true, new IC.Core.Geometries.Label(pvMapObject.Label), null);
            if (pvMapObject.LabelPosition != null) {
                geoObject.LabelPosition  = new LabelPosition(pvMapObject.LabelPosition.Anchor, pvMapObject.LabelPosition.Base);
            }
            return geoObject;
        }

        /// <summary>
        /// Registers the five diagnostic icons at 32 by 32 pixels, each under an id equal to its
        /// resource key.
        /// </summary>
        public static void LoadDiagIcons(MapEngine me) {
            ToolIO io = me.ToolManager.IO;
            LoadIcon(io, "IconeAlerte1", "IconeAlerte1", 32, 32);
            LoadIcon(io, "IconeAlerte2", "IconeAlerte2", 32, 32);
            LoadIcon(io, "IconeAlerte3", "IconeAlerte3", 32, 32);
            LoadIcon(io, "IconeErreur", "IconeErreur", 32, 32);
            LoadIcon(io, "IconeAlerte1_5", "IconeAlerte1_5", 32, 32);
        }

        /// <summary>
        /// Images that are not rich use a resource whose key is the image key with "-nega"
        /// appended.
        /// </summary>
        public static string GetImageResourceKey(Common.UIEntityForm.Image image) {
            return image.IsRichImage ? image.IdResource : image.IdResource + "-nega";
        }

        /// <summary>
        /// Selected display installs an override aspect with a transparent fill, no pattern and an
        /// empty raster connection. Every other display kind removes any override from the sheet.
        /// </summary>
        public static void SetAspectDisplayKind(SheetRef sheet, AspectDisplayKind aspectDisplayKind) {
            if (aspectDisplayKind == AspectDisplayKind.Selected) {
                var aspect = new AspectOverRef();
                aspect.Surface.FillColor = System.Drawing.Color.Transparent;
                aspect.Surface.PatternIconId = string.Empty;
                aspect.Surface.RasterConnectionString = new IC.Common.ConnectionString(string.Empty);
                sheet.AspectOver = aspect;
            } else {
                sheet.AspectOver = null;
            }
        }

        /// <summary>
        /// Tries the graphic already loaded in the engine's sheet first. It falls back to the map
        /// service when the engine is null, the sheet is absent or the graphic is not on it. The
        /// in-memory path returns only id and geometry, while the service path also carries aspect,
        /// label and label position.
        /// </summary>
        public static GeoObject GetGeometry(Guid mapObjectId, Guid sheetId, PVMapEngine mapEngine) {
            if (mapEngine != null) {
                var sheetRef = mapEngine.Content.Map.Sheets.Get(sheetId);
                if (sheetRef != null) {
                    var graphic = sheetRef.Get(mapObjectId);
                    if (graphic != null) {
                        return new GeoObject(mapObjectId, graphic.Geometry);
                    }
                }
            }
            // Only one id is requested, so the first value of the returned dictionary is the
            // object. An empty result yields null.
            var pvMapObject = ServiceProviderHelper<IMapService>.Instance.LoadDicMapObjects(mapObjectId.Yield().ToList()).Value.Values.FirstOrDefault();
            if (pvMapObject == null) {
                return null;
            }
            return PVMapObjectToGeoObject(pvMapObject);
        }

        /// <summary>
        /// Multiplies the main window's device scale (M11 of its device transform) by a factor
        /// computed from the physical screen size and the primary screen resolution. The main
        /// window must be connected to a presentation source, since FromVisual returns null
        /// otherwise.
        /// </summary>
        public static float GetScreenDpi() {
            // we need the screen resolution, not the application size
            // (it may be different if we use a compat mode)
            return (float)PresentationSource.FromVisual(Lanlavik.Progiciel.Windows.Application.Current.MainWindow).CompositionTarget.TransformToDevice.M11 *
                DpiHelper.FromScreenGeometry((float)Lanlavik.Windows.Scaling.ScalingHelper.ScreenSize, new System.Drawing.Size((int)SystemParameters.PrimaryScreenWidth, (int)SystemParameters.PrimaryScreenHeight));
        }

        /// <summary>
        /// Shrinks the raster's extent to the part that overlaps the target projection's area of
        /// use. Nothing changes when the raster is already in the target SRS.
        /// </summary>
        public static void ClipRaster(Raster raster, TransformationCache transformations, string srsId) {
            if (raster.SrsId == srsId) {
                return;
            }

            // The target area of use and the raster outline are densified before reprojection.
            // This lets their edges follow the projection's curvature instead of staying straight
            // chords between corners.
            var worldCrsDomain = new Polygon("EPSG:4326");
            worldCrsDomain.Points.AddRange(LineDensifier.Outline(transformations.Get(srsId, true).AreaOfUse.GetPoints(), 0.1d, 0.01d));
            var projectionHull = new Polygon(raster.SrsId);
            projectionHull.Points.AddRange(LineDensifier.Outline(raster.Coordinates.GetPoints(), 50000d, 100d));
            // Both outlines are compared in EPSG:4326, because that is where the area of use is
            // built.
            projectionHull.Transform("EPSG:4326", transformations);
            var geometries = new List<GeometryBase>();
            geometries.Add(worldCrsDomain);
            geometries.Add(projectionHull);
            // Snapping and noding first gives the sweep line shared vertices where the two
            // outlines cross, within a tolerance of 0.001.
            SnapAndNode.Run(geometries, 0.001d);
            var cpg = new SweepLineCpg {
                Geometries = geometries,
                OgcConformant = false
            };

            cpg.Prepare();
            // A region counted by two input geometries lies inside both outlines, so the result is
            // their intersection.
            GeometryBase result = cpg.Extract(ts => ts.Count == 2);
            result.Transform(raster.SrsId, transformations);
            // Only the bounding rectangle of the reprojected intersection is kept, so the new
            // extent can still include corners outside the area of use.
            raster.Coordinates = result.Bounding.Rect;
        }

        #region IC_MapControl


        /// <summary>
        /// Configures cutControl to show only the given graphics of the source's active sheet. It
        /// uses hardware GL rendering unless soft rendering is set in the user settings, with
        /// software rendering always available as fallback. Grid and scale bar are hidden and the
        /// selection is drawn on top.
        /// </summary>
        public static void SetupCutMapControl(MapControl cutControl, MapEngineRef src, IEnumerable<Guid> srcGeoIds) {
            bool softRender = SettingsManager.GetSettings<MapSettings>().MapUserSettings.SoftRender;
            cutControl.Renderers.BeginUpdate();
            cutControl.Renderers.SetDefault(new ControlRendererGl2Factory(softRender ? RenderingType.SOFTWARE : RenderingType.HARDWARE));
            cutControl.Renderers.SetFallback(new ControlRendererGl2Factory(RenderingType.SOFTWARE));
            cutControl.Renderers.EndUpdate();
            cutControl.IsStaticResizing = false;
            cutControl.MapEngine.Content.Settings.Grid.Visible = false;
            cutControl.MapEngine.Content.Settings.ScaleBar.Visible = false;
            cutControl.MapEngine.Content.Selection.AlwaysOnTop = true;

            SheetRef srcSheet = src.Map.ActiveSheet;
            // All existing sheets are removed. A single sheet with the source sheet's id is then
            // added and made active, so the copied graphics keep their original sheet id.
            cutControl.MapEngine.Content.Map.Sheets.Clear();
            cutControl.MapEngine.Content.Map.Sheets.Add(srcSheet.Id);
            SheetRef cutSheet = cutControl.MapEngine.Content.Map.Sheets.Get(srcSheet.Id);
            cutControl.MapEngine.Content.Map.ActiveSheet = cutSheet;
            cutSheet.AddRange(srcGeoIds.Select(id => srcSheet.Get(id).Get()));
            // Zooming happens after the graphics are added so the fit covers them.
            cutControl.ToolManager.Zoom.ZoomToFitMap();
        }

        #endregion

        /// <summary>
        /// Returns an empty string when there is no provider or unit, or when the unit's conversion
        /// is zero, which also keeps FormatUnit from dividing by zero.
        /// </summary>
        public static string FormatSurface(double area, ISurfaceProvider provider) {
            return provider != null && provider.SurfaceLookupUnit != null && provider.SurfaceLookupUnit.Conversion != 0 ? FormatUnit(area, provider.SurfaceLookupUnit, provider.SurfaceFormat) : string.Empty;
        }

        /// <summary>
        /// Same rule as FormatSurface, but using the distance unit and format.
        /// </summary>
        public static string FormatLength(double length, IDistanceProvider provider) {
            return provider != null && provider.DistanceLookupUnit != null && provider.DistanceLookupUnit.Conversion != 0 ? FormatUnit(length, provider.DistanceLookupUnit, provider.DistanceFormat) : string.Empty;
        }

        /// <summary>
        /// Builds a composite format from the unit's numeric format. For example "0.00" becomes
        /// "{0:0.00} {1}". The number is then formatted in the current culture after dividing by
        /// the conversion, so 25000 with conversion 10000 and symbol "ha" gives "2.50 ha" in
        /// English or "2,50 ha" in French.
        /// </summary>
        public static string FormatUnit(double value, LookupUnit unit, string format) {
            var valueFormat = string.Format(CultureInfo.InvariantCulture, "{{0:{0}}} {{1}}", format);
            return string.Format(CultureInfo.CurrentCulture, valueFormat, value / (double)unit.Conversion, unit.Symbol);
        }

        /// <summary>
        /// Adds an Attribution entry for Bing sources and for the listed WMTS data sources. Other
        /// connection strings, including any without a Type key, pass through unchanged.
        /// </summary>
        public static Raster MakeRaster(Guid dataSourceId, string connectionString) {
            var csb = new ConnectionStringBuilder(connectionString);
            if (csb.ContainsKey("Type")) {
                if (csb["Type"] == "Bing") {
                    csb.Add("Attribution", ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.BINGCopyright"));
                } else if (csb["Type"] == "Wmts") {
                    Guid sourceId = dataSourceId;
                    if (sourceId == new Guid("C7B1CAF9-DF9F-4DF2-8AF9-A13C7793EC38") || sourceId == new Guid("09EB6C74-DD5B-4AF6-828E-DF09985C5287")) {
                        // OrthoPhotos et Photos IGN
                        csb.Add("Attribution", ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.IGNCopyright"));
                    } else if (sourceId == new Guid("292E230B-9337-43BD-B43A-0A89D13DE8CC")) {
                        // IGN PNOA
                        csb.Add("Attribution", ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.IGNPnoaCopyright"));
                    } else if (sourceId == new Guid("5513B08D-6543-4ED6-BFAB-A5A8A144CC76")) {
                        // Mapa Raster España
                        csb.Add("Attribution", ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.IGNMapaRasterCopyright"));
                    }
                }
            }
            // Every raster built here is in EPSG:3857 with the same fixed coordinate rectangle,
            // whatever its source. ClipRaster can later reduce this extent for the map's
            // projection.
            return new Raster("EPSG:3857") { ConnectionString = csb.ToConnectionString(), Coordinates = new Rectangle2d(-1.9e+07, -8e+06, 3.9e+07, 2.3e+07) };
        }
    }
}
