/*
 * Drives list and map editing of cadastral plots. LoadData pulls plots from the cadastral plot
 * service using the business filter, then fills the view collection, the lookup caches, the
 * surface format and the surface totals. Manager_SaveExecuted sends deletes, then adds, then
 * updates to the service, or applies one edited blank plot to a stored collection in grouped
 * input. After a successful save it updates the lookup cadastral plot cache, the map aspects, the
 * labels and the legend. Handlers wired in the constructor tie city changes, lookup initialization
 * and footer notifications (new harvest year, new owner) back to the current item. The many
 * right-type properties combine function rights, the grouped input state, map mode and the active
 * sheet kind to enable, lock or hide commands and fields.
 */
namespace Lanlavik.PV.Core.Parcels.CadastralPlot
{
    using Lanlavik.ComponentModel;
    using Lanlavik.Data;
    using Lanlavik.Diagnostics;
    using Lanlavik.Diagnostics.Tracing;
    using Lanlavik.IC.Core;
    using Lanlavik.Progiciel.Data.PostalAddress;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.List.City;
    using Lanlavik.PV.Common.List.HarvestYear;
    using Lanlavik.PV.Common.List.Unit;
    using Lanlavik.PV.Common.Location;
    using Lanlavik.PV.Common.Lookup;
    using Lanlavik.PV.Common.Map;
    using Lanlavik.PV.Common.Map.Config.Sheet;
    using Lanlavik.PV.Common.Map.Representation;
    using Lanlavik.PV.Common.Parcel;
    using Lanlavik.PV.Common.Parcels;
    using Lanlavik.PV.Common.Parcels.CadastralPlot;
    using Lanlavik.PV.Common.Parcels.CadastralPlot.Arendas;
    using Lanlavik.PV.Common.Parcels.Plot.CadastralPlot;
    using Lanlavik.PV.Common.Right;
    using Lanlavik.PV.Common.Settings;
    using Lanlavik.PV.Common.Third;
    using Lanlavik.PV.Common.Third.Farm;
    using Lanlavik.PV.Common.Third.ExternalThird;
    using Lanlavik.PV.Core.Map;
    using Lanlavik.PV.Core.Map.Representation;
    using Lanlavik.PV.Core.Map.Representation.Legend;
    using Lanlavik.PV.Core.Map.Representation.Legend.CadastralPlot;
    using Lanlavik.PV.Core.Map.UIMapForm;
    using Lanlavik.PV.Core.List;
    using Lanlavik.PV.Core.List.City;
    using Lanlavik.PV.Core.List.HarvestYear;
    using Lanlavik.PV.Core.List.Unit;
    using Lanlavik.PV.Core.Location;
    using Lanlavik.PV.Core.Parcels;
    using Lanlavik.PV.Core.Parcels.CadastralPlot.InputCadastralPlot;
    using Lanlavik.PV.Core.Third;
    using Lanlavik.PV.Core.Third.Farm;
    using Lanlavik.PV.Core.Third.Farm.InputFarm;
    using Lanlavik.PV.Core.Third.ExternalThird;
    using Lanlavik.PV.Core.UIEntityForm;
    using Lanlavik.PV.Core.UIManager;
    using Lanlavik.Rights;
    using Lanlavik.ServiceModel;
    using Lanlavik.Windows;
    using Lanlavik.Windows.Controls;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.Internal;
    using Lanlavik.Windows.Data.PropertyDescription;
    using Lanlavik.Windows.Input;
    using Lanlavik.Windows.Lookups;
    using Lanlavik.Windows.Lookups.Internal;
    using Lanlavik.Windows.Rights;
    using FunctionManager = Lanlavik.Windows.Rights.FunctionManager;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    using Trace = Lanlavik.Diagnostics.Trace;

    [SuppressMessage("Microsoft.Maintainability", "CA1506:Avoid excessive class coupling", Justification = "Ok.")]
    public class InputCadastralPlotModule : PVModule<CadastralPlot, CadastralPlotView>
    {
        /// <summary>
        /// Static description of this module type with single-instance scope, for code that
        /// resolves the module through a description rather than by construction.
        /// </summary>
        internal static readonly ObjectDescription<InputCadastralPlotModule> MapDescription = new ObjectDescription<InputCadastralPlotModule>(ObjectScope.SingleInstance);

        /// <summary>
        /// Cache behind SurfaceLookupUnit, filled on first read; LoadData sets it back to null
        /// after every successful load so the next read resolves the unit again from the current
        /// unit settings.
        /// </summary>
        private LookupUnit _surfaceLookupUnit;

        /// <summary>
        /// Set by the two harvest-year lookup Initialize handlers (true for starting, false for
        /// ending); HarvestYearAdded reads it to decide which of the two fields receives a harvest
        /// year created from the lookup footer, so the lookup initialized most recently wins.
        /// </summary>
        private bool _isLookupStartingHarvestYearOpen;
        /// <summary>
        /// Backing value for the public SectionMaxLength, so the section length limit is 6
        /// characters.
        /// </summary>
        private const int sectionMaxLengthValue = 6;

        #region Constructor and Destructor

        /// <summary>
        /// Chains to the parameterless constructor first, so every event subscription exists before
        /// the filter module is attached. The filter module gets a back-reference to this module
        /// through HostModule; CadastralPlotFilter reads and writes through this same module.
        /// </summary>
        public InputCadastralPlotModule(CadastralPlotBusinessFilterModule filterModule)
            : this()
        {
            BusinessFilterModule = filterModule;
            BusinessFilterModule.HostModule = this;
        }

        /// <summary>
        /// Subscribes to save, delete, selection, default-value and city events, and registers the
        /// lookup Initialize handlers. Footer notifier subscriptions are posted to the
        /// synchronization context, so they are attached later on that context rather than during
        /// construction.
        /// </summary>
        public InputCadastralPlotModule() : base(UIListModuleOptions.ItemSaveMode, UIModuleBaseOptions.ValidationScopeStable)
        {
            // Manager_SaveExecuted performs the real persistence for every save, in both normal
            // and grouped input modes.
            Manager.SaveExecuted += Manager_SaveExecuted;
            CurrentItemsProperty.DeleteRequestMessage += CurrentItemsProperty_DeleteRequestMessage;
            CurrentItemsProperty.DeleteItems += CurrentItemsProperty_DeleteItems;
            CurrentItems.SelectionChanged += new NotifyCollectionChangedEventHandler(CurrentItems_SelectionChanged);
            // CadastralPlotViewInstance is reached through the type, so this handler supplies
            // default values to every new CadastralPlot entity created through that instance while
            // the subscription exists.
            CadastralPlotView.CadastralPlotViewInstance.SetDefaultValues += CadastralPlotViewInstance_SetDefaultValues;

            // Changing can cancel a proposed city id and may create a user-data copy of a
            // referential city. Changed then swaps a referential id for the id of that copy.
            CadastralPlotView.CityIdProperty.Changing += CityIdProperty_Changing;
            CadastralPlotView.CityIdProperty.Changed += CityIdProperty_Changed;

            AddLookupInitializeEvent();
            // Posting defers AddFooterNotifierEvent until the synchronization context processes
            // it. Footer notifications sent before then reach no handler of this module.
            AsyncOperationManager.SynchronizationContext.Post(
                (o) =>
                {
                    // Add the footer notifier event
                    AddFooterNotifierEvent();
                },
                null);
        }

        /// <summary>
        /// CopyTo availability depends on the selection, but it is refreshed only in list mode;
        /// Manager_SaveExecuted keeps the same rule.
        /// </summary>
        private void CurrentItems_SelectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!IsMapMode)
            {
                CopyToCommand.Refresh();
            }
        }

        /// <summary>
        /// Recomputes the legend after rows are removed, so legend surfaces and percentages no
        /// longer count the deleted plots.
        /// </summary>
        private void CurrentItemsProperty_DeleteItems(object sender, DeleteItemsEventArgs<CadastralPlotView> e)
        {
            RefreshLegend();
        }
        #endregion Constructor and Destructor

        #region Properties

        /// <summary>
        /// Picks the resource key of the creation title. A current item that is a trace gets the
        /// trace-drawing title; no current item or a non-trace item gets the cadastral plot
        /// creation title.
        /// </summary>
        public override string TitleAddId
        {
            get
            {
                if (CurrentItems.CurrentItem is not null && CurrentItems.CurrentItem.IsTrace)
                {
                    return "Core.Map.UIMapForm.UIMapForm.DrawCadastralPlotTrace";
                }

                return "Core.Parcels.CadastralPlot.InputCadastralPlotForm.CreateCadastralPlot";
            }
        }

        /// <summary>
        /// Same choice as TitleAddId but for the modification title: a trace title when the current
        /// item is a trace, otherwise the cadastral plot title.
        /// </summary>
        public override string TitleModificationId
        {
            get
            {
                if (CurrentItems.CurrentItem is not null && CurrentItems.CurrentItem.IsTrace)
                {
                    return "Core.Map.UIMapForm.UIMapForm.Trace";
                }

                return "Core.Parcels.CadastralPlot.InputCadastralPlotForm.CadastralPlot";
            }
        }

        /// <summary>
        /// The business filter of this module is the filter entity held by the cadastral plot
        /// business filter module.
        /// </summary>
        public override FilterBase GetBusinessFilter()
        {
            return CadastralPlotFilter;
        }

        /// <summary>
        /// Attaches three notifier handlers: external third footer events (adding an owner from a
        /// lookup), harvest year footer events, and external third data changes, which invalidate
        /// the third caches.
        /// </summary>
        private void AddFooterNotifierEvent()
        {
            InstanceFor<UINotifier<ExternalThirdFooterNotifierEventArgs>>(ThirdFooterNotifierDescriptions.ExternalThirdFooterNotifierDescription).Notified += ExternalThirdFooter_Notified;

            // Add the footer notifier event when adding a harvest year
            InstanceFor<UINotifier<HarvestYearFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.HarvestYearFooterNotifierDescription).Notified += HarvestYearFooter_Notified;

            InstanceFor<UINotifier<DataChangedNotifierEventArgs>>(ThirdDataChangedNotifierDescriptions.ExternalThirdDataNotifierChangedDescription).Notified += ExternalThirdData_Notified;
        }

        /// <summary>
        /// Registers Initialize handlers in static lookup event tables keyed by view property.
        /// Farm, city and owner use overloads of InputCadastralPlotModule_Initialize, chosen by the
        /// filter type of each lookup. Starting and ending harvest years get separate handlers so
        /// the module knows which of the two lookups opened.
        /// </summary>
        private void AddLookupInitializeEvent()
        {
            UILookupModuleBase<LookupFarmModule, LookupFarm, LookupFarmView, Guid, LookupFarmFilter, LookupFarmFilterView>.LookupEvents[CadastralPlotView.FarmIdProperty].Initialize += InputCadastralPlotModule_Initialize;
            UILookupModuleBase<LookupCityModule, City, EntityViewBase<City>, string, LocationFilter, LocationFilterView>.LookupEvents[CadastralPlotView.CityIdProperty].Initialize += InputCadastralPlotModule_Initialize;
            UILookupModuleBase<LookupExternalThirdModule, LookupExternalThird, EntityViewBase<LookupExternalThird>, Guid, LookupExternalThirdFilter, EntityViewBase<LookupExternalThirdFilter>>.LookupEvents[CadastralPlotView.OwnerIdProperty].Initialize += InputCadastralPlotModule_Initialize;
            UILookupModuleBase<LookupHarvestYearModule, LookupHarvestYear, EntityViewBase<LookupHarvestYear>, Guid, LookupHarvestYearFilter, EntityViewBase<LookupHarvestYearFilter>>.LookupEvents[CadastralPlotView.StartingHarvestYearIdProperty].Initialize += InputCadastralPlotModule_Initialize_StartingHarvestYearId;
            UILookupModuleBase<LookupHarvestYearModule, LookupHarvestYear, EntityViewBase<LookupHarvestYear>, Guid, LookupHarvestYearFilter, EntityViewBase<LookupHarvestYearFilter>>.LookupEvents[CadastralPlotView.EndingHarvestYearIdProperty].Initialize += InputCadastralPlotModule_Initialize_EndingHarvestYearId;
        }

        /// <summary>
        /// Fills a new plot from the default filter: its default farm, that farm's city (see
        /// GetDefaultCity), whether a trace is being added, and the function "237" passed on as
        /// given.
        /// </summary>
        private void CadastralPlotViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<CadastralPlot, CadastralPlotView> e)
        {
            CadastralPlotRule.InitializeDefaultValues(e.NewEntity
                                                    , DefaultFilterSettingsHelper.GetDefaultFarmId(DefaultFilter)
                                                    , GetDefaultCity()
                                                    , IsTraceToAdd
                                                    , FunctionManager.Instance.GetFunction("237"));
        }

        /// <summary>
        /// Returns an empty string when the default filter has no farm. Otherwise it returns the
        /// city id of that farm's lookup entry, turned into a string. Example: default farm id
        /// empty → ""; default farm found with city G → G.ToString().
        /// </summary>
        private string GetDefaultCity()
        {
            if (GuidHelper.IsNullOrEmpty(DefaultFilterSettingsHelper.GetDefaultFarmId(DefaultFilter)))
            {
                return string.Empty;
            }

            return GetLookupFarm(DefaultFilterSettingsHelper.GetDefaultFarmId(DefaultFilter)).CityId.ToString();
        }

        /// <summary>
        /// The confirmation text shown before deleting rows comes from the delete manager, built on
        /// this module and called with false.
        /// </summary>
        private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<CadastralPlotView> e)
        {
            e.Message = new CadastralPlotDeleteManager(this).GetDeleteRequestMessage(false);
        }

        /// <summary>
        /// Loads the filter on the first call only, then asks the service for plots matching
        /// CadastralPlotFilter and merges in the farming-kind preload result. On a clean result it
        /// fills the views, the lookup caches, the format and the totals. Returns false only when
        /// the service reports the too-many-items rule; that violation is cleared before reporting,
        /// so the caller handles it instead of a message. Any other violation is shown by
        /// CheckBusinessResult and the method still returns true.
        /// </summary>
        public bool LoadData()
        {
            bool hasTooManyItems = false;
            // _isFilterLoaded keeps LoadFilter from running again on later reloads, so filter
            // changes made by the user survive a refresh.
            if (!_isFilterLoaded)
            {
                BusinessFilterModule.LoadFilter();
                _isFilterLoaded = true;
            }

            BusinessResult<CadastralPlotCollection> items = ServiceProviderHelper<IInputCadastralPlotService>.Instance.LoadCadastralPlots(CadastralPlotFilter);
            // Merging here lets a failure to preload farming kinds be reported together with load
            // errors by the single CheckBusinessResult below.
            items.Merge(InitLookups());
            if (!items.HasViolations() && items.Value != null)
            {
                // Refresh of the view collection is deferred while all entities are loaded and
                // their visibility set. The finally re-enables it even if loading throws, so the
                // grid is not left frozen.
                CurrentItems.DeferRefresh();
                try
                {
                    CurrentEntities.LoadFrom(items.Value);
                    // Runs after LoadFrom because it walks the views LoadFrom created. Visibility
                    // depends on IsMapMode and on the trace and geometry state of each view.
                    foreach (CadastralPlotView view in CurrentItems)
                    {
                        InitIsVisibleInMaster(view);
                    }
                }
                finally
                {
                    CurrentItems.EnableRefresh();
                }

                // Lookup caches are filled after the entities because the farm, owner and city ids
                // to fetch are taken from the loaded plots.
                items.Merge(LoadLookups(items.Value));
                InitSurfaceFormat();
                InitDataTotals();
                // Clearing the cached unit makes the next SurfaceLookupUnit read resolve it
                // against the current unit settings.
                _surfaceLookupUnit = null;
            }
            else if (items.HasViolations(BusinessErrorKindsPV.Rule.HasTooManyItems))
            {
                hasTooManyItems = true;
                // Removes only that violation, so CheckBusinessResult below still reports any
                // other error in the same result.
                items.Clear(BusinessErrorKindsPV.Rule.HasTooManyItems);
            }

            CheckBusinessResult(items);
            return !hasTooManyItems;
        }

        /// <summary>
        /// Preloads every farming kind at full loading level through the farming-kind data
        /// provider. The entities are discarded and only the business result is returned, for
        /// LoadData and InitializeGroupedInput to report.
        /// </summary>
        private BusinessResult InitLookups()
        {
            BusinessResult result;
            _ = InstanceFor<LookupFarmingKindDataProvider>(LookupFarmingKindDataProvider.Description).GetEntities(new LookupFarmingKindFilter
            {
                LoadingLevel = LoadingLevel.Full
            }, out result);

            return result;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:Modifier ou gérer les types d'exception générale", Justification = "<En attente>")]
        private void InitSurfaceLookupUnit()
        {
            // Takes the unit configured for the plot kind with id 3 and resolves it through the
            // unit lookup provider; First throws InvalidOperationException when no configured
            // entry has that plot kind id.
            Guid surfaceUnitId = UnitSettings.PlotKindSurfaceUnitCollection.First(plotKindUnit => plotKindUnit.PlotKindId == 3).UnitId;
            _surfaceLookupUnit = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(surfaceUnitId);
        }

        /// <summary>
        /// Totals are removed before being added again, so repeated loads do not register the
        /// Surface and MapSurface sums twice. TotalSurface and TotalPlanSurface read these two
        /// sums.
        /// </summary>
        private void InitDataTotals()
        {
            if (CurrentItems != null)
            {
                if (CurrentItems.HasDataTotal)
                {
                    CurrentItems.RemoveDataTotal();
                }

                CurrentItems.DataTotal.AddSum(CadastralPlotView.SurfaceProperty.Name);
                CurrentItems.DataTotal.AddSum(CadastralPlotView.MapSurfaceProperty.Name);
                CurrentItems.InitTotals();
            }
        }

        /// <summary>
        /// Derives the numeric format of surfaces from the unit settings for the cadastral plot
        /// kind. Without unit settings the format is empty, which the total properties and legend
        /// items then use.
        /// </summary>
        private void InitSurfaceFormat()
        {
            if (UnitSettings is not null)
            {
                SurfaceFormat = ParcelRule.SurfaceFormat(UnitSettings, PlotKindSurfaceUnitType.CadastralPlot);
            }
            else
            {
                SurfaceFormat = "";
            }
        }

        /// <summary>
        /// A null or empty proposed city is accepted without checks. With creation or
        /// add-from-referential right on function "31", a non-organization customer, and a
        /// referential city with no user-data copy yet, the referential city is copied as a
        /// user-data city. Last, the proposed id must resolve as a user-data city with a postal
        /// code; otherwise the change is cancelled.
        /// </summary>
        private void CityIdProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<CadastralPlot, CadastralPlotView, string> e)
        {
            if (string.IsNullOrEmpty(e.ProposedValue))
            {
                return;
            }

            BusinessResult result;
            if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "31")
                || FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "31"))
            {
                if (FunctionManagerClientHelper.GetSolutionCustomerKind() != CustomerKind.Organization
                    && InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).IsReferentialCity(e.ProposedValue)
                    && InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).GetCityFromReferentialCityId(e.ProposedValue) is null)
                {
                    // The referential city is copied as a user data city
                    LocationFilter referentialFilter = new LocationFilter
                    {
                        CityId = e.ProposedValue,
                        CustomFilter = new LocationPVFilter { DataKinds = DataKinds.Referential }
                    };

                    // Reads the referential city itself, to copy its fields; if this read has
                    // violations, no copy is made and the final user-data check alone decides.
                    City referentialCity = InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).GetCity(referentialFilter, out result);
                    if (!result.HasViolations())
                    {
                        // The copy gets a new id, takes the referential code as both Code and
                        // NationalCityCode, and points back to the referential city through
                        // NationalCityId. It is marked non-referential and visible, with the
                        // solution's country code.
                        CityPV userDataCity = new CityPV
                        {
                            Id = Guid.NewGuid(),
                            Code = referentialCity.Code,
                            NationalCityCode = referentialCity.Code,
                            IsReferential = 0,
                            CountryCode = FunctionManagerClientHelper.GetSolutionCountryCode(),
                            IsVisible = 1,
                            Name = referentialCity.Name,
                            NationalCityId = referentialCity.Id,
                            PostalCode = referentialCity.PostalCode,
                            RegionLevel2LocationCode = referentialCity.RegionLevel2Code,
                            RegionLevel2LocationName = referentialCity.RegionLevel2Name
                        };

                        InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).CreateUserDataCity(userDataCity, out result);
                        // A failed creation cancels the proposed value and carries the service
                        // errors back through the event's business result.
                        if (result.HasViolations())
                        {
                            e.BusinessResult.Merge(result);
                            e.CancelValue = true;
                        }
                        else
                        {
                            // Announces the new city with an Add action and its id, so modules
                            // listening for city data changes can reload it.
                            CityDataChangedNotifierEventArgs cityNotifierArgs = new CityDataChangedNotifierEventArgs
                            {
                                Action = StateContextInfoLevel.Add,
                                Ids = new List<Guid> { userDataCity.Id }
                            };

                            InstanceFor<UINotifier<CityDataChangedNotifierEventArgs>>(ListDataChangedNotifierDescriptions.CityDataNotifierChangedDescription).Notify(cityNotifierArgs);
                        }
                    }
                }
            }

            // This check runs whether or not a copy was just made; it looks the proposed id up
            // among user-data cities only.
            LocationFilter userDataFilter = new LocationFilter
            {
                CityId = e.ProposedValue,
                CustomFilter = new LocationPVFilter { DataKinds = DataKinds.UserData }
            };

            City city = InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).GetCity(userDataFilter, out result);
            // A missing city or one without a postal code cancels the value, so a plot never keeps
            // a city lacking a postal code through this path.
            if (city is null || city.PostalCode is null)
            {
                e.CancelValue = true;
            }
        }

        /// <summary>
        /// Under the same right and customer-kind condition as the Changing handler, a referential
        /// city id is replaced by the id of its user-data copy. It writes to the current item, not
        /// to the view carried by the event arguments.
        /// </summary>
        private void CityIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<CadastralPlot, CadastralPlotView, string> e)
        {
            if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "31")
                || FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "31"))
            {
                if (FunctionManagerClientHelper.GetSolutionCustomerKind() != CustomerKind.Organization
                    && InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).IsReferentialCity(e.CurrentValue))
                {
                    CurrentItems.CurrentItem.CityId = InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).GetCityFromReferentialCityId(e.CurrentValue).Id;
                }
            }
        }

        /// <summary>
        /// Reads the MapSurface sum and uses 0 when there are no totals or no value. It then
        /// formats the sum with SurfaceFormat and parses it back in the current culture, so the
        /// number is rounded to the displayed precision. Example: sum 12.3456 with format "0.00" →
        /// "12.35" → 12.35. DependOn re-raises the property when that total changes.
        /// </summary>
        [DependOn("CurrentItems.DataTotal.MapSurface")]
        [SuppressMessage("Microsoft.Design", "CA1031:Modifier ou gérer les types d'exception générale", Justification = "<En attente>")]
        public decimal TotalPlanSurface
        {
            get
            {
                decimal? surface = null;
                if (CurrentItems.HasDataTotal)
                {
                    surface = CurrentItems.DataTotal.GetTotal(CadastralPlotView.MapSurfaceProperty.Name);
                }

                if (!surface.HasValue)
                {
                    surface = new decimal();
                }

                return Convert.ToDecimal(String.Format(CultureInfo.CurrentCulture, "{0:" + SurfaceFormat + "}", surface.Value), CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// Same format-and-parse rounding as TotalPlanSurface, applied to the Surface sum, with 0
        /// when no total exists.
        /// </summary>
        [DependOn("CurrentItems.DataTotal.Surface")]
        [SuppressMessage("Microsoft.Design", "CA1031:Modifier ou gérer les types d'exception générale", Justification = "<En attente>")]
        public decimal TotalSurface
        {
            get
            {
                decimal? surface = null;
                if (CurrentItems.HasDataTotal)
                {
                    surface = CurrentItems.DataTotal.GetTotal(CadastralPlotView.SurfaceProperty.Name);
                }

                if (!surface.HasValue)
                {
                    surface = new decimal();
                }

                return Convert.ToDecimal(String.Format(CultureInfo.CurrentCulture, "{0:" + SurfaceFormat + "}", surface.Value), CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// Resolves the unit on first read and caches it; the value stays null while UnitSettings
        /// is null, and the resolution is tried again on each read until settings exist.
        /// </summary>
        public override LookupUnit SurfaceLookupUnit
        {
            get
            {
                if (_surfaceLookupUnit is null && UnitSettings is not null)
                {
                    InitSurfaceLookupUnit();
                }

                return _surfaceLookupUnit;
            }
        }

        /// <summary>
        /// Proxies the filter entity of the cadastral plot business filter module; setting it
        /// replaces that module's current entity.
        /// </summary>
        public CadastralPlotFilter CadastralPlotFilter
        {
            get { return (BusinessFilterModule as CadastralPlotBusinessFilterModule).CurrentEntity; }
            set { (BusinessFilterModule as CadastralPlotBusinessFilterModule).CurrentEntity = value; }
        }

        /// <summary>
        /// The getter ignores the base value: a filter counts as applied when the cadastral plot
        /// filter is not empty or a secondary sheet filter is active. The setter only stores into
        /// the base.
        /// </summary>
        public override bool HasBusinessFilterApplied
        {
            get { return !CadastralPlotFilter.IsEmpty() || HasSecondarySheetBusinessFilterApplied; }
            set { base.HasBusinessFilterApplied = value; }
        }

        public override MapKind MapKind
        {
            get { return MapKind.CadastralPlot; }
        }

        /// <summary>
        /// Becomes true after the first LoadData call has loaded the business filter.
        /// </summary>
        private bool _isFilterLoaded;

        #region Droits associés au module
        /// <summary>
        /// Requires creation right on function "181". In list mode the import wizard is then
        /// activable; in map mode only when the active sheet's kind is CadastralPlot. Example: map
        /// mode with a Plot sheet active → None. DependOn re-evaluates on sheet or mode change.
        /// </summary>
        [DependOn(nameof(ActiveSheetId))]
        [DependOn(nameof(IsMapMode))]
        public RightType CadastralPlotWizardImportOverrideRightType
        {
            get
            {
                if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "181"))
                {
                    if (IsMapMode)
                    {
                        if (LookupActiveSheet is not null && LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.CadastralPlot)
                        {
                            return RightType.Activable;
                        }
                        else
                        {
                            return RightType.None;
                        }
                    }
                    else
                    {
                        return RightType.Activable;
                    }
                }
                else
                {
                    return RightType.None;
                }
            }
        }

        /// <summary>
        /// Export of landmarks and watercourses: only in map mode with an active sheet of one of
        /// those two kinds whose type is not Contour. The sheet's link level then picks the
        /// function: Allocate on "170" for Plot, Allocate on "171" for CadastralPlot. Any other
        /// case gives None.
        /// </summary>
        [DependOn(nameof(ActiveSheetId))]
        [DependOn(nameof(IsMapMode))]
        public RightType SecondaryObjectWizardExportOverrideRightType
        {
            get
            {
                if (IsMapMode && LookupActiveSheet is not null)
                {
                    if (LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Landmark ||
                        LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Watercourse)
                    { 
                        if (LookupActiveSheet.SheetBusinessKind.SheetBusinessKindType != SheetBusinessKindType.Contour)
                        {
                            if ((FunctionManagerClientHelper.HasRight(FunctionManager.Instance, "170", RightKind.Allocate) && LookupActiveSheet.RightLinkLevel == RightLinkLevel.Plot)
                                || (FunctionManagerClientHelper.HasRight(FunctionManager.Instance, "171", RightKind.Allocate) && LookupActiveSheet.RightLinkLevel == RightLinkLevel.CadastralPlot))
                            {
                                return RightType.Activable;
                            }
                        }
                    }

                    return RightType.None;
                }
                else
                {
                    return RightType.None;
                }
            }
        }
                
        /// <summary>
        /// Islet import needs creation right on function "24", map mode and an active Islet sheet.
        /// Unlike the cadastral plot import, list mode gives None.
        /// </summary>
        [DependOn(nameof(ActiveSheetId))]
        [DependOn(nameof(IsMapMode))]
        public RightType IsletWizardImportOverrideRightType
        {
            get
            {
                if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "24"))
                {
                    if (IsMapMode)
                    {
                        if (LookupActiveSheet is not null && LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Islet)
                        {
                            return RightType.Activable;
                        }
                        else
                        {
                            return RightType.None;
                        }
                    }
                    else
                    {
                        return RightType.None;
                    }
                }
                else
                {
                    return RightType.None;
                }
            }
        }

        /// <summary>
        /// Plot import needs creation right on function "4", map mode and an active Plot sheet;
        /// list mode gives None.
        /// </summary>
        [DependOn(nameof(ActiveSheetId))]
        [DependOn(nameof(IsMapMode))]
        public RightType PlotWizardImportOverrideRightType
        {
            get
            {
                if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "4"))
                {
                    if (IsMapMode)
                    {
                        if (LookupActiveSheet is not null && LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Plot)
                        {
                            return RightType.Activable;
                        }
                        else
                        {
                            return RightType.None;
                        }
                    }
                    else
                    {
                        return RightType.None;
                    }
                }
                else
                {
                    return RightType.None;
                }
            }
        }

        /// <summary>
        /// Same sheet-kind, type and link-level rules as the export right above, but checking
        /// creation right on "170" or "171" instead of Allocate.
        /// </summary>
        [DependOn(nameof(ActiveSheetId))]
        [DependOn(nameof(IsMapMode))]
        public RightType SecondaryObjectWizardImportOverrideRightType
        {
            get
            {
                if (IsMapMode && LookupActiveSheet is not null)
                {
                    if (LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Landmark ||
                        LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Watercourse)
                    { 
                        if (LookupActiveSheet.SheetBusinessKind.SheetBusinessKindType != SheetBusinessKindType.Contour)
                        {
                            if ((FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "170") && LookupActiveSheet.RightLinkLevel == RightLinkLevel.Plot)
                                || (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "171") && LookupActiveSheet.RightLinkLevel == RightLinkLevel.CadastralPlot))
                            {
                                return RightType.Activable;
                            }
                        }
                    }

                    return RightType.None;
                }
                else
                {
                    return RightType.None;
                }
            }
        }

        /// <summary>
        /// Hidden during grouped input, activable otherwise.
        /// </summary>
        public RightType GroupedInputRightType
        {
            get { return States.IsActive(CommonStates.GroupedInputState) ? RightType.None : RightType.Activable; }
        }

        /// <summary>
        /// Outside grouped input, the farm field is activable when function "19" or function "127"
        /// is activable; otherwise hidden.
        /// </summary>
        public RightType FarmRightType
        {
            get
            {
                if (!States.IsActive(CommonStates.GroupedInputState))
                {
                    if (FunctionManager.Instance.GetFunction("19").RightType == RightType.Activable || FunctionManager.Instance.GetFunction("127").RightType == RightType.Activable)
                    {
                        return RightType.Activable;
                    }
                }

                return RightType.None;
            }
        }

        /// <summary>
        /// Outside grouped input this mirrors the right of function "114"; in grouped input it is
        /// None.
        /// </summary>
        public RightType PlanSurfaceTextRightType
        {
            get { return States.IsActive(CommonStates.GroupedInputState) ? RightType.None : FunctionManager.Instance.GetFunction("114").RightType; }
        }

        /// <summary>
        /// Follows the text right but is never editable: ReadOnly whenever the text right is
        /// anything but None.
        /// </summary>
        public RightType PlanSurfaceRightType
        {
            get { return PlanSurfaceTextRightType != RightType.None ? RightType.ReadOnly : RightType.None; }
        }

        /// <summary>
        /// Outside grouped input, activable when function "183" or "238" has any right other than
        /// None.
        /// </summary>
        public RightType SpainAndPortugalRightType
        {
            get
            {
                if (!States.IsActive(CommonStates.GroupedInputState))
                {
                    if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "183") || !FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "238"))
                    {
                        return RightType.Activable;
                    }
                }

                return RightType.None;
            }
        }

        /// <summary>
        /// Outside grouped input, activable when function "183" has any right other than None.
        /// </summary>
        public RightType SpainRightType
        {
            get
            {
                if (!States.IsActive(CommonStates.GroupedInputState))
                {
                    if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "183"))
                    {
                        return RightType.Activable;
                    }
                }

                return RightType.None;
            }
        }

        /// <summary>
        /// Outside grouped input, activable when function "237" has any right other than None; the
        /// same function is passed to the new-plot default values.
        /// </summary>
        public RightType RomaniaRightType
        {
            get
            {
                if (!States.IsActive(CommonStates.GroupedInputState))
                {
                    if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "237"))
                    {
                        return RightType.Activable;
                    }
                }

                return RightType.None;
            }
        }

        /// <summary>
        /// ReadOnly only outside grouped input, for a current item that is not a trace, when
        /// function "303" has any right. Traces, no current item and grouped input give None.
        /// DependOn re-evaluates on current position and kind changes.
        /// </summary>
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("CurrentItems.CurrentItem.PVCadastralPlotKind")]
        public RightType DGCRightType
        {
            get
            {
                if (!States.IsActive(CommonStates.GroupedInputState))
                {
                    if (CurrentItems.CurrentItem != null && !CurrentItems.CurrentItem.IsTrace)
                    {
                        if (FunctionManager.Instance.GetFunction("303").RightType != RightType.None)
                        {
                            return RightType.ReadOnly;
                        }
                    }
                }

                return RightType.None;
            }
        }

        /// <summary>
        /// Outside grouped input, activable when function "22" or "23" has any right other than
        /// None.
        /// </summary>
        public RightType OwnerZoneRightType
        {
            get
            {
                if (!States.IsActive(CommonStates.GroupedInputState))
                {
                    if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "22") || !FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "23"))
                    {
                        return RightType.Activable;
                    }
                }

                return RightType.None;
            }
        }
        #endregion

        /// <summary>
        /// Collapsed during grouped input. Otherwise it follows the current item's own
        /// TraceVisibility, and is Visible when there is no current item.
        /// </summary>
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("CurrentItems.CurrentItem.IsTrace")]
        public Visibility TraceVisibilityWithGroupedInput
        {
            get
            {
                if (States.IsActive(CommonStates.GroupedInputState))
                {
                    return Visibility.Collapsed;
                }

                if (CurrentItems.CurrentItem != null)
                {
                    return CurrentItems.CurrentItem.TraceVisibility;
                }

                return Visibility.Visible;
            }
        }

        #region Import name
        /// <summary>
        /// Gets the title of the menu which launch the import wizard (Land mark or Water course).
        /// </summary>
        [DependOn(nameof(ActiveSheetId))]
        [DependOn(nameof(IsMapMode))]
        public string ImportSecondaryObjectTitle
        {
            // Returns the import-draw label only when the active sheet is a landmark or
            // watercourse sheet; otherwise an empty string, including when no sheet is active.
            get
            {
                // no need of rights here, because there is always a rights management wich is done on wizard menu command
                string secondaryObjectLabel = string.Empty;

                if (LookupActiveSheet is not null)
                {
                    if (LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Landmark ||
                        LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Watercourse)
                    {
                        secondaryObjectLabel = ApplicationResources.Instance.GetString("Core.Parcels.Plot.Message.ImportDraw");
                    }
                }

                return secondaryObjectLabel;
            }
        }
        #endregion
        #endregion Properties

        #region Constantes and resources
        /// <summary>
        /// Exposes the constant 6 to callers that limit section input.
        /// </summary>
        public static int SectionMaxLength
        {
            get { return sectionMaxLengthValue; }
        }

        /// <summary>
        /// Requires function "307" to exist and be activable, plus creation or modification right
        /// on "181". Past that, it is true in list mode, and in map mode only when the active sheet
        /// is a CadastralPlot sheet.
        /// </summary>
        private bool ArendasRightType
        {
            get
            {
                if (FunctionManager.Instance.GetFunction("307") is not null && FunctionManager.Instance.GetFunction("307").RightType == RightType.Activable
                    && (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "181") || FunctionManagerClientHelper.IsRightTypeModification(FunctionManager.Instance, "181")))
                {
                    // If the module is opened from the toolbar, IsMapMode will be false
                    // and the condition will be always true for this field
                    return !IsMapMode || (IsMapMode && LookupActiveSheet is not null && LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.CadastralPlot);
                }

                return false;
            }
        }

        /// <summary>
        /// The import button needs ArendasRightType and is hidden during grouped input.
        /// </summary>
        [DependOn(nameof(ActiveSheetId))]
        [DependOn(nameof(IsMapMode))]
        public RightType ArendasButtonRightType
        {
            get
            {
                if (!States.IsActive(CommonStates.GroupedInputState) && ArendasRightType)
                {
                    return RightType.Activable;
                }

                return RightType.None;
            }
        }

        /// <summary>
        /// Needs ArendasRightType and a current item that is not being added, so a new unsaved plot
        /// cannot open its detail. Grouped input is not checked here.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.IsAdding")]
        [DependOn("CurrentItems.CurrentPosition")]
        public RightType ArendasDetailButtonRightType
        {
            get
            {
                if (ArendasRightType && CurrentItems.CurrentItem is not null && !CurrentItems.CurrentItem.IsAdding)
                {
                    return RightType.Activable;
                }

                return RightType.None;
            }
        }

        /// <summary>
        /// The column is shown read-only when ArendasRightType holds, hidden otherwise.
        /// </summary>
        public RightType ArendasColumnRightType
        {
            get { return ArendasRightType ? RightType.ReadOnly : RightType.None; }
        }
        #endregion Constantes and resources

        #region ImportGeodataButton
        /// <summary>
        /// Without modification or creation right on both "181" and "182" the button is hidden.
        /// With them it is ReadOnly (shown but disabled) unless all of these hold: a non-empty
        /// selection, a current item not being added, no selected item of Trace kind, and list mode
        /// or a CadastralPlot sheet in map mode. Then it is Activable.
        /// </summary>
        [DependOn("CurrentItems[AnyItems].IsSelected")]
        [DependOn("CurrentItems.CurrentItem.IsAdded")]
        [DependOn(nameof(IsMapMode))]
        [DependOn("CurrentItems.CurrentItem.PVCadastralPlotKind")]
        [DependOn(nameof(ActiveSheetId))]
        public RightType GroupedCadastralPlotButtonRightType
        {
            get
            {
                if (FunctionManagerClientHelper.IsRightTypeModification(FunctionManager.Instance, "181") || FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "181"))
                {
                    if (FunctionManagerClientHelper.IsRightTypeModification(FunctionManager.Instance, "182") || FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "182"))
                    {
                        if (CurrentItems is not null && CurrentItems.SelectedItems.Count != 0 && CurrentItems.CurrentItem is not null && !CurrentItems.CurrentItem.IsAdding)
                        {
                            // Tous les lieux-dits sélectionnés doivent être des contours de lieux-dits et non des tracés
                            if (!CurrentItems.SelectedItems.Any(p => p.PVCadastralPlotKind == PVCadastralPlotKind.Trace))
                            {
                                // This button is always activable in the toolbar
                                // In the Sheet, it is activated only if the worksheet has the right type
                                if (!IsMapMode || (IsMapMode && ActiveSheetBusinessKind is not null && ActiveSheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.CadastralPlot))
                                {
                                    return RightType.Activable;
                                }
                            }
                        }

                        return RightType.ReadOnly;
                    }
                }

                return RightType.None;
            }
        }
        #endregion ImportGeodataButton

        #region ImportArendasDataButton
        /// <summary>
        /// DependOn re-queries the command whenever the selection of any item changes.
        /// </summary>
        [DependOn("CurrentItems[AnyItems].IsSelected")]
        public ViewCommand ImportArendasDataCommand
        {
            get { return GetValue(ImportArendasDataCommandProperty); }
        }

        /// <summary>
        /// Binds the command name to its static execute and can-execute handlers, which reach the
        /// module through e.EntityView.
        /// </summary>
        public static readonly ViewCommandProperty<InputCadastralPlotModule> ImportArendasDataCommandProperty = new ViewCommandProperty<InputCadastralPlotModule>("ImportArendasDataCommand",
                                                                                                                                                                ImportArendasDataCommandExecute,
                                                                                                                                                                ImportArendasDataCommandCanExecute);

        /// <summary>
        /// Needs at least one selected plot and no trace among the selected plots.
        /// </summary>
        private static void ImportArendasDataCommandCanExecute(object sender, ViewCommandCanExecuteEventArgs<InputCadastralPlotModule> e)
        {
            // Ne traiter que les lieux-dits qui ne sont pas uniquement des tracés
            e.CanExecute = e.EntityView.CurrentItems.SelectedItems.Count > 0
                           && !e.EntityView.CurrentItems.SelectedItems.Any(item => item.IsTrace);
        }

        /// <summary>
        /// Saves pending edits first and stops if that fails. Selected plots with a PlanNumber are
        /// sent to the service in batches of 100, and each returned number and URL is written back
        /// to its view. A failing batch is reported and ends the command, with no final message.
        /// Example: 250 plots → batches of 100, 100 and 50. With no plot having a PlanNumber, the
        /// message reports 0.
        /// </summary>
        private static void ImportArendasDataCommandExecute(object sender, ViewCommandExecutedEventArgs<InputCadastralPlotModule> e)
        {
            int receivedItemsCount = 0;

            // Wait
            WaitService waitService = new WaitService
            {
                IsIndeterminated = true
            };

            try
            {
                // Unsaved edits must be persisted before import so the service works on stored
                // plots; a failed save returns through the finally with no telemetry or message.
                if (!e.EntityView.Manager.SaveExecutedDefault(e.EntityView))
                {
                    return;
                }

                // Only plots with a non-empty PlanNumber take part; the lazy query is materialized
                // once below so batching works on a fixed list.
                IEnumerable<CadastralPlot> cpWithIdGeorisque = e.EntityView.CurrentItems.SelectedItems.Where(item => !string.IsNullOrEmpty(item.PlanNumber)).Select(item => item.Entity);
                if (cpWithIdGeorisque.Any())
                {
                    List<CadastralPlot> cadastralPlotWithIdGeorisque = cpWithIdGeorisque.ToList();

                    int maxCadastralPlotToExecute = 100;

                    string getGeorisqueDataInProgressMessage = ApplicationResources.Instance.GetString("Core.Parcels.CadastralPlot.Message.ImportArendasDataInProgressMessage");
                    waitService.EnableWaitStatus();
                    // Progress is sized to the whole list and advanced by each batch size, so it
                    // ends at the total count.
                    waitService.Start(WaitDialogMode.Determinated, WaitOptions.None, cadastralPlotWithIdGeorisque.Count, getGeorisqueDataInProgressMessage, getGeorisqueDataInProgressMessage);

                    for (int skip = 0; skip < cadastralPlotWithIdGeorisque.Count; skip += maxCadastralPlotToExecute)
                    {
                        // Gérer le nombre de lieu-dits à mettre à jour en une fois
                        List<CadastralPlot> cadastralPlotList = cadastralPlotWithIdGeorisque.GetRange(skip, Math.Min(maxCadastralPlotToExecute, cadastralPlotWithIdGeorisque.Count - skip));
                        BusinessResult<List<ImportArendasContractDataReturn>> importResult = ServiceProviderHelper<IInputCadastralPlotService>.Instance.ImportArendasContractData(cadastralPlotList);
                        // Errors of the batch are shown before the success check, and the loop
                        // stops at the first failing batch; earlier batches stay applied.
                        e.EntityView.ThrowBusinessResult(importResult);
                        if (!importResult.IsSuccess)
                        {
                            return;
                        }

                        foreach (ImportArendasContractDataReturn contractInfo in importResult.Value)
                        {
                            // First throws InvalidOperationException if the service returns an id
                            // that is not among the current items.
                            ViewBase<CadastralPlot> view = e.EntityView.CurrentItems.First(item => item.Id == contractInfo.Id); // Pas de CurrentItems.EditItem pour garder la sélection courante
                            view.SetValueWithoutEdit(CadastralPlotView.ArendasContractNumberProperty, contractInfo.ContractNumber);
                            view.SetValueWithoutEdit(CadastralPlotView.ArendasContractUrlProperty, contractInfo.ContractUrl);
                        }

                        // Only entries with a contract number count as received, so plots the
                        // service returned without a contract do not raise the total.
                        receivedItemsCount += importResult.Value.Count(item => item.ContractNumber is not null);

                        // Report
                        waitService.Progress(cadastralPlotList.Count);
                    }
                }
            }
            finally
            {
                // The wait dialog is started only when some plot had a PlanNumber, hence the
                // Active check before Stop.
                if (waitService.Active)
                {
                    waitService.Stop();
                }

                waitService.DisableWaitStatus();
            }

            // Telemetry and the message run only after a normal finish; the early returns inside
            // try skip them once the finally has cleaned up.
            TraceEventParameters trackEventOptions = new TraceEventParameters();
            trackEventOptions.SetProperty("ReceivedItemsCount", receivedItemsCount.ToString());
            Trace.TrackEvent("ImportArendasDataButtonClick", trackEventOptions);

            DialogBoxService.ShowMessage(String.Format(CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString("Core.Parcels.CadastralPlot.Message.ImportArendasDataSucceededMessage"), receivedItemsCount), MessageBoxButton.OK);
        }
        #endregion ImportArendasDataButton

        #region OpenArendasContratComand
        /// <summary>
        /// DependOn re-queries the command when the current position or any selection changes.
        /// </summary>
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("CurrentItems[AnyItems].IsSelected")]
        public ViewCommand OpenArendasContractCommand
        {
            get { return GetValue(OpenArendasContractCommandProperty); }
        }

        public static readonly ViewCommandProperty<InputCadastralPlotModule> OpenArendasContractCommandProperty = new ViewCommandProperty<InputCadastralPlotModule>("OpenArendasContractCommand",
                                                                                                                                                            OpenArendasContractCommandExecute,
                                                                                                                                                            OpenArendasContractCommandCanExecute);

        /// <summary>
        /// Allowed only for exactly one selected plot, and that plot must not be a trace.
        /// </summary>
        private static void OpenArendasContractCommandCanExecute(object sender, ViewCommandCanExecuteEventArgs<InputCadastralPlotModule> e)
        {
            e.CanExecute = e.EntityView.CurrentItems.SelectedItems.Count == 1
                            && !e.EntityView.CurrentItems.SelectedItems[0].IsTrace;
        }

        /// <summary>
        /// Saves first and stops on failure. With no URL on the current item, it shows an
        /// information message. Otherwise the URL is opened only when it parses as an absolute http
        /// or https address; other schemes are skipped silently. Telemetry records whether a URL
        /// existed, not whether it opened.
        /// </summary>
        private static void OpenArendasContractCommandExecute(object sender, ViewCommandExecutedEventArgs<InputCadastralPlotModule> e)
        {
            if (!e.EntityView.Manager.SaveExecutedDefault(e.EntityView))
            {
                return;
            }

            bool hasContractUrl = !string.IsNullOrEmpty(e.EntityView.CurrentItems.CurrentItem.ArendasContractUrl);

            if (!hasContractUrl)
            {
                DialogBoxService.ShowInformation(ApplicationResources.Instance.GetString("Core.Parcels.CadastralPlot.Message.ArendasContractNumberEmptyMessage"));
            }
            else if (Uri.TryCreate(e.EntityView.CurrentItems.CurrentItem.ArendasContractUrl, UriKind.Absolute, out Uri contractUri)
                     && (contractUri.Scheme == Uri.UriSchemeHttp || contractUri.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(e.EntityView.CurrentItems.CurrentItem.ArendasContractUrl);
            }

            TraceEventParameters trackEventOptions = new TraceEventParameters();
            trackEventOptions.SetProperty("HasContract", hasContractUrl.ToString());
            Trace.TrackEvent("OpenArendasContractButtonClick", trackEventOptions);
        }
        #endregion OpenArendasContratCommand

        /// <summary>
        /// Does nothing without a map engine. The ValidationStatus theme uses the object-kind
        /// legend. The City, Farm, FarmingKind and Third themes each build a legend maker from a
        /// lookup dictionary, a label resource and an aspect right. Their items become LegendItems
        /// totalled by surface, and any other theme throws NotSupportedException.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Ok.")]
        public override void ComputeLegend()
        {
            if (MapEngine is null)
            {
                return;
            }

            if (CurrentTheme.Theme == Theme.ValidationStatus)
            {
                UpdateObjectKindLegend(true, LegendTotalisationTypes.Surface);
            }
            else
            {
                // Legend aspects default to read-only; each theme raises this to Activable only
                // when its own function rights allow creation.
                RightType aspectRightType = RightType.ReadOnly;
                BusinessResult result;
                List<LegendMaker<CadastralPlotView>.Item> legendItems;
                // Only plots visible in the master grid and having a map object count toward the
                // legend; the query is lazy and runs again at each use.
                IEnumerable<CadastralPlotView> cadastralPlots = CurrentItems.Where(item => item.IsVisibleInMaster && !GuidHelper.IsNullOrEmpty(item.MapObjectId));

                string label;
                List<LegendItem> itemLegends;
                switch (CurrentTheme.Theme)
                {
                    case Theme.City:
                        // The set removes duplicate city ids, so each city is requested once from
                        // the city data provider.
                        HashSet<Guid> cityIds = new HashSet<Guid>(cadastralPlots.Where(cadastralPlot => !String.IsNullOrEmpty(cadastralPlot.CityId)).Select(cadastralPlot => new Guid(cadastralPlot.CityId)));
                        CityDataProvider provider = InstanceFor<CityDataProvider>(CityDataProvider.Description);
                        CityFilter filter = new CityFilter
                        {
                            DataKinds = DataKinds.UserData,
                            IdsToLoad = cityIds,
                            LoadingLevel = LoadingLevel.Map
                        };

                        Dictionary<Guid, CityPV> cities = provider.GetEntities(filter, out result).ToDictionary(item => item.Id);

                        CityCadastralPlotLegendMaker cityMakerLegend = new CityCadastralPlotLegendMaker()
                        {
                            DefaultAspectId = AspectDataProvider.GetDefaultAspect(MapCategorySheetView.MapSheetSettings.ThemeVariableId),
                            Cities = cities,
                            Inputs = cadastralPlots
                        };

                        legendItems = cityMakerLegend.GetItemLegends();
                        label = ApplicationResources.Instance.GetString("Core.Parcels.CadastralPlot.InputCadastralPlotForm.CadastralPlotCity");

                        // City aspects become editable only when function "31" is activable and
                        // grants creation.
                        if (FunctionManager.Instance.GetFunction("31").RightType == RightType.Activable
                            && FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "31"))
                        {
                            aspectRightType = RightType.Activable;
                        }

                        break;
                    case Theme.Farm:
                        // Fetches farm lookups for the farm ids of the counted plots. Errors are
                        // reported, and the result value then feeds the farm dictionary.
                        BusinessResult<List<LookupFarm>> lookupFarmsResult = InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntities(new LookupFarmFilter(cadastralPlots.Select(item => item.FarmId)));
                        CheckBusinessResult(lookupFarmsResult);

                        FarmCadastralPlotLegendMaker farmMakerLegend = new FarmCadastralPlotLegendMaker()
                        {
                            DefaultAspectId = AspectDataProvider.GetDefaultAspect(MapCategorySheetView.MapSheetSettings.ThemeVariableId),
                            Farms = lookupFarmsResult.Value.ToDictionary(item => item.Id),
                            Inputs = cadastralPlots
                        };

                        legendItems = farmMakerLegend.GetItemLegends();

                        label = ApplicationResources.Instance.GetString("Core.Parcels.CadastralPlot.InputCadastralPlotForm.CadastralPlotFarmLabel");

                        // Farm aspects become editable only when function "20" is activable and
                        // grants creation.
                        if (FunctionManager.Instance.GetFunction("20").RightType == RightType.Activable
                            && FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "20"))
                        {
                            aspectRightType = RightType.Activable;
                        }

                        break;
                    case Theme.FarmingKind:
                        IEnumerable<LookupFarmingKind> farmingKinds = InstanceFor<LookupFarmingKindDataProvider>(LookupFarmingKindDataProvider.Description).GetEntities();
                        // An empty provider answer triggers an explicit full load, so the
                        // dictionary below holds every farming kind.
                        if (!farmingKinds.Any())
                        {
                            LookupFarmingKindFilter loadAllFilter = new LookupFarmingKindFilter
                            {
                                LoadingLevel = LoadingLevel.Full
                            };

                            farmingKinds = InstanceFor<LookupFarmingKindDataProvider>(LookupFarmingKindDataProvider.Description).GetEntities(loadAllFilter).Value;
                        }

                        // Keyed by farming kind so the legend maker can map each plot's kind to
                        // its lookup entry.
                        Dictionary<FarmingKind, LookupFarmingKind> lookupFarmingKinds = farmingKinds.ToDictionary(item => item.FarmingKind);

                        FarmingKindCadastralPlotLegendMaker farmingKindMakerLegend = new FarmingKindCadastralPlotLegendMaker()
                        {
                            DefaultAspectId = AspectDataProvider.GetDefaultAspect(MapCategorySheetView.MapSheetSettings.ThemeVariableId),
                            FarmingKinds = lookupFarmingKinds,
                            Inputs = cadastralPlots
                        };

                        legendItems = farmingKindMakerLegend.GetItemLegends();

                        label = ApplicationResources.Instance.GetString("Core.Parcels.CadastralPlot.InputCadastralPlotForm.FarmingKind");

                        // Farming kind aspects only need function "152" to be activable.
                        if (FunctionManager.Instance.GetFunction("152").RightType == RightType.Activable)
                        {
                            aspectRightType = RightType.Activable;
                        }

                        break;
                    case Theme.Third:
                        // Loads all natural-person thirds of the Exploitant kind at full level,
                        // not only those referenced by the counted plots as the City and Farm
                        // themes do.
                        LookupThirdFilter filterThird = new LookupThirdFilter { ThirdKinds = ThirdKinds.Exploitant, LoadingLevel = LoadingLevel.Full, ThirdCategories = ThirdCategories.Natural };
                        Dictionary<Guid, LookupThird> thirds = InstanceFor<LookupThirdDataProvider>(LookupThirdDataProvider.Description).GetEntities(filterThird).Value.ToDictionary(item => item.Id);

                        ThirdCadastralPlotLegendMaker thirdMakerLegend = new ThirdCadastralPlotLegendMaker()
                        {
                            DefaultAspectId = AspectDataProvider.GetDefaultAspect(MapCategorySheetView.MapSheetSettings.ThemeVariableId),
                            Thirds = thirds,
                            Inputs = cadastralPlots
                        };

                        legendItems = thirdMakerLegend.GetItemLegends();

                        label = ApplicationResources.Instance.GetString("Core.Parcels.CadastralPlot.InputCadastralPlotForm.CadastralPlotOwner");

                        // Owner aspects become editable when either function "23" or "22" is
                        // activable and grants creation.
                        if ((FunctionManager.Instance.GetFunction("23").RightType == RightType.Activable
                             && FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "23")) ||
                            (FunctionManager.Instance.GetFunction("22").RightType == RightType.Activable
                             && FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "22")))
                        {
                            aspectRightType = RightType.Activable;
                        }
                        break;
                    default:
                        throw new NotSupportedException();
                }

                // Aspects referenced by the legend items are loaded before AspectFromId reads
                // their surface aspect in the projection below.
                LoadAspects(legendItems.Select(item => item.AspectId));
                // Each maker item becomes a LegendItem carrying its aspect id, percentage, surface
                // and label. It also gets the aspect right chosen for the theme and the module's
                // SurfaceFormat.
                itemLegends = legendItems.Select(item => new LegendItem()
                {
                    MapLegendItem = new MapLegendItem()
                    {
                        AspectId = item.AspectId,
                        Percentage = item.Percentage,
                        Surface = item.Surface,
                        ThemeValue = item.Label
                    },
                    Aspect = new Lanlavik.PV.Common.Map.Representation.Aspect() { Id = item.AspectId, AspectSurface = AspectDataProvider.AspectFromId(item.AspectId, false).AspectSurface },
                    AspectRightType = aspectRightType,
                    SurfaceFormat = SurfaceFormat
                }).ToList();

                UpdateLegend(itemLegends, label, true, true, LegendTotalisationTypes.Surface);
            }
        }

        #region AssociableTrace

        /// <summary>
        /// Recomputed on every read: items whose IsAssociable is true, turned into entries ordered
        /// by Locality with a shared resource label. Surface.Value throws InvalidOperationException
        /// for an associable item without a surface.
        /// </summary>
        public List<AssociableCadastralPlot> AssociableObjects
        {
            get
            {
                string associateLabel = ApplicationResources.Instance.GetString("Core.Parcels.CadastralPlot.InputCadastralPlotForm.AssociateCadastralPlotToTrace");
                return (from item in CurrentItems
                        where item.IsAssociable == true
                        select new AssociableCadastralPlot()
                        {
                            Locality = item.Locality,
                            Surface = item.Surface.Value,
                            SurfaceFormat = SurfaceFormat,
                            Key = EntityKey.Create(item.KeyOfEntity),
                            AssociateLabel = associateLabel
                        }).OrderBy(item => item.Locality).ToList();
            }
        }

        /// <summary>
        /// Opens an edit on the view before setting the business kind, so the change belongs to
        /// that edit. The kind is the first one whose object kind is CadastralPlotTrace. The base
        /// step runs last, after the kind is set.
        /// </summary>
        protected override void AfterAssociateTrace(CadastralPlotView view)
        {
            view.BeginEdit();
            view.ObjectBusinessKindId = ObjectBusinessKindDataProvider.Content.Values.First(item => item.ObjectKind == Common.Map.ObjectKind.CadastralPlotTrace).Id; // Requis pour le calcul de centroid

            base.AfterAssociateTrace(view);
        }

        #endregion AssociableTrace

        /// <summary>
        /// Uses the selection when there is one, otherwise all items. It drops items hidden in the
        /// master grid and traces, and with onlyWithGeometry also those with an empty map object
        /// id. Example: no selection, 10 items, 2 traces, 1 without geometry, onlyWithGeometry true
        /// → 7 ids.
        /// </summary>
        public List<Guid> PrintingSelectedIds(bool onlyWithGeometry)
        {
            IEnumerable<CadastralPlotView> tempList = CurrentItems;
            if (CurrentItems.SelectedItems.Count != 0)
            {
                tempList = CurrentItems.SelectedItems;
            }

            tempList = tempList.Where(item => item.IsVisibleInMaster && !item.IsTrace);
            if (onlyWithGeometry)
            {
                tempList = tempList.Where(item => item.MapObjectId != Guid.Empty);
            }

            return tempList.Select(item => item.Id).ToList();
        }

        #region Session Grouped input
        /// <summary>
        /// Plots being edited together in grouped input; replaced by an updated copy only after a
        /// successful grouped save.
        /// </summary>
        public CadastralPlotCollection GroupedCadastralPlots { get; set; }
        #region public methods
        /// <summary>
        /// Stores the plots to edit and loads a single blank plot as the only, current item. That
        /// plot's values are applied to every stored plot on save. Its validation is replaced by a
        /// no-op, and GroupedInputState switches Manager_SaveExecuted to the grouped save and hides
        /// or locks many right-type members.
        /// </summary>
        internal void InitializeGroupedInput(CadastralPlotCollection cadastralPlotCollection)
        {
            GroupedCadastralPlots = cadastralPlotCollection;
            CadastralPlotCollection collection = new CadastralPlotCollection
            {
                new CadastralPlot()
            };

            CurrentEntities.LoadFrom(collection);
            CurrentItems.MoveCurrentToFirst();

            // validation customisée en input groupée
            CurrentItems.CurrentItem.ValidatingOverrideBehaviour = (e) => { };
            // The state must be set after the blank item is in place. The grouped save and the
            // right-type members read it from then on.
            States.Include(CommonStates.GroupedInputState);

            CheckBusinessResult(InitLookups());
        }

        /// <summary>
        /// Exposes the grouped-input command bound through its static property.
        /// </summary>
        public ViewCommand InputGroupedCadastralPlotCommand
        {
            get { return GetValue(InputGroupedCadastralPlotCommandProperty); }
        }

        public static readonly ViewCommandProperty<InputCadastralPlotModule> InputGroupedCadastralPlotCommandProperty = new ViewCommandProperty<InputCadastralPlotModule>("InputGroupedCadastralPlotCommand",
                                                                                                                                                                          InputGroupedCadastralPlotCommandProperty_Execute);

        /// <summary>
        /// Returns early when there is no view or item collection. Opens the grouped form on the
        /// selected plots and disposes it through using, whatever the result. Only an OK result
        /// leads to a reload that keeps those plots selected.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Ok.")]
        private static void InputGroupedCadastralPlotCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputCadastralPlotModule> e)
        {
            if (e.EntityView?.CurrentItems == null)
            {
                return;
            }

            CadastralPlotCollection cadastralPlots;
            using (InputGroupedCadastralPlotForm formToOpen = OpenInputGroupedCadastralPlotForm(e, out cadastralPlots))
            {
                if (formToOpen.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
            }

            // Tab index is captured before the reload so it can be restored if the refresh moves
            // it.
            int currentTabControlIndex = e.EntityView.CurrentTabControlIndex;
            // Ids come from the collection built when the form opened, so the plots selected at
            // that moment are selected again after the reload.
            IEnumerable<Guid> cadastralPlotSelectedIds = cadastralPlots.Select(item => item.Id);
            SaveUpdatesFromInputGroupedCadastralPlotForm(e, currentTabControlIndex, cadastralPlotSelectedIds);
        }

        /// <summary>
        /// Builds the collection from the selected entities and creates the form with the filter
        /// module and surface unit, with a maximum size. The stopwatch measures only this
        /// construction, reported as a metric with the selected count.
        /// </summary>
        private static InputGroupedCadastralPlotForm OpenInputGroupedCadastralPlotForm(ViewCommandExecutedEventArgs<InputCadastralPlotModule> e, out CadastralPlotCollection cadastralPlots)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();

            cadastralPlots = new CadastralPlotCollection(e.EntityView.CurrentItems.SelectedItems.Select(item => item.Entity)); // Init with the selected object to put on grouped modification

            // Set the max size of the window
            InputGroupedCadastralPlotForm parcelForm = new InputGroupedCadastralPlotForm(cadastralPlots, e.EntityView.BusinessFilterModule, e.EntityView.SurfaceLookupUnit)
            {
                MaxHeight = 200,
                MaxWidth = 700
            };

            stopwatch.Stop();
            TraceMetricParameters trackMetricOptions = new TraceMetricParameters();
            trackMetricOptions.SetProperty("SelectedItemsCount", e.EntityView.CurrentItems.SelectedItems.Count.ToString(CultureInfo.InvariantCulture));
            Trace.TrackMetric("Lanlavik.PV.Core.Parcels.CadastralPlot.InputCadastralPlotModule.OpenInputGroupedCadastralPlotForm", stopwatch.Elapsed.TotalSeconds, trackMetricOptions);

            return parcelForm;
        }


        /// <summary>
        /// Reloads data with the selection kept under an hourglass that the finally always stops.
        /// It restores the tab index only if the reload changed it, then reports the elapsed time
        /// as a metric.
        /// </summary>
        private static void SaveUpdatesFromInputGroupedCadastralPlotForm(ViewCommandExecutedEventArgs<InputCadastralPlotModule> e, int currentTabControlIndex, IEnumerable<Guid> selectedCadastralPlotIds)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();

            Hourglass.StartWait();
            try
            {
                e.EntityView.RefreshDataWithSelectionKept(selectedCadastralPlotIds);
                if (currentTabControlIndex != e.EntityView.CurrentTabControlIndex)
                {
                    e.EntityView.CurrentTabControlIndex = currentTabControlIndex;
                }
            }
            finally
            {
                Hourglass.StopWait();
            }

            stopwatch.Stop();
            TraceMetricParameters trackMetricOptions = new TraceMetricParameters();
            Trace.TrackMetric("Lanlavik.PV.Core.Parcels.CadastralPlot.InputCadastralPlotModule.SaveUpdatesFromInputGroupedCadastralPlotForm", stopwatch.Elapsed.TotalSeconds, trackMetricOptions);
        }

        /// <summary>
        /// Recharge les identifiants données
        /// </summary>
        /// <param name="selectedIds"></param>
        public void RefreshDataWithSelectionKept(IEnumerable<Guid> selectedIds)
        {
            Guid? currentItemIdSave = Guid.Empty;
            if (CurrentItems is not null && CurrentItems.CurrentItem is not null)
            {
                currentItemIdSave = CurrentItems.CurrentItem.Id;
            }

            List<LookupSheet> sheetsToRecalculate = new List<LookupSheet>();
            if (PVMapEngine is not null)
            {
                sheetsToRecalculate.Add(SheetModule.FindSheet(SheetBusinessKindKind.CadastralPlot).LookupSheet);
            }

            RefreshData(null, sheetsToRecalculate, true, false, false);
            SetSelection(new HashSet<Guid>(selectedIds), currentItemIdSave, item => item.Id);
        }

        #endregion
        #endregion

        /// <summary>
        /// Selected ids are taken straight from the selected views.
        /// </summary>
        protected override List<Guid> GetSelectedEntitiesIds()
        {
            return CurrentItems.SelectedItems.Select(cp => cp.Id).ToList();
        }

        /// <summary>
        /// Base initialization runs first. The city is derived from the new geometry and set only
        /// when the result is neither empty nor the empty-Guid string, so a geometry outside any
        /// known city leaves the default city. The business kind is the one currently chosen for
        /// adding.
        /// </summary>
        public override void InitMapNewView(IMapObjectView view, GeoObject geoObject)
        {
            base.InitMapNewView(view, geoObject);

            CadastralPlotView cadastralPlotView = view as CadastralPlotView;

            string cityId = CityHelper.GetCityId(geoObject, InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription));
            if (!string.IsNullOrEmpty(cityId) && cityId != Guid.Empty.ToString())
            {
                cadastralPlotView.CityId = cityId;
            }

            cadastralPlotView.ObjectBusinessKindId = CurrentObjectBusinessKindToAdd.Id;
        }

        #region BusinessFilter
        /// <summary>
        /// Traces are hidden in list mode. Plots without geometry are hidden in map mode, and
        /// everything else is visible. Example: a trace in map mode with a map object is visible; a
        /// trace in list mode is hidden whatever its geometry.
        /// </summary>
        protected override void InitIsVisibleInMaster(CadastralPlotView view)
        {
            if (view.IsTrace && !IsMapMode)
            {
                view.IsVisibleInMaster = false;
                return;
            }

            // view.IsVisibleInMaster is false only if the view does not contain geometry and is not selected in map mode
            if (view.MapObjectId == Guid.Empty && IsMapMode)
            {
                view.IsVisibleInMaster = false;
                return;
            }

            view.IsVisibleInMaster = true;
        }
        #endregion

        #region Events to the footer's button
        /// <summary>
        /// Ignores null arguments and the None level. Adding and deleting from the footer are
        /// always allowed; after an add, the new year is applied to the current plot. Unlike the
        /// owner footer handler, it does not check that this module is the current one.
        /// </summary>
        private void HarvestYearFooter_Notified(object sender, HarvestYearFooterNotifierEventArgs e)
        {
            if (e is null || e.NotifierLevel == FooterNotifierLevel.None)
            {
                return;
            }

            switch (e.NotifierLevel)
            {
                case FooterNotifierLevel.BeforeAdd:
                    e.CanExecute = true;
                    break;
                case FooterNotifierLevel.BeforeDeleteWithPossibleAbort:
                    e.CanExecute = true;
                    break;
                case FooterNotifierLevel.AfterAdd:
                    HarvestYearAdded(e);
                    break;
            }
        }

        /// <summary>
        /// Acts only for a non-empty id of a visible created year. It clears and reloads the full
        /// harvest year cache, then the harvest years available to cadastral plots of the default
        /// farms. The new year goes into the starting or ending field depending on which lookup
        /// opened last.
        /// </summary>
        private void HarvestYearAdded(HarvestYearFooterNotifierEventArgs e)
        {
            if (e.AddedEntityId != Guid.Empty && e.CreatedHarvestYear is not null && e.CreatedHarvestYear.IsVisible == 1)
            {
                // Force reloading HarvestYear = update services cache
                InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).Clear();
                LookupHarvestYearDataProvider lookupHarvestYearServiceInstance = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription);
                LookupHarvestYearFilter lookupHarvestYearFilter = new LookupHarvestYearFilter()
                {
                    LoadingLevel = LoadingLevel.Full
                };

                _ = lookupHarvestYearServiceInstance.GetEntities(lookupHarvestYearFilter, out BusinessResult businessResult);
                CheckBusinessResult(businessResult);

                InstanceFor<AvailableLookupHarvestYearDataProvider>(AvailableLookupHarvestYearDataProvider.ContextDescription).Clear();
                AvailableLookupHarvestYearDataProvider availableLookupHarvestYearServiceInstance = InstanceFor<AvailableLookupHarvestYearDataProvider>(AvailableLookupHarvestYearDataProvider.ContextDescription);
                AvailableLookupHarvestYearFilter availableLookupHarvestYearFilter = new AvailableLookupHarvestYearFilter
                {
                    LoadingLevel = LoadingLevel.Map,
                    HarvestYearUsage = HarvestYearUsage.CadastralPlot,
                    FarmIds = DefaultFilter.FarmIds
                };

                // businessResult is reused, so the check below only gates on this second load;
                // errors of the first load were already reported.
                _ = availableLookupHarvestYearServiceInstance.GetEntities(availableLookupHarvestYearFilter, out businessResult);
                CheckBusinessResult(businessResult);

                if (!businessResult.HasViolations())
                {
                    // The edit is opened on the current item before either field is set, so the
                    // assignment can be saved or cancelled like a user change.
                    CurrentItems.CurrentItem.BeginEdit();
                    if (_isLookupStartingHarvestYearOpen is true)
                    {
                        CurrentItems.CurrentItem.StartingHarvestYearId = e.AddedEntityId;
                    }
                    else
                    {
                        CurrentItems.CurrentItem.EndingHarvestYearId = e.AddedEntityId;
                    }
                }
            }
        }

        /// <summary>
        /// Any external third data change invalidates both third lookup caches, whether or not this
        /// module is current.
        /// </summary>
        private void ExternalThirdData_Notified(object sender, DataChangedNotifierEventArgs e)
        {
            InstanceFor<LookupExternalThirdDataProvider>(LookupExternalThirdDataProvider.Description).Invalidate();
            InstanceFor<LookupThirdDataProvider>(LookupThirdDataProvider.Description).Invalidate();
        }

        /// <summary>
        /// Acts only when this module is the current module and the level is not None. Before an
        /// add it preconfigures the third form and allows it; deletes are allowed; after an add the
        /// new third becomes the owner.
        /// </summary>
        private void ExternalThirdFooter_Notified(object sender, ExternalThirdFooterNotifierEventArgs e)
        {
            if (e is null || e.NotifierLevel == FooterNotifierLevel.None || !ReferenceEquals(this, CurrentModule))
            {
                return;
            }

            switch (e.NotifierLevel)
            {
                case FooterNotifierLevel.BeforeAdd:
                    BeforeAddOwner(e);
                    e.CanExecute = true;
                    break;
                case FooterNotifierLevel.BeforeDeleteWithPossibleAbort:
                    e.CanExecute = true;
                    break;
                case FooterNotifierLevel.AfterAdd:
                    AfterAddOwner(e);
                    break;
            }
        }
        /// <summary>
        /// Locks the new third to the farm group of the current plot's farm, or to the default
        /// filter's farm group when the plot has no farm. It also forces the owner kind on and
        /// locks it.
        /// </summary>
        private void BeforeAddOwner(ExternalThirdFooterNotifierEventArgs e)
        {
            Guid farmGroupId;
            if (GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.FarmId))
            {
                farmGroupId = DefaultFilterSettingsHelper.GetDefaultFarmGroupId(DefaultFilter);
            }
            else
            {
                farmGroupId = GetFarmGroupId(CurrentItems.CurrentItem.FarmId);
            }

            e.FarmGroupId = farmGroupId;
            e.LockFarmGroup = true;
            e.ThirdKind.IsOwner = true;
            e.LockOwnerKind = true;
        }
        /// <summary>
        /// Loads the new third into the external third cache at map level, reports errors and
        /// invalidates the general third cache. Only a clean load sets the owner inside an edit of
        /// the current item.
        /// </summary>
        private void AfterAddOwner(ExternalThirdFooterNotifierEventArgs e)
        {
            LookupExternalThirdFilter filterThird = new LookupExternalThirdFilter { LoadingLevel = LoadingLevel.Map, IdsToLoad = new HashSet<Guid> { e.AddedEntityId }, ThirdKinds = ThirdKinds.Exploitant };
            InstanceFor<LookupExternalThirdDataProvider>(LookupExternalThirdDataProvider.Description).GetEntities(filterThird, out BusinessResult result);
            CheckBusinessResult(result);

            InstanceFor<LookupThirdDataProvider>(LookupThirdDataProvider.Description).Invalidate();

            if (!result.HasViolations())
            {
                CurrentItems.CurrentItem.BeginEdit();
                CurrentItems.CurrentItem.OwnerId = e.AddedEntityId;
            }
        }

        /// <summary>
        /// Marks the starting-year lookup as the one opened, for HarvestYearAdded.
        /// </summary>
        private void InputCadastralPlotModule_Initialize_StartingHarvestYearId(object sender, InitializeLookupModuleEventArgs<LookupHarvestYearFilter> e)
        {
            _isLookupStartingHarvestYearOpen = true;
            InitHarvestYearLookup(e);
        }

        /// <summary>
        /// Marks the ending-year lookup as the one opened, for HarvestYearAdded.
        /// </summary>
        private void InputCadastralPlotModule_Initialize_EndingHarvestYearId(object sender, InitializeLookupModuleEventArgs<LookupHarvestYearFilter> e)
        {
            _isLookupStartingHarvestYearOpen = false;
            InitHarvestYearLookup(e);
        }

        /// <summary>
        /// Typing in the lookup zone uses the lookup loading level, with the typed criteria as
        /// filter value. The first opening uses full loading, and other triggers leave the
        /// parameters unchanged.
        /// </summary>
        private static void InitHarvestYearLookup(InitializeLookupModuleEventArgs<LookupHarvestYearFilter> e)
        {
            if (e.FilterParams is not null)
            {
                // This case is launched when typing a value in the lookup zone.
                e.Params.LoadingLevel = LoadingLevel.Lookup;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else
            {
                if (e.CurrentTrigger == InitializeTrigger.Initialized)
                {
                    e.Params.LoadingLevel = LoadingLevel.Full;
                }
            }
        }

        /// <summary>
        /// Always restricts owners to the Exploitant kind, even without a current item. A plot with
        /// a farm limits the lookup to that farm's group and company. Without a farm, and when
        /// function "127" exists and is not activable, the default filter's farm group and company
        /// apply; otherwise no group limit is set. Opening preselects the current owner.
        /// </summary>
        private void InputCadastralPlotModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupExternalThirdFilter> e)
        {
            e.Params.ThirdKinds = ThirdKinds.Exploitant;

            if (CurrentItems.CurrentItem is null)
            {
                return;
            }

            if (CurrentItems.CurrentItem.FarmId != Guid.Empty)
            {
                // Init lookup filter with the selected FarmId information
                e.Params.FarmGroupId = GetFarmGroupId(CurrentItems.CurrentItem.FarmId);
                e.Params.CompanyId = GetCurrentCompanyId();
            }
            else if (FunctionManager.Instance.GetFunction("127") is not null && FunctionManager.Instance.GetFunction("127").RightType != RightType.Activable)
            {
                // Filter by default farm information when farmingGroupRight is not activated
                e.Params.FarmGroupId = DefaultFilterSettingsHelper.GetDefaultFarmGroupId(DefaultFilter);
                e.Params.CompanyId = DefaultFilterSettingsHelper.GetDefaultCompanyId(DefaultFilter);
            }

            if (e.FilterParams is not null)
            {
                // This case is launched when typing a value in the lookup zone.
                e.Params.LoadingLevel = LoadingLevel.Lookup;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else
            {
                if (e.CurrentTrigger is InitializeTrigger.Initialized)
                {
                    e.Params.LoadingLevel = LoadingLevel.Full;
                    if (!GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.OwnerId))
                    {
                        e.Params.SelectedKeys = new HashSet<Guid> { CurrentItems.CurrentItem.OwnerId.Value };
                    }
                    else
                    {
                        // An empty set clears any selection left from an earlier opening when the
                        // plot has no owner.
                        e.Params.SelectedKeys = new HashSet<Guid>();
                    }
                }
            }
        }

        /// <summary>
        /// Typing switches to lookup loading with the criteria as filter value, otherwise full
        /// loading is used. When the filter has default settings, only the farms listed there can
        /// be loaded.
        /// </summary>
        private void InputCadastralPlotModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupFarmFilter> e)
        {
            if (e.FilterParams is not null)
            {
                // This case is launched when typing a value in the lookup zone.
                e.Params.LoadingLevel = LoadingLevel.Lookup;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else
            {
                e.Params.LoadingLevel = LoadingLevel.Full;
            }

            if (CadastralPlotFilter is not null && CadastralPlotFilter.DefaultFilterSettings is not null)
            {
                e.Params.IdsToLoad = new HashSet<Guid>(CadastralPlotFilter.DefaultFilterSettings.FarmIds);
            }
        }

        /// <summary>
        /// User-data cities are always offered. Creation or add-from-referential right on function
        /// "31" adds referential cities and lets the lookup create user-data copies. Without typed
        /// criteria, the lookup is narrowed to the current city's second-level region with that
        /// city preselected. The filter ignores country, and LocationHelper applies the solution
        /// country code.
        /// </summary>
        private void InputCadastralPlotModule_Initialize(object sender, InitializeLookupModuleEventArgs<LocationFilter> e)
        {
            // When pop-up is opened on referential right add mode render only userdata referential cities, else only referential locations
            DataKinds datakinds = DataKinds.UserData;
            bool canCreateUserDataFromReferential = false;
            HashSet<Guid> selectedKeys = new HashSet<Guid>();

            if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "31")
                || FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "31"))
            {
                datakinds |= DataKinds.Referential;
                canCreateUserDataFromReferential = true;
            }

            if (e.FilterParams is null)
            {
                City currentCity = GetCurrentCity();

                if (currentCity is not null)
                {
                    e.Params.RegionLevel2 = currentCity.RegionLevel2Name;
                    e.Params.RegionLevel2Code = currentCity.RegionLevel2Code;
                    selectedKeys.Add(new Guid(currentCity.Id));
                }
            }

            e.Params.CustomFilter = new LocationPVFilter
            {
                DataKinds = datakinds,
                CanCreateUserDataFromReferential = canCreateUserDataFromReferential,
                IsFilteredByCountry = false,
                SelectedKeys = selectedKeys,
            };

            LocationHelper.LookupCityInitialize(this, FunctionManagerClientHelper.GetSolutionCountryCode(), String.Empty, String.Empty, e.Params);
        }

        /// <summary>
        /// Returns null without a current item. The city id comes from the plot, or else from its
        /// farm's lookup. An empty or empty-Guid id gives null, with a fresh empty result passed to
        /// CheckBusinessResult. Example: plot without city, farm with city X → city X is read from
        /// the location provider.
        /// </summary>
        private City GetCurrentCity()
        {
            if (CurrentItems.CurrentItem is null)
            {
                return null;
            }

            string cityId = "";
            if (!string.IsNullOrEmpty(CurrentItems.CurrentItem.CityId))
            {
                cityId = CurrentItems.CurrentItem.CityId;
            }
            else if (!GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.FarmId))
            {
                cityId = InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntity(CurrentItems.CurrentItem.FarmId).CityId.ToString();
            }

            BusinessResult result = new BusinessResult();
            City city = null;
            if (!string.IsNullOrEmpty(cityId) && !GuidHelper.IsNullOrEmpty(new Guid(cityId)))
            {
                city = InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).GetCity(new LocationFilter() { CityId = cityId }, out result);
            }

            CheckBusinessResult(result);
            return city;
        }

        private LookupFarm GetLookupFarm(Guid farmId)
        {
            return InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntity(farmId);
        }

        /// <summary>
        /// Guid.Empty when there is no current item or its farm has no lookup entry; otherwise the
        /// farm's company.
        /// </summary>
        private Guid GetCurrentCompanyId()
        {
            Guid companyId = Guid.Empty;
            LookupFarm lookupFarm = null;
            if (CurrentItems is not null && CurrentItems.CurrentItem is not null)
            {
                lookupFarm = GetLookupFarm(CurrentItems.CurrentItem.FarmId);
            }

            if (lookupFarm is not null)
            {
                companyId = lookupFarm.CompanyId;
            }

            return companyId;
        }

        /// <summary>
        /// Guid.Empty when the farm has no lookup entry; otherwise the farm's group.
        /// </summary>
        private Guid GetFarmGroupId(Guid farmId)
        {
            Guid farmGroupId = Guid.Empty;
            LookupFarm lookupFarm = GetLookupFarm(farmId);
            if (lookupFarm is not null)
            {
                farmGroupId = lookupFarm.FarmGroupId;
            }

            return farmGroupId;
        }
        #endregion

        #region Methods
        #region Lookups's cache

        /// <summary>
        /// Queues farm, owner and city requests into one loading manager and runs them together.
        /// The combined result goes back to LoadData, which merges and reports it.
        /// </summary>
        private BusinessResult LoadLookups(CadastralPlotCollection cadastralPlots)
        {
            LoadingListManager<CadastralPlot> loadingManager = new LoadingListManager<CadastralPlot>();
            LoadLookupFarmCache(cadastralPlots, loadingManager);
            LoadLookupExternalThirdCache(cadastralPlots, loadingManager);
            LoadLookupCityCache(cadastralPlots, loadingManager);
            loadingManager.LoadEntities(this, out BusinessResult result);

            return result;
        }

        private static void LoadLookupCityCache(CadastralPlotCollection cadastralPlots, LoadingListManager<CadastralPlot> loadingManager)
        {
            // Distinct avoids requesting the same city twice; no request is queued when no plot
            // has a city.
            IEnumerable<Guid> cityIds = cadastralPlots.Where(plot => !string.IsNullOrEmpty(plot.CityId)).Select(plot => new Guid(plot.CityId)).Distinct();
            if (cityIds.Any())
            {
                loadingManager.GetEntities(new CityFilter { IdsToLoad = new HashSet<Guid>(cityIds), DataKinds = DataKinds.UserData, LoadingLevel = LoadingLevel.Map });
            }
        }

        private static void LoadLookupExternalThirdCache(CadastralPlotCollection cadastralPlots, LoadingListManager<CadastralPlot> loadingManager)
        {
            // The set drops duplicate owners, and no request is queued when no plot has an owner.
            HashSet<Guid> ownerIds = new HashSet<Guid>(cadastralPlots.Where(plot => !GuidHelper.IsNullOrEmpty(plot.OwnerId)).Select(plot => plot.OwnerId.Value));
            if (ownerIds.Any())
            {
                loadingManager.GetEntities(new LookupExternalThirdFilter { IdsToLoad = ownerIds, LoadingLevel = LoadingLevel.Map });
            }
        }

        private static void LoadLookupFarmCache(CadastralPlotCollection cadastralPlots, LoadingListManager<CadastralPlot> loadingManager)
        {
            // Farms are requested at full level, unlike cities and owners at map level; no request
            // is queued when no plot has a farm.
            HashSet<Guid> farmIds = new HashSet<Guid>(cadastralPlots.Where(plot => !GuidHelper.IsNullOrEmpty(plot.FarmId)).Select(plot => plot.FarmId));
            if (farmIds.Any())
            {
                loadingManager.GetEntities(new LookupFarmFilter { IdsToLoad = farmIds, LoadingLevel = LoadingLevel.Full });
            }
        }
        #endregion

        #region Save and delete
        /// <summary>
        /// Mirrors the just-saved plots into the lookup cadastral plot cache and is called right
        /// after a successful save. Modified plots update only entries already cached, added plots
        /// get new entries, and deleted plots are removed by id. City names are read one by one and
        /// lookup errors are ignored, leaving the old name or an empty one.
        /// </summary>
        private void UpdateLookupCadastralPlot()
        {
            foreach (CadastralPlot cadastralPlot in ModifiedEntities)
            {
                LookupCadastralPlot lookupCadastralPlot = InstanceFor<LookupCadastralPlotDataProvider>(LookupCadastralPlotDataProvider.Description)
                                                          .GetEntity(cadastralPlot.Id);

                if (lookupCadastralPlot is not null)
                {
                    // Requires CityId to hold a Guid string; new Guid throws FormatException
                    // otherwise.
                    lookupCadastralPlot.CityId = new Guid(cadastralPlot.CityId);
                    // Not very compact but City lookup is not loaded here in Map mode
                    // (weak workaround but the most efficient with the lowest impact version : we only need to update the lookupCadastralPlot cache for office mode when CityName is displayed in grid)
                    BusinessResult personnalResult;
                    City city = InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription)
                                .GetCity(new LocationFilter() { CityId = cadastralPlot.CityId }, out personnalResult);
                    if (city is not null)
                    {
                        lookupCadastralPlot.CityName = city.Name;
                    }
                    lookupCadastralPlot.Enclosure = cadastralPlot.Enclosure;
                    lookupCadastralPlot.EndingHarvestYearId = cadastralPlot.EndingHarvestYearId;
                    // The farm group is read from the farm lookup and is Guid.Empty when the farm
                    // is not found.
                    lookupCadastralPlot.FarmGroupId = GetFarmGroupId(cadastralPlot.FarmId);
                    lookupCadastralPlot.FarmId = cadastralPlot.FarmId;
                    lookupCadastralPlot.Locality = cadastralPlot.Locality;
                    lookupCadastralPlot.PlanNumber = cadastralPlot.PlanNumber;
                    lookupCadastralPlot.Order = cadastralPlot.Order;
                    lookupCadastralPlot.Section = cadastralPlot.Section;
                    lookupCadastralPlot.StartingHarvestYearId = cadastralPlot.StartingHarvestYearId;
                    lookupCadastralPlot.Surface = cadastralPlot.Surface;
                }
            }

            foreach (CadastralPlot cadastralPlot in AddedEntities)
            {
                BusinessResult personnalResult;
                City city = InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).GetCity(new LocationFilter() { CityId = cadastralPlot.CityId }, out personnalResult);

                InstanceFor<LookupCadastralPlotDataProvider>(LookupCadastralPlotDataProvider.Description)
                        .AddEntity(new LookupCadastralPlot
                        {
                            CityName = city is not null ? city.Name : string.Empty,
                            CityId = new Guid(cadastralPlot.CityId),
                            Enclosure = cadastralPlot.Enclosure,
                            EndingHarvestYearId = cadastralPlot.EndingHarvestYearId,
                            FarmGroupId = GetFarmGroupId(cadastralPlot.FarmId),
                            FarmId = cadastralPlot.FarmId,
                            Id = cadastralPlot.Id,
                            Locality = cadastralPlot.Locality,
                            PlanNumber = cadastralPlot.PlanNumber,
                            Order = cadastralPlot.Order,
                            Section = cadastralPlot.Section,
                            StartingHarvestYearId = cadastralPlot.StartingHarvestYearId,
                            Surface = cadastralPlot.Surface
                        });
            }

            foreach (CadastralPlot cadastralPlot in DeletedEntities)
            {
                InstanceFor<LookupCadastralPlotDataProvider>(LookupCadastralPlotDataProvider.Description).RemoveEntity(cadastralPlot.Id);
            }
        }

        /// <summary>
        /// Collects the map object ids of added and modified plots that have geometry and refreshes
        /// their aspects and labels. Then it recomputes the legend; deleted plots are not in the
        /// list.
        /// </summary>
        private void RefreshMapAfterSave()
        {
            List<Guid> cadastralPlotIdsToRefresh = new List<Guid>();
            cadastralPlotIdsToRefresh.AddRange(AddedEntities.Where(cadastralPlot => cadastralPlot.MapObjectId != Guid.Empty).Select(cadastralPlot => cadastralPlot.MapObjectId));
            cadastralPlotIdsToRefresh.AddRange(ModifiedEntities.Where(cadastralPlot => cadastralPlot.MapObjectId != Guid.Empty).Select(cadastralPlot => cadastralPlot.MapObjectId));

            // Update map representation : Refresh labels
            RefreshMapAspects(cadastralPlotIdsToRefresh);
            RefreshLabels(cadastralPlotIdsToRefresh);
            RefreshLegend();
        }

        /// <summary>
        /// Sends modified plots with their modified map objects and the active sheet id;
        /// geometryModified tells the service whether shapes changed.
        /// </summary>
        private BusinessResult SaveModified(bool geometryModified)
        {
            return ServiceProviderHelper<IInputCadastralPlotService>.Instance.UpdateCadastralPlots(new CadastralPlotCollection(ModifiedEntities), GetModifiedMapObjects(), GetActiveSheetId(), geometryModified);
        }

        /// <summary>
        /// Sends added plots with their new map objects and the active sheet id.
        /// </summary>
        private BusinessResult SaveAdded()
        {
            return ServiceProviderHelper<IInputCadastralPlotService>.Instance.AddCadastralPlots(new CadastralPlotCollection(AddedEntities), GetAddedMapObjects(), GetActiveSheetId());
        }

        /// <summary>
        /// Returns an empty result when nothing is deleted. Otherwise the delete manager's out
        /// result is returned and its boolean return value is discarded.
        /// </summary>
        private BusinessResult SaveDeleted()
        {
            BusinessResult result = new BusinessResult();
            if (DeletedEntities.Count > 0)
            {
                _ = new CadastralPlotDeleteManager(this).TryDeleteEntities(out result);
            }

            return result;
        }

        /// <summary>
        /// Works on a deep copy, so GroupedCadastralPlots stays unchanged when the harvest-year
        /// check fails. The blank item's edited values are applied to every copy, and the service
        /// checks harvest years for the group. Only then is the copy stored and saved, with no map
        /// objects, an empty sheet id and no geometry change.
        /// </summary>
        private void GroupedCadastralPlotManagerSaveExecuted(ExecutedEventArgs e)
        {
            CadastralPlotCollection updatedCPs = GroupedCadastralPlots.DeepCopy();
            CadastralPlotRule.UpdateGroupedCadastralPlots(updatedCPs, CurrentItems.CurrentItem.UpdatingEntity);
            BusinessResult result = ServiceProviderHelper<IInputCadastralPlotService>.Instance.CheckCadastralPlotHarvestYearForGroupedInput(CurrentItems.CurrentItem.Id, updatedCPs.ToList());
            if (result.IsSuccess)
            {
                GroupedCadastralPlots = updatedCPs;
                result = ServiceProviderHelper<IInputCadastralPlotService>.Instance.UpdateCadastralPlots(GroupedCadastralPlots, new List<PVMapObject>(), Guid.Empty, false);
            }

            e.Success = result.IsSuccess;
            CheckBusinessResult(result);
        }

        /// <summary>
        /// Grouped input takes its own path. Otherwise a move operation saves geometries only.
        /// Normal saves run deletes, then adds, then updates, each skipped once an earlier step has
        /// violations. The notifier action ends as the last step run; example: a delete then an
        /// update → Update. Success then triggers the cache, map and CopyTo refreshes.
        /// </summary>
        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            if (States.IsActive(CommonStates.GroupedInputState))
            {
                GroupedCadastralPlotManagerSaveExecuted(e);
                return;
            }

            BusinessResult saveStateResult = new BusinessResult();
            CadastralPlotBusinessFilterNotifierEventArgs notifierArgs = new CadastralPlotBusinessFilterNotifierEventArgs();

            // With a move tool present, only geometries are saved; pending deletes, adds and
            // updates are not sent on this pass.
            if (MoveTool is not null)
            {
                SaveMoveGeometries(saveStateResult);
            }
            else
            {
                if (DeletedEntities.Any())
                {
                    saveStateResult.Merge(SaveDeleted());
                    notifierArgs.Action = StateContextInfoLevel.Delete;
                }

                if (!saveStateResult.HasViolations() && AddedEntities.Any())
                {
                    saveStateResult.Merge(SaveAdded());

                    if (CurrentItems.CurrentItem is not null)
                    {
                        // After adding, the current item's farm becomes the default farm, so later
                        // new plots start with the farm just used.
                        DefaultFilterSettingsHelper.SetDefaultFarmId(CadastralPlotFilter.DefaultFilterSettings, CurrentItems.CurrentItem.FarmId);
                    }

                    notifierArgs.Action = StateContextInfoLevel.Add;
                }

                if (!saveStateResult.HasViolations() && ModifiedEntities.Any())
                {
                    bool geometryModified = false;

                    // Geometry is flagged as modified only when editing shapes on the map.
                    if (IsMapMode && IsManipulationMode)
                    {
                        geometryModified = true;
                    }

                    saveStateResult.Merge(SaveModified(geometryModified));

                    notifierArgs.Action = StateContextInfoLevel.Update;
                }
            }

            // Errors are shown first; the business filter is notified and follow-up refreshes run
            // only when the combined result is a success.
            CheckBusinessResult(saveStateResult);

            if (saveStateResult.IsSuccess)
            {
                // will redirect notification to BusinessFilter
                InstanceFor<UINotifier<CadastralPlotBusinessFilterNotifierEventArgs>>(ParcelsBusinessFilterNotifierDescriptions.CadastralPlotBusinessFilterNotifierDescription).Notify(notifierArgs);
            }

            e.Success = saveStateResult.IsSuccess;

            if (e.Success)
            {
                // Uses the Added, Modified and Deleted entity sets before anything else runs, so
                // the lookup cache matches exactly what was just saved.
                UpdateLookupCadastralPlot();

                // Update map representation : Refresh labels
                RefreshMapAfterSave();

                // Enables or disables 'CopyTo' button for others plans than the current one
                if (!IsMapMode)
                {
                    CopyToCommand.Refresh();
                }
            }
        }
        #endregion
        #endregion
    }
}
