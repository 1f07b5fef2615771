namespace Lanlavik.PV.Core.Equipment
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Equipment;
    using Lanlavik.PV.Common.List.Unit;
    using Lanlavik.PV.Common.Right;
    using Lanlavik.PV.Common.Settings;
    using Lanlavik.PV.Common.Third.Company;
    using Lanlavik.PV.Common.Third.Farm;
    using Lanlavik.PV.Core.Equipment.InputEquipment;
    using Lanlavik.PV.Core.List;
    using Lanlavik.PV.Core.List.HarvestYear;
    using Lanlavik.PV.Core.List.Unit;
    using Lanlavik.PV.Core.UIEntityForm;
    using Lanlavik.ServiceModel;
    using Lanlavik.Windows;
    using Lanlavik.Windows.Controls;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;
    using Lanlavik.Windows.Input;
    using Lanlavik.Windows.Lookups;
    using Lanlavik.Windows.Rights;

    /// <summary>
    /// The equipment screen's own state, commands and handlers that its other pieces register: the mode (company, farm or
    /// creation from a lookup), the harvest year the repartition and maintenance tabs show, their footers, the commands
    /// of those tabs, the save, the default values and the checks of an equipment.
    /// </summary>
    public partial class InputEquipmentModule
    {
        #region Fields

        /// <summary>Ratio applied to the maintenance figures of the footer (the whole of them).</summary>
        private static decimal _ratio;

        /// <summary>Repartition shares are kept as fractions of one and shown as percentages.</summary>
        private static readonly decimal _percent = 100m;

        /// <summary>Whether the farm cache the repartitions need is filled (it is filled again until set).</summary>
        private bool _hasLoadedCachesForRepartitions;

        /// <summary>Set when a repartition share changed: the maintenance costs are computed again with the shares being
        /// edited the next time the maintenance tab is shown.</summary>
        private bool _needComputeMaintenance;

        /// <summary>The module editing one maintenance of the current equipment in a modal form.</summary>
        private readonly InputEquipmentMaintenanceModule _equipmentMaintenanceModule;

        private bool _showMaintenanceTabItem;
        private bool _lockFarmGroup;

        #endregion

        #region View properties

        public static readonly ViewValueProperty<Windows.Data.ListOfEntities<Common.Equipment.Equipment>, InputEquipmentModule, EquipmentMode> ModeProperty;
        public static readonly ViewValueProperty<InputEquipmentModule, Guid> CurrentHarvestYearIdProperty;
        public static readonly ViewValueProperty<InputEquipmentModule, string> RepartitionTotalFooterProperty;
        public static readonly ViewValueProperty<InputEquipmentModule, string> RepartitionPercentageFooterProperty;
        public static readonly ViewValueProperty<InputEquipmentModule, string> TotalMaintenanceOperationProperty;
        public static readonly ViewValueProperty<InputEquipmentModule, string> MaintenanceFooterCostLabelProperty;
        public static readonly ViewValueProperty<InputEquipmentModule, string> TotalCostProperty;
        public static readonly ViewValueProperty<InputEquipmentModule, decimal> TotalMaintenanceDurationProperty;
        public static readonly ViewCommandProperty<InputEquipmentModule> CreateEquipmentMaintenanceCommandProperty;
        public static readonly ViewCommandProperty<InputEquipmentModule> ComputeEquipmentRepartitionCommandProperty;
        public static readonly ViewCommandProperty<InputEquipmentModule> PreviousHarvestYearCommandProperty;
        public static readonly ViewCommandProperty<InputEquipmentModule> NextHarvestYearCommandProperty;
        public static readonly ViewCommandProperty<InputEquipmentModule> EquipmentMaintenanceUpdateCommandProperty;
        public static readonly ViewCommandProperty<InputEquipmentModule> EquipmentMaintenanceDuplicateCommandProperty;

        /// <summary>Which equipments the screen works on (company, farm, or one created from a lookup).</summary>
        public EquipmentMode Mode
        {
            get => GetValue(ModeProperty);
            set => SetValue(ModeProperty, value);
        }

        /// <summary>The harvest year whose repartitions and maintenances are shown.</summary>
        public Guid CurrentHarvestYearId
        {
            get => GetValue(CurrentHarvestYearIdProperty);
            set => SetValue(CurrentHarvestYearIdProperty, value);
        }

        /// <summary>The footer of the maintenance tab: how many maintenances the harvest year holds.</summary>
        public string TotalMaintenanceOperation
        {
            get => GetValue(TotalMaintenanceOperationProperty);
            set => SetValue(TotalMaintenanceOperationProperty, value);
        }

        /// <summary>The label of the cost in the maintenance footer (empty without a right on the costs).</summary>
        public string MaintenanceFooterCostLabel
        {
            get => GetValue(MaintenanceFooterCostLabelProperty);
            set => SetValue(MaintenanceFooterCostLabelProperty, value);
        }

        /// <summary>The footer of the maintenance tab: the cost of the maintenances of the harvest year.</summary>
        public string TotalCost
        {
            get => GetValue(TotalCostProperty);
            set => SetValue(TotalCostProperty, value);
        }

        /// <summary>The footer of the maintenance tab: the duration of the maintenances of the harvest year.</summary>
        public decimal TotalMaintenanceDuration
        {
            get => GetValue(TotalMaintenanceDurationProperty);
            set => SetValue(TotalMaintenanceDurationProperty, value);
        }

        /// <summary>Whether the maintenance tab is shown (not for an equipment created from a lookup, not saved yet).</summary>
        public bool ShowMaintenanceTabItem
        {
            get => _showMaintenanceTabItem;
            set
            {
                _showMaintenanceTabItem = value;
                RaisePropertyChanged(nameof(ShowMaintenanceTabItem));
            }
        }

        /// <summary>Whether the farm group of the equipment may not be changed (set by the screen that asks for a new
        /// equipment in a given farm group).</summary>
        public bool LockFarmGroup
        {
            get => _lockFarmGroup;
            set
            {
                _lockFarmGroup = value;
                RaisePropertyChanged(nameof(LockFarmGroup));
                RaisePropertyChanged(nameof(FarmGroupOverrideRightType));
            }
        }

        /// <summary>The right on the farm groups (the screen's farm group filter and the equipment's farm group): none on
        /// the company screen, the right of the farm group display of the function otherwise, read only while the farm
        /// group is locked.</summary>
        [DependOn("Mode")]
        public Lanlavik.Rights.RightType FarmGroupOverrideRightType
        {
            get
            {
                if (Mode == EquipmentMode.Company)
                {
                    return Lanlavik.Rights.RightType.None;
                }

                Lanlavik.Rights.RightType farmGroupRight = FunctionManagerClientHelper.GetFarmGroupDisplayInfo(FunctionManager.Instance, FunctionId).FarmGroupRightType;
                return farmGroupRight != Lanlavik.Rights.RightType.None && LockFarmGroup ? Lanlavik.Rights.RightType.ReadOnly : farmGroupRight;
            }
        }

        /// <summary>The right on the companies (the screen's company filter and the equipment's company): the right on the
        /// companies on the company screen, none otherwise.</summary>
        [DependOn("Mode")]
        public Lanlavik.Rights.RightType CompanyDataOverrideRightType
        {
            get
            {
                return Mode == EquipmentMode.Company ? FunctionManager.Instance.GetFunction("CompanyMaster").RightType : Lanlavik.Rights.RightType.None;
            }
        }

        /// <summary>The filter settings a new equipment takes its owner and harvest year from when the screen is opened
        /// outside the business filter (from a lookup).</summary>
        public DefaultFilterSettings EquipmentDefaultFilterSettings { get; set; }

        public ViewCommand CreateEquipmentMaintenanceCommand => GetValue(CreateEquipmentMaintenanceCommandProperty);

        public ViewCommand ComputeEquipmentRepartitionCommand => GetValue(ComputeEquipmentRepartitionCommandProperty);

        public ViewCommand PreviousHarvestYearCommand => GetValue(PreviousHarvestYearCommandProperty);

        public ViewCommand NextHarvestYearCommand => GetValue(NextHarvestYearCommandProperty);

        public ViewCommand EquipmentMaintenanceUpdateCommand => GetValue(EquipmentMaintenanceUpdateCommandProperty);

        public ViewCommand EquipmentMaintenanceDuplicateCommand => GetValue(EquipmentMaintenanceDuplicateCommandProperty);

        /// <summary>The function of the screen: company equipments (29), else farm equipments (30).</summary>
        private string FunctionId => Mode == EquipmentMode.Company ? "29" : "30";

        /// <summary>The filter settings new equipments and the harvest year start from.</summary>
        private DefaultFilterSettings CurrentDefaultFilterSettings => EquipmentDefaultFilterSettings ?? PVContextManager.DefaultFilterSettings;

        #endregion

        #region Commands

        private static void CreateEquipmentMaintenanceCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputEquipmentModule> e)
        {
            // A maintenance is made for a saved equipment only.
            e.CanExecute = e.EntityView.CurrentItems.CurrentItem != null && !e.EntityView.CurrentItems.CurrentItem.IsAdding;
        }

        private static void CreateEquipmentMaintenanceCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputEquipmentModule> e)
        {
            e.EntityView.EditMaintenance(null, false);
        }

        private static void ComputeEquipmentRepartitionCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputEquipmentModule> e)
        {
            // Only the equipments of a farm group are shared among its farms.
            EquipmentView current = e.EntityView.CurrentItems.CurrentItem;
            e.CanExecute = current != null && !current.IsAdding && current.CompanyId.IsNullOrEmpty() && !GuidHelper.IsNullOrEmpty(e.EntityView.CurrentHarvestYearId);
        }

        private static void ComputeEquipmentRepartitionCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputEquipmentModule> e)
        {
            InputEquipmentModule module = e.EntityView;
            EquipmentView current = module.CurrentItems.CurrentItem;
            // The service computes the shares of the harvest year again; they are then loaded again into the tab.
            module.CheckBusinessResult(ServiceProviderHelper<IInputEquipmentService>.Instance.ComputeRepartition(new EquipmentRepartitionFilter
            {
                EquipmentIds = new List<Guid> { current.Id },
                HarvestYearId = module.CurrentHarvestYearId
            }));
            module.LoadRepartitionData([current.Entity]);
            module._needComputeMaintenance = true;
        }

        private static void PreviousHarvestYearCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputEquipmentModule> e)
        {
            e.CanExecute = e.EntityView.HarvestYearNavigationCanExecute(NavigationMode.Previous);
        }

        private static void PreviousHarvestYearCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputEquipmentModule> e)
        {
            e.EntityView.HarvestYearNavigationExecute(NavigationMode.Previous);
        }

        private static void NextHarvestYearCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputEquipmentModule> e)
        {
            e.CanExecute = e.EntityView.HarvestYearNavigationCanExecute(NavigationMode.Next);
        }

        private static void NextHarvestYearCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputEquipmentModule> e)
        {
            e.EntityView.HarvestYearNavigationExecute(NavigationMode.Next);
        }

        private static void EquipmentMaintenanceUpdateOrDuplicateCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputEquipmentModule> e)
        {
            EquipmentView current = e.EntityView.CurrentItems.CurrentItem;
            e.CanExecute = current?.EquipmentMaintenances?.CurrentItem != null;
        }

        private static void EquipmentMaintenanceUpdateCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputEquipmentModule> e)
        {
            e.EntityView.UpdateMaintenance(e.EntityView.CurrentItems.CurrentItem.EquipmentMaintenances.CurrentItem);
        }

        private static void EquipmentMaintenanceDuplicateCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputEquipmentModule> e)
        {
            e.EntityView.EditMaintenance(e.EntityView.CurrentItems.CurrentItem.EquipmentMaintenances.CurrentItem, true);
        }

        /// <summary>Whether the harvest year before (after) the current one is known.</summary>
        private bool HarvestYearNavigationCanExecute(NavigationMode navigationMode)
        {
            if (GuidHelper.IsNullOrEmpty(CurrentHarvestYearId))
                return false;

            LookupHarvestYearDataProvider provider = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription);
            return navigationMode == NavigationMode.Previous
                ? !provider.IsFirstHarvestYear(CurrentHarvestYearId, true)
                : !provider.IsLastHarvestYear(CurrentHarvestYearId, true);
        }

        /// <summary>Moves to the harvest year before (after) the current one.</summary>
        private void HarvestYearNavigationExecute(NavigationMode navigationMode)
        {
            CurrentHarvestYearId = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetHarvestYear(CurrentHarvestYearId, navigationMode, true);
        }

        #endregion

        #region Handlers

        private static void InputEquipmentModule_InitializeLookupUnit(object sender, InitializeLookupModuleEventArgs<LookupUnitFilter> e)
        {
            // A capacity is a volume or a weight.
            e.Params.UnitUsageKinds = UnitUsageKinds.VolumeOrWeight;

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Filter;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                return;
            }

            if (e.CurrentTrigger == InitializeTrigger.EditingEntering)
            {
                e.Params.LoadingLevel = LoadingLevel.EntityToEdit;
            }
        }

        /// <summary>
        /// Adding and deleting equipments need more than the consultation of the screen's function; the rows of the
        /// maintenance and repartition tabs are handled by their own commands.
        /// </summary>
        private void Manager_PreviewCommandCanExecute(object sender, PreviewCommandEventArgs e)
        {
            if (e.Command.Equals(UIListModuleManager.AppendCommand) || e.Command.Equals(UIListModuleManager.DeleteCommand))
            {
                if (e.Parameter is ListView<EquipmentMaintenanceView> || e.Parameter is ListView<EquipmentRepartitionView>)
                {
                    e.CanExecute = true;
                }
                else
                {
                    e.CanExecute = !FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, FunctionId)
                        && !FunctionManagerClientHelper.IsRightTypeConsultation(FunctionManager.Instance, FunctionId);
                }
            }
        }

        /// <summary>
        /// Pending deletions run first; then the current equipment is added or updated (with its repartitions once
        /// their shares add up).
        /// </summary>
        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            BusinessResult businessResult = new BusinessResult();

            if (DeletedEntities.Count > 0)
            {
                new EquipmentDeleteManager(this).TryDeleteEntities(out businessResult);
            }

            EquipmentView current = CurrentItems.CurrentItem;
            if (current != null)
            {
                if (current.IsAdded)
                {
                    businessResult = ServiceProviderHelper<IInputEquipmentService>.Instance.AddEquipment(current.Entity, true);
                }
                else if (current.IsModified)
                {
                    EquipmentInfoLevels infoLevels = EquipmentInfoLevels.Equipment | EquipmentInfoLevels.EquipmentGuidance;
                    if (current.Entity.EquipmentRepartitions != null)
                    {
                        CheckTotalRepartition(current.Entity.EquipmentRepartitions.Where(item => item.HarvestYearId == CurrentHarvestYearId).ToList(), businessResult);
                        infoLevels |= EquipmentInfoLevels.EquipmentRepartitions;
                    }

                    if (!businessResult.HasViolations())
                    {
                        businessResult = ServiceProviderHelper<IInputEquipmentService>.Instance.UpdateEquipment(current.Entity, infoLevels, true);
                    }
                }
                else
                {
                    businessResult = new BusinessResult();
                }

                if (businessResult.HasViolations())
                {
                    current.ThrowBusinessResult(businessResult);
                }
            }

            e.Success = !businessResult.HasViolations();
        }

        /// <summary>A new equipment has no maintenance yet: the footer of the maintenance tab is computed again for it.</summary>
        private void EquipmentViewInstance_Initialized(object sender, EntityInstancePropertyInitializedEventArgs<Common.Equipment.Equipment, EquipmentView> e)
        {
            if (e.Trigger == EntityInstancePropertyInitializedTrigger.Loading)
            {
                return;
            }

            ComputeMaintenanceFooter();
        }

        /// <summary>A new equipment belongs to the company of the filter on the company screen, else to its farm group.</summary>
        private void EquipmentViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<Common.Equipment.Equipment, EquipmentView> e)
        {
            DefaultFilterSettings settings = CurrentDefaultFilterSettings;
            Guid farmGroupId = Guid.Empty;
            Guid companyId = Guid.Empty;
            if (Mode == EquipmentMode.Company)
            {
                companyId = settings?.CompanyIds?.Count == 1 ? settings.CompanyIds[0] : Guid.Empty;
            }
            else
            {
                farmGroupId = settings?.FarmGroupIds?.Count == 1 ? settings.FarmGroupIds[0] : Guid.Empty;
            }

            CheckBusinessResult(new EquipmentRule().InitializeDefaultValues(e.NewEntity, farmGroupId, companyId, _defaultImageId, FunctionManagerClientHelper.GetSolutionCountryCode()));
        }

        private void EquipmentViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<Common.Equipment.Equipment, EquipmentView> e)
        {
            BusinessResult validResult = new EquipmentRule().CheckRequiredFields(e.EntityView.UpdatingEntity, Mode,
                FunctionManagerClientHelper.GetFarmGroupDisplayInfo(FunctionManager.Instance, FunctionId).FarmGroupResourceKind);
            e.BusinessResult.Merge(validResult);
        }

        /// <summary>
        /// Changing the kind of an equipment drops what the new kind does not describe: the user confirms it, else the
        /// kind stays.
        /// </summary>
        private void EquipmentKindIdProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<Common.Equipment.Equipment, EquipmentView, int?> e)
        {
            if (!e.ProposedValue.HasValue || e.EntityView.IsAdding || e.EntityView.UpdatingEntity.EquipmentGuidance == null)
            {
                return;
            }

            List<EquipmentKindInfo> lostInfos = new EquipmentRule().CheckEquipmentKindChanging((EquipmentKindKinds)e.ProposedValue.Value, true, e.EntityView.UpdatingEntity);
            if (lostInfos.Count > 0)
            {
                e.CancelValue = DialogBox.Confirm(ApplicationResources.Instance.GetString("Core.Equipment.Message.EquipmentKindChangingWarning")) != MessageBoxResult.OK;
            }
        }

        /// <summary>An equipment with no capacity has no capacity unit either.</summary>
        private void CapacityProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Equipment.Equipment, EquipmentView, decimal?> e)
        {
            if (!e.CurrentValue.HasValue && e.EntityView.CapacityUnitId.HasValue)
            {
                e.EntityView.CapacityUnitId = null;
            }
        }

        /// <summary>The guidance of an equipment takes the defaults of its category: self-propelled or pulled.</summary>
        private void IsSelfPropelledProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Equipment.Equipment, EquipmentView, short?> e)
        {
            EquipmentCategory category = e.CurrentValue == 1 ? EquipmentCategory.SelfPropelled : EquipmentCategory.TractorPulledEquipment;
            e.EntityView.UpdatingEntity.EquipmentGuidance = new EquipmentRule().InitializeEquipmentGuidance(e.EntityView.Id, category);
        }

        private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<EquipmentView> e)
        {
            e.Message = new EquipmentDeleteManager(this).GetDeleteRequestMessage(false);
        }

        /// <summary>The repartitions and maintenances shown follow the harvest year, and so do their footers.</summary>
        private void CurrentHarvestYearIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Windows.Data.ListOfEntities<Common.Equipment.Equipment>, InputEquipmentModule, Guid> e)
        {
            _equipmentMaintenanceModule.CurrentHarvestYearId = CurrentHarvestYearId;
            if (CurrentItems?.CurrentItem != null)
            {
                CurrentItems.CurrentItem.EquipmentRepartitions?.Refresh();
                CurrentItems.CurrentItem.EquipmentMaintenances?.Refresh();
            }

            ComputeRepartitionFooter();
            ComputeMaintenanceFooter();
        }

        private void EquipmentMaintenancesProperty_PreviewFilter(object sender, PreviewFilterEventArgs<EquipmentMaintenanceView> e)
        {
            // Only the maintenances of the current harvest year are shown in the grid.
            e.Accept = e.EntityView.HarvestYearId == CurrentHarvestYearId;
        }

        private void InputEquipmentModule_InitializeLookupFarmGroup(object sender, InitializeLookupModuleEventArgs<LookupFarmGroupFilter> e)
        {
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Filter;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }

            // The lookup offers the farm groups of the filter, the equipment's own one preselected.
            e.Params.FarmGroupIds = CurrentDefaultFilterSettings?.FarmGroupIds;
            if (CurrentItems?.CurrentItem != null && !CurrentItems.CurrentItem.FarmGroupId.IsNullOrEmpty())
            {
                e.Params.SelectedKeys = [CurrentItems.CurrentItem.FarmGroupId.Value];
            }
        }

        private void InputEquipmentModule_InitializeLookupCompanyModule(object sender, InitializeLookupModuleEventArgs<LookupCompanyFilter> e)
        {
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Filter;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }

            // The companies of the filter are preselected.
            List<Guid> companyIds = CurrentDefaultFilterSettings?.CompanyIds;
            if (companyIds != null)
            {
                e.Params.SelectedKeys = new HashSet<Guid>(companyIds);
            }
        }

        /// <summary>A unit added from the capacity unit field becomes the capacity unit of the equipment.</summary>
        private void InputEquipmentModule_Notified(object sender, UnitFooterNotifierEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            switch (e.NotifierLevel)
            {
                case FooterNotifierLevel.IsNotifier:
                    e.CanExecute = true;
                    break;
                case FooterNotifierLevel.IsNotifierAndUpdater:
                    if (CurrentItems.CurrentItem != null)
                    {
                        InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).Invalidate();
                        CurrentItems.CurrentItem.BeginEdit();
                        CurrentItems.CurrentItem.CapacityUnitId = e.AddedEntityId;
                    }
                    break;
            }
        }

        #endregion

        #region Loading

        /// <summary>
        /// Loads the equipments of the screen's mode for its filter settings; the repartitions and maintenances shown are
        /// those of the filter's harvest year.
        /// </summary>
        public void LoadData()
        {
            DefaultFilterSettings settings = CurrentDefaultFilterSettings;
            var filter = new EquipmentFilter
            {
                EquipmentMode = Mode,
                EquipmentInfoLevels = EquipmentInfoLevels.Equipment | EquipmentInfoLevels.EquipmentGuidance,
                HarvestYearId = settings?.HarvestYearId,
                DefaultFilterSettings = settings
            };

            BusinessResult<EquipmentCollection> result = ServiceProviderHelper<IInputEquipmentService>.Instance.LoadEquipments(filter);
            if (CheckBusinessResult(result) && result.Value != null)
            {
                CurrentHarvestYearId = settings?.HarvestYearId ?? Guid.Empty;
                CurrentEntities.LoadFrom(result.Value);
            }
        }

        #endregion

        #region Repartitions and maintenances

        /// <summary>
        /// Checks that the shares of the current harvest year add up to the whole (equal shares rounded to four places,
        /// a third each, count as the whole); tells the user when they do not.
        /// </summary>
        public bool CheckTotalRepartition()
        {
            if (CurrentItems?.CurrentItem?.UpdatingEntity?.EquipmentRepartitions == null)
            {
                return true;
            }

            BusinessResult businessResult = new BusinessResult();
            CheckTotalRepartition(CurrentItems.CurrentItem.UpdatingEntity.EquipmentRepartitions.Where(item => item.HarvestYearId == CurrentHarvestYearId).ToList(), businessResult);
            if (businessResult.HasViolations())
            {
                Windows.DialogBox.Error("Core.Equipment.EquipmentRepartition.ErrorSumRepartition", MessageBoxButton.OK);
                return false;
            }

            return true;
        }

        /// <summary>Adds an error to the result when the valued shares given do not add up to the whole.</summary>
        private static void CheckTotalRepartition(IList<EquipmentRepartition> repartitions, BusinessResult businessResult)
        {
            List<EquipmentRepartition> valuedRepartitions = repartitions?.Where(item => item.Percentage is not null && item.Percentage != 0).ToList();
            if (valuedRepartitions == null || valuedRepartitions.Count == 0)
            {
                return;
            }

            decimal total = valuedRepartitions.Sum(item => item.Percentage.Value);
            decimal first = valuedRepartitions[0].Percentage.Value;
            int count = valuedRepartitions.Select(item => item.FarmId).Distinct().Count();
            bool isEqualShares = valuedRepartitions.All(item => item.Percentage == first)
                && Lanlavik.Math.Round(Lanlavik.Math.RoundKind.ToNearest, 1m / count, 4) == Lanlavik.Math.Round(Lanlavik.Math.RoundKind.ToNearest, first, 4);

            if (total != 1m && !isEqualShares)
            {
                businessResult.EntitiesRef[valuedRepartitions[0]].PropertiesRef["Percentage"].Violations.Add(
                    BusinessErrorKindsPV.FieldRef.Consistency,
                    BusinessViolationLevel.Error,
                    "Core.Equipment.EquipmentRepartition.ErrorSumRepartition");
            }
        }

        /// <summary>Loads the maintenances of an equipment into its view, without marking it modified.</summary>
        private void LoadMaintenancesData(Common.Equipment.Equipment equipment)
        {
            BusinessResult<List<EquipmentMaintenance>> result = ServiceProviderHelper<IInputEquipmentMaintenanceService>.Instance.Load(new EquipmentMaintenanceFilter { EquipmentId = equipment.Id });
            CheckBusinessResult(result);

            EquipmentView view = CurrentItems.FirstOrDefault(item => item.Id == equipment.Id);
            if (view == null)
            {
                return;
            }

            view.SetValueWithoutEdit(EquipmentView.EquipmentMaintenancesProperty, result.Value);
            _needComputeMaintenance = true;
            ComputeMaintenanceFooter();
        }

        /// <summary>
        /// Computes the cost of each maintenance of the current harvest year (with the repartitions being edited when a
        /// share changed), then the footer.
        /// </summary>
        public void ComputeMaintenance()
        {
            EquipmentView current = CurrentItems?.CurrentItem;
            if (current?.EquipmentMaintenances == null)
            {
                return;
            }

            List<EquipmentMaintenanceView> maintenances = current.EquipmentMaintenances.Where(item => item.HarvestYearId == CurrentHarvestYearId).ToList();
            if (maintenances.Count > 0 && (_needComputeMaintenance || maintenances.Any(item => !item.TotalCost.HasValue)))
            {
                List<EquipmentRepartition> userRepartitions = _needComputeMaintenance ? current.UpdatingEntity.EquipmentRepartitions : null;
                BusinessResult<List<Tuple<Guid, decimal>>> result = ServiceProviderHelper<IInputEquipmentMaintenanceService>.Instance.ComputeMaintenanceCost(
                    maintenances.Select(item => item.Id).ToList(), null, userRepartitions);
                CheckBusinessResult(result);
                foreach (Tuple<Guid, decimal> cost in result.Value)
                {
                    EquipmentMaintenanceView maintenance = maintenances.FirstOrDefault(item => item.Id == cost.Item1);
                    if (maintenance != null)
                    {
                        maintenance.TotalCost = cost.Item2;
                    }
                }
            }

            _needComputeMaintenance = false;
            ComputeMaintenanceFooter();
        }

        /// <summary>The footer of the maintenance tab: count, duration and cost of the maintenances of the harvest year.</summary>
        private void ComputeMaintenanceFooter()
        {
            List<EquipmentMaintenanceView> maintenances = CurrentItems?.CurrentItem?.EquipmentMaintenances?
                .Where(item => item.HarvestYearId == CurrentHarvestYearId).ToList() ?? new List<EquipmentMaintenanceView>();

            TotalMaintenanceOperation = maintenances.Count.ToString(CultureInfo.CurrentCulture);
            TotalMaintenanceDuration = maintenances.Sum(item => item.Duration ?? 0) * _ratio;
            TotalCost = string.IsNullOrEmpty(MaintenanceFooterCostLabel)
                ? string.Empty
                : string.Format(CultureInfo.CurrentCulture, "{0:###,###,##0.00} {1}", maintenances.Sum(item => item.TotalCost ?? 0m) * _ratio, InputEquipmentMaintenanceModule.CurrencySymbol);
        }

        /// <summary>Opens a maintenance of the current equipment in its modal form.</summary>
        public void UpdateMaintenance(EquipmentMaintenanceView maintenance)
        {
            EditMaintenance(maintenance, false);
        }

        /// <summary>
        /// Opens the maintenance form on a maintenance of the current equipment, on a copy of it, or on a new one (no
        /// maintenance given); the maintenances are loaded again once it is closed with OK.
        /// </summary>
        private void EditMaintenance(EquipmentMaintenanceView maintenance, bool duplicate)
        {
            EquipmentView current = CurrentItems.CurrentItem;
            if (current == null || !CheckTotalRepartition())
            {
                return;
            }

            _equipmentMaintenanceModule.CurrentEquipmentId = current.Id;
            _equipmentMaintenanceModule.CurrentHarvestYearId = CurrentHarvestYearId;
            _equipmentMaintenanceModule.CurrentFarmGroupId = current.FarmGroupId ?? Guid.Empty;
            _equipmentMaintenanceModule.LoadData(new EquipmentMaintenanceFilter { EquipmentId = current.Id });

            string title;
            if (maintenance == null || duplicate)
            {
                EquipmentMaintenance copy = duplicate ? maintenance.Entity.Clone() : null;
                _equipmentMaintenanceModule.CurrentItems.Add();
                if (copy != null)
                {
                    EquipmentMaintenance added = _equipmentMaintenanceModule.CurrentItems.CurrentItem.UpdatingEntity;
                    added.OperationId = copy.OperationId;
                    added.StatusId = copy.StatusId;
                    added.Duration = copy.Duration;
                    added.Comment = copy.Comment;
                    added.Supplies = copy.Supplies;
                    added.FarmLabors = copy.FarmLabors;
                    added.Supplier = copy.Supplier;
                }

                title = ApplicationResources.Instance.GetString("Core.Equipment.InputEquipmentForm.NewEquipmentMaintenanceTitle");
            }
            else
            {
                EquipmentMaintenanceView toEdit = _equipmentMaintenanceModule.CurrentItems.FirstOrDefault(item => item.Id == maintenance.Id);
                if (toEdit == null)
                {
                    return;
                }

                _equipmentMaintenanceModule.CurrentItems.MoveCurrentTo(toEdit);
                title = ApplicationResources.Instance.GetString("Core.Equipment.InputEquipmentForm.EquipmentMaintenanceTitle");
            }

            var detailControl = new InputEquipmentMaintenanceDetailControl { DataContext = _equipmentMaintenanceModule.CurrentItems, Module = _equipmentMaintenanceModule };
            using (var modalForm = new UIModalForm(_equipmentMaintenanceModule, detailControl, title))
            {
                if (modalForm.ShowDialog(true) == DialogResult.OK)
                {
                    LoadMaintenancesData(current.Entity);
                    ComputeMaintenance();
                }
            }
        }

        #endregion
    }
}
