/*
 * Plugs supply inventory entries into the generic PC sync. It names the PV.SupplyEntry table and
 * its Id key, and saves added and updated entries through the supply entry data services. Its farm
 * and linked-data checks delegate to SyncSupplyInventoryRuleService. The farm checks combine the
 * deleted-farm and farm-kind results into one id list. The linked-data check turns
 * DescriptionDataDeleted violations into violated entry ids. Two static helpers provide the
 * farm-group filter queries and the join that ties each entry to its farm.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Sync;
using Lanlavik.PV.Core.Third.Farm;

namespace Lanlavik.PV.Core.Economic.Supply
{
	public class SyncSupplyInventoryService : SyncPCServiceBase<SupplyEntry, SupplyEntryCollection, SupplyEntryFilter>, ISyncSupplyInventoryService
	{
		protected override string TableName
		{
			get
			{
				return "PV.SupplyEntry";
			}
		}

		protected override string TableKey
		{
			get
			{
				return "Id";
			}
		}

		public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
		{
			return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.Farm", true);
		}

		public static string AddJoinCTTable(SyncContext syncContext)
		{
			// Joins on both FarmId and DomainId, so an entry matches only its farm within the same
			// domain.
			return @"   INNER JOIN PV.Farm ON (PV.Farm.FarmId = PV.SupplyEntry.FarmId AND PV.Farm.DomainId = PV.SupplyEntry.DomainId)";
		}

		protected override BusinessResult AddEntities(SupplyEntryCollection addedEntities, SupplyEntryFilter filter)
		{
			var br = new BusinessResult();

			SupplyEntryDalService.Add(addedEntities, br);

			return br;
		}

		protected override BusinessResult UpdateEntities(SupplyEntryCollection updatedEntities, SupplyEntryFilter filter)
		{
			var br = new BusinessResult();

			// Updates only the info levels named in the sync filter, so filter.SyncFilter must be
			// set.
			SupplyEntryDalUpdater.Update(updatedEntities, filter.SyncFilter.SupplyEntryInfoLevels, br);

			return br;
		}

		protected override BusinessResult<List<Guid>> CheckDeletedFarms(SupplyEntryCollection entities)
		{
			var result = new BusinessResult<List<Guid>>();
			result.Value = new List<Guid>();

			var rule = new SyncSupplyInventoryRuleService();
			var br = rule.CheckDeletedFarms(entities);

			result.Merge(br);

			// Ids from both checks are appended to one list, so a farm reported by both checks
			// appears twice.
			if(result.Value != null && br.Value != null)
			{
				result.Value.AddRange(br.Value);
			}

			br = rule.CheckFarmKindConsistency(entities);
			result.Merge(br);

			if (result.Value != null && br.Value != null)
			{
				result.Value.AddRange(br.Value);
			}

			return result;
		}
		protected override BusinessResult<List<Guid>> CheckLinkedData(SupplyEntryCollection entities)
		{
			var result = new BusinessResult<List<Guid>>
			{
				Value = new List<Guid>()
			};
			var rule = new CommonRule();

			var br = new SyncSupplyInventoryRuleService().CheckLinkedData(entities);

			// Results are merged only when there are violations, so a clean check leaves an empty
			// list.
			if (br.HasViolations())
			{
				result.Merge(br);
				result.Value.AddRange(rule.GetViolatedEntityIds(br, "Id", BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted));
			}

			return result;
		}
	}
}
