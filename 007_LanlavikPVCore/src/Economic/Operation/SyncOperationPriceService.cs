/*
 * Connects operation prices to the generic PC sync base. Loading reads prices for the current sync
 * context through the data access service. Added and updated prices both go through the same
 * Update call, and deletions are done by id. CheckDeletedFarmGroups uses the rule service to flag
 * prices whose farm group no longer exists, and returns their ids.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Economic.Operation;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Economic.Operation
{
    public class SyncOperationPriceService :
        SyncPCServiceBase<OperationPrice, OperationPriceCollection, FilterBase>,
        ISyncOperationPriceService
    {
        /// <summary>
        /// Added entities are written with Update, the same call that UpdateEntities uses, each
        /// time wrapped in a new collection.
        /// </summary>
        protected override BusinessResult AddEntities(OperationPriceCollection addedEntities, FilterBase filter) => OperationPriceDalService.Update(new OperationPriceCollection(addedEntities));

        protected override BusinessResult DeleteEntities(List<Guid> deletedEntityIds, FilterBase filter) => OperationPriceDalService.Delete(deletedEntityIds.ToList());

        /// <summary>
        /// Returns the farm-group filter queries for the PV.OperationPrice table, keyed by sync
        /// version.
        /// </summary>
        public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext) =>
            syncContext.GetFarmGroupFilterQueries("PV.OperationPrice", false);

        protected override BusinessResult<OperationPriceCollection> LoadEntities(FilterBase filter)
        {
            // These assignments change the caller's filter object in place, so it keeps the
            // current sync parameters and entity-level info after this call.
            filter.SyncFilter = SyncSqlQueryService.CurrentSyncContext.Parameters;
            filter.FilterInfoLevels = FilterInfoLevels.EntityInfo;
            filter.DefaultFilterSettings = new DefaultFilterSettings();

            BusinessResult<OperationPriceCollection> businessResult = new BusinessResult<OperationPriceCollection>();

            // Value starts as an empty collection, so a failed load returns an empty collection
            // rather than null.
            businessResult.Value = new OperationPriceCollection();

            var result = OperationPriceDalService.SyncLoadOperationsWithPrices(filter);
            businessResult.Merge(result);

            if (businessResult.IsSuccess)
            {
                // The loaded prices are copied into the result only when the merged result is
                // still a success.
                businessResult.Value = new OperationPriceCollection(result.Value);
            }

            return businessResult;
        }

        protected override BusinessResult UpdateEntities(OperationPriceCollection updatedEntities, FilterBase filter) => OperationPriceDalService.Update(new OperationPriceCollection(updatedEntities));

        protected override BusinessResult<List<Guid>> CheckDeletedFarmGroups(OperationPriceCollection entities)
        {
            var result = new BusinessResult<List<Guid>>();
            var syncRuleService = new SyncOperationPriceRuleService();
            // Checks each entity's FarmGroupId against existing farm groups and records a
            // data-deleted error in result for each one found missing.
            syncRuleService.CheckExistingData(entities, item => item.FarmGroupId, new Common.Economic.Operation.SyncOperationPriceMessageParameters()
            {
                MessageId = "Core.Economic.Operation.Message.SyncOperationPriceMessage",
                ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted
            }, EntityName.PVFarmGroup, PropertyName.Id, result);
            // Takes the ids reported with the data-deleted error kind as the list of prices to
            // drop.
            result.Value = new CommonRule().GetViolatedEntityIds(result, PropertyName.Id, BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted);

            return result;
        }
    }
}
