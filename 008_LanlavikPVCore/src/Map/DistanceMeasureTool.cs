using System.ComponentModel;
using System.Linq;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Tools.Measure;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Windows.Input;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>
    /// Current settings of the distance measure tool.
    /// </summary>
    public class DistanceMeasureTool : ToolBase
    {
        #region Fields

        private readonly IMapModule _hostModule;
        private ToolMeasure _tool;
        private double _length;
        private bool _uniquePolygonSelected;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets the measure tool.
        /// </summary>
        public ToolMeasure Tool
        {
            get { return _tool; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is active.
        /// </summary>
        /// <value><c>true</c> if it is active; otherwise, <c>false</c>.</value>
        public bool IsActive
        {
            get { return _tool != null; }
        }

        /// <summary>
        /// Gets the total length of all selected objects.
        /// </summary>
        public double Length
        {
            get { return _length; }
            private set
            {
                // The change event is raised only when the value really differs.
                if (_length == value)
                {
                    return;
                }
                _length = value;
                OnPropertyChanged("Length");
            }
        }

        /// <summary>
        /// Gets a value indicating whether only one polygon has been selected during the measure.
        /// </summary>
        public bool UniquePolygonSelected
        {
            get { return _uniquePolygonSelected; }
            private set
            {
                if (_uniquePolygonSelected == value)
                {
                    return;
                }
                _uniquePolygonSelected = value;
                OnPropertyChanged("UniquePolygonSelected");
            }
        }

        #endregion Properties

        #region Commands

        /// <summary>
        /// Gets the reset command.
        /// </summary>
        public DelegateCommand ResetCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Reset is available only while a measure is in progress and can be cancelled.
        /// </summary>
        private bool ResetCommand_CanExecute(object parameter)
        {
            return IsActive && _tool.IsCancelPossible;
        }

        private void ResetCommand_Execute(object parameter)
        {
            Reset();
        }

        #endregion Commands

        #region Constructor

        public DistanceMeasureTool(IMapModule hostModule)
        {
            _hostModule = hostModule;
            ResetCommand = new DelegateCommand(ResetCommand_Execute, ResetCommand_CanExecute);
        }

        #endregion Constructor

        #region Methods

        public override void Start()
        {
            var ts = _hostModule.ToolManager;
            // Selection is turned off while measuring so that map clicks feed the measure, and
            // Stop turns it back on.
            ts.Select.Active = false;
            //Compute total length of objects selected
            var sel = _hostModule.MapEngine.Content.Selection;
            // This is true only for a single selected object whose parts are all polygons; an
            // empty selection gives false.
            UniquePolygonSelected = sel.Count == 1 && sel.First().Geometry.AsCollectionables().All(item => item is Polygon);
            // This sum is taken once at start and is not updated during the measure; with no
            // selection it is 0.
            Length = _hostModule.MapEngine.Content.Selection.Sum(item => item.Geometry.Length());

            _tool = ts.Measure;
            _tool.Active = true;
            _tool.SetLabelTextAreaGetter(area => UIMapHelper.FormatSurface(area, _hostModule));
            _tool.SetLabelTextLengthGetter(length => UIMapHelper.FormatLength(length, _hostModule));
            // The handler keeps ResetCommand in step with IsCancelPossible; Stop detaches it
            // before dropping the tool.
            _tool.PropertyChanged += Tool_PropertyChanged;
            _hostModule.MainModule.MapMode = Common.Map.MapMode.Creation;
            // Force the display of labels here, because measure tool use Primary Selection style target for the label id style. Which is very generic
            // and can have display it's values to zero, In this case no label will be displayed on map.
            _hostModule.PVMapEngine.UpdateLabelVisibilitySettings(DisplayLabelKind.Value, false, LabelGeometriesKind.Nothing);
            OnPropertyChanged("IsActive");
            OnPropertyChanged("Tool");
            // The command state is refreshed because IsActive has just changed.
            ResetCommand.Refresh();
        }

        public override void Stop()
        {
            _tool.Active = false;
            _tool.SetLabelTextAreaGetter(null);
            _tool.SetLabelTextLengthGetter(null);
            _tool.PropertyChanged -= Tool_PropertyChanged;
            _tool = null;
            _hostModule.ToolManager.Select.Active = true;
            _hostModule.MainModule.MapMode = Common.Map.MapMode.Normal;
            // Back to the user settings for display values.
            _hostModule.PVMapEngine.UpdateLabelVisibilitySettings(MapSettings.MapUserSettings.LabelKind, MapSettings.MapUserSettings.IsLabelVisible != 0, MapSettings.MapUserSettings.LabelGeometriesVisibility);
            OnPropertyChanged("IsActive");
            OnPropertyChanged("Tool");
            ResetCommand.Refresh();
        }

        public override bool CanCancel()
        {
            return IsActive && _tool.IsCancelPossible;
        }

        public override void Cancel()
        {
            _tool.Cancel();
        }

        public override void CancelAll()
        {
            _tool.CancelAll();
        }

        public override bool CanValidate()
        {
            // A measure never produces an object, so there is never anything to validate.
            return false;
        }

        private static MapSettings MapSettings
        {
            // The settings are read fresh on every access.
            get { return SettingsManager.GetSettings<MapSettings>(); }
        }

        /// <summary>
        /// Reset the current measure.
        /// </summary>
        private void Reset()
        {
            _tool.CancelAll();
        }

        private void Tool_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsCancelPossible")
            {
                ResetCommand.Refresh();
            }
        }

        #endregion Methods
    }
}
