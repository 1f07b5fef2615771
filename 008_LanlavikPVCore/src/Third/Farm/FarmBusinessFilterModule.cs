/*
 * Holds a read-only farm filter entity and keeps it in step with a default-filter settings module
 * and the settings service. LoadFilter builds the entity from the settings module's current entity
 * and the globally saved farm filter, SaveFilter writes the farm filter settings back, and
 * ClearFilter resets the search fields and restores the city ids from the saved copy. Two lookup
 * initializers narrow the city and specification lookups by the selected cities and the default
 * company ids. A change in the default filter settings empties the city and specification
 * selections. LoadFilter has to run before the lookups open or ClearFilter runs, because both read
 * CurrentEntity without a null check.
 */
using System;
using System.Collections.Generic;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Control;
using Lanlavik.PV.Common.Location;
using Lanlavik.PV.Common.Parcels.Plot.Specification;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Settings.InputDefaultFilterSettings;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Core.Third.Farm.FarmBusinessFilter;
using Lanlavik.PV.UIContracts;

namespace Lanlavik.PV.Core.Third.Farm
{
    public class FarmBusinessFilterModule : UIItemModule<FarmFilter, FarmFilterView>, IBusinessFilterModule
    {
        public InputDefaultFilterSettingsModule DefaultFilterSettingsModule { get; set; }
        public DisplayDataMode CurrentDisplayDataMode { get; set; }
        public IPVModule HostModule { get; set; }
        /// <summary>
        /// HostModule must be an InputFarmModule: with any other type, or null, the as-cast yields
        /// null and reading IsAlive throws.
        /// </summary>
        public override bool IsAlive
        {
            get { return ((HostModule as InputFarmModule).IsAlive); }
        }

        public FarmBusinessFilterModule() :
            base(UIModuleBaseOptions.NotNotifyEditing, UIModuleBaseOptions.ReadOnly)
        {
            // The city lookup is keyed on the settings view's CityIds property and the
            // specification lookup on the filter view's SpecificationIds property.
            LookupEvents[FarmFilterSettingsView.CityIdsProperty].Initialize += Initialize_LocationFilter;
            LookupEvents[FarmFilterView.SpecificationIdsProperty].Initialize += FarmBusinessFilterModule_Initialize;

            // The settings module gets a null settings service, and its FilterChanged event passes
            // only the changed filters on to DefaultFilterSettingsChanged.
            DefaultFilterSettingsModule = new InputDefaultFilterSettingsModule((ISettingsService)null);
            DefaultFilterSettingsModule.FilterChanged += (sender, e) => DefaultFilterSettingsModule_FilterChanged(sender, e);

            // If no entity is set yet, InitLocationDataProviderCities does nothing and no cities
            // are preloaded.
            InitLocationDataProviderCities();
        }

        private void InitLocationDataProviderCities()
        {
            // Preloads the selected city ids into the LocationDataProvider for third-party data,
            // and the result goes to CheckBusinessResult.
            if (CurrentEntity != null)
            {
                BusinessResult businessResult;
                InstanceFor<LocationDataProvider>(
                    LocationDataProvider.AppDescription).InitializeCities(CurrentEntity.FarmFilterSettings.CityIds, DataKinds.Third, out businessResult);
                CheckBusinessResult(businessResult);
            }
        }

        private void DefaultFilterSettingsModule_FilterChanged(object sender, DefaultFilterSettingsChangedEventArgs e)
        {
            DefaultFilterSettingsChanged(e.ChangedFilters);
        }
        private void Initialize_LocationFilter(object sender, InitializeLookupModuleEventArgs<LocationFilter> e)
        {
            string countryCode = FunctionManagerClientHelper.GetSolutionCountryCode();
            string sortExpression = string.Empty;
            string searchExpression = string.Empty;
            DataKinds dataKinds;

            dataKinds = DataKinds.Third;

            // When there is no city list, cityIdsFilter stays null and no keys are marked. Null or
            // empty entries are skipped, duplicates collapse in the set, and any other entry must
            // parse as a Guid or new Guid throws.
            HashSet<Guid> cityIdsFilter = null;
            if (CurrentEntity.FarmFilterSettings.CityIds != null)
            {
                cityIdsFilter = new HashSet<Guid>();
                foreach (var cityId in CurrentEntity.FarmFilterSettings.CityIds)
                {
                    if (!string.IsNullOrEmpty(cityId))
                    {
                        cityIdsFilter.Add(new Guid(cityId));
                    }
                }
            }

            // A null or empty company list is passed as null, and IsUsedInFarmOnly limits the
            // lookup to cities used by farms.
            e.Params.CustomFilter = new LocationPVFilter()
            {
                DataKinds = dataKinds,
                IsFilteredByCountry = false,
                CompanyIds = !CurrentEntity.DefaultFilterSettings.CompanyIds.IsNullOrEmpty() ? CurrentEntity.DefaultFilterSettings.CompanyIds : null,
                IsUsedInFarmOnly = true,
                SelectedKeys = cityIdsFilter
            };

            LocationHelper.LookupCityInitialize(this, countryCode, sortExpression, searchExpression, e.Params);
        }

        /// <summary>
        /// Shows only visible specifications that are in use for the default companies. With typed
        /// criteria the criteria text becomes the filter value at the millesime list level,
        /// otherwise the filtered millesime level is used.
        /// </summary>
        private void FarmBusinessFilterModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupSpecificationFilter> e)
        {
            e.Params.IsOnlyVisible = true;
            e.Params.IsSpecificationUsedOnly = true;
            e.Params.CompanyIds = CurrentEntity.DefaultFilterSettings.CompanyIds;
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LookupSpecificationFilter.LIST_WITH_MILLESIMES_LOADING_LEVEL;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else
            {
                e.Params.LoadingLevel = LookupSpecificationFilter.LIST_WITH_MILLESIMES_FILTERED_LOADING_LEVEL;
            }

        }

        /// <summary>
        /// Each load replaces the whole entity, so name, code and other criteria entered earlier
        /// are lost.
        /// </summary>
        public void LoadFilter()
        {
            CurrentEntity = new FarmFilter() { DefaultFilterSettings = DefaultFilterSettingsModule.CurrentEntity };
            BusinessResult businessResult;
            // The farm settings are read at global context level, and any violation in the result
            // is thrown.
            CurrentEntity.FarmFilterSettings = InstanceOf<ISettingsService>().LoadFarmFilter(PVContextLevel.Global, out businessResult);
            if (businessResult.HasViolations())
            {
                ThrowBusinessResult(businessResult);
            }
        }

        public void SaveFilter()
        {
            BusinessResult result;
            // Only FarmFilterSettings is stored. The name, code, harvest year and specification
            // criteria are not saved.
            ServiceProviderHelper<ISettingsService>.Instance.SaveFarmFilter(CurrentEntity.FarmFilterSettings, PVContextLevel.Global, out result);

            if (result.HasViolations())
            {
                ThrowBusinessResult(result);
            }
        }

        public void ClearFilter()
        {
            BusinessResult result;
            // The saved settings are reloaded so the cities can be reset to their last stored
            // state. A load with violations throws and leaves the entity unchanged.
            FarmFilterSettings savedFilterSetting = ServiceProviderHelper<ISettingsService>.Instance.LoadFarmFilter(PVContextLevel.Global, out result);

            if (!result.HasViolations())
            {
                // If the current CityIds list is null and the saved one is not, a list is created
                // for the saved cities.
                if (CurrentEntity.FarmFilterSettings.CityIds != null)
                    CurrentEntity.FarmFilterSettings.CityIds.Clear();

                if (savedFilterSetting.CityIds != null)
                {
                    CurrentEntity.FarmFilterSettings.CityIds ??= new List<string>();
                    foreach (string cityId in savedFilterSetting.CityIds)
                    {
                        CurrentEntity.FarmFilterSettings.CityIds.Add(cityId);
                    }
                }

                // Text criteria become empty, the harvest year becomes Guid.Empty, matching goes
                // back to Begin and the specification selection becomes null.
                CurrentEntity.FarmFilterSettings.SettingsId = savedFilterSetting.SettingsId;
                CurrentEntity.Name = string.Empty;
                CurrentEntity.Code = string.Empty;
                CurrentEntity.FarmGroupName = string.Empty;
                CurrentEntity.PACIdentification = string.Empty;
                CurrentEntity.HarvestYearId = Guid.Empty;
                CurrentEntity.ContainsKind = ContainsOperatorKind.Begin;
                CurrentEntity.SpecificationIds = null;
            }
            else
                ThrowBusinessResult(result);
        }

        /// <summary>
        /// Both lookups filter by the default company ids, so after the new settings are stored the
        /// city and specification selections on CurrentItem are emptied and the cached
        /// specification lookup data is cleared.
        /// </summary>
        public void DefaultFilterSettingsChanged(DefaultFilterSettings defaultFilterSettings)
        {
            CurrentEntity.DefaultFilterSettings = defaultFilterSettings;
            if (CurrentItem.FarmFilterSettings != null && CurrentItem.FarmFilterSettings.CityIds != null && CurrentItem.FarmFilterSettings.CityIds.Count > 0)
            {
                CurrentItem.FarmFilterSettings.CityIds.Clear();
            }
            InstanceFor<LookupSpecificationDataProvider>(LookupSpecificationDataProvider.Description).Clear();
            if (CurrentItem.SpecificationIds != null)
            {
                CurrentItem.SpecificationIds.Clear();
            }
        }

    }
}
