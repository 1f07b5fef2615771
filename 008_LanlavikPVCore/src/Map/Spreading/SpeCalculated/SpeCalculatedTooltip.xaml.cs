/*
 * Tooltip control that feeds a SpeCalculatedModule from four dependency properties: the SPE kind,
 * the target id, the surface view and a map module. A change to the kind, the id or the surface
 * view, and the Loaded event, all go through Update. Update rebuilds the module's plot or
 * spreading-unit data only when the control is loaded, the id is not empty and a surface view is
 * set. The map module only copies its surface and distance units and formats into the module. A
 * change of kind, and unloading, clear the module with Reset.
 */
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.UIMapForm;
using System;
using System.Windows;

namespace Lanlavik.PV.Core.Map.Spreading.SpeCalculated
{
    /// <summary>
    /// Tooltip that shows the SPE calculated for a specific SPE.
    /// The SPE is denoted by: <see cref="SpeKind"/> and <see cref="SpreadingTargetId"/>
    /// </summary>
    public partial class SpeCalculatedTooltip
    {
        public static readonly DependencyProperty SpeKindProperty =
            DependencyProperty.Register("SpeKind", typeof(SPESettingsKind), typeof(SpeCalculatedTooltip),
            new FrameworkPropertyMetadata(default(SPESettingsKind), FrameworkPropertyMetadataOptions.None, (o,e) => (o as SpeCalculatedTooltip).SpeKind_PropertyChanged()));

        /// <summary>
        /// The kind of SPE to use to retrieve the SPE target: Plot or Spreading unit.
        /// </summary>
        public SPESettingsKind SpeKind
        {
            get { return (SPESettingsKind)GetValue(SpeKindProperty); }
            set { SetValue(SpeKindProperty, value); }
        }

        /// <summary>
        /// Reset runs before Update so that data computed for the previous kind is dropped. If
        /// Update then returns early because the control is not loaded, the id is empty or there is
        /// no surface view, the module stays reset.
        /// </summary>
        private void SpeKind_PropertyChanged()
        {
            Module.Reset();
            Update();
        }

        public static readonly DependencyProperty SurfaceViewProperty =
            DependencyProperty.Register("SurfaceView", typeof(ISPESpreadingSurfaceView), typeof(SpeCalculatedTooltip),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, (o,e) => (o as SpeCalculatedTooltip).SurfaceView_PropertyChanged()));

        /// <summary>
        /// The surface view.
        /// </summary>
        public ISPESpreadingSurfaceView SurfaceView
        {
            get { return (ISPESpreadingSurfaceView)GetValue(SurfaceViewProperty); }
            set { SetValue(SurfaceViewProperty, value); }
        }

        private void SurfaceView_PropertyChanged()
        {
            Update();
        }

        public static readonly DependencyProperty MapModuleProperty =
            DependencyProperty.Register("MapModule", typeof(IMapModule), typeof(SpeCalculatedTooltip),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, (o,e) => (o as SpeCalculatedTooltip).MapModule_PropertyChanged()));


        /// <summary>
        /// Retrieves map context <see cref="Module"/> and uses its <see cref="ISurfaceProvider"/> and <see cref="IDistanceProvider"/> implementation to set the units and formats of the module.
        /// </summary>
        public IMapModule MapModule
        {
            get { return (IMapModule)GetValue(MapModuleProperty); }
            set { SetValue(MapModuleProperty, value); }
        }

        /// <summary>
        /// A null map module is ignored, leaving the previously copied units and formats in place.
        /// Units are copied only when this property changes, not on Load.
        /// </summary>
        private void MapModule_PropertyChanged()
        {
            if (MapModule == null) return;

            Module.SurfaceUnit = MapModule.SurfaceLookupUnit;
            Module.SurfaceFormat = MapModule.SurfaceFormat;
            Module.DistanceUnit = MapModule.DistanceLookupUnit;
            Module.DistanceFormat = MapModule.DistanceFormat;
        }

        /// <summary>
        /// Guid.Empty is the default and stands for no target, and Update skips it.
        /// </summary>
        public static readonly DependencyProperty SpreadingTargetIdProperty =
            DependencyProperty.Register("SpreadingTargetId", typeof(Guid), typeof(SpeCalculatedTooltip),
            new FrameworkPropertyMetadata(Guid.Empty, FrameworkPropertyMetadataOptions.None, (o,e) => (o as SpeCalculatedTooltip).SpreadingTargetId_PropertyChanged()));

        /// <summary>
        /// The spreading target id, a given SPE Plot or SPE Spreading unit id.
        /// </summary>
        public Guid SpreadingTargetId
        {
            get { return (Guid)GetValue(SpreadingTargetIdProperty); }
            set { SetValue(SpreadingTargetIdProperty, value); }
        }

        private void SpreadingTargetId_PropertyChanged()
        {
            Update();
        }

        /// <summary>
        /// Created in the constructor before InitializeComponent, so property callbacks fired while
        /// the XAML is applied find a non-null module.
        /// </summary>
        public SpeCalculatedModule Module { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public SpeCalculatedTooltip()
        {
            Module = new SpeCalculatedModule();
            InitializeComponent();

            Loaded += SpeCalculatedTooltip_Loaded;
            Unloaded += SpeCalculatedTooltip_Unloaded;
        }

        /// <summary>
        /// The module is cleared on unload. The next Loaded calls Update again and rebuilds the
        /// data from the current property values.
        /// </summary>
        private void SpeCalculatedTooltip_Unloaded(object sender, RoutedEventArgs e)
        {
            Module.Reset();
        }

        private void SpeCalculatedTooltip_Loaded(object sender, RoutedEventArgs e)
        {
            Update();
        }

        private void Update()
        {
            var surfaceView = SurfaceView;
            // SurfaceView is read once into a local, so the null check and the module call use the
            // same value.
            if (!IsLoaded || SpreadingTargetId == Guid.Empty || surfaceView == null) return;

            // Example: with SpeKind set to Plot, a non-empty id and a surface view set on a loaded
            // tooltip, changing SpreadingTargetId calls ResetPlot with the new id and the same
            // surface view.
            switch (SpeKind)
            {
                case SPESettingsKind.Plot:
                    Module.ResetPlot(SpreadingTargetId, surfaceView);
                    break;
                case SPESettingsKind.SpreadingUnit:
                    Module.ResetSpreadingUnit(SpreadingTargetId, surfaceView);
                    break;
                // Any kind other than Plot or SpreadingUnit throws here, but only once every guard
                // above has passed.
                default:
                    throw new NotImplementedException();
            }

        }
    }
}
