/*
 * Tells any open stock or action form which stock rows to refresh after actions, supply entries,
 * equipment maintenances or transfer invoices are added, updated, transferred or deleted. Each
 * method returns at once unless IsStockOpen is true. Otherwise it gathers the affected supply and
 * harvest ids, plus action or maintenance ids for some changes, into a fresh event-args object. It
 * then sends that object through a UINotifier that the ObjectContext resolves by a description
 * key. The Init methods are called before ids are gathered: they load child collections that are
 * still null through the input services and write them back onto the caller's objects. Callers may
 * pass the ids the changed objects referred to before the change, so stock they no longer touch is
 * refreshed as well.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.Economic.Supply.TransferInvoice;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Action.Tracker;
using Lanlavik.PV.Core.Economic.Harvest;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Economic.Supply
{
    /// <summary>
    /// Holds no state of its own; whether work is done depends only on which form proxies currently
    /// have an instance.
    /// </summary>
    public static class UpdateStockUIHelper
    {
        /// <summary>
        /// True when at least one of the four stock-price or action forms has a live instance, so
        /// no service load and no notification happens while nothing shows stock.
        /// </summary>
        public static bool IsStockOpen 
        {
            get
            {
                return UIFormProxy<InputStockPriceSupplyFormProxy>.Instance.HasInstance()
                || UIFormProxy<InputStockPriceHarvestFormProxy>.Instance.HasInstance()
                || UIFormProxy<InputActionFormProxy>.Instance.HasInstance()
                || UIFormProxy<InputActionTrackerFormProxy>.Instance.HasInstance();
            }
        }

        /// <summary>
        /// Only supply and harvest ids are filled, with no action ids. Actions whose ActionSupplies
        /// or ActionHarvests are null add nothing, because this method does not call the Init
        /// methods first.
        /// </summary>
        public static void AddedActions(List<Common.Action.Action> addedActions, ObjectContext context)
        {
            if (!IsStockOpen)
                return;

            var eventArgs = new InvalidateActionStockEventArgs();

            // Ids come from each supply's ActionSupportProdFacts, not from the supply itself. For
            // example, one action with two supplies whose support facts hold P1 and P2, and P1
            // again, yields SupplyIds {P1, P2}. Null supplies lists, null support lists and null
            // fact items are all skipped.
            eventArgs.SupplyIds.UnionWith(addedActions.Where(action => action.ActionSupplies != null).SelectMany(action => action.ActionSupplies.Where((ActionSupply supply) => supply.ActionSupportProdFacts != null).SelectMany((ActionSupply supply) => supply.ActionSupportProdFacts.Where(item => item != null).Select(item => item.ProdFactId))).Distinct());
            eventArgs.HarvestIds.UnionWith(addedActions.Where(action => action.ActionHarvests != null).SelectMany(action => action.ActionHarvests.Where((ActionHarvest supply) => supply.ActionSupportProdFacts != null).SelectMany((ActionHarvest supply) => supply.ActionSupportProdFacts.Where(item => item != null).Select(item => item.ProdFactId))).Distinct());

            // All four action methods use this same description key, so listeners for action stock
            // receive every one of their events.
            context.InstanceFor<UINotifier<InvalidateActionStockEventArgs>>(StockDataChangedNotifierDescriptions.ActionDataNotifierChangedDescription).Notify(eventArgs);
        }

        /// <summary>
        /// Unlike the added and updated paths, this takes ProdFactId straight from each
        /// ActionSupply and ActionHarvest rather than from their support facts. The deleted action
        /// ids are also sent.
        /// </summary>
        public static void DeletedActions(List<Common.Action.Action> deletedActions, ObjectContext context)
        {
            if (!IsStockOpen)
                return;
            var eventArgs = new InvalidateActionStockEventArgs();

            // Lets listeners drop the rows that belonged to the deleted actions, not just
            // recompute the stock figures.
            eventArgs.ActionIds.UnionWith(deletedActions.Select(action => action.Id));
            eventArgs.SupplyIds.UnionWith(deletedActions.Where(action => action.ActionSupplies != null).SelectMany(action => action.ActionSupplies.Select(actionSupply => actionSupply.ProdFactId)));
            eventArgs.HarvestIds.UnionWith(deletedActions.Where(action => action.ActionHarvests != null).SelectMany(action => action.ActionHarvests.Select(actionHarvest => actionHarvest.ProdFactId)));

            context.InstanceFor<UINotifier<InvalidateActionStockEventArgs>>(StockDataChangedNotifierDescriptions.ActionDataNotifierChangedDescription).Notify(eventArgs);
        }

        /// <summary>
        /// The steps run in order: action ids, then filling missing supply and harvest lists, then
        /// gathering ids from the current lists, then adding the ids from before the update.
        /// </summary>
        public static void UpdatedActions(HashSet<Guid> oldSupplyIds, HashSet<Guid> oldHarvestIds, List<Common.Action.Action> modifiedActions, ObjectContext context)
        {
            if (!IsStockOpen)
                return;

            var eventArgs = new InvalidateActionStockEventArgs();

            eventArgs.ActionIds.UnionWith(modifiedActions.Select(action => action.Id));

            // Must run before the two gathering lines. Otherwise actions loaded without their
            // supplies or harvests would contribute no ids.
            InitActionSupplies(modifiedActions);
            InitActionHarvest(modifiedActions);

            eventArgs.SupplyIds.UnionWith(modifiedActions.Where(action => action.ActionSupplies != null).SelectMany(action => action.ActionSupplies.Where((ActionSupply supply) => supply.ActionSupportProdFacts != null).SelectMany((ActionSupply supply) => supply.ActionSupportProdFacts.Where(item => item != null).Select(item => item.ProdFactId))).Distinct());
            eventArgs.HarvestIds.UnionWith(modifiedActions.Where(action => action.ActionHarvests != null).SelectMany(action => action.ActionHarvests.Where((ActionHarvest harvest) => harvest.ActionSupportProdFacts != null).SelectMany((ActionHarvest harvest) => harvest.ActionSupportProdFacts.Where(item => item != null).Select(item => item.ProdFactId))).Distinct());

            // Both old-id sets must be non-null here, since HashSet.UnionWith throws on a null
            // collection. The maintenance and transfer-invoice methods check for null instead.
            eventArgs.SupplyIds.UnionWith(oldSupplyIds);
            eventArgs.HarvestIds.UnionWith(oldHarvestIds);

            context.InstanceFor<UINotifier<InvalidateActionStockEventArgs>>(StockDataChangedNotifierDescriptions.ActionDataNotifierChangedDescription).Notify(eventArgs);
        }

        /// <summary>
        /// Works from ids only: it reloads the actions at ActionInfoLevels.All and sends their
        /// supply and harvest ids, but no action ids.
        /// </summary>
        public static void UpdatedActions(List<Guid> concernedActionIds, ObjectContext context)
        {
            if (!IsStockOpen)
                return;

            // The business result is discarded, so the ids come from whatever list LoadActions
            // returns.
            var actions = ServiceProviderHelper<Lanlavik.PV.Core.Action.IInputActionService>.Instance.LoadActions(concernedActionIds, LoadingLevel.Light, ActionInfoLevels.All, new ActionFilter { FilterInfoLevels = Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.Description }, out _);

            var eventArgs = new InvalidateActionStockEventArgs();
            eventArgs.SupplyIds.UnionWith(actions.Where(action => action.ActionSupplies != null).SelectMany(action => action.ActionSupplies.Where((ActionSupply supply) => supply.ActionSupportProdFacts != null).SelectMany((ActionSupply supply) => supply.ActionSupportProdFacts.Where(item => item != null).Select(item => item.ProdFactId))).Distinct());
            eventArgs.HarvestIds.UnionWith(actions.Where(action => action.ActionHarvests != null).SelectMany(action => action.ActionHarvests.Where((ActionHarvest harvest) => harvest.ActionSupportProdFacts != null).SelectMany((ActionHarvest harvest) => harvest.ActionSupportProdFacts.Where(item => item != null).Select(item => item.ProdFactId))).Distinct());

            context.InstanceFor<UINotifier<InvalidateActionStockEventArgs>>(StockDataChangedNotifierDescriptions.ActionDataNotifierChangedDescription).Notify(eventArgs);
        }

        /// <summary>
        /// Fills missing ItemSupplyEntries first, then sends each item's SupplyId together with the
        /// supply ids from before the update. Entries whose items are still null after the load add
        /// nothing.
        /// </summary>
        public static void UpdatedEntries(HashSet<Guid> oldSupplyIds, List<SupplyEntry> updatedSupplyEntries, ObjectContext context, SupplyEntryKindInfoLevel supplyEntryKindInfoLevel)
        {
            if (!IsStockOpen)
                return;

            var eventArgs = new InvalidateSupplyEntryStockEventArgs();
            // Only loads anything when the supply stock-price form itself is open. With only the
            // harvest or action forms open, entries whose items are null are skipped.
            InitItemSupplyEntries(updatedSupplyEntries, supplyEntryKindInfoLevel);
            eventArgs.SupplyIds.UnionWith(updatedSupplyEntries.Where(supply => supply.ItemSupplyEntries != null).SelectMany((SupplyEntry supply) => supply.ItemSupplyEntries).Select(item => item.SupplyId).Distinct());
            eventArgs.SupplyIds.UnionWith(oldSupplyIds);
            context.InstanceFor<UINotifier<InvalidateSupplyEntryStockEventArgs>>(StockDataChangedNotifierDescriptions.SupplyEntryDataNotifierChangedDescription).Notify(eventArgs);
        }

        /// <summary>
        /// Every entry must already carry a non-null ItemSupplyEntries list. There is no null
        /// filter here and no Init call, and Select on a null source throws.
        /// </summary>
        public static void AddedEntries(List<SupplyEntry> addedSupplyEntries, ObjectContext context)
        {
            if (!IsStockOpen)
                return;

            var eventArgs = new InvalidateSupplyEntryStockEventArgs();

            eventArgs.SupplyIds.UnionWith(addedSupplyEntries.SelectMany(invoice => invoice.ItemSupplyEntries.Select(entry => entry.SupplyId)));

            context.InstanceFor<UINotifier<InvalidateSupplyEntryStockEventArgs>>(StockDataChangedNotifierDescriptions.SupplyEntryDataNotifierChangedDescription).Notify(eventArgs);
        }

        /// <summary>
        /// Deleted entries are not reloaded; only the items they already carry are used, and
        /// entries with null items are skipped.
        /// </summary>
        public static void DeletedEntries(List<SupplyEntry> deletedSupplyEntries, ObjectContext context)
        {
            if (!IsStockOpen)
                return;

            var eventArgs = new InvalidateSupplyEntryStockEventArgs();
            eventArgs.SupplyIds.UnionWith(deletedSupplyEntries.Where(supply => supply.ItemSupplyEntries != null).SelectMany(supply => supply.ItemSupplyEntries).Select(item => item.SupplyId).Distinct());
            context.InstanceFor<UINotifier<InvalidateSupplyEntryStockEventArgs>>(StockDataChangedNotifierDescriptions.SupplyEntryDataNotifierChangedDescription).Notify(eventArgs);
        }

        /// <summary>
        /// Same path as UpdatedEntries but without old ids, so only the supplies the entries now
        /// refer to are invalidated.
        /// </summary>
        public static void TransferedEntries(List<SupplyEntry> transferredSupplyEntries, ObjectContext context, SupplyEntryKindInfoLevel supplyEntryKindInfoLevel)
        {
            if (!IsStockOpen)
                return;

            var eventArgs = new InvalidateSupplyEntryStockEventArgs();
            InitItemSupplyEntries(transferredSupplyEntries, supplyEntryKindInfoLevel);
            eventArgs.SupplyIds.UnionWith(transferredSupplyEntries.Where(supply => supply.ItemSupplyEntries != null).SelectMany(supply => supply.ItemSupplyEntries).Select((item) => item.SupplyId).Distinct());

            context.InstanceFor<UINotifier<InvalidateSupplyEntryStockEventArgs>>(StockDataChangedNotifierDescriptions.SupplyEntryDataNotifierChangedDescription).Notify(eventArgs);
        }

        /// <summary>
        /// Loads, in one service call, the item lists for the entries that have none, and assigns
        /// each loaded list to the entry with the same Id. Entries missing from the result keep
        /// null, and on violations nothing is changed.
        /// </summary>
        public static void InitItemSupplyEntries(List<SupplyEntry> supplyEntries, SupplyEntryKindInfoLevel supplyEntryKindInfoLevel)
        {
            if (!IsStockOpen)
                return;
            var isOpen = UIFormProxy<InputStockPriceSupplyFormProxy>.Instance.HasInstance();
            if (!isOpen)
                return;
            // This query is lazy and runs again at each use. In the foreach, each entry is tested
            // before its own assignment, so every entry that was null when the loop started is
            // visited.
            var entriesWithoutItems = supplyEntries.Where(supply => supply.ItemSupplyEntries == null);
            if (!entriesWithoutItems.Any())
                return;
            var filter = new SupplyEntryFilter();
            // The ids are copied to a list here, so the filter does not depend on the lazy query.
            filter.IdsToLoad = entriesWithoutItems.Select(item => item.Id).ToList();
            filter.SupplyEntryKindInfoLevel = supplyEntryKindInfoLevel;
            // SupplyItemSupplyEntries asks for the item lists, which are the only data copied
            // back; LoadingLevel.Light keeps the rest of the load small.
            filter.SupplyEntryInfoLevel = SupplyEntryInfoLevel.SupplyItemSupplyEntries;
            filter.LoadingLevel = LoadingLevel.Light;
            var result = ServiceProviderHelper<IInputSupplyEntryService>.Instance.Load(filter);
            if (result.HasViolations())
                return;
            if (result.Value.Any())
            {
                // Loaded entry ids must be unique, because ToDictionary throws on a duplicate key.
                var dicSupplies = result.Value.ToDictionary(item => item.Id);
                foreach (var item in entriesWithoutItems)
                {
                    if (dicSupplies.ContainsKey(item.Id))
                    {
                        item.ItemSupplyEntries = dicSupplies[item.Id].ItemSupplyEntries;
                    }
                }
            }
        }

        /// <summary>
        /// Same lazy-fill pattern for ActionSupplies. Only actions whose list is null are reloaded,
        /// at ActionInfoLevels.Supply, and lists that are already set are never replaced.
        /// </summary>
        public static void InitActionSupplies(List<Common.Action.Action> actions)
        {
            if (!IsStockOpen)
                return;

            var actionsWithoutSupplies = actions.Where(action => action.ActionSupplies == null);
            if (!actionsWithoutSupplies.Any())
                return;
          
            // For example, with three actions where only action A has null supplies, LoadActions
            // receives [A]. If A comes back, its ActionSupplies list is assigned to the caller's A
            // object.
            var result = ServiceProviderHelper<Lanlavik.PV.Core.Action.IInputActionService>.Instance.LoadActions(actionsWithoutSupplies.Select(action => action.Id).ToList(), LoadingLevel.Light, ActionInfoLevels.Supply, new ActionFilter(), out var businessResult);
            if (businessResult.HasViolations())
                return;

            if (result.Any())
            {
                var dicActions = result.ToDictionary(item => item.Id);
                foreach (var item in actionsWithoutSupplies)
                {
                    if (dicActions.ContainsKey(item.Id))
                    {
                        item.ActionSupplies = dicActions[item.Id].ActionSupplies;
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of InitActionSupplies for ActionHarvests, loaded at ActionInfoLevels.Harvest. It
        /// makes a separate service call, so an update may trigger two loads.
        /// </summary>
        public static void InitActionHarvest(List<Common.Action.Action> actions)
        {
            if (!IsStockOpen)
                return;

            var actionsWithoutHarvests = actions.Where(action => action.ActionHarvests == null);
            if (!actionsWithoutHarvests.Any())
                return;

            var result = ServiceProviderHelper<Lanlavik.PV.Core.Action.IInputActionService>.Instance.LoadActions(actionsWithoutHarvests.Select(action => action.Id).ToList(), LoadingLevel.Light, ActionInfoLevels.Harvest, new ActionFilter(), out var businessResult);
            if (businessResult.HasViolations())
                return;

            if (result.Any())
            {
                var dicActions = result.ToDictionary(item => item.Id);
                foreach (var item in actionsWithoutHarvests)
                {
                    if (dicActions.ContainsKey(item.Id))
                    {
                        item.ActionHarvests = dicActions[item.Id].ActionHarvests;
                    }
                }
            }
        }

        /// <summary>
        /// Each added maintenance must have a non-null Supplies list. Only supply ids are sent,
        /// with no maintenance ids.
        /// </summary>
        public static void AddedMaintenances(List<EquipmentMaintenance> added, ObjectContext context)
        {
            if (!IsStockOpen)
                return;

            var eventArgs = new InvalidateMaintenanceStockEventArgs();
            eventArgs.SupplyIds.UnionWith(added.SelectMany((EquipmentMaintenance maintenance) => maintenance.Supplies.Select((EquipmentMaintenanceSupply supply) => supply.SupplyId)));

            context.InstanceFor<UINotifier<InvalidateMaintenanceStockEventArgs>>(StockDataChangedNotifierDescriptions.MaintenanceDescription).Notify(eventArgs);
        }

        /// <summary>
        /// Sends the modified maintenance ids, the supply ids they use now, and the old supply ids
        /// when given. Here a null old set is allowed.
        /// </summary>
        internal static void UpdatedMaintenances(HashSet<Guid> oldSupplyIds, List<EquipmentMaintenance> modified, ObjectContext context)
        {
            if (!IsStockOpen)
                return;

            var eventArgs = new InvalidateMaintenanceStockEventArgs();

            eventArgs.MaintenanceIds.UnionWith(modified.Select((EquipmentMaintenance maintenance) => maintenance.Id));
            // Supplies must be non-null on every modified maintenance; only the deleted path
            // filters out null lists.
            eventArgs.SupplyIds.UnionWith(modified.SelectMany((EquipmentMaintenance maintenance) => maintenance.Supplies.Select((EquipmentMaintenanceSupply supply) => supply.SupplyId)));
            if (oldSupplyIds != null)
                eventArgs.SupplyIds.UnionWith(oldSupplyIds);

            context.InstanceFor<UINotifier<InvalidateMaintenanceStockEventArgs>>(StockDataChangedNotifierDescriptions.MaintenanceDescription).Notify(eventArgs);
        }
        /// <summary>
        /// Sends the deleted maintenance ids so their rows can be removed, plus the supply ids of
        /// those maintenances that still carry a Supplies list.
        /// </summary>
        public static void DeletedMaintenances(List<EquipmentMaintenance> deleted, ObjectContext context)
        {
            if (!IsStockOpen)
                return;

            var eventArgs = new InvalidateMaintenanceStockEventArgs();
            eventArgs.MaintenanceIds.UnionWith(deleted.Select(maint => maint.Id));
            eventArgs.SupplyIds.UnionWith(deleted.Where(maint => maint.Supplies != null).SelectMany(supplies => supplies.Supplies.Select(supply => supply.SupplyId)));
            context.InstanceFor<UINotifier<InvalidateMaintenanceStockEventArgs>>(StockDataChangedNotifierDescriptions.MaintenanceDescription).Notify(eventArgs);
        }
        /// <summary>
        /// Each added invoice must have a non-null TransferInvoiceItems list; each item's SupplyId
        /// is sent.
        /// </summary>
        public static void AddedTransferInvoices(List<Lanlavik.PV.Common.Economic.Supply.TransferInvoice.TransferInvoice> added, ObjectContext context)
        {
            if (!IsStockOpen)
                return;

            var eventArgs = new InvalidateTransferInvoiceEventArgs();
            eventArgs.SupplyIds.UnionWith(added.SelectMany(invoice => invoice.TransferInvoiceItems.Select(supply => supply.SupplyId)));

            context.InstanceFor<UINotifier<InvalidateTransferInvoiceEventArgs>>(StockDataChangedNotifierDescriptions.TransferInvoiceDescription).Notify(eventArgs);
        }

        /// <summary>
        /// Takes a single invoice, unlike the list-based methods, and merges its current item
        /// supply ids with the optional old ids.
        /// </summary>
        public static void UpdatedTransferInvoice(Lanlavik.PV.Common.Economic.Supply.TransferInvoice.TransferInvoice updated, HashSet<Guid> oldSupplyIds, ObjectContext context)
        {
            if (!IsStockOpen)
                return;

            var eventArgs = new InvalidateTransferInvoiceEventArgs();

            eventArgs.SupplyIds.UnionWith(updated.TransferInvoiceItems.Select(item => item.SupplyId));
            if (oldSupplyIds != null)
                eventArgs.SupplyIds.UnionWith(oldSupplyIds);

            context.InstanceFor<UINotifier<InvalidateTransferInvoiceEventArgs>>(StockDataChangedNotifierDescriptions.TransferInvoiceDescription).Notify(eventArgs);
        }

        /// <summary>
        /// Invoices with null TransferInvoiceItems are skipped, and no invoice ids are sent, only
        /// the supply ids of their items.
        /// </summary>
        internal static void DeletedTransferInvoices(IList<Lanlavik.PV.Common.Economic.Supply.TransferInvoice.TransferInvoice> deletedEntities, ObjectContext context)
        {
            if (!IsStockOpen)
                return;

            var eventArgs = new InvalidateTransferInvoiceEventArgs();

            eventArgs.SupplyIds.UnionWith(deletedEntities.Where(invoice => invoice.TransferInvoiceItems != null).SelectMany(invoice => invoice.TransferInvoiceItems).Select(item => item.SupplyId));

            context.InstanceFor<UINotifier<InvalidateTransferInvoiceEventArgs>>(StockDataChangedNotifierDescriptions.TransferInvoiceDescription).Notify(eventArgs);
        }
    }
}
