/*
 * Runs an interactive line-drawing session using the line tool and distance helper taken from the
 * engine's tool manager. Start configures the line tool, attaches it and the attraction tool as
 * distance helper sources, makes line updates reset the distance helper, activates both tools and
 * switches the map to tool mode. Stop reverses these steps and clears the references, after which
 * IsActive is false. The cancel and validate checks read the held line tool.
 */
using System.Drawing;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Tools;
using Lanlavik.IC.Core.Tools.Creation;
using Lanlavik.IC.Core.Tools.DistanceHelper;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>
    /// Tool to create a line
    /// </summary>
    public class CreateLineTool : ToolBase
    {
        private readonly UIMapForm.IMapModule _hostModule;
        /// <summary>
        /// Created in Start and disposed in Stop, this keeps line updates triggering the distance
        /// helper's reset.
        /// </summary>
        private MapCommandLauncher _distanceHelperResetBinding;

        /// <summary>
        /// Line tool used
        /// </summary>
        public ToolLine Line { get; private set; }

        /// <summary>
        /// Distance helper tool used
        /// </summary>
        public ToolDistanceHelper DistanceHelper { get; private set; }

        /// <summary>
        /// Is tool active ?
        /// </summary>
        public bool IsActive
        {
            get { return Line != null; }
        }

        /// <summary>
        /// Initialize tool
        /// </summary>
        public CreateLineTool(UIMapForm.IMapModule hostModule)
        {
            _hostModule = hostModule;
        }

        /// <summary>
        /// Start tool
        /// </summary>
        public override void Start()
        {
            ToolManager toolManager = _hostModule.PVMapEngine.ToolManager;
            Line = toolManager.Line;
            // Sets the line tool's cancel, cancel-all and validate keys to Keys.None.
            Line.CancelKey = Keys.None;
            Line.CancelAllKey = Keys.None;
            Line.ValidateKey = Keys.None;
            // Unlike the other creation tools here, the line is allowed to cross itself and is
            // shown in orange when valid.
            Line.AllowSelfIntersects = true;
            Line.ValidColor = Color.Orange;
            DistanceHelper = toolManager.DistanceHelper;
            ToolAttraction attraction = toolManager.Attraction;
            // Stop clears these sources, so a later Start begins again with just the two added
            // here.
            DistanceHelper.SetupCommand.Sources.Add(new SetupCommandSourceLine { Line = Line });
            DistanceHelper.SetupCommand.Sources.Add(
                new SetupCommandSourceAttraction { Attraction = attraction }
            );
            _distanceHelperResetBinding = new MapCommandLauncher(
                MapTriggerBuilder.LineUpdated(Line),
                DistanceHelper.ResetCommand
            );

            (Line as Tool).Active = true;
            (DistanceHelper as Tool).Active = true;
            OnPropertyChanged("Line");
            OnPropertyChanged("DistanceHelper");

            _hostModule.MainModule.MapMode = Lanlavik.PV.Common.Map.MapMode.Tool;
        }

        /// <summary>
        /// Stop tool
        /// </summary>
        public override void Stop()
        {
            // Stop needs a prior Start: Line, DistanceHelper and the binding are null otherwise
            // and these calls throw NullReferenceException.
            _hostModule.MainModule.MapMode = Lanlavik.PV.Common.Map.MapMode.Standard;
            (Line as Tool).Active = false;
            (DistanceHelper as Tool).Active = false;
            DistanceHelper.SetupCommand.Sources.Clear();
            _distanceHelperResetBinding.Dispose();
            _distanceHelperResetBinding = null;
            Line = null;
            DistanceHelper = null;
            OnPropertyChanged("Line");
            OnPropertyChanged("DistanceHelper");
        }

        /// <summary>
        /// Can cancel last action ?
        /// </summary>
        public override bool CanCancel()
        {
            // The line tool's own IsCancelPossible flag decides, unlike the hole tool's point
            // count check.
            return IsActive && Line.IsCancelPossible;
        }

        /// <summary>
        /// Cancel last action
        /// </summary>
        public override void Cancel()
        {
            // Line is null outside a session, so call this only while IsActive is true, as
            // CanCancel checks.
            Line.Cancel();
        }

        /// <summary>
        /// Cancel all actions
        /// </summary>
        public override void CancelAll()
        {
            Line.CancelAll();
        }

        /// <summary>
        /// Can validate the line ?
        /// </summary>
        public override bool CanValidate()
        {
            return IsActive && Line.IsValid;
        }
    }
}
