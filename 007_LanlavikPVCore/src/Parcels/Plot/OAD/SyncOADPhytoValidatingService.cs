/*
 * Connects OADPhytoValidating records to the generic PC sync pipeline of SyncPCServiceBase. The
 * add, delete, load and update overrides each forward to OADPhytoValidatingDalService with a new
 * BusinessResult, which collects the DAL errors and is returned to the base class. The check
 * overrides use SyncOADPhytoValidatingRuleService for three jobs: mapping incoming records to
 * stored duplicates, listing records whose linked data was deleted, and listing records whose farm
 * was deleted. The static AddJoinCTTable and AddFilterCTTable supply the farm join and the
 * farm-group filter queries for this table.
 */
namespace Lanlavik.PV.Core.Parcels.Plot.OAD
{
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Parcels.Plot.OAD;
    using Lanlavik.PV.Common.Sync;
    using Lanlavik.PV.Sync;
    using System;
    using System.Collections.Generic;

    public class SyncOADPhytoValidatingService : SyncPCServiceBase<OADPhytoValidating, List<OADPhytoValidating>, OADPhytoValidatingFilter>, ISyncOADPhytoValidatingService
    {
        /// <summary>
        /// Table name and key column that the base class works with for this entity.
        /// </summary>
        protected override string TableName => "PV.OADPhytoValidating";

        protected override string TableKey => "Id";

        protected override BusinessResult AddEntities(List<OADPhytoValidating> addedEntities, OADPhytoValidatingFilter filter)
        {
            BusinessResult result = new BusinessResult();

            OADPhytoValidatingDalService.Add(addedEntities, null, result);

            return result;
        }

        protected override BusinessResult DeleteEntities(List<Guid> deletedEntityIds, OADPhytoValidatingFilter filter)
        {
            BusinessResult result = new BusinessResult();

            OADPhytoValidatingDalService.Delete(deletedEntityIds, null, result);

            return result;
        }

        protected override BusinessResult<List<OADPhytoValidating>> LoadEntities(OADPhytoValidatingFilter filter)
        {
            BusinessResult<List<OADPhytoValidating>> result = new BusinessResult<List<OADPhytoValidating>>();

            // The DAL call records its errors in result, and its return value becomes the loaded
            // list.
            result.Value = OADPhytoValidatingDalService.Load(filter, null, result);

            return result;
        }

        protected override BusinessResult UpdateEntities(List<OADPhytoValidating> updatedEntities, OADPhytoValidatingFilter filter)
        {
            BusinessResult result = new BusinessResult();

            OADPhytoValidatingDalService.Update(updatedEntities, null, result);

            return result;
        }

        public static string AddJoinCTTable(SyncContext syncContext)
        {
            return SyncHelper.GetFarmJoin("PV.OADPhytoValidating");
        }

        public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
        {
            // Returns one filter query per SyncVersion, built over PV.Farm.
            return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.Farm", true);
        }

        /// <summary>
        /// Builds a map from each incoming record's Id to the Id of a stored record with the same
        /// farm, harvest year and kind. Example: incoming A that clashes with stored S yields the
        /// entry A.Id to S.Id; records without a clash are left out.
        /// </summary>
        protected override BusinessResult<Dictionary<Guid, Guid>> CheckSwitchableEntities(List<OADPhytoValidating> entities)
        {
            var result = new BusinessResult<Dictionary<Guid, Guid>>();
            result.Value = new Dictionary<Guid, Guid>();
            BusinessResult<Guid> innerResult = null;

            foreach (var item in entities)
            {
                innerResult = SyncOADPhytoValidatingRuleService.CheckOADPhytoValidatingUnicity(item);
                result.Merge(innerResult);
                // Stops at the first failed query; entries collected before the failure stay in
                // Value alongside the error.
                if (!result.IsSuccess)
                {
                    break;
                }

                if (!innerResult.Value.IsNullOrEmpty())
                {
                    // If an incoming Id appears more than once, the first match found is kept.
                    if (!result.Value.ContainsKey(item.Id))
                    {
                        result.Value.Add(item.Id, innerResult.Value);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the Ids of records that have a DescriptionDataDeleted violation. When there are
        /// no violations, the result is successful and the list is empty.
        /// </summary>
        protected override BusinessResult<List<Guid>> CheckLinkedData(List<OADPhytoValidating> entities)
        {
            BusinessResult<List<Guid>> result = new BusinessResult<List<Guid>>();
            result.Value = new List<Guid>();
            BusinessResult innerResult = null;
            CommonRule rule = new CommonRule();

            innerResult = new SyncOADPhytoValidatingRuleService().CheckLinkedData(entities);
            if (innerResult.HasViolations())
            {
                result.Merge(innerResult);
                // Only violations of kind DescriptionDataDeleted are turned into entity Ids.
                result.Value.AddRange(rule.GetViolatedEntityIds(innerResult, "Id", BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted));
            }

            return result;
        }
        /// <summary>
        /// Checks only FarmId against PV.Farm and lists the Ids of records reported with the
        /// FarmDeleted kind. For a null or empty list it returns a result whose Value was never
        /// set.
        /// </summary>
        protected override BusinessResult<List<Guid>> CheckDeletedFarms(List<OADPhytoValidating> entities)
        {
            BusinessResult<List<Guid>> result = new BusinessResult<List<Guid>>();
            if (entities.IsNullOrEmpty())
            {
                return result;
            }

            SyncOADPhytoValidatingRuleService rule = new SyncOADPhytoValidatingRuleService();

            // Violations are written straight into result, so the return value
            // of the call is not needed.
            rule.CheckExistingData(
                entities,
                item => item.FarmId,
                new SyncOADPhytoValidatingMessageParameters
                {
                    MessageId = "Core.Parcels.Plot.OAD.Message.DeletedFarmSyncMessage",
                    ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.FarmDeleted
                },
                tableName: "PV.Farm",
                "FarmId",
                businessResult: result
                );

            // The Ids are collected from result itself, which CheckExistingData filled through its
            // businessResult argument.
            result.Value = new CommonRule().GetViolatedEntityIds(result, "Id", BusinessErrorKindsPV.Sync.CommonRef.FarmDeleted);
            return result;
        }
    }
}
