/*
 * Runs an interactive polygon-drawing session using the polygon tool and distance helper taken
 * from the engine's tool manager. Start clears the polygon tool's keys, registers the polygon and
 * attraction tools as distance helper sources, resets the distance helper on each polygon update,
 * activates both tools and enters tool mode. Stop restores standard mode, deactivates the tools,
 * removes the sources and binding, and nulls the properties so IsActive turns false.
 */
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Tools;
using Lanlavik.IC.Core.Tools.Creation;
using Lanlavik.IC.Core.Tools.DistanceHelper;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>
    /// Tool to create a polygon
    /// </summary>
    public class CreatePolygonTool : ToolBase
    {
        private readonly UIMapForm.IMapModule _hostModule;
        /// <summary>
        /// The polygon-updated to distance-helper-reset binding from Start, disposed and cleared in
        /// Stop.
        /// </summary>
        private MapCommandLauncher _distanceHelperResetBinding;

        /// <summary>
        /// Polygon tool used
        /// </summary>
        public ToolPolygon Polygon { get; private set; }

        /// <summary>
        /// Distance helper tool used
        /// </summary>
        public ToolDistanceHelper DistanceHelper { get; private set; }

        /// <summary>
        /// Is tool active ?
        /// </summary>
        public bool IsActive
        {
            get { return Polygon != null; }
        }

        /// <summary>
        /// Initialize tool
        /// </summary>
        public CreatePolygonTool(UIMapForm.IMapModule hostModule)
        {
            _hostModule = hostModule;
        }

        /// <summary>
        /// Start tool
        /// </summary>
        public override void Start()
        {
            ToolManager toolManager = _hostModule.PVMapEngine.ToolManager;
            Polygon = toolManager.Polygon;
            // Setting these to Keys.None takes the cancel, cancel-all and validate key bindings
            // away from the polygon tool.
            Polygon.CancelKey = Keys.None;
            Polygon.CancelAllKey = Keys.None;
            Polygon.ValidateKey = Keys.None;
            DistanceHelper = toolManager.DistanceHelper;
            ToolAttraction attraction = toolManager.Attraction;
            DistanceHelper.SetupCommand.Sources.Add(new SetupCommandSourcePolygon { Polygon = Polygon });
            DistanceHelper.SetupCommand.Sources.Add(
                new SetupCommandSourceAttraction { Attraction = attraction }
            );
            // Each polygon update runs the distance helper's reset command for as long as this
            // binding exists.
            _distanceHelperResetBinding = new MapCommandLauncher(
                MapTriggerBuilder.PolygonUpdated(Polygon),
                DistanceHelper.ResetCommand
            );

            (Polygon as Tool).Active = true;
            (DistanceHelper as Tool).Active = true;
            // Raised after both tools are active, so listeners bound to these properties see the
            // configured tools.
            OnPropertyChanged("Polygon");
            OnPropertyChanged("DistanceHelper");

            _hostModule.MainModule.MapMode = Lanlavik.PV.Common.Map.MapMode.Tool;
        }

        /// <summary>
        /// Stop tool
        /// </summary>
        public override void Stop()
        {
            // Stop is only valid after Start; otherwise Polygon, DistanceHelper and the binding
            // are null and these calls throw NullReferenceException.
            _hostModule.MainModule.MapMode = Lanlavik.PV.Common.Map.MapMode.Standard;
            (Polygon as Tool).Active = false;
            (DistanceHelper as Tool).Active = false;
            DistanceHelper.SetupCommand.Sources.Clear();
            _distanceHelperResetBinding.Dispose();
            _distanceHelperResetBinding = null;
            Polygon = null;
            DistanceHelper = null;
            OnPropertyChanged("Polygon");
            OnPropertyChanged("DistanceHelper");
        }

        /// <summary>
        /// Can cancel last action ?
        /// </summary>
        public override bool CanCancel()
        {
            // Outside a session this returns false without touching Polygon, which is null then.
            return IsActive && Polygon.IsCancelPossible;
        }

        /// <summary>
        /// Cancel last action
        /// </summary>
        public override void Cancel()
        {
            // There is no IsActive guard here; the caller must be inside a session, as CanCancel
            // ensures.
            Polygon.Cancel();
        }

        /// <summary>
        /// Cancel all actions
        /// </summary>
        public override void CancelAll()
        {
            Polygon.CancelAll();
        }

        /// <summary>
        /// Can validate the polygon ?
        /// </summary>
        public override bool CanValidate()
        {
            return IsActive && Polygon.IsValid;
        }
    }
}
