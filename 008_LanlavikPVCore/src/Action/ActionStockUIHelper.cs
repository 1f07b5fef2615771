namespace Lanlavik.PV.Core.Action
{
    using Lanlavik;
    using Lanlavik.ComponentModel;
    using Lanlavik.Data;
    using Lanlavik.PV.Common.Parcels.Plot;
    using Lanlavik.PV.Common.Supply;
    using Lanlavik.PV.Common.Third.Farm;
    using Lanlavik.PV.Core.Action.InputAction;
    using Lanlavik.PV.Core.Economic.Supply;
    using Lanlavik.PV.Core.List.Unit;
    using Lanlavik.PV.Core.Parcels.Plot;
    using Lanlavik.PV.Core.Supply;
    using Lanlavik.PV.Core.Third.Farm;
    using Lanlavik.PV.Engine.Economic.Stock;
    using Lanlavik.ServiceModel;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// helper for displaying stock in action view
    /// </summary>
    public class ActionStockUIHelper
    {
        #region constants
        /// <summary>
        /// status of an ended action
        /// </summary>
        private const int EndedActionStatusId = 1;
        #endregion
        #region cache
        /// <summary>
        /// action cache
        /// </summary>
        private Common.Action.ActionCollection _actionCache;
        /// <summary>
        /// stock cache
        /// </summary>
        private List<ActionStock> _stockCache;
        #endregion
        #region private properties
        /// <summary>
        /// current object context
        /// </summary>
        private ObjectContext Context { get; set; }
        #endregion
        #region properties
        /// <summary>
        /// view of input action
        /// </summary>
        public ActionView ActionView { get; set; }
        /// <summary>
        /// farm of the input action
        /// </summary>
        public IEnumerable<Guid> FarmIds { get; set; }
        /// <summary>
        /// supply of the input action
        /// </summary>
        public Guid SupplyId { get; set; }
        /// <summary>
        /// business result
        /// </summary>
        public BusinessResult BusinessResult { get; set; }
        #endregion
        #region constructor
        /// <summary>
        /// constructor of <see cref="ActionStockUIHelper"/> class.
        /// </summary>
        /// <param name="objectContext">object context</param>
        public ActionStockUIHelper(ObjectContext objectContext)
        {
            // Each subscription below clears the cached stock and action, so a change to entries,
            // maintenance, price kind, transfer invoices or action stock forces the next label to
            // query again.
            this.Context = objectContext;
            this.Context.InstanceFor<UINotifier<InvalidateSupplyEntryStockEventArgs>>(StockDataChangedNotifierDescriptions.SupplyEntryDataNotifierChangedDescription).Notified += new EventHandler<InvalidateSupplyEntryStockEventArgs>(this.StockChange_Notified);
            this.Context.InstanceFor<UINotifier<InvalidateMaintenanceStockEventArgs>>(StockDataChangedNotifierDescriptions.MaintenanceDescription).Notified += new EventHandler<InvalidateMaintenanceStockEventArgs>(this.StockChange_Notified);
            this.Context.InstanceFor<UINotifier<ChangeSupplyPriceKindEventArgs>>(StockDataChangedNotifierDescriptions.SupplyPriceKindDescription).Notified += new EventHandler<ChangeSupplyPriceKindEventArgs>(this.StockChange_Notified);
            this.Context.InstanceFor<UINotifier<InvalidateTransferInvoiceEventArgs>>(StockDataChangedNotifierDescriptions.TransferInvoiceDescription).Notified += new EventHandler<InvalidateTransferInvoiceEventArgs>(this.StockChange_Notified);
            // Handlers are never unsubscribed, so the notifiers keep this helper alive for as long
            // as the context holds them.
            this.Context.InstanceFor<UINotifier<InvalidateActionStockEventArgs>>(StockDataChangedNotifierDescriptions.ActionDataNotifierChangedDescription).Notified += new EventHandler<InvalidateActionStockEventArgs>(this.StockChange_Notified);
        }
        #endregion

        #region internal class

        /// <summary>
        /// class represents stock
        /// </summary>
        internal class ActionStock
        {
            #region properties
            /// <summary>
            /// date of the stock
            /// </summary>
            public DateTime Date { get; set; }
            /// <summary>
            /// given farm
            /// </summary>
            public Guid FarmId { get; set; }
            /// <summary>
            /// given supply
            /// </summary>
            public Guid SupplyId { get; set; }
            /// <summary>
            /// value of the stock
            /// </summary>
            public decimal Value { get; set; }
            #endregion
            #region constructors
            /// <summary>
            /// method overrides Equals
            /// </summary>
            /// <param name="obj">the current object</param>
            /// <returns>returns true if the current object equals the given object; otherwise false</returns>
            public override bool Equals(object obj)
            {
                // Equality covers date, farm and supply only, never the cached Value, so a lookup
                // key built without a value matches a stored entry; a non-ActionStock argument
                // throws on this cast.
                ActionStock objStock = (ActionStock)obj;
                return DateTime.Equals(this.Date, objStock.Date)
                    && GuidHelper.IsEqual(this.FarmId, objStock.FarmId)
                    && GuidHelper.IsEqual(this.SupplyId, objStock.SupplyId);
            }
            /// <summary>
            /// method overrides GetHashCode
            /// </summary>
            /// <returns>returns hash code of the current object</returns>
            public override int GetHashCode()
            {
                // The hash uses the same three fields as Equals, keeping equal keys in the same
                // bucket.
                return (Date, FarmId, SupplyId).GetHashCode();
            }
            /// <summary>
            /// initialize a new instance of <see cref="ActionStock"/>
            /// </summary>
            /// <param name="date">date of the stock</param>
            /// <param name="farmId">given farm</param>
            /// <param name="supplyId">given supply</param>
            public ActionStock(DateTime date, Guid farmId, Guid supplyId)
            {
                this.Date = date;
                this.FarmId = farmId;
                this.SupplyId = supplyId;
            }
            /// <summary>
            /// initialize a new instance of <see cref="ActionStock"/>
            /// </summary>
            public ActionStock()
            {
            }
            #endregion
        }

        #endregion

        #region public methods
        /// <summary>
        /// method to get stock label
        /// </summary>
        /// <returns>input action supply stock</returns>
        public string GetStockLabel()
        {
            StringBuilder stockToolTip = new StringBuilder();
            // apply action stock
            if (this.FarmIds != null && this.FarmIds.Any())
            {
                // get service providers
                LookupSupplyDataProvider supplyDataProvider = this.Context.InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description);
                // get supply information
                LookupSupply supply = supplyDataProvider.GetEntity(this.SupplyId);
                if (supply != null)
                {
                    LookupUnitDataProvider unitDataProvider = this.Context.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription);
                    // get the unit information
                    Common.List.Unit.LookupUnit unit = unitDataProvider.GetEntity(supply.UnitId);
                    // When the view's starting date differs from the stored action's, the stock at
                    // the new date is not computed and a save prompt is shown instead.
                    if (!this.IsStockDisplayable())
                    {
                        stockToolTip.Append(ApplicationResources.Instance.GetString("Core.Action.InputActionForm.ActionSupplyStockSaveToolTip"));
                        return stockToolTip.ToString();
                    }
                    var stock = this.GetStock();
                    // An empty FarmIds never reaches here, so a zero count only follows from an
                    // empty result; nothing is appended then.
                    if (stock?.Count > 0)
                    {
                        if (stock.Any(item => item.Value.HasValue))
                        {
                            // display stock
                            if (this.FarmIds.Count() == 1)
                            {
                                stockToolTip.Append(
                                    ApplicationResources.Instance.GetString(
                                        "Core.Action.InputActionForm.ActionSupplyStockOneFarmToolTip",
                                        stock.First().Value,
                                        unit.Symbol));
                            }
                            else
                            {
                                stockToolTip.Append(ApplicationResources.Instance.GetString("Core.Action.InputActionForm.ActionSupplyStockFarmsToolTip"));
                                foreach (var item in stock)
                                {
                                    // Each farm is looked up by its key for its name; a farm id
                                    // missing from the lookup gives a null farm here.
                                    LookupFarm farm = this.Context.InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntity(item.Key);
                                    stockToolTip.Append(ApplicationResources.Instance.GetString("Core.Action.InputActionForm.ActionSupplyStockFarmsDetail", item.Value, unit.Symbol, farm?.Name));
                                }
                            }
                        }
                    }
                }
            }

            return stockToolTip.ToString();
        }
        #endregion

        #region Event notifier handler methods
        /// <summary>
        /// method to clear the cache when stock changes
        /// </summary>
        /// <param name="sender">provider that notifies the stock change</param>
        /// <param name="e">event args of the notification</param>
        private void StockChange_Notified(object sender, EventArgs e)
        {
            this.ClearCache();
        }
        #endregion  Event notifier handler methods

        #region internal methods
        /// <summary>
        /// method to initialize FarmIds from ActionView
        /// </summary>
        public void InitializeFarmIds()
        {
            // FarmIds stays unchanged when the view has no plots, so a previous value survives.
            if (this.ActionView?.ActionPlots?.Count > 0)
            {
                // Several plots of the same farm collapse to one id; a plot that cannot be found
                // yields Guid.Empty, which is kept as a farm.
                this.FarmIds = this.ActionView.ActionPlots.Select(item => this.GetPlotFarmId(item.PlotId)).Distinct().ToList();
            }
        }

        /// <summary>
        /// method to retrieve farm id of given plot
        /// </summary>
        /// <param name="plotId">given plot</param>
        /// <returns>farm id of given plot</returns>
        private Guid GetPlotFarmId(Guid plotId)
        {
            Guid plotFarmId = Guid.Empty;
            LookupPlotDataProvider lookupPlotDataProvider = this.Context.InstanceFor<LookupPlotDataProvider>(LookupPlotDataProvider.Description);
            LookupPlot plot = lookupPlotDataProvider.GetEntity(plotId);
            if (plot != null)
            {
                plotFarmId = plot.FarmId;
            }

            return plotFarmId;
        }

        /// <summary>
        /// method to get the global quantity of the supply of the given farm (for terminated actions)
        /// </summary>
        /// <param name="farmId">given farm</param>
        /// <returns>the global quantity of the supply of the input action</returns>
        public decimal GetActionSupplyQuantity(Guid farmId)
        {
            Common.Action.Action currentActionInfo = this.GetAction();
            // Only an ended action has already consumed stock, so any other status contributes
            // zero.
            if (currentActionInfo?.ActionDescription?.ActionStatusId == EndedActionStatusId)
            {
                if (currentActionInfo.ActionSupplies?.Any(item => this.SupplyId.Equals(item.ProdFactId)) == true)
                {
                    // Maps support to plot so each supply line can be assigned to its plot's farm;
                    // a duplicate support id throws here.
                    Dictionary<Guid, Guid> supportPlotIds = currentActionInfo.ActionPlots.ToDictionary(item => item.SupportId, item => item.PlotId);
                    // Example: lines of 5 and 3 on plots of farm A and 2 on farm B give 8 for A.
                    return currentActionInfo.ActionSupplies.First(item => this.SupplyId.Equals(item.ProdFactId)).ActionSupportProdFacts
                        .Where(item => this.GetPlotFarmId(supportPlotIds[item.SupportId]).Equals(farmId)).Sum(item => item.Quantity);
                }
            }

            return 0;
        }

        /// <summary>
        /// method to get the global quantity of the supply of the given farm in the input action view
        /// </summary>
        /// <param name="farmId">given farm</param>
        /// <returns>the global quantity of the supply of the input action</returns>
        public decimal GetActionSupplyViewQuantity(Guid farmId)
        {
            // The view counts only when it is ended too; First throws if the view has no line for
            // SupplyId.
            if (this.ActionView?.ActionDescription?.ActionStatusId == EndedActionStatusId)
            {
                return this.ActionView.ActionSupplies.First(item => this.SupplyId.Equals(item.ProdFactId)).ActionSupportProdFacts
                    .Where(item => this.GetPlotFarmId(item.PlotId).Equals(farmId)).Sum(item => item.Quantity);
            }

            return 0;
        }

        /// <summary>
        /// method to retrieve stock of given farms
        /// </summary>
        /// <returns>stock of given farms</returns>
        private Dictionary<Guid, decimal?> GetStock()
        {
            Dictionary<Guid, decimal?> stock = new Dictionary<Guid, decimal?>();
            foreach (var farm in this.FarmIds)
            {
                decimal? stockQuantity = this.GetStock(farm);
                stock.Add(farm, stockQuantity);
            }

            return stock;
        }

        /// <summary>
        /// method to check if the stock is displayable.
        /// </summary>
        /// <returns>true if the stock is displayable, false otherwise.</returns>
        private bool IsStockDisplayable()
        {
            Common.Action.Action currentActionInfo = this.GetAction();
            // A stored action that cannot be loaded counts as displayable, so new actions always
            // show stock.
            if (currentActionInfo != null
                && !this.ActionView.ActionDescription.StartingDate.Equals(currentActionInfo.ActionDescription.StartingDate))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// method to retrieve stock of given farm
        /// </summary>
        /// <returns>stock of given farm</returns>
        private decimal? GetStock(Guid farmId)
        {
            // Starts at zero so farms without quantities on either side add nothing.
            decimal currentActionSupplyQuantity = 0, currentActionSupplyViewQuantity = 0, actionSupplyQuantity = 0, stockQuantity;
            if (this.ActionView != null)
            {
                // get the quantity if of the action supply of the input action if the stock has to be displayed as if the action has been deleted
                currentActionSupplyQuantity = this.GetActionSupplyQuantity(farmId);
                // get the quantity if of the action supply in the input action view
                currentActionSupplyViewQuantity = this.GetActionSupplyViewQuantity(farmId);
                // get the stock at the date of action
                stockQuantity = this.GetStock(farmId, this.ActionView.ActionDescription.StartingDate.Value, this.SupplyId);
                // add current supply quantity
                actionSupplyQuantity = stockQuantity - currentActionSupplyViewQuantity + currentActionSupplyQuantity;
                return actionSupplyQuantity;
            }

            // Null means no view; the label then treats the farm as having no value.
            return null;
        }

        /// <summary>
        /// returns id of the purchase farm of the given farm
        /// </summary>
        /// <param name="farmId">farm id</param>
        /// <param name="date">the date of the stock</param>
        /// <returns>id of the purchase farm or the given farm</returns>
        private Guid GetPurchaseFarmIdOrDefault(Guid farmId, DateTime date)
        {
            LookupFarm farm = this.Context.InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntity(farmId);
            // Stock is held by the purchase farm when one is set and its change took effect on or
            // before the stock date, comparing dates only; an unknown change date always applies.
            if (farm != null && !GuidHelper.IsNullOrEmpty(farm.PurchaseFarmId))
            {
                if (!farm.PurchaseFarmIdLastChange.HasValue
                    || DateHelper.IsLessThanOrEqualTo(farm.PurchaseFarmIdLastChange, date, DateComparisonType.DateOnly))
                {
                    return farm.PurchaseFarmId.Value;
                }
            }

            return farmId;
        }

        /// <summary>
        /// method to retrieve stock of given farm
        /// </summary>
        /// <param name="farmId">given farm</param>
        /// <param name="date">date of the stock</param>
        /// <param name="supplyId">given supply</param>
        /// <returns>the quantity of given supply</returns>
        private decimal GetStock(Guid farmId, DateTime date, Guid supplyId)
        {
            if (this._stockCache == null)
            {
                this._stockCache = new List<ActionStock>();
            }

            // find stock from cache
            ActionStock cachedActionStock = this._stockCache.FirstOrDefault(item => item.Equals(new ActionStock(date, farmId, supplyId)));
            if (cachedActionStock != null)
            {
                return cachedActionStock.Value;
            }

            // Once any earlier call has failed, no more queries run and zero is returned without
            // caching.
            if (this.BusinessResult.IsSuccess)
            {
                // get the datetime stock
                Guid purchaseFarmId = this.GetPurchaseFarmIdOrDefault(farmId, date);
                BusinessResult<Dictionary<Guid, decimal>> result = ServiceProviderHelper<IStockEngine>.Instance.GetStock(purchaseFarmId, date, new List<Guid>() { supplyId }, Guid.Empty, true);
                this.BusinessResult.Merge(result);
                if (this.BusinessResult.IsSuccess && result.Value != null)
                {
                    // A supply missing from the result gives the decimal default of zero, which is
                    // cached.
                    var stockValue = result.Value.FirstOrDefault(item => item.Key.Equals(supplyId)).Value;
                    this._stockCache.Add(new ActionStock { Date = date, FarmId = farmId, SupplyId = supplyId, Value = stockValue });
                    return stockValue;
                }
            }

            // Zero here is indistinguishable from a real empty stock.
            return 0;
        }

        /// <summary>
        /// method to retrieve informations of action from cache
        /// </summary>
        /// <returns>informations of action</returns>
        private Common.Action.Action GetAction()
        {
            Common.Action.Action currentActionInfo = null;
            if (this._actionCache == null)
            {
                this._actionCache = new Common.Action.ActionCollection();
            }

            // The cache is keyed by the view's action id; a missing ActionView throws.
            currentActionInfo = this._actionCache.FirstOrDefault(item => object.Equals(item.Id, this.ActionView.Id));
            // A failed load is not cached, and because BusinessResult stays failed, later calls
            // return null without retrying.
            if (currentActionInfo == null && this.BusinessResult.IsSuccess)
            {
                Common.Action.ActionCollection actionCollection = ServiceProviderHelper<IInputActionService>.Instance.LoadActions(new List<Guid> { this.ActionView.Id },
                                                                       Common.LoadingLevel.Complete,
                                                                       Common.Action.ActionInfoLevels.Main | Common.Action.ActionInfoLevels.Supplies,
                                                                       new Common.Action.ActionFilter(),
                                                                       out BusinessResult businessResult);
                this.BusinessResult.Merge(businessResult);
                if (actionCollection != null && this.BusinessResult.IsSuccess)
                {
                    currentActionInfo = actionCollection.FirstOrDefault(item => item.Id == this.ActionView.Id);
                    if (currentActionInfo != null)
                    {
                        this._actionCache.Add(currentActionInfo);
                    }
                }
            }

            return currentActionInfo;
        }
        /// <summary>
        /// method to clear  supply stock
        /// </summary>
        public void ClearCache()
        {
            // Dropping both caches makes the next call reload the action and every stock value.
            this._actionCache = null;
            this._stockCache = null;
        }
        #endregion
    }
}
