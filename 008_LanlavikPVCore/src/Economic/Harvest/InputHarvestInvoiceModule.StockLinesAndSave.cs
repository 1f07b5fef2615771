/*
 * Keeps the stock lines of harvest invoices in step with the harvest movements picked in a
 * multi-selection lookup, and saves the invoices. UpdateStockLines compares the movement ids from
 * before and after a pick. It adds or removes one stock line per harvest, zeroes dropped
 * movements, fills in newly picked ones and recomputes the totals. The lookup initializer filters
 * by the invoice's harvest year and farm, and marks movements on current and removed lines as
 * selected. Saving stores the added, modified and deleted invoices, notifies listeners, and then
 * clears the shared id sets.
 */
namespace Lanlavik.PV.Core.Economic.Harvest
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
    using System.Windows;
	using Lanlavik.ComponentModel;
    using Lanlavik.Data;
	using Lanlavik.IC.Common.Linq;
    using Lanlavik.PV.Common.Action;
    using Lanlavik.PV.Common.Economic.Harvest;
    using Lanlavik.PV.Core.Action;
    using Lanlavik.PV.Core.Economic.Harvest.InputHarvestInvoice;
    using Lanlavik.PV.Core.Economic.Supply;
    using Lanlavik.PV.Core.Harvest;
    using Lanlavik.PV.Core.List.Unit;
    using Lanlavik.PV.Core.Third;
    using Lanlavik.PV.Common.Economic.Supply;
    using Lanlavik.PV.Common.Harvest;
    using Lanlavik.PV.Common.List.Unit;
    using Lanlavik.PV.Common.Third;
    using Lanlavik.Windows;
    using Lanlavik.Windows.Controls;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;
    using Lanlavik.Windows.Lookups;

	/// <summary>
	/// User logic for <see cref="InputHarvestInvoiceModule"/>.
	/// </summary>
	public partial class InputHarvestInvoiceModule
	{
		private void UpdateStockLines(HarvestInvoiceVView invoice, HashSet<Guid> prevMovementIds,
			HashSet<Guid> currMovementIds)
		{
			var harvestMvtProvider = InstanceFor(LookupHarvestMovementDataProvider.Description);
			var harvestProvider = InstanceFor(LookupHarvestDataProvider.Description);
			var unitProvider = InstanceFor(LookupUnitDataProvider.ApplicationDescription);
			// Several movements of the same harvest collapse into one harvest id here, so each
			// harvest gets at most one stock line.
			var prevHarvestIds = new HashSet<Guid>(prevMovementIds.Select(m => harvestMvtProvider.GetEntity(m).HarvestId));
			var currHarvestIds = new HashSet<Guid>(currMovementIds.Select(m => harvestMvtProvider.GetEntity(m).HarvestId));

			// Only harvests that are new to the selection get a line. For example, with prev {A}
			// and curr {A, B}, one line is added for B.
			foreach (var id in currHarvestIds.Where(id => !prevHarvestIds.Contains(id)))
			{
				invoice.StockHarvestInvoiceLines.Add();
				invoice.StockHarvestInvoiceLines.CurrentItem.BeginEdit();
				invoice.StockHarvestInvoiceLines.CurrentItem.HarvestId = id;
				invoice.StockHarvestInvoiceLines.CurrentItem.EndEdit();
			}

			// Lines are copied to a list first, so they can be removed while looping over the
			// copy.
			foreach (var line in invoice.StockHarvestInvoiceLines.Where(line => !currHarvestIds.Contains(line.HarvestId)).ToList())
			{
				invoice.StockHarvestInvoiceLines.Remove(line);
			}

			// Movements present in both sets, or in neither, are left unchanged.
			foreach (var line in invoice.StockHarvestInvoiceLines)
			{
				foreach (var movement in line.Movements)
				{
					// A dropped movement is kept on the line with zero quantity and price rather
					// than removed.
					if (prevMovementIds.Contains(movement.MovementId) && !currMovementIds.Contains(movement.MovementId))
					{
						movement.BeginEdit();
						movement.Quantity = 0;
						movement.UnitPrice = 0;
						movement.EndEdit();
						movement.UpdateTotalPrice();
					}
					if (!prevMovementIds.Contains(movement.MovementId) && currMovementIds.Contains(movement.MovementId))
					{
						var harvestMovement = harvestMvtProvider.GetEntity(movement.MovementId);
						var harvest = harvestProvider.GetEntity(line.HarvestId);
						var unit = unitProvider.GetEntity(harvest.UnitId);
						movement.BeginEdit();
						// The remaining quantity is converted into the harvest's unit: a remaining
						// 500 with conversion 100 gives 5. Negative results are clamped to 0.
						var newQuantity = harvestMovement.RemainingQuantity / unit.Conversion;               
						if (newQuantity < 0)
						{
							newQuantity = 0;
						}
						// The parent's average price is applied only when a movement goes from
						// zero to a positive quantity, so a price already set is kept.
						if(movement.Quantity == 0 && newQuantity > 0) 
						{
							movement.UnitPrice = movement.Parent.AverageUnitPrice;
						}
						movement.Quantity = newQuantity;
						movement.EndEdit();
						movement.UpdateTotalPrice();
					}
				}
				// Line totals are recomputed after all movement edits, and the invoice total after
				// all lines, since each builds on the one below.
				line.UpdateTotalQuantity();
				line.UpdateTotalPrice();
			}
			invoice.UpdateTotalPrice();
		}

		private void Stock_HarvestMovementLookupModale_Initialize(InitializeLookupModuleEventArgs<LookupHarvestMovementFilter> e)
		{
			// Filter values come from the invoice currently shown. The lookup only lists movements
			// that still have remaining quantity.
			var invoice = CurrentItems.CurrentItem;
			e.Params.HarvestYearId = invoice.Description.HarvestYearId;
			e.Params.FarmIds = invoice.Description.FarmId.Yield().ToList();
			e.Params.HarvestDestinationKind = HarvestDestinationKind.Supply; // Les mouvements de destination 'Récoltant' ainsi que 'Déstockage' ne doivent pas apparaître dans la sélection. 
			e.Params.ThirdId = null;
			e.Params.HaveRemainingQuantity = true;

			e.Params.SelectedKeys = new HashSet<Guid>();

			//Récupérer les mouvements agricoles déjà sélectionnés dans l'écran courant
			foreach (var invoiceLine in invoice.StockHarvestInvoiceLines.SelectMany(line => line.Movements))
			{
				e.Params.SelectedKeys.Add(invoiceLine.MovementId);
			}

			//Récupérer les mouvements agricoles déjà sélectionné mais supprimés dans l'écran courant
			var removedHarvestLines = HarvestInvoiceVView.StockHarvestInvoiceLinesProperty.GetRemovedItems(invoice.StockHarvestInvoiceLines);
			foreach (var invoiceLine in removedHarvestLines.SelectMany(line => line.Movements))
			{
				e.Params.SelectedKeys.Add(invoiceLine.MovementId);
			}
		}

		/// <summary>
		/// Returns the keys chosen in the modal lookup, starting from selectedIds. The delegate
		/// fills in the filter when the lookup initializes.
		/// </summary>
		private HashSet<Guid> OpenHarvestMovementLookup(HashSet<Guid> selectedIds, Action<InitializeLookupModuleEventArgs<LookupHarvestMovementFilter>> initializeDelegate)
		{
			var lookupHelper = LookupHelper.CreateHelper(this);

			lookupHelper.KindId = "LookupHarvestMovementModal";
			lookupHelper.IsMultiSelection = true;
			lookupHelper.SelectedKeys = selectedIds.ToList();

			void onInitialize(object s, InitializeLookupModuleEventArgs<LookupHarvestMovementFilter> e)
			{
				initializeDelegate(e);
			}

			// The handler is attached only around Show, and the keys are read right after it
			// returns. Other lookups therefore do not run this initializer.
			LookupHarvestMovementModule.LookupEvents[lookupHelper].Initialize += onInitialize;
			lookupHelper.Show();
			LookupHarvestMovementModule.LookupEvents[lookupHelper].Initialize -= onInitialize;

			// The cast requires SelectedKeys to still hold a List<Guid> after the lookup closes.
			return new HashSet<Guid>((List<Guid>)lookupHelper.SelectedKeys);
		}

		private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
		{
			var businessResult = new BusinessResult();

			var itemsAdded = CurrentItems.Where(item => item.IsAdded).ToList();
			var itemsModified = CurrentItems.Where(item => item.IsModified).ToList();
			var itemsAddedIds = itemsAdded.Select(item => item.Id).ToList();
			var itemsModifiedIds = itemsModified.Select(item => item.Id).ToList();
			// Deleted invoices come from DeletedEntities, not CurrentItems, yet they are still
			// part of the affected ids that are notified.
			var itemsDeletedIds = DeletedEntities.Select(item => item.Id).ToList();

			var affectedInvoiceIds = new HashSet<Guid>();
			affectedInvoiceIds.UnionWith(itemsAddedIds);
			affectedInvoiceIds.UnionWith(itemsModifiedIds);
			affectedInvoiceIds.UnionWith(itemsDeletedIds);
			SaveHistory.Add(new SaveHistoryRec(itemsAddedIds, itemsModifiedIds, itemsDeletedIds));

			// Only modified invoices contribute supply ids here. The query runs when it is merged
			// into _updatedPickedSupplyIds.
			var pickedHarvestMovements = itemsModified.SelectMany(item => item.StockHarvestInvoiceLines)
				.SelectMany(line => line.Movements)
				.Where(item => item.Destination.SupplyId.HasValue)
				.Select(item => item.Destination.SupplyId.Value);

			_updatedPickedSupplyIds.UnionWith(pickedHarvestMovements);

			SaveAdded(itemsAdded.Select(item => CreateHarvestInvoice(item.UpdatingEntity)).ToList(), businessResult);
			SaveModified(itemsModified.Select(item => CreateHarvestInvoice(item.UpdatingEntity)).ToList(), businessResult);
			SaveDeleted(businessResult);

			// Empty ids are filtered out before notifying, and no notification is sent when no
			// movement was used.
			if (_usedHarvestMovementIds.Count != 0)
			{
				var idsToUpdate = new HashSet<Guid>(_usedHarvestMovementIds.Where(id => id != Guid.Empty));
				InstanceFor(StockDataChangedNotifierDescriptions.InvoicedMovementDescription)
					.Notify(new HarvestMovementEventArgs(idsToUpdate));
			}

			InstanceFor(StockDataChangedNotifierDescriptions.HarvestInvoiceChangedDescription)
				.Notify(new HarvestInvoiceEventArgs(affectedInvoiceIds, new HashSet<Guid>(_updatedPickedSupplyIds.Where(id => id != Guid.Empty))));

			// Notifications are sent before the business result is checked, and the shared sets
			// are cleared whatever the outcome.
			CheckBusinessResult(businessResult);

			_usedHarvestMovementIds.Clear();
			_updatedPickedSupplyIds.Clear();

			e.Success = businessResult.IsSuccess;
		}

		private void Manager_AfterSaveExecuted(object sender, ExecutedEventArgs e)
		{
			// Once saving is done, stock movement visibility is refreshed only for sales invoices.
			UpdateStockMovementsVisibility(CurrentItems.Where(item =>
				item.Description.HarvestInvoiceKindId == HarvestInvoiceKind.Sales).ToList());
		}
	}
}
