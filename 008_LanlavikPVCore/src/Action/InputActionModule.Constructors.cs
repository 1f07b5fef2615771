/*
 * Sets up the action input module. The static constructor runs once per type and registers every
 * view command and view value property, binding each name to a static handler that receives the
 * module through its event args; it also sets up grouped totals. The instance constructor
 * optionally installs a weather client and creates the diagnosis summary and the completion
 * manager. Getter-only properties derive right types and unit symbols from the current item, the
 * view mode and function rights. OnInitialized finishes setup after construction, and a tab-change
 * handler loads drench volume or full cost detail only when the matching tab is selected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Security;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Windows;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Advice;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Action.Tracker;
using Lanlavik.PV.Common.Diagnosis;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Printing.ActionSelection;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Rights;
namespace Lanlavik.PV.Core.Action
{
    public partial class InputActionModule : PVModule<Lanlavik.PV.Common.Action.Action, InputAction.ActionView>
        , ICropProvider
    {
        #region Declarations
        /// <summary>
        /// Starts as today's date at midnight, built from the year, month and day of the local
        /// clock.
        /// </summary>
        private DateTime? _startingDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
        private int _lastActionStatusId = Convert.ToInt32(EnumHelperPV.StringValueOf(ActionStatuses.ToDo), System.Globalization.CultureInfo.InvariantCulture);
        private readonly SortDescriptionCollection _currentSortDescriptions = new SortDescriptionCollection();
        private readonly List<Guid> _addedActionIds = new List<Guid>();
        /// <summary>
        /// These four flags default to true, so their checks and steps are on unless a caller turns
        /// them off.
        /// </summary>
        public bool CheckStartingDate { get; set; } = true;
        public bool CheckSize { get; set; } = true;
        public bool RunDiagnosisOnAdding { get; set; } = true;
        public bool RunCropCycleEnd { get; set; } = true;
        /// <summary>
        /// Hash sets keep each supply and harvest id at most once, however often it is added.
        /// </summary>
        private readonly HashSet<Guid> _oldSupplyIds = new HashSet<Guid>();
        private readonly HashSet<Guid> _oldHarvestIds = new HashSet<Guid>();
        /// <summary>
        /// Starts at Full until something else assigns it.
        /// </summary>
        private RightType _navigatorRightType = RightType.Full;
        public ActionPrintingCommand APC { get; } = new ActionPrintingCommand();
        private bool _isClosingDiagnosisAllowed = true;
        /// <summary>
        /// Keyed by action id, so each action has at most one stored entry.
        /// </summary>
        private readonly Dictionary<Guid, Lanlavik.PV.Common.Action.Action> _initialActions = new Dictionary<Guid, Lanlavik.PV.Common.Action.Action>();
        /// <summary>
        /// Defaults to true.
        /// </summary>
        public bool NeedSave { get; set; } = true;
        #endregion

        #region Constructors
        /// <summary>
        /// The runtime runs this once, before the first instance or static member is used, so each
        /// descriptor below is shared by all modules. Commands given a second delegate get a
        /// CanExecute check; the others are registered with only an execute handler.
        /// </summary>
        static InputActionModule()
        {
            DuplicateActionCommandProperty = new ViewCommandProperty<InputActionModule>("DuplicateActionCommand", DuplicateActionCommandProperty_Execute, DuplicateActionCommandProperty_CanExecute);
            RealizeActionCommandProperty = new ViewCommandProperty<InputActionModule>("RealizeActionCommand", RealizeActionCommandProperty_Execute, RealizeActionCommandProperty_CanExecute);
            ShowTargetLookupCommandProperty = new ViewCommandProperty<InputActionModule>("ShowTargetLookupCommand", ShowTargetLookupCommandProperty_Execute);
            ShowPlotLookupCommandProperty = new ViewCommandProperty<InputActionModule>("ShowPlotLookupCommand", ShowPlotLookupCommandProperty_Execute);
            ShowPlotsGroupLookupCommandProperty = new ViewCommandProperty<InputActionModule>("ShowPlotsGroupLookupCommand", ShowPlotsGroupLookupCommandProperty_Execute);
            ShowEquipmentLookupCommandProperty = new ViewCommandProperty<InputActionModule>("ShowEquipmentLookupCommand", ShowEquipmentLookupCommandProperty_Execute);
            ShowFarmLaborLookupCommandProperty = new ViewCommandProperty<InputActionModule>("ShowFarmLaborLookupCommand", ShowFarmLaborLookupCommandProperty_Execute);
            ShowSuppliesLookupCommandProperty = new ViewCommandProperty<InputActionModule>("ShowSuppliesLookupCommand", ShowSuppliesLookupCommandProperty_Execute);
            ShowHarvestLookupCommandProperty = new ViewCommandProperty<InputActionModule>("ShowHarvestLookupCommand", ShowHarvestLookupCommandProperty_Execute);
            DiagnosisCommandProperty = new ViewCommandProperty<InputActionModule>("DiagnosisCommand", DiagnosisCommandProperty_Execute);
            ActionTrackerDiagnosisCommandProperty = new ViewCommandProperty<InputActionModule>("ActionTrackerDiagnosisCommand", ActionTrackerDiagnosisCommand_Execute);
            UpdateFertilizerEquivalenceCoeffCommandProperty = new ViewCommandProperty<InputActionModule>("UpdateFertilizerEquivalenceCoeffCommand", UpdateFertilizerEquivalenceCoeffCommandProperty_Execute, UpdateFertilizerEquivalenceCoeffCommandProperty_CanExecute);
            SplitActionCommandProperty = new ViewCommandProperty<InputActionModule>("SplitActionCommand", SplitActionCommandProperty_Execute, SplitActionCommandProperty_CanExecute);
            FertiComputeCommandProperty = new ViewCommandProperty<InputActionModule>("FertiComputeCommand", FertiComputeCommandProperty_Execute);
            CloseCurrentDiagnosisCommandProperty = new ViewCommandProperty<InputActionModule>("CloseCurrentDiagnosisCommand", CloseCurrentDiagnosisExecute);
            // The min and max timeline dates are nullable, while the central, start and end dates
            // are plain DateTime values.
            TimeLineMinDateProperty = new Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<ListOfEntities<Lanlavik.PV.Common.Action.Action>, InputActionModule, DateTime?>("TimeLineMinDate");
            TimeLineMaxDateProperty = new Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<ListOfEntities<Lanlavik.PV.Common.Action.Action>, InputActionModule, DateTime?>("TimeLineMaxDate");
            TimeLineCentralDateProperty = new Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<ListOfEntities<Lanlavik.PV.Common.Action.Action>, InputActionModule, DateTime>("TimeLineCentralDate");
            TimeLineStartDateProperty = new Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<ListOfEntities<Lanlavik.PV.Common.Action.Action>, InputActionModule, DateTime>("TimeLineStartDate");
            TimeLineEndDateProperty = new Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<ListOfEntities<Lanlavik.PV.Common.Action.Action>, InputActionModule, DateTime>("TimeLineEndDate");
            CanCurrentItemChangeProperty = new ViewValueProperty<InputActionModule, bool>("CanCurrentItemChange");
            SupplyBurryingOverrideRightTypeProperty = new ViewValueProperty<InputActionModule, RightType>("SupplyBurryingOverrideRightType");
            OpenInputActionFormCommandProperty = new ViewCommandProperty<InputActionModule>("OpenInputActionFormCommand", OpenInputActionFormCommandPropertyExecute);
            OpenInputActionTrackerFormCommandProperty = new ViewCommandProperty<InputActionModule>("OpenInputActionTrackerFormCommand", OpenInputActionTrackerFormCommandPropertyExecute);
            SpecificationDiagnosisAlertCommandProperty = new ViewCommandProperty<InputActionModule>("SpecificationDiagnosisAlertCommand", SpecificationDiagnosisAlertCommandProperty_Execute);
            ReLaunchSpecificationDiagnosisAlertCommandProperty = new ViewCommandProperty<InputActionModule>("ReLaunchSpecificationDiagnosisAlertCommand", ReLaunchSpecificationDiagnosisAlertCommandProperty_Execute);
            ModaleDescription = new ObjectDescription<InputActionModule>(ObjectScope.Transient);
            RefreshWorkedSurfaceCommandProperty = new ViewCommandProperty<InputActionModule>("RefreshWorkedSurfaceCommand", RefreshWorkedSurfaceCommandProperty_Execute);
            RefreshWorkedSurfaceGlobalCommandProperty = new ViewCommandProperty<InputActionModule>("RefreshWorkedSurfaceGlobalCommand", RefreshWorkedSurfaceGlobalCommandProperty_Execute);
            // Turns on grouping with totals for the list. Each key in the map is an action
            // property path; the duration entry maps to a named total, while TotalWorkedSurface
            // maps to an empty string.
            IsGroupedWithTotals = true;
            GroupNameTotals = new Dictionary<string, string>
            {
                { "ActionDescription.Duration", "ActionDescriptionDuration" },
                { "TotalWorkedSurface", "" }
            };
        }

        /// <summary>
        /// The base module is created with item save mode and a stable validation scope.
        /// </summary>
        public InputActionModule()
            : base(new UIModuleOption[] { UIListModuleOptions.ItemSaveMode, UIModuleBaseOptions.ValidationScopeStable })
        {
            // The weather client is installed only when function "255" exists and its right type
            // is not None; in any other case no client is assigned here.
            if (FunctionManager.Instance.GetFunction("255") != null && FunctionManager.Instance.GetFunction("255").RightType != RightType.None)
            {
                SetMeteoWebClient(new SencropWebClient());
            }
            // Both helpers are created per instance, and the completion manager is given this
            // module.
            DiagSummary = new Lanlavik.PV.Core.Parcels.DiagnosisSummary();
            CompleteRealized = new Lanlavik.PV.Core.Action.CompleteRealized.CompleteRealizedManager(this);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Disabled when there is a current item and the module was opened from the fertilisation
        /// plot state; None in every other case, including when no item is selected.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.ActionDescription.ActionStatusId")]
        public RightType AvailableEffluentStockRightType
        {
            get
            {
                RightType result = RightType.None;
                if (CurrentItems.CurrentItem != null && States.IsActive(CommonStates.OpenFromFertiPlot))
                {
                    result = RightType.Disabled;
                }
                return result;
            }
        }
        /// <summary>
        /// Falls back to Static when there is no list or no current item, so callers never get a
        /// null-related failure from here.
        /// </summary>
        protected ActionModes CurrentActionMode
        {
            get
            {
                if (CurrentItems != null && CurrentItems.CurrentItem != null)
                {
                    return CurrentItems.CurrentItem.ActionMode;
                }
                return ActionModes.Static;
            }
        }
        /// <summary>
        /// False when nothing is selected.
        /// </summary>
        public bool IsCurrentActionAdvised
        {
            get
            {
                bool result = false;
                if (CurrentItems != null && CurrentItems.CurrentItem != null)
                {
                    result = CurrentItems.CurrentItem.IsAdvised;
                }
                return result;
            }
        }
        public Lanlavik.PV.Common.Advice.Advice Advice { get; set; }
        /// <summary>
        /// Returns Self combined with ForceLayout as flags, whatever the current item or its
        /// status.
        /// </summary>
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("CurrentItems[AnyItems].ActionDescription.ActionStatusId")]
        public LookupInputMode OperationInputMode
        {
            get
            {
                var q = IsCurrentActionAdvised;
                return LookupInputMode.Self | LookupInputMode.ForceLayout;
            }
        }
        /// <summary>
        /// Checks run in order: an advised action gives None even if the extended production tab is
        /// Full. If the action is not advised, any tab right other than Disabled gives Full, and
        /// Disabled gives Disabled.
        /// </summary>
        [DependOn("CurrentItems[AnyItems].ActionDescription.ActionStatusId")]
        [DependOn("IsExtendedTabItemProdFactRightType")]
        public RightType WeatherRightType
        {
            get
            {
                if (IsCurrentActionAdvised)
                    return RightType.None;

                if (IsExtendedTabItemProdFactRightType != RightType.Disabled)
                    return RightType.Full;
                return RightType.Disabled;
            }
        }
        /// <summary>
        /// Each unit symbol is looked up again through WeatherHelper for this module every time it
        /// is read; none of them is cached.
        /// </summary>
        public string HygrometryUnitSymbol
        {
            get
            {
                return WeatherHelper.GetHygrometryUnit(this).Symbol;
            }
        }
        public string TemperatureUnitSymbol
        {
            get
            {
                return WeatherHelper.GetTemperatureUnit(this).Symbol;
            }
        }
        public string ThreeDaysPrecipitationUnitSymbol
        {
            get
            {
                return WeatherHelper.GetThreeDaysPrecipitationUnit(this).Symbol;
            }
        }
        public string WindSpeedUnitSymbol
        {
            get
            {
                return WeatherHelper.GetWindSpeedUnit(this).Symbol;
            }
        }
        /// <summary>
        /// Created on first read from the module's object provider context, then reused on later
        /// reads.
        /// </summary>
        public ActionStockUIHelper ActionStockUIHelper
        {
            get
            {
                if(_actionStockUIHelper == null)
                    _actionStockUIHelper = new ActionStockUIHelper(((IObjectProviderOwner)this).Context);

                return _actionStockUIHelper;
            }
        }

        /// <summary>
        /// Drives the button and info right types below. Tracker mode shows the form button and
        /// tracker info, and Normal mode can show the tracker button.
        /// </summary>
        public ActionViewMode ViewMode { get; set; }

        public RightType OpenInputActionFormButtonRightType
        {
            get
            {
                if (ViewMode == ActionViewMode.Tracker)
                    return RightType.Full;
                return RightType.None;
            }
        }

        /// <summary>
        /// Both conditions must hold. Function "305" must not have a None right, and the view must
        /// be Normal; so a tracker view never offers the tracker button.
        /// </summary>
        public RightType OpenInputActionTrackerFormButtonRightType
        {
            get
            {
                if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "305") && ViewMode == ActionViewMode.Normal)
                    return RightType.Full;
                return RightType.None;
            }
        }

        /// <summary>
        /// Returns the command instance held by the descriptor registered in the static
        /// constructor.
        /// </summary>
        public ViewCommand OpenInputActionFormCommand
        {
            get
            {
                return GetValue<ViewCommand>(OpenInputActionFormCommandProperty);
            }
        }

        /// <summary>
        /// Shows the form through the proxy's shared instance; neither sender nor the event args
        /// are used.
        /// </summary>
        private static void OpenInputActionFormCommandPropertyExecute(Object sender, Lanlavik.Windows.Data.PropertyDescription.ViewCommandExecutedEventArgs<InputActionModule> e)
        {
            ((Lanlavik.Windows.UIFormProxy)Lanlavik.Windows.UIFormProxy<InputActionFormProxy>.Instance).Show();
        }

        /// <summary>
        /// Returns the tracker form command held by the descriptor registered in the static
        /// constructor.
        /// </summary>
        public ViewCommand OpenInputActionTrackerFormCommand
        {
            get
            {
                return GetValue<ViewCommand>(OpenInputActionTrackerFormCommandProperty);
            }
        }

        /// <summary>
        /// Shows the tracker form through the proxy's shared instance; neither sender nor the event
        /// args are used.
        /// </summary>
        private static void OpenInputActionTrackerFormCommandPropertyExecute(Object sender, Lanlavik.Windows.Data.PropertyDescription.ViewCommandExecutedEventArgs<InputActionModule> e)
        {
            ((Lanlavik.Windows.UIFormProxy)Lanlavik.Windows.UIFormProxy<Tracker.InputActionTrackerFormProxy>.Instance).Show();
        }

        /// <summary>
        /// Full only in Tracker mode, None otherwise.
        /// </summary>
        public RightType TrackerInfoRightType
        {
            get
            {
                if (ViewMode == ActionViewMode.Tracker)
                    return RightType.Full;
                return RightType.None;
            }
        }

        /// <summary>
        /// Returns String.Empty on every read.
        /// </summary>
        public static string Blank => String.Empty;

        #endregion

        #region Methods
        /// <summary>
        /// Runs when the selected tab changes. Tab index 1 recalculates the drench only when the
        /// drench override right is Full and the description reports that a calculation is needed.
        /// Tab index 8 loads full action detail for costs, skipping items that are still being
        /// added.
        /// </summary>
        private void CurrentTabControlIndexProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ListOfEntities<Lanlavik.PV.Common.Action.Action>, PVModule<Lanlavik.PV.Common.Action.Action, InputAction.ActionView>, int> e)
        {
            if (e.CurrentValue == 1
                && CurrentItems.CurrentItem.ActionDescription.SupplyDrenchOverrideRightType == RightType.Full
                && CurrentItems.CurrentItem.ActionDescription.NeedCalculateDrenchVolume)
            {
                CurrentItems.CurrentItem.ActionDescription.UpdateActionDrench(ActionSettings);
            }
            if (e.CurrentValue == 8 && !((UpdatableObjectBase)CurrentItems.CurrentItem).IsAdding)
            {
                LoadActionForCost(CurrentItems.CurrentItem);
            }
        }

        /// <summary>
        /// Loads full detail into the given view while the hourglass is shown. Errors are collected
        /// in the result rather than thrown.
        /// </summary>
        public void LoadActionForCost(InputAction.ActionView actionView)
        {
            Hourglass.StartWait();
            BusinessResult result = new BusinessResult();
            try
            {
                LoadActionDetail(actionView, ActionInfoLevels.Full, null, result);
            }
            finally
            {
                // The finally block stops the hourglass even when loading throws; such an
                // exception propagates and ThrowBusinessResult is not reached.
                Hourglass.StopWait();
            }
            // Collected business errors are raised only after the wait indicator has stopped.
            ThrowBusinessResult(result);
        }

        /// <summary>
        /// Replaces the weather client; the constructor uses this to install its client.
        /// </summary>
        internal void SetMeteoWebClient(IMeteoWebClient meteoWebClient)
        {
            _meteoWebClient = meteoWebClient;
        }

        /// <summary>
        /// Base initialisation runs first. Lookups and events are set up before the filter module,
        /// the calendar and the Mileos helper are created.
        /// </summary>
        public override void OnInitialized()
        {
            base.OnInitialized();
            InitLookup();
            InitEvents();
            // The filter module is built from the settings service resolved through this module,
            // then given this module as its host.
            BusinessFilterModule = new ActionBusinessFilterModule(this.InstanceOf<Lanlavik.PV.Core.Settings.ISettingsService>());
            BusinessFilterModule.HostModule = this;
            InitVVPCalendar();
            // The helper uses the harvest-year lookup description and the Mileos manager service
            // resolved from this module.
            _mileosUIHelper = new Lanlavik.PV.Core.Mileos.MileosUIHelper(LookupHarvestYearDataProviderApplicationDescription, this.InstanceOf<Lanlavik.PV.Engine.Mileos.IMileosManagerService>());
        }
        #endregion

    }
}
