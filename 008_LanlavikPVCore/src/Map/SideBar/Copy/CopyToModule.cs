/*
 * Drives a "copy to" settings form. It edits a CopyToSettings item and works out, for each
 * destination lookup (farm, farm group, harvest year, sheet, object kind, parameters, external
 * variables), a RightType that sets whether that part is editable. The module works in one of two
 * modes, fixed at construction. In map mode a map engine is present and most choices depend on the
 * destination sheet the user picks. In non-map mode they depend on DestinationConceptId. Changing
 * the destination sheet reloads the sheet entity and re-derives every default and right. External
 * variable mappings are kept per sheet in a cache, so edits survive switching sheets. The OK
 * command is gated in PreviewCommandCanExecute, and the mappings are saved in
 * PreviewCommandExecuted.
 */
namespace Lanlavik.PV.Core.Map.SideBar.Copy
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Lanlavik;
    using Lanlavik.ComponentModel;
    using Lanlavik.Data;
    using Lanlavik.IC.Core;
    using Lanlavik.IC.Core.Geometries;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Import;
    using Lanlavik.PV.Common.List.HarvestYear;
    using Lanlavik.PV.Common.Map;
    using Lanlavik.PV.Common.Map.Config;
    using Lanlavik.PV.Common.Map.Config.Sheet;
    using Lanlavik.PV.Common.Map.Copy;
    using Lanlavik.PV.Common.Parcels.Islet;
    using Lanlavik.PV.Common.Parcels.Plot;
    using Lanlavik.PV.Common.Right;
    using Lanlavik.PV.Common.Settings;
    using Lanlavik.PV.Common.Third.Farm;
    using Lanlavik.PV.Core.List.HarvestYear;
    using Lanlavik.PV.Core.Map;
    using Lanlavik.PV.Core.Map.Config;
    using Lanlavik.PV.Core.Map.Copy;
    using Lanlavik.PV.Core.Map.Loading;
    using Lanlavik.PV.Core.Map.SideBar.Copy.CopyTo;
    using Lanlavik.PV.Core.Mobility;
    using Lanlavik.PV.Core.Parcels.Islet;
    using Lanlavik.PV.Core.Parcels.Plot;
    using Lanlavik.PV.Core.Settings;
    using Lanlavik.PV.Core.Third.Farm;
    using Lanlavik.Rights;
    using Lanlavik.ServiceModel;
    using Lanlavik.Windows.Controls;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.Internal;
    using Lanlavik.Windows.Data.PropertyDescription;
    using Lanlavik.Windows.Input;
    using Lanlavik.Windows.Lookups;
    using Lanlavik.Windows.Rights;
    using FunctionManager = global::Lanlavik.Windows.Rights.FunctionManager;

    /// <summary>
    /// Form module whose current entity is the CopyToSettings taken from the parameters. Its
    /// right-type values are stored through the ViewValueProperty fields declared at the end of the
    /// class, so they go through GetValue and SetValue rather than backing fields.
    /// </summary>
    public class CopyToModule : UIItemModule<CopyToSettings,
        CopyToSettingsView>
    {
        /// <summary>
        /// Holds the source-side values read throughout: SourceFarmIds, SourceFarmGroupIds,
        /// SourceHarvestYearId, SourceSheetId and DestinationConceptId. It also holds
        /// DestinationSheetIds, the only sheets the sheet lookup offers in map mode.
        /// </summary>
        private CopyToParameters _copyToParameters;
        /// <summary>
        /// Reused as the DefaultFilterSettings of the plot and islet count filters in
        /// UpdateGenerationTrace. Those calls assign FarmIds and HarvestYearId on this object.
        /// </summary>
        private DefaultFilterSettings _defaultFilterSettings;
        /// <summary>
        /// The destination sheet entity read from the sheet lookup provider. It stays null until a
        /// sheet is known in map mode. While it is null, the map-mode right computations fall back
        /// to None, or to Read for the parameters area.
        /// </summary>
        private LookupSheet _destinationLookupSheet;
        /// <summary>
        /// When null, the module runs in non-map mode. It is used to reach the source sheet's
        /// virtual source and the current map selection.
        /// </summary>
        private PVMapEngine _mapEngine;

        /// <summary>
        /// Override the right of the Farm lookup.
        /// </summary>
        public RightType FarmOverrideRightType
        {
            get { return base.GetValue(FarmOverrideRightTypeProperty); }
            private set { base.SetValue(FarmOverrideRightTypeProperty, value); }
        }

        /// <summary>
        /// Override the right of the Sheet lookup.
        /// </summary>
        public RightType SheetOverrideRightType
        {
            get { return base.GetValue(SheetOverrideRightTypeProperty); }
            private set { base.SetValue(SheetOverrideRightTypeProperty, value); }
        }

        /// <summary>
        /// Override the right of the Concept lookup.
        /// </summary>
        public RightType ConceptOverrideRightType
        {
            get { return base.GetValue(ConceptOverrideRightTypeProperty); }
            private set { base.SetValue(ConceptOverrideRightTypeProperty, value); }
        }

        /// <summary>
        /// Override the right of the FarmGroup lookup.
        /// </summary>
        public RightType FarmGroupOverrideRightType
        {
            get { return base.GetValue(FarmGroupOverrideRightTypeProperty); }
            private set { base.SetValue(FarmGroupOverrideRightTypeProperty, value); }
        }

        /// <summary>
        /// Override the right of the ObjectKind lookup.
        /// </summary>
        public RightType ObjectBusinessKindOverrideRightType
        {
            get { return base.GetValue(ObjectBusinessKindOverrideRightTypeProperty); }
            private set { base.SetValue(ObjectBusinessKindOverrideRightTypeProperty, value); }
        }

        /// <summary>
        /// Override the right of the HarvestYear lookup.
        /// </summary>
        public RightType HarvestYearOverrideRightType
        {
            get { return base.GetValue(HarvestYearOverrideRightTypeProperty); }
            private set { base.SetValue(HarvestYearOverrideRightTypeProperty, value); }
        }

        /// <summary>
        /// Override the right of the Parameters' area.
        /// </summary>
        public RightType ParametersOverrideRightType
        {
            get { return base.GetValue(ParametersOverrideRightTypeProperty); }
            private set { base.SetValue(ParametersOverrideRightTypeProperty, value); }
        }

        /// <summary>
        /// Fetched from SettingsManager on every access rather than cached. It is read only by the
        /// farm and farm group lookup initializers, and only in mobile mode.
        /// </summary>
        private static SyncSettings SyncSettings
        {
            get { return SettingsManager.GetSettings<SyncSettings>(); }
        }
    
        /// <summary>
        /// Override the right of the Export external variables info' area.
        /// </summary>
        public RightType ExternalVariablesRightType
        {
            get { return base.GetValue(ExternalVariablesRightTypeProperty); }
            private set { base.SetValue(ExternalVariablesRightTypeProperty, value); }
        }

        private bool IsMapMode
        {
            // Fixed for the module's lifetime, because _mapEngine is assigned only in the
            // constructor.
            get { return _mapEngine != null; }
        }

        public RightType MyProperty { get; set; }

        /// <summary>
        /// Mappings saved when the user leaves a destination sheet, keyed by that sheet's id (which
        /// may be Guid.Empty). Only SaveExternalVariablesMapping adds entries.
        /// SetExternalVariablesMapping reads an entry back instead of rebuilding the list and
        /// calling the service again.
        /// </summary>
        private Dictionary<Guid, List<ExternalVariableMapping>> _extVerMappingBySheetId = new Dictionary<Guid, List<ExternalVariableMapping>>();

        public CopyToModule(CopyToParameters copyToParameters, DefaultFilterSettings defaultFilterSettings, PVMapEngine mapEngine)
        {
            // Set first, so CurrentItem is available to the update methods called later in this
            // constructor.
            base.CurrentEntity = copyToParameters.CopyToSettings;
            _copyToParameters = copyToParameters;
            _defaultFilterSettings = defaultFilterSettings;
            _mapEngine = mapEngine;

            ((UIModuleManager)base.Manager).PreviewCommandCanExecute += Manager_PreviewCommandCanExecute;
            ((UIModuleManager)base.Manager).PreviewCommandExecuted += Manager_PreviewCommandExecuted;

            // A sheet change reloads all derived state. A farm or harvest year change recomputes
            // the trace mode. An object kind change re-evaluates the external variables right.
            CopyToSettingsView.DestinationSheetIdProperty.Changed += SheetIdProperty_Changed;
            CopyToSettingsView.DestinationFarmIdProperty.Changed += DestinationFarmIdProperty_Changed;
            CopyToSettingsView.DestinationHarvestYearIdProperty.Changed += DestinationHarvestYearIdProperty_Changed;
            CopyToSettingsView.DestinationObjectBusinessKindIdProperty.Changed += DestinationObjectBusinessKindIdProperty_Changed;

            // Each lookup's Initialize event reaches the CopyToModule_Initialize overload matching
            // its filter type. These overloads set the loading level and filter before the lookup
            // queries its data. The footer notifier handler blocks execution on error-level
            // notices.
            LookupSheetModule.LookupEvents[CopyToSettingsView.DestinationSheetIdProperty].Initialize += CopyToModule_Initialize;
            base.InstanceFor<UINotifier<SheetFooterNotifierEventArgs>>(MapFooterNotifierDescriptions.SheetFooterNotifierDescription).Notified += CopyToModule_Notified;
            LookupFarmModule.LookupEvents[CopyToSettingsView.DestinationFarmIdProperty].Initialize += CopyToModule_Initialize;
            LookupHarvestYearModule.LookupEvents[CopyToSettingsView.DestinationHarvestYearIdProperty].Initialize += CopyToModule_Initialize;
            LookupFarmGroupModule.LookupEvents[CopyToSettingsView.DestinationFarmGroupIdProperty].Initialize += CopyToModule_Initialize;
            LookupObjectBusinessKindModule.LookupEvents[CopyToSettingsView.DestinationObjectBusinessKindIdProperty].Initialize += CopyToModule_Initialize;

            // Filled before any mapping is set, because SetExternalVariablesMapping clears saved
            // names not found among this lookup's items.
            InitExternalVariablesLookup();

            // Non-map mode: the sheet lookup is locked, and the concept lookup is writable only
            // when a concept id was supplied. The lookups are then filled with no destination
            // sheet.
            if (!IsMapMode)
            {
                SheetOverrideRightType = RightType.None;
                if (_copyToParameters.CopyToSettings.DestinationConceptId != 0)
                {
                    ConceptOverrideRightType = RightType.Write;
                }
                else
                {
                    ConceptOverrideRightType = RightType.None;
                }
                UpdateLookups();
            }
            else if (!GuidHelper.IsNullOrEmpty(_copyToParameters.CopyToSettings.DestinationSheetId))
            {
                SheetOverrideRightType = RightType.Write;
                ConceptOverrideRightType = RightType.None;
                _destinationLookupSheet = base.InstanceFor<LookupSheetDataProvider>(LookupSheetDataProvider.Description).GetEntity(_copyToParameters.CopyToSettings.DestinationSheetId);
                UpdateLookups();
                SetExternalVariablesMapping(_copyToParameters.CopyToSettings.DestinationSheetId);
                ExternalVariablesRightType = ComputeExternalVariablesRightType();
            }

            // Subscribed after the initial UpdateLookups, so trace-mode values set during
            // construction do not pass through this handler. UpdateGenerationTrace sets
            // GenerateTrace itself anyway.
            CopyToSettingsView.IsSaveOnlyTraceProperty.Changed += IsSaveOnlyTraceProperty_Changed;
        }

        /// <summary>
        /// Runs only for OK. When the external variables area is disabled, the item's mappings are
        /// replaced with an empty list and nothing is saved. Otherwise the edited values
        /// (UpdatingEntity) that have an ExternalVarName are saved for the destination sheet.
        /// Unnamed entries are dropped, so an empty list can be saved. A failed result goes through
        /// CheckBusinessResult.
        /// </summary>
        private void Manager_PreviewCommandExecuted(object sender, PreviewCommandEventArgs e)
        {
            if (e.Command != UICommands.Ok)
            {
                return;
            }

            if (ExternalVariablesRightType == RightType.None)
            {
                SetExternalVariablesMapping(new List<ExternalVariableMapping>());
                return;
            }

            List<ExternalVariableMapping> mappings = base.CurrentItem.ExternalVarMappings
                .Select(item => item.UpdatingEntity)
                .Where(item => item.ExternalVarName != null)
                .ToList();
            BusinessResult result = ServiceProviderHelper<IExternalVarMappingSettingsService>.Instance.Save(base.CurrentItem.DestinationSheetId, mappings);
            base.CheckBusinessResult(result);
        }

        /// <summary>
        /// In map mode with a sheet, the object kind, concept name and trace mode are also
        /// refreshed, since each of these dereferences _destinationLookupSheet. Farm and harvest
        /// year must come before UpdateGenerationTrace, which reads DestinationFarmId and
        /// DestinationHarvestYearId. Without a sheet, only farm, harvest year, farm group and the
        /// parameters right are updated.
        /// </summary>
        private void UpdateLookups()
        {
            if (IsMapMode && _destinationLookupSheet != null)
            {
                UpdateLookupFarm();
                UpdateLookupHarvestYear();
                UpdateLookupFarmGroup();
                UpdateLookupObjectBusinessKind();
                ParametersOverrideRightType = ComputeParametersOverrideRightType();
                UpdateConceptName();
                UpdateGenerationTrace();
                return;
            }

            UpdateLookupFarm();
            UpdateLookupHarvestYear();
            UpdateLookupFarmGroup();
            ParametersOverrideRightType = ComputeParametersOverrideRightType();
        }

        /// <summary>
        /// Only ever sets CanExecute to false, never true. Map mode needs a sheet and a sheet id,
        /// plus a farm for farm-level sheets, a farm group for farm-group-level sheets and a
        /// harvest year where IsHarvestYearRequired holds. Non-map mode needs a nonzero concept id
        /// and a farm.
        /// </summary>
        private void Manager_PreviewCommandCanExecute(object sender, PreviewCommandEventArgs e)
        {
            if (e.Command != UICommands.Ok)
            {
                return;
            }

            if (IsMapMode)
            {
                if (_destinationLookupSheet == null
                    || (GuidHelper.IsNullOrEmpty(base.CurrentItem.DestinationFarmId) && _destinationLookupSheet.RightLinkLevel == RightLinkLevel.Farm)
                    || (GuidHelper.IsNullOrEmpty(base.CurrentItem.DestinationFarmGroupId) && _destinationLookupSheet.RightLinkLevel == RightLinkLevel.FarmGroup)
                    || (GuidHelper.IsNullOrEmpty(base.CurrentItem.DestinationHarvestYearId) && IsHarvestYearRequired(_destinationLookupSheet.SheetBusinessKind.SheetBusinessKindKind))
                    || GuidHelper.IsNullOrEmpty(base.CurrentItem.DestinationSheetId))
                {
                    e.CanExecute = false;
                }
            }
            else if (_copyToParameters.CopyToSettings.DestinationConceptId == 0 || GuidHelper.IsNullOrEmpty(base.CurrentItem.DestinationFarmId))
            {
                e.CanExecute = false;
            }
        }

        /// <summary>
        /// The same rule decides both the OK check and whether the harvest year lookup is writable
        /// in map mode.
        /// </summary>
        private static bool IsHarvestYearRequired(SheetBusinessKindKind kind)
        {
            return kind == SheetBusinessKindKind.Plot
                || kind == SheetBusinessKindKind.Islet
                || kind == SheetBusinessKindKind.Intervention;
        }

        /// <summary>
        /// A new harvest year can change whether the destination already holds objects, so the
        /// trace mode is recomputed.
        /// </summary>
        private void DestinationHarvestYearIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<CopyToSettings, CopyToSettingsView, Guid> e)
        {
            UpdateGenerationTrace();
        }

        /// <summary>
        /// A new farm can change the destination object count in the same way.
        /// </summary>
        private void DestinationFarmIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<CopyToSettings, CopyToSettingsView, Guid> e)
        {
            UpdateGenerationTrace();
        }

        /// <summary>
        /// External variables apply only to modulation zone object kinds, so a new kind can switch
        /// the area on or off.
        /// </summary>
        private void DestinationObjectBusinessKindIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<CopyToSettings, CopyToSettingsView, Guid> e)
        {
            ExternalVariablesRightType = ComputeExternalVariablesRightType();
        }

        /// <summary>
        /// TraceOnly is chosen when the destination farm and harvest year already have plots (the
        /// Value of the plot count result) or islets with geometry. Complete is chosen when that
        /// count is zero, or when any of sheet, harvest year or farm is empty, or outside map mode.
        /// For sheet kinds other than Plot and Islet, the switch leaves IsSaveOnlyTrace unchanged.
        /// Example: a Plot sheet whose count returns 3 gives TraceOnly and GenerateTrace true; a
        /// count of 0 gives Complete and GenerateTrace false.
        /// </summary>
        private void UpdateGenerationTrace()
        {
            base.CurrentItem.BeginEdit();

            if (IsMapMode
                && !GuidHelper.IsNullOrEmpty(base.CurrentItem.DestinationSheetId)
                && !GuidHelper.IsNullOrEmpty(base.CurrentItem.DestinationHarvestYearId)
                && !GuidHelper.IsNullOrEmpty(base.CurrentItem.DestinationFarmId))
            {
                // Re-read from the provider by the item's current sheet id rather than taken from
                // _destinationLookupSheet.
                SheetBusinessKindKind kind = base.InstanceFor<LookupSheetDataProvider>(LookupSheetDataProvider.Description)
                    .GetEntity(base.CurrentItem.DestinationSheetId).SheetBusinessKind.SheetBusinessKindKind;

                switch (kind)
                {
                    case SheetBusinessKindKind.Plot:
                        PlotFilter plotFilter = new PlotFilter();
                        plotFilter.DefaultFilterSettings = _defaultFilterSettings;
                        // Narrows the count to the single destination farm and the destination
                        // harvest year.
                        plotFilter.DefaultFilterSettings.FarmIds = new List<Guid> { base.CurrentItem.DestinationFarmId };
                        plotFilter.DefaultFilterSettings.HarvestYearId = base.CurrentItem.DestinationHarvestYearId;
                        plotFilter.LoadingLevel = LoadingLevel.Full;
                        int count;
                        BusinessResult<int> plotCount = ServiceProviderHelper<IInputPlotService>.Instance.GetCountTextPlots(plotFilter, PlotInfoLevels.All, out count);
                        // Only the result's Value decides the mode; the out count is not
                        // consulted.
                        base.CurrentItem.IsSaveOnlyTrace = plotCount.Value > 0 ? TraceSaveMode.TraceOnly : TraceSaveMode.Complete;
                        break;

                    case SheetBusinessKindKind.Islet:
                        IsletFilter isletFilter = new IsletFilter();
                        isletFilter.DefaultFilterSettings = _defaultFilterSettings;
                        isletFilter.DefaultFilterSettings.FarmIds = new List<Guid> { base.CurrentItem.DestinationFarmId };
                        isletFilter.DefaultFilterSettings.HarvestYearId = base.CurrentItem.DestinationHarvestYearId;
                        // Only islets that have a geometry are counted.
                        isletFilter.GeometryFilter = GeometryFilter.WithGeometry;
                        BusinessResult<int> isletCount = ServiceProviderHelper<IInputIsletService>.Instance.Count(isletFilter);
                        base.CurrentItem.IsSaveOnlyTrace = isletCount.Value > 0 ? TraceSaveMode.TraceOnly : TraceSaveMode.Complete;
                        break;
                }
            }
            else
            {
                base.CurrentItem.IsSaveOnlyTrace = TraceSaveMode.Complete;
            }

            // GenerateTrace always follows the trace mode chosen above. For user changes the same
            // link is kept by IsSaveOnlyTraceProperty_Changed.
            if (base.CurrentItem.IsSaveOnlyTrace == TraceSaveMode.TraceOnly)
            {
                base.CurrentItem.GenerateTrace = true;
            }
            else
            {
                base.CurrentItem.GenerateTrace = false;
            }
        }

        /// <summary>
        /// Keeps GenerateTrace true exactly when the user picks TraceOnly, wrapped in its own edit.
        /// </summary>
        private void IsSaveOnlyTraceProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<CopyToSettings, CopyToSettingsView, TraceSaveMode> e)
        {
            base.CurrentItem.BeginEdit();
            base.CurrentItem.GenerateTrace = e.CurrentValue == TraceSaveMode.TraceOnly;
            base.CurrentItem.EndEdit();
        }

        /// <summary>
        /// For typed search, the query is limited to the destination sheet's kind and the source
        /// geometry type, using the criteria text. For a drop-down, all kinds of the sheet are
        /// loaded, with geometry limits from InitializeGeometryTypes. Other triggers leave the
        /// parameters untouched. Both paths read _destinationLookupSheet.
        /// </summary>
        private void CopyToModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupObjectBusinessKindFilter> e)
        {
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Search;
                e.Params.SheetBusinessKindId = _destinationLookupSheet.SheetBusinessKind.Id;
                e.Params.GeometryType = base.CurrentItem.SourceGeometryType;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                return;
            }

            if (e.CurrentTrigger == InitializeTrigger.DropDown)
            {
                e.Params.LoadingLevel = LoadingLevel.Full;
                e.Params.SheetBusinessKindId = _destinationLookupSheet.SheetBusinessKind.Id;
                InitializeGeometryTypes(e.Params);
            }
        }

        /// <summary>
        /// Typed search uses the criteria text at Search level. Opening the drop-down loads fully.
        /// Other triggers keep the defaults.
        /// </summary>
        private void CopyToModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupHarvestYearFilter> e)
        {
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Search;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                return;
            }

            if (e.CurrentTrigger == InitializeTrigger.DropDown)
            {
                e.Params.LoadingLevel = LoadingLevel.Full;
            }
        }

        /// <summary>
        /// In mobile mode with a non-empty sync basket, farms are limited to the basket's farm
        /// groups. This runs before the early return, so it applies to search and drop-down alike.
        /// </summary>
        private void CopyToModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupFarmFilter> e)
        {
            if (OrganismMobilityModeManager.CurrentMode == OrganismMobilityMode.Mobile
                && !EnumerableHelper.IsNullOrEmpty(SyncSettings.SyncBasketFarmGroupIds))
            {
                e.Params.SyncBasketFarmGroupIds = SyncSettings.SyncBasketFarmGroupIds;
            }

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Search;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                return;
            }

            if (e.CurrentTrigger == InitializeTrigger.DropDown)
            {
                e.Params.LoadingLevel = LoadingLevel.Full;
            }
        }

        /// <summary>
        /// Outside map mode the sheet lookup keeps its defaults. In map mode, IdsToLoad limits
        /// every query to the parameters' DestinationSheetIds. The level starts at Minimal and is
        /// raised to Search or Full by the branches below.
        /// </summary>
        private void CopyToModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupSheetFilter> e)
        {
            if (!IsMapMode)
            {
                return;
            }

            e.Params.LoadingLevel = LoadingLevel.Minimal;
            e.Params.IdsToLoad = new HashSet<Guid>(_copyToParameters.DestinationSheetIds);

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Search;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                return;
            }

            if (e.CurrentTrigger == InitializeTrigger.DropDown)
            {
                e.Params.LoadingLevel = LoadingLevel.Full;
            }
        }

        /// <summary>
        /// Same mobile basket restriction and search or drop-down handling as the farm lookup.
        /// </summary>
        private void CopyToModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupFarmGroupFilter> e)
        {
            if (OrganismMobilityModeManager.CurrentMode == OrganismMobilityMode.Mobile
                && !EnumerableHelper.IsNullOrEmpty(SyncSettings.SyncBasketFarmGroupIds))
            {
                e.Params.SyncBasketFarmGroupIds = SyncSettings.SyncBasketFarmGroupIds;
            }

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Search;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                return;
            }

            if (e.CurrentTrigger == InitializeTrigger.DropDown)
            {
                e.Params.LoadingLevel = LoadingLevel.Full;
            }
        }

        /// <summary>
        /// An error-level footer notification blocks the command. Other levels leave CanExecute as
        /// it is.
        /// </summary>
        private void CopyToModule_Notified(object sender, SheetFooterNotifierEventArgs e)
        {
            if (e.NotifierLevel == FooterNotifierLevel.Error)
            {
                e.CanExecute = false;
            }
        }

        /// <summary>
        /// Sampling sheets accept only the source geometry type. Other sheets switch to an explicit
        /// ObjectKinds list: Polygon when IsGeometryCompatibleWithPolygon holds, then the source
        /// type. Example: a Circle source on a Plot sheet gives [Polygon, Circle]. A source type
        /// other than circle, ellipse or rectangle gives just that type.
        /// </summary>
        private void InitializeGeometryTypes(LookupObjectBusinessKindFilter filter)
        {
            if (_destinationLookupSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Sampling)
            {
                filter.GeometryType = base.CurrentItem.SourceGeometryType;
                return;
            }

            filter.AllType = true;
            filter.ObjectKinds = new List<GeometryType>();
            if (IsGeometryCompatibleWithPolygon)
            {
                filter.ObjectKinds.Add(GeometryType.Polygon);
            }
            filter.ObjectKinds.Add(base.CurrentItem.SourceGeometryType);
        }

        /// <summary>
        /// The order matters. The new sheet is loaded before UpdateLookups, which reads it.
        /// Mappings are cached under the old id before the new ones replace
        /// CurrentItem.ExternalVarMappings. The right is computed last, after UpdateLookups has
        /// reset DestinationObjectBusinessKindId.
        /// </summary>
        private void SheetIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<CopyToSettings, CopyToSettingsView, Guid> e)
        {
            _destinationLookupSheet = base.InstanceFor<LookupSheetDataProvider>(LookupSheetDataProvider.Description).GetEntity(e.CurrentValue);
            UpdateLookups();
            SaveExternalVariablesMapping(e.OldValue);
            SetExternalVariablesMapping(e.CurrentValue);
            ExternalVariablesRightType = ComputeExternalVariablesRightType();
        }

        /// <summary>
        /// Plot and Islet sheets get a resource label; other kinds get an empty concept name. The
        /// sheet's kind and name are also copied into the item inside the same edit.
        /// </summary>
        private void UpdateConceptName()
        {
            base.CurrentItem.BeginEdit();
            switch (_destinationLookupSheet.SheetBusinessKind.SheetBusinessKindKind)
            {
                case SheetBusinessKindKind.Plot:
                    base.CurrentItem.ConceptName = ApplicationResources.Instance.GetString("Core.Map.SideBar.Copy.CopyToForm.GenerateFields");
                    break;
                case SheetBusinessKindKind.Islet:
                    base.CurrentItem.ConceptName = ApplicationResources.Instance.GetString("Core.Map.SideBar.Copy.CopyToForm.GenerateIslets");
                    break;
                default:
                    base.CurrentItem.ConceptName = string.Empty;
                    break;
            }
            base.CurrentItem.DestinationSheetKindKind = _destinationLookupSheet.SheetBusinessKind.SheetBusinessKindKind;
            base.CurrentItem.DestinationSheetName = _destinationLookupSheet.Name;
            base.CurrentItem.EndEdit();
        }

        /// <summary>
        /// The destination farm defaults to the source farm only when there is exactly one; with
        /// zero or several it is cleared. This overwrites any earlier choice on every sheet change.
        /// A set farm is then loaded at Minimal level into the farm lookup provider.
        /// </summary>
        private void UpdateLookupFarm()
        {
            FarmOverrideRightType = ComputeFarmOverrideRightType();

            base.CurrentItem.BeginEdit();
            if (_copyToParameters.CopyToSettings.SourceFarmIds.Count == 1)
            {
                base.CurrentItem.DestinationFarmId = _copyToParameters.CopyToSettings.SourceFarmIds[0];
            }
            else
            {
                base.CurrentItem.DestinationFarmId = Guid.Empty;
            }
            base.CurrentItem.EndEdit();

            if (base.CurrentItem.DestinationFarmId != Guid.Empty)
            {
                BusinessResult result;
                LookupFarmFilter filter = new LookupFarmFilter();
                filter.LoadingLevel = LoadingLevel.Minimal;
                filter.IdsToLoad = new HashSet<Guid>();
                filter.IdsToLoad.Add(base.CurrentItem.DestinationFarmId);
                base.InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntities(filter, out result);
            }
        }

        /// <summary>
        /// The farm group is defaulted when there is exactly one source group and the sheet is
        /// absent or not linked at organism level; otherwise it is cleared. The provider load runs
        /// even when the id is Guid.Empty.
        /// </summary>
        private void UpdateLookupFarmGroup()
        {
            FarmGroupOverrideRightType = ComputeFarmGroupOverrideRightType();

            base.CurrentItem.BeginEdit();
            if (_copyToParameters.CopyToSettings.SourceFarmGroupIds.Count == 1
                && (_destinationLookupSheet == null || _destinationLookupSheet.RightLinkLevel != RightLinkLevel.Organism))
            {
                base.CurrentItem.DestinationFarmGroupId = _copyToParameters.CopyToSettings.SourceFarmGroupIds[0];
            }
            else
            {
                base.CurrentItem.DestinationFarmGroupId = Guid.Empty;
            }
            base.CurrentItem.EndEdit();

            BusinessResult result;
            LookupFarmGroupFilter filter = new LookupFarmGroupFilter();
            filter.LoadingLevel = LoadingLevel.Minimal;
            filter.IdsToLoad = new HashSet<Guid>();
            filter.IdsToLoad.Add(base.CurrentItem.DestinationFarmGroupId);
            base.InstanceFor<LookupFarmGroupDataProvider>(LookupFarmGroupDataProvider.Description).GetEntities(filter, out result);
        }

        /// <summary>
        /// Replaces the sheet entity's ObjectBusinessKinds with those matching the source geometry,
        /// plus polygon kinds when compatible. It then loads the lookup and preselects the first
        /// remaining kind. If none remain, FirstOrDefault yields Guid.Empty. Example: a Rectangle
        /// source on a Plot sheet keeps the Rectangle and Polygon kinds.
        /// </summary>
        private void UpdateLookupObjectBusinessKind()
        {
            ObjectBusinessKindOverrideRightType = ComputeObjectBusinessKindOverrideRightType();

            _destinationLookupSheet.SheetBusinessKind.ObjectBusinessKinds = new ObjectBusinessKindCollection(
                _destinationLookupSheet.SheetBusinessKind.ObjectBusinessKinds.Where(ob =>
                    ob.GeometryType == base.CurrentItem.SourceGeometryType
                    || (ob.GeometryType == GeometryType.Polygon && IsGeometryCompatibleWithPolygon)));

            LookupObjectBusinessKindFilter filter = new LookupObjectBusinessKindFilter();
            filter.LoadingLevel = LoadingLevel.Full;
            filter.SheetBusinessKindId = _destinationLookupSheet.SheetBusinessKind.Id;
            InitializeGeometryTypes(filter);
            // Intervention sheets restrict the lookup to visible object kinds.
            if (_destinationLookupSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Intervention)
            {
                filter.VisibleOnly = true;
            }

            BusinessResult result;
            base.InstanceFor<LookupObjectBusinessKindDataProvider>(LookupObjectBusinessKindDataProvider.Description).GetEntities(filter, out result);

            base.CurrentItem.BeginEdit();
            base.CurrentItem.DestinationObjectBusinessKindId = _destinationLookupSheet.SheetBusinessKind.ObjectBusinessKinds
                .Select(item => item.Id)
                .FirstOrDefault();
            base.CurrentItem.EndEdit();
        }

        /// <summary>
        /// In map mode with a virtual source sheet, the lookup items are the distinct property keys
        /// of the selected items, sorted. Otherwise the lookup is reset to an empty list.
        /// </summary>
        private void InitExternalVariablesLookup()
        {
            List<ExternalVariable> variables = new List<ExternalVariable>();
            if (IsMapMode)
            {
                SheetRef sourceSheet = _mapEngine.Content.Map.Sheets.Get(_copyToParameters.CopyToSettings.SourceSheetId);
                IVirtualSheetSource virtualSource = sourceSheet.VirtualSource as IVirtualSheetSource;
                if (virtualSource != null)
                {
                    List<string> names = _mapEngine.Content.Selection
                        .SelectMany(item => virtualSource.Content.Items[item.Id].Properties)
                        .Select(item => item.Key)
                        .Distinct()
                        .OrderBy(item => item)
                        .ToList();
                    variables.AddRange(names.Select(item => new ExternalVariable(item)));
                }
            }
            base.InstanceFor<LookupExternalVariableDataProvider>(LookupExternalVariableDataProvider.Description).Reset(variables);
        }

        /// <summary>
        /// The destination year copies the source harvest year, or is Guid.Empty when there is
        /// none. It is then loaded at Minimal level into the application harvest year provider.
        /// </summary>
        private void UpdateLookupHarvestYear()
        {
            HarvestYearOverrideRightType = ComputeHarvestYearOverrideRightType();

            base.CurrentItem.BeginEdit();
            if (!GuidHelper.IsNullOrEmpty(_copyToParameters.CopyToSettings.SourceHarvestYearId))
            {
                base.CurrentItem.DestinationHarvestYearId = _copyToParameters.CopyToSettings.SourceHarvestYearId;
            }
            else
            {
                base.CurrentItem.DestinationHarvestYearId = Guid.Empty;
            }
            base.CurrentItem.EndEdit();

            BusinessResult result;
            LookupHarvestYearFilter filter = new LookupHarvestYearFilter();
            filter.LoadingLevel = LoadingLevel.Minimal;
            filter.IdsToLoad = new HashSet<Guid>();
            filter.IdsToLoad.Add(base.CurrentItem.DestinationHarvestYearId);
            base.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntities(filter, out result);
        }

        /// <summary>
        /// Map mode: writable only for sheets linked at farm level. Non-map mode: writable only
        /// when the concept id equals 1.
        /// </summary>
        private RightType ComputeFarmOverrideRightType()
        {
            if (IsMapMode)
            {
                if (_destinationLookupSheet == null)
                {
                    return RightType.None;
                }
                if (_destinationLookupSheet.RightLinkLevel == RightLinkLevel.Farm)
                {
                    return RightType.Write;
                }
                return RightType.None;
            }

            if (_copyToParameters.CopyToSettings.DestinationConceptId == 1)
            {
                return RightType.Write;
            }
            return RightType.None;
        }

        /// <summary>
        /// Writable only in map mode, for farm-group-linked sheets, and when function "127" grants
        /// Write. Both conditions must hold.
        /// </summary>
        private RightType ComputeFarmGroupOverrideRightType()
        {
            if (IsMapMode)
            {
                if (_destinationLookupSheet == null)
                {
                    return RightType.None;
                }
                if (_destinationLookupSheet.RightLinkLevel == RightLinkLevel.FarmGroup
                    && FunctionManager.Instance.GetFunction("127").RightType == RightType.Write)
                {
                    return RightType.Write;
                }
                return RightType.None;
            }
            return RightType.None;
        }

        /// <summary>
        /// Every sheet kind must appear in the switch. A kind missing from both groups throws
        /// ArgumentOutOfRangeException, so a new enum member needs a case here.
        /// </summary>
        private RightType ComputeObjectBusinessKindOverrideRightType()
        {
            if (!IsMapMode || _destinationLookupSheet == null)
            {
                return RightType.None;
            }

            switch (_destinationLookupSheet.SheetBusinessKind.SheetBusinessKindKind)
            {
                case SheetBusinessKindKind.Free:
                case SheetBusinessKindKind.Plot:
                case SheetBusinessKindKind.Islet:
                case SheetBusinessKindKind.Cadastre:
                case SheetBusinessKindKind.Pac:
                case SheetBusinessKindKind.Soil:
                case SheetBusinessKindKind.Yield:
                case SheetBusinessKindKind.Biomass:
                case SheetBusinessKindKind.Satellite:
                case SheetBusinessKindKind.Drainage:
                case SheetBusinessKindKind.Irrigation:
                case SheetBusinessKindKind.Hedge:
                case SheetBusinessKindKind.EcologicalFocusArea:
                case SheetBusinessKindKind.Buffer:
                case SheetBusinessKindKind.Erosion:
                case SheetBusinessKindKind.Landscape:
                case SheetBusinessKindKind.Water:
                case SheetBusinessKindKind.Building:
                case SheetBusinessKindKind.Road:
                case SheetBusinessKindKind.Zoning:
                    return RightType.None;
                case SheetBusinessKindKind.Sampling:
                case SheetBusinessKindKind.Modulation:
                case SheetBusinessKindKind.Observation:
                case SheetBusinessKindKind.Trap:
                case SheetBusinessKindKind.Intervention:
                case SheetBusinessKindKind.Custom:
                    return RightType.Write;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Map mode follows IsHarvestYearRequired. Non-map mode mirrors the farm rule and is
        /// writable only for concept id 1.
        /// </summary>
        private RightType ComputeHarvestYearOverrideRightType()
        {
            if (IsMapMode)
            {
                if (_destinationLookupSheet == null)
                {
                    return RightType.None;
                }
                if (IsHarvestYearRequired(_destinationLookupSheet.SheetBusinessKind.SheetBusinessKindKind))
                {
                    return RightType.Write;
                }
                return RightType.None;
            }

            if (_copyToParameters.CopyToSettings.DestinationConceptId == 1)
            {
                return RightType.Write;
            }
            return RightType.None;
        }

        /// <summary>
        /// Read while map mode has no sheet yet, Write for Plot and Islet sheets, None for other
        /// kinds and outside map mode.
        /// </summary>
        private RightType ComputeParametersOverrideRightType()
        {
            if (IsMapMode)
            {
                if (_destinationLookupSheet == null)
                {
                    return RightType.Read;
                }
                if (_destinationLookupSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Plot
                    || _destinationLookupSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Islet)
                {
                    return RightType.Write;
                }
                return RightType.None;
            }
            return RightType.None;
        }

        /// <summary>
        /// Circle, ellipse and rectangle sources may also use polygon object kinds, except on
        /// Sampling sheets. Requires _destinationLookupSheet to be non-null.
        /// </summary>
        private bool IsGeometryCompatibleWithPolygon
        {
            get
            {
                return _destinationLookupSheet.SheetBusinessKind.SheetBusinessKindKind != SheetBusinessKindKind.Sampling
                    && (base.CurrentItem.SourceGeometryType == GeometryType.Circle
                        || base.CurrentItem.SourceGeometryType == GeometryType.Ellipse
                        || base.CurrentItem.SourceGeometryType == GeometryType.Rectangle);
            }
        }

        /// <summary>
        /// Stores each view's Entity, whereas the OK handler reads UpdatingEntity. Overwrites any
        /// earlier entry for the same sheet id.
        /// </summary>
        private void SaveExternalVariablesMapping(Guid sheetId)
        {
            List<ExternalVariableMapping> mappings = base.CurrentItem.ExternalVarMappings
                .Select(item => item.Entity)
                .ToList();
            _extVerMappingBySheetId[sheetId] = mappings;
        }

        /// <summary>
        /// On a cache hit the cached list is reused as is, with no service call. On a miss, one
        /// unnamed mapping is built per variable available for the sheet's kind (an empty list if
        /// the sheet is not found). Saved names are then loaded, those unknown to the lookup are
        /// cleared, and the rest are assigned. The result is not added to the cache here.
        /// </summary>
        private void SetExternalVariablesMapping(Guid sheetId)
        {
            List<ExternalVariableMapping> mappings;
            if (!_extVerMappingBySheetId.TryGetValue(sheetId, out mappings))
            {
                LookupSheet sheet = base.InstanceFor<LookupSheetDataProvider>(LookupSheetDataProvider.Description)
                    .GetEntity(sheetId);
                mappings = sheet == null
                    ? new List<ExternalVariableMapping>()
                    : ExternalVarHelper.GetAvailableVariables(sheet.SheetBusinessKind.SheetBusinessKindKind)
                        .Select(item => new ExternalVariableMapping(item, null))
                        .ToList();
            }

            // ContainsKey is false exactly when the lookup above missed. A zero count skips the
            // service when the sheet offers no variables.
            if (mappings.Count != 0 && !_extVerMappingBySheetId.ContainsKey(sheetId))
            {
                BusinessResult<List<ExternalVariableMapping>> savedMappings = ServiceProviderHelper<IExternalVarMappingSettingsService>.Instance.Load(sheetId);
                base.CheckBusinessResult(savedMappings);
                ExternalVarHelper.ClearUnknownExternalVarNames(savedMappings.Value, base.InstanceFor<LookupExternalVariableDataProvider>(LookupExternalVariableDataProvider.Description).Items);
                ExternalVarHelper.AssignExternalVarNames(savedMappings.Value, mappings);
            }

            SetExternalVariablesMapping(mappings);
        }

        /// <summary>
        /// Puts every view into edit and then cancels on the collection, discarding pending edits
        /// before the list is replaced without opening an edit on the item.
        /// </summary>
        private void SetExternalVariablesMapping(List<ExternalVariableMapping> mappings)
        {
            foreach (ExternalVariableMappingView mappingView in base.CurrentItem.ExternalVarMappings)
            {
                mappingView.BeginEdit();
            }
            base.CurrentItem.ExternalVarMappings.CancelEdit();
            base.CurrentItem.SetValueWithoutEdit(CopyToSettingsView.ExternalVarMappingsProperty, mappings);
        }

        /// <summary>
        /// Write only when all of these hold: map mode, a virtual source sheet, a destination sheet
        /// id, a Modulation sheet, and a ModulationZone object kind. The || operator
        /// short-circuits, so the provider lookups run only after the earlier checks pass.
        /// </summary>
        private RightType ComputeExternalVariablesRightType()
        {
            if (!IsMapMode
                || !(_mapEngine.Content.Map.Sheets.Get(_copyToParameters.CopyToSettings.SourceSheetId).VirtualSource is IVirtualSheetSource)
                || GuidHelper.IsNullOrEmpty(base.CurrentItem.DestinationSheetId)
                || base.InstanceFor<LookupSheetDataProvider>(LookupSheetDataProvider.Description).GetEntity(base.CurrentItem.DestinationSheetId).SheetBusinessKind.SheetBusinessKindKind != SheetBusinessKindKind.Modulation
                || base.InstanceFor<LookupObjectBusinessKindDataProvider>(LookupObjectBusinessKindDataProvider.Description).GetEntity(base.CurrentItem.DestinationObjectBusinessKindId).ObjectKind != ObjectKind.ModulationZone)
            {
                return RightType.None;
            }
            return RightType.Write;
        }

        /// <summary>
        /// Backing stores for the public right-type properties, registered under the same names as
        /// those properties.
        /// </summary>
        public static readonly ViewBase<ItemOfEntity<CopyToSettings>>.ViewValueProperty<CopyToModule, RightType> FarmOverrideRightTypeProperty =
            new ViewBase<ItemOfEntity<CopyToSettings>>.ViewValueProperty<CopyToModule, RightType>("FarmOverrideRightType");

        public static readonly ViewBase<ItemOfEntity<CopyToSettings>>.ViewValueProperty<CopyToModule, RightType> SheetOverrideRightTypeProperty =
            new ViewBase<ItemOfEntity<CopyToSettings>>.ViewValueProperty<CopyToModule, RightType>("SheetOverrideRightType");

        public static readonly ViewBase<ItemOfEntity<CopyToSettings>>.ViewValueProperty<CopyToModule, RightType> ConceptOverrideRightTypeProperty =
            new ViewBase<ItemOfEntity<CopyToSettings>>.ViewValueProperty<CopyToModule, RightType>("ConceptOverrideRightType");

        public static readonly ViewBase<ItemOfEntity<CopyToSettings>>.ViewValueProperty<CopyToModule, RightType> FarmGroupOverrideRightTypeProperty =
            new ViewBase<ItemOfEntity<CopyToSettings>>.ViewValueProperty<CopyToModule, RightType>("FarmGroupOverrideRightType");

        public static readonly ViewBase<ItemOfEntity<CopyToSettings>>.ViewValueProperty<CopyToModule, RightType> ObjectBusinessKindOverrideRightTypeProperty =
            new ViewBase<ItemOfEntity<CopyToSettings>>.ViewValueProperty<CopyToModule, RightType>("ObjectBusinessKindOverrideRightType");

        public static readonly ViewBase<ItemOfEntity<CopyToSettings>>.ViewValueProperty<CopyToModule, RightType> HarvestYearOverrideRightTypeProperty =
            new ViewBase<ItemOfEntity<CopyToSettings>>.ViewValueProperty<CopyToModule, RightType>("HarvestYearOverrideRightType");

        public static readonly ViewBase<ItemOfEntity<CopyToSettings>>.ViewValueProperty<CopyToModule, RightType> ParametersOverrideRightTypeProperty =
            new ViewBase<ItemOfEntity<CopyToSettings>>.ViewValueProperty<CopyToModule, RightType>("ParametersOverrideRightType");

        public static readonly ViewBase<ItemOfEntity<CopyToSettings>>.ViewValueProperty<CopyToModule, RightType> ExternalVariablesRightTypeProperty =
            new ViewBase<ItemOfEntity<CopyToSettings>>.ViewValueProperty<CopyToModule, RightType>("ExternalVariablesRightType");
    }
}
