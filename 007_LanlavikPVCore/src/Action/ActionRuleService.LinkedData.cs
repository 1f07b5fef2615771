/*
 * CheckLinkedData gathers, across all the actions, the ids of each kind of data they refer to, and
 * has GetUnexistingIds ask CommonRuleService which are missing from the base, with one lookup per
 * kind (eight in all). It then walks the actions, matching their references against those sets.
 * Messages on the action go through AddLinkedDataMessage and SyncActionRuleService, while lost
 * plots get their violation written straight onto the result. All the lookups share one private
 * result, so the first SQL error stops the lookups after it and blocks every warning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// The check of the data the actions a synchronisation brings refer to.
    /// </summary>
    public partial class ActionRuleService
    {
        /// <summary>
        /// Checks that what the actions refer to still stands in the base, each missing reference giving a synchronisation
        /// warning of the kind the action synchronisation sorts the actions by: a deleted operation or harvest year
        /// (DescriptionDataDeleted), supply, equipment or harvest (UnavailableProdFact), third (UnavailableFarmLabor), on
        /// the action; all its plots deleted (AllDeletedPlotsAction) on the action; some of them (DeletedActionPlots) on
        /// each action plot lost, keyed by its PlotId; a deleted growth stage (DeletedActionPlotGrowthStages) on the
        /// action.
        /// </summary>
        /// <param name="actions">The actions to check.</param>
        /// <param name="businessResult">Receives the warnings and the SQL errors.</param>
        public void CheckLinkedData(ActionCollection actions, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(actions, "actions");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");
            // With no actions there is nothing to look up, so no query is run and no message is
            // added.
            if (actions.Count == 0)
            {
                return;
            }

            var commonRuleService = new CommonRuleService();
            var syncActionRuleService = new SyncActionRuleService();
            // This result is kept apart from the caller's so that errors already in the caller's
            // result do not make GetUnexistingIds skip its lookups. Only this run's SQL errors
            // stop the chain.
            var checkResult = new BusinessResult();

            HashSet<Guid> missingOperationIds = GetUnexistingIds(commonRuleService, actions.Select(action => action.ActionDescription.OperationId), "PV.Operation", DataKinds.Database, checkResult);
            HashSet<Guid> missingHarvestYearIds = GetUnexistingIds(commonRuleService, actions.Select(action => action.ActionDescription.HarvestYearId), "PV.HarvestYear", DataKinds.Database, checkResult);
            HashSet<Guid> missingSupplyIds = GetUnexistingIds(commonRuleService, actions.Where(action => action.ActionSupplies != null).SelectMany(action => action.ActionSupplies).Select(item => item.ProdFactId), "PV.Supply", DataKinds.Database, checkResult);
            HashSet<Guid> missingEquipmentIds = GetUnexistingIds(commonRuleService, actions.Where(action => action.ActionEquipments != null).SelectMany(action => action.ActionEquipments).Select(item => item.ProdFactId), "PV.Equipment", DataKinds.Database, checkResult);
            HashSet<Guid> missingHarvestIds = GetUnexistingIds(commonRuleService, actions.Where(action => action.ActionHarvests != null).SelectMany(action => action.ActionHarvests).Select(item => item.ProdFactId), "PV.Harvest", DataKinds.Database, checkResult);
            HashSet<Guid> missingThirdIds = GetUnexistingIds(commonRuleService, actions.Where(action => action.ActionThirds != null).SelectMany(action => action.ActionThirds).Select(item => item.ProdFactId), "PV.Third", DataKinds.Database, checkResult);
            HashSet<Guid> missingPlotIds = GetUnexistingIds(commonRuleService, actions.Where(action => action.ActionPlots != null).SelectMany(action => action.ActionPlots).Select(actionPlot => actionPlot.PlotId), "PV.Plot", DataKinds.Database, checkResult);
            // Only plots that carry a growth stage are counted. The stage ids are looked up under
            // both the Database and Dictionary kinds, whereas the other kinds use Database alone.
            HashSet<Guid> missingGrowthStageIds = GetUnexistingIds(commonRuleService, actions.Where(action => action.ActionPlots != null).SelectMany(action => action.ActionPlots).Where(actionPlot => actionPlot.GrowthStageId.HasValue).Select(actionPlot => actionPlot.GrowthStageId.Value), "PV.GrowthStage", DataKinds.Database | DataKinds.Dictionary, checkResult);
            // After a failed lookup the sets may be empty or partial, so warnings drawn from them
            // could be wrong. Only the errors are passed on.
            if (!checkResult.IsSuccess)
            {
                businessResult.Merge(checkResult);
                return;
            }

            foreach (Common.Action.Action action in actions)
            {
                // A missing operation, a missing harvest year, or both give one
                // DescriptionDataDeleted message, never two.
                if (missingOperationIds.Contains(action.ActionDescription.OperationId) || missingHarvestYearIds.Contains(action.ActionDescription.HarvestYearId))
                {
                    AddLinkedDataMessage(syncActionRuleService, action, BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted, ActionParts.None, businessResult);
                }

                // The else-if chain gives at most one UnavailableProdFact message per action,
                // checking supplies first, then equipments, then harvests. For example, an action
                // missing both a supply and a harvest gets only the Supply message. Thirds are
                // checked on their own below.
                if (action.ActionSupplies != null && action.ActionSupplies.Any(item => missingSupplyIds.Contains(item.ProdFactId)))
                {
                    AddLinkedDataMessage(syncActionRuleService, action, BusinessErrorKindsPV.Sync.ActionRef.UnavailableProdFact, ActionParts.Supply, businessResult);
                }
                else if (action.ActionEquipments != null && action.ActionEquipments.Any(item => missingEquipmentIds.Contains(item.ProdFactId)))
                {
                    AddLinkedDataMessage(syncActionRuleService, action, BusinessErrorKindsPV.Sync.ActionRef.UnavailableProdFact, ActionParts.Equipments, businessResult);
                }
                else if (action.ActionHarvests != null && action.ActionHarvests.Any(item => missingHarvestIds.Contains(item.ProdFactId)))
                {
                    AddLinkedDataMessage(syncActionRuleService, action, BusinessErrorKindsPV.Sync.ActionRef.UnavailableProdFact, ActionParts.Cultivations, businessResult);
                }

                if (action.ActionThirds != null && action.ActionThirds.Any(item => missingThirdIds.Contains(item.ProdFactId)))
                {
                    AddLinkedDataMessage(syncActionRuleService, action, BusinessErrorKindsPV.Sync.ActionRef.UnavailableFarmLabor, ActionParts.Affectation, businessResult);
                }

                // Without this, an action with no plots would give 0 == 0 below and be reported as
                // having all its plots deleted. Such an action also skips the growth stage check.
                if (action.ActionPlots == null || action.ActionPlots.Count == 0)
                {
                    continue;
                }

                List<ActionPlot> deletedActionPlots = action.ActionPlots.Where(actionPlot => missingPlotIds.Contains(actionPlot.PlotId)).ToList();
                // For example, with 3 plots of which 3 are missing, the action gets one
                // AllDeletedPlotsAction message. With 1 of 3 missing, that one plot gets a
                // DeletedActionPlots warning and the action stays.
                if (deletedActionPlots.Count == action.ActionPlots.Count)
                {
                    AddLinkedDataMessage(syncActionRuleService, action, BusinessErrorKindsPV.Sync.ActionRef.AllDeletedPlotsAction, ActionParts.None, businessResult);
                }
                else
                {
                    // Each plot lost carries its own warning, keyed by its plot id, by which the partly deleted actions
                    // are trimmed.
                    foreach (ActionPlot deletedActionPlot in deletedActionPlots)
                    {
                        businessResult.EntitiesRef[deletedActionPlot].IdEntity["PlotId"] = deletedActionPlot.PlotId;
                        businessResult.EntitiesRef[deletedActionPlot].Violations.Add(
                            BusinessErrorKindsPV.Sync.ActionRef.DeletedActionPlots, BusinessViolationLevel.Warning, "Core.Action.Message.GenericActionSyncMessage");
                    }

                    // The growth stages are checked only when some plots remain, since an action
                    // with all its plots deleted already carries its message. The deleted plots
                    // are still scanned here.
                    if (action.ActionPlots.Any(actionPlot => actionPlot.GrowthStageId.HasValue && missingGrowthStageIds.Contains(actionPlot.GrowthStageId.Value)))
                    {
                        AddLinkedDataMessage(syncActionRuleService, action, BusinessErrorKindsPV.Sync.ActionRef.DeletedActionPlotGrowthStages, ActionParts.None, businessResult);
                    }
                }
            }
        }

        /// <summary>The ids of the set not found in the id column of the table (none for an empty set).</summary>
        private static HashSet<Guid> GetUnexistingIds(CommonRuleService commonRuleService, IEnumerable<Guid> ids, string tableName, DataKinds dataKinds, BusinessResult businessResult)
        {
            // Guid.Empty ids are dropped and duplicates removed, so an unset reference never
            // counts as missing. For example, {A, A, Empty} is looked up as {A}.
            List<Guid> idsToCheck = ids.Where(id => id != Guid.Empty).Distinct().ToList();
            // Once the shared result has failed, no further query is sent, and an empty set keeps
            // the caller's loop from matching anything.
            if (idsToCheck.Count == 0 || !businessResult.IsSuccess)
            {
                return new HashSet<Guid>();
            }
            // A null answer from the service is taken as nothing missing.
            return new HashSet<Guid>(commonRuleService.GetUnexistingIds(idsToCheck, tableName, "Id", dataKinds, null, businessResult) ?? new List<Guid>());
        }

        /// <summary>Adds the synchronisation message of the action for the kind of missing data.</summary>
        private static void AddLinkedDataMessage(SyncActionRuleService syncActionRuleService, Common.Action.Action action, int errorKind, ActionParts actionParts, BusinessResult businessResult)
        {
            // Every message uses the same generic message id with the operation shown. Only the
            // error kind and the action part change from one call to another.
            syncActionRuleService.AddBusinessSyncMessage(action, new SyncActionMessageParameters
            {
                MessageId = "Core.Action.Message.GenericActionSyncMessage",
                IsOperationShowing = true,
                ErrorKind = errorKind,
                ActionParts = actionParts
            }, null, businessResult);
        }
    }
}
