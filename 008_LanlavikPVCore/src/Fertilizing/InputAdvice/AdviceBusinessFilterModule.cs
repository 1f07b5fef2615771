/*
 * Holds the advice filter entity and keeps it in step with the user's default filter settings
 * (companies, harvest year, farm groups). The constructor wires three things: handlers that fill
 * the region-level-2 and company labor lookup queries, a notifier that invalidates their data
 * providers, and the default-settings module's change event. LoadFilter must run first, because it
 * creates the entity that the lookup handlers, ClearFilter and DefaultFilterSettingsChanged all
 * read. When the defaults change, the cached lookup data and the chosen region codes and company
 * labor ids are cleared. This means selections made for the previous companies do not stay in the
 * filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.Query;
using Lanlavik.PV.Common;
using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.PV.Common.Advice;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Core;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.PV.Core.Third;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.Windows.Rights;
using Window = System.Windows.Window;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows;
using Lanlavik.PV.Core.Settings.InputDefaultFilterSettings;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common.Third.CompanyLabor;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Third.CompanyLabor;
using Lanlavik.PV.Common.Location;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Core.Fertilizing.InputAdvice.AdviceBusinessFilter;
using System.Windows.Controls;
using BooleanResponse = Lanlavik.PV.Common.BooleanOrEmptyResponse;
using Lanlavik.Data.Internal;

namespace Lanlavik.PV.Core.Fertilizing.InputAdvice
{
    public class AdviceBusinessFilterModule : UIItemModule<AdviceFilter, AdviceBusinessFilter.AdviceFilterView>, IBusinessFilterModule
    {
        /// <summary>
        /// Static and read once by the static constructor, so every instance sends the same country
        /// code to the region-level-2 lookup.
        /// </summary>
        private static string _countryCodeIso;

        public IPVModule HostModule { get; set; }
        public InputDefaultFilterSettingsModule DefaultFilterSettingsModule { get; set; }
        /// <summary>
        /// When a host is set, liveness follows the host instead of the base module. The host must
        /// then be an InputFertiModule, or the cast throws.
        /// </summary>
        public override bool IsAlive
        {
            get
            {
                if (HostModule != null)
                {
                    return ((InputFertiModule)HostModule).IsAlive;
                }

                return base.IsAlive;
            }
        }

        static AdviceBusinessFilterModule()
        {
            _countryCodeIso = FunctionManagerClientHelper.GetSolutionCountryCode();
        }

        /// <summary>
        /// Subscribes the lookup initializers and the notifier handler. It also creates a
        /// default-settings module whose FilterChanged is routed to DefaultFilterSettingsChanged.
        /// </summary>
        public AdviceBusinessFilterModule() :
          base(UIModuleBaseOptions.NotNotifyEditing, UIModuleBaseOptions.ReadOnly)
        {
            LookupRegionLevel2Module.LookupEvents[AdviceFilterView.RegionLevel2CodesProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LocationFilter>>(this.AdviceBusinessFilterModule_InitializeRegionLevel2);
            LookupCompanyLaborModule.LookupEvents[AdviceFilterView.CompanyLaborIdsProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupCompanyLaborFilter>>(this.AdviceBusinessFilterModule_InitializeCompanyLabor);
            InstanceFor<UINotifier<AdviceBusinessFilterNotifierEventArgs>>(FertilizingBusinessFilterNotifierDescriptions.AdviceBusinessFilterNotifierDescription).Notified += new EventHandler<AdviceBusinessFilterNotifierEventArgs>(this.AdviceBusinessFilterModule_Notified);
            this.DefaultFilterSettingsModule = new InputDefaultFilterSettingsModule(null);
            this.DefaultFilterSettingsModule.FilterChanged += DefaultFilterSettingsModule_FilterChanged;
        }

        /// <summary>
        /// Only flags equal to true trigger an invalidation. A null argument, or flags that are
        /// false or unset, leave both providers untouched.
        /// </summary>
        private void AdviceBusinessFilterModule_Notified(object sender, AdviceBusinessFilterNotifierEventArgs e)
        {
            if (e != null)
            {
                if (e.IsRegionLevel2Changed == true)
                {
                    InstanceFor<RegionLevel2DataProvider>(RegionLevel2DataProvider.ContextDescription).Invalidate();
                }

                if (e.IsCompanyLaborsChanged == true)
                {
                    InstanceFor<LookupCompanyLaborDataProvider>(LookupCompanyLaborDataProvider.ContextDescription).Invalidate();
                }
            }
        }
        /// <summary>
        /// Builds the company labor query from the current filter's default settings, so it depends
        /// on LoadFilter having run. Typed criteria switch to the UserHeight loading level and pass
        /// the criteria text as FilterValue. Without criteria, only a forced trigger sets the Other
        /// level; any other trigger leaves the level as it was.
        /// </summary>
        private void AdviceBusinessFilterModule_InitializeCompanyLabor(object sender, InitializeLookupModuleEventArgs<LookupCompanyLaborFilter> e)
        {
            // ToList gives the query its own copy of the ids. A null CompanyIds would make ToList
            // throw.
            e.Params.CompanyIds = this.CurrentItem.DefaultFilterSettings.CompanyIds.ToList();
            e.Params.IsAssociatedToFertiAdviceClosed = true;
            e.Params.HarvestYearId = this.CurrentItem.DefaultFilterSettings.HarvestYearId;
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.UserHeight;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else
            {
                if (e.CurrentTrigger == InitializeTrigger.Force)
                {
                    e.Params.LoadingLevel = LoadingLevel.Other;
                }
            }
        }
        /// <summary>
        /// Follows the same criteria and trigger rules as the company labor handler, but sets them
        /// on a new LookupRegionLevel2Filter stored in CustomFilter. Here the CompanyIds list is
        /// shared rather than copied.
        /// </summary>
        private void AdviceBusinessFilterModule_InitializeRegionLevel2(object sender, InitializeLookupModuleEventArgs<LocationFilter> e)
        {
            e.Params.CountryCodeISO = _countryCodeIso;

            e.Params.CustomFilter = new LookupRegionLevel2Filter() { CompanyIds = CurrentEntity.DefaultFilterSettings.CompanyIds };

            if (e.FilterParams != null)
            {
                (e.Params.CustomFilter as LookupRegionLevel2Filter).LoadingLevel = LoadingLevel.UserHeight;
                (e.Params.CustomFilter as LookupRegionLevel2Filter).FilterValue = e.FilterParams.Criteria.ToString();
            }
            else
            {
                if (e.CurrentTrigger == InitializeTrigger.Force)
                {
                    (e.Params.CustomFilter as LookupRegionLevel2Filter).LoadingLevel = LoadingLevel.Other;
                }
            }
        }

        #region Default filter settings
        private void DefaultFilterSettingsModule_FilterChanged(object sender, DefaultFilterSettingsChangedEventArgs e)
        {
            DefaultFilterSettingsChanged(e.ChangedFilters);
        }

        /// <summary>
        /// Opens an edit only if none is open. It resets the four tri-state criteria to Empty and
        /// empties both lists in place. It ends the edit only if it opened the edit and Validate
        /// succeeds; otherwise the edit stays open. When the caller was already editing, closing is
        /// left to the caller.
        /// </summary>
        public void ClearFilter()
        {
            bool stateSetInEditing = CurrentItem.IsEditing;
            if (!stateSetInEditing)
            {
                CurrentItem.BeginEdit();
            }

            // Each criterion is written only when it differs from Empty, so criteria that are
            // already cleared are not reassigned.
            if (CurrentItem.InitializedCurrentAdvice != BooleanResponse.Empty)
            {
                CurrentItem.InitializedCurrentAdvice = BooleanResponse.Empty;
            }
            if (CurrentItem.InitializedPreviousAdvice != BooleanResponse.Empty)
            {
                CurrentItem.InitializedPreviousAdvice = BooleanResponse.Empty;
            }
            if (CurrentItem.FinishedCurrentAdvice != BooleanResponse.Empty)
            {
                CurrentItem.FinishedCurrentAdvice = BooleanResponse.Empty;
            }
            if (CurrentItem.ClosedCurrentAdvice != BooleanResponse.Empty)
            {
                CurrentItem.ClosedCurrentAdvice = BooleanResponse.Empty;
            }

            if (CurrentItem.RegionLevel2Codes != null)
            {
                CurrentItem.RegionLevel2Codes.Clear();
            }

            if (CurrentItem.CompanyLaborIds != null)
            {
                CurrentItem.CompanyLaborIds.Clear();
            }

            if (stateSetInEditing == false && CurrentItem.Validate(System.Globalization.CultureInfo.CurrentCulture))
            {
                CurrentItem.EndEdit();
            }
        }

        /// <summary>
        /// Does nothing until LoadFilter has created the entity. Otherwise it rebuilds the default
        /// settings, then clears each lookup provider together with the matching selection. The
        /// next lookup therefore loads against the new companies and harvest year.
        /// </summary>
        public void DefaultFilterSettingsChanged(DefaultFilterSettings defaultFilterSettings)
        {
            if (CurrentEntity != null)
            {
                // Initializes default filter settings
                InitializeDefaultFilterSettings(defaultFilterSettings);
                InstanceFor<RegionLevel2DataProvider>(RegionLevel2DataProvider.ContextDescription).Clear();
                if (CurrentItem.RegionLevel2Codes != null)
                {
                    CurrentItem.RegionLevel2Codes.Clear();
                }

                InstanceFor<LookupCompanyLaborDataProvider>(LookupCompanyLaborDataProvider.ContextDescription).Clear();
                if (CurrentItem.CompanyLaborIds != null)
                {
                    CurrentItem.CompanyLaborIds.Clear();
                }
            }
        }


        #endregion Default filter settings

        #region Methods

        /// <summary>
        /// Replaces the whole filter entity. Default settings are set before the additional
        /// criteria, and both must be set before any lookup or ClearFilter reads CurrentItem.
        /// </summary>
        public void LoadFilter()
        {
            CurrentEntity = new AdviceFilter();

            // Initialize default filter settings
            InitializeDefaultFilterSettings(DefaultFilterSettingsModule.CurrentEntity);

            // Init additional filter settings
            InitializeAdditionalFilter();
        }

        /// <summary>
        /// Copies CompanyIds by reference and HarvestYearId by value. Farm groups depend on
        /// context: in client mobility mode they are a copy of the sync basket's ids; for non-admin
        /// users they are loaded from the service. For admins outside client mode, FarmGroupIds is
        /// not assigned here.
        /// </summary>
        private void InitializeDefaultFilterSettings(DefaultFilterSettings defaultFilterSettings)
        {
            CurrentEntity.DefaultFilterSettings = new DefaultFilterSettings
            {
                CompanyIds = defaultFilterSettings.CompanyIds,
                HarvestYearId = defaultFilterSettings.HarvestYearId
            };

            //Init farmgroup
            if (OrganismMobilityModeManager.CurrentMode == OrganismMobilityMode.Client)
            {
                CurrentEntity.DefaultFilterSettings.FarmGroupIds =
                   new List<Guid>(Lanlavik.PV.Core.Settings.SettingsManager.GetSettings<SyncSettings>().SyncBasketFarmGroupIds);
            }
            else if (!FunctionManagerClientHelper.GetIsUserAdmin(FunctionManager.Instance))
            {
                CurrentEntity.DefaultFilterSettings.FarmGroupIds = ServiceProviderHelper<ILoadThirdService>.Instance.LoadCurrentUserFarmGroupIds(out var result);
                // The business result from the service call is handed to CheckBusinessResult after
                // the ids have already been assigned.
                CheckBusinessResult(result);
            }
        }

        /// <summary>
        /// Gives each criterion a fresh BooleanResponse. It also creates empty lists, so
        /// ClearFilter and DefaultFilterSettingsChanged find lists to clear rather than null.
        /// OADValidated starts as true.
        /// </summary>
        private void InitializeAdditionalFilter()
        {
            CurrentEntity.InitializedCurrentAdvice = new BooleanResponse();
            CurrentEntity.InitializedPreviousAdvice = new BooleanResponse();
            CurrentEntity.FinishedCurrentAdvice = new BooleanResponse();
            CurrentEntity.ClosedCurrentAdvice = new BooleanResponse();
            CurrentEntity.RegionLevel2Codes = new List<string>();
            CurrentEntity.CompanyLaborIds = new List<Guid>();
            CurrentEntity.OADValidated = true;
        }

        public void SaveFilter() { }

        #endregion
    }
}
