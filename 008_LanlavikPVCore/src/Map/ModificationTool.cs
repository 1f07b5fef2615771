/*
 * Wraps a ToolModification so the selected map geometries can be edited in creation mode, and adds
 * a command that simplifies them. Start creates a new ToolModification, registers it with the tool
 * manager, points the shared distance helper at it and at the attraction tool, adds live surface
 * labels to some subtools, then sets the availability flags. Stop undoes this setup and disposes
 * the tool, and Dispose calls Stop if the tool is still active. While active, the tool's
 * PropertyChanged events update HaveModificationDistance and clear HaveSimplifiedVertices.
 * GeometryUpdated events from labelled subtools redraw their surface label. Simplify counts
 * vertices before and after simplifying and publishes the difference.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Geometries.Operations;
using Lanlavik.IC.Core.Tools;
using Lanlavik.IC.Core.Tools.Modification;
using Lanlavik.IC.Core.Tools.DistanceHelper;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Core.Map.UIMapForm;
using ToolAttraction = Lanlavik.IC.Core.Tools.ToolAttraction;
using ToolDistanceHelper = Lanlavik.IC.Core.Tools.ToolDistanceHelper;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>
    /// Command to simplify geometries
    /// </summary>
    public class ModificationSimplifyCommand : ICommand
    {
        /// <summary>
        /// The modification tool whose Simplify runs when the command executes; it is set once in
        /// the constructor.
        /// </summary>
        readonly ModificationTool _owner;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="owner"></param>
        public ModificationSimplifyCommand(ModificationTool owner)
        {
            _owner = owner;

            OnCanExecuteChanged();
        }

        /// <summary>
        /// Event raised when command can be executed state is changed
        /// </summary>
        public event EventHandler CanExecuteChanged;

        private void OnCanExecuteChanged()
        {
            // The null check avoids a NullReferenceException when nothing has subscribed to
            // CanExecuteChanged.
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Implementing can execute
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public bool CanExecute(object parameter)
        {
            // No state is checked, so the command reports itself executable whether or not the
            // owning tool is active.
            return true;
        }

        /// <summary>
        /// Implementing execute
        /// </summary>
        /// <param name="parameter"></param>
        public void Execute(object parameter)
        {
            _owner.Simplify();
        }
    }

    /// <summary>
    /// Current settings of the modification tool.
    /// </summary>
    public class ModificationTool : ToolBase
    {
        #region Fields

        private readonly IMapModule _hostModule;
        /// <summary>
        /// Resets the distance helper each time the modification tool reports an update; it is
        /// created in Start and disposed and cleared in Stop.
        /// </summary>
        private MapCommandLauncher _distanceHelperResetBinding;
        private bool _havePolygons;
        private bool _haveLines;
        private bool _haveModificationDistance;
        private bool _haveSimplifiableGeometries;
        /// <summary>
        /// Set to true by Simplify and cleared when the modification distance, modifying count or
        /// hole area changes.
        /// </summary>
        private bool _haveSimplifiedVertices;
        /// <summary>
        /// The number of vertices removed by the last Simplify, clamped so it is never negative.
        /// </summary>
        private int _simplifiedVerticesCount;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets the modification tool. When the tool is not active, the value is null.
        /// </summary>
        /// <remarks>The property is notified. For the moment, it is recreated each time we enter in the mode.</remarks>
        public ToolModification Tool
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
            get { return Tool != null; }
        }

        /// <summary>
        /// Gets a value indicating whether there are selected polygons. Always false when tool is inactive.
        /// </summary>
        /// <value><c>true</c> if there are selected polygons; otherwise, <c>false</c>.</value>
        public bool HavePolygons
        {
            get { return _havePolygons; }
            private set
            {
                // Every flag setter uses this guard, so PropertyChanged fires only when the value
                // really changes.
                if (_havePolygons == value)
                {
                    return;
                }
                _havePolygons = value;
                OnPropertyChanged("HavePolygons");
            }
        }

        /// <summary>
        /// Gets a value indicating whether there are selected lines. Always false when tool is inactive.
        /// </summary>
        /// <value><c>true</c> if there are selected lines; otherwise, <c>false</c>.</value>
        public bool HaveLines
        {
            get { return _haveLines; }
            private set
            {
                if (_haveLines == value)
                {
                    return;
                }
                _haveLines = value;
                OnPropertyChanged("HaveLines");
            }
        }

        /// <summary>
        /// Gets a value indicating whether there is a modification distance not equal to zero. Always false when tool is inactive.
        /// </summary>
        /// <value><c>true</c> if there is a modification distance; otherwise, <c>false</c>.</value>
        public bool HaveModificationDistance
        {
            get { return _haveModificationDistance; }
            private set
            {
                if (_haveModificationDistance == value)
                {
                    return;
                }
                _haveModificationDistance = value;
                OnPropertyChanged("HaveModificationDistance");
            }
        }

        #region Update evals status

        private void EvalHaveModificationDistance()
        {
            // A ModificationDistance of -1 counts as no distance. For example, a distance of 2.5
            // with IsModifyingCount 1 gives true, while -1, a count of 0, or a null Tool gives
            // false.
            HaveModificationDistance = (Tool != null) && (Tool.ModificationDistance != -1) && (Tool.IsModifyingCount != 0);
        }

        #endregion Update evals status

        /// <summary>
        /// Gets a value indicating whether there are simplifiable geometry. Always false when tool is inactive.
        /// </summary>
        /// <value><c>true</c> if there are selected geometry; otherwise, <c>false</c>.</value>
        public bool HaveSimplifiableGeometries
        {
            get { return _haveSimplifiableGeometries; }
            private set
            {
                if (_haveSimplifiableGeometries == value)
                {
                    return;
                }
                _haveSimplifiableGeometries = value;
                OnPropertyChanged("HaveSimplifiableGeometries");
            }
        }

        /// <summary>
        /// Gets a value indicating whether we have just simplified vertices.
        /// </summary>
        /// <value><c>true</c> if simplification has been done; otherwise, <c>false</c>.</value>
        public bool HaveSimplifiedVertices
        {
            get { return _haveSimplifiedVertices; }
            private set
            {
                if (_haveSimplifiedVertices == value)
                {
                    return;
                }
                _haveSimplifiedVertices = value;
                OnPropertyChanged("HaveSimplifiedVertices");
            }
        }
        
        /// <summary>
        /// Value returned by simplification tool.
        /// </summary>
        public int SimplifiedVerticesCount
        {
            get { return _simplifiedVerticesCount; }
            private set
            {
                if (_simplifiedVerticesCount == value)
                {
                    return;
                }
                _simplifiedVerticesCount = value;
                OnPropertyChanged("SimplifiedVerticesCount");
            }
        }

        #endregion Properties

        #region Commands

        /// <summary>
        /// Gets the command to simplify geometries  Note: It is a concrete ICommand type for Designer only.
        /// </summary>
        public ModificationSimplifyCommand SimplifyCommand
        {
            get;
            private set;
        }

        #endregion Commands

        #region Constructor

        public ModificationTool(IMapModule hostModule)
        {
            _hostModule = hostModule;

            // The command keeps a reference back to this tool and calls its Simplify.
            SimplifyCommand = new ModificationSimplifyCommand(this);
        }

        #endregion Constructor

        #region Methods

        protected override void Dispose(bool disposing)
        {
            // Stop dereferences Tool, so it runs only while active; this detaches handlers,
            // disposes the binding and unregisters the tool if the object is disposed mid-session.
            if (IsActive)
            {
                Stop();
            }
            base.Dispose(disposing);
        }

        public override void Start()
        {
            // Each Start builds a fresh ToolModification that Stop disposes, so Tool is null
            // between sessions and IsActive follows from that.
            Tool = new ToolModification(_hostModule.ToolManager)
                         {
                             CancelKey = 0,
                             CancelAllKey = 0,
                             ValidateKey = 0
                         };
            var distanceHelper = _hostModule.ToolManager.DistanceHelper;
            var attraction = _hostModule.ToolManager.Attraction;
            // The modification source is added before the attraction source. Stop clears the whole
            // Sources list rather than removing these two entries.
            distanceHelper.SetupCommand.Sources.Add(new SetupCommandSourceModification {Modification = Tool});
            distanceHelper.SetupCommand.Sources.Add(new SetupCommandSourceAttraction {Attraction = attraction});
            _distanceHelperResetBinding = new MapCommandLauncher(MapTriggerBuilder.ModificationUpdated(Tool), distanceHelper.ResetCommand);

            // The tool is registered with the manager before it is activated; Stop removes it
            // again before disposing it.
            _hostModule.ToolManager.Add(Tool);
            Tool.PropertyChanged += Tool_PropertyChanged;
            Tool.Active = true;
            distanceHelper.Active = true;

            var activeSheet = _hostModule.MapEngine.Content.Map.ActiveSheet;
            // Polygon subtools always get a surface label. Circle, square and parallelogram
            // subtools get one only when the host is the secondary object input module, and in
            // that case parallelograms also have AngleABCFixed set.
            foreach (ToolModificationGeometry toolModificationGeometry in Tool.Tools)
            {
                if (toolModificationGeometry is ToolModificationPolygon)
                {
                    SetLabel(activeSheet, toolModificationGeometry);
                }
                else if (_hostModule is Secondary.InputSecondaryObjectModule)
                {
                    if (toolModificationGeometry is ToolModificationCircle || toolModificationGeometry is ToolModificationSquare || toolModificationGeometry is ToolModificationParallelogram)
                    {
                        SetLabel(activeSheet, toolModificationGeometry);
                        if (toolModificationGeometry is ToolModificationParallelogram)
                        {
                            ((ToolModificationParallelogram)toolModificationGeometry).AngleABCFixed = true;
                        }
                    }
                }
            }

            _hostModule.MainModule.MapMode = Common.Map.MapMode.Creation;
            // For example, 2 polygons and 0 lines give HavePolygons true, HaveLines false and
            // HaveSimplifiableGeometries true.
            HavePolygons = (Tool.PolygonCount > 0);
            HaveLines = (Tool.LineCount > 0);
            HaveSimplifiableGeometries = (Tool.PolygonCount + Tool.LineCount != 0);
            EvalHaveModificationDistance();
        }

        private void SetLabel(SheetRef activeSheet, ToolModificationGeometry subtool)
        {
            // The label style comes from the subtool's geometry in the active sheet, looked up by
            // GeometryId.
            GeometryRef geometry = activeSheet.Get(subtool.GeometryId);
            subtool.LabelStyleId = geometry.IdLabelStyle;
            subtool.Label = new Label();
            // The text is filled in at once, so the label shows the current area before any
            // geometry update arrives.
            UpdateSurfaceLabel(subtool);
            subtool.LabelVisible = true;
            // Stop must detach this handler; it uses the same type test as Start to find the
            // subtools that were subscribed.
            subtool.GeometryUpdated += Subtool_GeometryUpdated;
        }

        public override void Stop()
        {
            var distanceHelper = _hostModule.ToolManager.DistanceHelper;
            Tool.PropertyChanged -= Tool_PropertyChanged;
            foreach (ToolModificationGeometry toolModificationGeometry in Tool.Tools)
            {
                // This condition must match the labelling choice in Start so that every
                // GeometryUpdated subscription is removed.
                if (toolModificationGeometry is ToolModificationPolygon || (_hostModule is Secondary.InputSecondaryObjectModule && (toolModificationGeometry is ToolModificationCircle || toolModificationGeometry is ToolModificationSquare || toolModificationGeometry is ToolModificationParallelogram)))
                {
                    toolModificationGeometry.GeometryUpdated -= Subtool_GeometryUpdated;
                }
            }
            Tool.Active = false;
            distanceHelper.Active = false;
            // HavePolygons and HaveLines are cleared while Tool is still set; the simplification
            // flags are left as they are.
            HavePolygons = false;
            HaveLines = false;
            EvalHaveModificationDistance();
            distanceHelper.SetupCommand.Sources.Clear();
            _distanceHelperResetBinding.Dispose();
            _distanceHelperResetBinding = null;
            // The tool is unregistered from the manager before it is disposed.
            _hostModule.ToolManager.Remove(Tool);
            Tool.Dispose();
            Tool = null;
            // With Tool now null, this evaluation yields false, so HaveModificationDistance is
            // false while the tool is inactive.
            EvalHaveModificationDistance();
            _hostModule.MainModule.MapMode = Common.Map.MapMode.Normal;
        }

        public IEnumerable<Guid> GetModifiedMapObjectIds()
        {
            // The query is deferred, so each subtool's IsModified is read when the result is
            // enumerated, not when this method returns.
            return Tool.Tools.Where(item => item.IsModified).Select(item => item.GeometryId);
        }

        public override bool CanValidate()
        {
            // Validation needs the edited geometry to be both valid and actually modified.
            return IsActive && Tool.IsValid && Tool.IsModified;
        }

        public void Validate()
        {
            Tool.Validate();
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

        public void Simplify()
        {
            // Clearing the flag first means a second Simplify still raises change notifications
            // (true to false to true), so bound views refresh.
            HaveSimplifiedVertices = false;
            int verticesCountBefore = GetVerticesCount();
            Tool.Simplify(0.05);
            int verticesCountAfter = GetVerticesCount();
            // For example, 120 vertices before and 95 after gives 25; if the count rose, the
            // result would be clamped to 0.
            SimplifiedVerticesCount = Math.Max(verticesCountBefore - verticesCountAfter, 0);
            HaveSimplifiedVertices = true;
        }

        private int GetVerticesCount()
        {
            // Counts vertices across the current geometry of every subtool, including subtools
            // without labels.
            return VerticesCounter.Run(Tool.Tools.Select(item => (GeometryBase)item.GetCurrentRef()));
        }

        #region Events binding

        private void Tool_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ModificationDistance":
                case "IsModifyingCount":
                    EvalHaveModificationDistance();
                    // Any change in the distance or the modifying count makes the last
                    // simplification report out of date.
                    HaveSimplifiedVertices = false;
                    break;
                case "HoleArea":
                    HaveSimplifiedVertices = false;
                    break;
            }
        }

        private void Subtool_GeometryUpdated(object sender, EventArgs e)
        {
            // The sender is cast to a subtool because only subtools subscribed in SetLabel raise
            // this handler.
            UpdateSurfaceLabel((ToolModificationGeometry) sender);
        }

        private void UpdateSurfaceLabel(ToolModificationGeometry subtool)
        {
            // The area of the subtool's current geometry is formatted according to the host
            // module's surface settings.
            subtool.Label.Text = UIMapHelper.FormatSurface(subtool.GetCurrentRef().Area(), _hostModule);
        }

        #endregion Events binding

        #endregion Methods
    }
}
