using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Map.ZDH;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Sync;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Map.ZDH
{
    /// <summary>
    /// SyncZDHService asking PC the ZDH
    /// </summary>
    [ServiceModel.Table("PV.Zdh", "ZDHId"),
    CleanUp("PV.ZdhDeleted", "Id", CleanUpCriteriaType.Guid),
    CleanUp("PV.ZdhToDeleted", "Id", CleanUpCriteriaType.Guid, CleanUpParameter.DeleteJustSyncImported),
    SyncParameters("PackageName", "SyncServiceName", "Lanlavik.PV.Core.Map.ZDH", "Lanlavik.PV.Core.Map.ZDH.SyncZDHService")]
    public class SyncZDHService : SyncPCServiceBase<Common.Map.ZDH.ZDH, ZDHCollection, FilterBase>, ISyncZDHService
    {
        /// <summary>
        /// Overridden method used to retrieve the entities corresponding to the filter.
        /// </summary>
        /// <param name="filter">The filter used to retrive entity</param>
        protected override BusinessResult<ZDHCollection> LoadEntities(FilterBase filter)
        {
            return ZDHDalService.Load(filter);
        }

        /// <summary>
        /// Verify the existence of the farm to which the ZDHs are linked.
        /// </summary>
        /// <param name="entities">The collection of ZDHs.</param>
        /// <returns>
        /// Returns a <see cref="BusinessResult{List{Guid}}">BusinessResult</see>
        /// containing the unique identifiers of the ZDHs whose linked farm does not exist locally, and the violations which can occur during the check process.
        /// </returns>
        protected override BusinessResult<List<Guid>> CheckDeletedFarms(ZDHCollection entities)
        {
            // The list of ids is only added to when violations are found, so it is empty when
            // every farm exists.
            var result = new BusinessResult<List<Guid>>();
            BusinessResult currentBr = new BusinessResult();

            if (entities.Any())
            {
                SyncZDHRuleService syncZDHRuleService = new SyncZDHRuleService();
                // Each zone's FarmId is checked against PV.Farm.FarmId, and any zone whose farm is
                // missing is tagged with a FarmDeleted violation.
                syncZDHRuleService.CheckExistingData(entities, item => item.FarmId, new SyncZDHMessageParameters() { MessageId = "Core.Map.ZDH.Message.DeletedZDHFarmSyncMessage", ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.FarmDeleted }, "PV.Farm", "FarmId", currentBr);
                if (currentBr.HasViolations()) // Have to ignore the current entity for synchronization
                {
                    result.Merge(currentBr);
                    // Only the ids tagged FarmDeleted are picked out, so those zones are skipped
                    // during sync while the rest go ahead.
                    result.Value.AddRange(new CommonRule().GetViolatedEntityIds(currentBr, "Id", BusinessErrorKindsPV.Sync.CommonRef.FarmDeleted));
                }
            }

            return result;
        }

        /// <summary>
        /// Check linked entities of the Addins PC entities.
        /// </summary>
        /// <param name="entities">The Addins PC entities to check.</param>
        /// <returns>The result of linked entitites check.</returns>
        protected override BusinessResult<List<Guid>> CheckLinkedData(ZDHCollection entities)
        {
            var result = new BusinessResult<List<Guid>>();

            BusinessResult currentBr = new BusinessResult();
            if (entities.Any())
            {
                SyncZDHRuleService syncZDHRuleService = new SyncZDHRuleService();
                // The harvest year is checked against PV.HarvestYear.Id, and the
                // DescriptionDataDeleted kind ties the message to the zone number.
                syncZDHRuleService.CheckExistingData(entities, item => item.HarvestYearId, new SyncZDHMessageParameters() { MessageId = "Core.Map.ZDH.Message.DeletedZDHHarvestYearSyncMessage", ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, "PV.HarvestYear", "Id", currentBr);
                if (currentBr.HasViolations()) // Have to ignore the current entity for synchronization
                {
                    result.Merge(currentBr);
                    // Zones whose harvest year no longer exists are returned so the sync leaves
                    // them out.
                    result.Value.AddRange(new CommonRule().GetViolatedEntityIds(currentBr, "Id", BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted));
                }
            }

            return result;
        }

        /// <summary>
        /// Overridden methods used to check the entities which can be switched into another entity
        /// and also retrieves the existing entities to which the new entities are switched.
        /// </summary>
        /// <param name="entities">The entities used for merge process</param>
        /// <returns>Returns a <see cref="BusinessResult{Dictionary{Guid,Guid}}">BusinessResult</see>
        /// The key corresponds to a new entity pushed by the after-sales service, the value corresponds to the existing entity
        /// to which the switched entities will be linked.
        ///</returns>
        protected override BusinessResult<Dictionary<Guid, Guid>> CheckSwitchableEntities(ZDHCollection entities)
        {
            BusinessResult<Dictionary<Guid, Guid>> returnedBr = new BusinessResult<Dictionary<Guid, Guid>>();

            returnedBr.Value = new Dictionary<Guid, Guid>();
            foreach (Common.Map.ZDH.ZDH zDH in entities)
            {
                BusinessResult<Guid> intermediateResult = ZDHRuleService.CheckUnicity(zDH);
                // An empty result means the zone is unique and not switched; the first match wins
                // when an id repeats.
                if (!intermediateResult.Value.IsNullOrEmpty() && !returnedBr.Value.ContainsKey(zDH.Id))
                {
                    returnedBr.Value.Add(zDH.Id, intermediateResult.Value);
                }
            }

            return returnedBr;
        }

        protected override BusinessResult AddEntities(ZDHCollection addedEntities, FilterBase filter)
        {
            return ZDHDalService.Add(addedEntities);
        }

        /// <summary>
        /// Updates from the remote side are accepted without writing anything, so existing zones
        /// keep their local values.
        /// </summary>
        protected override BusinessResult UpdateEntities(ZDHCollection updatedEntities, FilterBase filter)
        {
            return new BusinessResult();
        }

        protected override BusinessResult DeleteEntities(List<Guid> deletedEntityIds, FilterBase filter)
        {
            // This overwrites the caller's filter Ids, so the filter is changed for any later use.
            filter.Ids = new HashSet<Guid>(deletedEntityIds);
            return ZDHDalService.Delete(filter);
        }

        /// <summary>
        /// Add join for Zdh table.
        /// </summary>
        /// <param name="syncContext">The synchronisation context</param>
        /// <returns>The SQL script to link the table Zdh with the farm table.</returns>
        [SyncJoin(typeof(SyncZDHService), "PV.Zdh", "Add left join")]
        public static string AddJoinCTTable(SyncContext syncContext)
        {
            // The join links PV.Zdh to the farm so the farm-group filter below can apply.
            return SyncHelper.GetFarmJoin("PV.Zdh");
        }

        /// <summary>
        /// Add the farm group filters for Zdh table.
        /// </summary>
        /// <param name="syncContext">The synchronisation context.</param>
        /// <returns>The SQL script used to filter.</returns>
        [SyncFilter(typeof(SyncZDHService), "PV.Zdh", @"")]
        public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
        {
            // The filter is built on PV.Farm, so zones sync only for farms in the context's farm
            // groups.
            return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.Farm", false);
        }
    }
}
