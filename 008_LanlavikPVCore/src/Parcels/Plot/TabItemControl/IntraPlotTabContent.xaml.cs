/*
 * Shows one intra-plot item on an embedded map: the plot outline, its zones painted with a
 * dedicated aspect, an optional background raster and a text summary in a tooltip. Binding goes
 * through the DataContext: when an InputPlotModule arrives, the control subscribes to its
 * IntraPlotMapManager, builds the map once, and redraws whenever the manager's Current property
 * changes. Loaded zooms to the plot sheet. Dispose detaches from the module, reports usage metrics
 * covering the time since construction, and disposes the map control.
 */
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.UI;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Lanlavik.PV.Core.Map.IntraPlot;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Rights;
using Lanlavik.Windows.Scaling;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Lanlavik.PV.Core.Parcels.Plot.TabItemControl
{
    /// <summary>
    /// Interaction logic for IntraPlotTabContent.xaml.
    /// </summary>
    public sealed partial class IntraPlotTabContent : UIControl, IDisposable
    {
        /// <summary>
        /// Main module reference.
        /// </summary>
        private InputPlotModule _module;

        /// <summary>
        /// Control creation timestamp.
        /// </summary>
        private DateTime _createTimestamp;

        /// <summary>
        /// Disposing.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Id for intra-sheet on map.
        /// </summary>
        private Guid _intraSheetId;

        /// <summary>
        /// Id for plot-sheet on map.
        /// </summary>
        private Guid _plotSheetId;

        /// <summary>
        /// Id for background on map.
        /// </summary>
        private Guid _backgroundSheetId;

        /// <summary>
        /// Id for selected intra-layer.
        /// </summary>
        private Guid _intraAspectId;

        /// <summary>
        /// Initializes a new instance of the <see cref="IntraPlotTabContent" /> class.
        /// </summary>
        public IntraPlotTabContent()
        {
            // InitializeComponent has to run first because xIntraPlotMapControl is created from
            // the XAML and the following lines use it.
            this.InitializeComponent();
            // Kept so that Dispose can report the control's lifetime, from this moment to
            // disposal, to the usage metrics.
            _createTimestamp = DateTime.UtcNow;
            this.DataContextChanged += IntraPlotTabContent_DataContextChanged;
            this.Loaded += IntraPlotTabContent_Loaded;
            this.xIntraPlotMapControl.Dpi = UIMapHelper.GetScreenDpi();
            // Scales the map on both axes by ScalingHelper.InverseTotalScaleFactor, so its layout
            // size is adjusted against the application's total scale factor.
            xIntraPlotMapControl.LayoutTransform = new ScaleTransform(
                ScalingHelper.InverseTotalScaleFactor,
                ScalingHelper.InverseTotalScaleFactor);
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~IntraPlotTabContent()
        {
            // The finalizer passes false, so only the field is cleared and managed objects such as
            // the module and the map control are not touched.
            this.Dispose(false);
        }

        /// <summary>
        /// Dispose.
        /// </summary>
        /// <param name="disposing">True to dispose explicitly, false to dispose by finalizer.</param>
        private void Dispose(bool disposing)
        {
            // Makes a second Dispose call a no-op.
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                // Metrics are sent before the map control is disposed because they read the map
                // engine's content.
                PVMapEngine.SendUsageMetrics("IntraPlotControl", xIntraPlotMapControl.MapEngine.Content, _createTimestamp, DateTime.UtcNow);
                if (_module != null)
                {
                    // Unsubscribing stops the manager from calling SetCurrent on a map that is
                    // about to be disposed.
                    _module.IntraPlotMapManager.PropertyChanged -= IntraPlotMapManager_PropertyChanged;
                    _module = null;
                }

                xIntraPlotMapControl.Dispose();
            }

            // Cleared on both the explicit and the finalizer path; afterwards any code reaching
            // the map through this field finds null.
            xIntraPlotMapControl = null;
            _disposed = true;
        }

        /// <summary>
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // Skips the finalizer because cleanup has already run.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// True if the map is initialized.
        /// </summary>
        private bool IsMapInitialized
        {
            get
            {
                // The map counts as initialized as soon as it holds any sheet; InitMap adds three,
                // so later DataContext changes do not rebuild it.
                return xIntraPlotMapControl.MapEngine.Content.Map.Sheets.Any();
            }
        }

        /// <summary>
        /// Binds the module.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
        private void IntraPlotTabContent_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaches from the previous module before a new one is attached, so only one manager
            // drives SetCurrent.
            if (e.OldValue != null)
            {
                var module = e.OldValue as InputPlotModule;
                module.IntraPlotMapManager.PropertyChanged -= IntraPlotMapManager_PropertyChanged;
                _module = null;
            }

            if (e.NewValue == null)
            {
                return;
            }

            // Without a CountrySolution function that has a non-empty label, the control stays
            // unbound: _module remains null and the map is not built.
            var countrySolution = FunctionManager.Instance.GetFunction("CountrySolution");
            if (FunctionManager.Instance.GetFunction("CountrySolution") == null || StringHelper.IsNullOrEmpty(countrySolution.Label))
            {
                return;
            }

            var newModule = e.NewValue as InputPlotModule;
            newModule.IntraPlotMapManager.PropertyChanged += IntraPlotMapManager_PropertyChanged;
            _module = newModule;

            // InitMap must run before SetCurrent, which looks up the plot and intra sheets by the
            // ids that InitMap assigns.
            InitMap();
            SetCurrent(_module.IntraPlotMapManager.Current);
        }

        private void IntraPlotTabContent_Loaded(object sender, RoutedEventArgs e)
        {
            MapEngine mapEngine = xIntraPlotMapControl.MapEngine;
            // The null and Empty checks skip zooming when there is no plot sheet or the sheet has
            // no content with a bounding box.
            SheetRef plotSheet = mapEngine.Content.Map.Sheets.Get(_plotSheetId);
            if (plotSheet != null && !plotSheet.Bounding.Empty)
            {
                mapEngine.ToolManager.Zoom.ZoomToFit(plotSheet.Bounding.Rect);
            }
        }

        /// <summary>
        /// Initializes the control's content.
        /// </summary>
        private void InitMap()
        {
            // Returning early keeps the sheet and aspect ids stable; new GUIDs would otherwise no
            // longer match the sheets already on the map.
            if (IsMapInitialized)
            {
                return;
            }

            bool softRender = SettingsManager.GetSettings<MapSettings>().MapUserSettings.SoftRender;

            // The default renderer follows the user's SoftRender setting, and the fallback is
            // always software rendering.
            ControlRendererFactory rendererFactory = new ControlRendererGl2Factory(softRender ? RenderingType.Software : RenderingType.Hardware);
            xIntraPlotMapControl.Renderers.BeginUpdate();
            xIntraPlotMapControl.Renderers.SetDefault(rendererFactory);
            xIntraPlotMapControl.Renderers.SetFallback(new ControlRendererGl2Factory(RenderingType.Software));
            xIntraPlotMapControl.Renderers.EndUpdate();

            xIntraPlotMapControl.IsStaticResizing = false;

            // Fresh ids are created for each control instance, and every later lookup of sheets
            // and the zone aspect goes through these fields.
            _intraSheetId = Guid.NewGuid();
            _plotSheetId = Guid.NewGuid();
            _backgroundSheetId = Guid.NewGuid();
            _intraAspectId = Guid.NewGuid();

            MapEngine mapEngine = xIntraPlotMapControl.MapEngine;
            var mapSettings = mapEngine.Content.Settings;

            mapSettings.Grid.Visible = false;
            mapSettings.ScaleBar.Visible = false;

            // Three separate sheets let SetCurrent clear the plot and zone content without
            // touching the background raster.
            mapEngine.Content.Map.Sheets.Add(_intraSheetId);
            mapEngine.Content.Map.Sheets.Add(_plotSheetId);
            mapEngine.Content.Map.Sheets.Add(_backgroundSheetId);

            // Zones drawn with this aspect get an orange fill and a red outline; SetCurrent
            // attaches it by _intraAspectId.
            AspectRef intraAspect = mapEngine.Content.Aspects.Add(_intraAspectId);
            intraAspect.Surface = new AspectSurfaceRef();
            intraAspect.Surface.FillColor = System.Drawing.Color.Orange;
            intraAspect.Surface.LineColor = System.Drawing.Color.Red;

            // Asks for SSP-kind sheet data sources, loaded at entity level.
            var lookup = new LookupSheetDataSourceFilter
            {
                LoadingLevel = LoadingLevel.Entity,
                SheetBusinessKindKind = SheetBusinessKindKind.SSP
            };

            var dataProvider = _module.InstanceFor<LookupSheetDataSourceDataProvider>(LookupSheetDataSourceDataProvider.Description);
            // Takes the first data source whose Id matches either of the two fixed ids; if none
            // matches, the map gets no background raster.
            var dataSource = dataProvider.GetEntities(lookup, out _)
                                   .FirstOrDefault(item => item.Id == new Guid("C7B1CAF9-DF9F-4DF2-8AF9-A13C7793EC38") ||
                                                           item.Id == new Guid("C2770792-B94F-4A60-BD12-E977231AFA35"));
            if (dataSource != null)
            {
                // Builds the raster from the data source's id and connection string and places it
                // on the background sheet.
                Raster raster = UIMapHelper.MakeRaster(dataSource.Id, dataSource.ConnectionString);
                GeoObject geoObject = new GeoObject(Guid.NewGuid(), raster);
                mapEngine.Content.Map.Sheets.Get(_backgroundSheetId).Add(geoObject);
            }
        }

        /// <summary>
        /// Sets the current item.
        /// </summary>
        /// <param name="intra">The intra to display.</param>
        private void SetCurrent(IntraPlotOnPlot intra)
        {
            MapEngine mapEngine = xIntraPlotMapControl.MapEngine;

            SheetRef plotSheet = mapEngine.Content.Map.Sheets.Get(_plotSheetId);
            SheetRef intraSheet = mapEngine.Content.Map.Sheets.Get(_intraSheetId);
            // Both sheets are cleared so that geometry from the previous item does not remain; the
            // background sheet is kept.
            plotSheet.Clear();
            intraSheet.Clear();

            if (intra != null)
            {
                // The plot outline is added without an aspect id, while each zone below uses the
                // intra aspect.
                GeoObject plotObject = new GeoObject(Guid.NewGuid(), intra.PlotGeometry);
                plotSheet.Add(plotObject);

                if (intra.Intra != null)
                {
                    foreach (var zone in intra.Intra.Zones)
                    {
                        GeoObject zoneObject = new GeoObject(Guid.NewGuid(), zone.Geometry, _intraAspectId);
                        intraSheet.Add(zoneObject);
                    }
                }
            }

            mapEngine.ToolManager.Zoom.ZoomToFit(plotSheet.Bounding.Rect);

            // With no item, the map is set to Hidden, which keeps its layout space instead of
            // collapsing it.
            FunctionManager.SetOverrideVisibility(xIntraPlotMapControl, intra != null ? Visibility.Visible : Visibility.Hidden);

            xIntraPlotTooltipContent.Text = intra?.TextSummary;
            // The tooltip is shown whenever the summary is non-null, so an empty summary still
            // shows an empty tooltip.
            FunctionManager.SetOverrideVisibility(xIntraPlotMapTooltip, intra?.TextSummary != null ? Visibility.Visible : Visibility.Hidden);
        }

        private void IntraPlotMapManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of Current triggers a redraw, and other property notifications from
            // the manager are ignored.
            if (e.PropertyName == nameof(_module.IntraPlotMapManager.Current))
            {
                SetCurrent(_module.IntraPlotMapManager.Current);
            }
        }
    }
}
