/*
 * Holds the filter for cadastral plots: selected cities, owners, farming kinds, plot kinds and an
 * area range, plus the farms and harvest year taken from the default filter settings. LoadFilter
 * builds the filter entity once. The other members read CurrentEntity or CurrentItem, so
 * LoadFilter must run before them. The constructor wires the three lookups to their Initialize
 * handlers, the save/delete notifier and the default-settings module. On each notification the
 * city, owner and farming kind lookup providers are cleared and reloaded, or invalidated, in that
 * order. A failure stops the later steps.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Location;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcel;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Parcels.CadastralPlot.CadastralPlotBusinessFilter;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Settings.InputDefaultFilterSettings;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.Third.ExternalThird;
using Lanlavik.PV.Core.UIEntityForm;

namespace Lanlavik.PV.Core.Parcels.CadastralPlot
{
    public class CadastralPlotBusinessFilterModule :
        UIItemModule<CadastralPlotFilter, CadastralPlotFilterView>, IBusinessFilterModule
    {
        #region Properties

        /// <summary>
        /// Set by LoadFilter so that later calls return at once. No shown code resets it.
        /// </summary>
        private bool _isLoad;

        public InputDefaultFilterSettingsModule DefaultFilterSettingsModule { get; set; }

        /// <summary>
        /// Read from SettingsManager on every access; nothing is cached here.
        /// </summary>
        public static UnitSettings UnitSettings => SettingsManager.GetSettings<UnitSettings>();

        /// <summary>
        /// Recomputed from the current unit settings on each read.
        /// </summary>
        public static String SurfaceFormat => ParcelRule.SurfaceFormat(UnitSettings, PlotKindSurfaceUnitType.CadastralPlot);

        public IPVModule HostModule { get; set; }

        /// <summary>
        /// When a host module is set, the host's lifetime decides; otherwise the base value
        /// applies.
        /// </summary>
        public override bool IsAlive => HostModule is not null ? HostModule.IsAlive : base.IsAlive;

        /// <summary>
        /// The host is cast to IMapModule, so a null host or one that is not a map module throws
        /// here. Plot kinds are writable only in map mode and disabled otherwise.
        /// </summary>
        public RightType CadastralPlotKindsRightType => ((IMapModule)HostModule).IsMapMode ? RightType.Write : RightType.Disabled;
        #endregion

        #region Constructor

        /// <summary>
        /// The module is read-only and does not notify editing. The three lookups subscribe to the
        /// same handler name; the compiler picks the overload whose event-args type matches each
        /// lookup's filter type.
        /// </summary>
        public CadastralPlotBusinessFilterModule(InputDefaultFilterSettingsModule defaultFilterSettingsModule) : base(UIModuleBaseOptions.NotNotifyEditing, UIModuleBaseOptions.ReadOnly)
        {
            LookupCityModule.LookupEvents[CadastralPlotFilterView.CityIdsProperty].Initialize += CadastralPlotBusinessFilterModule_Initialize;
            LookupThirdModule.LookupEvents[CadastralPlotFilterView.OwnerIdsProperty].Initialize += CadastralPlotBusinessFilterModule_Initialize;
            LookupFarmingKindModule.LookupEvents[CadastralPlotFilterView.FarmingKindsProperty].Initialize += CadastralPlotBusinessFilterModule_Initialize;

            // Raised when cadastral plot data is saved, deleted or otherwise changed, so the
            // lookup providers can follow the stored data.
            InstanceFor<UINotifier<CadastralPlotBusinessFilterNotifierEventArgs>>(ParcelsBusinessFilterNotifierDescriptions.CadastralPlotBusinessFilterNotifierDescription).Notified += CadastralPlotBusinessFilterModule_Notified;

            #region Connect Default filter settings

            // Save default filter settings module.
            DefaultFilterSettingsModule = defaultFilterSettingsModule;

            // Connect the CadastralPlot control to the update of the default settings.
            DefaultFilterSettingsModule.FilterChanged += DefaultFilterSettingsModule_FilterChanged;

            #endregion

        }

        /// <summary>
        /// Only the changed filter settings from the event are passed on, not the whole settings
        /// module.
        /// </summary>
        private void DefaultFilterSettingsModule_FilterChanged(object sender, DefaultFilterSettingsChangedEventArgs e)
        {
            DefaultFilterSettingsChanged(e.ChangedFilters);
        }

        /// <summary>
        ///   Manages the CadastralPlotBusinessFilter notifier description
        /// </summary>
        private void CadastralPlotBusinessFilterModule_Notified(object sender, CadastralPlotBusinessFilterNotifierEventArgs e)
        {
            // A null argument is ignored. Nothing is reloaded and no result is checked.
            if (e != null)
            {
                BusinessResult result = new BusinessResult();

                // Each reload is merged into one result, and the next runs only while it is still
                // a success. Example: if the city load reports a violation, the owner and farming
                // kind providers are left as they were. CheckBusinessResult then reports the city
                // failure.
                result.Merge(ReloadCityCache(e));
                if (result.IsSuccess)
                {
                    result.Merge(ReloadOwnerCache(e));
                    if (result.IsSuccess)
                    {
                        result.Merge(ReloadFarmingKindCache(e));
                    }
                }
                CheckBusinessResult(result);
            }
        }
        /// <summary>
        /// Save or Delete empties the city provider, then reloads it with the cities used by
        /// cadastral plots for the current farms and harvest year. Any other action only
        /// invalidates it. When the filter has no city list, nothing is loaded and an empty result
        /// is returned.
        /// </summary>
        private BusinessResult ReloadCityCache(CadastralPlotBusinessFilterNotifierEventArgs e)
        {
            BusinessResult result = new BusinessResult();

            if (e.Action == StateContextInfoLevel.Save || e.Action == StateContextInfoLevel.Delete)
            {
                InstanceFor<CityDataProvider>(CityDataProvider.Description).Clear();
                if (CurrentItem != null
                    && CurrentItem.CityIds != null)
                {
                    CityFilter cPVFilter = new CityFilter()
                    {
                        LoadingLevel = LoadingLevel.Light,
                        IsUsedInCadastralPlotOnly = true,
                        FarmIds = CurrentEntity.DefaultFilterSettings.FarmIds,
                        HarvestYearId = CurrentEntity.DefaultFilterSettings.HarvestYearId,
                        DataKinds = DataKinds.Management
                    };

                    // With an empty list IdsToLoad stays unset, so the load is narrowed by the
                    // filter's other criteria only, not by id.
                    if (CurrentItem.CityIds.Count > 0)
                    {
                        cPVFilter.IdsToLoad = new HashSet<Guid>();
                        foreach (string id in CurrentItem.CityIds)
                        {
                            // City ids are kept as strings; empty entries are skipped as in the
                            // lookup initializer, and new Guid throws FormatException on a
                            // malformed one.
                            if (!String.IsNullOrEmpty(id))
                            {
                                cPVFilter.IdsToLoad.Add(new Guid(id));
                            }
                        }
                    }

                    // The loaded entities are not used here; only the result passed out by the
                    // provider is returned to the caller.
                    InstanceFor<CityDataProvider>(CityDataProvider.Description).GetEntities(cPVFilter, out result);
                }
            }
            else
            {
                InstanceFor<CityDataProvider>(CityDataProvider.Description).Invalidate();
            }
            return result;
        }
        /// <summary>
        /// Same pattern as the city reload, but for the third-party provider, restricted to
        /// customer thirds. Owner ids are already Guids, so they are copied into the set without
        /// parsing.
        /// </summary>
        private BusinessResult ReloadOwnerCache(CadastralPlotBusinessFilterNotifierEventArgs e)
        {
            BusinessResult result = new BusinessResult();

            if (e.Action == StateContextInfoLevel.Save || e.Action == StateContextInfoLevel.Delete)
            {
                InstanceFor<LookupThirdDataProvider>(LookupThirdDataProvider.Description).Clear();
                if (CurrentItem != null
                    && CurrentItem.OwnerIds != null)
                {
                    LookupThirdFilter lookupThirdFilter = new LookupThirdFilter()
                    {
                        LoadingLevel = LoadingLevel.Light,
                        UsedInCadastralPlotOnly = true,
                        FarmIds = CurrentEntity.DefaultFilterSettings.FarmIds,
                        HarvestYearId = CurrentEntity.DefaultFilterSettings.HarvestYearId,
                        ThirdCategories = ThirdCategories.Customer
                    };

                    if (CurrentItem.OwnerIds.Count > 0)
                    {
                        // The HashSet drops duplicate owner ids.
                        lookupThirdFilter.IdsToLoad = new HashSet<Guid>(CurrentItem.OwnerIds);
                    }

                    InstanceFor<LookupThirdDataProvider>(LookupThirdDataProvider.Description).GetEntities(lookupThirdFilter, out result);
                }
            }
            else
            {
                InstanceFor<LookupThirdDataProvider>(LookupThirdDataProvider.Description).Invalidate();
            }
            return result;
        }
        /// <summary>
        /// Same Save/Delete versus invalidate split as the other two reloads. Here the farming kind
        /// values themselves are the ids to load.
        /// </summary>
        private BusinessResult ReloadFarmingKindCache(CadastralPlotBusinessFilterNotifierEventArgs e)
        {
            BusinessResult result = new BusinessResult();

            if (e.Action == StateContextInfoLevel.Save || e.Action == StateContextInfoLevel.Delete)
            {
                InstanceFor<LookupFarmingKindDataProvider>(LookupFarmingKindDataProvider.Description).Clear();
                if (CurrentItem != null
                    && CurrentItem.FarmingKinds != null)
                {
                    LookupFarmingKindFilter lookupFarmingKindFilter = new LookupFarmingKindFilter()
                    {
                        LoadingLevel = LoadingLevel.Light,
                        FarmIds = CurrentEntity.DefaultFilterSettings.FarmIds,
                        HarvestYearId = CurrentEntity.DefaultFilterSettings.HarvestYearId,
                        UsedInCadastralPlotOnly = true
                    };

                    if (CurrentItem.FarmingKinds.Count > 0)
                    {
                        lookupFarmingKindFilter.IdsToLoad = new HashSet<FarmingKind>(CurrentItem.FarmingKinds);
                    }

                    InstanceFor<LookupFarmingKindDataProvider>(LookupFarmingKindDataProvider.Description).GetEntities(lookupFarmingKindFilter, out result);
                }
            }
            else
            {
                InstanceFor<LookupFarmingKindDataProvider>(LookupFarmingKindDataProvider.Description).Invalidate();
            }
            return result;
        }

        #endregion
        #region Lookup Triggers Methodes

        /// <summary>
        ///   Method used to set the filter params for the third lookup module.
        /// </summary>
        private void CadastralPlotBusinessFilterModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupThirdFilter> e)
        {
            // When filter params are supplied, only the loading level and filter value are set.
            // The method returns before the Show setup, so the remaining params keep their earlier
            // values.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Medium;
                // DEV-50788 : Lookups filtering should match only beginning of value
                e.Params.FilterValue = string.Empty;
                return;
            }

            // On the Show trigger the owner lookup is reset to a fixed profile. The filter panel
            // is hidden, no farm labor kinds or farmer mode are used, there is no farm group, and
            // the lookup is limited to thirds used in cadastral plots for the current farms and
            // year. Other triggers leave the params unchanged.
            if (e.CurrentTrigger == InitializeTrigger.Show)
            {
                e.Params.IsFilterShown = false;
                e.Params.FarmLaborKinds = FarmLaborKinds.None;
                e.Params.InputKind = InputKinds.EnterStock;
                e.Params.ThirdKinds = ThirdKinds.Custom;
                e.Params.FarmerMode = false;
                e.Params.FarmGroupId = Guid.Empty;
                e.Params.FarmIds = CurrentEntity.DefaultFilterSettings.FarmIds;
                e.Params.HarvestYearId = CurrentEntity.DefaultFilterSettings.HarvestYearId;
                // A new empty list is created on each show, so no affected thirds carry over from
                // a previous opening.
                e.Params.AffectedThirds = new List<Guid>();
                e.Params.UsedInCadastralPlotOnly = true;
                e.Params.LoadingLevel = LoadingLevel.Heavy;
            }
        }

        /// <summary>
        ///   Method used to set the filter params for the city lookup module.
        /// </summary>
        private void CadastralPlotBusinessFilterModule_Initialize(object sender, InitializeLookupModuleEventArgs<LocationFilter> e)
        {
            // Runs on every trigger. The country comes from the solution settings, while the state
            // codes are passed empty.
            string countryCode = FunctionManagerClientHelper.GetSolutionCountryCode();
            string stateCode = String.Empty;
            string stateCodeMandatory = String.Empty;

            List<Guid> farmIds = CurrentEntity.DefaultFilterSettings.FarmIds;
            Guid harvestYearId = CurrentEntity.DefaultFilterSettings.HarvestYearId;
            DataKinds dataKinds = DataKinds.Management;

            // Stays null when the entity has no city list. It becomes an empty set when the list
            // exists but holds only empty strings.
            HashSet<Guid> citySelectedKeys = null;
            if (CurrentEntity.CityIds is not null)
            {
                citySelectedKeys = new HashSet<Guid>();
                foreach (String cityId in CurrentEntity.CityIds)
                {
                    if (!String.IsNullOrEmpty(cityId))
                    {
                        // new Guid throws FormatException on a malformed city id, which stops the
                        // lookup initialization.
                        citySelectedKeys.Add(new Guid(cityId));
                    }
                }
            }

            // Country filtering is off, so cities are narrowed by farms, harvest year, data kind
            // and use in cadastral plots, with the current selection passed as selected keys.
            e.Params.CustomFilter = new LocationPVFilter
            {
                DataKinds = dataKinds,
                IsFilteredByCountry = false,
                IsUsedInCadastralPlotOnly = true,
                SelectedKeys = citySelectedKeys,
                HarvestYearId = harvestYearId,
                FarmIds = farmIds
            };

            // LocationHelper receives the params after CustomFilter is set, so it works on the
            // filter built above.
            LocationHelper.LookupCityInitialize(this, countryCode, stateCode, stateCodeMandatory, e.Params);
        }

        /// <summary>
        ///   Method used to set the filter params for the farming kind lookup module.
        /// </summary>
        private void CadastralPlotBusinessFilterModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupFarmingKindFilter> e)
        {

            // All four params are overwritten on every trigger, with no check of which trigger
            // fired.
            e.Params.LoadingLevel = LoadingLevel.Heavy;
            e.Params.FarmIds = CurrentEntity.DefaultFilterSettings.FarmIds;
            e.Params.HarvestYearId = CurrentEntity.DefaultFilterSettings.HarvestYearId;
            e.Params.UsedInCadastralPlotOnly = true;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Description: Clear the filter
        /// </summary>
        public void ClearFilter()
        {
            // Lists are emptied in place, so any holder of the same list instance sees the change.
            // A null CurrentItem throws here, so LoadFilter must have run.
            if (CurrentItem.CityIds != null)
            {
                CurrentItem.CityIds.Clear();
            }
            if (CurrentItem.FarmingKinds != null)
            {
                CurrentItem.FarmingKinds.Clear();
            }
            // An edit opened here is closed here, and only if validation passes. If the item was
            // already being edited, the edit stays open for whoever opened it. Example: called
            // while IsEditing is true, PVCadastralPlotKinds becomes None but EndEdit is skipped.
            var isEditing = CurrentItem.IsEditing;
            if (!isEditing)
            {
                CurrentItem.BeginEdit();
            }
            CurrentItem.PVCadastralPlotKinds = PVCadastralPlotKind.None;
            if (!isEditing && CurrentItem.Validate(CultureInfo.CurrentCulture))
            {
                CurrentItem.EndEdit();
            }

            if (CurrentItem.OwnerIds != null)
            {
                CurrentItem.OwnerIds.Clear();
            }
            // The entity's area is reset directly. The item's area is then reset again inside its
            // own edit, following the same open/close rule as the plot kinds.
            CurrentEntity.Area.Reset();
            var isAreaEditing = CurrentItem.Area.IsEditing;
            if (!isAreaEditing)
            {
                CurrentItem.Area.BeginEdit();
            }
            CurrentItem.Area.Reset();
            if (!isAreaEditing
                && CurrentItem.Area.Validate((CultureInfo.CurrentCulture)))
            {
                CurrentItem.Area.EndEdit();
            }
            // The module-level edit is ended only if the whole filter validates.
            if (Validate((CultureInfo.CurrentCulture)))
            {
                EndEdit();
            }
        }

        /// <summary>
        /// Description: Sets the defaut filter settings
        /// </summary>
        public void DefaultFilterSettingsChanged(DefaultFilterSettings defaultFilterSettings)
        {
            // The new settings replace the old ones at once. City, farming kind and owner
            // selections are then emptied, so no id chosen before the change stays in the filter.
            CurrentEntity.DefaultFilterSettings = defaultFilterSettings;


            // clear of caches
            if (CurrentItem.CityIds is not null)
                CurrentItem.CityIds.Clear();
            // Only the farming kind and external third providers are cleared here; the city
            // provider is left as it is.
            InstanceFor<LookupFarmingKindDataProvider>(LookupFarmingKindDataProvider.Description).Clear();
            if (CurrentItem.FarmingKinds is not null)
                CurrentItem.FarmingKinds.Clear();
            InstanceFor<LookupExternalThirdDataProvider>(LookupExternalThirdDataProvider.Description).Clear();
            if (CurrentItem.OwnerIds is not null)
                CurrentItem.OwnerIds.Clear();
        }

        /// <summary>
        /// Description: Load the filter
        /// </summary>
        public void LoadFilter()
        {
            // A second call returns early, which keeps the entity and any selections made since
            // the first load.
            if (_isLoad)
            {
                return;
            }

            _isLoad = true;

            // The default settings are taken from the settings module's current entity. If the
            // module is not that UIItemModule type, the as-cast gives null and reading
            // CurrentEntity throws.
            CurrentEntity = new CadastralPlotFilter()
            {
                DefaultFilterSettings = (DefaultFilterSettingsModule as UIItemModule<DefaultFilterSettings, Lanlavik.PV.Core.Settings.InputDefaultFilterSettings.DefaultFilterSettingsView, UIItemModuleManager>).CurrentEntity,
                Area = new AreaFilter()
            };

            BusinessResult result;
            // The area unit is the surface unit configured for cadastral plots.
            CurrentItem.Area.Unit = ServiceProviderHelper<ILoadUnitService>.Instance.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.CadastralPlot, out result);

            // Runs last so that cities, farming kinds and owners start as empty, non-null lists,
            // which the clear methods and reloads rely on.
            InitializeAdditionalFilter();
        }

        /// <summary>
        /// Description: Reset the filter
        /// </summary>
        private void InitializeAdditionalFilter()
        {
            // plot cities
            CurrentEntity.CityIds = new List<String>();

            // plot farming kinds
            CurrentEntity.FarmingKinds = new List<FarmingKind>();

            // plot owners
            CurrentEntity.OwnerIds = new List<Guid>();
        }
        
        /// <summary>
        /// Has an empty body, so calling it stores nothing.
        /// </summary>
        public void SaveFilter()
        {
        }
        #endregion
    }
}
