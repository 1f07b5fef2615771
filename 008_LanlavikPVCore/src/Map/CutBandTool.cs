using System;
using System.Drawing;
using System.Linq;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Tools;
using Lanlavik.IC.Core.Tools.Cut;
using Lanlavik.IC.Core.Tools.DistanceHelper;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Windows.Input;
using ToolAttraction = Lanlavik.IC.Core.Tools.ToolAttraction;
using ToolDistanceHelper = Lanlavik.IC.Core.Tools.ToolDistanceHelper;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>
    /// Current settings of the cut band tool.
    /// </summary>
    public class CutBandTool : ToolBase
    {
        #region Fields

        private MapCommandLauncher _distanceHelperResetBinding;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets the host module.
        /// </summary>
        /// <value>The host module.</value>
        public IMapModule HostModule
        {
            get;
        }

        /// <summary>
        /// Gets the cut band tool. When the tool is not active, the value is null.
        /// </summary>
        /// <remarks>The property is notified. For the moment, it is recreated each time we enter in the mode.</remarks>
        public ToolCutBand CutBand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the distance helper tool. When the tool is not active, the value is null.
        /// </summary>
        /// <remarks>The property is notified. For the moment, it is recreated each time we enter in the mode.</remarks>
        public ToolDistanceHelper DistanceHelper
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is active.
        /// </summary>
        /// <value><c>true</c> if it is active; otherwise, <c>false</c>.</value>
        public bool IsActive
        {
            get { return CutBand != null; }
        }

        /// <summary>
        /// Indicator about whole or sub outline.
        /// </summary>
        public bool WholeOutline
        {
            get;
            set;
        }

        #endregion Properties

        #region Constructor

        public CutBandTool(IMapModule hostModule)
        {
            HostModule = hostModule;
        }

        #endregion Constructor

        #region Methods

        public override void Start()
        {
            var me = HostModule.PVMapEngine;
            var ts = me.ToolManager;
            CutBand = ts.CutBand;
            CutBand.CancelKey = 0;
            CutBand.CancelAllKey = 0;
            CutBand.ValidateKey = 0;
            // Cut pieces whose area falls under this threshold are treated as too small by the cut
            // tool.
            CutBand.AreaMinTreshold = 100;
            DistanceHelper = ts.DistanceHelper;

            // A dedicated segment attraction is created for this tool and fed to the distance
            // helper; Stop takes it back out of Sources[0], so it must stay the first source.
            var attraction = new ToolAttraction(ts)
                             {
                                 Target = ToolAttraction.Targets.Segment,
                                 MouseAttractionActive = true,
                                 ShowCircle = false
                             };
            ts.Add(attraction);
            attraction.Active = true;
            DistanceHelper.SetupCommand.Sources.Add(new SetupCommandSourceAttraction {Attraction = attraction});
            // The binding resets the distance helper each time the cut band changes; it is
            // disposed in Stop.
            _distanceHelperResetBinding = new MapCommandLauncher(MapTriggerBuilder.CutBandUpdated(CutBand), DistanceHelper.ResetCommand);

            //Put label id style to the default to display labels properly
            ts.Label.DefaultStyleId = me.Content.Selection.First().IdLabelStyle;
            //Because we use surface label geometries directly
            me.UpdateLabelVisibilitySettings(DisplayLabelKind.Geometry, false, LabelGeometriesKind.Nothing);

            // These settings are applied before activation so the first drawn band already uses
            // them.
            CutBand.ClockwiseEdge = true;
            CutBand.WholeOutline = WholeOutline;
            CutBand.SetLabelGetter(CutLabelGetter);

            CutBand.Active = true;
            DistanceHelper.Active = true;
            OnPropertyChanged("CutBand");
            OnPropertyChanged("DistanceHelper");
            HostModule.MainModule.MapMode = Common.Map.MapMode.Creation;
        }

        public override void Stop()
        {
            var me = HostModule.PVMapEngine;
            var ts = me.ToolManager;
            HostModule.MainModule.MapMode = Common.Map.MapMode.Normal;
            CutBand.Active = false;
            CutBand.SetLabelGetter(null);
            DistanceHelper.Active = false;
            // This relies on the attraction added in Start being the only source, at index 0, so
            // it must be read before Sources is cleared.
            var attraction = ((SetupCommandSourceAttraction) DistanceHelper.SetupCommand.Sources[0]).Attraction;
            DistanceHelper.SetupCommand.Sources.Clear();
            attraction.Active = false;
            ts.Remove(attraction);
            _distanceHelperResetBinding.Dispose();
            _distanceHelperResetBinding = null;
            // Label display goes back to the user's saved map settings, which undoes the overrides
            // made in Start.
            MapSettings settings = SettingsManager.GetSettings<MapSettings>();
            ts.Label.DefaultStyleId = Guid.Empty;
            me.UpdateLabelVisibilitySettings(settings.MapUserSettings.LabelKind, settings.MapUserSettings.IsLabelVisible != 0, settings.MapUserSettings.LabelGeometriesVisibility);

            CutBand = null;
            DistanceHelper = null;
            OnPropertyChanged("CutBand");
            OnPropertyChanged("DistanceHelper");
        }

        public override bool CanCancel()
        {
            return IsActive && CutBand.IsCancelPossible;
        }

        public override void Cancel()
        {
            CutBand.Cancel();
        }

        public override void CancelAll()
        {
            CutBand.CancelAll();
        }

        public override bool CanValidate()
        {
            return IsActive && CutBand.IsValid;
        }

        /// <summary>
        /// Gets the label from the given area.
        /// </summary>
        private Label CutLabelGetter(double area, int index)
        {
            return CutLabelGetter(HostModule, area, index);
        }

        /// <summary>
        /// Gets the label from the given area, or the order if surface cannot be computed.
        /// </summary>
        public static Label CutLabelGetter(IMapModule module, double area, int index)
        {
            string text;
            // A null module, a missing unit or a zero conversion would make the surface unusable,
            // so the band falls back to its order number.
            if (module != null && module.SurfaceLookupUnit != null && module.SurfaceLookupUnit.Conversion != 0)
            {
                // The area is divided by the unit conversion; for example 25000 with a conversion
                // of 10000 gives 2.5 followed by the unit symbol, in the module's surface format.
                text = String.Format("{0:" + module.SurfaceFormat + "} {1}", area / (double) module.SurfaceLookupUnit.Conversion, module.SurfaceLookupUnit.Symbol);
            }
            else
            {
                // The index is zero-based, so the first band is shown as n°1.
                text = String.Format("n°{0}", index + 1);
            }
            return new Label(text, StringAlignment.Center);
        }

        #endregion Methods
    }
}
