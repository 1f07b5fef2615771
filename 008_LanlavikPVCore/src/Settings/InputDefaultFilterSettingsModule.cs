/*
 * Holds and edits a default filter of companies, farms, farm groups and a harvest year, and binds
 * it to a view through the UIItemModule base. The constructors first load the filter, either from
 * the settings service, from a copy cached in PVContextManager or from an instance the caller
 * supplies. They then warm the lookup caches and subscribe to lookup initialization, property
 * changing and changed events, footer notifications and save. Each changing handler builds a
 * proposed copy of the filter, which FilterChanging subscribers may veto. The company and farm
 * changed handlers keep farms and farm groups consistent before raising FilterChanged and
 * FilterChangedExecuted, and a shared flag silences the farm-group handlers while groups are
 * written as a side effect. On save, the module persists the filter through SettingsManager and
 * resets map repositioning.
 */
using Lanlavik;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third.Company;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Core.Settings.InputDefaultFilterSettings;
using Lanlavik.PV.Core.Third.Company;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.Third.Farm.InputFarm;
using Lanlavik.PV.Core.UIManager;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.Windows.Rights;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// UI of the default filter settings.
    /// </summary>
    public class InputDefaultFilterSettingsModule : UIItemModule<DefaultFilterSettings, DefaultFilterSettingsView>
    {
        #region Events

        /// <summary>
        /// Raised by OnFilterChanged once a filter value has been committed; both harvest-year
        /// commands are refreshed right after its handlers run.
        /// </summary>
        public event EventHandler<DefaultFilterSettingsChangedEventArgs> FilterChanged;

        /// <summary>
        /// Raised by OnDefaultFilterChanged only after FilterChanged has run and the navigation
        /// commands have been refreshed, so its handlers see the updated command state.
        /// </summary>
        public event EventHandler<DefaultFilterSettingsChangedEventArgs> FilterChangedExecuted;

        /// <summary>
        /// Raised before a value is committed, carrying the current filter and a copy that holds
        /// the proposed values; setting Cancel on its args rejects the change.
        /// </summary>
        public event EventHandler<DefaultFilterSettingsChangingEventArgs> FilterChanging;

        #endregion Events

        #region Filter

        /// <summary>
        /// Gate read by StartingSettingsRightType and IsSettingsAlwaysUpdatedRightType; any value
        /// other than None opens both of them.
        /// </summary>
        public RightType DisplayAllSettingsOverrideRightType
        {
            get;
            set;
        }

        /// <summary>
        /// Libellé du controle de selection des exploitations ou groupes
        /// </summary>
        public string FarmsGroupsLookupLabel
        {
            get
            {
                // Function "127" must grant All before any label is shown. Then function "19" at
                // All selects the farms-and-groups label, and anything else selects the farms-only
                // label. Without "127" at All, including when that function is missing, the label
                // is empty.
                if (FunctionManager.Instance.GetFunction("127") != null && FunctionManager.Instance.GetFunction("127").RightType == RightType.All)
                {
                    if (FunctionManager.Instance.GetFunction("19") != null && FunctionManager.Instance.GetFunction("19").RightType == RightType.All)
                    {
                        return ApplicationResources.Instance.GetString("Core.Settings.InputDefaultFilterSettingsForm.FarmsGroupLabel");
                    }
                    else
                    {
                        return ApplicationResources.Instance.GetString("Core.Settings.InputDefaultFilterSettingsForm.FarmsLabel");
                    }
                }

                return String.Empty;
            }
        }

        /// <summary>
        /// Collapses several rights into either All or None, so anything bound to it never receives
        /// ReadOnly.
        /// </summary>
        public RightType StartingSettingsRightType
        {
            get
            {
                // Starting settings are open only when the override right is set, and either the
                // show-on-load override or function "10235" grants some right. A missing function
                // "10235" grants no right.
                if (DisplayAllSettingsOverrideRightType != RightType.None)
                {
                    if (IsShowOnLoadOverrideRightType != RightType.None ||
                        (FunctionManager.Instance.GetFunction("10235")?.RightType ?? RightType.None) != RightType.None)
                    {
                        return RightType.All;
                    }

                    return RightType.None;
                }
                return RightType.None;
            }
        }

        /// <summary>
        /// Backing value of IsShowOnLoadOverrideRightType. The getter can overwrite it, so a value
        /// stored through the setter does not always read back unchanged.
        /// </summary>
        private RightType _isShowOnLoadOverrideRightType;

        public RightType IsShowOnLoadOverrideRightType
        {


            get
            {

                // Only an organization member in an organization solution keeps the stored right:
                // None and ReadOnly stay as they are and any other value is promoted to All. For
                // every other user, each read resets the field to None; for example, a stored All
                // reads back as None for a channel member.
                if (PVContextManager.GetUserKind() == UserKind.OrganizationMember && FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.Organization)
                {
                    //filtre affiché au démarage
                    if (_isShowOnLoadOverrideRightType != RightType.None && _isShowOnLoadOverrideRightType != RightType.ReadOnly)
                    {
                        _isShowOnLoadOverrideRightType = RightType.All;
                    }
                }
                else
                {
                    _isShowOnLoadOverrideRightType = RightType.None;
                }
                return _isShowOnLoadOverrideRightType;
            }
            set { _isShowOnLoadOverrideRightType = value; }
        }

        /// <summary>
        /// Static, so it depends only on the client-settings function and not on any module state;
        /// a missing function gives None.
        /// </summary>
        public static RightType GroupeLicenceCustomerRigthType
        {
            get
            {
                //droit sur l'item de menu settings client 
                if (FunctionManager.Instance.GetFunction("C_ClientSettings") != null && FunctionManager.Instance.GetFunction("C_ClientSettings").RightType == RightType.All)
                {
                    return RightType.All;
                }
                else
                {
                    return RightType.None;
                }
            }
        }

        public RightType IsSettingsAlwaysUpdatedRightType
        {
            get
            {

                // In admin setting mode the always-updated option gets no right, whatever the
                // override is; elsewhere any non-None DisplayAllSettingsOverrideRightType gives
                // All.
                if (PVContextManager.CurrentSettingMode == PVContextLevel.FromAdmin)
                {
                    return RightType.None;
                }
                else if (DisplayAllSettingsOverrideRightType != RightType.None)
                {
                    return RightType.All;
                }

                return RightType.None;

            }
        }

        /// <summary>
        /// Copied into the company lookup each time that lookup initializes, so a change takes
        /// effect at the next initialization.
        /// </summary>
        private bool _showOrganization;

        /// <summary>
        /// Indique si l'on veut visionner les organisations
        /// </summary>
        public bool ShowOrganization
        {
            get { return _showOrganization; }
            set { _showOrganization = value; }
        }

        /// <summary>
        /// Read again from SettingsManager on every access; the farm and farm-group lookup
        /// initializers take its basket farm-group ids from here.
        /// </summary>
        public static SyncSettings SyncSettings => SettingsManager.GetSettings<SyncSettings>();

        /// <summary>
        /// Set to true only around the programmatic writes of FarmGroupIds in
        /// FarmIdsProperty_ItemsChanged. While it is set, the farm-group changing and changed
        /// handlers skip validation and notification.
        /// </summary>
        private bool _isAutoSyncFarmGroup;

        /// <summary>
        /// Fixed at construction; it decides whether loading and saving use the admin filter or the
        /// local filter cached in PVContextManager.
        /// </summary>
        private readonly PVContextLevel _openingMode;

        /// <summary>
        /// Shortcut for the changed handlers that passes the entity currently being edited.
        /// </summary>
        private void OnDefaultFilterChanged()
        {
            OnDefaultFilterChanged(CurrentItem.UpdatingEntity);
        }

        /// <summary>
        /// Raises FilterChanged with the given filter, then refreshes both harvest-year commands,
        /// because the new filter may have moved the year to or from the first or last one.
        /// </summary>
        public void OnFilterChanged(DefaultFilterSettings filter)
        {
            if (FilterChanged != null)
            {
                var args = new DefaultFilterSettingsChangedEventArgs { ChangedFilters = filter };
                FilterChanged(this, args);
            }

            PreviousHarvestYearCommand.Refresh();
            NextHarvestYearCommand.Refresh();
        }

        /// <summary>
        /// Method called when one of the following parameters changed :<br />
        ///		CompanyIds<br />
        ///		FarmIds<br />
        ///		FarmGroupIds<br />
        ///		HarvestYearId
        /// </summary>
        /// <param name="filter"></param>
        public void OnDefaultFilterChanged(DefaultFilterSettings filter)
        {
            // FilterChanged and the command refresh run before FilterChangedExecuted, which gives
            // subscribers a two-stage notification.
            OnFilterChanged(filter);

            if (FilterChangedExecuted != null)
            {
                var args = new DefaultFilterSettingsChangedEventArgs { ChangedFilters = filter };
                FilterChangedExecuted(this, args);
            }
        }

        /// <summary>
        /// Returns whether the proposed change may go ahead. With no FilterChanging subscriber it
        /// returns true without any check, the farm threshold check included. Otherwise every
        /// non-null argument overrides a copy of the current filter: null means unchanged, while an
        /// empty list means cleared.
        /// </summary>
        private bool OnDefaultFilterChanging(List<Guid> changingCompanyIds, List<Guid> changingFarmIds,
            List<Guid> changingFarmGroupIds, Guid? changingHarvestYearId, ChangedFilters changedFilters)
        {
            if (FilterChanging != null)
            {
                DefaultFilterSettings currentFilter = CurrentItem.UpdatingEntity;

                DefaultFilterSettings changingFilter = new DefaultFilterSettings();
                // Working on a copy leaves the edited entity untouched, so subscribers can compare
                // the old values with the proposed ones.
                changingFilter.Copy(currentFilter);

                if (changingCompanyIds != null)
                {
                    changingFilter.CompanyIds = changingCompanyIds.ToList();
                }

                if (changingFarmIds != null)
                {
                    changingFilter.FarmIds = changingFarmIds.ToList();
                }

                if (changingFarmGroupIds != null)
                {
                    changingFilter.FarmGroupIds = changingFarmGroupIds.ToList();

                    // Farm-group proposals are first checked against the farm threshold. A failed
                    // result is reported through CheckBusinessResult and rejects the change before
                    // FilterChanging is raised.
                    BusinessResult checkResult = ServiceProviderHelper<Lanlavik.PV.Core.Third.Farm.IFarmRuleService>.Instance.CheckFarmsThreshold(changingFilter.FarmGroupIds);
                    CheckBusinessResult(checkResult);

                    if (!checkResult.IsSuccess)
                    {
                        return false;
                    }
                }

                // Passing null leaves the year as it is, while a proposed Guid.Empty still
                // overwrites it because it has a value.
                if (changingHarvestYearId.HasValue)
                {
                    changingFilter.HarvestYearId = changingHarvestYearId.Value;
                }

                DefaultFilterSettingsChangingEventArgs args = new DefaultFilterSettingsChangingEventArgs(changedFilters, currentFilter, changingFilter);
                FilterChanging(this, args);

                // The change is rejected if any subscriber has set Cancel.
                return !args.Cancel;
            }

            return true;
        }

        #region PreviousHarvestYearCommand

        /// <summary>
        /// DependOn re-evaluates the command whenever the current harvest year changes, which
        /// enables or disables it.
        /// </summary>
        [DependOn("CurrentItem.HarvestYearId")]
        public ViewCommand PreviousHarvestYearCommand => GetValue(PreviousHarvestYearCommandProperty);

        /// <summary>
        /// Static command descriptor; its handlers reach the instance's NavigationCanExecute and
        /// NavigationExecute through e.EntityView.
        /// </summary>
        public static readonly ViewCommandProperty<InputDefaultFilterSettingsModule> PreviousHarvestYearCommandProperty =
            new ViewCommandProperty<InputDefaultFilterSettingsModule>(
                nameof(PreviousHarvestYearCommand),
                PreviousHarvestYearCommandProperty_Execute,
                PreviousHarvestYearCommandProperty_CanExecute);

        static void PreviousHarvestYearCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputDefaultFilterSettingsModule> e)
        {
            e.CanExecute = e.EntityView.NavigationCanExecute(NavigationMode.Previous);
        }

        static void PreviousHarvestYearCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputDefaultFilterSettingsModule> e)
        {
            e.EntityView.NavigationExecute(NavigationMode.Previous);
        }

        #endregion

        #region NextHarvestYearCommand

        /// <summary>
        /// Mirrors the previous-year command with NavigationMode.Next, so whether it is enabled
        /// depends on the current year being the last one.
        /// </summary>
        [DependOn("CurrentItem.HarvestYearId")]
        public ViewCommand NextHarvestYearCommand => GetValue(NextHarvestYearCommandProperty);

        public static readonly ViewCommandProperty<InputDefaultFilterSettingsModule> NextHarvestYearCommandProperty =
            new ViewCommandProperty<InputDefaultFilterSettingsModule>(
                nameof(NextHarvestYearCommand),
                NextHarvestYearCommandProperty_Execute,
                NextHarvestYearCommandProperty_CanExecute);

        static void NextHarvestYearCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputDefaultFilterSettingsModule> e)
        {
            e.CanExecute = e.EntityView.NavigationCanExecute(NavigationMode.Next);
        }

        static void NextHarvestYearCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputDefaultFilterSettingsModule> e)
        {
            e.EntityView.NavigationExecute(NavigationMode.Next);
        }

        #endregion

        #region HarvestYear Navigation

        /// <summary>
        /// Skips an unchanged id so that no edit is started for a no-op; otherwise BeginEdit opens
        /// an edit before the id is assigned.
        /// </summary>
        private void SetCurrentHarvestYearId(Guid harvestYearId)
        {
            if (CurrentItem.HarvestYearId == harvestYearId)
            {
                return;
            }

            CurrentItem.BeginEdit();
            CurrentItem.HarvestYearId = harvestYearId;
        }

        private bool NavigationCanExecute(NavigationMode navigateMode)
        {
            bool can = false;

            // With no harvest year selected, neither direction is available.
            if (GuidHelper.IsNullOrEmpty(CurrentItem.HarvestYearId))
            {
                return can;
            }

            // Both checks pass true as the second argument, the same value NavigationExecute
            // passes when fetching the neighbouring year, so enabling and moving work on the same
            // set of years.
            if (navigateMode == NavigationMode.Previous)
            {
                can = !InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription)
                    .IsFirstHarvestYear(CurrentItem.HarvestYearId, true);
            }
            else
            {
                can = !InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription)
                    .IsLastHarvestYear(CurrentItem.HarvestYearId, true);
            }

            return can;
        }

        private void NavigationExecute(NavigationMode navigateMode)
        {
            // The provider returns the id of the neighbouring year for the given mode; the
            // command's can-execute check is what keeps this away from the first and last year.
            Guid id = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription)
                .GetHarvestYear(CurrentItem.HarvestYearId, navigateMode, true);

            SetCurrentHarvestYearId(id);
        }

        #endregion


        #endregion Filter

        #region Constructor

        /// <summary>
        /// Opens the module in the local context, with the read-only option applied by the next
        /// constructor.
        /// </summary>
        public InputDefaultFilterSettingsModule(ISettingsService settings = null) : this(PVContextLevel.Local, settings) { }

        /// <summary>
        /// Adds the read-only module option as the default.
        /// </summary>
        public InputDefaultFilterSettingsModule(PVContextLevel openingMode, ISettingsService settings = null)
            : this(openingMode, settings, UIModuleBaseOptions.ReadOnly) { }

        /// <summary>
        /// Multi-select by default; SetFarmsSelectionMode switches it and trims an existing
        /// selection when needed.
        /// </summary>
        private LookupSelectionMode _farmSelectionMode = LookupSelectionMode.MultiSelect;

        public InputDefaultFilterSettingsModule(PVContextLevel openingMode, ISettingsService settingsService = null, params UIModuleOption[] moduleOptions) : base(moduleOptions)
        {
            // Registration happens before LoadData, so the supplied service is in place when
            // LoadData resolves ISettingsService through InstanceOf.
            if (settingsService != null)
            {
                this.RegisterOf(settingsService);
            }

            _openingMode = openingMode;

            // Loading runs before this module's handlers are subscribed, so setting CurrentEntity
            // here reaches none of its changing or changed handlers.
            LoadData();
            Manager.SaveExecuted += Manager_SaveExecuted;

            // All four lookups use the same handler name. C# overload resolution picks the
            // Initialize overload that matches the filter type of each lookup's event args.
            LookupCompanyModule.LookupEvents[DefaultFilterSettingsView.CompanyIdsProperty].Initialize += InputDefaultFilterSettingsModule_Initialize;
            LookupHarvestYearModule.LookupEvents[DefaultFilterSettingsView.HarvestYearIdProperty].Initialize += InputDefaultFilterSettingsModule_Initialize;
            LookupFarmModule.LookupEvents[DefaultFilterSettingsView.FarmIdsProperty].Initialize += InputDefaultFilterSettingsModule_Initialize;
            LookupFarmGroupModule.LookupEvents[DefaultFilterSettingsView.FarmGroupIdsProperty].Initialize += InputDefaultFilterSettingsModule_Initialize;

            // A weak subscription, so the harvest-year-added event does not keep the module alive;
            // the finalizer removes the handler.
            LookupHarvestYearModuleWeakEventManager.AddHandler(LookupHarvestYearModule_HarvestYearAdded);

            DefaultFilterSettingsView.CompanyIdsProperty.ItemsChanging += CompanyIdsProperty_ItemsChanging;
            DefaultFilterSettingsView.FarmIdsProperty.ItemsChanging += FarmIdsProperty_ItemsChanging;
            DefaultFilterSettingsView.HarvestYearIdProperty.Changing += HarvestYearIdProperty_Changing;
            DefaultFilterSettingsView.FarmGroupIdsProperty.ItemsChanging += FarmGroupIdsProperty_ItemsChanging;

            DefaultFilterSettingsView.CompanyIdsProperty.ItemsChanged += CompanyIdsProperty_ItemsChanged;
            DefaultFilterSettingsView.FarmIdsProperty.ItemsChanged += FarmIdsProperty_ItemsChanged;
            DefaultFilterSettingsView.HarvestYearIdProperty.Changed += HarvestYearIdProperty_Changed;
            DefaultFilterSettingsView.FarmGroupIdsProperty.ItemsChanged += FarmGroupIdsProperty_ItemsChanged;

            // Footer notifications from harvest-year lists decide whether add and update are
            // allowed, and at the Delete level they can switch the filter to a given year.
            InstanceFor<UINotifier<HarvestYearFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.HarvestYearFooterNotifierDescription).Notified += InputDefaultFilterSettingsModule_Notified;
        }

        /// <summary>
        /// Uses the given filter without consulting the PVContextManager cache or a settings
        /// service and registers no service; its subscriptions are the same as in the other
        /// constructor.
        /// </summary>
        public InputDefaultFilterSettingsModule(PVContextLevel openingMode, DefaultFilterSettings defaultFilterSettings, params UIModuleOption[] moduleOptions) : base(moduleOptions)
        {
            _openingMode = openingMode;

            LoadData(defaultFilterSettings);
            Manager.SaveExecuted += Manager_SaveExecuted;

            LookupCompanyModule.LookupEvents[DefaultFilterSettingsView.CompanyIdsProperty].Initialize += InputDefaultFilterSettingsModule_Initialize;
            LookupHarvestYearModule.LookupEvents[DefaultFilterSettingsView.HarvestYearIdProperty].Initialize += InputDefaultFilterSettingsModule_Initialize;
            LookupFarmModule.LookupEvents[DefaultFilterSettingsView.FarmIdsProperty].Initialize += InputDefaultFilterSettingsModule_Initialize;
            LookupFarmGroupModule.LookupEvents[DefaultFilterSettingsView.FarmGroupIdsProperty].Initialize += InputDefaultFilterSettingsModule_Initialize;

            LookupHarvestYearModuleWeakEventManager.AddHandler(LookupHarvestYearModule_HarvestYearAdded);

            DefaultFilterSettingsView.CompanyIdsProperty.ItemsChanging += CompanyIdsProperty_ItemsChanging;
            DefaultFilterSettingsView.FarmIdsProperty.ItemsChanging += FarmIdsProperty_ItemsChanging;
            DefaultFilterSettingsView.HarvestYearIdProperty.Changing += HarvestYearIdProperty_Changing;
            DefaultFilterSettingsView.FarmGroupIdsProperty.ItemsChanging += FarmGroupIdsProperty_ItemsChanging;

            DefaultFilterSettingsView.CompanyIdsProperty.ItemsChanged += CompanyIdsProperty_ItemsChanged;
            DefaultFilterSettingsView.FarmIdsProperty.ItemsChanged += FarmIdsProperty_ItemsChanged;
            DefaultFilterSettingsView.HarvestYearIdProperty.Changed += HarvestYearIdProperty_Changed;
            DefaultFilterSettingsView.FarmGroupIdsProperty.ItemsChanged += FarmGroupIdsProperty_ItemsChanged;

            InstanceFor<UINotifier<HarvestYearFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.HarvestYearFooterNotifierDescription).Notified += InputDefaultFilterSettingsModule_Notified;
        }

        #region Weak manager
        /// <summary>
        /// A newly added harvest year can change whether the current year is the first or the last,
        /// so both commands are re-evaluated.
        /// </summary>
        private void LookupHarvestYearModule_HarvestYearAdded(object sender, EventArgs e)
        {
            PreviousHarvestYearCommand.Refresh();
            NextHarvestYearCommand.Refresh();
        }

        /// <summary>
        /// Destructor to unregister weak manager
        /// </summary>
        ~InputDefaultFilterSettingsModule()
        {
            // Removes the weak handler when the module is finalized.
            LookupHarvestYearModuleWeakEventManager.RemoveHandler(LookupHarvestYearModule_HarvestYearAdded);
        }
        #endregion
        #endregion Constructor

        /// <summary>
        /// Fixed at true; no state of the module changes it.
        /// </summary>
        public override bool IsAlive
        {
            get { return true; }
        }

        #region CheckLookup

        private void InputDefaultFilterSettingsModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupFarmGroupFilter> e)
        {
            // The farm-group lookup always loads raw data, restricted to the selected companies
            // when there are any.
            e.Params.LoadingLevel = LoadingLevel.Raw;

            if (CurrentItem != null)
            {
                if (CurrentItem.CompanyIds != null)
                {
                    e.Params.CompanyIds = CurrentItem.CompanyIds.ToList();
                }
            }

            // In organic mobility mode, a non-empty sync basket also restricts the farm groups
            // that are offered.
            if (OrganismMobilityModeManager.CurrentMode == OrganismMobilityMode.Organic
                && SyncSettings.SyncBasketFarmGroupIds.IsNullOrEmpty() == false)
            {
                e.Params.SyncBasketFarmGroupIds = SyncSettings.SyncBasketFarmGroupIds;
            }

            // Threshold checking is switched on for this lookup every time it initializes.
            e.Params.CanApplyFarmThreshold = true;
        }

        private void InputDefaultFilterSettingsModule_Notified(object sender, HarvestYearFooterNotifierEventArgs e)
        {
            if (e != null)
            {
                // The Add and Update levels only allow the action, while None and unlisted levels
                // leave the args untouched.
                switch (e.NotifierLevel)
                {
                    case FooterNotifierLevel.None:
                        break;
                    case FooterNotifierLevel.Add:
                        e.CanExecute = true;
                        break;
                    case FooterNotifierLevel.Update:
                        e.CanExecute = true;
                        break;
                    case FooterNotifierLevel.Delete:
                        // At the Delete level, a non-empty AddedEntityId with a CreatedHarvestYear
                        // whose IsVisible equals 1 rebuilds the harvest-year cache and selects
                        // that year; any other case does nothing.
                        if (e.AddedEntityId != Guid.Empty &&
                            e.CreatedHarvestYear != null &&
                            e.CreatedHarvestYear.IsVisible == 1)
                        {
                            // The provider is cleared, then loads the single year by id, then
                            // reloads every year raw, so the year is known to the lookup before it
                            // is selected.
                            InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).Clear();

                            HashSet<Guid> ids = new HashSet<Guid> { e.AddedEntityId };
                            InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).InitEntities(
                                new LookupHarvestYearFilter { LoadingLevel = LoadingLevel.Id, IdsToLoad = ids },
                                out BusinessResult resultInit);

                            InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntities(
                                new LookupHarvestYearFilter { LoadingLevel = LoadingLevel.Raw },
                                out BusinessResult resultGet);

                            // Both results are thrown only after both loads have run, so a failing
                            // id load does not stop the raw load.
                            ThrowBusinessResult(resultInit);
                            ThrowBusinessResult(resultGet);

                            // The year is assigned inside an edit, and RaiseProperty then pushes
                            // the harvest-year change to the bound view.
                            CurrentItem.BeginEdit();
                            CurrentItem.HarvestYearId = e.AddedEntityId;

                            DefaultFilterSettingsView.HarvestYearIdProperty.RaiseProperty(CurrentItem);
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Reset default CompanyLookup value
        /// </summary>
        public void InputDefaultFilterSettingsModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupCompanyFilter> e)
        {
            // Takes the module's ShowOrganization at each initialization of the company lookup.
            e.Params.ShowOrganization = this.ShowOrganization;
        }

        /// <summary>
        /// Reset default FarmLookup value
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InputDefaultFilterSettingsModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupFarmFilter> e)
        {
            // Farms always load raw; the sync basket restriction applies under the same
            // organic-mode rule as for farm groups.
            e.Params.LoadingLevel = LoadingLevel.Raw;

            if (OrganismMobilityModeManager.CurrentMode == OrganismMobilityMode.Organic
                && SyncSettings.SyncBasketFarmGroupIds.IsNullOrEmpty() == false)
            {
                e.Params.SyncBasketFarmGroupIds = SyncSettings.SyncBasketFarmGroupIds;
            }

            if (CurrentItem != null)
            {
                // When only farms of the chosen farm groups are shown, the lookup's own filter is
                // hidden and disabled and the farm list is limited to those groups.
                if (CurrentItem.DisplayOnlyFarmsOfFarmGroups)
                {
                    e.Params.ShowFilter = false;
                    e.Params.IsFilterEnable = false;
                    e.Params.FarmGroupIds = CurrentItem.FarmGroupIds.ToList();
                }

                if (CurrentItem.CompanyIds != null)
                {
                    e.Params.CompanyIds = CurrentItem.CompanyIds.ToList();
                }

                // The current harvest year is passed along so the farm lookup works against the
                // filter's year.
                e.Params.HarvestYearId = CurrentItem.HarvestYearId;
            }
        }

        private void InputDefaultFilterSettingsModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupHarvestYearFilter> e)
        {
            // Only visible years are offered. A search request loads by the search text, the first
            // initialization of the control loads raw, and other triggers keep the default loading
            // level.
            e.Params.GetOnlyVisible = true;

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Search;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.ControlInitializing)
            {
                e.Params.LoadingLevel = LoadingLevel.Raw;
            }
        }
        #endregion CheckLookup

        #region OnChanging

        /// <summary>
        /// When FarmIds is changing, get the associated farm groups and check that the change is allowed
        /// </summary>
        private void FarmIdsProperty_ItemsChanging(object sender, PrimitiveItemsChangingEventArgs<Guid> e)
        {
            // A non-empty farm selection proposes both the farms and the farm groups they belong
            // to, so FilterChanging sees the same groups the changed handler will set.
            if (e.ProposedItems != null && e.ProposedItems.Any())
            {
                List<Guid> changingFarmGroupIds = InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetFarmGroupIds(e.ProposedItems.ToList());
                e.CancelItems = !OnDefaultFilterChanging(null, e.ProposedItems.ToList(), changingFarmGroupIds, null, ChangedFilters.FarmIds | ChangedFilters.FarmGroupIds);
            }
            else
            {
                // For an empty selection, customer solutions and channel members in organization
                // solutions leave the farm groups out of the proposal. All other cases propose an
                // empty group list, which matches what FarmIdsProperty_ItemsChanged does
                // afterwards.
                UserKind userKind = PVContextManager.GetUserKind();

                if (FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.Customer || (FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.Organization && userKind == UserKind.ChannelMember))
                {
                    e.CancelItems = !OnDefaultFilterChanging(null, e.ProposedItems.ToList(), null, null, ChangedFilters.FarmIds);
                }
                else
                {
                    List<Guid> changingFarmGroupIds = new List<Guid>();
                    e.CancelItems = !OnDefaultFilterChanging(null, e.ProposedItems.ToList(), changingFarmGroupIds, null, ChangedFilters.FarmIds | ChangedFilters.FarmGroupIds);
                }
            }
        }

        private void FarmGroupIdsProperty_ItemsChanging(object sender, PrimitiveItemsChangingEventArgs<Guid> e)
        {
            // Skipped while farm groups are written as a side effect of a farm change, because
            // those groups were already part of the farm proposal.
            if (_isAutoSyncFarmGroup == false)
            {
                e.CancelItems = !OnDefaultFilterChanging(null, null, e.ProposedItems.ToList(), null, ChangedFilters.FarmGroupIds);
            }
        }

        private void CompanyIdsProperty_ItemsChanging(object sender, PrimitiveItemsChangingEventArgs<Guid> e)
        {
            // Company changes are validated on their own; the farms that drop out are handled
            // later in CompanyIdsProperty_ItemsChanged and are not part of this proposal.
            e.CancelItems = !OnDefaultFilterChanging(e.ProposedItems.ToList(), null, null, null, ChangedFilters.CompanyIds);
        }

        private void HarvestYearIdProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<DefaultFilterSettings, DefaultFilterSettingsView, Guid> e)
        {
            // A cancelled proposal keeps the previous year.
            e.CancelValue = !OnDefaultFilterChanging(null, null, null, e.ProposedValue, ChangedFilters.HarvestYearId);
        }

        #endregion OnChanging

        #region OnChanged

        /// <summary>
        /// When FarmIds have changed, get the associated farmgroups and set it
        /// </summary>
        private void FarmIdsProperty_ItemsChanged(object sender, PrimitiveItemsChangedEventArgs<Guid> e)
        {
            // Farm groups follow the farms only outside farms-of-groups mode; in that mode the
            // groups decide which farms are offered instead.
            if (CurrentItem.DisplayOnlyFarmsOfFarmGroups == false)
            {
                if (CurrentItem.FarmIds != null && CurrentItem.FarmIds.Count > 0)
                {
                    // The flag is raised around the write so the farm-group handlers neither
                    // revalidate nor notify; the farm change notifies once below.
                    _isAutoSyncFarmGroup = true;
                    CurrentItem.FarmGroupIds = InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetFarmGroupIds(CurrentItem.FarmIds.ToList());
                    _isAutoSyncFarmGroup = false;
                }
                else
                {
                    UserKind userKind = PVContextManager.GetUserKind();

                    // Same user-kind rule as in FarmIdsProperty_ItemsChanging: customers, and
                    // channel members in organization solutions, keep their farm groups when every
                    // farm is cleared.
                    if (FunctionManagerClientHelper.GetSolutionCustomerKind() != CustomerKind.Customer && (FunctionManagerClientHelper.GetSolutionCustomerKind() != CustomerKind.Organization || userKind != UserKind.ChannelMember))
                    {
                        _isAutoSyncFarmGroup = true;
                        CurrentItem.FarmGroupIds = new List<Guid>();
                        _isAutoSyncFarmGroup = false;
                    }
                }
            }

            OnDefaultFilterChanged();
        }

        private void FarmGroupIdsProperty_ItemsChanged(object sender, PrimitiveItemsChangedEventArgs<Guid> e)
        {
            // Auto-sync - no event
            if (_isAutoSyncFarmGroup == false)
            {
                // With always-updated settings, the farm selection is rebuilt from the Speaking
                // farms of the selected groups. For example, choosing one group with farms A and B
                // replaces any earlier selection with A and B, and a failed lookup leaves the
                // farms as they were.
                if (CurrentEntity.IsSettingsAlwaysUpdated)
                {
                    LookupFarmFilter filter = new LookupFarmFilter();
                    filter.FarmGroupIds = new List<Guid>(e.CurrentItems.ToList());
                    filter.DataKinds = DataKinds.Speaking;
                    filter.LoadingLevel = LoadingLevel.Raw;
                    BusinessResult<List<LookupFarm>> farmResult = InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntities(filter);
                    if (CheckBusinessResult(farmResult))
                    {
                        CurrentItem.FarmIds.Clear();
                        foreach (LookupFarm farm in farmResult.Value)
                        {
                            CurrentItem.FarmIds.Add(farm.Id);
                        }
                    }
                }
                // Only a farm-group change made by the user notifies; auto-synced writes are
                // covered by the farm notification.
                OnDefaultFilterChanged();
            }
        }

        private void CompanyIdsProperty_ItemsChanged(object sender, PrimitiveItemsChangedEventArgs<Guid> e)
        {
            // IsSettingsAlwaysUpdated is switched off for the duration and restored in finally,
            // even when an exception is thrown. Should the farm-group writes below reach
            // FarmGroupIdsProperty_ItemsChanged, farms are then not rebuilt from the groups.
            bool alwaysUpdatedSettings = CurrentEntity.IsSettingsAlwaysUpdated;
            CurrentEntity.IsSettingsAlwaysUpdated = false;

            try
            {
                // Farm ids that the provider cannot resolve are skipped, so this check never
                // removes them.
                List<LookupFarm> currentFarmIds = new List<LookupFarm>();
                foreach (Guid id in CurrentItem.FarmIds)
                {
                    LookupFarm lookupData = InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntity(id);
                    if (lookupData != null)
                    {
                        currentFarmIds.Add(lookupData);
                    }
                }

                bool hasRemoved = false;
                // When the current company list is null, no farm is removed.
                if (e.CurrentItems != null)
                {
                    bool hasFound;
                    // A farm is removed when none of the selected companies is its company, and
                    // hasFound stays true only in that case. For example, with C1 selected, a farm
                    // of C2 is dropped while a farm of C1 stays.
                    foreach (LookupFarm selectedFarm in currentFarmIds)
                    {
                        hasFound = true;
                        foreach (Guid compId in e.CurrentItems)
                        {
                            if (compId == selectedFarm.CompanyId)
                            {
                                hasFound = false;
                            }
                        }
                        if (hasFound)
                        {
                            CurrentItem.FarmIds.Remove(selectedFarm.Id);
                            hasRemoved = true;
                        }
                    }
                }

                // Farm groups are recomputed only when a farm was dropped, following the same
                // rules as the farm changed handler.
                if (hasRemoved)
                {
                    if (!CurrentItem.FarmIds.IsNullOrEmpty())
                    {
                        CurrentItem.FarmGroupIds = InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetFarmGroupIds(CurrentItem.FarmIds.ToList());
                    }
                    else
                    {
                        UserKind userKind = PVContextManager.GetUserKind();

                        if (FunctionManagerClientHelper.GetSolutionCustomerKind() != CustomerKind.Customer && (FunctionManagerClientHelper.GetSolutionCustomerKind() != CustomerKind.Organization || userKind != UserKind.ChannelMember))
                        {
                            CurrentItem.FarmGroupIds = new List<Guid>();
                        }
                    }
                }

                // The notification runs even when no farm was removed, since the company list
                // itself has changed.
                OnDefaultFilterChanged();
            }
            finally
            {
                CurrentEntity.IsSettingsAlwaysUpdated = alwaysUpdatedSettings;
            }
        }

        private void HarvestYearIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<DefaultFilterSettings, DefaultFilterSettingsView, Guid> e)
        {
            OnDefaultFilterChanged();
        }

        #endregion OnChanged

        #region New ISettingsService
        private ISettingsService _settingsService;

        /// <summary>
        /// Resolved lazily from the service provider on first read when no value was set. LoadData
        /// gets its service through InstanceOf rather than through this property.
        /// </summary>
        public ISettingsService SettingsService
        {
            get
            {
                if (_settingsService == null)
                {
                    _settingsService = ServiceProviderHelper<ISettingsService>.Instance;
                }

                return _settingsService;
            }
            set
            {
                _settingsService = value;
            }
        }
        #endregion

        /// <summary>
        /// Load default filter settings
        /// </summary>
        public void LoadData()
        {
            BusinessResult result = new BusinessResult();

            DefaultFilterSettings filter;
            // The service is asked only when the cache for the opening mode, admin or local, is
            // empty. Otherwise the module starts from its own copy of the cached filter.
            if (_openingMode == PVContextLevel.FromAdmin && PVContextManager.AdminDefaultFilterSettings == null
                || _openingMode != PVContextLevel.FromAdmin && PVContextManager.DefaultFilterSettings == null)
            {
                filter = this.InstanceOf<ISettingsService>().LoadDefaultFilter(_openingMode, out result);
                // When the result has violations, neither CurrentEntity nor the cache is set here,
                // and the result is thrown at the end.
                if (!result.HasViolations())
                {
                    if (filter == null)
                    {
                        // A null filter from the service becomes an empty one, so a missing stored
                        // filter still fills the cache.
                        filter = new DefaultFilterSettings();
                    }

                    CurrentEntity = filter;

                    if (_openingMode == PVContextLevel.FromAdmin)
                    {
                        // The cache receives its own copy, which keeps it separate from the entity
                        // being edited.
                        PVContextManager.AdminDefaultFilterSettings = new DefaultFilterSettings();
                        PVContextManager.AdminDefaultFilterSettings.Copy(CurrentEntity);
                    }
                    else
                    {
                        PVContextManager.DefaultFilterSettings = new DefaultFilterSettings();
                        PVContextManager.DefaultFilterSettings.Copy(CurrentEntity);
                    }
                }
            }
            else
            {
                filter = new DefaultFilterSettings();
                if (_openingMode == PVContextLevel.FromAdmin)
                {
                    filter.Copy(PVContextManager.AdminDefaultFilterSettings);
                }
                else
                {
                    filter.Copy(PVContextManager.DefaultFilterSettings);
                }
                CurrentEntity = filter;
            }

            // Cache initialization
            InitCaches(CurrentEntity);

            ThrowBusinessResult(result);
        }


        /// <summary>
        /// Takes the given filter as CurrentEntity as it is and leaves the PVContextManager cache
        /// untouched.
        /// </summary>
        public void LoadData(DefaultFilterSettings defaultFilterSettings)
        {
            BusinessResult result = new BusinessResult();
            CurrentEntity = defaultFilterSettings;

            // Cache initialization
            InitCaches(CurrentEntity);
            ThrowBusinessResult(result);
        }


        /// <summary>
        /// Switching to single select keeps only the first farm when several are selected and ends
        /// the edit; switching to multi-select leaves the selection as it is.
        /// </summary>
        public void SetFarmsSelectionMode(LookupSelectionMode selectionMode)
        {
            _farmSelectionMode = selectionMode;

            if (selectionMode == LookupSelectionMode.SingleSelect)
            {
                // If there are already multiselect enables, take the first one
                if (CurrentItem.FarmIds != null && CurrentItem.FarmIds.Count > 1)
                {
                    CurrentItem.FarmIds = CurrentItem.FarmIds.Take(1).ToList();
                    CurrentItem.EndEdit();
                }
            }
        }

        /// <summary>
        /// Save the current selected filter if it has changed.
        /// </summary>
        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            BusinessResult result = new BusinessResult();
            DefaultFilterSettings localFilter;
            if (_openingMode == PVContextLevel.FromAdmin)
            {
                localFilter = PVContextManager.AdminDefaultFilterSettings;
            }
            else
            {
                localFilter = PVContextManager.DefaultFilterSettings;
            }

            // Saving is skipped when the cached filter for the opening mode compares equal to
            // CurrentEntity. Otherwise the filter is saved with ChangedFilters.Sort, and the
            // result of resetting map repositioning for the current setting mode is merged into
            // the same result.
            if (localFilter != CurrentEntity)
            {
                SettingsManager.SaveDefaultFilterSettings(CurrentEntity,
                    _openingMode,
                    ChangedFilters.Sort,
                    result);

                result.Merge(ServiceProviderHelper<IFormatService>.Instance.ResetMapRepositioning(PVContextManager.CurrentSettingMode));
            }
            // Success is set from the merged result before it is thrown, so the manager records
            // the outcome even when an exception follows.
            e.Success = !result.HasViolations();

            ThrowBusinessResult(result);
        }

        /// <summary>
        /// Initializes the filter caches, once the filter has been loaded or the user click on 'Accept'.<br/>
        /// It is useful to load the Lookups which are not kept in memory (in order to reset bindings).
        /// </summary>
        public void InitCaches(DefaultFilterSettings filter)
        {
            // Queues one request for each non-empty part of the filter and runs them all in a
            // single LoadEntities call. For example, a filter with a year and two farms queues the
            // raw harvest-year list and an id load of those two farms.
            LoadingListManager<ItemOfEntity<DefaultFilterSettings>, UIItemModuleManager> loadingListManager = new LoadingListManager<ItemOfEntity<DefaultFilterSettings>, UIItemModuleManager>();


            // Any set year loads the whole raw harvest-year list, not only that year.
            if (filter.HarvestYearId != Guid.Empty)
            {
                loadingListManager.GetEntities(new LookupHarvestYearFilter { LoadingLevel = LoadingLevel.Raw });
            }


            if (filter.FarmIds != null && filter.FarmIds.Count > 0)
            {
                // The HashSet drops duplicate ids before the load.
                HashSet<Guid> farmIds = new HashSet<Guid>(filter.FarmIds);
                // We search if there is not some farms to reinitialize
                loadingListManager.GetEntities(new LookupFarmFilter { IdsToLoad = farmIds, LoadingLevel = LoadingLevel.Id });
            }


            if (filter.FarmGroupIds != null && filter.FarmGroupIds.Count > 0)
            {
                // We search if there is not some farm to reinitialize
                HashSet<Guid> ids = new HashSet<Guid>(filter.FarmGroupIds);
                loadingListManager.GetEntities
                    (new LookupFarmGroupFilter
                    {
                        IdsToLoad = ids,
                        LoadingLevel = LoadingLevel.Id
                    });
            }


            if (filter.CompanyIds != null && filter.CompanyIds.Count > 0)
            {
                // We search if there is not some company to reinitialize
                HashSet<Guid> ids = new HashSet<Guid>(filter.CompanyIds);
                loadingListManager.GetEntities(new LookupCompanyFilter { IdsToLoad = ids, LoadingLevel = LoadingLevel.Id });
            }

            // Errors from every queued load come back in this one result.
            loadingListManager.LoadEntities(this, out BusinessResult result);

            // Throw all the processed errors.
            ThrowBusinessResult(result);
        }

        /// <summary>
        /// Read-only; change it through SetFarmsSelectionMode, which also trims the current
        /// selection.
        /// </summary>
        public LookupSelectionMode FarmSelectionMode
        {
            get
            {
                return _farmSelectionMode;
            }
        }
    }
}
