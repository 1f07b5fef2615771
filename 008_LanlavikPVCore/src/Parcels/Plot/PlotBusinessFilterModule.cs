/*
 * Drives the plot business filter: crops, varieties, islets, cities, fertilizing tools,
 * specifications and PAC crops chosen in lookups, all scoped by the farms and harvest year of the
 * default filter settings module. The constructor hooks one Initialize handler per lookup, which
 * writes that scope and a used-in-plots restriction into its params before each load, plus
 * handlers for crop changes, scope changes and plot notifications. LoadFilter must run first: it
 * builds the filter entity once, and ClearFilter and DefaultFilterSettingsChanged do nothing while
 * there is no item. Crop or scope changes empty dependent selections and drop provider caches;
 * notifications reload or invalidate them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Location;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.Specification;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Plot.PlotBusinessFilter;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Business filter module of the plots: the crops, varieties, islets, cities, advisory tools, specifications and PAC
    /// crops chosen, and the plot filter settings (the date the plots stand at...), within the farms and the harvest year
    /// of the default filter settings. The lookups only offer what the plots of those farms and that year use; their
    /// caches are reloaded when plots are saved or deleted.
    /// </summary>
    public class PlotBusinessFilterModule : UIItemModule<PlotFilter, PlotFilterView>, IBusinessFilterModule
    {
        /// <summary>
        /// Set on the first LoadFilter call, so later calls keep the existing filter and its
        /// selections instead of replacing them.
        /// </summary>
        private bool _isLoad;

        /// <summary>
        /// Source of the farms and harvest year: LoadFilter copies its current entity into the
        /// filter, and its FilterChanged event runs DefaultFilterSettingsChanged.
        /// </summary>
        public InputDefaultFilterSettingsModule DefaultFilterSettingsModule { get; set; }

        /// <summary>
        /// Host module.
        /// </summary>
        public IPVModule HostModule { get; set; }

        /// <summary>
        /// When hosted, liveness follows the host module so the filter lives and dies with it.
        /// </summary>
        public override bool IsAlive
        {
            get
            {
                // Precondition: a host module must also implement IIsAliveProvider, or this direct
                // cast throws InvalidCastException.
                if (HostModule != null)
                {
                    return ((IIsAliveProvider)HostModule).IsAlive;
                }
                return base.IsAlive;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlotBusinessFilterModule"/> class, with default filter settings
        /// read through no settings service.
        /// </summary>
        public PlotBusinessFilterModule()
            : this(new InputDefaultFilterSettingsModule((ISettingsService)null))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlotBusinessFilterModule"/> class. Read-only and not reporting
        /// edits, so changes to the filter do not mark the host as dirty.
        /// </summary>
        public PlotBusinessFilterModule(InputDefaultFilterSettingsModule defaultFilterSettingsModule)
            : base(UIModuleBaseOptions.NotNotifyEditing, UIModuleBaseOptions.ReadOnly)
        {
            // Every lookup is wired to the same handler name; overload resolution picks the
            // overload whose event args match that lookup's filter type, so each lookup gets its
            // own params set before loading.
            LookupCropModule.LookupEvents[PlotFilterView.CropIdsProperty].Initialize += PlotBusinessFilterModule_Initialize;
            LookupVarietyModule.LookupEvents[PlotFilterView.VarietyIdsProperty].Initialize += PlotBusinessFilterModule_Initialize;
            LookupCityModule.LookupEvents[PlotFilterView.CityIdsProperty].Initialize += PlotBusinessFilterModule_Initialize;
            LookupOADFertilizingModule.LookupEvents[PlotFilterView.OADFertilizingIdsProperty].Initialize += PlotBusinessFilterModule_Initialize;
            LookupIsletModule.LookupEvents[PlotFilterView.IsletIdsProperty].Initialize += PlotBusinessFilterModule_Initialize;
            LookupSpecificationModule.LookupEvents[PlotFilterView.SpecificationIdsProperty].Initialize += PlotBusinessFilterModule_Initialize;
            LookupPACCropModule.LookupEvents[PlotFilterView.PACCropIdsProperty].Initialize += PlotBusinessFilterModule_Initialize;
            // Plot notifications come through this notifier; UINotifier_Notified reloads or
            // invalidates the lookup caches named by each notification.
            InstanceFor<UINotifier<PlotBusinessFilterNotifierEventArgs>>(ParcelsBusinessFilterNotifierDescriptions.PlotBusinessFilterNotifierDescription).Notified += UINotifier_Notified;

            DefaultFilterSettingsModule = defaultFilterSettingsModule;
            // A change of the farms or of the harvest year resets the selections: each lookup is scoped by them.
            DefaultFilterSettingsModule.FilterChanged += DefaultFilterSettingsModule_FilterChanged;

            // The varieties offered are those of the crops chosen.
            PlotFilterView.CropIdsProperty.ItemsChanged += CropIdsProperty_ItemsChanged;
        }

        /// <summary>
        /// Cached varieties were loaded for the species of the previous crops, so the cache is
        /// dropped and the chosen varieties emptied; the next variety load rebuilds its species
        /// list from the new crops.
        /// </summary>
        private void CropIdsProperty_ItemsChanged(object sender, PrimitiveItemsChangedEventArgs<Guid> e)
        {
            InstanceFor<LookupVarietyDataProvider>(LookupVarietyDataProvider.Description).Clear();
            if (CurrentItem != null && CurrentItem.VarietyIds != null)
            {
                CurrentItem.VarietyIds.Clear();
            }
        }

        #region Lookups

        /// <summary>
        /// The loading level of a lookup: the text typed when the user types, else, on a cold start, the selected entities
        /// alone.
        /// </summary>
        private static void SetLoadingLevel<TFilter>(InitializeLookupModuleEventArgs<TFilter> e, Common.Lookup.LookupFilterBase filter)
        {
            // Typed text (FilterParams set) loads only the matches of that text; a cold start
            // without typing loads only the selected entities; any other trigger leaves the
            // params' loading level as it was.
            if (e.FilterParams != null)
            {
                filter.LoadingLevel = LoadingLevel.FilterTextOnly;
                filter.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.ColdStart)
            {
                filter.LoadingLevel = LoadingLevel.WithoutEntitiesAndSelectedEntities;
            }
        }

        private void PlotBusinessFilterModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupCropFilter> e)
        {
            e.Params.FarmIds = CurrentEntity.DefaultFilterSettings.FarmIds;
            e.Params.HarvestYearId = CurrentEntity.DefaultFilterSettings.HarvestYearId;
            // Only referential crops used by plots of those farms in that year are offered, at
            // crop level alone, and no user crop may be created from the referential here.
            e.Params.CanCreateUserDataFromReferential = false;
            e.Params.IsUsedInPlotOnly = true;
            e.Params.DataKinds = DataKinds.Referential;
            e.Params.CropInfoLevels = LookupCropInfoLevels.OnlyCrop;
            SetLoadingLevel(e, e.Params);
        }

        private void PlotBusinessFilterModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupVarietyFilter> e)
        {
            e.Params.FarmIds = CurrentEntity.DefaultFilterSettings.FarmIds;
            e.Params.HarvestYearId = CurrentEntity.DefaultFilterSettings.HarvestYearId;
            e.Params.CanCreateUserDataFromReferential = false;
            e.Params.IsUsedInPlotOnly = true;
            e.Params.DataKinds = DataKinds.Referential;
            // The varieties of the botanical species of the crops chosen (any variety when no crop is known).
            if (CurrentItem.CropIds != null)
            {
                // Distinct species ids of the chosen crops: two crops of species 7 and one of
                // species 9 give [7, 9]; a crop the provider no longer returns is skipped.
                List<int> cropSpeciesIds = new List<int>();
                foreach (var cropId in CurrentItem.CropIds)
                {
                    LookupCrop crop = InstanceFor<LookupCropDataProvider>(LookupCropDataProvider.Description).GetEntity(cropId);
                    if (crop != null && !cropSpeciesIds.Contains(crop.BotanicalSpeciesId))
                    {
                        cropSpeciesIds.Add(crop.BotanicalSpeciesId);
                    }
                }
                // An empty species list is never assigned, so a crop choice that resolves to no
                // species does not narrow the varieties.
                if (cropSpeciesIds.Count > 0)
                {
                    e.Params.BotanicalSpeciesIds = cropSpeciesIds;
                }
            }
            SetLoadingLevel(e, e.Params);
            // On a cold start without typed text, the chosen varieties are passed as selected keys
            // so they appear selected in the lookup.
            if (e.FilterParams == null && e.CurrentTrigger == InitializeTrigger.ColdStart && CurrentEntity.VarietyIds != null)
            {
                e.Params.SelectedKeys = new HashSet<Guid>(CurrentEntity.VarietyIds);
            }
        }

        private void PlotBusinessFilterModule_Initialize(object sender, InitializeLookupModuleEventArgs<LocationFilter> e)
        {
            List<Guid> farmIds = CurrentEntity.DefaultFilterSettings.FarmIds;
            Guid harvestYearId = CurrentEntity.DefaultFilterSettings.HarvestYearId;
            string country = FunctionManagerClientHelper.GetSolutionCountryCode();

            HashSet<Guid> cityIds = null;
            // City ids are kept as strings: empty ones are skipped and the rest parsed, so ["",
            // id] gives a one-element set; a string that is not a Guid makes the Guid constructor
            // throw.
            if (CurrentEntity.CityIds != null)
            {
                cityIds = new HashSet<Guid>(CurrentEntity.CityIds.Where(id => !string.IsNullOrEmpty(id)).Select(id => new Guid(id)));
            }

            // Unlike the other lookups, the city scope travels in a custom filter object and no
            // loading level is set here; the helper call then completes the params with the
            // solution country.
            e.Params.CustomFilter = new LocationPVFilter
            {
                DataKinds = DataKinds.Referential,
                IsFilteredByCountry = false,
                IsUsedInPlotOnly = true,
                SelectedKeys = cityIds,
                HarvestYearId = harvestYearId,
                FarmIds = farmIds
            };
            LocationHelper.LookupCityInitialize(this, country, string.Empty, string.Empty, e.Params);
        }

        private void PlotBusinessFilterModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupOADFertilizingFilter> e)
        {
            e.Params.FarmIds = CurrentEntity.DefaultFilterSettings.FarmIds;
            e.Params.HarvestYearId = CurrentEntity.DefaultFilterSettings.HarvestYearId;
            e.Params.IsUsedInPlotOnly = true;
            SetLoadingLevel(e, e.Params);
        }

        private void PlotBusinessFilterModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupIsletQuery> e)
        {
            e.Params.FarmIds = CurrentEntity.DefaultFilterSettings.FarmIds;
            e.Params.HarvestYearId = CurrentEntity.DefaultFilterSettings.HarvestYearId;
            // Islets of plots in scope only, and the user may not add an islet from this lookup.
            e.Params.UsedPlotOnly = true;
            e.Params.CanUserAddIslet = false;
            SetLoadingLevel(e, e.Params);
        }

        private void PlotBusinessFilterModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupSpecificationFilter> e)
        {
            e.Params.FarmIds = CurrentEntity.DefaultFilterSettings.FarmIds;
            e.Params.HarvestYearId = CurrentEntity.DefaultFilterSettings.HarvestYearId;
            // Only specifications in use within those farms and that year are offered.
            e.Params.IsSpecificationUsedOnly = true;
            SetLoadingLevel(e, e.Params);
        }

        private void PlotBusinessFilterModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupPACCropFilter> e)
        {
            e.Params.FarmIds = CurrentEntity.DefaultFilterSettings.FarmIds;
            e.Params.HarvestYearId = CurrentEntity.DefaultFilterSettings.HarvestYearId;
            // PAC crops are limited to those used in plots of the scope.
            e.Params.UsedInPlotOnly = true;
            SetLoadingLevel(e, e.Params);
        }

        #endregion

        private void DefaultFilterSettingsModule_FilterChanged(object sender, DefaultFilterSettingsChangedEventArgs e)
        {
            // The event hands over the new settings as ChangedFilters, which become the filter's
            // default settings.
            DefaultFilterSettingsChanged(e.ChangedFilters);
        }

        /// <summary>
        /// Empties every criterion chosen (the date the plots stand at included), and commits the filter when it is valid.
        /// </summary>
        public void ClearFilter()
        {
            // Before LoadFilter there is nothing to clear.
            if (CurrentItem == null)
            {
                return;
            }
            // Edit mode is entered only if not already active, so these changes join any pending
            // edit and are committed together.
            if (!CurrentItem.IsEditing)
            {
                CurrentItem.BeginEdit();
            }
            ClearList(CurrentItem.CropIds);
            ClearList(CurrentItem.VarietyIds);
            ClearList(CurrentItem.IsletIds);
            ClearList(CurrentItem.CityIds);
            ClearList(CurrentItem.OADFertilizingIds);
            ClearList(CurrentItem.SpecificationIds);
            ClearList(CurrentItem.SupportIds);
            ClearList(CurrentItem.PACCropIds);
            CurrentItem.BlockNumber = null;
            CurrentItem.OnlyWithGeometry = null;
            CurrentItem.WithDiagnosisInfo = null;
            CurrentItem.CropCycleComplete = null;
            CurrentItem.AddSupplyOrder = null;
            // New instances replace the area filter and the plot filter settings, resetting every
            // field of both at once, the stand date included.
            CurrentItem.UpdatingEntity.Area = new AreaFilter();
            CurrentItem.UpdatingEntity.PlotFilterSettings = new PlotFilterSettings();

            // When validation fails the item stays in edit mode with the emptied values
            // uncommitted.
            if (Validate(CultureInfo.CurrentCulture))
            {
                EndEdit();
            }
        }

        private static void ClearList<T>(IList<T> list)
        {
            // Any list of the filter may be null; a null list is skipped.
            if (list != null)
            {
                list.Clear();
            }
        }

        /// <summary>
        /// The farms or the harvest year changed: the lookups' caches are dropped and the selections emptied (nothing is
        /// done before LoadFilter made the filter).
        /// </summary>
        public void DefaultFilterSettingsChanged(DefaultFilterSettings defaultFilterSettings)
        {
            // Without an item the new settings are not stored; LoadFilter reads them later from
            // DefaultFilterSettingsModule.
            if (CurrentItem == null)
            {
                return;
            }
            // Stored before the caches are dropped, so the next lookup loads are scoped by the new
            // farms and year.
            CurrentEntity.DefaultFilterSettings = defaultFilterSettings;
            InstanceFor<LookupCropDataProvider>(LookupCropDataProvider.Description).Clear();
            ClearList(CurrentItem.CropIds);
            InstanceFor<LookupVarietyDataProvider>(LookupVarietyDataProvider.Description).Clear();
            ClearList(CurrentItem.VarietyIds);
            InstanceFor<LookupOADFertilizingDataProvider>(LookupOADFertilizingDataProvider.Description).Clear();
            ClearList(CurrentItem.OADFertilizingIds);
            InstanceFor<LookupIsletDataProvider>(LookupIsletDataProvider.Description).Clear();
            ClearList(CurrentItem.IsletIds);
            // Specifications, PAC crops and cities lose their selections only; their providers are
            // left as they are.
            ClearList(CurrentItem.SpecificationIds);
            ClearList(CurrentItem.PACCropIds);
            ClearList(CurrentItem.CityIds);
        }

        /// <summary>
        /// Makes the filter, once: the default filter settings of the module, every criterion empty.
        /// </summary>
        public void LoadFilter()
        {
            if (_isLoad)
            {
                return;
            }
            _isLoad = true;
            // Every list starts empty rather than null so handlers and ClearList can work on them;
            // the default settings are those of the settings module at this moment.
            CurrentEntity = new PlotFilter
            {
                DefaultFilterSettings = DefaultFilterSettingsModule.CurrentEntity,
                CropIds = new List<Guid>(),
                VarietyIds = new List<Guid>(),
                IsletIds = new List<Guid>(),
                CityIds = new List<string>(),
                OADFertilizingIds = new List<Guid>(),
                SpecificationIds = new List<Guid>(),
                SupportIds = new List<Guid>(),
                PACCropIds = new List<Guid>(),
                Area = new AreaFilter()
            };
        }

        /// <summary>
        /// Commits the criteria being edited.
        /// </summary>
        public void SaveFilter()
        {
            // Nothing is started here: only an edit already in progress that validates is
            // committed, otherwise pending edits stay as they are.
            if (CurrentItem != null && CurrentItem.IsEditing && Validate(CultureInfo.CurrentCulture))
            {
                EndEdit();
            }
        }

        #region UINotifier events

        /// <summary>
        /// Plots were saved or deleted: the caches of the lists they changed are reloaded (the entities chosen alone) on a
        /// save or a delete, invalidated otherwise.
        /// </summary>
        private void UINotifier_Notified(object sender, PlotBusinessFilterNotifierEventArgs e)
        {
            // A null notification is ignored.
            if (e == null)
            {
                return;
            }
            // Delete, Update and Save reload the affected caches; any other action only
            // invalidates them.
            bool reload = e.Action == StateContextInfoLevel.Delete || e.Action == StateContextInfoLevel.Update || e.Action == StateContextInfoLevel.Save;
            if (e.IsCropsChanged)
            {
                var provider = InstanceFor<LookupCropDataProvider>(LookupCropDataProvider.Description);
                if (!reload)
                {
                    provider.Invalidate();
                }
                else
                {
                    // The cache is emptied, then only the chosen crops are fetched again so they
                    // still display; with nothing chosen the cache stays empty.
                    provider.Clear();
                    if (CurrentEntity?.CropIds != null && CurrentEntity.CropIds.Count > 0)
                    {
                        // The returned crops and the business result are both discarded: the call
                        // is made for its effect on the provider's cache.
                        provider.GetEntities(new LookupCropFilter
                        {
                            IdsToLoad = new HashSet<Guid>(CurrentEntity.CropIds),
                            LoadingLevel = LoadingLevel.WithoutEntities,
                            DataKinds = DataKinds.Referential,
                            IsUsedInPlotOnly = true,
                            FarmIds = CurrentEntity.DefaultFilterSettings.FarmIds,
                            HarvestYearId = CurrentEntity.DefaultFilterSettings.HarvestYearId,
                            CropInfoLevels = LookupCropInfoLevels.OnlyCrop
                        }, out BusinessResult _);
                    }
                }
            }
            // Varieties, fertilizing tools and cities follow the same clear-then-reload pattern
            // with their own filters.
            if (e.IsVarietiesChanged)
            {
                var provider = InstanceFor<LookupVarietyDataProvider>(LookupVarietyDataProvider.Description);
                if (!reload)
                {
                    provider.Invalidate();
                }
                else
                {
                    provider.Clear();
                    if (CurrentEntity?.VarietyIds != null && CurrentEntity.VarietyIds.Count > 0)
                    {
                        provider.GetEntities(new LookupVarietyFilter
                        {
                            IdsToLoad = new HashSet<Guid>(CurrentEntity.VarietyIds),
                            LoadingLevel = LoadingLevel.WithoutEntities,
                            DataKinds = DataKinds.Referential,
                            IsUsedInPlotOnly = true,
                            FarmIds = CurrentEntity.DefaultFilterSettings.FarmIds,
                            HarvestYearId = CurrentEntity.DefaultFilterSettings.HarvestYearId
                        }, out BusinessResult _);
                    }
                }
            }
            if (e.IsOADFertilizingsChanged)
            {
                var provider = InstanceFor<LookupOADFertilizingDataProvider>(LookupOADFertilizingDataProvider.Description);
                if (!reload)
                {
                    provider.Invalidate();
                }
                else
                {
                    provider.Clear();
                    if (CurrentEntity?.OADFertilizingIds != null && CurrentEntity.OADFertilizingIds.Count > 0)
                    {
                        provider.GetEntities(new LookupOADFertilizingFilter
                        {
                            IdsToLoad = new HashSet<Guid>(CurrentEntity.OADFertilizingIds),
                            LoadingLevel = LoadingLevel.WithoutEntities,
                            IsUsedInPlotOnly = true,
                            FarmIds = CurrentEntity.DefaultFilterSettings.FarmIds,
                            HarvestYearId = CurrentEntity.DefaultFilterSettings.HarvestYearId
                        }, out BusinessResult _);
                    }
                }
            }
            if (e.IsCitiesChanged)
            {
                var provider = InstanceFor<CityDataProvider>(CityDataProvider.Description);
                if (!reload)
                {
                    provider.Invalidate();
                }
                else
                {
                    provider.Clear();
                    // Same string-to-Guid conversion as the city lookup; a null filter or city
                    // list leaves cityIds null and skips the reload.
                    List<Guid> cityIds = CurrentEntity?.CityIds?.Where(id => !string.IsNullOrEmpty(id)).Select(id => new Guid(id)).ToList();
                    if (cityIds != null && cityIds.Count > 0)
                    {
                        provider.GetEntities(new CityFilter
                        {
                            IdsToLoad = new HashSet<Guid>(cityIds),
                            LoadingLevel = LoadingLevel.WithoutEntities,
                            IsUsedInPlotOnly = true,
                            FarmIds = CurrentEntity.DefaultFilterSettings.FarmIds,
                            HarvestYearId = CurrentEntity.DefaultFilterSettings.HarvestYearId,
                            DataKinds = DataKinds.Referential
                        }, out BusinessResult _);
                    }
                }
            }
            // Islets are only cleared, whatever the action, with no reload of the chosen ones.
            if (e.IsIsletsChanged)
            {
                InstanceFor<LookupIsletDataProvider>(LookupIsletDataProvider.Description).Clear();
            }
        }

        #endregion
    }
}
