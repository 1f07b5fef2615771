/*
 * Keeps action supports and their plots consistent after an action changes, in the partial
 * ActionDalService class. UpdateThirdsInMultiUsers and UpdateEquipmentsInMultiUsers rebuild
 * per-plot third and equipment quantities for one action and mark the work as done through a
 * shared ActionInfoLevels flag. DeleteUnexistingActionPlots removes stored supports that an action
 * no longer lists and can turn the linked guidances into free ones through DeleteGuidances. The
 * UpdatePlots overloads then narrow the actions to support ids, recompute crop dates in their own
 * transaction, refresh realized yield, and may rerun the fertilizing calculation.
 */
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Guidance;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Guidance;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Rules;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Transactions;

namespace Lanlavik.PV.Core.Action
{
    public partial class ActionDalService
    {
        /// <summary>
        /// Loads thirds for every action in multiUsersActions, then rebuilds the third supports of
        /// the given action so there is one per plot. The flag is passed by ref and is set only
        /// when the action has thirds and loading succeeded. An action with no thirds leaves the
        /// flag clear, so a later call loads them again.
        /// </summary>
        private static BusinessResult UpdateThirdsInMultiUsers(ref ActionInfoLevels actionInfoLevels, Connect connect, Common.Action.Action action, Dictionary<Guid, global::Lanlavik.PV.Common.Action.Action> multiUsersActions, decimal totalWorkedSurface)
        {
            var busResult = new BusinessResult();
            if ((actionInfoLevels & ActionInfoLevels.ActionThirds) != ActionInfoLevels.ActionThirds)
            {
                //Charge toutes les ActionThirds
                LoadActionThirds(multiUsersActions, connect, busResult);
                //Calcul des champs réalisés
                if (action.ActionThirds != null && action.ActionThirds.Any() && busResult.IsSuccess)
                {
                    foreach (var actionThird in action.ActionThirds)
                    {
                        // Both old totals are read before the collection is replaced on the next
                        // step, because afterwards they would sum to 0. For example, supports
                        // holding 4 and 6 give 10, and that 10 is what the rules receive.
                        var oldTotalQuantity = actionThird.ActionSupportProdFacts.Sum(item => item.Quantity);
                        var oldPieceWorkQuantity = actionThird.ActionSupportProdFacts.Sum(item => item.PieceWorkQuantity);

                        // One zero-quantity support per plot of the action, carrying the third's
                        // ProdFactId, so supports for plots that were removed disappear and new
                        // plots get a row.
                        actionThird.ActionSupportProdFacts = new ActionSupportProdFactCollection<ActionSupportThird>();
                        foreach (var actionPlot in action.ActionPlots)
                        {
                            actionThird.ActionSupportProdFacts.Add(new ActionSupportThird
                            {
                                ProdFactId = actionThird.ProdFactId,
                                SupportId = actionPlot.SupportId,
                                Quantity = 0
                            });
                        }

                        // The new zero rows are refilled from the previous totals and
                        // totalWorkedSurface. Quantity goes through the instance rule and
                        // piece-work quantity through the static rule.
                        new ActionRule().UpdateActionSupportProdFactsQuantity(action, actionThird.ActionSupportProdFacts, totalWorkedSurface, oldTotalQuantity);
                        ActionRule.UpdatePieceWorkQuantity(action, actionThird.ActionSupportProdFacts, totalWorkedSurface, oldPieceWorkQuantity);
                    }

                    // Setting the bit makes a later call with the same flags skip both the reload
                    // and the recomputation.
                    actionInfoLevels |= ActionInfoLevels.ActionThirds;
                }
            }

            return busResult;
        }

        /// <summary>
        /// Does the same as the thirds version but for equipments, and keeps only the plain
        /// quantity total, with no piece-work quantity.
        /// </summary>
        private static BusinessResult UpdateEquipmentsInMultiUsers(ref ActionInfoLevels actionInfoLevels, Connect connect, Common.Action.Action action, Dictionary<Guid, global::Lanlavik.PV.Common.Action.Action> multiUsersActions, decimal totalWorkedSurface)
        {
            var busResult = new BusinessResult();
            if ((actionInfoLevels & ActionInfoLevels.ActionEquipments) != ActionInfoLevels.ActionEquipments)
            {
                //Charge toutes les ActionEquipments
                LoadActionEquipments(multiUsersActions, connect, busResult);
                //Calcul des champs réalisés
                if (action.ActionEquipments != null && action.ActionEquipments.Any() && busResult.IsSuccess)
                {
                    foreach (var actionEquipment in action.ActionEquipments)
                    {
                        // Captured before the supports are replaced by zero rows, since it is the
                        // only trace of the previous total.
                        var oldTotalQuantity = actionEquipment.ActionSupportProdFacts.Sum(item => item.Quantity);

                        actionEquipment.ActionSupportProdFacts = new ActionSupportProdFactCollection<ActionSupportEquipment>();
                        foreach (var actionPlot in action.ActionPlots)
                        {
                            actionEquipment.ActionSupportProdFacts.Add(new ActionSupportEquipment
                            {
                                ProdFactId = actionEquipment.ProdFactId,
                                SupportId = actionPlot.SupportId,
                                Quantity = 0
                            });
                        }

                        new ActionRule().UpdateActionSupportProdFactsQuantity(action, actionEquipment.ActionSupportProdFacts, totalWorkedSurface, oldTotalQuantity);
                    }

                    // Set only when the action has equipments and loading succeeded, as for
                    // thirds.
                    actionInfoLevels |= ActionInfoLevels.ActionEquipments;
                }
            }

            return busResult;
        }

        /// <summary>
        /// Permet de savoir s'il y a des modifications sur les parcelles de l'activité qui sont stockés en base
        /// </summary>
        /// <param name="action"></param>
        /// <param name="connect"></param>
        /// <returns></returns>
        private static bool IsSamePlotsInDB(ActionFilter actionFilter, Connect connect, global::Lanlavik.PV.Common.Action.Action action, BusinessResult currentBr)
        {
            // A temporary dictionary holding a bare action with the same id lets LoadActionPlots
            // fill in the stored plots without touching the caller's action. Any load failure is
            // recorded in currentBr.
            var multiUsersActions = new Dictionary<Guid, Common.Action.Action> { [action.Id] = new Common.Action.Action { Id = action.Id } };
            //on récupère les parcelles
            LoadActionPlots(multiUsersActions, actionFilter, connect, currentBr);
            var dbPlotsIds = multiUsersActions[action.Id].ActionPlots.Select(item => item.SupportId);
            var plotsIds = action.ActionPlots.Select(item => item.SupportId);
            var dbPlotsWorkedSurface = multiUsersActions[action.Id].ActionPlots.Sum(ws => ws.WorkedSurface);
            var plotsWorkedSurface = action.ActionPlots.Sum(ws => ws.WorkedSurface);

            // The cheaper surface check runs first. For example, stored surfaces 1.5 + 2.0 = 3.5
            // against a new 3.0 return false at once.
            if (dbPlotsWorkedSurface != plotsWorkedSurface)
                return false;

            // The comparison depends on order. Stored [A, B] against [B, A] with equal surfaces
            // still returns false.
            return plotsIds.SequenceEqual(dbPlotsIds);
        }

        /// <summary>
        /// Deletes stored ActionSupport rows that no longer match a plot of any given action, all
        /// in one transaction. It does nothing unless ActionPlots is set in actionInfoLevels.
        /// </summary>
        private static BusinessResult DeleteUnexistingActionPlots(ActionCollection actions, ActionFilter actionFilter, Connect connect, ActionInfoLevels actionInfoLevels)
        {
            var br = new BusinessResult();

            if ((actionInfoLevels & ActionInfoLevels.ActionPlots) == ActionInfoLevels.ActionPlots)
            {
                Dictionary<Guid, List<Guid>> guidanceFarmHarvestYearIds = null;
                // Guidance links are read before any delete, while the supports still exist, so
                // that they can be converted afterwards. Database-only filtering skips this step.
                if (actionFilter.FilterInfoLevels != FilterInfoLevels.OnlyUseDatabase)
                    guidanceFarmHarvestYearIds = GetGuidanceFarmHarvestYearIds(actions.Select(item => item.Id).ToList(), connect);

                if (actions?.Count > 0)
                {
                    // The scope option comes from the caller's connection. The scope is completed
                    // only when no violations were recorded, so otherwise the delete is rolled
                    // back.
                    using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
                    {
                        Connect connectLocal = null;
                        try
                        {
                            connectLocal = DalHelper.GetConnectLocal(connect);

                            // Scopes the delete to actions present in the table parameter and
                            // removes rows with no matching (ActionId, SupportId, DomainId). For
                            // example, stored S1, S2, S3 against a table with S1 and S2 deletes
                            // S3. An action that adds no rows to the table is left untouched.
                            var queryActionSupportDelete = @"
                            DELETE PV.ActionSupport
                            FROM PV.ActionSupport ASupport
                            LEFT OUTER JOIN @ActionSupportResults ASR ON ASupport.ActionId = ASR.ActionId AND ASupport.SupportId = ASR.SupportId AND ASupport.DomainId = ASR.DomainId
                            WHERE ASupport.ActionId in (SELECT ActionId FROM @ActionSupportResults) AND ASR.ActionId IS NULL; ";

                            // The ratio converts plot surfaces into the stored unit while the
                            // table is filled. Errors from this step go into br and later block
                            // the commit.
                            decimal surfaceUnitRatio = ComputeSurfaceUnitRatio(actionFilter, connect, br);
                            using (DataTable wlpActionSupport = ActionSupportsTable.Create())
                            {
                                foreach (var action in actions)
                                {
                                    // All actions go into one table so that a single statement
                                    // handles every action.
                                    FillActionSupportDataTable(wlpActionSupport, action.ActionPlots, surfaceUnitRatio, false);
                                }

                                using (var cmd = connectLocal.CreateSqlCommand(queryActionSupportDelete))
                                {
                                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    cmd.Parameters.Add(SqlQueryService.CreateDataTableParameter("@ActionSupportResults", "PV.ActionSupportTableType", wlpActionSupport));
                                    cmd.ExecuteNonQuery();
                                }

                            }
                            // Si l'on a supprimé des achats d'interventions liées à des parcelles qui n'existaient plus, on démarque toutes les interventions liées à ces parcelles en intervention libre.
                            if (br.AllViolations(BusinessErrorKindsPV.EntityRef.NotExistError)?.Count() > 0)
                                br.Merge(DeleteGuidances(actionFilter, guidanceFarmHarvestYearIds, connectLocal));
                        }
                        catch (SqlException)
                        {
                            // Records the flags and result state as a trace event and rethrows, so
                            // the caller still sees the SqlException and the scope is not
                            // completed.
                            TraceEventParameters trackParam = new TraceEventParameters();
                            trackParam.SetProperty("ActionInfoLevels", actionInfoLevels.ToString());
                            trackParam.SetProperty("BusinessResultStatus", br.IsSuccess.ToString());
                            trackParam.SetProperty("BusinessResultViolationNumber", br.Violations?.Count.ToString());
                            Lanlavik.Diagnostics.Trace.TrackEvent("Plante_DeleteUnexistingActionPlots", trackParam);
                            throw;
                        }
                        finally
                        {
                            // The local connection is released whether or not the delete threw.
                            DalHelper.DisposeConnectLocal(connectLocal, connect);
                        }
                        if (!br.HasViolations())
                            transactionScope.Complete();
                    }
                }
            }

            return br;
        }

        /// <summary>
        /// Turns each linked guidance into a free guidance and then deletes the guidances collected
        /// so far. It does nothing for database-only filtering or when no links were loaded, apart
        /// from the final delete call, which still runs with an empty list.
        /// </summary>
        private static BusinessResult DeleteGuidances(ActionFilter actionFilter, Dictionary<Guid, List<Guid>> guidanceFarmHarvestYearIds, Connect connectLocal)
        {
            var br = new BusinessResult();
            if (actionFilter.FilterInfoLevels != FilterInfoLevels.OnlyUseDatabase)
            {
                var guidanceDalService = new GuidanceDalService();

                var guidanceIds = new List<Guid>();
                if (guidanceFarmHarvestYearIds != null)
                {
                    foreach (KeyValuePair<Guid, List<Guid>> item in guidanceFarmHarvestYearIds)
                    {
                        guidanceIds.Add(item.Key);

                        // The first and second entries of each list are passed as they stand, so
                        // every list must hold at least two items.
                        var result = guidanceDalService.ConvertGuidanceToFreeGuidance(item.Key, item.Value[0], item.Value[1], connectLocal);
                        br.Merge(result);
                        // A level-one violation stops the loop. Guidances converted before that
                        // point are still passed to the delete below.
                        if (br.HasViolations(Lanlavik.Data.BusinessViolationLevel.Level_1))
                            break;
                    }
                }

                // Runs with the same filter level and sync filter as the action filter. Its result
                // is merged with the conversion results.
                var wineGrowingResult = guidanceDalService.DeleteGuidances(new GuidanceFilter { FilterInfoLevels = actionFilter.FilterInfoLevels, SyncFilter = actionFilter.SyncFilter }, guidanceIds, connectLocal);
                br.Merge(wineGrowingResult);
            }

            return br;
        }

        /// <summary>
        /// Updates plots given directly by support id. An empty list returns an empty result at
        /// once, and a null list is not checked here.
        /// </summary>
        private BusinessResult UpdatePlots(List<Guid> supportIds, ActionFilter actionFilter, Connect connect)
        {
            var businessResult = new BusinessResult();

            if (supportIds.Count == 0)
                return businessResult;

            // Action calculation is on by default when no filter is given and is turned off only
            // by IsCalcActionsDisabled.
            UpdatePlotDates(supportIds, actionFilter == null || !actionFilter.IsCalcActionsDisabled, connect, businessResult);

            UpdatePlotRealizedYield(supportIds, connect, businessResult);

            return businessResult;
        }

        /// <summary>
        /// Accepts actions instead of ids and throws on a null list.
        /// </summary>
        private BusinessResult UpdatePlots(IList<global::Lanlavik.PV.Common.Action.Action> actions, ActionFilter actionFilter, Connect connect)
        {
            ParameterHelper.CheckNullParameter(actions, nameof(actions));

            var busResult = new BusinessResult();

            UpdatePlotDates(actions, actionFilter == null || !actionFilter.IsCalcActionsDisabled, connect, busResult);

            // Yield is refreshed for the distinct plots of every action, whatever its status. Date
            // updates use a narrower set, chosen in the next method.
            UpdatePlotRealizedYield(actions.Where(x => x.ActionPlots != null).SelectMany(item => item.ActionPlots).Select(item => item.SupportId).Distinct().ToList(), connect, busResult);

            return busResult;
        }

        /// <summary>
        /// Keeps only the plots whose crop dates can depend on the given actions before delegating
        /// to the id-based overload.
        /// </summary>
        private void UpdatePlotDates(IList<global::Lanlavik.PV.Common.Action.Action> actions, bool calcActions, Connect conn, BusinessResult br)
        {
            var operationFilter = new LookupOperationFilter();
            operationFilter.LoadingLevel = LoadingLevel.Light;
            // Operations are loaded once, lightly, for the set of operation ids, so each action
            // can be checked against its operation without a query per action.
            operationFilter.IdsToLoad = new HashSet<Guid>(actions.Select(item => item.ActionDescription.OperationId));
            operationFilter.DataKinds = DataKinds.MandatoryParentsLabels;
            var operations = LoadListService.LoadOperations(operationFilter, conn, out var newBr).ToDictionary<LookupOperation, Guid>(item => item.Id);
            br.Merge(newBr);
            // An action counts only if it is Done or Scheduled, its operation is a harvest or is
            // flagged harvest-visible, and it has plots. Duplicate plots across actions are kept
            // once.
            var supportIds = actions.Where(item => item.ActionDescription.ActionStatusId == ActionStatus.Done || item.ActionDescription.ActionStatusId == ActionStatus.Scheduled)
                                    .Where(item =>
                                    {
                                        operations.TryGetValue(item.ActionDescription.OperationId, out var operation);
                                        return operation.OperationKindId == OperationKind.Harvest || operation.IsHarvestVisible == 1;
                                    })
                                    .Where(x => x.ActionPlots != null)
                                    .SelectMany(item => item.ActionPlots).Select(item => item.SupportId).Distinct().ToList();
            UpdatePlotDates(supportIds, calcActions, conn, br);
        }

        /// <summary>
        /// Recomputes crop dates for the plots and saves them with dependent crop cycles and
        /// modification dates. The fertilizing calculation may then run once the transaction is
        /// over.
        /// </summary>
        private void UpdatePlotDates(List<Guid> supportIds, bool calcActions, Connect connect, BusinessResult businessResult)
        {
            if (supportIds.Count == 0)
                return;

            var syncContext = SyncSqlQueryService.CurrentSyncContext;
            // On a first-time mobile sync, actions are never calculated, even if the caller asked
            // for it.
            bool isMobileSyncFirstTime = syncContext != null && syncContext.LoadingMode == LoadingMode.FirstTime;
            bool calculateActions = calcActions && !isMobileSyncFirstTime; // Mobile first time : jamais de calcul des actions
            List<Common.Parcels.Plot.Plot> plotToUpdate = new List<Common.Parcels.Plot.Plot>();
            // RequiresNew gives this work its own transaction, so it commits or rolls back apart
            // from the caller's.
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerAction>(connect, TransactionScopeOption.RequiresNew, businessResult))
            {
                var filter = new PlotFilter();
                filter.SupportIds = supportIds;
                // Exhaustive loading with no threshold loads every listed plot in full, and values
                // are converted to the other unit.
                filter.LoadingLevel = LoadingLevel.Exhaustive;
                filter.RespectThreshold = false;
                filter.UnitConversionMode = UnitConversionMode.ToOtherUnit;
                PlotLoader plotLoader = new PlotLoader();
                plotLoader.Connect = dataAccessSession.Connection as Connect;
                plotLoader.Br = businessResult;

                plotLoader.FunctionManager = GetFunctionManager(dataAccessSession.Connection as Connect, businessResult);
                PlotInfoLevels plotInfoLevels = PlotInfoLevels.GeoCrops | PlotInfoLevels.CropDates;

                // Varieties are needed only by the later action calculation, so they are loaded
                // only when it will run.
                if (calculateActions)
                    plotInfoLevels |= PlotInfoLevels.Varieties;

                plotLoader.LoadNoSync(filter, plotInfoLevels, plotToUpdate);
                // The returned list replaces the loaded plots and is the only list written from
                // here on.
                plotToUpdate = CropDatesUpdater.Execute(plotToUpdate, plotLoader.FunctionManager, dataAccessSession.Connection, businessResult);
                // With nothing to write, the session is committed only if there are no violations.
                // The early return also skips the fertilizing calculation at the end.
                if (plotToUpdate.Count == 0)
                {
                    if (!businessResult.HasViolations())
                        dataAccessSession.Complete();
                    return;
                }

                // Dependent crop cycles are collected before the new dates are written, then
                // recomputed after the write. Their changes are gathered in a PlotChanges
                // instance.
                var dependantCropCycles = CropCycleStartDateComputer.ExecuteOnDependant(plotToUpdate.Select(item => item.Id), dataAccessSession.Connection, businessResult);

                PlotDalService.UpdateCropDates(plotToUpdate, dataAccessSession.Connection, businessResult);

                var changes = new PlotChanges();
                CropCycleStartDateComputer.Execute(dependantCropCycles, changes, dataAccessSession.Connection, businessResult);
                // Modification dates are stamped on both the updated plots and the plots changed
                // through dependent cycles.
                PlotDalService.UpdateLastModificationUTCDate(plotToUpdate.Select(item => item.Id).Concat(changes.Select(item => item.Id)), dataAccessSession.Connection, businessResult);

                // On a first-time action sync the calculation is skipped, so each updated plot
                // gets a warning saying that a fertilizing calculation is needed.
                if (isMobileSyncFirstTime && syncContext.SynchronizationCode.EnumValueOf<TaskPVKind>() == TaskPVKind.Action)
                    foreach (Common.Parcels.Plot.Plot plot in plotToUpdate)
                        businessResult.AddWarning(BusinessErrorKindsPV.Sync.FertiRef.FertiCalcForPlot, "Core.Parcels.Plot.Message.FertiCalcNeededWarning", plot.Id.ToString());

                // Commits only on success. Otherwise disposing the session rolls back the dates
                // written above.
                if (businessResult.IsSuccess)
                    dataAccessSession.Complete();
            }
            // Runs after the session is disposed, so outside its transaction, and whether or not
            // it was committed.
            if (calculateActions)
                PlotFertiEngineHelperService.ComputeActionFromPlots(plotToUpdate);
        }
    }
}
