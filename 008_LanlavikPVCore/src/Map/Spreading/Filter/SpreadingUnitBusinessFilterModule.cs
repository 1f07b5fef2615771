/*
 * Backs the spreading-unit business filter with a SpreadingUnitFilter entity that LoadFilter
 * builds once, using the default farm settings, an empty area in the HectaresCanton surface unit
 * and an empty city list. The module listens to default filter changes, which replace the settings
 * and drop selected cities. It also listens to a shared notifier that refreshes cached city and
 * land-lender lookup data. Lookup initialize events for land lenders, cities and cultural
 * practices are scoped with the farm ids of the default settings. ClearFilter resets every
 * criterion and commits the edit when validation passes.
 */
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UIEntityForm;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Common.Settings;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.List.City;
using Lanlavik.Windows.Lookups;
using Lanlavik.PV.Common.Location;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using LocationPVFilter = Lanlavik.PV.Common.Location.LocationPVFilter;
using Lanlavik.Data;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Core.Third;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.PV.Common.Third.FarmLabor;
using System.Linq;
using Lanlavik.Windows.Controls;

namespace Lanlavik.PV.Core.Map.Spreading.Filter
{
    using Progiciel = Lanlavik.Progiciel.Data.PostalAddress;

    public class SpreadingUnitBusinessFilterModule : UIItemModule<SpreadingUnitFilter, SpreadingUnitBusinessFilter.SpreadingUnitFilterView>, IBusinessFilterModule
    {
        #region Data
        /// <summary>
        /// Set by LoadFilter so the entity is created only once per module instance.
        /// </summary>
        bool _isLoad;
        /// <summary>
        /// Filtre par default
        /// </summary>
        public InputDefaultFilterSettingsModule DefaultFilterSettingsModule
        {
            get;
            set;
        }

        public IPVModule HostModule
        {
            get;
            set;
        }

        /// <summary>
        /// Settings pour les unité de surface
        /// </summary>
        public static UnitSettings UnitSettings
        {
            get
            {
                // Read from SettingsManager on every access rather than cached here.
                return SettingsManager.GetSettings<UnitSettings>();
            }
        }

        /// <summary>
        /// Format de la surface
        /// </summary>
        public static string SurfaceFormat
        {
            get
            {
                // Formats surfaces for the HectaresCanton unit type, the same type LoadFilter
                // loads for the area filter's unit.
                return Common.Parcel.ParcelRule.SurfaceFormat(UnitSettings, PlotKindSurfaceUnitType.HectaresCanton);
            }
        }

        /// <summary>
        /// Si le module est vivant.
        /// </summary>
        public override bool IsAlive
        {
            get
            {
                // When a host module is set, this module reports the host's liveness instead of
                // its own.
                if (HostModule != null)
                    return (HostModule as IIsAliveProvider).IsAlive;
                else
                    return base.IsAlive;
            }
        }
        #endregion

        #region Activation
        /// <summary>
        /// Initializes a new instance of the SpreadingUnitBusinessFilterModule class.
        /// </summary>
        /// <param name="defaultFilterSettingsModule">Module de filtre par default</param>
        public SpreadingUnitBusinessFilterModule(InputDefaultFilterSettingsModule defaultFilterSettingsModule)
            :base(Lanlavik.Windows.Data.UIModuleBaseOptions.NotNotifyEditing, Lanlavik.Windows.Data.UIModuleBaseOptions.ReadOnly)
        {
            DefaultFilterSettingsModule = defaultFilterSettingsModule;
            DefaultFilterSettingsModule.FilterChanged += new System.EventHandler<DefaultFilterSettingsChangedEventArgs>(DefaultFilterSettingsModule_FilterChanged);

            // Lookup handlers are registered here, before any lookup opens, so their parameters
            // apply from the first initialization.
            InitLookupEvents();

            // Subscribes to the shared spreading-unit notifier so the city and land-lender lookup
            // caches follow changes made elsewhere.
            InstanceFor<UINotifier<SpreadingUnitBusinessFilterNotifierEventArgs>>(ParcelsBusinessFilterNotifierDescriptions.SpreadingUnitBusinessFilterNotifierDescription).Notified += SpreadingUnitBusinessFilterModule_Notified;
        }

        private void SpreadingUnitBusinessFilterModule_Notified(object sender, SpreadingUnitBusinessFilterNotifierEventArgs e)
        {
            if (e == null) return;
            if (e.IsCitiesChanged == true)
            {
                // Created or Updated empties the city provider cache and reloads only the selected
                // cities; any other action just invalidates the cache.
                if (e.Action == Common.StateContextInfoLevel.Created || e.Action == Common.StateContextInfoLevel.Updated)
                {
                    InstanceFor<CityDataProvider>(CityDataProvider.Description).Clear();
                    if (CurrentItem != null && !CurrentItem.CityIds.IsNullOrEmpty())
                    {
                        BusinessResult result;
                        CityFilter filter = new CityFilter();
                        filter.IdsToLoad = new HashSet<Guid>();
                        // Empty ids are skipped and each remaining string goes through new Guid,
                        // which throws FormatException on a malformed value; for example ids ""
                        // and one GUID string give a single id to load.
                        filter.IdsToLoad.UnionWith(CurrentEntity.CityIds.Where(cityId => !string.IsNullOrEmpty(cityId)).Select(cityId =>
                                                                                    { 
                                                                                        return new Guid(cityId);
                                                                                    }
                                                                                    ));
                        filter.LoadingLevel = Common.LoadingLevel.Light;
                        // Farm ids come from the default filter settings, so reloaded cities keep
                        // the same farm scope as the city lookup.
                        filter.FarmIds = CurrentEntity.DefaultFilterSettings.FarmIds;
                        filter.DataKinds = Common.DataKinds.Production;
                        InstanceFor<CityDataProvider>(CityDataProvider.Description).GetEntities(filter, out result);
                        CheckBusinessResult(result);
                    }
                }
                else
                {
                    InstanceFor<CityDataProvider>(CityDataProvider.Description).Invalidate();
                }
            }
            if (e.IsLandLendersChanges == true)
            {
                if (e.Action == Common.StateContextInfoLevel.Created || e.Action == Common.StateContextInfoLevel.Updated)
                {
                    InstanceFor<LookupThirdDataProvider>(LookupThirdDataProvider.Description).Clear();
                    if (CurrentItem != null && CurrentItem.LandLenderIds != null)
                    {
                        BusinessResult result;
                        LookupThirdFilter filter = new LookupThirdFilter();
                        filter.IdsToLoad = new HashSet<Guid>();
                        // IdsToLoad starts empty and is replaced by the selected land-lender ids
                        // only when there are some.
                        if (!CurrentItem.LandLenderIds.IsNullOrEmpty())
                        {
                            filter.IdsToLoad = new HashSet<Guid>(CurrentItem.LandLenderIds);
                        }

                        filter.LoadingLevel = Common.LoadingLevel.Light;

                        filter.ThirdKinds = ThirdKinds.ThirdTiersOrganisation;

                        // Affiche seulement les types de tiers suivant (sinon dans le cas ou il n'y a pas de filtre sur le parent (le tier ou il est rattaché).
                        // Exemple, il n'y a pas de filtre, on charge tous les tiers types organisaitons et donc les éleveurs.
                        // Même si on désactive la possibilité de le sélectionner on l'a quand même dans la liste et le champs est en erreur ce qui n'est pas pertinent.
                        filter.ThirdCategories = ThirdCategories.LandLender;

                        InstanceFor<LookupThirdDataProvider>(LookupThirdDataProvider.Description).GetEntities(filter, out result);
                        CheckBusinessResult(result);
                    }
                }
                else
                {
                    InstanceFor<LookupThirdDataProvider>(LookupThirdDataProvider.Description).Invalidate();
                }
            }
        }

        /// <summary>
        /// DefaultFilterSettingsModule_FilterChanged
        /// </summary>
        /// <param name="sender">expéditeur</param>
        /// <param name="e">paramètres FilterChangedEventArgs</param>
        void DefaultFilterSettingsModule_FilterChanged(object sender, DefaultFilterSettingsChangedEventArgs e)
        {
            DefaultFilterSettingsChanged(e.ChangedFilters);
        }

        /// <summary>
        /// DefaultFilter settings changed.
        /// </summary>
        /// <param name="defaultFilterSettings"></param>
        public void DefaultFilterSettingsChanged(DefaultFilterSettings defaultFilterSettings)
        {
            // The new settings are stored before the CurrentItem null check, so the entity
            // receives them even when there is no view.
            CurrentEntity.DefaultFilterSettings = defaultFilterSettings;
            if (CurrentItem == null) return;
            if (CurrentItem.CityIds != null)
            {
                // Selected cities are dropped because the city lookup is scoped by the settings'
                // farm ids, which may just have changed.
                CurrentItem.CityIds.Clear();
            }
        }
        #endregion

        #region Lookups

        /// <summary>
        /// Initialize les events des lookups
        /// </summary>
        private void InitLookupEvents()
        {
            // The three handlers share one name; C# picks the overload by the event argument type,
            // so each lookup gets the handler for its own filter type (third, location, cultural
            // practice).
            LookupThirdModule.LookupEvents[SpreadingUnitBusinessFilter.SpreadingUnitFilterView.LandLenderIdsProperty].Initialize += SpreadingUnitBusinessFilterModule_Initialize;
            LookupCityModule.LookupEvents[SpreadingUnitBusinessFilter.SpreadingUnitFilterView.CityIdsProperty].Initialize += SpreadingUnitBusinessFilterModule_Initialize;
            LookupCulturalPracticeModule.LookupEvents[SpreadingUnitBusinessFilter.SpreadingUnitFilterView.CulturalPracticeIdsProperty].Initialize += SpreadingUnitBusinessFilterModule_Initialize;
        }

        private void SpreadingUnitBusinessFilterModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupCulturalPracticeFilter> e)
        {
            e.Params.NeedsNoneLabel = true;
        }

        private void SpreadingUnitBusinessFilterModule_Initialize(object sender, InitializeLookupModuleEventArgs<Progiciel.LocationFilter> e)
        {
            // kind de localité
            DataKinds locDataKinds = DataKinds.Production;
            // localités du pays
            string locCountryCode = string.Empty;

            // parametres du lookup
            Progiciel.LocationFilter locationFilter = e.Params;
            // kind de localité
            locDataKinds = DataKinds.Production;
            // pays de la solution
            locCountryCode = Common.Right.FunctionManagerClientHelper.GetSolutionCountryCode();

            // lookup pour les localité, pas de filtre sur le pays

            var path = string.Empty;
            // Farm ids from the default settings scope the city lookup, as in the reload done by
            // the notifier handler.
            var farmIds = CurrentEntity.DefaultFilterSettings.FarmIds;
            HashSet<Guid> selectedKeys = null;
            
            // selectedKeys stays null when there is no city list, and empty strings are skipped,
            // so only parsed GUIDs are passed as selected keys.
            if (CurrentEntity.CityIds != null)
            {
                selectedKeys = new HashSet<Guid>();
                foreach (var cityId in CurrentEntity.CityIds)
                {
                    if (!string.IsNullOrEmpty(cityId))
                        selectedKeys.Add(new Guid(cityId));
                }
            }

            // Custom filter.
            locationFilter.CustomFilter = new LocationPVFilter()
                                          {
                                              DataKinds = locDataKinds,
                                              IsFilteredByCountry = false,
                                              SelectedKeys = selectedKeys,
                                              FarmIds = farmIds
                                          };

            // The solution country code and an empty path go to the shared city lookup setup,
            // while the custom filter above sets IsFilteredByCountry to false.
            LocationHelper.LookupCityInitialize(this, locCountryCode, path, string.Empty, e.Params);
        }

        private void SpreadingUnitBusinessFilterModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupThirdFilter> e)
        {
            e.Params.ThirdKinds = ThirdKinds.ThirdTiersOrganisation;
            e.Params.NeedsNoneLabel = true;
            e.Params.InputKind = InputKinds.SimpleInput;

            // With filter parameters the lookup uses Standard loading and an empty filter value;
            // on the Loaded trigger without them it loads Extended data limited to the default
            // farms and to spreading units in use; other triggers only get the three settings
            // above.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Standard;
                e.Params.FilterValue = string.Empty;
            }
            else if (e.CurrentTrigger == InitializeTrigger.Loaded)
            {
                e.Params.LoadingLevel = LoadingLevel.Extended;
                e.Params.IsFilterShown = false;
                e.Params.FarmLaborKinds = FarmLaborKinds.None;
                e.Params.FarmerMode = false;
                e.Params.FarmGroupId = Guid.Empty;

                // The null-conditional gives null FarmIds when the settings have none, not an
                // empty list.
                e.Params.FarmIds = CurrentEntity.DefaultFilterSettings.FarmIds?.ToList();

                e.Params.AffectedThirds = (new List<Guid>());
                e.Params.IsUsedSpreadingUnitOnly = true;
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Clears the filter.
        /// </summary>
        public void ClearFilter()
        {
            // Each collection is cleared in place only when present, because LoadFilter creates
            // CityIds but not LandLenderIds, CulturalPracticeIds or Abilities.
            if (CurrentItem.CityIds != null)
                CurrentItem.CityIds.Clear();

            if (!CurrentItem.LandLenderIds.IsNullOrEmpty())
                CurrentItem.LandLenderIds.Clear();

            if (!CurrentItem.CulturalPracticeIds.IsNullOrEmpty())
                CurrentItem.CulturalPracticeIds.Clear();

            CurrentItem.HavingGrassingGap = null;

            if (CurrentItem.Abilities != null)
                CurrentItem.Abilities.Clear();

            // Both the entity's area and the view's area are reset, the view one inside an edit
            // scope.
            CurrentEntity.Area.Reset();

            // If an outer caller is already editing the area, that edit is left open; only an edit
            // opened here is closed, and only when the area validates.
            var bIsEditing = CurrentItem.Area.IsEditing;
            if (!bIsEditing)
            {
                CurrentItem.Area.BeginEdit();
            }
            
            CurrentItem.Area.Reset();
            
            if (!bIsEditing && CurrentItem.Area.Validate(System.Globalization.CultureInfo.CurrentCulture))
            {
                CurrentItem.Area.EndEdit();
            }

            // The module edit is committed only when the whole filter validates.
            if (Validate(CultureInfo.CurrentCulture))
            {
                EndEdit();
            }
        }

        /// <summary>
        /// Loads the filter.
        /// </summary>
        public void LoadFilter()
        {
            // Repeated calls keep the current entity and its values.
            if (_isLoad)
            {
                // sortir si déjà chargé
                return ;
            }
            _isLoad = true;

            //charger les valeurs par défaut à partir des paramétrages
            CurrentEntity = new SpreadingUnitFilter()
                                {
                                    LoadingLevel = Common.LoadingLevel.Extended,
                                    DefaultFilterSettings = DefaultFilterSettingsModule.CurrentEntity,
                                    Area = new AreaFilter(),
                                    CityIds = new List<string>(),
                                    Ids = new HashSet<Guid>()
                                };

            BusinessResult result;
            // This must follow the entity creation because Area exists only from then; the surface
            // unit comes from the unit service, and its result goes to CheckBusinessResult.
            CurrentItem.Area.Unit = ServiceProviderHelper<ILoadUnitService>.Instance.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.HectaresCanton, out result);
            CheckBusinessResult(result);
        }

        /// <summary>
        /// Saves the filter.
        /// </summary>
        public void SaveFilter()
        {

        }
        #endregion
    }
}
