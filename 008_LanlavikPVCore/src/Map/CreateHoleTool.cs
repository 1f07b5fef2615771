/*
 * Runs an interactive hole-drawing session on the map using the hole tool and distance helper that
 * belong to the engine's tool manager. Start links the distance helper to the hole tool and the
 * attraction tool, makes hole updates reset the distance helper, activates both tools and puts the
 * map in tool mode. Stop undoes those steps in roughly reverse order and drops the references.
 * IsActive, CanCancel and CanValidate all read the held hole tool, so they return false until
 * Start has run. The static CanStart decides whether a session may begin from the current
 * selection.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Tools;
using Lanlavik.IC.Core.Tools.Creation;
using Lanlavik.IC.Core.Tools.DistanceHelper;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>
    /// Tool to create a hole in an area
    /// </summary>
    public class CreateHoleTool : ToolBase
    {
        private readonly UIMapForm.IMapModule _hostModule;
        /// <summary>
        /// Holds the link from hole updates to the distance helper's reset command, created in
        /// Start so that Stop can dispose it.
        /// </summary>
        private MapCommandLauncher _distanceHelperResetBinding;

        /// <summary>
        /// Hole tool used
        /// </summary>
        public ToolHole Hole { get; private set; }

        /// <summary>
        /// Distance helper tool used
        /// </summary>
        public ToolDistanceHelper DistanceHelper { get; private set; }

        /// <summary>
        /// Is the tool active
        /// </summary>
        public bool IsActive
        {
            get { return Hole != null; }
        }

        /// <summary>
        /// Initialize tool
        /// </summary>
        public CreateHoleTool(UIMapForm.IMapModule hostModule)
        {
            _hostModule = hostModule;
        }

        /// <summary>
        /// Start tool
        /// </summary>
        public override void Start()
        {
            ToolManager toolManager = _hostModule.PVMapEngine.ToolManager;
            Hole = toolManager.Hole;
            // Setting these to Keys.None leaves the hole tool with no keys of its own for cancel,
            // cancel-all or validate.
            Hole.CancelKey = Keys.None;
            Hole.CancelAllKey = Keys.None;
            Hole.ValidateKey = Keys.None;
            DistanceHelper = toolManager.DistanceHelper;
            ToolAttraction attraction = toolManager.Attraction;
            // Start adds both sources on every call and Stop clears the list, so sources do not
            // build up over repeated sessions.
            DistanceHelper.SetupCommand.Sources.Add(
                new SetupCommandSourceHole { Hole = Hole }
            );
            DistanceHelper.SetupCommand.Sources.Add(
                new SetupCommandSourceAttraction { Attraction = attraction }
            );
            _distanceHelperResetBinding = new MapCommandLauncher(
                MapTriggerBuilder.HoleUpdated(Hole),
                DistanceHelper.ResetCommand
            );

            (Hole as Tool).Active = true;
            (DistanceHelper as Tool).Active = true;
            OnPropertyChanged("Hole");
            OnPropertyChanged("DistanceHelper");

            _hostModule.MainModule.MapMode = Lanlavik.PV.Common.Map.MapMode.Tool;
        }

        /// <summary>
        /// Stop tool
        /// </summary>
        public override void Stop()
        {
            // Stop requires a prior Start: without one, Hole, DistanceHelper and the binding are
            // null and the calls below throw NullReferenceException.
            _hostModule.MainModule.MapMode = Lanlavik.PV.Common.Map.MapMode.Standard;
            (Hole as Tool).Active = false;
            (DistanceHelper as Tool).Active = false;
            DistanceHelper.SetupCommand.Sources.Clear();
            _distanceHelperResetBinding.Dispose();
            _distanceHelperResetBinding = null;
            Hole = null;
            DistanceHelper = null;
            OnPropertyChanged("Hole");
            OnPropertyChanged("DistanceHelper");
        }

        /// <summary>
        /// Can cancel last action ?
        /// </summary>
        public override bool CanCancel()
        {
            // Undo is offered only during a session and only after at least one point has been
            // placed.
            return IsActive && Hole.PointCount > 0;
        }

        /// <summary>
        /// Cancel last action
        /// </summary>
        public override void Cancel()
        {
            // Hole is null outside a session, so this needs an active tool; CanCancel is the
            // guarded check.
            Hole.Cancel();
        }

        /// <summary>
        /// Cancel all actions
        /// </summary>
        public override void CancelAll()
        {
            Hole.CancelAll();
        }

        /// <summary>
        /// Can validate the hole creation ?
        /// </summary>
        public override bool CanValidate()
        {
            return IsActive && Hole.IsValid;
        }

        /// <summary>
        /// Can start the tool?
        /// </summary>
        [ExcludeFromCodeCoverage]
        public static bool CanStart(PVMapEngine engine)
        {
            SelectionRef selectionRef = engine.Engine.Content.Selection;
            // Exactly one item must be selected; both an empty selection and a multiple selection
            // return false.
            if (selectionRef.Count != 1)
                return false;

            // That single item must have Polygon geometry, for example a selected line is refused.
            if (!(selectionRef.First().Geometry is Polygon))
                return false;
            return true;
        }
    }
}
