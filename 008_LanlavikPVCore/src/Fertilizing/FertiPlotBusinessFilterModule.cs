/*
 * Drives a read-only filter form for fertilized plots, where the user narrows results by crop,
 * variety, city and OAD fertilizing entries on top of farm and harvest-year defaults held by a
 * separate settings module. LoadFilter must run first, because it builds the filter entity and the
 * four empty id lists that every handler reads. Each lookup's Initialize event is answered by an
 * overload that copies the current farms and harvest year into that lookup's parameters. When the
 * defaults change, the selections and most lookup caches are cleared. When the notifier reports
 * data changes, the matching cache is cleared and the selected ids are reloaded, or the cache is
 * only invalidated.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.PV;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.City;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Location;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Business filter module for FertiPlot.
    /// </summary>
    public class FertiPlotBusinessFilterModule : UIItemModule<FertiPlotFilter, Lanlavik.PV.Core.Fertilizing.FertiPlotBusinessFilter.FertiPlotFilterView>, IBusinessFilterModule
    {
        /// <summary>
        /// Guards LoadFilter so the filter entity is built once. Nothing in this class resets it,
        /// so later LoadFilter calls keep the existing entity and its selections.
        /// </summary>
        private bool _isLoad = false;
        /// <summary>
        /// Source of the farm and harvest-year defaults. LoadFilter takes its CurrentEntity as the
        /// filter's DefaultFilterSettings, and the constructor subscribes to its FilterChanged
        /// event so that selections are reset when the defaults change.
        /// </summary>
        public InputDefaultFilterSettingsModule DefaultFilterSettingsModule { get; set; }

        /// <summary>
        /// Host module.
        /// </summary>
        public IPVModule HostModule { get; set; }

        /// <summary>
        /// Indicates whether the object is entirely in the implicit state.
        /// </summary>
        public override bool IsAlive
        {
            // When a host module is set, liveness comes from the host through IIsAliveProvider, so
            // this module reports itself alive exactly as long as its host does. The direct cast
            // throws InvalidCastException if the host does not implement that interface.
            get
            {
                if (HostModule != null)
                {
                    return ((IIsAliveProvider)HostModule).IsAlive;
                }
                return base.IsAlive;
            }
        }

        /// <summary>
        /// Gets the OAD filter right.
        /// </summary>
        public RightType OADFilterRightType
        {
            // Edit is returned only when the function looked up by this code exists with a right
            // other than NoAccess and at least one of the three exchange settings flags equals 1.
            // Every other case, including a missing function, yields NoAccess.
            get
            {
                if (FunctionManager.Instance.GetFunction("212") != null && FunctionManager.Instance.GetFunction("212").RightType != RightType.NoAccess)
                {
                    if (SettingsManager.GetSettings<ExchangeExportSettings>().IsFarmstar == 1 || SettingsManager.GetSettings<ExchangeExportSettings>().IsAirinov == 1 || SettingsManager.GetSettings<ExchangeExportSettings>().IsAbelio == 1)
                    {
                        return RightType.Edit;
                    }
                }
                return RightType.NoAccess;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FertiPlotBusinessFilterModule"/> class.
        /// </summary>
        public FertiPlotBusinessFilterModule()
            : this(new InputDefaultFilterSettingsModule((ISettingsService)null))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FertiPlotBusinessFilterModule"/> class.
        /// </summary>
        public FertiPlotBusinessFilterModule(InputDefaultFilterSettingsModule defaultFilterSettingsModule)
            : base(UIModuleBaseOptions.NotNotifyEditing, UIModuleBaseOptions.ReadOnly)
        {
            // The same overloaded handler name is attached to four lookups, and overload
            // resolution picks the version whose event-args type matches each lookup's filter:
            // crop, variety, LocationFilter for cities, and OAD fertilizing.
            LookupCropModule.LookupEvents[Lanlavik.PV.Core.Fertilizing.FertiPlotBusinessFilter.FertiPlotFilterView.CropIdsProperty].Initialize += this.FertiPlotBusinessFilterModule_Initialize;
            LookupVarietyModule.LookupEvents[Lanlavik.PV.Core.Fertilizing.FertiPlotBusinessFilter.FertiPlotFilterView.VarietyIdsProperty].Initialize += this.FertiPlotBusinessFilterModule_Initialize;
            LookupCityModule.LookupEvents[Lanlavik.PV.Core.Fertilizing.FertiPlotBusinessFilter.FertiPlotFilterView.CityIdsProperty].Initialize += this.FertiPlotBusinessFilterModule_Initialize;
            LookupOADFertilizingModule.LookupEvents[Lanlavik.PV.Core.Fertilizing.FertiPlotBusinessFilter.FertiPlotFilterView.OADFertilizingIdsProperty].Initialize += this.FertiPlotBusinessFilterModule_Initialize;
            // Change notifications carry per-list flags and an action. UINotifier_Notified uses
            // them to refresh or invalidate each affected lookup cache.
            this.InstanceFor<UINotifier<FertiPlotBusinessFilterNotifierEventArgs>>(FertilizingBusinessFilterNotifierDescriptions.FertiPlotBusinessFilterNotifierDescription).Notified += this.UINotifier_Notified;

            // The handler is attached to whatever module is passed in, so a null argument throws
            // NullReferenceException on the next line. The parameterless constructor passes a
            // module built with a null settings service.
            DefaultFilterSettingsModule = defaultFilterSettingsModule;
            DefaultFilterSettingsModule.FilterChanged += DefaultFilterSettingsModule_FilterChanged;

            // Handle crop dependency
            Lanlavik.PV.Core.Fertilizing.FertiPlotBusinessFilter.FertiPlotFilterView.CropIdsProperty.ItemsChanged += CropIdsProperty_ItemsChanged;
        }
        /// <summary>
        /// Handles the ItemsChanged event of the CropIds property.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="PrimitiveItemsChangedEventArgs{Guid}"/> instance containing the event data.</param>
        private void CropIdsProperty_ItemsChanged(object sender, PrimitiveItemsChangedEventArgs<Guid> e)
        {
            // The variety lookup is narrowed by the botanical species of the selected crops, so
            // any crop change drops cached varieties and the selected variety ids. The species
            // restriction is rebuilt on the variety lookup's next Initialize.
            InstanceFor<LookupVarietyDataProvider>(LookupVarietyDataProvider.Description).Clear();
            if (CurrentItem.VarietyIds !=null)
            {
               CurrentItem.VarietyIds.Clear();
            }
            
        }
        private void FertiPlotBusinessFilterModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupCropFilter> e)
        {
            // The crop lookup is restricted to referential crops used in fertilized plots for the
            // current farms and harvest year, at crop level only, with no user data created from
            // the referential.
            e.Params.FarmIds = CurrentEntity.DefaultFilterSettings.FarmIds;
            e.Params.HarvestYearId = CurrentEntity.DefaultFilterSettings.HarvestYearId;

            e.Params.CanCreateUserDataFromReferential = false;
            e.Params.IsUsedInFertiPlotOnly = true;
            e.Params.DataKinds = DataKinds.Referential;
            e.Params.CropInfoLevels = LookupCropInfoLevels.OnlyCrop;
            // FilterParams is set when the user types in the lookup, and then only items matching
            // the typed criteria are loaded. Without it, a cold start loads at the lighter level,
            // and other triggers keep the parameters' existing loading level.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.FilterTextOnly;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else
            {
                if (e.CurrentTrigger == InitializeTrigger.ColdStart)
                {
                    e.Params.LoadingLevel = LoadingLevel.WithoutEntitiesAndSelectedEntities;
                }
            }
        }
        private void FertiPlotBusinessFilterModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupVarietyFilter> e)
        {
            // Variety parameters mirror the crop lookup's context so both lists describe the same
            // farms and harvest year.
            e.Params.FarmIds = CurrentEntity.DefaultFilterSettings.FarmIds;
            e.Params.HarvestYearId = CurrentEntity.DefaultFilterSettings.HarvestYearId;
            e.Params.CanCreateUserDataFromReferential = false;
            e.Params.IsUsedInFertiPlotOnly = true;
            e.Params.DataKinds = DataKinds.Referential;
            // Handle crop dependency
            if (CurrentItem.CropIds != null)
            {
                // Collects the distinct botanical species of the selected crops, skipping crops
                // the crop provider cannot resolve. Example: crops A and B of species 7 and crop C
                // of species 9 give [7, 9].
                List<int> cropSpeciesIds = new List<int>();
                foreach (var cropId in CurrentItem.CropIds)
                {
                    LookupCrop crop = this.InstanceFor<LookupCropDataProvider>(LookupCropDataProvider.Description).GetEntity(cropId);
                    if ((crop != null) && !cropSpeciesIds.Contains(crop.BotanicalSpeciesId))
                    {
                        cropSpeciesIds.Add(crop.BotanicalSpeciesId);
                    }
                }
                // When no species was found, because no crops are selected or none resolved,
                // BotanicalSpeciesIds is left unset and varieties are not narrowed by species.
                if (cropSpeciesIds.Count > 0)
                {
                    e.Params.BotanicalSpeciesIds = cropSpeciesIds;
                }
            }
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.FilterTextOnly;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else
            {
                if (e.CurrentTrigger == InitializeTrigger.ColdStart)
                {
                    e.Params.LoadingLevel = LoadingLevel.WithoutEntitiesAndSelectedEntities;
                    // On cold start the already selected variety ids are handed over as selected
                    // keys, so the lookup can show them before any list is loaded. The HashSet
                    // drops duplicate ids.
                    if (this.CurrentEntity.VarietyIds != null)
                    {
                        e.Params.SelectedKeys = new HashSet<Guid>(this.CurrentEntity.VarietyIds);
                    }
                }
            }
        }

        private void FertiPlotBusinessFilterModule_Initialize(object sender, InitializeLookupModuleEventArgs<LocationFilter> e)
        {
            // Unlike the other lookups, the city lookup gets a custom LocationPVFilter built here,
            // and LocationHelper then completes the parameters.
            List<Guid> farmIds = CurrentEntity.DefaultFilterSettings.FarmIds;
            Guid harvestYearId = this.CurrentEntity.DefaultFilterSettings.HarvestYearId;

            // Filter on cities
            string country = FunctionManagerClientHelper.GetSolutionCountryCode();
            // The zip code and city name stay empty, so only the country code and the custom
            // filter shape the city query.
            string zipCode = string.Empty;
            string cityName = string.Empty;
            HashSet<Guid> cityIds = null;
            DataKinds dataKinds = DataKinds.Referential;

            // City ids are stored as strings. Empty entries are skipped, and each other entry is
            // parsed with new Guid, which throws FormatException on malformed text. A null CityIds
            // list leaves SelectedKeys null.
            if (CurrentEntity.CityIds != null)
            {
                cityIds = new HashSet<Guid>();
                foreach (string id in CurrentEntity.CityIds)
                {
                    if (!string.IsNullOrEmpty(id))
                    {
                        cityIds.Add(new Guid(id));
                    }
                }
            }

            // Filter on the cities that contain a Plot 
            InstanceFor<LookupPlotDataProvider>(LookupPlotDataProvider.Description).Clear();
            // The plot cache is cleared first so the query below reflects the current farms and
            // year. The plots of that single harvest year and those farms supply the city names
            // that restrict the city list to cities holding a plot.
            LookupPlotDataProvider plotDataProvider = InstanceFor<LookupPlotDataProvider>(LookupPlotDataProvider.Description);
            LookupPlotFilter plotFilter = new LookupPlotFilter();
            plotFilter.LoadingLevel = Lanlavik.PV.Common.LoadingLevel.WithoutEntitiesAndSelectedEntities;
            plotFilter.HarvestYearIds = new List<Guid> { harvestYearId };
            plotFilter.FarmIds = farmIds;

            BusinessResult result;
            IEnumerable<LookupPlot> plotPV = plotDataProvider.GetEntities(plotFilter, out result);
            HashSet<string> plotCityName = null;
            // If the provider returns null or reports violations, plotCityName stays null and
            // PlotCityNames is null, so no plot-based restriction is sent. The HashSet removes
            // repeats: three plots in two towns give two names.
            if (plotPV != null && !result.HasViolations())
            {
                plotCityName = new HashSet<string>(plotPV.Select(item => item.CityName));
            }

            // Country filtering is switched off inside the custom filter. The country code is
            // still passed separately to LocationHelper below.
            e.Params.CustomFilter = new LocationPVFilter
            {
                DataKinds = dataKinds,
                IsFilteredByCountry = false,
                IsUsedInFertiPlotOnly = true,
                SelectedKeys = cityIds,
                HarvestYearId = harvestYearId,
                FarmIds = farmIds,
                PlotCityNames = plotCityName != null ? plotCityName.ToList() : null
            };
            // Must run after CustomFilter is assigned, since it receives the same e.Params object
            // that already carries the location filter.
            LocationHelper.LookupCityInitialize(this, country, zipCode, cityName, e.Params);

        }

        private void FertiPlotBusinessFilterModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupOADFertilizingFilter> e)
        {
            // The OAD fertilizing lookup gets the farm and year context but, unlike the crop and
            // variety lookups, no DataKinds or user-data setting.
            e.Params.FarmIds = CurrentEntity.DefaultFilterSettings.FarmIds;
            e.Params.HarvestYearId = CurrentEntity.DefaultFilterSettings.HarvestYearId;

            e.Params.IsUsedInFertiPlotOnly = true;
            // Same loading rule as the crop lookup: typed text loads only matching items, a cold
            // start loads at the lighter level, and other triggers keep the existing level.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.FilterTextOnly;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else
            {
                if (e.CurrentTrigger == InitializeTrigger.ColdStart)
                {
                    e.Params.LoadingLevel = LoadingLevel.WithoutEntitiesAndSelectedEntities;
                }
            }
        }

        /// <summary>
        /// DefaultFilterSettingsModule filter event changed handler.
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="e">e.</param>
        private void DefaultFilterSettingsModule_FilterChanged(object sender, DefaultFilterSettingsChangedEventArgs e)
        {
            // Forwards only the changed settings, which replace the filter's defaults and reset
            // every selection.
            DefaultFilterSettingsChanged(e.ChangedFilters);        
        }

        /// <summary>
        /// Clears filter.
        /// </summary>
        public void ClearFilter()
        {
            // The lists are emptied in place rather than replaced, so the same instances stay on
            // the entity. Null lists are skipped.
            if (CurrentItem.CropIds != null)
            {
                CurrentItem.CropIds.Clear();
            }
            if (CurrentItem.VarietyIds != null)
            {
                CurrentItem.VarietyIds.Clear();
            }
            if (CurrentItem.CityIds != null)
            {
                CurrentItem.CityIds.Clear();
            }
            if (CurrentItem.OADFertilizingIds != null)
            {
                CurrentItem.OADFertilizingIds.Clear();
            }

            // The edit is committed through EndEdit only when validation passes under the current
            // culture. Otherwise the edit stays open with the emptied lists.
            if (Validate(CultureInfo.CurrentCulture))
            {
                this.EndEdit();
            }
        }
        /// <summary>
        /// Defaults the filter settings changed.
        /// </summary>
        /// <param name="defaultFilterSettings">The default filter settings.</param>
        public void DefaultFilterSettingsChanged(DefaultFilterSettings defaultFilterSettings)
        {
            // Does nothing while no item is current, for example before LoadFilter has run.
            if (CurrentItem != null)
            {
                // The new defaults are set before any cache is cleared, so the next lookup
                // Initialize reads the new farms and harvest year.
                CurrentEntity.DefaultFilterSettings = defaultFilterSettings;
                // Each lookup cache is cleared together with its selections, since items loaded
                // for the old farms or year could otherwise still be offered or kept selected.
                InstanceFor<LookupCropDataProvider>(LookupCropDataProvider.Description).Clear();
                if (CurrentItem.CropIds != null)
                {
                    CurrentItem.CropIds.Clear();
                }
                InstanceFor<LookupVarietyDataProvider>(LookupVarietyDataProvider.Description).Clear();

                if (CurrentItem.VarietyIds != null)
                {
                    CurrentItem.VarietyIds.Clear();
                }
                InstanceFor<LookupOADFertilizingDataProvider>(LookupOADFertilizingDataProvider.Description).Clear();

                if (CurrentItem.OADFertilizingIds != null)
                {
                    CurrentItem.OADFertilizingIds.Clear();
                }

                if (CurrentItem.CityIds != null)
                {                   
                        CurrentItem.CityIds.Clear();                  
                }
            }
        }

        /// <summary>
        /// Loads the filter.
        /// </summary>
        public void LoadFilter()
        {
            // The first call builds the entity and later calls are ignored, which keeps the user's
            // selections across repeated loads.
            if (this._isLoad == false)
            {
                this._isLoad = true;
                // The filter's defaults come from the settings module's current entity at load
                // time. Later changes arrive through DefaultFilterSettingsChanged.
                CurrentEntity = new FertiPlotFilter()
                {
                    DefaultFilterSettings = this.DefaultFilterSettingsModule.CurrentEntity
                };
                this.InitializeAdditionalFilter();
            }
        }
        /// <summary>
        /// Initializes the AdditionalFilter.
        /// </summary>
        private void InitializeAdditionalFilter()
        {
            // Every list starts empty and non-null, so the Clear calls and the Count checks in the
            // handlers work from the first use.
            CurrentEntity.CityIds = new List<string>();
            CurrentEntity.CropIds = new List<Guid>();
            CurrentEntity.VarietyIds = new List<Guid>();
            CurrentEntity.OADFertilizingIds = new List<Guid>();
        }
        /// <summary>
        /// Saves the filter.
        /// </summary>
        public void SaveFilter()
        {
            throw new NotSupportedException();
        }


        #region UINotifier events

        /// <summary>
        /// Handles the Notified event of the UINotifier.
        /// Refresh data.
        /// </summary>
        private void UINotifier_Notified(object sender, FertiPlotBusinessFilterNotifierEventArgs e)
        {
            // Each sub-handler checks its own change flag and touches only its own provider, so
            // one notification can refresh several lookups, and the call order has no effect on
            // the outcome.
            UINotifier_CropNotified(e);
            UINotifier_VarietyNotified(e);
            UINotifier_CityNotified(e);
            UINotifier_OADFertilizingNotified(e);
        }
        /// <summary>
        /// Handles the Notified event of the UINotifier.
        /// Refreshs the crop list.
        /// </summary>
        private void UINotifier_CropNotified(FertiPlotBusinessFilterNotifierEventArgs e)
        {
            // Delete and Update clear the crop cache and then reload only the still-selected crop
            // ids, without full entities, so the selected crops are resolved again against fresh
            // data. For example, two selected crops request two ids. The business result is not
            // inspected.
            if (e != null && e.IsCropsChanged)
            {
                if (e.Action == StateContextInfoLevel.Delete || e.Action == StateContextInfoLevel.Update)
                {
                    this.InstanceFor<LookupCropDataProvider>(LookupCropDataProvider.Description).Clear();
                    if (this.CurrentItem != null && this.CurrentItem.CropIds != null && this.CurrentItem.CropIds.Count > 0)
                    {
                        BusinessResult result;
                        var filter = new LookupCropFilter();
                        filter.IdsToLoad = new HashSet<Guid>(CurrentEntity.CropIds);
                        filter.LoadingLevel = LoadingLevel.WithoutEntities;
                        filter.DataKinds = DataKinds.Referential;
                        filter.IsUsedInPlotOnly = true;
                        filter.FarmIds = this.CurrentEntity.DefaultFilterSettings.FarmIds;
                        filter.HarvestYearId = this.CurrentEntity.DefaultFilterSettings.HarvestYearId;
                        filter.CropInfoLevels = LookupCropInfoLevels.OnlyCrop;
                        this.InstanceFor<LookupCropDataProvider>(LookupCropDataProvider.Description).GetEntities(filter, out result);
                    }
                }
                else
                {
                    // Any other action leaves the cached crops in place and only marks the
                    // provider invalid.
                    this.InstanceFor<LookupCropDataProvider>(LookupCropDataProvider.Description).Invalidate();
                }
            }

        }
        /// <summary>
        /// Handles the Notified event of the UINotifier.
        /// Refreshs the Variety list.
        /// </summary>
        private void UINotifier_VarietyNotified(FertiPlotBusinessFilterNotifierEventArgs e)
        {
            // Same refresh rule as for crops, applied to varieties: Delete or Update clears the
            // cache and reloads the selected ids, and any other action invalidates.
            if (e != null && e.IsVarietiesChanged)
            {
                if (e.Action == StateContextInfoLevel.Delete || e.Action == StateContextInfoLevel.Update)
                {
                    this.InstanceFor<LookupVarietyDataProvider>(LookupVarietyDataProvider.Description).Clear();
                    if (this.CurrentItem != null && this.CurrentItem.VarietyIds != null && this.CurrentItem.VarietyIds.Count > 0)
                    {
                        BusinessResult result;
                        var filter = new LookupVarietyFilter();
                        // Only the selected varieties are reloaded, with the same farm, year and
                        // referential restrictions as the crop reload but no crop info level.
                        filter.IdsToLoad = new HashSet<Guid>(CurrentEntity.VarietyIds);
                        filter.LoadingLevel = LoadingLevel.WithoutEntities;
                        filter.DataKinds = DataKinds.Referential;
                        filter.IsUsedInPlotOnly = true;
                        filter.FarmIds = CurrentEntity.DefaultFilterSettings.FarmIds;
                        filter.HarvestYearId = CurrentEntity.DefaultFilterSettings.HarvestYearId;
                        this.InstanceFor<LookupVarietyDataProvider>(LookupVarietyDataProvider.Description).GetEntities(filter, out result);
                    }
                }
                else
                {
                    this.InstanceFor<LookupVarietyDataProvider>(LookupVarietyDataProvider.Description).Invalidate();
                }
            }
        }

        /// <summary>
        /// Refreshes the city provider with the same rule. The selected ids are stored as strings,
        /// so they are parsed before they are reloaded.
        /// </summary>
        private void UINotifier_CityNotified(FertiPlotBusinessFilterNotifierEventArgs e)
        {
            if (e != null && e.IsCitiesChanged)
            {
                if (e.Action == StateContextInfoLevel.Delete || e.Action == StateContextInfoLevel.Update)
                {
                    this.InstanceFor<CityDataProvider>(CityDataProvider.Description).Clear();
                    if (this.CurrentItem != null && this.CurrentItem.CityIds != null && this.CurrentItem.CityIds.Count > 0)
                    {
                        BusinessResult result;
                        var filter = new CityFilter();
                        filter.IdsToLoad = new HashSet<Guid>();

                        // Empty entries are skipped as in the location lookup setup; a malformed
                        // one still throws while the Guid is being parsed.
                        foreach (string id in CurrentEntity.CityIds)
                        {
                            if (!string.IsNullOrEmpty(id))
                            {
                                filter.IdsToLoad.Add(new Guid(id));
                            }
                        }
                        // Apart from the parsed ids, the reload filter carries the same farm,
                        // year, plot-use and referential settings as the other reloads.
                        filter.LoadingLevel = LoadingLevel.WithoutEntities;
                        filter.IsUsedInPlotOnly = true;
                        filter.FarmIds = this.CurrentEntity.DefaultFilterSettings.FarmIds;
                        filter.HarvestYearId = this.CurrentEntity.DefaultFilterSettings.HarvestYearId;
                        filter.DataKinds = DataKinds.Referential;
                        this.InstanceFor<CityDataProvider>(CityDataProvider.Description).GetEntities(filter, out result);
                    }
                }
                else
                {
                    // For actions other than Delete or Update, the city cache is only marked
                    // invalid.
                    this.InstanceFor<CityDataProvider>(CityDataProvider.Description).Invalidate();
                }
            }
        }

        /// <summary>
        /// Refreshes OAD fertilizing data with the same rule as the other lists. Its reload filter
        /// sets no DataKinds, matching its lookup initialisation.
        /// </summary>
        private void UINotifier_OADFertilizingNotified(FertiPlotBusinessFilterNotifierEventArgs e)
        {
            if (e != null && e.IsOADFertilizingsChanged)
            {
                if (e.Action == StateContextInfoLevel.Delete || e.Action == StateContextInfoLevel.Update)
                {
                    InstanceFor<LookupOADFertilizingDataProvider>(LookupOADFertilizingDataProvider.Description).Clear();
                    if (this.CurrentItem != null && this.CurrentItem.OADFertilizingIds != null &&
                        this.CurrentItem.OADFertilizingIds.Count > 0)
                    {
                        BusinessResult result;
                        var filter = new LookupOADFertilizingFilter();
                        // Only the selected OAD fertilizing ids are reloaded, and duplicates in
                        // the list collapse in the HashSet.
                        filter.IdsToLoad = new HashSet<Guid>(CurrentEntity.OADFertilizingIds);
                        filter.LoadingLevel = LoadingLevel.WithoutEntities;
                        filter.IsUsedInPlotOnly = true;
                        filter.FarmIds = this.CurrentEntity.DefaultFilterSettings.FarmIds;
                        filter.HarvestYearId = this.CurrentEntity.DefaultFilterSettings.HarvestYearId;
                        this.InstanceFor<LookupOADFertilizingDataProvider>(LookupOADFertilizingDataProvider.Description).GetEntities(filter, out result);
                    }
                }
                else
                {
                    // For actions other than Delete or Update, the OAD fertilizing cache is only
                    // marked invalid.
                    this.InstanceFor<LookupOADFertilizingDataProvider>(LookupOADFertilizingDataProvider.Description).Invalidate();
                }
            }
        }
        #endregion
    }
}
