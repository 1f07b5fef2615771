/*
 * Drives the Wanaka order entry screen. It loads orders that match a business filter from
 * IInputWanakaOrderService and fills lookup caches for reference data, farms and plots. When the
 * manager's save runs, it sends the deletion, addition or update back to the same service. The
 * constructor wires the save handler, the default-value handler, the offer-change notifier and the
 * field lookup handlers. OnInitialized then creates the filter module that OrderFilter and
 * LoadData depend on, so LoadData has to run after OnInitialized. The plot lookup handlers narrow
 * candidates to the current order's farm, harvest year and offer species, and
 * ShowOrderPlotsLookupCommand keeps the order's plot rows in step with a multi-selection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Wanaka;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.UIManager;
using Lanlavik.Data;
using Lanlavik.PV.Common.Wanaka.Device;
using Lanlavik.PV.Core.Wanaka.InputWanakaOrder;
using Lanlavik.PV.Core.Wanaka.Lookups;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Controls;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.Windows;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Common;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Third.Farm.InputFarm;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Common.Parcel;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Wanaka
{
    /// <summary>
    /// The module of the entity Wanaka order screen.
    /// </summary>
    public class InputWanakaOrderModule : PVModule<WanakaOrder, WanakaOrderView>
    {
        /// <summary>
        /// Plot settings
        /// </summary>
        public static PlotSettings PlotSettings
        {
            // Nothing is cached here: each read goes back to SettingsManager, so the
            // secondary-crop checks below see the settings as they are at call time.
            get { return SettingsManager.GetSettings<PlotSettings>(); }   
        }

        /// <summary>
        /// Holds a bool whether the filter on the current screen is loaded
        /// </summary>
        bool _isFilterLoaded = false;

        /// <summary>
        /// Type of rights on the page for the plots
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.FarmId")]
        [DependOn("CurrentItems.CurrentItem.OfferId")]
        [DependOn("CurrentItems.CurrentPosition")]
        public Rights.RightType PlotsControlRightType 
        {
            get
            {
                // SELECT is returned only when an order is current and both its farm and its offer
                // are set. For example, a new order with a farm but no offer yet gets NONE. The
                // DependOn attributes make bindings re-read this when either id or the current
                // position changes.
                if(CurrentItems.CurrentItem != null && !CurrentItems.CurrentItem.FarmId.IsNullOrEmpty() && !CurrentItems.CurrentItem.OfferId.IsNullOrEmpty())
                    return Rights.RightType.SELECT;

                return Rights.RightType.NONE;
            }            
        }

        /// <summary>
        /// WanakaSurface
        /// </summary>
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("CurrentItems.CurrentItem.SurfaceTotal")]
        public decimal WanakaSurface
        {
            // Falls back to 0 when no order is current or SurfaceTotal is null, so bindings always
            // receive a number.
            get { return this.CurrentItems.CurrentItem == null || !CurrentItems.CurrentItem.SurfaceTotal.HasValue ? 0 : CurrentItems.CurrentItem.SurfaceTotal.Value; }
        }

        /// <summary>
        /// Wanaka order filter
        /// </summary>
        public WanakaOrderFilter OrderFilter
        {
            // Both accessors cast with "as", so they depend on BusinessFilterModule being the
            // InputWanakaOrderBusinessFilterModule assigned in OnInitialized. Before that
            // assignment, or with another module type, the cast yields null and the member access
            // throws.
            get { return (this.BusinessFilterModule as InputWanakaOrderBusinessFilterModule).CurrentEntity; }
            set { (this.BusinessFilterModule as InputWanakaOrderBusinessFilterModule).CurrentEntity = value; }
        }

        /// <summary>
        /// Holds the surface format
        /// </summary>
        private string _surfaceFormat;

        /// <summary>
        /// Gets the formatting surface
        /// </summary>
        public override string SurfaceFormat
        {
            get
            {
                //** Init
                var EMPTY_STRING = "";

                // The format is computed on first read and then cached. If UnitSettings is null at
                // that moment, the empty format stays cached for the module's lifetime and later
                // settings are not picked up.
                if (this._surfaceFormat == null)
                {
                    //** Surface format
                    if (this.UnitSettings != null)
                        _surfaceFormat = ParcelRule.SurfaceFormat(UnitSettings, PlotKindSurfaceUnitType.Decimal);
                    else
                        _surfaceFormat = EMPTY_STRING;
                } 

                //** Returns the result
                return _surfaceFormat;
            }
        }

        /// <summary>
        /// Gets business filter
        /// </summary>
        /// <returns>Business filter</returns>
        public override FilterBase GetBusinessFilter()
        {
            // Returns the same instance exposed by OrderFilter, so base list logic sees the filter
            // that LoadData adjusts before loading.
            return this.OrderFilter;
        }

        /// <summary>
        /// Create a new InputWanakaOrderModule
        /// </summary>
        public InputWanakaOrderModule() 
            : base(UIListModuleOptions.ItemSaveMode, UIModuleBaseOptions.ValidationScopeStable)
        {
            // The lookup Initialize handlers registered here run each time the matching field
            // lookup opens, so they always read the current order at that moment.
            this.InitLookupEvents();
            this.Manager.SaveExecuted += Manager_SaveExecuted;
            // Subscribes to a static view instance, so every new order created through that view
            // gets the defaults from WanakaOrderViewInstance_SetDefaultValues.
            WanakaOrderView.WanakaOrderViewInstance.SetDefaultValues += WanakaOrderViewInstance_SetDefaultValues;

            // Recharge la liste des offres lorsque celles-ci sont ajoutées/modifiées/supprimées
            InstanceFor(ListDataChangedNotifierDescriptions.WanakaOfferNotifierChangedDescription).Notified += new EventHandler<WanakaOfferDataChangedNotifierEventArgs>(InputWanakaOrderModule_Notified);
        }

        /// <summary>
        /// Notification Offer data changed
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Data changed notifier event args</param>
        void InputWanakaOrderModule_Notified(object sender, WanakaOfferDataChangedNotifierEventArgs e)
        {
            // Cached offer queries are dropped first so the GetEntities call that follows goes
            // back to the service instead of returning the offers held before the change. It uses
            // the same filter as LoadLookupSystem.
            InstanceFor(LookupOfferDataProvider.Description).InvalidateAllQueries();
            CheckBusinessResult(InstanceFor(LookupOfferDataProvider.Description).GetEntities(new WanakaOfferLookupFilter() { LoadingDomainOffers = true }));
        }

        /// <summary>
        /// Override OnInitialized
        /// </summary>
        public override void OnInitialized()
        {
            // The base initialization runs before the filter module is created, so
            // BusinessFilterModule is unset until the assignment below.
            base.OnInitialized();

            //** Initialisation du business filter
            var filterModule = new InputWanakaOrderBusinessFilterModule(this.InstanceOf<Settings.ISettingsService>());
            // The filter is loaded here once; LoadData loads it again on its first call only, as
            // tracked by _isFilterLoaded.
            filterModule.LoadFilter();

            this.BusinessFilterModule = filterModule;
            // HostModule links the filter module back to this screen after it has been assigned.
            this.BusinessFilterModule.HostModule = this;
        }

        /// <summary>
        /// Sets WanakaOrderView default values
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event args</param>
        void WanakaOrderViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<WanakaOrder, WanakaOrderView> e)
        {
            // Each new order gets a fresh key, the default harvest year and an empty plot list.
            // The empty list lets later loops over OrderPlots run without a null check.
            e.NewEntity.Id = Guid.NewGuid();
            e.NewEntity.HarvestYearId = this.DefaultFilter.HarvestYearId;
            e.NewEntity.OrderPlots = new List<WanakaOrderPlot>();
            // The farm is prefilled only when the default filter holds exactly one farm; with zero
            // or several farms it is left for the user to choose.
            if (this.DefaultFilter.FarmIds.Count == 1)
            {
                e.NewEntity.FarmId = this.DefaultFilter.FarmIds.First();
            }
        }

        /// <summary>
        /// Call WS to save/add/delete the Wanaka order(s)
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event args</param>
        void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            // Définit s'il s'agit d'une suppresion
            if (this.DeletedEntities != null && this.DeletedEntities.Any())
            {
                // Deletions take precedence. When any entity is pending deletion, only
                // DeleteOrders runs, with their ids, and the return skips adding or updating the
                // current item in the same save.
                var serviceResult = new BusinessResult();

                serviceResult.Merge(ServiceProviderHelper<IInputWanakaOrderService>.Instance.DeleteOrders(this.DeletedEntities.Select(x => x.Id).ToList()));

                // e.Success carries the outcome of CheckBusinessResult back to the manager that
                // raised the save.
                e.Success = this.CheckBusinessResult(serviceResult);
                return;
            }

            var result = new BusinessResult();

            // Définit s'il s'agit d'un ajout
            if (this.CurrentItems != null && this.CurrentItems.CurrentItem != null && this.CurrentItems.CurrentItem.IsAdded)
            {
                // IsAdded is tested before IsModified, so a new order that was also edited is sent
                // once through AddOrder. The call passes UpdatingEntity, the edited form of the
                // current item.
                result.Merge(ServiceProviderHelper<IInputWanakaOrderService>.Instance.AddOrder(this.CurrentItems.CurrentItem.UpdatingEntity));
            }
            // Définit s'il s'agit d'une modification
            else if (this.CurrentItems != null && this.CurrentItems.CurrentItem != null && this.CurrentItems.CurrentItem.IsModified)
            {
                result.Merge(ServiceProviderHelper<IInputWanakaOrderService>.Instance.UpdateOrder(this.CurrentItems.CurrentItem.UpdatingEntity));
            }

            // When there is no current item, or it is neither added nor modified, no service call
            // is made and an empty BusinessResult is checked.
            e.Success = this.CheckBusinessResult(result);
        }

        /// <summary>
        /// Action to execute on module load
        /// </summary>
        /// <returns>Result is true if data is loaded successfully, false in another case</returns>
        public bool LoadData()
        {
            // The wait status is shown before the reference lookups and the order load, which both
            // call the service.
            Wait.ShowWaitStatus();

            // Reference lookups are loaded before the orders so that order fields bound to those
            // lookups can resolve when the list fills.
            LoadLookupSystem();

            // The plot lookup cache is cleared so that only plots of the freshly loaded orders are
            // requested again in LoadLookupData.
            InstanceFor(LookupPlotDataProvider.Description).Clear();

            //** Initialize the filter
            if(!_isFilterLoaded)
            {
                // LoadFilter runs only on the first call; later calls keep whatever the user has
                // changed in the filter.
                this.BusinessFilterModule.LoadFilter();
                _isFilterLoaded = true;
            }

            //** Load orders
            OrderFilter.LoadingLevel = (OrderFilter.PlotIds.IsNotNullOrEmpty() ? LoadingLevel.LoadRelations : LoadingLevel.LoadDescriptions);
            // The loading level set just above asks for relations only when the filter names plot
            // ids, and descriptions otherwise.
            var loadResult = ServiceProviderHelper<IInputWanakaOrderService>.Instance.LoadOrders(OrderFilter);
            if (CheckBusinessResult(loadResult))
            {
                // The list is replaced only when the load succeeds. On failure the previous orders
                // stay on screen and their lookups are not refreshed.
                CurrentEntities.LoadFrom(loadResult.Value);

                LoadLookupData(this.CurrentEntities);
            }

            // The method returns true whether or not the orders loaded; a failure shows only
            // through CheckBusinessResult.
            return true;
        }

        /// <summary>
        /// Adds lookup System
        /// </summary>
        void LoadLookupSystem()
        {
            // Each lookup is loaded on its own and the result of CheckBusinessResult is ignored,
            // so a failing lookup does not stop the ones after it.
            CheckBusinessResult(InstanceFor(LookupOrganicIntakeFreqDataProvider.Description).GetEntities(new WanakaOrganicIntakeFreqFilter()));

            CheckBusinessResult(InstanceFor(LookupOrganicFertilizerDataProvider.Description).GetEntities(new WanakaOrganicFertilizerFilter()));

            CheckBusinessResult(InstanceFor(LookupDeviceBrandDataProvider.Description).GetEntities(new LookupDeviceBrandFilter()));

            CheckBusinessResult(InstanceFor(LookupFileFormatDataProvider.Description).GetEntities(new LookupFileFormatFilter()));

            CheckBusinessResult(InstanceFor(LookupStageGrowthDataProvider.Description).GetEntities(new WanakaStageGrowthFilter()));
            
            // LoadingDomainOffers is set here and in the offer-change handler, so both calls use
            // the same offer filter.
            CheckBusinessResult(InstanceFor(LookupOfferDataProvider.Description).GetEntities(new WanakaOfferLookupFilter() { LoadingDomainOffers = true }));

            CheckBusinessResult(InstanceFor(LookupDeviceDataProvider.Description).GetEntities(new LookupDeviceFilter()));
        }

        /// <summary>
        /// Adds Lookup data
        /// </summary>
        /// <param name="orders">Collection of Wanaka Order</param>
        void LoadLookupData(EntityCollection<WanakaOrder> orders)
        {
            //** Init
            HashSet<Guid> farmIds = new HashSet<Guid>();
            // Hash sets remove duplicate ids. For example, three orders on one farm yield a single
            // farm id to load.
            HashSet<Guid> plotIds = new HashSet<Guid>();

            //** Retrieves all farms and plots ids from orders
            foreach (WanakaOrder order in orders)
            {
                // Orders with an empty farm id contribute no farm, and plot rows with an empty
                // plot id are skipped the same way below.
                if (!order.FarmId.IsNullOrEmpty() && !farmIds.Contains(order.FarmId))
                {
                    farmIds.Add(order.FarmId);
                }
                foreach (WanakaOrderPlot orderPlot in order.OrderPlots)
                {
                    if (!orderPlot.PlotId.IsNullOrEmpty() && !plotIds.Contains(orderPlot.PlotId))
                    {
                        plotIds.Add(orderPlot.PlotId);
                    }
                }
            }

            //** Add lookups            
            LoadingListManager loadingLookups = new LoadingListManager(this);

            //** addin farm lookup
            if (farmIds.Any())
            { 
                // Farm and plot requests are only queued on the LoadingListManager. LoadEntities
                // at the end sends them together, and both request relations.
                loadingLookups.GetEntities(new LookupFarmFilter { IdsToLoad = farmIds, LoadingLevel = LoadingLevel.LoadRelations });
            }

            //** Adding plot lookup     
            if (plotIds.Any())
            {
                PVPlotKinds plotKinds = PVPlotKinds.Plot;
                // Secondary crops are added to the plot kinds only when the setting equals 1, so
                // plots of that kind referenced by orders also resolve.
                if (PlotSettings.IsSecondaryCropsManaged == 1)
                {
                    plotKinds |= PVPlotKinds.SecondaryCrop;
                }
                loadingLookups.GetEntities(new LookupPlotFilter { IdsToLoad = plotIds, LoadingLevel = LoadingLevel.LoadRelations, PVPlotKinds = plotKinds });
            }

            // One check covers the combined load. If neither set had ids, nothing was queued.
            CheckBusinessResult(loadingLookups.LoadEntities());
        }

        /// <summary>
        /// Initialize lookup events
        /// </summary>
        private void InitLookupEvents()
        {
            // All four registrations use the overloaded InputWanakaOrderModule_Initialize. The
            // overload is picked by the filter type argument: LookupFarmFilter, LookupPlotFilter,
            // LookupDeviceFilter or WanakaOrganicFertilizerFilter.
            this.LookupEvents<LookupFarmModule, LookupFarm, LookupFarmView, Guid, LookupFarmFilter, LookupFarmFilterView>(WanakaOrderView.FarmIdProperty).Initialize += InputWanakaOrderModule_Initialize;

            this.LookupEvents<LookupPlotModule, LookupPlot, LookupPlotView, Guid, LookupPlotFilter, LookupPlotFilterView<LookupPlotFilter>>(WanakaOrderPlotView.PlotIdProperty).Initialize += InputWanakaOrderModule_Initialize;

            this.LookupEvents<LookupDeviceModule, LookupDevice, EntityViewBase<LookupDevice>, int, LookupDeviceFilter, EntityViewBase<LookupDeviceFilter>>(WanakaOrderView.DeviceIdProperty).Initialize += InputWanakaOrderModule_Initialize;

            this.LookupEvents<LookupOrganicFertilizerModule, WanakaOrganicFertilizer, EntityViewBase<WanakaOrganicFertilizer>, int, WanakaOrganicFertilizerFilter, EntityViewBase<WanakaOrganicFertilizerFilter>>(WanakaOrderPlotView.MainOrganicFertilizerIdProperty).Initialize += InputWanakaOrderModule_Initialize;
        }    
        
        /// <summary>
        /// Lookup Wanaka Organic Fertilizer Initialize Event handler
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event args</param>
        void InputWanakaOrderModule_Initialize(object sender, InitializeLookupModuleEventArgs<WanakaOrganicFertilizerFilter> e)
        {
            // The fertilizer lookup is limited to the national offer of the current order's offer;
            // with no current order the parameters are left as they are.
            if (this.CurrentItems.CurrentItem != null)
            {
                e.Params.WanakaOfferId = this.CurrentItems.CurrentItem.CurrentOffer.NationalOfferId.Value;
            }
        }

        /// <summary>
        /// Lookup Device Initialize Event handler
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event args</param>
        void InputWanakaOrderModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupDeviceFilter> e)
        {
            if (this.CurrentItems.CurrentItem != null)
            {
                // The device lookup is limited to the brand chosen on the current order, so the
                // list follows the brand selected first.
                e.Params.DeviceBrandId = this.CurrentItems.CurrentItem.DeviceBrandId;
            }
        }

        /// <summary>
        /// Lookup Farm Initialize Event handler
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event args</param>
        void InputWanakaOrderModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupFarmFilter> e)
        {
            // Farm candidates come from the default filter's farms. Without any, an empty id set
            // is passed rather than leaving IdsToLoad unset.
            if (this.DefaultFilter != null && this.DefaultFilter.FarmIds != null && this.DefaultFilter.FarmIds.Any())
            {
                e.Params.IdsToLoad = new HashSet<Guid>(this.DefaultFilter.FarmIds);
            }
            else
            {
                e.Params.IdsToLoad = new HashSet<Guid>();
            }            
            // The farm lookup asks only for descriptions, whatever ids were set above.
            e.Params.LoadingLevel = LoadingLevel.LoadDescriptions;
        }

        /// <summary>
        /// Lookup Plot Initialize Event handler
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event args</param>
        void InputWanakaOrderModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupPlotFilter> e)
        {
            // The farms and harvest year from DefaultFilter are only a starting point; the current
            // order can narrow the farms further down.
            e.Params.FarmIds = this.DefaultFilter.FarmIds;
            e.Params.HarvestYearIds = new List<Guid>() {this.DefaultFilter.HarvestYearId};

            e.Params.PVPlotKinds = PVPlotKinds.Plot;
            // Secondary crops are included only when the plot setting enables them, matching the
            // kinds used by LoadLookupData.
            if (PlotSettings.IsSecondaryCropsManaged == IntValue.t)
            {
                e.Params.PVPlotKinds |= PVPlotKinds.SecondaryCrop;
            }

            e.Params.KeepPVPlotKindIds = true;

            e.Params.OnlyWithGeometry = true;

            // When the lookup is opened with filter criteria, all references are loaded and the
            // criteria text becomes the filter value. When it is triggered by reference
            // resolution, descriptions are enough. Otherwise the loading level is left unchanged.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.LoadAllReferences;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if(e.CurrentTrigger == InitializeTrigger.Reference)
            {
                e.Params.LoadingLevel = LoadingLevel.LoadDescriptions;
            }

            if (this.CurrentItems.CurrentItem != null)
            {
                // Init the farm
                if (!CurrentItems.CurrentItem.FarmId.IsNullOrEmpty())
                {
                    // The current order's farm replaces the default farm list, so only that farm's
                    // plots are offered.
                    e.Params.FarmIds = new List<Guid>() { CurrentItems.CurrentItem.FarmId };
                }

                // Init the plots
                if (this.CurrentItems.CurrentItem.OrderPlots.Any())
                {
                    // AffectedIds covers the plots on every order in the list, the current order
                    // included. This differs from the selector, which excludes the current order's
                    // own plots.
                    e.Params.AffectedIds = GetAffectedPlotIds(this.CurrentItems);

                    // CurrentPlotId is passed only when a plot row is selected on the current
                    // order.
                    if(this.CurrentItems.CurrentItem.OrderPlots.CurrentItem != null)
                        e.Params.CurrentPlotId = this.CurrentItems.CurrentItem.OrderPlots.CurrentItem.PlotId;
                }

                // Init with the selected offer
                if (!this.CurrentItems.CurrentItem.OfferId.IsNullOrEmpty())
                {
                    // The offer is resolved from the offer lookup cache filled in
                    // LoadLookupSystem, and its botanical species ids are handed to the plot
                    // filter.
                    var currentOffer = this.InstanceFor(LookupOfferDataProvider.Description).KeyToEntity(CurrentItems.CurrentItem.OfferId);
                
                    // Init the Botanical species
                    e.Params.BotanicalSpeciesIds = currentOffer.BotanicalSpeciesIds;
                }
            }
            // These column settings are the same as in InitializeLookupPlot_Selector, so both plot
            // lookups show the same columns.
            e.Params.DisplayPlotKindColumn = true;
            e.Params.DisplayIsletNameColumn = false;
            e.Params.DisplayIsletCodeColumn = true;
            e.Params.DisplayIsletCodeRoColumn = false;
            e.Params.DisplayCropNameColumn = true;
            e.Params.DisplaySoilKindColumn = false;
            e.Params.DisplayVarietyNameColumn = false;
        }

        /// <summary>
        /// Gets the plot ids affected by orders
        /// </summary>
        /// <param name="wanakaOrders">List of Wanaka orders </param>
        /// <returns>List of plot Ids</returns>
        private static List<Guid> GetAffectedPlotIds(ListView<WanakaOrderView> wanakaOrders)
        {    
            //** Init
            List<Guid> plotIds = new List<Guid>();

            // Looping in the current istance of Orders
            foreach (WanakaOrderView wanakaOrder in wanakaOrders)
            {
                // Copy plot ids from the wanaka order        
                foreach (WanakaOrderPlotView op in wanakaOrder.OrderPlots)
                {
                    // Empty ids are skipped, but duplicates are kept because the result is a list.
                    // A plot used on two orders appears twice.
                    if (!op.PlotId.IsNullOrEmpty())
                    {
                        plotIds.Add(op.PlotId);
                    }
                }
            }
            
            //** Returns the plot ids
            return plotIds;
        }

        /// <summary>
        /// Description of the Show command which shows the lookup of plots
        /// </summary>
        public static readonly ViewCommandProperty<InputWanakaOrderModule> ShowOrderPlotsLookupCommandProperty = new ViewCommandProperty<InputWanakaOrderModule>("ShowOrderPlotsLookupCommand", ShowOrderPlotsLookupCommandProperty_Execute);

        /// <summary>
        /// Show the lookup of plots
        /// </summary>
        public ViewCommand ShowOrderPlotsLookupCommand
        {
            // The command is read through the property system from the static
            // ShowOrderPlotsLookupCommandProperty description.
            get { return this.GetValue<ViewCommand>(ShowOrderPlotsLookupCommandProperty); }
        }

        /// <summary>
        /// Method which executes the show the lookup of plots command
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The event args</param>
        private static void ShowOrderPlotsLookupCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputWanakaOrderModule> e)
        {
            // The command does nothing unless an order is current and its plot rows exist.
            if (e.EntityView.CurrentItems != null && e.EntityView.CurrentItems.CurrentItem != null && e.EntityView.CurrentItems.CurrentItem.OrderPlots != null)
            {
                // This snapshot of the order's plot ids is used twice: as the lookup's initial
                // selection, and as the baseline for working out additions and removals.
                var previousPlotIds = e.EntityView.CurrentItems.CurrentItem.OrderPlots.Where(op => !op.PlotId.IsNullOrEmpty()).Select(op => op.PlotId).ToList();

                // Instancie le lookup entity selector
                var lookupHelper = e.EntityView.InitializeLookupHelper("PlotModalLookupKind", previousPlotIds);
                // The selector handler is attached only for this helper and is detached right
                // after Show. The selection is then read as soon as Show returns.
                LookupPlotModule.LookupEvents[lookupHelper].Initialize += e.EntityView.InitializeLookupPlot_Selector;

                lookupHelper.Show();

                LookupPlotModule.LookupEvents[lookupHelper].Initialize -= e.EntityView.InitializeLookupPlot_Selector;

                // SequenceEqual is sensitive to order, so the same plots returned in another order
                // still enter this block, but then nothing is added or removed. For example,
                // previous [A,B] and selected [B,C] add a row for C and remove the row for A.
                if (lookupHelper.SelectedKeys != null && !previousPlotIds.SequenceEqual(lookupHelper.SelectedKeys.Cast<Guid>()))
                {
                    foreach (var selectedPlot in lookupHelper.SelectedKeys.Cast<Guid>().Except(previousPlotIds))
                    {
                        // The next line relies on Add making the new row the current one, so that
                        // each selected id lands on its own row.
                        e.EntityView.CurrentItems.CurrentItem.OrderPlots.Add();
                        e.EntityView.CurrentItems.CurrentItem.OrderPlots.CurrentItem.PlotId = selectedPlot;
                    }

                    // Only the row that is current after the loop is validated and committed here.
                    if (e.EntityView.CurrentItems.CurrentItem.OrderPlots.CurrentItem.Validate(CultureInfo.CurrentCulture))
                    {
                        e.EntityView.CurrentItems.CurrentItem.OrderPlots.CurrentItem.EndEdit();
                    }

                    // ToList fixes the rows to remove before any Remove call, so the collection is
                    // not changed while it is being enumerated.
                    foreach (var orderPlot in e.EntityView.CurrentItems.CurrentItem.OrderPlots.Where(op => previousPlotIds.Except(lookupHelper.SelectedKeys.Cast<Guid>()).Contains(op.PlotId)).ToList())
                    {
                        e.EntityView.CurrentItems.CurrentItem.OrderPlots.Remove(orderPlot);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a LookupHelper bound to this module for the given kind, in multi-selection mode,
        /// with the given ids preselected; the caller shows it and reads SelectedKeys afterwards.
        /// </summary>
        private LookupHelper InitializeLookupHelper(string lookupKindId, List<Guid> selectedIds)
        {
            //** Initialize an instance of LookupHelper
            LookupHelper lookupHelper = LookupHelper.CreateHelper(this);

            //** Paramétrage de l'affichage du lookup
            lookupHelper.KindId = lookupKindId;
            lookupHelper.IsMultiSelection = true;
            lookupHelper.SelectedKeys = selectedIds;

            return lookupHelper;
        }

        /// <summary>
        /// Initialize the lookup plot
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event args</param>
        private void InitializeLookupPlot_Selector(object sender, InitializeLookupModuleEventArgs<LookupPlotFilter> e)
        {            
            //** Initialize information about the selection of plot
            e.Params.DataKinds = DataKinds.Plot;

            //** Default Loading level
             e.Params.LoadingLevel = LoadingLevel.LoadAllReferences;

            //** Does the filter will be shown
            e.Params.IsFilterShown = true;

            // Initialize the kind of pv plots
            e.Params.PVPlotKinds = PVPlotKinds.Plot | PVPlotKinds.SecondaryCrop;
            // Both plot kinds are always requested here, unlike the field lookup handler, which
            // adds secondary crops only when PlotSettings enables them.
            e.Params.KeepPVPlotKindIds = true;

            // Setting to only find plot with geometry
            e.Params.OnlyWithGeometry = true;

            // Null crop and variety lists are replaced with empty ones so the filter always
            // carries initialized lists.
            if(e.Params.CropIds == null)
                e.Params.CropIds = new List<Guid>();

            if(e.Params.VarietyIds == null)
                e.Params.VarietyIds = new List<Guid>();

            //** Initialize the different filters if there is a current item
            if (this.CurrentItems.CurrentItem != null)
            {
                // The plots are limited to the current order's farm and harvest year.
                e.Params.FarmIds = new List<Guid>() {this.CurrentItems.CurrentItem.FarmId};
                e.Params.HarvestYearIds = new List<Guid>() {this.CurrentItems.CurrentItem.HarvestYearId};

                // Get the plots already selected on this order
                e.Params.SelectedKeys = new HashSet<Guid>();
                foreach (var orderPlot in this.CurrentItems.CurrentItem.OrderPlots)
                {
                    // These keys are then excluded from AffectedIds, so AffectedIds holds plots
                    // used only by other orders. For example, a current order with A,B and another
                    // order with B,C gives affected [C].
                    e.Params.SelectedKeys.Add(orderPlot.PlotId);
                }

                // Get the plots affected by the other orders
                e.Params.AffectedIds = this.CurrentItems.SelectMany(x => x.OrderPlots.Select(a => a.PlotId)).Except(e.Params.SelectedKeys).ToList();

                // Get the current offer
                if (!this.CurrentItems.CurrentItem.OfferId.IsNullOrEmpty())
                {
                    // The current offer is resolved from the offer lookup cache, and its botanical
                    // species ids are passed on to the plot filter, as in the field lookup
                    // handler.
                    WanakaOffer currentOffer = this.InstanceFor(LookupOfferDataProvider.Description).KeyToEntity(this.CurrentItems.CurrentItem.OfferId);

                    // Initialize the botanical species
                    e.Params.BotanicalSpeciesIds = currentOffer.BotanicalSpeciesIds;
                }
            }
            // Column visibility matches the field plot lookup: plot kind, islet code and crop name
            // are shown.
            e.Params.DisplayPlotKindColumn = true;
            e.Params.DisplayIsletNameColumn = false;
            e.Params.DisplayIsletCodeColumn = true;
            e.Params.DisplayIsletCodeRoColumn = false;
            e.Params.DisplayCropNameColumn = true;
            e.Params.DisplaySoilKindColumn = false;
            e.Params.DisplayVarietyNameColumn = false;
        }
 
    }
}
