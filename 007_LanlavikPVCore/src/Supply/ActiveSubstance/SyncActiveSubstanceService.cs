/*
 * Runs the active substance part of the PC to PV synchronization by filling the hooks of the
 * generic SyncPCServiceBase. Loading, deleting, updating, adding and switching are passed straight
 * to ActiveSubstanceDalService. The check hooks combine ActiveSubstanceRuleService and
 * SyncActiveSubstanceRuleService. CheckLinkedData returns the Ids of substances whose ceilings
 * point to deleted crops. CheckUnicity returns the substances it renamed to remove name clashes.
 * CheckSwitchableEntities maps each substance to an existing substance with the same name and
 * national identifier. How these results are combined, and in what order the hooks run, is decided
 * by the base class.
 */
#region Using Directives

using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Supply.ActiveSubstance;
using Lanlavik.PV.Common.Supply.Seed;
using Lanlavik.PV.Sync;
using System;
using System.Collections.Generic;
using System.Linq;

#endregion Using Directives

namespace Lanlavik.PV.Core.Supply.ActiveSubstance
{
    /// <summary>
    /// Class SyncActiveSubstanceService.
    /// </summary>
    public class SyncActiveSubstanceService
        : SyncPCServiceBase<
            Common.Supply.ActiveSubstance.ActiveSubstance,
            ActiveSubstanceCollection,
            ActiveSubstanceFilter>,
        ISyncActiveSubstanceService
    {
        /// <summary>
        /// Loads the entities.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns>BusinessResult&lt;TEntityCollection&gt;.</returns>
        protected override BusinessResult<ActiveSubstanceCollection> LoadEntities(ActiveSubstanceFilter filter)
        {
            return ActiveSubstanceDalService.LoadActiveSubstances(filter);
        }

        /// <summary>
        /// Checks the linked data.
        /// </summary>
        /// <param name="entities">The entities.</param>
        /// <returns>BusinessResult&lt;List&gt;GuidGuid&lt;&gt;&gt;.</returns>
        // Check linked data for PC to PV synchronization
        protected override BusinessResult<List<Guid>> CheckLinkedData(ActiveSubstanceCollection entities)
        {
            // Value starts as an empty list, so a run with no violations returns an empty list
            // rather than null.
            BusinessResult<List<Guid>> result = new BusinessResult<List<Guid>>();
            result.Value = new List<Guid>();

            BusinessResult localResult = null;
            CommonRule commonRule = new CommonRule();
            SyncActiveSubstanceRuleService syncActiveSubstanceRuleService = new SyncActiveSubstanceRuleService();

            // check active substance deleted ceilings
            localResult = syncActiveSubstanceRuleService.CheckLinkedData(entities);
            // Violations are merged into the result only when there are some, so a clean check
            // leaves the result untouched.
            if (localResult.HasViolations())
            {
                result.Merge(localResult);
                // The violated Ids are ceiling Ids. Each one is traced back to the substance that
                // owns that ceiling; First throws if no substance in the collection holds the
                // ceiling.
                foreach (Guid ceilingId in commonRule.GetViolatedEntityIds(localResult, "Id", BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted))
                {
                    Guid activeSubstanceId = entities.First(activeSubstance => activeSubstance.Ceilings != null && activeSubstance.Ceilings.FirstOrDefault(ceiling => ceiling.Id == ceilingId) != null).Id;

                    // One substance can own several ceilings that point to deleted crops, for
                    // example two ceilings on the same substance give two violated Ids but only
                    // one entry here.
                    if (!result.Value.Contains(activeSubstanceId))
                    {
                        result.Value.Add(activeSubstanceId);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Checks the unicity.
        /// </summary>
        /// <param name="entities">The entities.</param>
        /// <returns>BusinessResult&lt;TEntityCollection&gt;.</returns>
        // Check unicity for PC to PV synchronization
        protected override BusinessResult<ActiveSubstanceCollection> CheckUnicity(ActiveSubstanceCollection entities)
        {
            BusinessResult localResult = null;
            BusinessResult<ActiveSubstanceCollection> result = new BusinessResult<ActiveSubstanceCollection>();
            result.Value = new ActiveSubstanceCollection();
            BusinessResult<Common.Supply.ActiveSubstance.ActiveSubstance> localActiveSubstanceResult = null;
            CommonRule commonRule = new CommonRule();
            SyncActiveSubstanceRuleService syncActiveSubstanceRuleService = new SyncActiveSubstanceRuleService();

            // Every rule violation from the batch check goes into localResult; the two branches
            // below separate unicity clashes from all other errors.
            localResult = ActiveSubstanceRuleService.CheckActiveSubstancesUnicity(entities);
            // When any error other than unicity is present, the whole localResult is merged,
            // unicity violations included.
            if (localResult.AllViolationsExcept(BusinessErrorKindsPV.FieldRef.Unicity).Count > 0)
            {
                result.Merge(localResult);
            }
            // Unicity clashes are not left as errors; each clashing substance is handed to
            // SetActiveSubstanceUnicity to get a unique name within the batch.
            if (localResult.HasViolations(BusinessErrorKindsPV.FieldRef.Unicity))
            {
                foreach (Guid activeSubstanceId in commonRule.GetViolatedEntityIds(localResult, "Id", BusinessErrorKindsPV.FieldRef.Unicity))
                {
                    Common.Supply.ActiveSubstance.ActiveSubstance activeSubstance = entities.First(item => item.Id == activeSubstanceId);

                    localActiveSubstanceResult = ActiveSubstanceRuleService.SetActiveSubstanceUnicity(activeSubstance, entities);
                    // The result of each rename is merged whether it succeeded or not, so a failed
                    // rename adds its violations to the returned result.
                    result.Merge(localActiveSubstanceResult);
                    if (localActiveSubstanceResult.IsSuccess)
                    {
                        // Only successfully renamed substances are returned, each with a
                        // RenamedExisting sync message. That message is built by
                        // SyncActiveSubstanceRuleService.GetSyncMessage and carries the substance
                        // name; the connection is passed as null.
                        result.Value.Add(activeSubstance);
                        syncActiveSubstanceRuleService.AddBusinessSyncMessage(activeSubstance, new SyncActiveSubstanceMessageParameters() { MessageId = "Core.Supply.ActiveSubstance.Message.SyncActiveSubstanceMessage", ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.RenamedExisting }, null, result);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Checks the switchable entities.
        /// </summary>
        /// <param name="entities">The entities.</param>
        /// <returns>BusinessResult&lt;Dictionary&gt;Guid, Guid&gt;&gt;.</returns>
        // Check switchable entities for PC to PV synchronization
        protected override BusinessResult<Dictionary<Guid, Guid>> CheckSwitchableEntities(ActiveSubstanceCollection entities)
        {
            BusinessResult<Dictionary<Guid, Guid>> result = new BusinessResult<Dictionary<Guid, Guid>>();
            // The dictionary maps the Id of an incoming substance to the Id of the existing
            // substance with the same name and national identifier.
            result.Value = new Dictionary<Guid, Guid>();
            BusinessResult<Guid> localNearlySameActiveSubstanceIdResult = null;
            SyncActiveSubstanceRuleService syncActiveSubstanceRuleService = new SyncActiveSubstanceRuleService();

            // Check if another active substance already has the same name and national identifier
            foreach (var activeSubstance in entities)
            {
                // Each substance runs its own database query, so a batch of n substances runs n
                // queries.
                localNearlySameActiveSubstanceIdResult = syncActiveSubstanceRuleService.CheckActiveSubstanceUnicity(activeSubstance);
                result.Merge(localNearlySameActiveSubstanceIdResult);

                // The first failure stops the loop; the remaining substances are not checked, and
                // the dictionary built so far is returned along with the errors.
                if (!result.IsSuccess)
                    break;

                // The found Id is added only when IsNullOrEmpty reports false for it, and only
                // once for each incoming Id, so a repeated substance Id does not make Add throw.
                if (!localNearlySameActiveSubstanceIdResult.Value.IsNullOrEmpty() && !result.Value.ContainsKey(activeSubstance.Id))
                {
                    result.Value.Add(activeSubstance.Id, localNearlySameActiveSubstanceIdResult.Value);
                }
            }

            return result;
        }
        
        /// <summary>
        /// Deletes the entities.
        /// </summary>
        /// <param name="deletedEntityIds">The deleted entity ids.</param>
        /// <param name="filter">The filter.</param>
        /// <returns>BusinessResult.</returns>
        // Database update methods for PC to PV synchronization
        protected override BusinessResult DeleteEntities(List<Guid> deletedEntityIds, ActiveSubstanceFilter filter)
        {
            return ActiveSubstanceDalService.DeleteActiveSubstances(deletedEntityIds, filter);
        }

        /// <summary>
        /// Updates the entities.
        /// </summary>
        /// <param name="updatedEntities">The updated entities.</param>
        /// <param name="filter">The filter.</param>
        /// <returns>BusinessResult.</returns>
        protected override BusinessResult UpdateEntities(ActiveSubstanceCollection updatedEntities, ActiveSubstanceFilter filter)
        {
            return ActiveSubstanceDalService.UpdateActiveSubstances(updatedEntities, filter);
        }

        /// <summary>
        /// Adds the entities.
        /// </summary>
        /// <param name="addedEntities">The added entities.</param>
        /// <param name="filter">The filter.</param>
        /// <returns>BusinessResult.</returns>
        protected override BusinessResult AddEntities(ActiveSubstanceCollection addedEntities, ActiveSubstanceFilter filter)
        {
            return ActiveSubstanceDalService.AddActiveSubstances(addedEntities, filter);
        }

        /// <summary>
        /// Switches the entities.
        /// </summary>
        /// <param name="switchedEntityIds">The switched entity ids.</param>
        /// <param name="filter">The filter.</param>
        /// <returns>BusinessResult.</returns>
        protected override BusinessResult SwitchEntities(Dictionary<Guid, Guid> switchedEntityIds, ActiveSubstanceFilter filter)
        {
            // The filter is not passed on; the switch uses only the Id pairs.
            return ActiveSubstanceDalService.SwitchActiveSubstances(switchedEntityIds);
        }
    }
}
