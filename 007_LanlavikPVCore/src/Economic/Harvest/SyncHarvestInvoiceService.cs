/*
 * Two sync services built on SyncPCServiceBase. SyncHarvestInvoiceService passes harvest invoices
 * straight to HarvestInvoiceDalService. It limits change-tracking queries to invoices whose farm
 * belongs to the synced farm groups. It delegates the deleted-farm and linked-data checks to
 * SyncHarvestInvoiceRuleService and returns the ids of invoices that failed.
 * SyncMovementInvoiceService only loads, and only during a delete sync; its write overrides throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using IEntityCollection = Lanlavik.PV.Common.Economic.Harvest.HarvestInvoiceCollection;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Economic.Harvest
{
	/// <summary>
	/// Implements the <see cref="ISyncHarvestInvoiceService"/>
	/// </summary>
	public class SyncHarvestInvoiceService : SyncPCServiceBase<Common.Economic.Harvest.HarvestInvoice, Common.Economic.Harvest.HarvestInvoiceCollection, Common.BusinessFilter.FilterBase>, ISyncHarvestInvoiceService
	{
		/// <inheritdoc/>
		protected override BusinessResult AddEntities(IEntityCollection addedEntities, Common.BusinessFilter.FilterBase filter)
		{
			BusinessResult res = new BusinessResult();
			// Unlike InputHarvestInvoiceService.Add, no rule check runs here; synced data is
			// checked through CheckDeletedFarms and CheckLinkedData instead.
			HarvestInvoiceDalService.Add(addedEntities, null, res);
			return res;
		}
		/// <inheritdoc/>
		protected override BusinessResult DeleteEntities(List<Guid> deletedEntityIds, Common.BusinessFilter.FilterBase filter)
		{
			BusinessResult res = new BusinessResult();
			HarvestInvoiceDalService.Delete(deletedEntityIds, null, res);
			return res;
		}
		/// <inheritdoc/>
		protected override BusinessResult<IEntityCollection> LoadEntities(Common.BusinessFilter.FilterBase filter)
		{
			BusinessResult<IEntityCollection> res = new BusinessResult<IEntityCollection>();
			HarvestInvoiceDalService.LoadSync(filter, res);
			return res;
		}
		/// <inheritdoc/>
		protected override BusinessResult UpdateEntities(IEntityCollection updatedEntities, Common.BusinessFilter.FilterBase filter)
		{
			BusinessResult res = new BusinessResult();
			HarvestInvoiceDalService.Update(updatedEntities, res);
			return res;
		}

		/// <summary>
		/// Adds the JOIN part of the query
		/// </summary>
		/// <param name="syncContext">Sync context</param>
		public static string AddJoinCTTable(SyncContext syncContext)
		{
			// Joins on DomainId as well as FarmId, so an invoice matches only a farm row of the
			// same domain; the leading line break keeps the fragment apart from the query text it
			// is appended to.
			return "\r\nINNER JOIN PV.Farm ON (PV.Farm.FarmId = PV.HarvestInvoice.FarmId AND PV.Farm.DomainId = PV.HarvestInvoice.DomainId)";
		}

		/// <summary>
		/// Add a restrictive filter specifying data that exist in the target
		/// </summary>
		/// <param name="syncContext">Sync context</param>
		/// <returns>One WHERE mssql queries for each possible version is returned</returns>
		public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
		{
			// Passes PV.Farm, the table joined above, so the farm-group filter applies to the
			// joined farm rows; one query comes back per SyncVersion.
			return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.Farm", false);
		}

		/// <inheritdoc />
		protected override BusinessResult<List<Guid>> CheckDeletedFarms(IEntityCollection entities)
		{
			return new SyncHarvestInvoiceRuleService().CheckDeletedFarms(entities);
		}

		/// <inheritdoc />
		protected override BusinessResult<List<Guid>> CheckLinkedData(IEntityCollection entities)
		{
			// Value starts as an empty list, so callers get a list even when nothing was checked
			// or nothing failed.
			BusinessResult<List<Guid>> businessResult = new BusinessResult<List<Guid>> { Value = new List<Guid>() };
			if (entities.IsNullOrEmpty())
			{
				return businessResult;
			}

			BusinessResult checkBR = new SyncHarvestInvoiceRuleService().CheckLinkedData(entities);
			// Violations are copied only when present, so a clean check adds nothing to the
			// result.
			if (checkBR.HasViolations())
			{
				businessResult.Merge(checkBR);
				// Picks the ids of invoices with a DescriptionDataDeleted violation, which covers
				// missing harvest years, thirds and movements alike.
				businessResult.Value.AddRange(new CommonRule().GetViolatedEntityIds(checkBR, "Id", BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted));
			}
			return businessResult;
		}
	}

	/// <summary>
	/// Implements the <see cref="ISyncMovementInvoiceService"/>
	/// </summary>
	public class SyncMovementInvoiceService : SyncPCServiceBase<Common.Economic.Harvest.MovementInvoice, Common.Economic.Harvest.MovementInvoiceCollection, Common.BusinessFilter.FilterBase>, ISyncMovementInvoiceService
	{
		/// <inheritdoc/>
		protected override BusinessResult AddEntities(Common.Economic.Harvest.MovementInvoiceCollection addedEntities, Common.BusinessFilter.FilterBase filter)
		{
			// Movement invoices are never written by sync; only LoadEntities is implemented.
			throw new NotSupportedException();
		}
		/// <inheritdoc/>
		protected override BusinessResult DeleteEntities(List<Guid> deletedEntityIds, Common.BusinessFilter.FilterBase filter)
		{
			throw new NotSupportedException();
		}
		/// <inheritdoc/>
		protected override BusinessResult<Common.Economic.Harvest.MovementInvoiceCollection> LoadEntities(Common.BusinessFilter.FilterBase filter)
		{
			// Cleared before the action check, so the last entity id is reset even when an empty
			// result is returned.
			SyncSqlQueryService.CurrentLastEntityId = null;
			if (SyncSqlQueryService.CurrentSyncContext.SyncAction != SyncAction.Delete)
			{
				// For any action other than Delete, the result carries no entities.
				return new BusinessResult<Common.Economic.Harvest.MovementInvoiceCollection>();
			}
			// The lines are loaded for the farm groups and harvest years named in the sync filter.
			return HarvestInvoiceLineDalService.LoadSync(filter.SyncFilter.FarmGroupIds, filter.SyncFilter.HarvestYearIds);
		}
		/// <inheritdoc/>
		protected override BusinessResult UpdateEntities(Common.Economic.Harvest.MovementInvoiceCollection updatedEntities, Common.BusinessFilter.FilterBase filter)
		{
			throw new NotSupportedException();
		}
	}
}
