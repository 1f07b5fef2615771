/*
 * Saves a batch of actions and their child data inside one transaction scope. UpdateActions first
 * loads the stored versions through LoadExistingActions, which keeps loaded actions in the
 * LoadedActions field and reuses them on later calls. Inside the scope it locks the action pages
 * and then runs one step per info level, in a fixed order, through ContinueIfSuccess. Most steps
 * delete the child rows of the actions and insert them again; plots are merged instead.
 * UpdateActionSupplies and UpdateActionHarvests change actionFilter.IsCompleteDelete for the
 * length of their own writes and restore it afterwards.
 */
using Lanlavik.PV.Core.Document;
using Lanlavik.PV.Core.Action.Updater;
using Lanlavik.PV.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.MergeFarmGroup;
using Lanlavik.PV.Common.Document;
using Lanlavik.PV.Core.Action.Document;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Engine.Tfi;
using Lanlavik.Progiciel.Data;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Rules;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Core.Action.Cuaderno;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// Action Dal service.
    /// </summary> 
    public partial class ActionDalService
    {
        /// <summary>
        /// Updates the actions: their plots, equipments, thirds, harvests, supplies, weathers, descriptions, TFIs,
        /// Cuaderno rows and documents, as the info levels ask.
        /// </summary>
        /// <param name="doCheckActionPlotsFerti">Runs the fertilization check of the action plots after the save.</param>
        /// <param name="onlyCuadernoRelatedInfos">Writes only what the Cuaderno (Spanish field notebook) information of the
        /// actions rests on: their descriptions (the comment carrying the SIEX ids) and Cuaderno rows, with their
        /// modification date; the other parts, the invalidations, the plot updates and the fertilization check are
        /// left as they are.</param>
        public void UpdateActions(ActionCollection actions, ActionInfoLevels actionInfoLevels, ActionFilter actionFilter, Connect connect, BusinessResult businessResult, bool doCheckActionPlotsFerti = true, bool onlyCuadernoRelatedInfos = false)
        {
            // When the caller passes null, the violations go into a local result that the caller
            // never sees.
            businessResult = businessResult ?? new BusinessResult();
            Connect connectLocal;

            // An empty batch returns before anything is loaded, invalidated or checked.
            if (!actions.Any())
            {
                return;
            }

            // These ids are used to load, lock and clear the child rows, and to stamp the
            // modification date of the same set of actions.
            var actionIds = new List<Guid>(actions.Select(item => item.Id).ToList());

            // charge les actions existantes
            var actionResult = LoadExistingActions(actionIds, actionFilter, connect);
            // The stored versions are kept in currentActions so UpdatePlots can later see the
            // plots the actions had before this save. Any violation raised while loading stops the
            // save before anything is written.
            businessResult.Merge(actionResult);
            ActionCollection currentActions = actionResult.Value;

            if (businessResult.HasViolations())
            {
                return;
            }

            // Charge les configurations 
            UnitSettings unitSettings = UnitSettingsDalService.Load(connect, businessResult);
            // The spray volume unit is only passed on to UpdateActionDescriptions.
            Guid drenchVolumeUnitId = unitSettings.SprayVolumeUnitId;

            // les paramètres de conversion d'unité
            Dictionary<Guid, decimal> unitConversions = null;

            // Conversions are read only for a null filter or the UseSettings mode. In any other
            // mode a null dictionary reaches the supply and description steps. Only the Support
            // bit of the levels is used to pick the unit usage kinds.
            if (actionFilter == null || actionFilter.UnitConversionMode == UnitConversionMode.UseSettings)
            {
                unitConversions = CommonUnitRuleDalService.GetUnitConversions(ComputeUnitUsageKinds(actionInfoLevels & ActionInfoLevels.Support), connect, businessResult);
            }

            if (!onlyCuadernoRelatedInfos)
            {
                // Invalidation runs before the transaction is opened and is skipped in the
                // Cuaderno-only mode.
                businessResult.ContinueIfSuccess(() => InvalidateActions(actionFilter, actions, connect));
            }

            // si réussi on enregistre les actions balayées
            if (businessResult.IsSuccess)
            {
                // The scope option comes from the caller's connection. The writes below commit
                // only if Complete is reached, because a scope disposed without Complete does not
                // commit.
                using (var transacitionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    try
                    {
                        // If any NotExistError violation is already recorded, no part is written
                        // at all. The null test comes first because AllViolations is called twice
                        // and may return null.
                        if (businessResult.AllViolations(BusinessErrorKindsPV.EntityRef.NotExistError) == null || !businessResult.AllViolations(BusinessErrorKindsPV.EntityRef.NotExistError).Any())
                        {
                            // The pages are locked before any child row is touched. The HashSet
                            // removes duplicate ids first.
                            businessResult.ContinueIfSuccess(() => LockActionPages(new HashSet<Guid>(actionIds), connectLocal));
                            if (onlyCuadernoRelatedInfos)
                            {
                                // The Cuaderno-only path writes just the descriptions, the
                                // modification date and the Cuaderno rows. The last two receive
                                // businessResult directly instead of going through
                                // ContinueIfSuccess.
                                businessResult.ContinueIfSuccess(() => UpdateActionDescriptions(actions, actionInfoLevels, actionFilter, connectLocal, unitConversions, drenchVolumeUnitId));
                                UpdateLastModificationUTCDateAction(actionIds, connectLocal, businessResult);
                                UpdateCuadernoActions(actions, businessResult, connectLocal);
                            }
                            else
                            {
                            // actionInfoLevels is captured by the lambda and passed by ref. Any
                            // change made here is therefore seen by every later step, by the
                            // Support test below and by the trace call after the transaction.
                            businessResult.ContinueIfSuccess(() => UpdateProdFactsInMultiUsers(actions, ref actionInfoLevels, actionFilter, connectLocal));
                            // The merge only adds or updates plots. Plots that are gone are
                            // removed later by DeleteUnexistingActionPlots, once the supplies and
                            // harvests have been rewritten.
                            businessResult.ContinueIfSuccess(() => AddOrUpdateNewActionPlots(actions, actionFilter, actionInfoLevels, connectLocal));
                            businessResult.ContinueIfSuccess(() => UpdateActionEquipments(actions, actionInfoLevels, connectLocal, actionIds));
                            // The supply TFIs are cleared before the supplies are rewritten.
                            // UpdateActionTfis rebuilds them from the new supplies at the end of
                            // the chain.
                            if (businessResult.IsSuccess && actionInfoLevels.HasFlag(ActionInfoLevels.Support))
                            {
                                businessResult.Merge(TfiDal.DeleteActionSupportSupplyTfis(actions.Select(action => action.Id), connectLocal));
                            }

                            businessResult.ContinueIfSuccess(() => UpdateActionThirds(actions, actionInfoLevels, connectLocal, actionIds));
                            businessResult.ContinueIfSuccess(() => UpdateActionHarvests(actions, actionInfoLevels, actionIds, connectLocal, actionFilter));
                            businessResult.ContinueIfSuccess(() => UpdateActionHarvestFinalities(actions, actionInfoLevels, connectLocal));
                            businessResult.ContinueIfSuccess(() => UpdateActionSupplies(actions, actionInfoLevels, actionIds, connectLocal, actionFilter, unitConversions));
                            businessResult.ContinueIfSuccess(() => DeleteUnexistingActionPlots(actions, actionFilter, connectLocal, actionInfoLevels));
                            businessResult.ContinueIfSuccess(() => UpdateActionsWeathers(actions, connectLocal, actionInfoLevels));
                            businessResult.ContinueIfSuccess(() => UpdateActionDescriptions(actions, actionInfoLevels, actionFilter, connectLocal, unitConversions, drenchVolumeUnitId));
                            businessResult.ContinueIfSuccess(() => UpdateActionTfis(actions, actionInfoLevels, connectLocal));

                            // The modification date and the Cuaderno rows take businessResult
                            // itself instead of being chained like the steps above.
                            UpdateLastModificationUTCDateAction(actionIds, connectLocal, businessResult);
                            UpdateCuadernoActions(actions, businessResult, connectLocal);

                            // Documents and their links are saved only when every step before them
                            // succeeded.
                            if (businessResult.IsSuccess)
                            {
                                MergeDocuments(actions, connectLocal, businessResult);
                            }
                            }
                        }

                        // Nothing commits if any violation exists, including the case where the
                        // NotExistError test skipped all writes.
                        if (!businessResult.HasViolations())
                        {
                            transacitionScope.Complete();
                        }
                    }
                    finally
                    {
                        // The local connection is released in finally, so it is released even when
                        // a step throws.
                        DalHelper.DisposeConnectLocal(connectLocal, connect);
                    }
                }
            }

            // met à jour les dépendances nécessaires si pas de mergelevel on ne met pas à jour la dépendance car elle suit les regroupements d'exploitation
            if (!onlyCuadernoRelatedInfos && actionFilter.MergeLevel == MergeLevel.Plot && !actionFilter.NoInvalidation && businessResult.IsSuccess)
            {
                businessResult.ContinueIfSuccess(() => UpdateActionPlotDependency(actions, connect));
                businessResult.ContinueIfSuccess(() => UpdatePlots(actions.Concat(currentActions).ToList(), actionFilter, connect));
            }

            // Only the first action is traced, using the levels as they may have been changed by
            // UpdateProdFactsInMultiUsers. The trace runs whether or not the save succeeded.
            SendUnexistingSupportIdErrorTrace(actions.FirstOrDefault(), actionInfoLevels);
            // The fertilization check does not test businessResult.IsSuccess, so it still runs
            // after a failed save and merges its own result into businessResult.
            if (doCheckActionPlotsFerti && !onlyCuadernoRelatedInfos)
            {
                businessResult.Merge(ActionRuleService.CheckActionPlotsFerti(actions, connect));
            }
        }

        /// <summary>
        /// Builds one Document per distinct document id, keeping the first occurrence. For example,
        /// two actions that both carry document D produce a single D row. The action links are
        /// saved only after the documents.
        /// </summary>
        private static void MergeDocuments(ActionCollection actions, Connect connect, BusinessResult br)
        {
            var actionDocuments = actions.Where(x => x.ActionDocuments != null).SelectMany(item => item.ActionDocuments)
                .GroupBy(doc => doc.Id).Select(group => group.First());
            // When no action carries a document, neither the document save nor the link save runs.
            if (actionDocuments.IsNullOrEmpty())
            {
                return;
            }

            var documents = new List<Common.Document.Document>();
            foreach (var actionDocument in actionDocuments)
            {
                var document = new Common.Document.Document()
                {
                    Id = actionDocument.Id,
                    UtcDate = actionDocument.UtcDate,
                    Name = actionDocument.Name,
                    PlateformId = actionDocument.PlateformId,
                    Size = actionDocument.Size,
                };
                documents.Add(document);
            }

            DocumentDalService.Save(documents, connect, br);

            if (br.IsSuccess)
            {
                // The link rows are saved from the actions that have a non-null document list, and
                // only after the document rows were written without error.
                ActionDocumentDalService.Save(actions.Where(x => x.ActionDocuments != null).ToList(), connect, br);
            }
        }

        /// <summary>
        /// met à jours tfis des actions
        /// </summary>
        private static BusinessResult UpdateActionTfis(ActionCollection actions, ActionInfoLevels actionInfoLevels, Connect connectLocal)
        {
            // The TFIs are rebuilt from the supplies of all the actions. Without the Support
            // level, or when there are no supplies, an empty successful result is returned.
            var result = new BusinessResult();

            if (actionInfoLevels.HasFlag(ActionInfoLevels.Support))
            {
                var actionSupplies = actions.Where(x => x.ActionSupplies != null).SelectMany(action => action.ActionSupplies);
                if (actionSupplies.IsNotNullOrEmpty())
                {
                    result.Merge(TfiDal.AddActionSupportSupplyTfisFromAction(actionSupplies, connectLocal));
                }
            }

            return result;
        }

        /// <summary>
        /// Met à jour les prélévements d'actions ainsi que leurs lots et traçabilité
        /// </summary>
        /// <param name="actions"> Liste d'actions dont les prélevements sont à vérifier</param>
        private BusinessResult UpdateActionSupplies(ActionCollection actions, ActionInfoLevels actionInfoLevels, List<Guid> actionIds, Connect connectLocal, ActionFilter actionFilter, Dictionary<Guid, decimal> unitConversions)
        {
            // isCompleteDelete keeps the caller's flag so it can be put back at the end. The
            // deletes and the insert below see the temporary value.
            var result = new BusinessResult();
            var isCompleteDelete = actionFilter.IsCompleteDelete;
            if ((actionInfoLevels & ActionInfoLevels.Support) == ActionInfoLevels.Support)
            {
                try
                {
                    var actionSupportSupplyCount = new BusinessResult<int>();
                    // With a plot selection, the count of supply rows still linked to the actions
                    // decides the flag. For example, a count of 0 makes it a complete delete and
                    // the supply rows are removed. With no SupportIds, no count is read and the
                    // test below uses the Value of the new, unfilled result.
                    if (actionFilter.SupportIds.IsNotNullOrEmpty())
                    {
                        actionSupportSupplyCount = ActionHelperService.GetActionSupportSupplyCount(actionIds, connectLocal);
                        result.Merge(actionSupportSupplyCount);
                        if (result.IsSuccess)
                        {
                            actionFilter.IsCompleteDelete = actionSupportSupplyCount.Value == 0;
                        }
                    }
                    // The supply and batch-number rows are deleted only when no support supply
                    // remains, while the support-supply links of the actions are always deleted.
                    if (actionSupportSupplyCount.Value == 0)
                    {
                        result.Merge(DeleteActionSupportProdFact("PV.ActionSupply_SupplyBatchNumber", actionIds, connectLocal));
                        result.Merge(DeleteActionSupportProdFact("PV.ActionSupply", actionIds, connectLocal));
                    }
                    result.Merge(DeleteActionSupportProdFact("PV.ActionSupport_Supply", actionIds, connectLocal));
                }
                catch (Microsoft.Data.SqlClient.SqlException sqlException)
                {
                    var customHandler = new SqlDataExceptionHandlerActionSupportProdFact();
                    customHandler.Analyze(sqlException, result);
                }

                if (result.IsSuccess)
                {
                    // Every supply of every action is inserted again, converted with
                    // unitConversions, which may be null.
                    result.Merge(InsertActionSupplies(actions.Where(x => x.ActionSupplies != null).SelectMany(x => x.ActionSupplies).ToList(), actionFilter, unitConversions, connectLocal));
                }

                // The caller's flag is put back, so the filter leaves this method as it came in.
                actionFilter.IsCompleteDelete = isCompleteDelete;
            }

            return result;
        }

        private static BusinessResult UpdateActionHarvestFinalities(ActionCollection actions, ActionInfoLevels actionInfoLevels, Connect connectLocal)
        {
            // The DAL is created even without the Harvest level, and its result is returned in
            // that case too.
            var actionHarvestFinalityDal = new ActionHarvestFinalityDal(connectLocal);

            if (actionInfoLevels.HasFlag(ActionInfoLevels.Harvest))
            {
                actionHarvestFinalityDal.Update(actions);
            }

            return actionHarvestFinalityDal.Br;
        }

        /// <summary>
        /// Follows the same pattern as the supplies: the harvest count under a plot selection sets
        /// IsCompleteDelete, the updater writes the harvests, and the caller's flag is restored at
        /// the end.
        /// </summary>
        private static BusinessResult UpdateActionHarvests(ActionCollection actions, ActionInfoLevels actionInfoLevels, List<Guid> actionIds, Connect connectLocal, ActionFilter actionFilter)
        {
            var result = new BusinessResult();
            var isCompleteDelete = actionFilter.IsCompleteDelete;
            if ((actionInfoLevels & ActionInfoLevels.Harvest) == ActionInfoLevels.Harvest && result.IsSuccess)
            {
                if (actionFilter.SupportIds != null && actionFilter.SupportIds.Any())
                {
                    var actionSupportHarvestCount = ActionHelperService.GetActionSupportHarvestCount(actionIds, connectLocal);
                    result.Merge(actionSupportHarvestCount);
                    if (result.IsSuccess)
                    {
                        if (actionSupportHarvestCount.Value == 0)
                        {
                            actionFilter.IsCompleteDelete = true;
                        }
                        else
                        {
                            actionFilter.IsCompleteDelete = false;
                        }
                    }
                }

                if (result.IsSuccess)
                {
                    // The updater receives result and records its violations there, so nothing
                    // needs to be merged after the call.
                    new ActionHarvestDalUpdater(result, connectLocal).UpdateAction(actions);
                }

                actionFilter.IsCompleteDelete = isCompleteDelete;
            }

            return result;
        }

        /// <summary>
        /// All third links of the actions are deleted and the current ones are inserted again. A
        /// null collection, a null action or a null item simply contributes no row, and an empty
        /// list is still passed to the insert.
        /// </summary>
        private BusinessResult UpdateActionThirds(ActionCollection actions, ActionInfoLevels actionInfoLevels, Connect connect, List<Guid> actionIds)
        {
            var result = new BusinessResult();
            if ((actionInfoLevels & ActionInfoLevels.Third) == ActionInfoLevels.Third)
            {
                result.Merge(DeleteActionSupportProdFact("PV.ActionSupport_Third", actionIds, connect));
                if (result.IsSuccess)
                {
                    List<ActionThird> actionThirds = actions?.Where(a => a?.ActionThirds != null)
                                               .SelectMany(a => a.ActionThirds)
                                               .Where(x => x != null)
                                               .ToList() ?? new List<ActionThird>();


                    result.Merge(InsertActionSupportThirds(actionThirds, connect));
                }
            }

            return result;
        }

        /// <summary>
        /// Equipment links are replaced the same way: delete everything for the ids, then insert
        /// the non-null equipments, skipping null actions and lists.
        /// </summary>
        private BusinessResult UpdateActionEquipments(ActionCollection actions, ActionInfoLevels actionInfoLevels, Connect connect, List<Guid> actionIds)
        {
            var result = new BusinessResult();
            if ((actionInfoLevels & ActionInfoLevels.Equipment) == ActionInfoLevels.Equipment)
            {
                result.Merge(DeleteActionSupportProdFact("PV.ActionSupport_Equipment", actionIds, connect));
                if (result.IsSuccess)
                {
                    List<ActionEquipment> actionEquipments = actions?.Where(a => a?.ActionEquipments != null)
                                           .SelectMany(a => a?.ActionEquipments)
                                           .Where(ae => ae != null)
                                           .ToList() ?? new List<ActionEquipment>();


                    result.Merge(InsertActionSupportEquipments(actionEquipments, connect));
                }
            }

            return result;
        }

        /// <summary>
        /// Chargé les actions en base pour ne pas avoir à les charger par MWC
        /// </summary>
        internal BusinessResult<ActionCollection> LoadExistingActions(IEnumerable<Guid> ids, ActionFilter actionFilter, Connect connect)
        {
            // Returns the stored versions of the given ids. Ids already in LoadedActions reuse
            // those objects. For example, with ids {A, B} and A cached, only B is read, and the
            // result holds the cached A plus the new B.
            BusinessResult<ActionCollection> result = new BusinessResult<ActionCollection>();
            BusinessResult businessResult = new BusinessResult();

            ActionCollection actionCollection = new ActionCollection();
            ActionCollection actionsLoaded = null;

            // pour gérer l'utilisation du contexte de synchronisation pour toutes les fiches utilisées

            bool useSyncContext = SyncSqlQueryService.CurrentSyncContext != null && SyncSqlQueryService.CurrentSyncContext.LoadingMode == LoadingMode.Minimal;

            // on réutilise le même objet pour les fiches déjà chargé 
            if (LoadedActions != null)
            {
                actionCollection.AddRange(LoadedActions.Where(item => ids.Contains(item.Id)));
            }
            else
            {
                // The cache lives on the service instance, so later calls on the same object reuse
                // what this call loads.
                LoadedActions = new ActionCollection();
            }

            // Except also removes duplicate ids, so each missing id is read once.
            var actionsToLoad = new List<Guid>(ids.Except(actionCollection.Select(item => item.Id)));
            if (actionsToLoad.Count > 0)
            {

                // pour gérer l'utilisation du contexte de synchronisation pour toutes les fiches utilisées
                if (useSyncContext)
                {
                    // While the actions are loaded, the context is switched to KeepContext and the
                    // ids are handed over through the filter's SyncFilter. The caller's filter
                    // keeps these IdsToLoad afterwards. Only header and plot data are read here,
                    // with null ids, and Minimal is set back after the call.
                    SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.KeepContext;

                    // on ajoute la liste des ids dans le contexte de synchro
                    if (actionFilter.SyncFilter == null)
                    {
                        actionFilter.SyncFilter = new SyncFilter();
                    }

                    actionFilter.SyncFilter.IdsToLoad = actionsToLoad;
                    actionsLoaded = LoadActionsWithDependencies(null, LoadingLevel.WithDependencies, ActionInfoLevels.CommonHeader | ActionInfoLevels.Plot, actionFilter, connect, businessResult);

                    SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Minimal;
                }
                else
                {
                    // Outside sync, the actions are read by id with header, plot, support,
                    // equipment, third and harvest data.
                    actionsLoaded = LoadActionsWithDependencies(
                        actionsToLoad,
                        LoadingLevel.WithClauses,
                        ActionInfoLevels.CommonHeader | ActionInfoLevels.Plot | ActionInfoLevels.Support | ActionInfoLevels.Equipment | ActionInfoLevels.Third | ActionInfoLevels.Harvest,
                        actionFilter,
                        connect,
                        businessResult);
                }

                // A null load adds nothing, and the violations still reach the result with
                // whatever the cache supplied.
                if (actionsLoaded != null)
                {
                    actionCollection.AddRange(actionsLoaded);
                    LoadedActions.AddRange(actionsLoaded);
                }
            }

            result.Merge(businessResult);
            result.Value = actionCollection;

            return result;
        }

        /// <summary>
        /// Ajoute ou met à jour les parcelles d'interventions de la liste des actions, qui n'ont pas de page de statue spécifique
        /// </summary>
        /// <param name="actions">Liste des actions à mettre à jour</param>
        /// <param name="actionFilter">Filtre les données </param>
        /// <param name="actionInfoLevels"> Le niveau d'information des actions envoyées</param>
        /// <param name="connect">Informations de connexion</param>
        /// <returns>Le contexte métier de l'action</returns>
        public static BusinessResult AddOrUpdateNewActionPlots(ActionCollection actions, FilterBase actionFilter, ActionInfoLevels actionInfoLevels, Connect connect)
        {
            // Surfaces are converted with the ratio before the rows are sent. The merge key is
            // ActionId, SupportId and DomainId.
            var result = new BusinessResult();
            if ((actionInfoLevels & ActionInfoLevels.Plot) == ActionInfoLevels.Plot)
            {
                // calcul du facteur pour convertir les surfaces en ares
                var surfaceUnitRatio = ComputeSurfaceUnitRatio(actionFilter, connect, result);

                // HOLDLOCK makes the match test and the insert of the MERGE hold their range lock
                // together. Target rows that are absent from the table parameter are left
                // untouched, because there is no NOT MATCHED BY SOURCE clause.
                var mergeSql =
            @"
            MERGE INTO PV.ActionSupport WITH (HOLDLOCK) AS ASupport			
            USING @ActionSupportResults AST	    
                ON (
                    ASupport.ActionId = AST.ActionId
                    AND ASupport.SupportId = AST.SupportId 
                    AND ASupport.DomainId = AST.DomainId
                    )
            WHEN MATCHED THEN
                UPDATE SET
                    ASupport.ActionId = AST.ActionId,
                    ASupport.SupportId = AST.SupportId,
                    ASupport.DomainId = AST.DomainId,
                    ASupport.SPEKindId = AST.SPEKindId,
                    ASupport.ZNTKindId = AST.ZNTKindId,
                    ASupport.GrowthStageId = AST.GrowthStageId,
                    ASupport.WorkedSurface = AST.WorkedSurface,
                    ASupport.SupportOrder = AST.SupportOrder,
                    ASupport.Comment = AST.Comment,
                    ASupport.RecognitionId = AST.RecognitionId,
                    ASupport.GuidanceId = AST.GuidanceId,
                    ASupport.PhenologicalStageId = AST.PhenologicalStageId
            WHEN NOT MATCHED THEN
                INSERT (RecognitionId, ActionId, SupportId, DomainId, SPEKindId, ZNTKindId, GrowthStageId, WorkedSurface, SupportOrder, Comment, GuidanceId, PhenologicalStageId)
                VALUES (AST.RecognitionId, AST.ActionId, AST.SupportId, AST.DomainId, AST.SPEKindId, AST.ZNTKindId, AST.GrowthStageId, AST.WorkedSurface, AST.SupportOrder, AST.Comment, AST.GuidanceId, AST.PhenologicalStageId);
                ;";

                // A failure while computing the ratio skips the write.
                if (result.IsSuccess)
                {
                    using (var session = new DataAccessSession<SqlDataExceptionHandlerActionPlot>(connect, result))
                    using (var actionSupportDataTable = ActionSupportsTable.Create())
                    {
                        foreach (var action in actions)
                        {
                            // The rows of every action are collected into one table, so the whole
                            // batch goes to the server in a single MERGE.
                            FillActionSupportDataTable(actionSupportDataTable, action.ActionPlots, surfaceUnitRatio, true);
                        }

                        // With no plot rows the MERGE is not sent, but the session can still be
                        // completed.
                        if (actionSupportDataTable?.Rows?.Count > 0)
                        {
                            using (var sqlCommand = session.CreateSqlCommand(mergeSql))
                            {
                                sqlCommand.Parameters.Clear();
                                // The rows are sent as the PV.ActionSupportTableType table-valued
                                // parameter, and the sync context is applied to the command before
                                // it runs.
                                sqlCommand.Parameters.Add(SqlQueryService.CreateDataTableParameter("@ActionSupportResults", "PV.ActionSupportTableType", actionSupportDataTable));
                                SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCommand);
                                sqlCommand.ExecuteNonQuery();
                            }
                        }

                        if (result.IsSuccess)
                        {
                            // The session is completed only if no violation was recorded.
                            session.Complete();
                        }
                    }
                }
            }

            return result;
        }
    }
}
