/*
 * Maintains an inventory entry's lines against calculated stock: when the farm, entry date, supply
 * or quantity changes, it asks the stock engine for each supply's stock at the entry date and
 * stores it as StockBeforeEntry on the line. A line whose counted quantity exceeds that stock gets
 * a net price from the supply entry service; otherwise its price is cleared. The same changes, and
 * deleting lines or entries, clear the loaded lines of other listed entries dated on or after the
 * affected date that share a supply, so their stock figures are discarded. The constructor wires
 * all of this by subscribing to events on shared property descriptors.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Lanlavik;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core.Economic.Supply.InputSupplyInvoice;
using Lanlavik.PV.Engine.Economic.Stock;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Engine.Contracts;

namespace Lanlavik.PV.Core.Economic.Supply.Inventory
{
    /// <summary>
    /// Inventory variant of the input supply entry module, fixing the entry kind to Inventory and
    /// combining price and stock information.
    /// </summary>
    public class InputSupplyInventoryModule : InputSupplyEntryModule
    {
        #region Properties

        /// <summary>
        /// Localized net price caption formatted with the solution's main currency symbol.
        /// </summary>
        public static string NetPriceWithCurrencyLabel { get { return ApplicationResources.Instance.GetString("Core.Economic.Supply.InputSupplyInventoryForm.NetPrice", FunctionManagerClientHelper.GetSolutionMainCurrencySymbol(FunctionManager.Instance).CurrencySymbol); } }
        public override SupplyEntryKindInfoLevel SupplyEntryKindInfoLevel => SupplyEntryKindInfoLevel.SupplyPrice | SupplyEntryKindInfoLevel.Stock;
        public override SupplyEntryKind DefaultSupplyEntryKind => SupplyEntryKind.Inventory;

        public override string DeleteMessagePath => "Core.Economic.Supply.Inventory";

        public override bool IsStockDisplayedInLookupSupply => false;

        public override bool ManagePurchaseUnit => false;

        /// <summary>
        /// Recomputed when the current position or its entry date changes; empty when there is no
        /// current item, no description or no entry date.
        /// </summary>
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("CurrentItems.CurrentItem.SupplyEntryDescription.EntryDate")]
        public string StockBeforeEntryLabel
        {
            get
            {
                return (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.SupplyEntryDescription != null && CurrentItems.CurrentItem.SupplyEntryDescription.EntryDate.HasValue) ? ApplicationResources.Instance.GetString("Core.Economic.Supply.InputSupplyInventoryForm.CalculatedStock", CurrentItems.CurrentItem.SupplyEntryDescription.EntryDate.Value.ToString("d", CultureInfo.CurrentCulture)) : string.Empty;
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Hooks the handlers below onto shared descriptors, so they run for any view bound to
        /// these properties.
        /// </summary>
        public InputSupplyInventoryModule() : base()
        {
            ((UpdatablePropertyDescriptor<ItemSupplyEntry, ItemSupplyEntryView, Guid>)ItemSupplyEntryView.SupplyIdProperty).Changed += SupplyIdProperty_Changed;
            ((UpdatablePropertyDescriptor<ItemSupplyEntry, ItemSupplyEntryView, decimal?>)ItemSupplyEntryView.QuantityProperty).Changed += QuantityProperty_Changed;
            ((ListPropertyDescriptor<SupplyEntry, SupplyEntryView, ItemSupplyEntry, ItemSupplyEntryView, ListView<ItemSupplyEntryView>>)SupplyEntryView.ItemSupplyEntriesProperty).DeleteItems += ItemSupplyEntriesProperty_DeleteItems;
            ((UpdatablePropertyDescriptor<SupplyEntryDescription, SupplyEntryDescriptionView, DateTime?>)SupplyEntryDescriptionView.EntryDateProperty).Changed += EntryDateProperty_Changed;
            ((UpdatablePropertyDescriptor<SupplyEntryDescription, SupplyEntryDescriptionView, Guid>)SupplyEntryDescriptionView.FarmIdProperty).Changed += FarmIdProperty_Changed;
            ((ListPropertyDescriptor<ListOfEntities<SupplyEntry>, UIListModule<SupplyEntry, SupplyEntryView, UIListModuleManager>, SupplyEntry, SupplyEntryView, ListView<SupplyEntryView>>)UIListModule<SupplyEntry, SupplyEntryView, UIListModuleManager>.CurrentItemsProperty).PreviewDeleteItems += CurrentItemsProperty_PreviewDeleteItems;
            CurrentTabControlIndex = 1;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// A farm change affects every line's stock, so all lines are refreshed. If the entry has
        /// no lines, the selector yields null, which ForceSupplyEntriesReloading treats as any
        /// supply.
        /// </summary>
        private void FarmIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<SupplyEntryDescription, SupplyEntryDescriptionView, Guid> e)
        {
            SupplyEntryView supplyEntryView = e.EntityView.ParentView as SupplyEntryView;
            RefreshStocks(supplyEntryView);
            ForceSupplyEntriesReloading(e.EntityView.EntryDate, supplyEntryView.ItemSupplyEntries?.Select(item => item.SupplyId));
        }

        private void EntryDateProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<SupplyEntryDescription, SupplyEntryDescriptionView, DateTime?> e)
        {
            SupplyEntryView supplyEntryView = e.EntityView.ParentView as SupplyEntryView;
            RefreshStocks(supplyEntryView);
            // Reloads from the earlier of the two dates, since entries between them are affected
            // either way (moving from day 10 to day 3 reloads from day 3). With a null side the
            // comparison is false and CurrentValue is used; a null current date matches no entry.
            ForceSupplyEntriesReloading(e.OldValue < e.CurrentValue ? e.OldValue : e.CurrentValue, supplyEntryView.ItemSupplyEntries?.Select(item => item.SupplyId));
        }

        private void QuantityProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ItemSupplyEntry, ItemSupplyEntryView, decimal?> e)
        {
            ForceSupplyEntriesReloading(((SupplyEntryView)e.EntityView.ParentView).SupplyEntryDescription.EntryDate, new List<Guid>() { e.EntityView.SupplyId });
            // Fetches a price only when the quantity crosses above stock. With stock 5, changing 4
            // to 7 gives 2 > 0 and -1 <= 0, so the price is fetched. Changing 6 to 8 matches
            // neither branch and keeps the price. Changing to 3 clears it. A null old value makes
            // the second test false, so no fetch happens.
            if (((e.CurrentValue - e.EntityView.StockBeforeEntry) > 0) && ((e.OldValue - e.EntityView.StockBeforeEntry) <= 0))
            {
                // Uses the current item's farm and harvest year, not those of the edited line's
                // parent.
                BusinessResult<Dictionary<Guid, decimal?>> businessResult = ServiceProviderHelper<IInputSupplyEntryService>.Instance.GetSuppliesNetPrice(new List<Guid> { e.EntityView.SupplyId }, CurrentItems.CurrentItem.SupplyEntryDescription.FarmId, CurrentItems.CurrentItem.SupplyEntryDescription.HarvestYearId);
                if (CheckBusinessResult(businessResult) && businessResult.Value.ContainsKey(e.EntityView.SupplyId))
                {
                    e.EntityView.Price = businessResult.Value[e.EntityView.SupplyId];
                }
            }
            else if (((e.CurrentValue - e.EntityView.StockBeforeEntry) <= 0))
            {
                e.EntityView.Price = null;
            }
        }

        /// <summary>
        /// Removed lines change stock for later entries using the same supplies.
        /// </summary>
        private void ItemSupplyEntriesProperty_DeleteItems(object sender, DeleteItemsEventArgs<ItemSupplyEntryView> e)
        {
            foreach (ItemSupplyEntryView item in e.DeleteItems)
            {
                ForceSupplyEntriesReloading((item.ParentView as SupplyEntryView).SupplyEntryDescription.EntryDate, new List<Guid>() { item.SupplyId });
            }
        }

        /// <summary>
        /// Runs before the entries are removed, while their date and lines can still be read.
        /// </summary>
        private void CurrentItemsProperty_PreviewDeleteItems(object sender, PreviewDeleteItemsEventArgs<SupplyEntryView> e)
        {
            foreach (SupplyEntryView item in e.DeleteItems)
            {
                ForceSupplyEntriesReloading(item.SupplyEntryDescription.EntryDate, item.ItemSupplyEntries?.Select(entry => entry.SupplyId));
            }
        }

        /// <summary>
        /// Both the old and new supply are reloaded, because stock moves off one and onto the
        /// other. Lines added through the selector get their stock refreshed in
        /// SuppliesAddedBySelector instead.
        /// </summary>
        private void SupplyIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ItemSupplyEntry, ItemSupplyEntryView, Guid> e)
        {
            SupplyEntryView supplyEntryView = e.EntityView.ParentView as SupplyEntryView;
            List<ItemSupplyEntryView> list = new List<ItemSupplyEntryView>() { e.EntityView };
            if (!AddSuppliesBySelector)
            {
                RefreshStock(list, supplyEntryView);
            }
            ForceSupplyEntriesReloading(supplyEntryView.SupplyEntryDescription.EntryDate, new List<Guid>() { e.OldValue, e.CurrentValue });
        }

        protected override void SuppliesAddedBySelector(List<ItemSupplyEntryView> itemsAdded, SupplyEntryView supplyEntry)
        {
            RefreshStock(itemsAdded, supplyEntry);
        }

        /// <summary>
        /// Selects listed entries dated on or after date (a null on either side excludes them),
        /// with loaded lines, other than the current item, and sharing a supply; null supplyIds
        /// matches any supply. Their lines are set to null without marking the entry as edited.
        /// </summary>
        private void ForceSupplyEntriesReloading(DateTime? date, IEnumerable<Guid> supplyIds)
        {
            var items = this.CurrentItems.Where(item => item.SupplyEntryDescription.EntryDate >= date && item.ItemSupplyEntries != null && item != CurrentItems.CurrentItem && (supplyIds == null || item.ItemSupplyEntries.Select(entry => entry.SupplyId).Intersect(supplyIds).Any()));
            foreach (SupplyEntryView item in items)
            {
                item.SetValueWithoutEdit(SupplyEntryView.ItemSupplyEntriesProperty, (IList<ItemSupplyEntry>)null);
            }
        }

        /// <summary>
        /// Needs an entry date; without one, nothing is queried or changed.
        /// </summary>
        private static void RefreshStock(List<ItemSupplyEntryView> itemSupplyEntryViews, SupplyEntryView supplyEntryView)
        {
            if (!supplyEntryView.SupplyEntryDescription.EntryDate.HasValue)
            {
                return;
            }

            // Passes the entry's own id only while editing an existing entry; new entries pass
            // Guid.Empty.
            Guid id = Guid.Empty;
            if (!supplyEntryView.IsAdding && supplyEntryView.IsModifying)
            {
                id = supplyEntryView.Id;
            }
            BusinessResult<Dictionary<Guid, decimal>> stockResult = ServiceProviderHelper<IStockEngine>.Instance.GetStock(supplyEntryView.SupplyEntryDescription.FarmId, supplyEntryView.SupplyEntryDescription.EntryDate.Value, itemSupplyEntryViews.Select(item => item.SupplyId), id);
            // On failure, the lines keep their previous stock and price.
            if (!stockResult.IsSuccess)
            {
                return;
            }
            Dictionary<Guid, decimal> stocks = stockResult.Value;
            // Order matters: the price check compares the quantity with both the new stock and the
            // still-old StockBeforeEntry. With new stock 5, quantity 7 and old stored stock 8, it
            // gives 2 > 0 and -1 <= 0, so the price is fetched. If the stored value were updated
            // first, this crossing would be missed.
            RefreshInventoryUnitPrice(supplyEntryView, stocks, itemSupplyEntryViews);
            RefreshStockBeforeEntry(itemSupplyEntryViews, stocks);
        }

        /// <summary>
        /// Skips entries without loaded lines, date or farm.
        /// </summary>
        private static void RefreshStocks(SupplyEntryView supplyEntryView)
        {
            if (supplyEntryView.ItemSupplyEntries == null || !supplyEntryView.SupplyEntryDescription.EntryDate.HasValue || supplyEntryView.SupplyEntryDescription.FarmId.IsNullOrEmpty())
            {
                return;
            }

            RefreshStock(supplyEntryView.ItemSupplyEntries.ToList(), supplyEntryView);
        }

        /// <summary>
        /// Supplies absent from the result keep their previous StockBeforeEntry.
        /// </summary>
        private static void RefreshStockBeforeEntry(List<ItemSupplyEntryView> itemSupplyEntries, Dictionary<Guid, decimal> stocksBeforeEntry)
        {
            foreach (ItemSupplyEntryView item in itemSupplyEntries)
            {
                if (stocksBeforeEntry.ContainsKey(item.SupplyId))
                {
                    item.SetValueWithoutEdit(ItemSupplyEntryView.StockBeforeEntryProperty, stocksBeforeEntry[item.SupplyId]);
                }
            }
        }

        private static void RefreshInventoryUnitPrice(SupplyEntryView supplyEntryView, Dictionary<Guid, decimal> stocksBeforeEntry, List<ItemSupplyEntryView> items)
        {
            if (supplyEntryView == null || items.IsNullOrEmpty())
            {
                return;
            }

            List<Guid> suppliesToSearchNetPrice = new List<Guid>();
            foreach (ItemSupplyEntryView item in items)
            {
                // Every line's supply must be a key in stocksBeforeEntry, or the indexer throws. A
                // null quantity or one not above stock clears the price.
                if (item.Quantity == null || (item.Quantity - stocksBeforeEntry[item.SupplyId]) <= 0)
                {
                    item.SetValueWithoutEdit(ItemSupplyEntryView.PriceProperty, null);
                }
                else if (item.Quantity != null && (item.Quantity - stocksBeforeEntry[item.SupplyId]) > 0 && (item.Quantity - item.StockBeforeEntry) <= 0)
                {
                    suppliesToSearchNetPrice.Add(item.SupplyId);
                }
            }

            // Called even when no supply needs a price; an empty or failed result leaves the
            // prices untouched.
            BusinessResult<Dictionary<Guid, decimal?>> businessResult = ServiceProviderHelper<IInputSupplyEntryService>.Instance.GetSuppliesNetPrice(suppliesToSearchNetPrice, supplyEntryView.SupplyEntryDescription.FarmId, supplyEntryView.SupplyEntryDescription.HarvestYearId);

            if (!businessResult.IsSuccess)
            {
                return;
            }

            Dictionary<Guid, decimal?> netPriceBySupplyId = businessResult.Value;
            if (netPriceBySupplyId.IsNullOrEmpty())
            {
                return;
            }

            // Lines sharing a supply would make ToDictionary throw; each returned key is expected
            // to match a line.
            Dictionary<Guid, ItemSupplyEntryView> itemsBySupplyId = items.ToDictionary(item => item.SupplyId);
            foreach (KeyValuePair<Guid, decimal?> item in netPriceBySupplyId)
            {
                itemsBySupplyId[item.Key].SetValueWithoutEdit(ItemSupplyEntryView.PriceProperty, item.Value);
            }
        }

        /// <summary>
        /// After the base setup, the supply lookup neither offers nor shows the bio treatment
        /// phytos option.
        /// </summary>
        public override void InitializeLookupSupplyModal(object sender, InitializeLookupModuleEventArgs<LookupSupplyFilter> e)
        {
            base.InitializeLookupSupplyModal(sender, e);
            e.Params.AllowDisplayBioTreatmentPhytos = false;
            e.Params.DisplayBioTreatmentPhytos = false;
        }
        #endregion

        #region Internal members

        /// <summary>
        /// Describes this module type with module scope.
        /// </summary>
        internal static ObjectDescription<InputSupplyInventoryModule> InventoryDescription = new ObjectDescription<InputSupplyInventoryModule>(ObjectScope.Module);

        #endregion
    }
}
