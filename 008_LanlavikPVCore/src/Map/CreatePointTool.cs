using Lanlavik.IC.Common;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Geometries.Operations;
using Lanlavik.IC.Core.Tools;
using Lanlavik.IC.Core.Tools.Creation;
using Lanlavik.IC.Core.Tools.DistanceHelper;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.Windows.Input;
using Label = Lanlavik.IC.Core.Geometries.Label;
using ToolAttraction = Lanlavik.IC.Core.Tools.ToolAttraction;
using ToolDistanceHelper = Lanlavik.IC.Core.Tools.ToolDistanceHelper;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>
    /// Current settings of the create point tool.
    /// </summary>
    public class CreatePointTool : ToolBase
    {
        #region Fields

        private readonly IMapModule _hostModule;
        private MapCommandLauncher _distanceHelperResetBinding;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets the pin tool. When the tool is not active, the value is null.
        /// </summary>
        /// <remarks>The property is notified. For the moment, it is recreated each time we enter in the mode.</remarks>
        public ToolPoint Point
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
            get { return Point != null; }
        }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public CreatePointTool(IMapModule hostModule)
        {
            _hostModule = hostModule;
        }

        #endregion Constructor

        #region Methods

        public override void Start()
        {
            var ts = _hostModule.PVMapEngine.ToolManager;
            Point = ts.Point;
            Point.CancelKey = 0;
            Point.CancelAllKey = 0;
            Point.ValidateKey = 0;
            DistanceHelper = ts.DistanceHelper;
            var attraction = ts.Attraction;
            DistanceHelper.SetupCommand.Sources.Add(new SetupCommandSourceAttraction {Attraction = attraction});
            _distanceHelperResetBinding = new MapCommandLauncher(MapTriggerBuilder.PointUpdated(Point), DistanceHelper.ResetCommand);

            Point.Active = true;
            DistanceHelper.Active = true;
            // The point's position is expressed in the map's default spatial reference.
            Point.PositionSrsId = ts.General.DefaultMapSrs;
            OnPropertyChanged("Point");
            OnPropertyChanged("DistanceHelper");
            _hostModule.MainModule.MapMode = Common.Map.MapMode.Creation;
        }

        public override void Stop()
        {
            // Unlike the cut band tool, the shared attraction is only removed from the sources
            // here and is not deactivated.
            _hostModule.MainModule.MapMode = Common.Map.MapMode.Normal;
            Point.Active = false;
            DistanceHelper.Active = false;
            DistanceHelper.SetupCommand.Sources.Clear();
            _distanceHelperResetBinding.Dispose();
            _distanceHelperResetBinding = null;
            Point = null;
            DistanceHelper = null;
            OnPropertyChanged("Point");
            OnPropertyChanged("DistanceHelper");
        }

        public override bool CanCancel()
        {
            // If point is not active we do not need extra.
            return IsActive && Point.IsCancelPossible;
        }

        public override void Cancel()
        {
            Point.Cancel();
            // After a cancel that leaves the point in the forced fixed-circle state, the view is
            // panned so the point stays visible.
            if (Point.State == ToolPoint.States.FixedCircleForced)
            {
                EnsureIsVisible();
            }
        }

        /// <summary>
        /// Ensures the point is visible in the map.
        /// </summary>
        public void EnsureIsVisible()
        {
            EnsureIsVisible(_hostModule.PVMapEngine, Point.Position, Point.PositionSrsId);
        }

        /// <summary>
        /// Ensures the point is visible in the map.
        /// </summary>
        public static void EnsureIsVisible(PVMapEngine me, Point2d position, string positionSrsId)
        {
            // The position is transformed to EPSG:3857 because the viewport test and the pan
            // position use that system.
            var viewportEPSG3857 = me.ToolManager.Transformations.Get(positionSrsId, "EPSG:3857").Forward(position);
            if (!me.ToolManager.General.FrustumViewport.IsInside(viewportEPSG3857))
            {
                // Panning happens only when the point lies outside the viewport, which keeps the
                // view still when the point is already shown.
                me.ToolManager.Pan.Position = viewportEPSG3857;
            }
        }

        public override void CancelAll()
        {
            Point.CancelAll();
        }

        public override bool CanValidate()
        {
            return IsActive && Point.IsValid;
        }

        #endregion Methods
    }
}
