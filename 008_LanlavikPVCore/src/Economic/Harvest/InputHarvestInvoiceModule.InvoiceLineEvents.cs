/*
 * Event handlers for a harvest invoice module keep three pieces of shared module state in step
 * with user edits to stock lines, delivery lines and stock destinations. Each handler that moves
 * quantity against a harvest movement records the movement in _usedHarvestMovementIds and passes
 * UpdateRemaining a delta per movement, with Units.Harvest for stock lines and Units.Movement for
 * delivery lines. Handlers that touch a supply add its id to _updatedPickedSupplyIds. Replacing a
 * line's movement releases the old quantities first, then rebuilds the movements and charges the
 * new quantities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.IC.Common.Linq;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Harvest.Characteristic;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Economic.Harvest.InputHarvestInvoice;
using Lanlavik.PV.Core.Harvest;
using Lanlavik.PV.Core.Harvest.Characteristic.InputCharacteristic;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Economic.Harvest
{
	public partial class InputHarvestInvoiceModule : PVModule<HarvestInvoiceV, HarvestInvoiceVView>
	{
		#region Stock lines event handlers

		private void StockHarvestInvoiceLine_HarvestIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<StockHarvestInvoiceLine, StockHarvestInvoiceLineView, Guid> e)
		{
			// Old movements are recorded and their quantities returned as negative deltas before
			// Clear below, because after Clear they can no longer be enumerated.
			_usedHarvestMovementIds.UnionWith(e.EntityView.Movements.Select(item => item.MovementId));
			UpdateRemaining(e.EntityView.Movements.Select(item => Tuple.Create(item.MovementId, -item.Quantity)), Units.Harvest);

			var parent = e.EntityView.Parent;

			e.EntityView.Movements.Clear();

			Guid harvestId = e.EntityView.UpdatingEntity.HarvestId;
			// Candidate movements come from the new harvest, limited to the parent invoice's
			// harvest year and farm.
			var movementsToAdd = CreateMovementStocks(harvestId, parent.Description.HarvestYearId, parent.Description.FarmId);
			var filter = new LookupHarvestMovementFilter { IdsToLoad = new HashSet<Guid>(movementsToAdd.Select(item => item.MovementId)) };
			var harvestMvtsIdx = InstanceFor<LookupHarvestMovementDataProvider>(LookupHarvestMovementDataProvider.Description).GetEntities(filter).Value.ToDictionary(item => item.Id);

			// Movements with nothing left, such as a remaining quantity of 0 or less, are dropped.
			movementsToAdd.RemoveAll(item => harvestMvtsIdx[item.MovementId].RemainingQuantity <= 0);

			// Quantities are prefilled only when a user picks the harvest. For other triggers, the
			// quantities CreateMovementStocks set are kept.
			if (e.PropertyChangeTrigger == PropertyChangeTrigger.UserInteraction)
			{
				var harvest = InstanceFor<LookupHarvestDataProvider>(LookupHarvestDataProvider.Description).GetEntity(harvestId);
				var harvestUnit = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(harvest.UnitId);

				foreach (var movementToAdd in movementsToAdd)
				{
					var movementHarvest = harvestMvtsIdx[movementToAdd.MovementId];

					// Remaining quantity is divided by the harvest unit's conversion, so a
					// remaining 1000 with a conversion of 10 gives 100.
					movementToAdd.Quantity = movementHarvest.RemainingQuantity / harvestUnit.Conversion;
				}
			}

			AddMissingCharacteristics(movementsToAdd);

			e.EntityView.Movements.SetValues(movementsToAdd, false);
			e.EntityView.UpdateTotalQuantity();

			// With the movements rebuilt, their quantities are now charged as positive deltas.
			// This mirrors the release at the top of the method.
			_usedHarvestMovementIds.UnionWith(e.EntityView.Movements.Select(item => item.MovementId));
			UpdateRemaining(e.EntityView.Movements.Select(item => Tuple.Create(item.MovementId, item.Quantity)), Units.Harvest);
		}

		private void MovementStock_Quantity_Changed(object sender, UpdatablePropertyChangedEventArgs<MovementStock, MovementStockView, decimal> e)
		{
			_usedHarvestMovementIds.Add(e.EntityView.MovementId);
			// Only the difference is charged, so going from 5 to 8 sends +3 and going from 8 to 5
			// sends -3.
			UpdateRemaining(Tuple.Create(e.EntityView.MovementId, e.CurrentValue - e.OldValue).Yield(), Units.Harvest);
		}

		private void MovementStock_UnitPrice_Changed(object sender, UpdatablePropertyChangedEventArgs<MovementStock, MovementStockView, decimal> e)
		{
			_usedHarvestMovementIds.Add(e.EntityView.MovementId);
			// A supply id is recorded only when the destination has one.
			if (e.EntityView.Destination.SupplyId.HasValue)
			{
				_updatedPickedSupplyIds.Add(e.EntityView.Destination.SupplyId.Value);
			}
		}

		#endregion

		#region Delivery lines event handlers

		private void DeliveryHarvestInvoiceLine_HarvestMovementId_Changed(object sender, UpdatablePropertyChangedEventArgs<DeliveryHarvestInvoiceLine, DeliveryHarvestInvoiceLineView, Guid> e)
		{
			// An empty old id means no movement was linked yet, so there is nothing to give back.
			if (e.OldValue != Guid.Empty)
			{
				UpdateRemaining(Tuple.Create(e.OldValue, -e.EntityView.Quantity).Yield(), Units.Movement);
			}
			_usedHarvestMovementIds.Add(e.OldValue);

			var harvestMvtsProvider = InstanceFor<LookupHarvestMovementDataProvider>(LookupHarvestMovementDataProvider.Description);
			var unitprovider = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription);
			if (e.CurrentValue != Guid.Empty)
			{
				var harvestMvt = harvestMvtsProvider.GetEntity(e.CurrentValue);
				var unit = unitprovider.GetEntity(harvestMvt.UnitId);

				// The flag is held true only while Quantity is prefilled, and is reset right
				// after.
				_skipUpdateRemaining = true;
				// The line takes the whole remaining quantity of the chosen movement, converted by
				// its unit, for example 500 / 1 = 500.
				e.EntityView.Quantity = harvestMvt.RemainingQuantity / unit.Conversion;
				_skipUpdateRemaining = false;

				e.EntityView.UpdateTotalPrice();
				// Totals are recomputed for the line first, then for its parent, so the parent
				// sums the new line total.
				e.EntityView.Parent.UpdateTotalPrice();

				//get characteristics
				var result = ServiceProviderHelper<IInputHarvestInvoiceService>.Instance.LoadCharacteristicsFromMovements(e.CurrentValue.Yield().ToList());
				
				// The business result is checked before result.Value is read. The line's
				// characteristics are then replaced with those of the first returned entry.
				CheckBusinessResult(result);
				e.EntityView.Characteristics.Clear();
				e.EntityView.Characteristics.AddRangeEntity(result.Value.First().Value);
			}

			if (e.CurrentValue != Guid.Empty)
			{
				// The quantity just set is charged to the new movement.
				UpdateRemaining(Tuple.Create(e.CurrentValue, e.EntityView.Quantity).Yield(), Units.Movement);
			}
			_usedHarvestMovementIds.Add(e.CurrentValue);
		}

		private void DeliveryHarvestInvoiceLine_Quantity_Changed(object sender, UpdatablePropertyChangedEventArgs<DeliveryHarvestInvoiceLine, DeliveryHarvestInvoiceLineView, decimal> e)
		{
			_usedHarvestMovementIds.Add(e.EntityView.HarvestMovementId);
			UpdateRemaining(Tuple.Create(e.EntityView.HarvestMovementId, e.CurrentValue - e.OldValue).Yield(), Units.Movement);
		}

		private void DeliveryHarvestInvoiceLine_UnitPrice_Changed(object sender, UpdatablePropertyChangedEventArgs<DeliveryHarvestInvoiceLine, DeliveryHarvestInvoiceLineView, decimal> e)
		{
			_usedHarvestMovementIds.Add(e.EntityView.HarvestMovementId);
		}

		#endregion

		#region Destination stock lines event handlers

		private void MovementStockDestination_SupplyIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<MovementStockDestination, MovementStockDestinationView, Guid?> e)
		{
			if (e.OldValue != null)
			{
				// The old supply and the new supply are both recorded, since moving a destination
				// affects both.
				_updatedPickedSupplyIds.Add(e.OldValue.Value);
			}

			if (e.CurrentValue != null)
			{
				_updatedPickedSupplyIds.Add(e.CurrentValue.Value);
			}

			// A destination whose parent stock movement has zero quantity is kept at zero.
			if (e.EntityView.Parent.Quantity == 0)
			{
				e.EntityView.Quantity = 0;
			}
		}

		private void MovementStockDestination_Quantity_Changed(object sender, UpdatablePropertyChangedEventArgs<MovementStockDestination, MovementStockDestinationView, decimal> e)
		{
			if (e.EntityView.SupplyId.HasValue)
			{
				_updatedPickedSupplyIds.Add(e.EntityView.SupplyId.Value);
			}
		}

		private void MovementStockDestination_FarmId_Changed(object sender, UpdatablePropertyChangedEventArgs<MovementStockDestination, MovementStockDestinationView, Guid> e)
		{
			if (e.EntityView.SupplyId.HasValue)
			{
				_updatedPickedSupplyIds.Add(e.EntityView.SupplyId.Value);
			}
		}

		#endregion

		#region Delete items not in list (no update or RemainingQty)

		private void DeliveryHarvestInvoiceLines_PreviewDeleteItems(object sender, PreviewDeleteItemsEventArgs<DeliveryHarvestInvoiceLineView> e)
		{
			// The entities are captured in the preview, before the delete takes place.
			_deliveryLinesDeleting = e.DeleteItems.Select(item => item.UpdatingEntity).ToList();
		}

		#endregion
	}
}
