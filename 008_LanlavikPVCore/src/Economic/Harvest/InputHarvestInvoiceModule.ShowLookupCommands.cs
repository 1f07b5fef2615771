/*
 * Handles the line and invoice deletion events and the two harvest movement lookup commands of the
 * invoice module. Deleting lines runs in two steps: a preview handler captures the lines into a
 * field, and the delete handler later reads that field, records the touched movement ids and
 * supply ids in the shared sets _usedHarvestMovementIds and _updatedPickedSupplyIds, gives the
 * deleted quantities back through UpdateRemaining and then clears the field. Each lookup command
 * checks the current invoice and its line being added, opens the movement lookup with the ids
 * already on the invoice, and then updates the lines to match the returned selection.
 */
namespace Lanlavik.PV.Core.Economic.Harvest
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using Lanlavik;
    using Lanlavik.Data;
    using Lanlavik.IC.Common.Linq;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.Internal;
    using Lanlavik.Windows.Data.PropertyDescription;
    using Lanlavik.Windows.Input;
    using Lanlavik.Windows.Lookups;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Action;
    using Lanlavik.PV.Common.Harvest;
    using Lanlavik.PV.Common.Lookup;
    using Lanlavik.PV.Common.Rules;
    using Lanlavik.PV.Core.Action;
    using Lanlavik.PV.Core.UIEntityForm;
    using Lanlavik.PV.Core.Economic.Harvest.InputHarvestInvoice;
    using Lanlavik.PV.Core.Harvest;

    public partial class InputHarvestInvoiceModule : PVModule<HarvestInvoiceV, HarvestInvoiceVView>
    {
        #region Handling the subview events

        /// <summary>
        /// Needs _deliveryLinesDeleting to hold the lines captured before the delete, because the
        /// deleted items are no longer on the invoice here. Quantities are negated to give them
        /// back, so a line of 12 on movement M passes (M, -12) in Units.Movement.
        /// </summary>
        private void DeliveryHarvestInvoiceLines_DeleteItems(object sender, DeleteItemsEventArgs<DeliveryHarvestInvoiceLineView> e)
        {
            _usedHarvestMovementIds.UnionWith(_deliveryLinesDeleting.Select(item => item.HarvestMovementId));

            this.UpdateRemaining(_deliveryLinesDeleting.Select(item => Tuple.Create(item.HarvestMovementId, -item.Quantity)), Units.Movement);

            // Cleared so that a later delete cannot reuse lines from an earlier one.
            _deliveryLinesDeleting = null;
        }

        private void StockHarvestInvoiceLines_PreviewDeleteItems(object sender, PreviewDeleteItemsEventArgs<StockHarvestInvoiceLineView> e)
        {
            // ToList takes the entities at once, before the view removes the items, so the delete
            // handler still sees them.
            _stockLinesDeleting = e.DeleteItems.Select(item => item.UpdatingEntity).ToList();
        }

        /// <summary>
        /// Runs after the preview step and reads its captured list. Each movement of each deleted
        /// stock line counts, so a line with movements of 5 and 3 passes (id1, -5) and (id2, -3) in
        /// Units.Harvest.
        /// </summary>
        private void StockHarvestInvoiceLines_DeleteItems(object sender, DeleteItemsEventArgs<StockHarvestInvoiceLineView> e)
        {
            _usedHarvestMovementIds.UnionWith(_stockLinesDeleting.SelectMany(item => item.Movements).Select(item => item.MovementId));

            // Only movements whose destination has a supply add to the picked supply set;
            // movements with no supply are skipped.
            _updatedPickedSupplyIds.UnionWith(
                _stockLinesDeleting.SelectMany(item => item.Movements)
                                   .Where(item => item.Destination.SupplyId.HasValue)
                                   .Select(item => item.Destination.SupplyId.Value));

            this.UpdateRemaining(_stockLinesDeleting.SelectMany(item => item.Movements).Select(item => Tuple.Create(item.MovementId, -item.Quantity)), Units.Harvest);

            _stockLinesDeleting = null;
        }
        #endregion

        private void StockHarvestInvoiceLinesProperty_CurrentItemChange(object sender, CurrentItemChangeEventArgs<StockHarvestInvoiceLineView> e)
        {
            // Clears the current movement of the line being left, so no movement stays selected on
            // a line that is no longer current. A null old item, as on the first selection, is
            // ignored.
            if (e.OldCurrentItem != null)
            {
                e.OldCurrentItem.Movements.MoveCurrentTo(null);
            }
        }

        /// <summary>
        /// Any harvest action notification reloads the module's data from scratch.
        /// </summary>
        private void ActionHarvest_Notified(object sender, EventArgs e)
        {
            LoadData();
        }

        private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<HarvestInvoiceVView> e)
        {
            // The message comes from HarvestInvoiceDeleteManager for the module's form kind, with
            // false passed as its argument.
            e.Message = new HarvestInvoiceDeleteManager(this, this.FormKind).GetDeleteRequestMessage(false);
        }

        /// <summary>
        /// Captures the ids while the invoices and their lines can still be read. Unlike the line
        /// deletes, this step records ids only and calls no UpdateRemaining.
        /// </summary>
        private void CurrentItemsProperty_PreviewDeleteItems(object sender, PreviewDeleteItemsEventArgs<HarvestInvoiceVView> e)
        {
            this._usedHarvestMovementIds.UnionWith(
                e.DeleteItems
                 .SelectMany(item => item.DeliveryHarvestInvoiceLines)
                 .Select(item => item.HarvestMovementId));

            this._usedHarvestMovementIds.UnionWith(
                e.DeleteItems
                 .SelectMany(item => item.StockHarvestInvoiceLines)
                 .SelectMany(item => item.Movements)
                 .Select(item => item.MovementId));

            this._updatedPickedSupplyIds.UnionWith(
                e.DeleteItems
                 .SelectMany(item => item.StockHarvestInvoiceLines)
                 .SelectMany(item => item.Movements)
                 .Where(item => item.Destination.SupplyId.HasValue)
                 .Select(item => item.Destination.SupplyId.Value));
        }

        #region ShowDeliveryLookupCommand
        /// <summary>Gets the "ShowDeliveryLookupCommand" view command.</summary>
        public ViewCommand ShowDeliveryLookupCommand => this.GetValue(ShowDeliveryLookupCommandProperty);
        /// <summary>
        /// Does nothing without a current invoice, so the instance method can read
        /// CurrentItems.CurrentItem without a null check.
        /// </summary>
        private static void ShowDeliveryLookupCommand_Execute(object sender, ViewCommandExecutedEventArgs<InputHarvestInvoiceModule> e)
        {
            if (e.EntityView.CurrentItems == null || e.EntityView.CurrentItems.CurrentItem == null)
            {
                return;
            }

            e.EntityView.ShowDeliveryLookupCommand_Execute();
        }

        /// <summary>
        /// Checks the existing lines, opens the lookup, then adds a line for each newly chosen
        /// movement and removes each line whose movement was dropped.
        /// </summary>
        private void ShowDeliveryLookupCommand_Execute()
        {
            var currentInvoice = this.CurrentItems.CurrentItem;
            foreach (var lpvInvoiceLine in currentInvoice.DeliveryHarvestInvoiceLines)
            {
                // A line with error-level violations blocks the lookup unless one of its
                // violations is HasTooManyItems, which lets the user shrink an earlier selection
                // through the lookup.
                if (lpvInvoiceLine.HasPropertiesViolation(BusinessViolationLevel.Error)
                    && lpvInvoiceLine.GetCurrentBusinessResult() != null
                    && !lpvInvoiceLine.GetCurrentBusinessResult().HasViolations(BusinessErrorKinds.Lookup.HasTooManyItems))
                {
                    // Stops lookup if there are some errors in lines initialized by previous lookup("too many item")
                    return;
                }
            }

            // Validate the new current delivery harvest invoice line
            if (currentInvoice.DeliveryHarvestInvoiceLines != null 
                && currentInvoice.DeliveryHarvestInvoiceLines.CurrentItem != null 
                && currentInvoice.DeliveryHarvestInvoiceLines.CurrentItem.IsAdding)
            {
                // A new line with no movement is cancelled rather than validated, so an empty row
                // added by the user does not block the lookup.
                if (currentInvoice.DeliveryHarvestInvoiceLines.CurrentItem.HarvestMovementId.IsNullOrEmpty())
                {
                    // Let the invoice line with no harvest.
                    currentInvoice.DeliveryHarvestInvoiceLines.CurrentItem.CancelEdit();
                }
                else
                {
                    // Stops lookup if there are some errors on the current line.
                    if (!currentInvoice.DeliveryHarvestInvoiceLines.CurrentItem.Validate(CultureInfo.CurrentCulture))
                    {
                        return;
                    }
                }
            }

            // The set removes duplicates, so two lines on the same movement count as one selected
            // id.
            var prevSelectedIds = new HashSet<Guid>(currentInvoice.DeliveryHarvestInvoiceLines.Select(item => item.HarvestMovementId));
            var currSelectedIds = this.OpenHarvestMovementLookup(prevSelectedIds, this.Delivery_HarvestMovementLookupModale_Initialize);

            // SetEquals ignores order, so the same ids picked in another order change nothing.
            if (currSelectedIds.SetEquals(prevSelectedIds))
            {
                // No changes
                return;
            }

            // Example: previous {A, B} and current {B, C} adds a line for C here and removes the
            // line for A below.
            foreach (var currSelectedId in currSelectedIds.Where(item => !prevSelectedIds.Contains(item)))
            {
                // Add harvest
                currentInvoice.DeliveryHarvestInvoiceLines.Add();
                // Each new line is edited and committed on its own, so setting the movement id
                // goes through the line's normal edit cycle.
                currentInvoice.DeliveryHarvestInvoiceLines.CurrentItem.BeginEdit();
                currentInvoice.DeliveryHarvestInvoiceLines.CurrentItem.HarvestMovementId = currSelectedId;
                currentInvoice.DeliveryHarvestInvoiceLines.CurrentItem.EndEdit();
            }

            // ToList takes a copy first, because Remove changes the collection being enumerated.
            foreach (var toRemove in currentInvoice.DeliveryHarvestInvoiceLines.Where(item => !currSelectedIds.Contains(item.HarvestMovementId)).ToList())
            {
                currentInvoice.DeliveryHarvestInvoiceLines.Remove(toRemove);
            }
        }

        /// <summary>
        /// Fills the lookup filter from the current invoice's description, so the lookup offers
        /// only movements of the same harvest year, farm and third, going to a delivery
        /// destination, that still have quantity remaining.
        /// </summary>
        private void Delivery_HarvestMovementLookupModale_Initialize(InitializeLookupModuleEventArgs<LookupHarvestMovementFilter> e)
        {
            var currentInvoice = this.CurrentItems.CurrentItem;

            e.Params.HarvestYearId = currentInvoice.Description.HarvestYearId;
            // Yield turns the single farm id into a one-item sequence, so the filter gets a list
            // with exactly one farm.
            e.Params.FarmIds = currentInvoice.Description.FarmId.Yield().ToList();
            e.Params.HarvestDestinationKind = HarvestDestinationKind.ThirdDelivery;     // Harvest movement of destination delivery.
            e.Params.ThirdId = currentInvoice.Description.ThirdId;
            e.Params.HaveRemainingQuantity = true;
            // Starts with a new set and adds the movement ids of the current lines.
            e.Params.SelectedKeys = new HashSet<Guid>();
            foreach (var invLine in currentInvoice.DeliveryHarvestInvoiceLines)
            {
                e.Params.SelectedKeys.Add(invLine.HarvestMovementId);
            }

            // Exclude removed items.
            foreach (var removedLine in ((ListPropertyDescriptor<HarvestInvoiceV, HarvestInvoiceVView, DeliveryHarvestInvoiceLine, DeliveryHarvestInvoiceLineView, ListView<DeliveryHarvestInvoiceLineView>>)HarvestInvoiceVView.DeliveryHarvestInvoiceLinesProperty).GetRemovedItems(currentInvoice.DeliveryHarvestInvoiceLines))
            {
                // Lines removed from the invoice but still tracked by the list descriptor add
                // their movement ids too, so those ids are treated the same way as the ids on the
                // current lines.
                e.Params.SelectedKeys.Add(removedLine.HarvestMovementId);
            }
        }

        #endregion
        #region ShowStockLookupCommand
        /// <summary>Gets the "ShowStockLookupCommand" view command.</summary>
        public ViewCommand ShowStockLookupCommand => this.GetValue(ShowStockLookupCommandProperty);
        /// <summary>
        /// Same guard as the delivery command: without a current invoice nothing happens.
        /// </summary>
        private static void ShowStockLookupCommand_Execute(object sender, ViewCommandExecutedEventArgs<InputHarvestInvoiceModule> e)
        {
            if (e.EntityView.CurrentItems == null || e.EntityView.CurrentItems.CurrentItem == null)
            {
                return;
            }

            e.EntityView.ShowStockLookupCommand_Execute();
        }

        private void ShowStockLookupCommand_Execute()
        {
            var currentInvoice = this.CurrentItems.CurrentItem;

            // Validate the new current stock harvest invoice line
            if (currentInvoice.StockHarvestInvoiceLines != null
                && currentInvoice.StockHarvestInvoiceLines.CurrentItem != null
                && currentInvoice.StockHarvestInvoiceLines.CurrentItem.IsAdding)
            {
                // Stock lines are keyed by harvest, not by movement, so a new line with no harvest
                // is cancelled.
                if (currentInvoice.StockHarvestInvoiceLines.CurrentItem.HarvestId.IsNullOrEmpty())
                {
                    // Let the invoice line with no harvest.
                    currentInvoice.StockHarvestInvoiceLines.CurrentItem.CancelEdit();
                }
                else
                {
                    // Stops lookup if there are some errors on the current line.
                    if (!currentInvoice.StockHarvestInvoiceLines.CurrentItem.Validate(CultureInfo.CurrentCulture))
                    {
                        return;
                    }
                }
            }

            #region Step 1 ===================================== Open lookup =====================================

            // Only movements with a quantity above zero count as selected; a movement at 0 on a
            // stock line is treated as not chosen, so picking it again is a change.
            var prevSelectedIds = new HashSet<Guid>(currentInvoice.StockHarvestInvoiceLines.SelectMany(item => item.Movements).Where(item => item.Quantity > 0M).Select(item => item.MovementId));
            var currSelectedIds = this.OpenHarvestMovementLookup(prevSelectedIds, this.Stock_HarvestMovementLookupModale_Initialize);

            if (currSelectedIds.SetEquals(prevSelectedIds))
            {
                // No changes
                return;
            }
            #endregion

            var harvestMvtProvider = this.InstanceFor<LookupHarvestMovementDataProvider>(LookupHarvestMovementDataProvider.Description);
            // Maps each chosen movement to its harvest; the set merges movements of the same
            // harvest, so three movements over two harvests give two ids to load.
            var toLoad = new HashSet<Guid>(currSelectedIds.Select(id => harvestMvtProvider.GetEntity(id).HarvestId));

            var harvsetProvider = this.InstanceFor<LookupHarvestDataProvider>(LookupHarvestDataProvider.Description);
            var filter = new LookupHarvestFilter() { IdsToLoad = toLoad };
            // Loads those harvests in one filtered call and passes the result to
            // CheckBusinessResult before the stock lines are updated.
            this.CheckBusinessResult(harvsetProvider.GetEntities(filter));
            // Receives both id sets, so the changes between the previous and the current selection
            // are worked out there.
            UpdateStockLines(currentInvoice, prevSelectedIds, currSelectedIds);
        }
        #endregion
    }

}
