/*
 * Removes actions and the rows keyed to them from the PV schema, and keeps related data in step;
 * each SQL statement shown filters on the current DomainId. DeleteActions is the entry point. It
 * splits the requested ids by delete mode and collects plot and guidance ids while the links still
 * exist. It then runs the action invalidater and economic invalidation, performs
 * DeleteActionsInternal inside a transaction scope, and refreshes plots afterwards.
 * DeleteActionsInternal records unsubscription elements, then deletes dependent tables through
 * DeleteActionSupportProdFact and other services before the PV.Action rows, stopping at
 * error-level violations.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Common.Economic.Harvest;
using Lanlavik.PV.Common.Guidance;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Action.Document;
using Lanlavik.PV.Core.Action.Invalidater;
using Lanlavik.PV.Core.Action.Source;
using Lanlavik.PV.Core.Characteristic;
using Lanlavik.PV.Core.Economic;
using Lanlavik.PV.Core.Economic.Harvest;
using Lanlavik.PV.Core.Guidance;
using Lanlavik.PV.Core.Import;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Rules;
using Lanlavik.PV.Engine.Entities;
using Lanlavik.PV.Engine.Tfi;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System;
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
        /// Recomputes realized yield for the given supports and writes it to their plots. Unit
        /// conversions for the HarvestRealizedYieldKgHa usage are loaded first and passed to
        /// GetSupportRealizedYield, whose result is merged into br. Each dictionary entry becomes a
        /// tuple of support id, the two values, and a flag that is false when the entry is null.
        /// Supports with a null entry are therefore still sent, with null values. An empty list
        /// returns before any query.
        /// </summary>
        public static void UpdatePlotRealizedYield(List<Guid> supportIds, Progiciel.Data.Connect conn, BusinessResult br)
        {
            if (supportIds.Count == 0)
                return;

            var converts = Common.List.Unit.CommonUnitRuleDalService.GetUnitConversions(Lanlavik.PV.Common.List.Unit.UnitUsageKinds.HarvestRealizedYieldKgHa, conn, br);

            BusinessResult<Dictionary<Guid, Tuple<decimal?, Guid?>>> resultGetSupportRealizedYield = GetSupportRealizedYield(supportIds, conn, converts);
            br.Merge(resultGetSupportRealizedYield);

            // Plots are updated only when the computation succeeded and returned at least one
            // support; a failed result leaves plots untouched, but its violations are already
            // merged into br.
            if (resultGetSupportRealizedYield.IsSuccess && resultGetSupportRealizedYield.Value != null && resultGetSupportRealizedYield.Value.Count > 0)
                Lanlavik.PV.Core.Parcels.Plot.PlotDalService.UpdateRealizedYield(
                    resultGetSupportRealizedYield.Value.Select(item => Tuple.Create(item.Key, item.Value?.Item1, item.Value?.Item2, item.Value != null)).ToList(),
                    conn,
                    br
                );
        }

        /// <summary>
        /// Update LastModificationUTCDate on Action table
        /// </summary>
        /// <param name="actionIds">Actions Id</param>
        /// <param name="conn">Connection</param>
        /// <param name="br">Result of method</param>
        public static void UpdateLastModificationUTCDateAction(IReadOnlyCollection<Guid> actionIds, ConnectBase conn, BusinessResult br)
        {
            // An earlier failure already in br skips the update, so this can follow other steps
            // without a separate check by the caller.
            if (!br.IsSuccess)
                return;

            if (actionIds.Count == 0)
                return;

            // DateTime.UtcNow is read once, so every matched row gets the same timestamp. Ids that
            // belong to another domain are not touched. SyncConcept is passed as in the other
            // sync-aware writes of this class.
            SqlQueryService.ExecuteNonQuery(@"
UPDATE PV.Action
SET 
    PV.Action.LastModificationUTCDate = @LastModificationUTCDate
WHERE 
    PV.Action.Id IN (SELECT Id FROM @ActionIds)
    AND PV.Action.DomainId = @DomainId;",
                conn,
                br,
                ActionDalService.SyncConcept,
                SqlQueryService.CreateDomainIdParameter(),
                SqlQueryService.CreateDateParameter("@LastModificationUTCDate", DateTime.UtcNow),
                SqlQueryService.CreateTableParameter("@ActionIds", actionIds));
        }

        /// <summary>
        /// Performs the deletions for DeleteActions and expects to run inside its transaction scope
        /// on connectLocal. Steps go from tables keyed by ActionId toward PV.ActionSupport and
        /// PV.Action. Each checkpoint returns on an error-level violation, so later deletes never
        /// run after a failed step and the caller leaves the scope uncompleted. Unsubscription
        /// tracking uses all actionIds, while the deletes use only nonAdvisedActionIds.
        /// </summary>
        private static void DeleteActionsInternal(
            ActionFilter actionFilter,
            List<Guid> actionIds,
            BusinessResult businessResult,
            Connect connectLocal,
            ActionDeleteMode actionDeleteMode,
            List<Guid> advisedActionIds,
            List<Guid> nonAdvisedActionIds,
            List<Guid> deletedGuidanceIds
        )
        {
            //Enregistre les désinscriptions IE relatives aux éléments à supprimer
            DeleteActionsWithSpecificationPlotTracking(actionIds, businessResult, connectLocal);

            //Supprimer les actions conseillé si besoin, sinon bascule en non conseillé
            if (actionDeleteMode == ActionDeleteMode.ToAdvisedActionStatus && advisedActionIds.Count > 0)
                UpdateFertilizingActionVisibility(advisedActionIds, connectLocal);

            // With no non-advised ids, only the unsubscription tracking and the advised-action
            // update above take effect, and the guidance deletion below is skipped as well.
            if (nonAdvisedActionIds.Count > 0)
            {
                // LockActionPages runs on a de-duplicated set before any action data is deleted;
                // an error-level violation from it ends the method before the first delete.
                businessResult.Merge(LockActionPages(new HashSet<Guid>(nonAdvisedActionIds), connectLocal));
                if (businessResult.HasViolations(BusinessViolationLevel.Error))
                    return;

                //Table PV.ActionSupport_Equipment
                businessResult.Merge(DeleteActionSupportProdFact("PV.ActionSupport_Equipment", nonAdvisedActionIds, connectLocal));

                businessResult.Merge(DeleteActionSupportProdFact("PV.ActionSupport_Third", nonAdvisedActionIds, connectLocal));

                // This service writes its violations straight into businessResult instead of
                // returning a result to merge.
                HarvestInvoiceLineDalService.DeleteFromAction(nonAdvisedActionIds, null, businessResult, connectLocal);

                // The characteristic service gets its own fresh BusinessResult, which is merged
                // right after the call so its violations join the shared result.
                CharacteristicDalService characteristicDal = new CharacteristicDalService()
                {
                    Connect = connectLocal,
                    BR = new BusinessResult(),
                };

                characteristicDal.DeleteHarvestMovementCharacteristicValues(nonAdvisedActionIds);
                businessResult.Merge(characteristicDal.BR);
                // There is no checkpoint between these deletes. DeleteActionSupportProdFact turns
                // a SqlException into violations, so later tables are still attempted and all
                // errors are tested together before the guidance step.
                businessResult.Merge(DeleteActionSupportProdFact("PV.ActionHarvestFinality", nonAdvisedActionIds, connectLocal));
                businessResult.Merge(DeleteActionSupportProdFact("PV.ActionSupport_HarvestMovement", nonAdvisedActionIds, connectLocal));
                businessResult.Merge(DeleteActionSupportProdFact("PV.ActionSupport_Harvest", nonAdvisedActionIds, connectLocal));
                businessResult.Merge(DeleteActionSupportProdFact("PV.ActionSupply_SupplyBatchNumber", nonAdvisedActionIds, connectLocal));
                businessResult.Merge(DeleteActionSupportProdFact("PV.ActionHarvest", nonAdvisedActionIds, connectLocal));

                // TfiDal removes its supply-support rows before PV.ActionSupport_Supply and
                // PV.ActionSupply are deleted, keeping the dependent-first order.
                businessResult.Merge(TfiDal.DeleteActionSupportSupplyTfis(nonAdvisedActionIds, connectLocal));

                businessResult.Merge(DeleteActionSupportProdFact("PV.ActionSupport_Supply", nonAdvisedActionIds, connectLocal));
                businessResult.Merge(DeleteActionSupportProdFact("PV.ActionSupply", nonAdvisedActionIds, connectLocal));
                businessResult.Merge(DeleteActionSupportProdFact("PV.ActionSupport", nonAdvisedActionIds, connectLocal));
                if (businessResult.HasViolations(BusinessViolationLevel.Error))
                    return;

                // Guidances are deleted by the ids DeleteActions gathered before any action link
                // was removed. The filter carries only the action filter's FilterInfoLevels, or
                // defaults when no filter is given.
                businessResult.Merge(new GuidanceDalService().DeleteGuidances(actionFilter == null ? new GuidanceFilter() : new GuidanceFilter() { FilterInfoLevels = actionFilter.FilterInfoLevels }, deletedGuidanceIds, connectLocal));
                if (businessResult.HasViolations(BusinessViolationLevel.Error))
                    return;

                //supprime ActionWeather
                businessResult.Merge(DeleteActionsWeathers(nonAdvisedActionIds, connectLocal));
                if (businessResult.HasViolations(BusinessViolationLevel.Error))
                    return;

                //supprime sources
                ActionSourceDeleter actionSourceDeleter = new ActionSourceDeleter()
                {
                    Connect = connectLocal,
                    BR = businessResult,
                    ActionIds = nonAdvisedActionIds
                };
                // The source deleter shares businessResult itself, so its violations need no merge
                // before the check.
                actionSourceDeleter.Execute();
                if (businessResult.HasViolations(BusinessViolationLevel.Error))
                    return;

                // supprime OGI
                businessResult.Merge(DeleteActionCuadernoGoodPractice(nonAdvisedActionIds, connectLocal));
                if (businessResult.HasViolations(BusinessViolationLevel.Error))
                    return;

                //supprime PV.CuadernoAction
                businessResult.Merge(DeleteActionSupportProdFact("PV.CuadernoAction", nonAdvisedActionIds, connectLocal));
                if (businessResult.HasViolations(BusinessViolationLevel.Error))
                    return;

                //supprime piéces jointes
                ActionDocumentDalService.Delete(nonAdvisedActionIds, connectLocal, businessResult);
                if (businessResult.HasViolations(BusinessViolationLevel.Error))
                    return;

                //Action
                if (actionFilter == null || actionFilter.IsCompleteDelete)
                {
                    // When a filter asks for a partial delete (IsCompleteDelete false), the
                    // PV.Action rows stay while all their dependent rows above are gone.
                    string command = @"DELETE FROM PV.Action
                                            WHERE PV.Action.Id IN (SELECT Id FROM @actionIds)
                                            AND PV.Action.DomainId = @DomainId;";

                    using (SqlCommand cmd = connectLocal.CreateSqlCommand(command))
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@actionIds", nonAdvisedActionIds));
                        // A SqlException from this delete is not caught here; it reaches the
                        // SqlException handler in DeleteActions, which leaves the transaction
                        // uncompleted.
                        SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Entry point for deleting actions. DeleteActionsOnly and
        /// DeleteActionsAndCorrespondingGuidances delete every given id. ToAdvisedActionStatus
        /// separates the ids whose status is CurrentAdvised and sends them to the advised-action
        /// update instead of deleting them. Any other mode leaves both lists empty, so only
        /// invalidation and unsubscription tracking run. A null businessResult is replaced by a
        /// local one, and the caller then cannot see failures.
        /// </summary>
        public void DeleteActions(List<Guid> actionIds, bool isPlotDeleted, ActionDeleteMode actionDeleteMode, ActionFilter actionFilter, Connect connect, BusinessResult businessResult)
        {
            if (actionIds.IsNullOrEmpty())
                return;

            List<Guid> plotIds = null;
            List<Guid> nonAdvisedActionIds = new List<Guid>();
            List<Guid> advisedActionIds = new List<Guid>();
            List<Guid> correspondingGuidanceIds = null;
            if (businessResult == null)
                businessResult = new BusinessResult();
            // In these modes nonAdvisedActionIds is the caller's own list, duplicates included.
            if (actionDeleteMode == ActionDeleteMode.DeleteActionsOnly
                || actionDeleteMode == ActionDeleteMode.DeleteActionsAndCorrespondingGuidances)
                nonAdvisedActionIds = actionIds;
            else if (actionDeleteMode == ActionDeleteMode.ToAdvisedActionStatus)
            {
                // Example: for ids {A, B, C} where only B is CurrentAdvised, advisedActionIds is
                // {B} and nonAdvisedActionIds is {A, C}. Except also drops duplicate ids.
                advisedActionIds = GetCurrentAdvisedActionIds(actionIds, connect);
                nonAdvisedActionIds = actionIds.Except(advisedActionIds).ToList();
            }

            // This guards against violations already present in a caller-supplied businessResult;
            // GetCurrentAdvisedActionIds reports nothing into it.
            if (businessResult.HasViolations(BusinessViolationLevel.Error))
                return;

            //Récupération des interventions concernées avant leur suppression
            if (nonAdvisedActionIds.Count > 0)
            {
                // Plot ids must be read now, while the actions still link to their plots, so
                // UpdatePlots can refresh those plots after the deletion.
                plotIds = GetIds(Concept.Plot, nonAdvisedActionIds, businessResult, connect);

                if (actionDeleteMode == ActionDeleteMode.DeleteActionsAndCorrespondingGuidances)
                {
                    //Récupération des guidages concernés avant la suppression des actions
                    // ainsi si le guidage n'a plus d'action liée il sera tout de même récupéré pour la suppression
                    correspondingGuidanceIds = GetIds(Concept.Guidance, nonAdvisedActionIds, businessResult, connect);
                }
            }

            //Récupération des guidages concernés avant la suppression des actions
            List<Guid> guidanceIds = GetIds(Concept.ActionGuidance, actionIds, businessResult, connect) ?? new List<Guid>();
            // Guidance links are read for all ids, advised ones included. Example: action-guidance
            // ids {G1, G2} and corresponding ids {G2, G3} give {G1, G2, G3}, since Union removes
            // the duplicate.
            if (correspondingGuidanceIds.IsNotNullOrEmpty())
                guidanceIds = guidanceIds.Union(correspondingGuidanceIds).ToList();

            // The invalidater and economic invalidation run on the caller's connection before the
            // deletion scope is opened, so they are not part of that scope.
            new ActionInvalidater(businessResult, connect).DeleteExecute(actionIds);

            InvalidateEconomic(actionIds, connect, businessResult);
            if (businessResult.HasViolations(BusinessViolationLevel.Error))
                return;

            //Suppression actions
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                // GetConnectLocal and DisposeConnectLocal work as a pair; the finally block
                // releases the local connection even when an exception escapes.
                Connect connectLocal = DalHelper.GetConnectLocal(connect);
                try
                {
                    // A commit requires no violations at any level, warnings included, and counts
                    // any violations already present on entry. Otherwise the scope is disposed
                    // without Complete and all deletions roll back.
                    DeleteActionsInternal(
                        actionFilter,
                        actionIds,
                        businessResult,
                        connectLocal,
                        actionDeleteMode,
                        advisedActionIds,
                        nonAdvisedActionIds,
                        guidanceIds);

                    //Si succès commit de la transaction
                    if (!businessResult.HasViolations())
                        transactionScope.Complete();
                }
                catch (SqlException ex)
                {
                    // A SqlException is turned into violations instead of propagating, and because
                    // the scope was not completed the deletions roll back. Other exception types
                    // propagate after the finally block.
                    new SqlDataExceptionHandlerAction().Analyze(ex, businessResult);//gestion des exceptions SQL
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            // Plots are refreshed after the scope ends, on the original connection, even when the
            // deletion failed. plotIds is null when there were no non-advised actions.
            businessResult.Merge(UpdatePlots(plotIds, actionFilter, connect));
        }

        /// <summary>
        /// Records unsubscription elements for actions that are linked, through their supports and
        /// main plots, to a specification, together with subscription code, farm and harvest year.
        /// DISTINCT works on all four columns, so an action linked to two specifications yields two
        /// elements. The read runs in its own RequiresNew session and must come before the support
        /// rows it joins through are deleted. Elements are saved on the caller's connection.
        /// </summary>
        private static void DeleteActionsWithSpecificationPlotTracking(List<Guid> actionIds, BusinessResult businessResult, Connect connect)
        {
            IEUnsubscriptionElementCollection ieUnsubscriptionElementCollection = new IEUnsubscriptionElementCollection();

            string sqlQuery =
                @"SELECT DISTINCT action.Id, specification.SubscriptionCode, action.HarvestYearId, plot.FarmId
                    FROM PV.Action action
                    INNER JOIN PV.ActionSupport actionSupport ON (actionSupport.DomainId = action.DomainId AND actionSupport.ActionId = action.Id)
                    INNER JOIN PV.Plot plot ON (plot.DomainId = actionSupport.DomainId AND plot.SupportId = actionSupport.SupportId)
                    INNER JOIN PV.Specification_Plot specification_Plot ON (specification_Plot.DomainId = plot.DomainId AND specification_Plot.PlotId = plot.MainPlotId) 
                    INNER JOIN PV.Specification specification ON (specification.DomainId = specification_Plot.DomainId AND specification.Id = specification_Plot.SpecificationId)
                    WHERE action.DomainId = @DomainId";
            // The id filter is appended only for a non-empty list, and the same test guards adding
            // @ActionIds, so the query text and its parameters stay in step.
            if (actionIds.IsNotNullOrEmpty())
                sqlQuery += " AND action.Id IN (SELECT Id FROM @ActionIds);";

            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, TransactionScopeOption.RequiresNew, businessResult))
            {
                using (var readCommand = dataAccessSession.CreateSqlCommand(sqlQuery))
                {
                    readCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    if (actionIds.IsNotNullOrEmpty())
                        readCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", actionIds));

                    using (var resultReadCommand = readCommand.ExecuteReader())
                    {
                        while (resultReadCommand.Read())
                        {
                            IEUnsubscriptionElement ieUnsubscriptionElement = new IEUnsubscriptionElement
                            {
                                ElementId = resultReadCommand.GetGuidValue("Id"),
                                Concept = Concept.Action,
                                SubscriptionCode = resultReadCommand.GetStringValue("SubscriptionCode"),
                                FarmId = resultReadCommand.GetGuidValue("FarmId"),
                                HarvestYearId = resultReadCommand.GetGuidValue("HarvestYearId")
                            };
                            ieUnsubscriptionElementCollection.Add(ieUnsubscriptionElement);
                        }
                    }
                }
                // The read session commits only if businessResult holds no failure, including
                // failures recorded before this call.
                if (businessResult.IsSuccess)
                    dataAccessSession.Complete();
            }

            // Nothing is written when no action matched a specification.
            if (ieUnsubscriptionElementCollection.IsNotNullOrEmpty())
                IEUnsubscriptionElementDalService.AddOrUpdate(ieUnsubscriptionElementCollection, businessResult, connect);
        }

        /// <summary>
        /// Suppression des actions Weather du conceps passés en paramètre
        /// </summary>
        /// <param name="actionIds">
        /// Liste des identifiants des concepts à supprimer
        /// </param>
        /// <param name="connect">
        /// Connexion à la base
        /// </param>
        private static BusinessResult DeleteActionsWeathers(List<Guid> actionIds, Connect connect)
        {
            // Returns an empty result. Unlike DeleteActionSupportProdFact there is no catch here,
            // so a SqlException propagates to the caller's handler.
            BusinessResult result = new BusinessResult();

            if (actionIds == null || !actionIds.Any())
                return result;

            string query = @"
                DELETE FROM PV.ActionWeather
                WHERE
                    PV.ActionWeather.ActionId IN (SELECT Id FROM @ActionIds) AND
                    PV.ActionWeather.DomainId = @DomainId;";

            // Execution de la requête
            using (SqlCommand cmd = connect.CreateSqlCommand(query))
            {
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", actionIds));
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.ExecuteNonQuery();
            }

            return result;
        }

        /// <summary>
        /// Supprime les actions support dont ActionId est dans la liste fournie suivant la table passée en paramètre
        /// </summary>
        public static BusinessResult DeleteActionSupportProdFact(string table, IEnumerable<Guid> actionIds, Connect connect)
        {
            BusinessResult result = new BusinessResult();

            // @Table is a text placeholder, not a SQL parameter. It is replaced in CommandText by
            // the bracket-quoted table name after the real parameters are added. Example:
            // "PV.ActionHarvest" becomes [PV].[ActionHarvest] in the FROM, WHERE and DomainId
            // clauses. The named table must have ActionId and DomainId columns.
            string query = @"DELETE FROM @Table
                            WHERE @Table.ActionId IN (SELECT Id FROM @ActionIds)
                            AND @Table.DomainId = @DomainId;";

            try
            {
                using (SqlCommand cmd = connect.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", actionIds));
                    cmd.CommandText = cmd.CommandText.Replace("@Table", QuoteTableName(table));
                    cmd.ExecuteNonQuery();
                }
            }
            catch (SqlException ex)
            {
                // SQL errors become violations in the returned result rather than exceptions, so
                // callers must merge and check it.
                new SqlDataExceptionHandlerActionSupportProdFact().Analyze(ex, result);//gestion des exceptions SQL
            }
            return result;
        }

        /// <summary>
        /// Bracket-quotes each dot-separated part of a table name. Existing outer brackets are
        /// trimmed first and any inner ] is doubled, so "[PV].Action" and "PV.Action" both give
        /// [PV].[Action]. Null or empty names are returned unchanged.
        /// </summary>
        private static string QuoteTableName(string table)
        {
            if (string.IsNullOrEmpty(table))
                return table;

            return string.Join(".", table.Split('.').Select(part => "[" + part.Trim('[', ']').Replace("]", "]]") + "]"));
        }

        /// <summary>
        /// Wraps ActionSupportDeleter. supportIds is copied into a HashSet, which drops duplicates,
        /// and a null list throws ArgumentNullException from that constructor. The function manager
        /// is obtained with the same result object. The return value is the deleter's
        /// BusinessResult after Execute, which starts as the local result.
        /// </summary>
        public BusinessResult DeleteActionSupports(ActionFilter actionFilter, List<Guid> supportIds, DeleteKinds deleteKinds, ActionStatuses actionStatuses, Connect connect)
        {
            BusinessResult result = new BusinessResult();

            // Initialisation des paramètres
            ActionSupportDeleter actionSupportDeleter = new ActionSupportDeleter()
            {
                Connect = connect,
                FunctionManager = GetFunctionManager(connect, result),
                BusinessResult = result,
                ActionFilter = actionFilter,
                SupportIds = new HashSet<Guid>(supportIds),
                DeleteKinds = deleteKinds, 
                ActionStatuses = actionStatuses
            };

            // Suppression 
            actionSupportDeleter.Execute();

            return actionSupportDeleter.BusinessResult;
        }

        /// <summary>
        /// Liste des action sans support
        /// </summary>
        public static BusinessResult<List<Guid>> GetEmptyActionIds(IEnumerable<Guid> farmGroupIds, ConnectBase connect)
        {
            // A null farmGroupIds is rejected by CheckNullParameter before any session is opened.
            ParameterHelper.CheckNullParameter(farmGroupIds, "farmGroupIds");
            BusinessResult<List<Guid>> result = new BusinessResult<List<Guid>>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                // The LEFT JOIN combined with the IS NULL test keeps only the actions of the given
                // farm groups that have no PV.ActionSupport row.
                string query = @"   SELECT PV_A.Id
                                    FROM PV.Action PV_A
                                    LEFT JOIN PV.ActionSupport PV_AS ON (PV_A.Id = PV_AS.ActionId AND PV_A.DomainId = PV_AS.DomainId)
                                    WHERE PV_A.DomainId = @DomainId
                                    AND PV_A.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)
                                    AND PV_AS.ActionId IS NULL;";
                using (DataAccessCommand readCommand = session.CreateSqlCommand(query))
                {
                    readCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    readCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", farmGroupIds));
                    using (DataAccessReaderResult reader = readCommand.ExecuteReader())
                    {
                        // Value is set before reading, so a query that returns no rows yields an
                        // empty list rather than null.
                        result.Value = new List<Guid>();
                        while (reader.Read())
                            result.Value.Add(reader.GetGuidValue("Id"));
                    }
                }
                // The session commits only when result holds no failure.
                if (result.IsSuccess)
                    session.Complete();
            }

            return result;
        }

        /// <summary>
        /// Suppression de la saisie de planning de menage
        /// </summary>
        public static void DeletePieceWorkQuantities(Guid operationId, Connect connect, BusinessResult businessResult)
        {
            // Sets Quantity to null on the PV.ActionSupport_Third rows of every action of the
            // operation, then locks each of those actions with the sync context. All of this runs
            // in one session that commits only on success.
            using (DataAccessSession<SqlDataExceptionHandlerActionSupportProdFact> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerActionSupportProdFact>(connect, businessResult))
            {
                List<Guid> actionIds = new List<Guid>();

                string query = @" SELECT Id FROM PV.Action A WHERE A.OperationId = @OperationId AND A.DomainId = @DomainId ";
                using (DataAccessCommand readCommand = dataAccessSession.CreateSqlCommand(query))
                {
                    readCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    readCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@OperationId", operationId));
                    using (DataAccessReaderResult reader = readCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            actionIds.Add(reader.GetGuidValue("Id"));
                        }
                    }
                }

                // With no actions, the method returns before Complete, so the session only ever
                // read data, and no economic invalidation or update happens.
                if (actionIds.IsNullOrEmpty())
                    return;

                query = @"UPDATE PV.ActionSupport_Third
SET Quantity = null
FROM PV.ActionSupport_Third AST
WHERE AST.DomainId = @DomainId
AND AST.ActionId IN (SELECT Id FROM @ActionIds)";

                // Invalidation du moteur économique
                InvalidateEconomic(actionIds, dataAccessSession.Connection, businessResult);

                // The update runs after economic invalidation, which uses the session's own
                // connection; Quantity becomes null, not zero.
                using (DataAccessCommand readCommand = dataAccessSession.CreateSqlCommand(query))
                {
                    readCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    readCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", actionIds));
                    readCommand.ExecuteNonQuery();
                }

                // There is one lock call per action, each merged into businessResult; any failure
                // among them prevents Complete below.
                foreach (Guid actionId in actionIds)
                {
                    businessResult.Merge(SyncSqlQueryService.LockRecordWithSyncContext(SyncConcept, "PV.Action",
                        new List<TableKeyColumn>() { new TableKeyColumn() { Name = "Id", Value = actionId.ToString() } },
                        dataAccessSession.Connection));
                }

                if (businessResult.IsSuccess)
                    dataAccessSession.Complete();
            }
        }

        /// <summary>
        /// Returns the subset of actionIds whose status is CurrentAdvised in the current domain,
        /// read in a transaction scope chosen by DalHelper for connect. An id that is missing, or
        /// that has another status, is simply absent from the list. There is no catch and no
        /// BusinessResult: an exception propagates once the local connection is released.
        /// </summary>
        private static List<Guid> GetCurrentAdvisedActionIds(List<Guid> actionIds, Connect connect)
        {
            List<Guid> advisedActionIds = new List<Guid>();

            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                Connect connectLocal = DalHelper.GetConnectLocal(connect); ;

                try
                {
                    const string SQL_QUERY_SELECT = @"SELECT Id
                                                    FROM PV.Action
                                                    WHERE Id IN (SELECT id FROM @actionIds)
                                                    AND ActionStatusId = @advisedActionStatusId
                                                    AND DomainId = @DomainId;";
                    using (SqlCommand cmd = connectLocal.CreateSqlCommand(SQL_QUERY_SELECT))
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@advisedActionStatusId", (int)ActionStatuses.CurrentAdvised));
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@actionIds", actionIds));
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                                advisedActionIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "Id"));
                        }
                    }

                    // The scope is completed even for this read, because disposing an uncompleted
                    // scope that joined an ambient transaction would abort that transaction.
                    transactionScope.Complete();
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            return advisedActionIds;
        }
    }
}
