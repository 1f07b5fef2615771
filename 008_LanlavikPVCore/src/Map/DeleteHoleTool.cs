using System.Linq;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Tools.Modification;
using Lanlavik.PV.Core.Map.UIMapForm;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>
    /// Current settings of the delete hole tool.
    /// </summary>
    public class DeleteHoleTool : ToolBase
    {
        private readonly IMapModule _hostModule;
        
        #region Properties

        /// <summary>
        /// Gets the deleting hole tool. When the tool is not active, the value is null.
        /// </summary>
        /// <remarks>The property is notified. For the moment, it is recreated each time we enter in the mode.</remarks>
        public ToolDeleteHole Tool { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is active.
        /// </summary>
        /// <value><c>true</c> if it is active; otherwise, <c>false</c>.</value>
        public bool IsActive
        {
            get { return Tool != null; }
        }

        #endregion Properties

        #region Constructor

        public DeleteHoleTool(IMapModule hostModule)
        {
            _hostModule = hostModule;
        }

        #endregion Constructor

        #region Methods

        public override void Start()
        {
            var ts = _hostModule.PVMapEngine.ToolManager;
            Tool = ts.DeleteHole;
            // Zero clears the tool's own cancel, cancel-all and validate keys, so those actions
            // come only through this wrapper's overrides.
            Tool.CancelKey = 0;
            Tool.CancelAllKey = 0;
            Tool.ValidateKey = 0;
            Tool.Active = true;
            OnPropertyChanged("Tool");
            // The map switches to creation mode only once the tool is active; Stop switches it
            // back to normal before deactivating.
            _hostModule.MainModule.MapMode = Common.Map.MapMode.Creation;
        }

        public override void Stop()
        {
            _hostModule.MainModule.MapMode = Common.Map.MapMode.Normal;
            Tool.Active = false;
            // Clearing the reference makes IsActive false, so the Can* checks stay false until the
            // next Start.
            Tool = null;
            OnPropertyChanged("Tool");
        }

        public override bool CanCancel()
        {
            return IsActive && Tool.IsModified;
        }

        public override void Cancel()
        {
            Tool.Cancel();
        }

        public override void CancelAll()
        {
            Tool.CancelAll();
        }

        public override bool CanValidate()
        {
            return IsActive && Tool.IsModified;
        }

        /// <summary>
        /// Start needs exactly one selected object whose geometry is a polygon, or a subclass of
        /// one, with at least one hole; an empty selection or several objects return false.
        /// </summary>
        public static bool CanStart(PVMapEngine engine)
        {
            var selection = engine.Engine.Content.Selection;

            //Only 1 selected object
            if (selection.Count != 1)
            {
                return false;
            }

            //Only polygons and subclasses
            var polygon = selection.First().Geometry as Polygon;
            if (polygon == null)
            {
                return false;
            }

            //Have holes
            if (polygon.Holes.Count == 0)
            {
                return false;
            }

            return true;
        }

        #endregion Methods
    }
}
