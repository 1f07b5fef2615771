/*
 * Supplies a report engine with the map image, the legend rows and the legend swatches when a map
 * is printed. InitializeDocument loads the map into the print engine and builds the legend rows
 * from the legend service. Each iteration occurrence then fills the legend text fields; for a
 * CARTE_IMAGE field, it reads a serialized ClientMap and sets up the view. The tiles-info
 * callbacks size the output tiles and cap the render DPI, storing sizes that the tile-data
 * callbacks later read to render each tile into a stream. Progress is tracked in rendered pixels,
 * and FinalizeDocument and Dispose release the loader, the drawer and the bitmap.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

using Lanlavik.Data;
using Lanlavik.IC.Common;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Projections;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Parcel;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Legends;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Engine.Printing.Map;
using Lanlavik.Reporting.Data.Behaviors;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.ReportDescription;
using Lanlavik.ServiceModel;
using Rectangle = System.Drawing.Rectangle;
using Unit = Lanlavik.PV.Common.List.Unit.Unit;

namespace Lanlavik.PV.Core.Printing.Map
{

    /// <summary>
    /// Print map behavior
    /// </summary>
    public sealed class MapBehavior : IRequestBehavior, IDisposable
    {
        #region Fields

        /// <summary>
        /// Created lazily by GetLegendBitmap and reused for every swatch; released in
        /// FinalizeDocument or Dispose.
        /// </summary>
        AspectDrawer _aspectDrawer = null;
        /// <summary>
        /// Offscreen bitmap whose engine renders the map tiles; its device size is set per map
        /// field in NeedTilesInfoFieldCarteImage.
        /// </summary>
        DrawBitmap _dbmpPrint = null;

        /// <summary>
        /// Print engine
        /// </summary>
        readonly PVMapEngine _mapEnginePrint = null;

        /// <summary>
        /// Loader that fills the print engine in InitializeDocument and is unloaded in
        /// FinalizeDocument.
        /// </summary>
        GenericMapLoader _loader = null;
        /// <summary>
        /// Upper bound on render DPI, taken from the requested resolution; a higher destination DPI
        /// is rendered at this value and scaled.
        /// </summary>
        readonly int _dpiMax;
        /// <summary>
        /// Written by the tiles-info handlers and read by the tile-data handlers; for the map,
        /// _viewSize is one tile in render pixels, not destination pixels.
        /// </summary>
        Size _imageDestSize = Size.Empty, _viewSize = Size.Empty;
        /// <summary>
        /// Built by MakeLegendLines; indexed by legend occurrence number minus one.
        /// </summary>
        List<LegendLine> _legendLines = null;       
        /// <summary>
        /// Row for the current legend occurrence; null outside the Carte_Legende iteration or past
        /// the last row, which makes every legend field empty.
        /// </summary>
        LegendLine _currentLegendLine = null;
        /// <summary>
        /// Cached plot surface unit, filled on first use by GetPlotUnit.
        /// </summary>
        Unit _plotUnit = null;

        /// <summary>
        /// Guards Dispose(bool) so a second call does nothing.
        /// </summary>
        bool _disposed = false;
        /// <summary>
        /// Reads the current unit settings, used to build the surface number format.
        /// </summary>
        static UnitSettings GetUnitSettings()
        {

            return SettingsManager.GetSettings<UnitSettings>();
        }

        /// <summary>
        /// Loads the plot surface unit on first call and caches it; if the service returns null,
        /// the next call asks the service again.
        /// </summary>
        Unit GetPlotUnit()
        {
            if (this._plotUnit == null)
            {
                Data.BusinessResult bResult;
                this._plotUnit = ServiceProviderHelper<ILoadUnitService>.Instance.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.PlotSurface, out bResult);
            }
            return this._plotUnit;
        }

        #region Legend

        /// <summary>
        /// One legend row. Rows without an Aspect are title rows, or the per-block total row.
        /// </summary>
        class LegendLine
        {
            #region Properties

            public string Label { get; set; }
            public Aspect Aspect { get; set; }
            public string Measure { get; set; }
            public string Ratio { get; set; }
            public ObjectBusinessKindGeometryType? AspectGeometryType { get; set; }
            public AspectDisplayKind AspectDisplayKind { get; set; }
            /// <summary>
            /// The per-block total row also has no Aspect, so it counts as a title here and its
            /// values go to the title-side (unit) fields.
            /// </summary>
            public bool IsTitle
            {
                get { return Aspect == null; }
            }
            #endregion
        }

        /// <summary>
        /// Progress indicator for map rendering, sized in render pixels; disposed when the last
        /// tile is drawn or on Dispose.
        /// </summary>
        Wait _wait = null;
        #endregion
        #endregion

        #region Constructors

        /// <summary>
        /// Destructor
        /// </summary>
        ~MapBehavior()
        {
            // The finalizer path touches no managed objects; it only clears references.
            Dispose(false);
        }

        /// <summary>
        /// With disposing true, it closes the engine and disposes the loader, bitmap, drawer and
        /// wait indicator; on both paths it clears the references and sets the flag.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // clean up any managed objects
                    _mapEnginePrint.Close();
                    _loader.Dispose();
                    _dbmpPrint.Dispose();
                    // The drawer is null when no swatch was drawn or when FinalizeDocument has
                    // already released it.
                    if (_aspectDrawer != null)
                    {
                        _aspectDrawer.Dispose();
                    }

                    if (_wait != null)
                    {
                        _wait.Dispose();
                        _wait = null;
                    }
                }
                // clean up any static managed objects
                _aspectDrawer = null;
                // The references are cleared on the finalizer path as well, so a later
                // Dispose(true) finds _disposed set and returns.
                _dbmpPrint = null;
                _loader = null;
                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Cleanup is complete, so the finalizer does not need to run.
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Implements IRequestBehavior

        #region IRequestBehavior Members

        /// <summary>
        /// Set in the constructor by an `as` cast; the constructor reads Resolution right after, so
        /// it needs a PrintingMapParameters instance.
        /// </summary>
        public PrintingMapParameters LocalParameters { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MapBehavior"/> class.
        /// </summary>
        /// <param name="localParameters">The local parameters.</param>
        public MapBehavior(GenericMapLoader loader, PrintingLocalParameters localParameters)
        {
            this._loader = loader;
            this.LocalParameters = localParameters as PrintingMapParameters;
            this._dpiMax = LocalParameters.Resolution.GetDpi();
            // The initial 1024x1024 size only sets the bitmap's maximum view size; the render size
            // is set later per map field.
            this._dbmpPrint = new DrawBitmap(new Size(1024, 1024));
            // The print engine wraps the bitmap's engine, so the map loaded into _mapEnginePrint
            // is what _dbmpPrint draws.
            this._mapEnginePrint = new PVMapEngine(this._dbmpPrint.Engine);
            // The invariant culture keeps the engine name independent of the current culture.
            this._mapEnginePrint.Name = System.FormattableString.Invariant($"Printing_{loader.MapKind}");
            // When an on-screen map exists, its raster cache is shared so the print can reuse
            // already loaded raster data.
            if (LocalParameters.CurrentMap != null)
                this._dbmpPrint.Engine.ShareRasterCache(LocalParameters.CurrentMap);
        }

        /// <summary>
        /// The report callbacks below need no data from this behavior and are left empty.
        /// </summary>
        public void NeedArrayOccurrenceData(object sender, NeedArrayOccurrenceDataEventArgs e)
        {
            // Notthing to do
        }

        public void NeedBackground(object sender, NeedBackgroundEventArgs e)
        {
            // Notthing to do
        }

        public void NeedDetailFieldsData(object sender, NeedDetailFieldsDataEventArgs e)
        {
            // Notthing to do
        }

        public void NeedDetailOccurrenceData(object sender, NeedDetailOccurrenceDataEventArgs e)
        {
            // Notthing to do
        }

        public void NeedDisplayFormatOverload(object sender, NeedDisplayFormatOverLoadEventArgs e)
        {
            // Notthing to do
        }

        public void NeedDisplayFormatStyles(object sender, NeedDisplayFormatStyleEventArgs e)
        {
            // Notthing to do
        }

        public void NeedGraphicStyles(object sender, NeedGraphicStyleEventArgs e)
        {
            // Nothing to do
        }


        /// <summary>
        /// Routes by image field name; any image field other than the map and the legend swatch
        /// throws.
        /// </summary>
        public void NeedTilesInfoField(object sender, NeedTilesInfoFieldEventArgs e)
        {
            switch (e.ImageField.Name)
            {
                case "CARTE_IMAGE": NeedTilesInfoFieldCarteImage(e); break;
                case "CARTE_LEGENDE_IMAGE": NeedTilesInfoFieldCarteLegendeImage(e); break;
                default: throw new NotImplementedException();
            }
        }

        /// <summary>
        /// A legend swatch is a single tile the size of the destination image; both stored sizes
        /// are set to it for GetLegendBitmap.
        /// </summary>
        void NeedTilesInfoFieldCarteLegendeImage(NeedTilesInfoFieldEventArgs e)
        {
            e.TilesInfo.SourceImageSize = e.ImageDestSize;
            e.TilesInfo.TileSize = e.ImageDestSize;
            e.TilesInfo.LastTileSize = e.ImageDestSize;
            e.TilesInfo.TileLines = 1;
            e.TilesInfo.TilesPerLine = 1;
            _imageDestSize = e.ImageDestSize;
            _viewSize = e.ImageDestSize;
        }

        /// <summary>
        /// Splits the destination image into tiles of the bitmap's maximum view size. For example,
        /// a 2500x1800 destination with 1024x1024 tiles gives 2 full columns with 452 left over, so
        /// 3 columns, and 1 full row with 776 left over, so 2 rows; the last tile is 452x776.
        /// </summary>
        void NeedTilesInfoFieldCarteImage(NeedTilesInfoFieldEventArgs e)
        {
            Size tileSize = this._dbmpPrint.MaxViewSize;
            // The render DPI is the lower of the destination DPI and the cap; for example, 600 and
            // 300 give 300.
            int renderDpi = Math.Min(e.TilesInfo.DpiDest, this._dpiMax);
            e.TilesInfo.SourceImageSize = e.ImageDestSize;
            e.TilesInfo.TileSize = tileSize;
            e.TilesInfo.TilesPerLine = e.ImageDestSize.Width / tileSize.Width;
            e.TilesInfo.TileLines = e.ImageDestSize.Height / tileSize.Height;
            Size lastTileSize = new Size(e.ImageDestSize.Width % tileSize.Width, e.ImageDestSize.Height % tileSize.Height);
            if (lastTileSize.Width != 0)
                e.TilesInfo.TilesPerLine++;
            if (lastTileSize.Height != 0)
                e.TilesInfo.TileLines++;
            // When a dimension divides evenly, the last tile is a full tile rather than
            // zero-sized.
            e.TilesInfo.LastTileSize = new Size(lastTileSize.Width == 0 ? tileSize.Width : lastTileSize.Width, lastTileSize.Height == 0 ? tileSize.Height : lastTileSize.Height);

            // Correction DPI
            double scaleRatio = (double)renderDpi / e.TilesInfo.DpiDest;
            // The tiles keep destination sizes, while _viewSize and the device size are in render
            // pixels scaled by renderDpi / DpiDest.
            this._imageDestSize = e.ImageDestSize;
            // With a scale ratio of 0.5, a 1024 tile becomes 512x512 render pixels; Ceiling keeps
            // fractions from dropping a pixel.
            this._viewSize = new Size((int)Math.Ceiling(tileSize.Width * scaleRatio), (int)Math.Ceiling(tileSize.Height * scaleRatio));
            // Continuing the example: the width is 2*512 + ceil(452*0.5) = 1250 and the height is
            // 1*512 + ceil(776*0.5) = 900 render pixels.
            Size deviceSizeRender = new Size((e.TilesInfo.TilesPerLine - 1) * this._viewSize.Width + (int)Math.Ceiling(e.TilesInfo.LastTileSize.Width * scaleRatio), (e.TilesInfo.TileLines - 1) * this._viewSize.Height + (int)Math.Ceiling(e.TilesInfo.LastTileSize.Height * scaleRatio));
            this._dbmpPrint.Dpi = renderDpi;
            this._dbmpPrint.Engine.DeviceSize = deviceSizeRender;
            // The view zone spans the whole render here; NeedTileDataCarteImage narrows it per
            // tile.
            this._dbmpPrint.Engine.ViewZone = new Rectangle(0, 0, deviceSizeRender.Width, deviceSizeRender.Height);
            // Created once per run, with the total pixel count as its range (1250*900 in the
            // example) so tile areas can be added as progress.
            if (_wait == null)
                _wait = new Wait(deviceSizeRender.Width * deviceSizeRender.Height, ApplicationResources.Instance.GetString("Core.Printing.DocumentPrinting.InProgress"), true);
        }

        /// <summary>
        /// Same routing as NeedTilesInfoField; any other image field throws.
        /// </summary>
        public void NeedTileDataField(object sender, NeedTileDataFieldEventArgs e)
        {
            switch (e.ImageField.Name)
            {
                case "CARTE_IMAGE": NeedTileDataCarteImage(e); break;
                case "CARTE_LEGENDE_IMAGE": NeedTileDataFieldCarteLegendeImage(e); break;
                default: throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Draws the current legend row at the destination size and DPI; it uses the row chosen by
        /// the preceding NeedIterationOccurrenceData.
        /// </summary>
        void NeedTileDataFieldCarteLegendeImage(NeedTileDataFieldEventArgs e)
        {
            using (Bitmap bmp = GetLegendBitmap(this._currentLegendLine, this._imageDestSize, e.TilesInfo.DpiDest))
            {
                e.TileSource = ImageFieldDataSource.LocalImage;
                // The stream is built before the using block disposes the bitmap.
                e.TileValue = ImageHelper.CreateStream(bmp);
            }
        }

        /// <summary>
        /// Renders one map tile. Its origin is the tile index times _viewSize, and the last column
        /// or row is clipped to the device size; in the example, column 2 starts at x 1024 and is
        /// 1250 - 1024 = 226 pixels wide.
        /// </summary>
        void NeedTileDataCarteImage(NeedTileDataFieldEventArgs e)
        {
            int tileColumn = e.TileIndexColumn;
            int tileLine = e.TileIndexLine;
            int tileX = tileColumn * this._viewSize.Width;
            int tileY = tileLine * this._viewSize.Height;
            Size currentTileSize = this._viewSize;
            if (tileX + this._viewSize.Width > this._dbmpPrint.Engine.DeviceSize.Width)
                currentTileSize.Width = this._dbmpPrint.Engine.DeviceSize.Width - tileX;
            if (tileY + this._viewSize.Height > this._dbmpPrint.Engine.DeviceSize.Height)
                currentTileSize.Height = this._dbmpPrint.Engine.DeviceSize.Height - tileY;
            // The view size and zone must be set before Draw so that only this tile's window is
            // rendered into the bitmap.
            this._dbmpPrint.Engine.ViewSize = currentTileSize;
            this._dbmpPrint.Engine.ViewZone = new Rectangle(tileX, tileY, currentTileSize.Width, currentTileSize.Height);
            this._dbmpPrint.Draw();
            using (Bitmap bmp = this._dbmpPrint.GetBitmap())
            {
                e.TileSource = ImageFieldDataSource.LocalImage;
                e.TileValue = ImageHelper.CreateStream(bmp);
            }
            // Adds the tile's pixel area to the progress; once the sum equals the total render
            // area, the indicator is closed and set to null. This needs _wait from
            // NeedTilesInfoFieldCarteImage.
            this._wait.Progress(currentTileSize.Width * currentTileSize.Height);
            if (this._wait.Position == this._dbmpPrint.Engine.DeviceSize.Width * this._dbmpPrint.Engine.DeviceSize.Height)
            {
                this._wait.Dispose();
                this._wait = null;
            }
        }

        /// <summary>
        /// Returns the label only when the row's kind matches the requested side, so a field shows
        /// title rows or item rows but not both; otherwise it returns an empty string.
        /// </summary>
        string GetCurrentLegendLabel(bool title)
        {
            if (this._currentLegendLine != null && title == this._currentLegendLine.IsTitle)
                return this._currentLegendLine.Label;
            return string.Empty;
        }

        /// <summary>
        /// Same rule as the label, and a null measure also gives an empty string.
        /// </summary>
        string GetCurrentLegendMeasure(bool title)
        {
            if (this._currentLegendLine != null && this._currentLegendLine.Measure != null && title == this._currentLegendLine.IsTitle)
                return this._currentLegendLine.Measure;
            return string.Empty;
        }

        /// <summary>
        /// Same rule as the measure, applied to the ratio text.
        /// </summary>
        string GetCurrentLegendRatio(bool title)
        {
            if (this._currentLegendLine != null && this._currentLegendLine.Ratio != null && title == this._currentLegendLine.IsTitle)
                return this._currentLegendLine.Ratio;
            return string.Empty;
        }

        /// <summary>
        /// Resets the current row on every occurrence. Carte_Legende occurrences are 1-based, so
        /// occurrence 1 maps to row 0, and an occurrence past the list leaves no row.
        /// </summary>
        public void NeedIterationOccurrenceData(object sender, NeedIterationOccurrenceDataEventArgs e)
        {
            this._currentLegendLine = null;
            if (e.Iteration.Name == "Carte_Legende")
            {
                int occIndex = e.OccurrenceNumber - 1;
                if (occIndex < this._legendLines.Count)
                    this._currentLegendLine = this._legendLines[occIndex];
            }
            foreach (FieldData data in e.FieldsData)
            {
                switch (data.Field.Name)
                {
                    case "CARTE_LEGENDE_LIBELLE":
                        data.Value = GetCurrentLegendLabel(false);
                        break;
                    case "CARTE_LEGENDE_TITRE":
                        data.Value = GetCurrentLegendLabel(true);
                        break;
                    // For a title row this is the unit symbol; for the total row it is the summed
                    // measure, since that row also counts as a title.
                    case "CARTE_LEGENDE_MESURE_UNITE":
                        data.Value = GetCurrentLegendMeasure(true);
                        break;
                    case "CARTE_LEGENDE_MESURE_VALEUR":
                        data.Value = GetCurrentLegendMeasure(false);
                        break;
                    case "CARTE_LEGENDE_RATIO_UNITE":
                        data.Value = GetCurrentLegendRatio(true);
                        break;
                    case "CARTE_LEGENDE_RATIO_VALEUR":
                        data.Value = GetCurrentLegendRatio(false);
                        break;
                    // The swatch stays LocalImage with a null value for rows without an Aspect; it
                    // becomes DataImage only when there is an aspect to draw.
                    case "CARTE_LEGENDE_IMAGE":
                        ((ImageFieldData)data).Source = ImageFieldDataSource.LocalImage;
                        data.Value = null;
                        if (this._currentLegendLine != null && this._currentLegendLine.Aspect != null)
                            ((ImageFieldData)data).Source = ImageFieldDataSource.DataImage;
                        break;
                    default:
                        // A CARTE_IMAGE value is a serialized ClientMap in a MemoryStream; the
                        // stream is rewound before reading because its position may be at the end.
                        if (data.Field.FieldType == FieldType.Image && data.Field.Name == "CARTE_IMAGE" && data.Value != null)
                        {
                            MemoryStream str = (MemoryStream)data.Value;
                            str.Seek(0, SeekOrigin.Begin);
                            ClientMap clientMap = ClientMapXmlSerializer.Read(str);
                            ((ImageFieldData)data).Source = ImageFieldDataSource.DataImage;
                            data.Value = null;

                            // The view is set up at 96 DPI against the client map's device size;
                            // NeedTilesInfoFieldCarteImage later replaces the device size and DPI
                            // for rendering.
                            this._dbmpPrint.Dpi = 96f;
                            this.SetupView(this._dbmpPrint.Engine, clientMap, clientMap.DeviceSize, 96d);

                            // When the occurrence has a numeric CARTE_ECHELLE field, it receives
                            // the scale the view setup produced.
                            var cmd = e.FieldsData.FirstOrDefault(item => (item.Field.FieldType == Lanlavik.Reporting.ReportDescription.FieldType.Number) && (item.Field.Name == "CARTE_ECHELLE"));
                            if (cmd != null)
                                cmd.Value = _dbmpPrint.Engine.ToolManager.Zoom.Scale;
                        }
                        break;
                }
            }
        }

        public void NeedReport(object sender, NeedReportEventArgs e)
        {
            // Nothing to do
        }

        public void NeedUniqueFieldsData(object sender, NeedUniqueFieldsDataEventArgs e)
        {
            // Nothing to do
        }

        #endregion

        #region IPrinter Behavior Events
        /// <summary>
        /// Unloads the map and releases the swatch drawer at the end of the document; the engine
        /// and bitmap stay alive until Dispose.
        /// </summary>
        public void FinalizeDocument(object sender, DocumentEventArgs e)
        {
            this._loader.Unload();
            if (this._aspectDrawer != null)
            {
                this._aspectDrawer.Dispose();
                this._aspectDrawer = null;
            }
        }

        public void FinalizeReport(object sender, ReportEventArgs e)
        {
            // Nothing to do
        }

        /// <summary>
        /// Loads the map before building the legend; it must run before any iteration, since
        /// _legendLines is null until then.
        /// </summary>
        public void InitializeDocument(object sender, DocumentEventArgs e)
        {
            this._loader.Load(this._mapEnginePrint);
            MakeLegendLines();
        }

        public void InitializeReport(object sender, ReportEventArgs e)
        {
            // Nothing to do
        }

        /// <summary>
        /// Builds legend rows per block: titles first, then items, then a total row when measures
        /// apply. A measure column is used only when the block belongs to exactly one sheet that
        /// has both legends and totalisations and at least one item has a measure.
        /// </summary>
        void MakeLegendLines()
        {
            BusinessResult<List<MapLegendBloc>> bResult = ServiceProviderHelper<ILegendService>.Instance.Load(this._loader.MapKind, this._loader.Sheets.Where(item => item.HasLegends).Select(item => new LegendSheetRequest { Id = item.Id, Filter = item.Filter }).ToList(), PVContextManager.CurrentSettingMode);
            // IDs of sheets whose legend blocks may carry measures.
            HashSet<Guid> domainAndTotalisationSheetsIds = new HashSet<Guid>(this._loader.Sheets.Where(item => item.HasLegends && item.HasTotalisations).Select(item => item.Id));
            this._legendLines = new List<LegendLine>();
            foreach (var LoopBloc in bResult.Value)
            {
                bool measure = LoopBloc.SheetIds.Count == 1 && domainAndTotalisationSheetsIds.Contains(LoopBloc.SheetIds[0]) && LoopBloc.Items.Any(item => item.Measure.HasValue);
                string measureUnit = null, ratioUnit = null;
                double conv = 0.0;
                string unitFormat = null;
                if (measure)
                {
                    // Only plots-domain sheets support measures; any other sheet kind with
                    // measures throws NotSupportedException.
                    if (this._loader.Sheets.First(item => item.Id == LoopBloc.SheetIds[0]).Kind == Common.Map.SheetBusinessKindKind.PlotsDomains)
                    {
                        measureUnit = GetPlotUnit().Symbol;
                        ratioUnit = Lanlavik.ApplicationResources.Instance.GetString("ReferenceResources.PV.Unit.PercentSymbol");
                        // Raw measures are divided by this conversion factor; for example, 25000
                        // with a factor of 10000 gives 2.5, formatted with unitFormat.
                        conv = (double)GetPlotUnit().Conversion;
                        unitFormat = Common.Parcel.ParcelRule.SurfaceFormat(GetUnitSettings(), PlotKindSurfaceUnitType.PlotSurface);
                    }
                    else
                        throw new NotSupportedException();
                }
                // Title rows carry the unit symbols (null when there is no measure) so the unit
                // fields show them.
                for (int cpt = 0; cpt < LoopBloc.Titles.Count; cpt++)
                {
                    LegendLine loopLine = new LegendLine();
                    loopLine.Label = LoopBloc.Titles[cpt];
                    loopLine.Measure = measureUnit;
                    loopLine.Ratio = ratioUnit;
                    this._legendLines.Add(loopLine);
                }
                // Item rows get their label and aspect; with a measure, the ratio is shown as a
                // percentage, so 0.125 gives 12.5 in the current culture's format.
                foreach (var LoopLine in LoopBloc.Items)
                {
                    LegendLine loopLine = new LegendLine();
                    loopLine.Label = LoopLine.Label;
                    loopLine.Aspect = LoopLine.Aspect;
                    loopLine.AspectDisplayKind = LoopLine.AspectDisplayKind;
                    loopLine.AspectGeometryType = LoopLine.AspectGeometryType;
                    if (measure && LoopLine.Measure.HasValue)
                    {
                        loopLine.Measure = string.Format("{0:" + unitFormat + "}", (double)LoopLine.Measure.Value / conv);
                        loopLine.Ratio = string.Format("{0:0.0}", LoopLine.Ratio * 100.0);
                    }
                    this._legendLines.Add(loopLine);
                }
                // The total row sums only the items that have a measure; for example, 25000 and
                // 15000 with a factor of 10000 give 4, and the ratio is always "100".
                if (measure)
                {
                    LegendLine loopLine = new LegendLine();
                    loopLine.Label = string.Empty;
                    loopLine.Measure = string.Format("{0:" + unitFormat + "}", (double)LoopBloc.Items.Where(item => item.Measure.HasValue).Sum(item => item.Measure.Value) / conv);
                    loopLine.Ratio = "100";
                    this._legendLines.Add(loopLine);
                }
            }
        }

        /// <summary>
        /// Resets the device size and view zone, starts in EPSG:3857, then applies the view by
        /// type. ClientView is checked first, then ZoomOn, then View; the first match wins, and any
        /// other type gets only the device setup.
        /// </summary>
        private void SetupView(MapEngine engine, ClientMap clientMap, Size deviceSize, double dpi)
        {
            engine.DeviceSize = deviceSize;
            engine.ViewZone = new Rectangle(0, 0, deviceSize.Width, deviceSize.Height);
            engine.ToolManager.General.SetInternalSrsId("EPSG:3857");
            if (clientMap.View is ClientView)
                SetupClientView(engine, clientMap.View as ClientView, deviceSize, dpi);
            else if (clientMap.View is ZoomOn)
                SetupZoomOn(engine, clientMap.View as ZoomOn, deviceSize, dpi);
            else if (clientMap.View is View)
                SetupView(engine, clientMap.View as View, deviceSize, dpi);
        }

        /// <summary>
        /// Copies the on-screen map's pan and scale, and computes its visible bounds at screen DPI.
        /// It switches to the domain SRS when the print area fits it, then applies either the fixed
        /// scale or a fit to those bounds, and applies the on-screen rotation last. It reads
        /// LocalParameters.CurrentMap, so a current map is needed here.
        /// </summary>
        private void SetupClientView(MapEngine engine, ClientView clientView, Size deviceSize, double dpi)
        {
            string domainSrsId = engine.ToolManager.General.DefaultMapSrs;
            using (TransformationCache transformations = new TransformationCache())
            {
                // Both angles are 0 here, so the bounds are the unrotated visible area in
                // EPSG:3857.
                Rectangle2d bounds = GetViewFrustum(LocalParameters.CurrentMap.DeviceSize, UIMapHelper.GetScreenDpi(), LocalParameters.CurrentMap.ToolManager.Pan.Position, LocalParameters.CurrentMap.ToolManager.Zoom.Scale, 0, 0).Bounding;
                // The angles are zeroed before the domain SRS test so the frustum checked is
                // unrotated.
                engine.ToolManager.AngleChange.AngleX = 0;
                engine.ToolManager.AngleChange.AngleZ = 0;
                engine.ToolManager.Pan.Position = LocalParameters.CurrentMap.ToolManager.Pan.Position;
                engine.ToolManager.Zoom.Scale = LocalParameters.CurrentMap.ToolManager.Zoom.Scale;
                if (CanUseDomainSrs(transformations, deviceSize, dpi, engine, domainSrsId))
                {
                    ChangeInternalSrsId(engine, domainSrsId, transformations);
                    // The bounds are moved into the domain SRS so the fit below uses the engine's
                    // new coordinates.
                    bounds = transformations.Get("EPSG:3857", domainSrsId).Forward(bounds);
                }
                // Free zoom scale
                if (clientView.Scale.HasValue)
                    engine.ToolManager.Zoom.Scale = clientView.Scale.Value;
                else
                {
                    // The adjust factor is set to 1.0 for an exact fit and then restored for later
                    // callers.
                    double zoomToFitAdjust = engine.ToolManager.Zoom.ZoomToFitAdjust;
                    engine.ToolManager.Zoom.ZoomToFitAdjust = 1.0;
                    engine.ToolManager.Zoom.ZoomToFit(bounds);
                    engine.ToolManager.Zoom.ZoomToFitAdjust = zoomToFitAdjust;
                }
                // Rotation is applied after zooming so the fit works on unrotated bounds.
                engine.ToolManager.AngleChange.AngleZ = LocalParameters.CurrentMap.ToolManager.AngleChange.AngleZ;
            }
        }

        /// <summary>
        /// Fits the whole sheet when no object IDs are given, or else the listed objects, with an
        /// optional fixed scale. After a switch to the domain SRS, the fit and scale are applied
        /// again in the new coordinates.
        /// </summary>
        private static void SetupZoomOn(MapEngine engine, ZoomOn zoomOn, Size deviceSize, double dpi)
        {
            string domainSrsId = engine.ToolManager.General.DefaultMapSrs;
            using (TransformationCache transformations = new TransformationCache())
            {
                if (zoomOn.MapObjectIds == null || zoomOn.MapObjectIds.Count == 0)
                    engine.ToolManager.Zoom.ZoomToFitSheets(new Guid[] { zoomOn.SheetId });
                else
                    engine.ToolManager.Zoom.ZoomToFitGeometries(zoomOn.SheetId, zoomOn.MapObjectIds);
                if (zoomOn.Scale.HasValue)
                    engine.ToolManager.Zoom.Scale = zoomOn.Scale.Value;
                if (CanUseDomainSrs(transformations, deviceSize, dpi, engine, domainSrsId))
                {
                    ChangeInternalSrsId(engine, domainSrsId, transformations);
                    if (zoomOn.MapObjectIds == null || zoomOn.MapObjectIds.Count == 0)
                        engine.ToolManager.Zoom.ZoomToFitSheets(new Guid[] { zoomOn.SheetId });
                    else
                        engine.ToolManager.Zoom.ZoomToFitGeometries(zoomOn.SheetId, zoomOn.MapObjectIds);
                    if (zoomOn.Scale.HasValue)
                        engine.ToolManager.Zoom.Scale = zoomOn.Scale.Value;
                }
            }
        }

        /// <summary>
        /// The view position is stored in the domain SRS and is converted to EPSG:3857 for the
        /// engine; AngleZ is in radians and is rounded to whole degrees.
        /// </summary>
        private static void SetupView(MapEngine engine, View view, Size deviceSize, double dpi)
        {
            string domainSrsId = engine.ToolManager.General.DefaultMapSrs;
            using (TransformationCache transformations = new TransformationCache())
            {
                engine.ToolManager.AngleChange.AngleX = 0;
                engine.ToolManager.AngleChange.AngleZ = (int)Math.Round(Angular.RadToDeg(view.AngleZ));
                engine.ToolManager.Pan.Position = transformations.Get(domainSrsId, "EPSG:3857").Forward(view.Pos);
                engine.ToolManager.Zoom.Scale = view.Scale;
                if (CanUseDomainSrs(transformations, deviceSize, dpi, engine, domainSrsId))
                {
                    ChangeInternalSrsId(engine, domainSrsId, transformations);
                    // The scale is set again after the SRS change.
                    engine.ToolManager.Zoom.Scale = view.Scale;
                }
            }
        }

        /// <summary>
        /// Does nothing when the engine already uses the domain SRS. Otherwise it clips every
        /// raster to that SRS, drops rasters whose coordinates become invalid, and then switches
        /// the SRS.
        /// </summary>
        private static void ChangeInternalSrsId(MapEngine engine, string domainSrsId, TransformationCache transformations)
        {
            if (engine.ToolManager.General.InternalSrsId == domainSrsId)
                return;
            foreach (SheetRef loopSheetRef in engine.Content.Map.Sheets)
            {
                List<GeometryRef> rastersInvalids = null;
                foreach (GeometryRef loopGeometryRef in loopSheetRef.GetGeometries(GeometryOrder.ByDrawIndex))
                {
                    if (loopGeometryRef.Geometry is Raster)
                    {
                        Raster loopRaster = (Raster)loopGeometryRef.Geometry;
                        UIMapHelper.ClipRaster(loopRaster, transformations, domainSrsId);
                        if (loopRaster.Coordinates.IsValid == false)
                        {
                            if (rastersInvalids == null)
                                rastersInvalids = new List<GeometryRef>();
                            rastersInvalids.Add(loopGeometryRef);
                        }
                    }
                }
                // Invalid rasters are collected and removed after the loop, because the geometries
                // are being enumerated.
                if (rastersInvalids != null)
                {
                    // Remove from map, but unable to remove from layer because we iterate on it
                    loopSheetRef.RemoveRange(rastersInvalids);
                }
            }
            // Change internal Srs Id
            engine.ToolManager.General.SetInternalSrsId(domainSrsId);
        }

        /// <summary>
        /// Tests the engine's current pan, scale and angles.
        /// </summary>
        private static bool CanUseDomainSrs(TransformationCache transformations, Size paperSize, double dpi, MapEngine engine, string srsid)
        {
            return CanUseDomainSrs(transformations, paperSize, dpi, engine.ToolManager.Pan.Position, engine.ToolManager.Zoom.Scale, engine.ToolManager.AngleChange.AngleX, engine.ToolManager.AngleChange.AngleZ, srsid);
        }

        /// <summary>
        /// Returns true only when the view centre and every corner of the print frustum, converted
        /// to WGS84, lie inside the SRS's area of use; the first point outside it returns false.
        /// </summary>
        private static bool CanUseDomainSrs(TransformationCache transformations, Size paperSize, 
            double dpi, Point2d pos, double scale, int angleX, int angleZ, string srsid)
        {
            // Verifie si la zone de la feuille est comprise dans le domaine spatial pour la projection
            Point2d posWGS84 = transformations.Get("EPSG:3857", "EPSG:4326").Forward(pos);
            Crs crs = transformations.Get(srsid, true);
            if (!crs.AreaOfUse.IsInside(posWGS84))
                return false;
            // Verifie si la projection englobant la zone du support est valide
            Point2d pos2 = transformations.Get("EPSG:3857", srsid).Forward(pos);
            PlanarFrustum frustum = GetViewFrustum(paperSize, dpi, pos2, scale, angleX, angleZ);
            Transformation t = transformations.Get(srsid, "EPSG:4326");
            foreach (Point2d loopPoint in frustum.GetPoints())
            {
                Point2d loopPointWgs84 = t.Forward(loopPoint);
                if (!crs.AreaOfUse.IsInside(loopPointWgs84))
                    return false;
            }
            // Ok
            return true;
        }

        /// <summary>
        /// Builds a map space from the view parameters and returns its device frustum, the area the
        /// viewport covers in map coordinates.
        /// </summary>
        static PlanarFrustum GetViewFrustum(Size viewSize, double dpi, Point2d pos, double scale, int angleX, int angleZ)
        {
            return new MapSpaceGl()
                        {
                            AngleX = angleX,
                            AngleZ = angleZ,
                            Position = pos,
                            Scale = scale,
                            DpiX = dpi,
                            Viewport = new Lanlavik.IC.Core.Drawing.Maps.Viewport(viewSize)
                        }.FrustumDevice;
        }

        /// <summary>
        /// Title and total rows get a blank 32-bit ARGB bitmap. An aspect with no surface, line or
        /// point data is drawn from its Id; otherwise it is drawn from the aspect itself. The
        /// caller disposes the returned bitmap.
        /// </summary>
        Bitmap GetLegendBitmap(LegendLine legend, Size deviceSize, double dpi)
        {
            if (legend.Aspect == null)
                return new Bitmap(deviceSize.Width, deviceSize.Height, PixelFormat.Format32bppArgb);
            if (_aspectDrawer == null)
                _aspectDrawer = new AspectDrawer();
            _aspectDrawer.Size = deviceSize;
            _aspectDrawer.Dpi = (float)dpi;
            if (legend.Aspect.AspectSurface == null && legend.Aspect.AspectLine == null && legend.Aspect.AspectPoint == null)
                return _aspectDrawer.Execute(legend.Aspect.Id, legend.AspectGeometryType, legend.AspectDisplayKind);
            else
                return _aspectDrawer.Execute(legend.Aspect, legend.AspectGeometryType, legend.AspectDisplayKind);
        }

        #endregion

        #endregion

        #region IMapLoadBehavior Members

        /// <summary>
        /// Called when a schema is needed.
        /// </summary>
        public void NeedSchema(object sender, NeedSchemaEventArgs e)
        {
            // do nothing
        }
        #endregion

        #region IRequestBehavior Members

        /// <summary>
        /// This behavior supplies no file attachments, so the handler does nothing.
        /// </summary>
        public void NeedFileAttachment(object sender, NeedFileAttachmentEventArgs e)
        {
        }

        #endregion
    }
}
