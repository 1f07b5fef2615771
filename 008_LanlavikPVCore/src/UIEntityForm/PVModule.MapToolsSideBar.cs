/*
 * Provides the map tools sidebar part of the list module: a title that names whichever drawing,
 * cutting, measuring or localizing tool is active, commands that hand map tool actions to a
 * module, map-mode setup, and business filter state. Merge and cut commands send the action to
 * CurrentModule while the view is in map mode and to this module otherwise; the hole, distance and
 * coordinate commands always use CurrentModule. The sidebar title is also computed by
 * CurrentModule, not by this instance. The constructor makes the module its own current module and
 * subscribes to the manager's command, refresh and format-state events. The map-mode filter module
 * is built and loaded lazily on first access.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Contracts;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Map.SIE;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Weather;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Core.Fertilizing.FertiPlotBusinessFilter;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Sheet;
using Lanlavik.PV.Core.Map.SIE.InputSIE;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Map.Znt.Filter;
using Lanlavik.PV.Core.Parcels.CadastralPlot.CadastralPlotBusinessFilter;
using Lanlavik.PV.Core.Parcels.Plot.PlotBusinessFilter;
using Lanlavik.PV.Core.UI;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.PV.Core;
using Lanlavik.PV.Core.Map.SideBar;
using Lanlavik.Data.Internal;
using Lanlavik.PV.APISoapAdapter;
using Lanlavik.PV.Core.Sync;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Map.Znt;
using Lanlavik.PV.Core.Map.Znt;
using Lanlavik.PV.Core.Map.Spreading.Filter;
using Lanlavik.PV.Core.Map.Znt.Filter;
using Lanlavik.PV.Core.Map.SIE.InputSIE;
using Lanlavik.ComponentModel;
using Lanlavik.Windows;
using Lanlavik.PV.Common.Map.SIE;
using Lanlavik.PV.Common.Resources;
using Lanlavik.IC.Core;
using SidebarControlFormatState = Lanlavik.Data.FormatState.SidebarControlFormatState;
using Lanlavik.PV.Core;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Common.Map.Representation;
using System.Runtime.InteropServices;
using Lanlavik.IC.Core.Tools;
using Lanlavik.PV.Core.Map.SideBar.Localize;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Windows.Rights;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.UIEntityForm
{
    public abstract partial class PVModule<TEntity, TEntityView> : UIListModule<TEntity, TEntityView>, IPVModule, IMapModule, IDistanceProvider, ISurfaceProvider, IBusinessModule where TEntity : class where TEntityView : Lanlavik.Windows.Data.Internal.ViewBase<TEntity>
    {
        #region Properties


        public bool SaveFormatState { get; set; } = true;
        private bool _isSlaveExpanded = true;
        private MapMode _mapMode = MapMode.Library;

        /// <summary>
        /// Map object views indexed by their Guid, so each id maps to at most one view.
        /// </summary>
        readonly Dictionary<Guid, IMapObjectView> _dicMapObjectView = new Dictionary<Guid, IMapObjectView>();

        readonly Map.Representation.Legends _legends = new Map.Representation.Legends();

        /// <summary>
        /// Localization starts in the Stop step until a localize action moves it on.
        /// </summary>
        private LocalizeStep _localizeStep = LocalizeStep.Stop;

        /// <summary>
        /// Declared as dependent on MapMode. The text comes from CurrentModule's override and is
        /// upper-cased with the invariant culture, so the result does not depend on the user's
        /// locale.
        /// </summary>
        [DependOn("MapMode")]
        public string TitleMapToolsSideBar => CurrentModule.ComputeTitleMapToolsSideBar().ToUpper(CultureInfo.InvariantCulture);

        /// <summary>
        /// Checks are made in a fixed order and the first match wins: active tool type first, then
        /// the measure tool, then localization, then text mode, with the generic map tools title as
        /// the fallback. For example, with a ModificationTool active the result is UpdateLandmark
        /// even while localization is active. Override to supply a module-specific title.
        /// </summary>
        public virtual string ComputeTitleMapToolsSideBar()
        {
            // For polygon drawing the title depends on the kind of the active sheet and, for
            // plots, islets and cadastral plots, on whether the current map object view is a
            // trace. Example: Plot sheet with no current view gives DrawParcel; with a view whose
            // IsTrace is true it gives DrawParcelTrace.
            if (PVMapEngine.ActiveTool is CreatePolygonTool)
            {
                IMapObjectView currentMapObjectView = CurrentModule.GetCurrentMapObjectView();

                switch (LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind)
                {
                    // Sheet kinds with no case of their own get the generic polygon title; the
                    // position of default in the switch does not change which case is chosen.
                    default:
                        return ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.DrawPolygon");
                    case SheetBusinessKindKind.Plot:
                        if (currentMapObjectView != null && currentMapObjectView.IsTrace)
                        {
                            return ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.DrawParcelTrace");
                        }
                        else
                        {
                            return ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.DrawParcel");
                        }
                    case SheetBusinessKindKind.Islet:
                    // Islet and ALRARIX islet sheets share the same titles.
                    case SheetBusinessKindKind.ALRARIXIslet:

                        if (currentMapObjectView != null && currentMapObjectView.IsTrace)
                        {
                            return ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.DrawIsletTrace");
                        }
                        else
                        {
                            return ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.DrawIslet");
                        }

                    case SheetBusinessKindKind.CadastralPlot:

                        if (currentMapObjectView != null && currentMapObjectView.IsTrace)
                        {
                            return ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.DrawCadastralPlotTrace");
                        }
                        else
                        {
                            return ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.DrawCadastralPlot");
                        }

                    case SheetBusinessKindKind.SpreadingUnit:
                        return ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.DrawSpreadingUnit");
                }
            }

            if (PVMapEngine.ActiveTool is CreatePointTool)
            {
                // Only soil sample sheets get their own point title; every other sheet kind uses
                // the generic point title.
                if (LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.SampleSoilPoint)
                {
                    return ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.DrawSoilAnalysis");
                }
                else
                {
                    return ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.DrawPoint");
                }
            }

            if (PVMapEngine.ActiveTool is CreateLineTool)
            {
                return ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.DrawLine");
            }

            if (PVMapEngine.ActiveTool is ModificationTool)
            {
                return ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.UpdateLandmark");
            }

            if (PVMapEngine.ActiveTool is CutLineTool)
            {
                return ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.CutLine");
            }

            if (PVMapEngine.ActiveTool is CutBandTool)
            {
                // The cast holds because of the type test above. WholeOutline picks the outline
                // title instead of the band title.
                if (((CutBandTool)PVMapEngine.ActiveTool).WholeOutline)
                {
                    return ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.CutOutline");
                }
                else
                {
                    return ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.CutBand");
                }
            }

            if (PVMapEngine.ActiveTool is CreateHoleTool)
            {
                return ApplicationResources.Instance.GetString("Core.Map.SideBar.SideBar.CreateHole");
            }

            if (PVMapEngine.ActiveTool is DeleteHoleTool)
            {
                return ApplicationResources.Instance.GetString("Core.Map.SideBar.SideBar.DeleteHole");
            }

            // The measure tool is read from ToolManager rather than from ActiveTool, so any of the
            // tool types tested above takes precedence over it.
            if (ToolManager.Measure.Active)
            {
                return ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.DistanceMeasure");
            }

            if (PVMapEngine.ActiveTool is ViewCoordinateTool)
            {
                return ApplicationResources.Instance.GetString("Core.Map.SideBar.SideBar.ShowCoordinates");
            }

            if (PVMapEngine.ActiveTool is MoveTool)
            {
                return ApplicationResources.Instance.GetString("Core.Map.SideBar.SideBar.Move");
            }

            // Tested only after all tool checks, so an active drawing or editing tool wins over
            // localization.
            if (_toolLocalizeActive)
            {
                return ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.LocalizeObject");
            }

            // Trace management title is used only when no tool and no localization is active.
            if (MapMode == MapMode.Text)
            {
                return ApplicationResources.Instance.GetString("Core.Map.SideBar.SideBar.ManageTrace");
            }

            return ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.ToolCarto");
        }

        public bool CompassVisible
        {
            get => _compassVisible;
            set
            {
                // Assigning the current value returns early, so no change notification is raised.
                if (_compassVisible == value)
                    return;

                _compassVisible = value;

                RaisePropertyChanged("CompassVisible");
            }
        }
        public bool ZoomBarVisible
        {
            get => _zoomBarVisible;
            set
            {
                // Same rule as CompassVisible: notification only on a real change.
                if (_zoomBarVisible == value)
                    return;

                _zoomBarVisible = value;

                RaisePropertyChanged("ZoomBarVisible");
            }
        }

        private static void MergeCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<PVModule<TEntity, TEntityView>> e)
        {
            // In map mode the action belongs to CurrentModule, which may be null; a null module
            // disables the command instead of throwing.
            if (e.EntityView.IsMapMode)
            {
                e.CanExecute = e.EntityView.CurrentModule != null && e.EntityView.CurrentModule.CanExecuteTool(MapToolKind.Merge);
            }
            else
            {
                // Outside map mode the command checks this module itself.
                e.CanExecute = e.EntityView.CanExecuteTool(MapToolKind.Merge);
            }
        }

        private static void MergeCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<PVModule<TEntity, TEntityView>> e)
        {
            // Picks the same target as the CanExecute handler, relying on it having allowed
            // execution first.
            var currentModule = !e.EntityView.IsMapMode ? e.EntityView : e.EntityView.CurrentModule;
            currentModule.ExecuteTool(MapToolKind.Merge);
        }
        /// <summary>
        /// Gets the MergeCommand command.
        /// </summary>
        [DependOn("CurrentItems[AnyItems].IsSelected")]
        public ViewCommand MergeCommand => GetValue(MergeCommandProperty);

        private static void CutCommandProperty_CanExecute(
            object sender,
            ViewCommandCanExecuteEventArgs<PVModule<TEntity, TEntityView>> e
        )
        {
            // One handler serves several cut kinds: the command parameter is cast to MapToolKind
            // and chooses which tool is checked, so it must carry a MapToolKind value.
            IMapModule currentModule = e.EntityView;
            if (currentModule.IsMapMode)
                currentModule = currentModule.CurrentModule;

            e.CanExecute = currentModule != null && currentModule.CanExecuteTool((MapToolKind)e.Parameter);
        }

        private static void CutCommandProperty_Execute(
            object sender,
            ViewCommandExecutedEventArgs<PVModule<TEntity, TEntityView>> e
        )
        {
            // Sends the same MapToolKind parameter to the module chosen by the map-mode rule used
            // in CanExecute.
            var currentModule = e.EntityView.IsMapMode ? e.EntityView.CurrentModule : e.EntityView;
            currentModule.ExecuteTool((MapToolKind)e.Parameter);
        }

        /// <summary>
        /// Gets the CutCommand command.
        /// </summary>
        [DependOn("CurrentItems[AnyItems].IsSelected")]
        public ViewCommand CutCommand => GetValue(CutCommandProperty);

        private static void CreateHoleCommandProperty_CanExecute(
           object sender,
           ViewCommandCanExecuteEventArgs<PVModule<TEntity, TEntityView>> e
       )
        {
            // Unlike merge and cut, hole creation always goes to CurrentModule whether or not the
            // view is in map mode.
            e.CanExecute = e.EntityView.CurrentModule.CanExecuteTool(MapToolKind.CreateHole);
        }

        private static void CreateHoleCommandProperty_Execute(
            object sender,
            ViewCommandExecutedEventArgs<PVModule<TEntity, TEntityView>> e
        )
        {
            e.EntityView.CurrentModule.ExecuteTool(MapToolKind.CreateHole);
        }

        /// <summary>
        /// Gets the CreateHoleCommand command.
        /// </summary>
        public ViewCommand CreateHoleCommand => GetValue(CreateHoleCommandProperty);

        private static void DeleteHoleCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<PVModule<TEntity, TEntityView>> e)
        {
            // Always asks CurrentModule, whatever the map mode.
            e.CanExecute = e.EntityView.CurrentModule.CanExecuteTool(MapToolKind.DeleteHole);

        }

        private static void DeleteHoleCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<PVModule<TEntity, TEntityView>> e)
        {
            e.EntityView.CurrentModule.ExecuteTool(MapToolKind.DeleteHole);
        }
        /// <summary>
        /// Gets the DeleteHoleCommand command.
        /// </summary>
        public ViewCommand DeleteHoleCommand => GetValue(DeleteHoleCommandProperty);

        /// <summary>
        /// Gets the DistanceMeasureCommand command.
        /// </summary>
        public ViewCommand DistanceMeasureCommand => GetValue(DistanceMeasureCommandProperty);


        private static void DistanceMeasureCommand_CanExecute(object sender, ViewCommandCanExecuteEventArgs<PVModule<TEntity, TEntityView>> e)
        {
            // Distance measuring is enabled and run only through CurrentModule.
            e.CanExecute = e.EntityView.CurrentModule.CanExecuteTool(MapToolKind.DistanceMeasure);
        }

        private static void DistanceMeasureCommand_Execute(object sender, ViewCommandExecutedEventArgs<PVModule<TEntity, TEntityView>> e)
        {
            e.EntityView.CurrentModule.ExecuteTool(MapToolKind.DistanceMeasure);
        }


        /// <summary>
        /// Gets the ViewCoordinateCommand command.
        /// </summary>
        public ViewCommand ViewCoordinateCommand => GetValue(ViewCoordinateCommandProperty);

        private static void ViewCoordinateCommandCommand_CanExecute(object sender, ViewCommandCanExecuteEventArgs<PVModule<TEntity, TEntityView>> e)
        {
            // Coordinate viewing is enabled and run only through CurrentModule.
            e.CanExecute = e.EntityView.CurrentModule.CanExecuteTool(MapToolKind.ViewCoordinate);
        }

        private static void ViewCoordinateCommandCommand_Execute(object sender, ViewCommandExecutedEventArgs<PVModule<TEntity, TEntityView>> e)
        {
            e.EntityView.CurrentModule.ExecuteTool(MapToolKind.ViewCoordinate);
        }

        private static void ManageTraceCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<PVModule<TEntity, TEntityView>> e)
        {
            // The parameter is compared as a string: "Start" begins trace management, "Stop" ends
            // it, and any other value does nothing.
            if ((string)e.Parameter == "Start")
            {
                e.EntityView.ManageTraceStart();
            }
            else if ((string)e.Parameter == "Stop")
            {
                e.EntityView.ManageTraceStop();
            }
        }

        /// <summary>
        /// Gets the ManageTraceCommand command.
        /// </summary>
        public ViewCommand ManageTraceCommand => GetValue(ManageTraceCommandProperty);

        public bool IsRecursiveMode => _isRecursiveMode;

        public SheetManagerModule SheetModule
        {
            get => _sheetModule;
            private set
            {
                // Guards against reassigning the same instance; no change notification is raised
                // here.
                if (_sheetModule == value) return;
                _sheetModule = value;
            }
        }

        public bool IsModeMapAllowed
        {
            get => _isModeMapAllowed;
            set
            {
                if (_isModeMapAllowed == value) return;
                _isModeMapAllowed = value;
                // Enabling map mode resets the lists of modified map object ids and pending
                // deletions, so a change from false to true starts with empty tracking. Assigning
                // true again hits the early return and keeps the lists; setting false changes only
                // the flag.
                if (value)
                {
                    _modifiedMapObjectIds = new List<Guid>();
                    _mapObjectPendingDelete = new List<GeoObjectPendingDelete>();

                    // Only a root module (no parent) gets a sheet manager, which is linked back to
                    // this module through MapModule.
                    if (ParentModule == null)
                    {
                        SheetModule = InstanceFor(SheetManagerModule.Description);
                        SheetModule.MapModule = this;
                    }

                    // Builds the surface display format: "#######0" plus ".#" for the first
                    // decimal and "#" for each further one. With decimalCount 2 the result is
                    // "#######0.##", so 12.5 shows as "12.5" and 12 as "12".
                    int decimalCount = 2;
                    string surfaceFormat = "#######0";
                    for (int i = 0; i < decimalCount; i++)
                    {
                        if (i == 0)
                            surfaceFormat += ".#";
                        else
                            surfaceFormat += "#";
                    }
                    SurfaceFormat = surfaceFormat;
                }
            }
        }

        public SidebarControlFormatState MapSidebarControlFormat() => _mapSidebarControlFormatState;

        public SidebarControlFormatState TextSidebarControlFormat() => _textSidebarControlFormatState;

        public MapPositioningControlFormatState MapPositioningControlFormatState() => _mapPositioningControlFormatState;

        public Dictionary<string, DisplayDataControlFormatState> DetailFormatStateByMode { get; set; }

        public bool AppendNavigator { get; set; }

        /// <summary>
        /// Static members of a generic class are shared by every module of the same TEntity and
        /// TEntityView pair, not per instance.
        /// </summary>
        protected static bool IsGroupedWithTotals { get; set; }
        protected static Dictionary<string, string> GroupNameTotals { get; set; }

        /// <summary>
        /// Base modules have no business filter and return null; derived modules override this to
        /// supply theirs.
        /// </summary>
        public virtual FilterBase GetBusinessFilter()
        {
            return null;
        }

        public virtual bool HasBusinessFilterApplied { get; set; }


        protected bool HasSecondarySheetBusinessFilterApplied
        {
            get
            {
                // Secondary sheet filters only count in map mode, so outside it the answer is
                // false without touching the filter modules.
                if (!IsMapMode)
                {
                    return false;
                }

                // Each secondary filter is tested in turn and the first non-empty one returns
                // true. Reading MapModeFilterModule here creates and loads it on first use.
                if (!MapModeFilterModule.PlotFilterModule.CurrentEntity.IsEmpty())
                {
                    return true;
                }

                if (!MapModeFilterModule.FertiPlotFilterModule.CurrentEntity.IsEmpty())
                {
                    return true;
                }

                if (!MapModeFilterModule.IsletFilterModule.CurrentEntity.IsEmpty())
                {
                    return true;
                }

                // ALRARIX islets use their own emptiness test, not the plain IsEmpty used by the other
                // filters.
                if (!MapModeFilterModule.ALRARIXIsletFilterModule.CurrentEntity.IsEmptyALRARIX())
                {
                    return true;
                }

                if (!MapModeFilterModule.CadastralPlotFilterModule.CurrentEntity.IsEmpty())
                {
                    return true;
                }

                // The excluded area filter has no current entity to test; a filter is built from
                // DefaultFilter and judged empty against the plot settings.
                if (!
                    Helper.IsEmpty(MapModeFilterModule.ExcludedAreaFilterModule.MakeFilter(DefaultFilter), SettingsManager.GetSettings<PlotSettings>())
                )
                {
                    return true;
                }

                if (!MapModeFilterModule.ExcludedZntArea.CurrentEntity.IsEmpty())
                {
                    return true;
                }

                if (!MapModeFilterModule.SIEFilterModule.CurrentEntity.IsEmpty())
                {
                    return true;
                }

                // No secondary filter holds any criteria.
                return false;
            }
        }

        public virtual DefaultFilterSettings DefaultFilter
        {
            get
            {
                // Reads the settings entity being edited in the default filter settings module.
                return BusinessFilterModule.DefaultFilterSettingsModule.CurrentItem.UpdatingEntity;
            }
            set
            {
                // The old value must be read before assigning, because the getter reads the same
                // module and would otherwise return the new value.
                var old = DefaultFilter;

                BusinessFilterModule.DefaultFilterSettingsModule.CurrentEntity = value;

                // Filter-changed handling runs only when the new settings differ from the old, so
                // assigning equal settings does not trigger it.
                if (!DefaultFilterSettings.AreEquals(old, value))
                {
                    BusinessFilterModule.DefaultFilterSettingsModule.OnFilterChanged(value);
                }
            }
        }
        public MapModeFilterModule MapModeFilterModule
        {
            get
            {
                // Created on first access only; later reads return the same instance.
                if (_mapModeFilterModule == null)
                {
                    _mapModeFilterModule = new MapModeFilterModule(this);

                    // The shared default filter settings module is attached before LoadFilter
                    // runs.
                    _mapModeFilterModule.DefaultFilterSettingsModule = DefaultFilterModule;
                    _mapModeFilterModule.LoadFilter();
                }

                return _mapModeFilterModule;
            }
        }

        public InputDefaultFilterSettingsModule DefaultFilterModule => BusinessFilterModule.DefaultFilterSettingsModule;

        public EditableAdapterBase CurrentItem => CurrentItems.CurrentItem;

        #endregion

        protected PVModule(params UIModuleOption[] moduleOptions) : base(moduleOptions)
        {
            // A new module is its own current module; map commands and the sidebar title go
            // through this reference.
            _currentModule = this;

            Manager.PreviewCommandExecuted += Manager_PreviewCommandExecuted;
            Manager.RefreshExecuted += Manager_RefreshExecuted;
            Manager.LoadFormatState += Manager_LoadFormatState;

            // The save format state handler is attached only when function "11" exists and its
            // right type is not None; loading format state is always subscribed.
            var formatStateFunction = FunctionManager.Instance.GetFunction("11");
            if (formatStateFunction != null && formatStateFunction.RightType != RightType.None)
            {
                Manager.SaveFormatState += Manager_SaveFormatState;
            }

            // Group totals are rebuilt each time the grouping of the current items changes.
            CurrentItemsProperty.GroupDescriptionsChanged += CurrentItemsProperty_GroupDescriptionsChanged;

            // Starts with no business filter marked as applied.
            HasBusinessFilterApplied = false;
        }

        private void CurrentItemsProperty_GroupDescriptionsChanged(object sender, NotifyCollectionChangedEventArgs<TEntityView> e)
        {
            InitGroupDataTotals();
        }

        private void Manager_RefreshExecuted(object sender, ExecutedEventArgs e)
        {
            // Forwards the refresh to NeedDataActualized with the original sender and arguments;
            // with no subscribers nothing happens.
            NeedDataActualized?.Invoke(sender, e);
        }
    }

}
