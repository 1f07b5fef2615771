/*
 * Adapts the generic PC-format sync to supply inventory entries keyed by Guid. It supplies the
 * load and update filters for the SyncSupplyInventory node, with the entry id as the id attribute.
 * It writes each loaded key into the entity. After loading, it normalizes both added and updated
 * entries into inventory-kind entries. The base class decides when these overrides run; this class
 * only provides the filters and the post-processing.
 */
using System.Collections.Generic;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Mobility;

namespace Lanlavik.PV.Core.Economic.Supply
{
	public class SyncPCFormatSupplyInventoryService : SyncPCFormatServiceBase<SupplyEntry, System.Guid>, ISyncPCFormatSupplyInventoryService
	{
		protected override LoadPCFormatFilter GetLoadPCFormatFilter()
		{
			var filter = new LoadPCFormatFilter
			{
				PCFormatNode = PCFormatNode.SyncSupplyInventory,
				ThresholdConcept = ThresholdConcept.SupplyEntry,
				IdAttributeName = PCFormatSupplyInventoryProperty.EntryId
			};

			return filter;
		}

		protected override UpdatePCFormatFilter GetUpdatePCFormatFilter()
		{
			var filter = new UpdatePCFormatFilter
			{
				PCFormatNode = PCFormatNode.SyncSupplyInventory
			};

			return filter;
		}

		/// <summary>
		/// Writes the key into Id and returns the same instance that was passed in, so the caller
		/// keeps working on that object.
		/// </summary>
		protected override SupplyEntry SetKeyToEntity(SupplyEntry entity, System.Guid key)
		{
			entity.Id = key;
			return entity;
		}

		protected override void CompleteLoadedEntities(IEnumerable<SupplyEntry> addedEntities, IEnumerable<SupplyEntry> updatedEntities, Lanlavik.Data.BusinessResult businessResult)
		{
			CompleteEntities(addedEntities);
			CompleteEntities(updatedEntities);
		}

		private static void CompleteEntities(IEnumerable<SupplyEntry> entities)
		{
			// Every entry is set to the Inventory kind, and its discount, gross amount and comment
			// are cleared. Entries whose ItemSupplyEntries is null get only this description
			// reset.
			foreach (var entry in entities)
			{
				entry.SupplyEntryDescription.SupplyEntryKind = (int)SupplyEntryKind.Inventory;
				entry.SupplyEntryDescription.DiscountAmount = null;
				entry.SupplyEntryDescription.Comment = null;
				entry.SupplyEntryDescription.GrossAmount = null;

				if (entry.ItemSupplyEntries != null)
				{
					foreach (var itemEntry in entry.ItemSupplyEntries)
					{
						// Each item gets a newly generated Guid on every load, along with a zero
						// stock-before value and no price or discount.
						itemEntry.Id = System.Guid.NewGuid();
						itemEntry.StockBeforeEntry = System.Decimal.Zero;
						itemEntry.Price = null;
						itemEntry.PurchaseUnit = false;
						itemEntry.IsUpdatedStock = false;
						itemEntry.DiscountAmount = null;
					}
				}
			}

		}
	}
}
