using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Harvest;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Sync;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// Service de synchronisation pour les actions.
    /// </summary>
    public class SyncActionService : SyncServiceBase, ISyncActionService
    {
        #region Override methods

        /// <summary>
        /// Récupère les données intervenant dans les différentes phases de la synchronisation.
        /// </summary>
        /// <param name="syncContext">Contexte de synchronisation.</param>
        /// <param name="addedEntities">Entités ajoutées.</param>
        /// <param name="updatedEntities">Entités modifiées.</param>
        /// <param name="deletedEntityIds">Ids des entités supprimées.</param>
        /// <returns>Le contexte de synchronisation.</returns>
        public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            // A null context throws here, before any out parameter is assigned.
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");

            // The out parameters start as null so that, once a violation stops the later phases,
            // the device receives null for those phases rather than stale data.
            addedEntities = null;
            updatedEntities = null;
            deletedEntityIds = null;
            businessResult = new BusinessResult();

            ActionDalService actionDalService = new ActionDalService();

            // Initialisation du filtre de récupération
            ActionFilter actionFilter = new ActionFilter();
            // Denormalized data is loaded so each action reaches the device with the descriptive
            // fields it needs to be shown offline.
            actionFilter.FilterInfoLevels = FilterInfoLevels.DenormalizedData;
            actionFilter.SyncFilter = syncContext.Parameters;
            // 'UnitConversionMode.ToSupplyUnit' est utilisé pour que les supports soient synchronisés dans l'unité des produits correspondants. La valeur est ensuite modifiée avant la synchro de chaque intrant
            actionFilter.UnitConversionMode = Common.List.Unit.UnitConversionMode.ToSupplyUnit;

            // The DAL reads SyncAction and the Last*EntityId values from this shared context, so
            // it must be set before each of the three loads below.
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            // Recherche des ajouts
            SyncSqlQueryService.CurrentSyncContext.SyncAction = Common.Sync.SyncAction.Add;
            // The same load call serves all three phases. SyncAction on the shared context is what
            // selects added, changed or removed rows. LastAddedEntityId is copied back right away
            // because the next phase overwrites the shared context's phase.
            addedEntities = actionDalService.LoadActionsWithDependencies(null, Common.LoadingLevel.Admin, syncContext.Parameters.ActionInfoLevels, actionFilter, null, businessResult);
            syncContext.LastAddedEntityId = SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId;

            // The update and removal phases only run while no violation has been recorded, so a
            // failed add load leaves the other two outputs null.
            if (!businessResult.HasViolations())
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = Common.Sync.SyncAction.Update;
                ActionCollection actions = actionDalService.LoadActionsWithDependencies(null, LoadingLevel.Admin, syncContext.Parameters.ActionInfoLevels, actionFilter, null, businessResult);
                // Changed actions left with no plot are not sent, because the device has nothing
                // to show for them.
                updatedEntities = RemoveEmptyPlotActions(actions);
                syncContext.LastUpdatedEntityId = SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId;

            }

            // Recherche des suppressions
            if (!businessResult.HasViolations())
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = Common.Sync.SyncAction.Remove;
                ActionCollection actions = actionDalService.LoadActionsWithDependencies(null, LoadingLevel.Admin, syncContext.Parameters.ActionInfoLevels, actionFilter, null, businessResult);
                // Only the ids are sent for removals. The device needs nothing else to delete its
                // copy.
                deletedEntityIds = actions.Select(item => item.Id);
                syncContext.LastDeletedEntityId = SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId;
            }

            return syncContext;
        }


        /// <summary>
        /// Met à jour les données.
        /// </summary>
        /// <param name="syncContext">Contexte de synchronisation contenant entre autres l'id du poste.</param>
        /// <param name="addedEntities">Entités ajoutées.</param>
        /// <param name="updatedEntities">Entités modifiées.</param>
        /// <param name="deletedEntityIds">Ids des entités supprimées.</param>       
        /// <returns>Résultat de la mise à jour des données.</returns>
        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            // All three collections are required, though they may be empty.
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

            businessResult = new BusinessResult();

            // The Cast throws if the device sends anything other than Common.Action.Action.
            ActionCollection actionsToAdd = new ActionCollection(addedEntities.Cast<Common.Action.Action>());
            ActionCollection actionsToUpdate = new ActionCollection(updatedEntities.Cast<Common.Action.Action>());
            ActionCollection actionsToDelete = new ActionCollection();
            // allActions collects actions to be sent back to the device as updates: switched
            // product ids, partly deleted plots, and actions reloaded after an error. It is
            // returned as EntitiesToUpdate.
            ActionCollection allActions = new ActionCollection();
            // plotResultActions is filled by UpdateActionPlotResults with every action whose
            // consumption must be recomputed.
            ActionCollection plotResultActions = new ActionCollection();
            List<Guid> actionIdsToDelete = deletedEntityIds.Cast<Guid>().ToList();
            // existingActionIds holds the ids the device must delete on its side: rejected adds,
            // deletions forced by checks, and updates of actions no longer in the base. It is
            // returned as EntityIdsToDelete.
            List<Guid> existingActionIds = new List<Guid>();
            ActionFilter actionFilter = new ActionFilter
            {
                FilterInfoLevels = FilterInfoLevels.DenormalizedData,
                SyncFilter = syncContext.Parameters,
                // 'UnitConversionMode.ToSupplyUnit' est utilisé pour que les supports soient synchronisés dans l'unité des produits correspondants. La valeur est ensuite modifiée avant la synchro de chaque intrant
                UnitConversionMode = Common.List.Unit.UnitConversionMode.ToSupplyUnit,
                IsActionTimeExcluded = syncContext.Parameters.IsActionTimeExcluded
            };

            // deviceSyncFilter is null when the sync does not come from a mobile device. The id
            // switching and the fertilizer content check depend on this.
            DeviceSyncFilter deviceSyncFilter = syncContext.Parameters as DeviceSyncFilter;

            // The context and the caller kind are process-wide. CallerKind is reset to Tools
            // further down, after all the saves.
            SyncSqlQueryService.CurrentSyncContext = syncContext;
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.SynchroDaemon;

            //***** Suppression des actions vides ******
            RemoveEmptyAddedActions(businessResult, actionsToAdd);

            //***** Suppression des actions ******
            actionsToDelete = DeleteActions(businessResult, actionsToDelete, actionIdsToDelete, actionFilter);

            //***** Basculement des prod fact ******
            if (deviceSyncFilter != null)
            {
                // Ids are switched before the checks so that the product and batch existence
                // checks see the ids kept in the base, not the device's duplicates.
                SwitchSupplyId(actionsToAdd, actionsToUpdate, deviceSyncFilter, allActions, businessResult);
                // Both switches append the touched actions to allActions, so they are sent back
                // with the ids that were kept.
                SwitchSupplyBacthNumberId(actionsToAdd, actionsToUpdate, deviceSyncFilter, allActions, businessResult);
            }

            //***** Ajouts des actions trouvées en double *****
            ManageExistingActions(businessResult, actionsToAdd, actionsToUpdate, existingActionIds);

            //***** Contrôle des actions à ajouter  *****
            CheckAddedActions(businessResult, actionsToAdd, allActions, existingActionIds);

            //***** Contrôle des actions à modifier *****
            CheckUpdatedActions(syncContext, businessResult, actionsToUpdate, allActions, existingActionIds, actionFilter);

            //***** Modification des actions dans la base *****
            UpdateActions(syncContext, businessResult, actionsToUpdate, actionFilter, deviceSyncFilter);

            //***** Ajout à la base des actions reçues *****
            AddActions(businessResult, actionsToAdd, actionFilter, deviceSyncFilter);

            //***** Mise à jour des actionPlotResults *****
            UpdateActionPlotResults(businessResult, actionsToAdd, actionsToUpdate, actionsToDelete, plotResultActions);

            // Order matters in the steps above. Deletions run before the existence checks so ids
            // removed in this sync count as missing. Duplicate adds are moved to updates before
            // each list is checked. Updates are saved before adds. Plot results are computed last,
            // from the lists as the checks left them.
            UpdateDataResult result = new UpdateDataResult();

            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Tools;

            //Le résultat sera utilisé par le service d'envoi pour renvoyer des éléments qui n'ont pu faire l'objet d'une mise à jour' 
            result.EntitiesToUpdate = allActions;
            // These ids are not the device's deletions. They are the ids the device must drop
            // because the server rejected or removed those actions.
            result.EntityIdsToDelete = existingActionIds;
            // The counts are taken after the checks, so rejected actions are not counted as added
            // or updated. DeletedEntitiesCount also includes the deletions forced during the
            // checks.
            result.SynchronizedElementsInfos = new SynchronizedElementsInfos()
                                                        {
                                                            AddedEntitiesCount = actionsToAdd.Count,
                                                            UpdatedEntitiesCount = actionsToUpdate.Count,
                                                            DeletedEntitiesCount = actionIdsToDelete.Count
                                                        };

            // Empty actions left in the farm groups are cleaned only once, on the last update call
            // of the sync.
            if (SyncSqlQueryService.IsLastUpdate)
            {
                businessResult.Merge(DeleteEmptyActions(actionFilter.SyncFilter.FarmGroupIds));
            }

            return result;
        }

        /// <summary>
        /// Added actions with no plot are dropped before any check. Each one gets an
        /// AllDeletedPlotsAction message so the device knows why it was not saved.
        /// </summary>
        private static void RemoveEmptyAddedActions(BusinessResult businessResult, ActionCollection addedActions)
        {
            // The empty actions are collected into a separate list first, so the removal below
            // does not change the list being enumerated.
            ActionCollection emptyAddedActions = new ActionCollection(addedActions.Where(item => item.ActionPlots.IsNullOrEmpty()));

            if (!emptyAddedActions.Any())
            {
                return;
            }

            addedActions.RemoveAll(item => emptyAddedActions.Contains(item));
            SyncActionRuleService syncActionRuleService = new SyncActionRuleService();

            foreach (Common.Action.Action action in emptyAddedActions)
            {
                syncActionRuleService.AddBusinessSyncMessage(action, new SyncActionMessageParameters
                {
                    MessageId = "Core.Action.Message.GenericActionSyncMessage",
                    IsOperationShowing = true,
                    ErrorKind = BusinessErrorKindsPV.Sync.ActionRef.AllDeletedPlotsAction
                }, null, businessResult);
            }
        }

        /// <summary>
        /// Contrôle les actions à editer.
        /// </summary>
        /// <param name="updatedActions">Les actions à modifier.</param>
        /// <param name="actionsToUpdate">Les actions complétes à modifier.</param>
        /// <param name="actionIdsToDelete">Identifiants des actions à supprimer.</param>
        /// <param name="actionFilter">Filtre de chargement des actions.</param>
        private static void CheckUpdatedActions(SyncContext syncContext, BusinessResult businessResult, ActionCollection updatedActions, ActionCollection actionsToUpdate, List<Guid> actionIdsToDelete, ActionFilter actionFilter)
        {
            // Rejected updated actions follow one of two paths. Deleted descriptions, unknown
            // products, species conflicts and unit conflicts keep the action in the base and send
            // the base copy back. Fully deleted plots, advice actions with no crop plot, and
            // deleted growth stages make the device delete the action.
            CommonRule commonRule = new CommonRule();
            BusinessResult localBusinessResult = new BusinessResult();
            List<Guid> actionIdsInError = new List<Guid>();

            ActionRuleService actionRuleService = new ActionRuleService();

            //Controle des éléments liés
            actionRuleService.CheckLinkedData(updatedActions, localBusinessResult);
            if (localBusinessResult.HasViolations())
            {
                businessResult.Merge(localBusinessResult);
                // These actions stay in the base unchanged. Their ids are kept so the stored
                // version can be reloaded below and sent back over the device's copy.
                foreach (Guid actionId in commonRule.GetViolatedEntityIds(localBusinessResult, "Id", new int[] { BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted, BusinessErrorKindsPV.Sync.ActionRef.UnavailableProdFact }))
                {
                    updatedActions.RemoveAll(item => item.Id == actionId);
                    if (!actionIdsInError.Contains(actionId))
                    {
                        actionIdsInError.Add(actionId);
                    }
                }

                // These two checks read the same localBusinessResult filled by CheckLinkedData.
                // They run only when it holds violations.
                CheckDeletedPlotsFromUpdatedActions(updatedActions, actionIdsToDelete, commonRule, localBusinessResult);
                CheckUpdatedAdviceActions(updatedActions, actionIdsToDelete, commonRule, localBusinessResult);

                // An action whose plot growth stages were deleted is removed from the device
                // instead of being updated.
                foreach (Guid actionId in commonRule.GetViolatedEntityIds(localBusinessResult, "Id", new int[] { BusinessErrorKindsPV.Sync.ActionRef.DeletedActionPlotGrowthStages }))
                {
                    if (!actionIdsToDelete.Contains(actionId))
                    {
                        actionIdsToDelete.Add(actionId);
                        updatedActions.RemoveAll(item => item.Id == actionId);
                    }
                }

                // Actions with only some plots deleted are kept. Their supports on those plots are
                // removed and the action is sent back.
                CheckPartialDeletedPlotsAction(updatedActions, actionsToUpdate, localBusinessResult, businessResult);
            }

            //unités des parcelles
            LoadParcelsService loadParcelsService = new LoadParcelsService();
            // RespectThreshold is off so that every plot used by the remaining actions is loaded,
            // however many there are. With an empty id set, the later checks find no plot.
            LookupPlotFilter lookupPlotFilter = new LookupPlotFilter { LoadingLevel = Common.LoadingLevel.Medium, IdsToLoad = new HashSet<Guid>(updatedActions.SelectMany(action => action.ActionPlots).Select(plot => plot.PlotId)), RespectThreshold = false };
            // localBusinessResult is replaced here by the plot loading result, which the species
            // check then merges.
            LookupPlotCollection actionPlots = loadParcelsService.LoadPlots(lookupPlotFilter, out localBusinessResult);

            //Interdiction de renseigner plusieurs espéces botaniques pour une récolte
            foreach (Guid actionId in CheckActionMultiBotanicalSpeciesUsed(updatedActions, actionPlots, localBusinessResult, businessResult))
            {
                if (!actionIdsToDelete.Contains(actionId))
                {
                    updatedActions.RemoveAll(item => item.Id == actionId);
                    if (!actionIdsInError.Contains(actionId))
                    {
                        actionIdsInError.Add(actionId);
                    }
                }
            }

            //controle de la cohérence des unités des parcelles (ha => Plant; m² => Arbor) et des unités récolte (kg =>P; t => A)
            BusinessResult<List<Guid>> actionHarvestCheckResult = CheckActionPlotUnit(updatedActions);

            businessResult.Merge(actionHarvestCheckResult);

            foreach (Guid actionId in actionHarvestCheckResult.Value)
            {
                if (!actionIdsToDelete.Contains(actionId))
                {
                    updatedActions.RemoveAll(item => item.Id == actionId);
                    if (!actionIdsInError.Contains(actionId))
                    {
                        actionIdsInError.Add(actionId);
                    }
                }

            }
            // With no rejected action, there is nothing to reload from the base.
            if (actionIdsInError.Count == 0)
            {
                return;
            }

            //on retire de la mise à jour les actions en erreurs
            actionFilter.SyncFilter.IdsToLoad = actionIdsInError;
            //On recharge depuis la bdd les recoltes en erreurs à rajouter dans la réponse de synchronisation
            SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.OnlyOldData;
            localBusinessResult = new BusinessResult();
            // OnlyOldData reads the stored version, not the device's changes. The mode is restored
            // to Full right after.
            ActionCollection actionsInError = new ActionDalService().LoadActionsWithDependencies(null, LoadingLevel.High, syncContext.Parameters.ActionInfoLevels, actionFilter, null, localBusinessResult);
            SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Full;
            actionFilter.SyncFilter.IdsToLoad = null;

            // Reloaded actions are sent back only if the reload succeeded. A partial reload would
            // otherwise overwrite device data with incomplete actions.
            if (!localBusinessResult.HasViolations())
            {
                actionsToUpdate.AddRange(actionsInError);
            }

            businessResult.Merge(localBusinessResult);
        }

        /// <summary>
        /// Actions whose plots were all deleted are removed from the update and added once to the
        /// device deletion list.
        /// </summary>
        private static void CheckDeletedPlotsFromUpdatedActions(ActionCollection updatedActions, List<Guid> actionIdsToDelete, CommonRule commonRule, BusinessResult localBusinessResult)
        {
            foreach (Guid actionId in commonRule.GetViolatedEntityIds(localBusinessResult, "Id", new int[] { BusinessErrorKindsPV.Sync.ActionRef.AllDeletedPlotsAction }))
            {
                if (!actionIdsToDelete.Contains(actionId))
                {
                    actionIdsToDelete.Add(actionId);
                    updatedActions.RemoveAll(item => item.Id == actionId);
                }
            }
        }

        /// <summary>
        /// Advice actions with no plot that still carries a crop are handled the same way as
        /// actions with all plots deleted.
        /// </summary>
        private static void CheckUpdatedAdviceActions(ActionCollection updatedActions, List<Guid> actionIdsToDelete, CommonRule commonRule, BusinessResult localBusinessResult)
        {
            foreach (Guid actionId in commonRule.GetViolatedEntityIds(localBusinessResult, "Id", new int[] { BusinessErrorKindsPV.Sync.ActionRef.AllNoCropPlotsAdviceAction }))
            {
                if (!actionIdsToDelete.Contains(actionId))
                {
                    actionIdsToDelete.Add(actionId);
                    updatedActions.RemoveAll(item => item.Id == actionId);
                }
            }
        }

        /// <summary>
        /// Contrôle les actions à editer.
        /// </summary>
        /// <param name="addedActions">Les actions à ajouter.</param>
        /// <param name="actionsToUpdate">Les actions complétes à ajouter.</param>
        /// <param name="actionIdsToDelete">Identfiants des actions à supprimer.</param>
        private static void CheckAddedActions(BusinessResult businessResult, ActionCollection addedActions, ActionCollection actionsToUpdate, List<Guid> actionIdsToDelete)
        {
            // In the add path, every rejected action is deleted on the device, since the base has
            // no stored version to send back.
            CommonRule commonRule = new CommonRule();
            BusinessResult localBusinessResult = new BusinessResult();

            ActionRuleService actionRuleService = new ActionRuleService();

            //Controle des éléments liés
            actionRuleService.CheckLinkedData(addedActions, localBusinessResult);

            if (localBusinessResult.HasViolations())
            {
                businessResult.Merge(localBusinessResult);
                // Unlike the update path, unknown products, unknown farm labor and deleted
                // descriptions here also lead to deletion on the device.
                foreach (Guid actionId in commonRule.GetViolatedEntityIds(localBusinessResult, "Id", new int[] { BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted, BusinessErrorKindsPV.Sync.ActionRef.AllDeletedPlotsAction, BusinessErrorKindsPV.Sync.ActionRef.UnavailableProdFact, BusinessErrorKindsPV.Sync.ActionRef.UnavailableFarmLabor, BusinessErrorKindsPV.Sync.ActionRef.AllNoCropPlotsAdviceAction }))
                {
                    if (!actionIdsToDelete.Contains(actionId))
                    {
                        actionIdsToDelete.Add(actionId);
                        addedActions.RemoveAll(item => item.Id == actionId);
                    }
                }

                // An added action with only some plots deleted is kept without those plots and
                // sent back to the device.
                CheckPartialDeletedPlotsAction(addedActions, actionsToUpdate, localBusinessResult, businessResult);
            }

            //unités des parcelles
            LoadParcelsService loadParcelsService = new LoadParcelsService();
            LookupPlotFilter lookupPlotFilter = new LookupPlotFilter { LoadingLevel = Common.LoadingLevel.Medium, IdsToLoad = new HashSet<Guid>(addedActions.SelectMany(action => action.ActionPlots).Select(plot => plot.PlotId)), RespectThreshold = false };
            LookupPlotCollection actionPlots = loadParcelsService.LoadPlots(lookupPlotFilter, out localBusinessResult);

            //Interdiction de renseigner plusieurs espéces botaniques pour une récolte
            foreach (Guid actionId in CheckActionMultiBotanicalSpeciesUsed(addedActions, actionPlots, localBusinessResult, businessResult))
            {
                if (!actionIdsToDelete.Contains(actionId))
                {
                    actionIdsToDelete.Add(actionId);
                    addedActions.RemoveAll(item => item.Id == actionId);
                }
            }

            // Contrôle de la cohérence de récolte/parcelles
            BusinessResult<List<Guid>> harvestCheckResult = CheckActionHarvestAndPlotsConsistency(addedActions, actionPlots);
            foreach (Guid actionId in harvestCheckResult.Value)
            {
                if (!actionIdsToDelete.Contains(actionId))
                {
                    actionIdsToDelete.Add(actionId);
                    addedActions.RemoveAll(item => item.Id == actionId);
                }
            }

            // The harvest result is merged after the ids are used, so its messages still reach the
            // caller.
            businessResult.Merge(harvestCheckResult);

            //Controle de la cohérence des unités des parcelles (ha => Plant; m² => Arbor) et des unités récolte (kg =>P; t => A)
            BusinessResult<List<Guid>> actionHarvestCheckResult = CheckActionPlotUnit(addedActions);
            businessResult.Merge(actionHarvestCheckResult);
            foreach (Guid actionId in actionHarvestCheckResult.Value)
            {
                if (!actionIdsToDelete.Contains(actionId))
                {
                    actionIdsToDelete.Add(actionId);
                    addedActions.RemoveAll(item => item.Id == actionId);
                }
            }
        }

        /// <summary>
        /// The parameter named actionIdsToDelete receives the ids of updated actions that no longer
        /// exist in the base, so the device drops them.
        /// </summary>
        private static void ManageExistingActions(BusinessResult businessResult, ActionCollection addedActions, ActionCollection updatedActions, List<Guid> actionIdsToDelete)
        {
            //Traiter ici les cas ou les actions déclarées en ajout existent déjà en base (peut arriver si action déclenchée) : on les déplace dans la liste des actions en modification
            CommonRuleService commonRuleService = new CommonRuleService();
            BusinessResult localBusinessResult = new BusinessResult();

            // An add whose id is already in PV.Action is treated as an update. Saving it as an
            // insert would duplicate the key.
            List<Guid> existingActionIds = commonRuleService.GetExistingIds(addedActions.Select(item => item.Id).ToList(), "PV.Action", "Id", null, localBusinessResult);

            businessResult.Merge(localBusinessResult);

            if (!existingActionIds.IsNullOrEmpty())
            {
                // Actions are copied to the update list before being removed from the add list.
                // Reversing the two lines would lose them.
                updatedActions.AddRange(addedActions.Where(item => existingActionIds.Contains(item.Id)));
                addedActions.RemoveAll(item => existingActionIds.Contains(item.Id));
            }

            localBusinessResult = new BusinessResult();
            // This runs after the move, so adds that became updates are checked as well. An update
            // of an action deleted in the base cannot be applied.
            List<Guid> unExistingActionIds = commonRuleService.GetUnexistingIds(updatedActions.Select(item => item.Id).ToList(), "PV.Action", "Id", null, localBusinessResult);

            businessResult.Merge(localBusinessResult);

            if (unExistingActionIds.IsNullOrEmpty())
            {
                return;
            }

            foreach (Guid unExistingActionId in unExistingActionIds)
            {
                // First cannot fail here, since every unexisting id came from updatedActions.
                Common.Action.Action unExistingAction = updatedActions.First(item => item.Id == unExistingActionId);
                SyncActionRuleService syncActionRuleService = new SyncActionRuleService();
                syncActionRuleService.AddBusinessSyncMessage(unExistingAction, new SyncActionMessageParameters
                {
                    MessageId = "Core.Action.Message.GenericActionSyncMessage",
                    IsOperationShowing = true,
                    ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DeletedModified
                }, null, businessResult);
            }

            // The device is told to delete its copy, and the update is dropped.
            actionIdsToDelete.AddRange(unExistingActionIds);
            updatedActions.RemoveAll(item => unExistingActionIds.Contains(item.Id));
        }

        /// <summary>
        /// Met à jour les consommations des intrants
        /// </summary>
        /// <param name="businessResult">Résultat d'exécution</param>
        /// <param name="addedActions">Actions ajoutées</param>
        /// <param name="updatedActions">Actions mises à jour</param>
        /// <param name="deleteActions">Actions supprimées</param>
        /// <param name="allActions">Liste de toutes les actions utilisées pour la synchronisation</param>
        private static void UpdateActionPlotResults(BusinessResult businessResult, ActionCollection addedActions, ActionCollection updatedActions, ActionCollection deleteActions, ActionCollection allActions)
        {
            // Consumptions are not recomputed after any failure, so no partial save feeds the
            // totals.
            if (!businessResult.IsSuccess)
            {
                return;
            }

            // OnlyOldData is set for the whole recomputation and reset to Full at the end. If
            // FertiService throws, the mode is not reset.
            SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.OnlyOldData;

            // Deleted actions are included so the consumptions they contributed are removed from
            // the totals.
            allActions.AddRange(deleteActions);
            allActions.AddRange(addedActions);
            allActions.AddRange(updatedActions);

            // Status 1 and status 2 are the two kinds the comment below calls real actions and
            // intervention plans. Null actions and null descriptions count as neither.
            bool isRealAction = allActions?.Any(item => item?.ActionDescription?.ActionStatusId == 1) == true;
            bool isInterventionPlan = allActions?.Any(item => item?.ActionDescription?.ActionStatusId == 2) == true;

            //si la liste contient à la fois des actions réeles et des plans d'interventions, il faut reconstituer un des deux types pour que la récupération des consos ne soit pas comparée plusieurs fois
            if ((isRealAction && !isInterventionPlan) || (!isRealAction && isInterventionPlan))
            {
                // Example: if every action has status 1, a blank action with status 2 and no plot
                // is added, so both kinds are present. If neither status is present, nothing is
                // added.
                int statusId = isRealAction ? 2 : 1;
                allActions.Add(new Common.Action.Action { ActionDescription = new ActionDescription { ActionStatusId = statusId }, ActionPlots = new ActionPlotCollection() });
            }

            BusinessResult tempBusinessResult = new BusinessResult();
            new FertiService().UpdateActionPlotResults(allActions, null, null, tempBusinessResult);
            businessResult.Merge(tempBusinessResult);

            SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Full;
        }

        private static ActionCollection DeleteActions(BusinessResult businessResult, ActionCollection deleteActions, List<Guid> deletedActionIds, ActionFilter actionFilter)
        {
            // Nothing is deleted after an earlier failure or when the device sent no deletion.
            if (!businessResult.IsSuccess || deletedActionIds.IsNullOrEmpty())
            {
                return deleteActions;
            }

            ActionDalService actionDalService = new ActionDalService();
            actionFilter.SyncFilter.IdsToLoad = deletedActionIds;
            // The stored version is loaded before deletion. It is what UpdateActionPlotResults
            // needs to remove these actions' consumptions.
            SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.OnlyOldData;

            BusinessResult localBusinessResult = new BusinessResult();
            deleteActions = actionDalService.LoadActionsWithDependencies(null, Common.LoadingLevel.Medium, ActionInfoLevels.Description | ActionInfoLevels.Plots, actionFilter, null, localBusinessResult);

            businessResult.Merge(localBusinessResult);
            SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Full;
            // IdsToLoad is cleared before the delete so the shared filter does not restrict later
            // loads.
            actionFilter.SyncFilter.IdsToLoad = null;
            // localBusinessResult is reused, so violations from the load are merged a second time
            // here.
            actionDalService.DeleteActions(deletedActionIds.ToList(), false, ActionDeleteMode.Sync, actionFilter, null, localBusinessResult);
            businessResult.Merge(localBusinessResult);

            return deleteActions;
        }

        private static void AddActions(BusinessResult businessResult, ActionCollection addedActions, ActionFilter actionFilter, DeviceSyncFilter deviceSyncFilter)
        {
            // No insert is attempted once an earlier step has failed, even for actions that passed
            // their own checks.
            if (!businessResult.IsSuccess || !addedActions.Any())
            {
                return;
            }

            BusinessResult localBusinessResult = new BusinessResult();
            int addedEntitiesCount;
            new ActionDalService().AddActions(addedActions, actionFilter, null, localBusinessResult, out addedEntitiesCount);
            businessResult.Merge(localBusinessResult);

            //En mobilité on n'utilise pas cette methode pour vérifier les actions avec produit conte
            if (deviceSyncFilter == null)
            {
                // The fertilizer content check runs only when deviceSyncFilter is null.
                businessResult.Merge(ActionRuleService.CheckFertilizerContentActionSupportSupplies(new HashSet<Guid>(addedActions.Select(a => a.Id))));
            }
        }

        private static void UpdateActions(SyncContext syncContext, BusinessResult businessResult, ActionCollection updatedActions, ActionFilter actionFilter, DeviceSyncFilter deviceSyncFilter)
        {
            if (!businessResult.IsSuccess || !updatedActions.Any())
            {
                return;
            }

            BusinessResult localBusinessResult = new BusinessResult();
            // The last argument is passed as true, unlike the add call.
            new ActionDalService().UpdateActions(updatedActions, syncContext.Parameters.ActionInfoLevels, actionFilter, null, localBusinessResult, true);
            businessResult.Merge(localBusinessResult);

            //En mobilité on n'utilise pas cette methode pour vérifier les actions avec produit conte
            if (deviceSyncFilter == null)
            {
                businessResult.Merge(ActionRuleService.CheckFertilizerContentActionSupportSupplies(new HashSet<Guid>(updatedActions.Select(a => a.Id))));
            }
        }

        /// <summary>
        /// Bascule les prodfact non existants précédemment inconnus (en double) vers les prodfact connus (de base)
        /// </summary>
        /// <param name="addedActions">Les actions à ajouter.</param>
        /// <param name="updatedActions">Les actions à mettre à jour.</param>
        /// <param name="deviceSyncFilter">Les informations de la synchronisation en cours.</param>
        /// <param name="actionsToUpdate">Les actions mis à jour à réenvoyer.</param>
        /// <param name="businessResult">Contrôles réalisés lors de la récupération de la données.</param>
        private static void SwitchSupplyId(ActionCollection addedActions, ActionCollection updatedActions, DeviceSyncFilter deviceSyncFilter, ActionCollection actionsToUpdate, BusinessResult businessResult)
        {
            // The switched pairs recorded for this device history entry map the device's duplicate
            // product ids to the product ids kept in the base.
            SyncDeviceDAL syncDeviceDAL = new SyncDeviceDAL(null, businessResult);
            List<SyncDeviceSwitchedId> switchedIds = syncDeviceDAL.LoadSyncDeviceSwitchedIds(deviceSyncFilter.SyncDeviceHistoryId, Common.Concept.ActionSupply);
            // A loading failure also stops the switch, so actions keep the device's ids.
            if (!businessResult.IsSuccess || switchedIds.Count == 0)
            {
                return;
            }

            //Basculement des Id de PordFact
            foreach (Common.Action.Action action in addedActions.Union(updatedActions))
            {
                foreach (ActionSupply actionSupply in action.ActionSupplies)
                {
                    foreach (SyncDeviceSwitchedId switchedId in switchedIds)
                    {
                        // SwitchedId is stored as text, so it is compared with the Guid's default
                        // string form. A differently formatted value would never match.
                        if (actionSupply.ProdFactId.ToString() == switchedId.SwitchedId)
                        {
                            // new Guid throws if KeptId is not a valid Guid.
                            actionSupply.ProdFactId = new Guid(switchedId.KeptId);
                            // Support rows point to the same product and must be switched with it,
                            // or they would still reference the duplicate id.
                            foreach (ActionSupportSupply actionSupportProdFact in actionSupply.ActionSupportProdFacts)
                            {
                                actionSupportProdFact.ProdFactId = new Guid(switchedId.KeptId);
                            }

                            //on ajoute l'action à mettre à jour si elle n'a pas déjà été ajouté
                            if (!actionsToUpdate.Exists(item => item.Id == action.Id))
                            {
                                actionsToUpdate.Add(action);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Bascule les lots non existants précédemment inconnus (en double) vers les connus (de base)
        /// </summary>
        /// <param name="addedActions">Les actions à ajouter.</param>
        /// <param name="updatedActions">Les actions à mettre à jour.</param>
        /// <param name="deviceSyncFilter">Les informations de la synchronisation en cours.</param>
        /// <param name="actionsToUpdate">Les actions mis à jour à réenvoyer.</param>
        /// <param name="businessResult">Contrôles réalisés lors de la récupération de la données.</param>
        private static void SwitchSupplyBacthNumberId(ActionCollection addedActions, ActionCollection updatedActions, DeviceSyncFilter deviceSyncFilter, ActionCollection actionsToUpdate, BusinessResult businessResult)
        {
            SyncDeviceDAL syncDeviceDAL = new SyncDeviceDAL(null, businessResult);
            // ToDictionary throws if the same SwitchedId appears twice, and new Guid throws on any
            // malformed id.
            Dictionary<Guid, Guid> switchedIds = syncDeviceDAL.LoadSyncDeviceSwitchedIds(deviceSyncFilter.SyncDeviceHistoryId, Common.Concept.StockBatchNumber).ToDictionary(i => new Guid(i.SwitchedId), i => new Guid(i.KeptId));
            // The set is seeded with actions already added by SwitchSupplyId, so an action is
            // never sent back twice.
            HashSet<Guid> actionsUpdated = new HashSet<Guid>(actionsToUpdate.Select(i => i.Id));
            if (!businessResult.IsSuccess || switchedIds.Count == 0)
            {
                return;
            }

            //Basculement des Id de lots
            foreach (Common.Action.Action action in addedActions.Union(updatedActions))
            {
                foreach (ActionSupply actionSupply in action.ActionSupplies)
                {
                    if (actionSupply.ActionSupplyBatchNumberIds != null)
                    {
                        for (int i = 0; i < actionSupply.ActionSupplyBatchNumberIds.Count; i++)
                        {
                            Guid keptId;
                            if (switchedIds.TryGetValue(actionSupply.ActionSupplyBatchNumberIds[i], out keptId))
                            {
                                // Each batch id is replaced in place, so the action is saved with
                                // the kept batch.
                                actionSupply.ActionSupplyBatchNumberIds[i] = keptId;

                                // Ajout de l'action en mise à jour pour le renvoi au poste
                                if (!actionsUpdated.Contains(action.Id))
                                {
                                    actionsToUpdate.Add(action);
                                    actionsUpdated.Add(action.Id);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Contrôle la cohérence entre les parcelles, les récoltes et les espéces botaniques des parcelles utilisées
        /// </summary>
        /// <param name="actions">Liste de  récoltes</param>
        /// <param name="actionPlots">Liste des parcelles</param>
        /// <returns>résultat fonctionnel des contrôles</returns>
        private static BusinessResult<List<Guid>> CheckActionHarvestAndPlotsConsistency(ActionCollection actions, LookupPlotCollection actionPlots)
        {
            HashSet<Guid> harvestProdFactIds = new HashSet<Guid>();
            BusinessResult<List<Guid>> businessResult = new BusinessResult<List<Guid>> { Value = new List<Guid>() };

            // With no action or no plot there is nothing to compare, and an empty list is
            // returned.
            if (actions.IsNullOrEmpty() || actionPlots.IsNullOrEmpty())
            {
                return businessResult;
            }

            foreach (Common.Action.Action action in actions)
            {
                foreach (ActionHarvest harvest in action.ActionHarvests)
                {
                    harvestProdFactIds.Add(harvest.ProdFactId);
                }
            }

            // WithoutEmpty together with the product ids limits the load to the harvest products
            // the actions use.
            LookupHarvestFilter filter = new LookupHarvestFilter { DataKinds = Common.DataKinds.WithoutEmpty, LoadingLevel = Common.LoadingLevel.Medium, IdsToLoad = harvestProdFactIds };
            List<LookupHarvest> harvests = HarvestDalService.Load(filter, null, businessResult);
            if (!businessResult.IsSuccess)
            {
                return businessResult;
            }

            List<Guid> actionIdsInconsistant = new List<Guid>();

            foreach (Common.Action.Action action in actions)
            {
                foreach (ActionHarvest harvest in action.ActionHarvests)
                {
                    // A harvest product missing from the lookup is skipped, not reported.
                    LookupHarvest lh = harvests.FirstOrDefault(x => x.Id == harvest.ProdFactId);

                    // On vérifie la cohérence avec les récoltes kunactive que s'il y a des récoltes dans le fichier de synchro
                    if (lh != null && actionPlots.FirstOrDefault(x => action.ActionPlots.Select(item => item.PlotId).Contains(x.PlotId) && x.BotanicalSpeciesId == lh.BotanicalSpeciesId) == null)
                    {
                        // An action with several mismatching harvests is listed once for each
                        // mismatch, so it gets one message per occurrence.
                        actionIdsInconsistant.Add(action.Id);
                    }
                }
            }

            foreach (Guid actionId in actionIdsInconsistant)
            {
                SyncActionRuleService syncActionRuleService = new SyncActionRuleService();
                syncActionRuleService.AddBusinessSyncMessage(actions.First(x => x.Id == actionId), new SyncActionMessageParameters
                {
                    MessageId = "Core.Action.Message.GenericActionSyncMessage",
                    IsOperationShowing = true,
                    ErrorKind = BusinessErrorKindsPV.Sync.ActionRef.HarvestAndPlotsInconsistency,
                    ActionParts = ActionParts.None
                }, null, businessResult);

                businessResult.Value.Add(actionId);
            }

            return businessResult;
        }

        /// <summary>
        /// Contrôle la cohérence de d'unités des parcelles (ha => Plant; m² => Arbor) et des unités récolte (kg =>P; t => A)
        /// </summary>
        /// <param name="checkingActions">actions à vérifier</param>
        /// <returns>résultat fonctionnel des contrôles</returns>
        private static BusinessResult<List<Guid>> CheckActionPlotUnit(ActionCollection checkingActions)
        {
            BusinessResult<List<Guid>> actionInconsistencyResult = new BusinessResult<List<Guid>> { Value = new List<Guid>() };

            if (checkingActions.IsNullOrEmpty())
            {
                return actionInconsistencyResult;
            }

            // Cohérence des culture>unité culture<>type de récolte<>unité récolte
            actionInconsistencyResult = ActionRuleService.CheckActionPlotUnit(checkingActions, null);
            if (!actionInconsistencyResult.IsSuccess)
            {
                return actionInconsistencyResult;
            }

            foreach (Guid actionId in actionInconsistencyResult.Value)
            {
                Common.Action.Action checkingAction = checkingActions.FirstOrDefault(item => item.Id == actionId);

                // Ids that are not in checkingActions get no message but stay in Value.
                if (checkingAction != null)
                {
                    // Ajout du message
                    SyncActionRuleService syncActionRuleService = new SyncActionRuleService();
                    syncActionRuleService.AddBusinessSyncMessage(checkingAction, new SyncActionMessageParameters
                    {
                        MessageId = "Core.Action.Message.GenericActionSyncMessage",
                        IsOperationShowing = true,
                        ErrorKind = BusinessErrorKindsPV.Sync.ActionRef.PlotSurfaceUnitInconsistency,
                        ActionParts = ActionParts.None
                    }, null, actionInconsistencyResult);
                }
            }

            return actionInconsistencyResult;
        }

        /// <summary>
        /// Contrôle des espèces botaniques des parcelles (interdiction de renseigner plusieurs espéces botaniques pour une récolte)
        /// </summary>
        /// <param name="checkingActions">Les actions à vérifier</param>
        /// <param name="allPlots">Les parcelles de l'action</param>
        /// <param name="checkBusinessResult">Le résultat des contrôles fonctionnels intermédiairs</param>
        /// <param name="businessResult">Le résultat des contrôles fonctionnels</param>
        /// <returns>Les identifiants de récoltes en erreur </returns>
        private static List<Guid> CheckActionMultiBotanicalSpeciesUsed(ActionCollection checkingActions, LookupPlotCollection allPlots, BusinessResult checkBusinessResult, BusinessResult businessResult)
        {
            // Every exit merges checkBusinessResult into businessResult, so violations from the
            // caller's plot loading are never lost.
            List<Guid> actionInconsistencyResult = new List<Guid>();
            if (checkingActions.IsNullOrEmpty())
            {
                if (checkBusinessResult.HasViolations())
                {
                    businessResult.Merge(checkBusinessResult);
                }

                return actionInconsistencyResult;
            }

            // An action on a single plot cannot mix species and is never checked.
            IEnumerable<Common.Action.Action> actionsAtMorePlots = checkingActions.Where(action => action.ActionPlots.Count > 1);
            if (actionsAtMorePlots.IsNullOrEmpty())
            {
                if (checkBusinessResult.HasViolations())
                {
                    businessResult.Merge(checkBusinessResult);
                }

                return actionInconsistencyResult;
            }

            LoadListService loadListService = new LoadListService();

            //on récupère les infos d'opérations correspondantes pour contrôler les actions d'ajout ou de modif avec récolte
            LookupOperationFilter lookupOperation = new LookupOperationFilter { LoadingLevel = Common.LoadingLevel.Medium, DataKinds = Common.DataKinds.WithoutEmpty, IdsToLoad = new HashSet<Guid>(actionsAtMorePlots.Select(action => action.ActionDescription.OperationId)) };
            BusinessResult loadOperationsResult;
            List<Common.List.Operation.LookupOperation> lookupOperations = loadListService.LoadOperations(lookupOperation, out loadOperationsResult);

            businessResult.Merge(loadOperationsResult);
            // businessResult may already hold violations from earlier checks. Any failure then
            // skips this check entirely.
            if (!businessResult.IsSuccess)
            {
                if (checkBusinessResult.HasViolations())
                {
                    businessResult.Merge(checkBusinessResult);
                }

                return actionInconsistencyResult;
            }

            //on vérifie que l'action n'a pas plusieurs espéces botaniques avec IsHarvestVisible = 1 (le champ d'opération est visible et saisissable)
            foreach (Common.Action.Action checkingAction in actionsAtMorePlots)
            {
                Common.List.Operation.LookupOperation lookupOperationFound = lookupOperations.FirstOrDefault(op => op.Id == checkingAction.ActionDescription.OperationId);
                List<Common.Parcels.Plot.LookupPlot> plots = allPlots.Where(plot => checkingAction.ActionPlots.Select(ap => ap.PlotId).Contains(plot.PlotId)).ToList();

                // Only operations whose harvest field is visible (IsHarvestVisible == 1) are
                // restricted to one species. Actions whose plots were not found are skipped.
                if (plots.IsNullOrEmpty() || lookupOperationFound == null || lookupOperationFound.IsHarvestVisible != 1)
                {
                    continue;
                }

                List<int> botanicalSpeciesIds = new List<int>();
                foreach (Common.Parcels.Plot.LookupPlot plot in plots)
                {
                    // Species ids of zero or below are ignored. Example: plots of species 0, 4 and
                    // 4 give one species and pass, while 4 and 6 give two and fail.
                    if (plot.BotanicalSpeciesId > 0 && !botanicalSpeciesIds.Contains(plot.BotanicalSpeciesId))
                    {
                        botanicalSpeciesIds.Add(plot.BotanicalSpeciesId);
                    }

                    if (botanicalSpeciesIds.Count > 1)
                    {
                        SyncActionRuleService syncActionRule = new SyncActionRuleService();
                        SyncActionMessageParameters syncActionMessageParameters = new SyncActionMessageParameters()
                        {
                            MessageId = "Core.Action.Message.GenericActionSyncMessage",
                            IsOperationShowing = true,
                            ErrorKind = BusinessErrorKindsPV.Sync.ActionRef.HarvestBotanicalSpeciesInconsistency,
                            ActionParts = ActionParts.None
                        };

                        syncActionRule.AddBusinessSyncMessage(checkingAction, syncActionMessageParameters, null, checkBusinessResult);
                        actionInconsistencyResult.Add(checkingAction.Id);

                        // One message per action is enough, so the loop stops at the second
                        // distinct species.
                        break;
                    }
                }
            }

            if (checkBusinessResult.HasViolations())
            {
                businessResult.Merge(checkBusinessResult);
            }

            return actionInconsistencyResult;
        }

        /// <summary>
        /// Contrôle des actions à modifier afin de déterminer si des parcelles ont été supprimées
        /// </summary>
        /// <param name="checkingActions">Actions modifiées</param>
        /// <param name="actionsToUpdate">Actions complétes modifiées à renvoyer au poste</param>
        /// <param name="checkBusinessResult">Résultat de l'exécution</param>
        /// <param name="businessResult">Résultat métier</param>
        private static void CheckPartialDeletedPlotsAction(ActionCollection checkingActions, ActionCollection actionsToUpdate, BusinessResult checkBusinessResult, BusinessResult businessResult)
        {
            if (checkingActions.IsNullOrEmpty())
            {
                return;
            }

            CommonRule commonRule = new CommonRule();
            // Without a DeletedActionPlots violation there is nothing to trim.
            if (!commonRule.GetViolations(checkBusinessResult, BusinessErrorKindsPV.Sync.ActionRef.DeletedActionPlots).Any())
            {
                return;
            }

            BusinessResult localBusinessResult;
            // If the domain settings cannot be loaded, the supports are left as they are and this
            // failure is not merged into businessResult.
            ActionDomainSettings domainSettings = (ActionDomainSettings)new ActionDomainSettingsDalService().LoadSettings(Common.Settings.PVContextLevel.Unit, null, out localBusinessResult);
            if (!localBusinessResult.IsSuccess)
            {
                return;
            }

            // The violations carry the deleted plot ids under PlotId.
            List<Guid> unexistingPlotIds = commonRule.GetViolatedEntityIds(checkBusinessResult, "PlotId", BusinessErrorKindsPV.Sync.ActionRef.DeletedActionPlots);

            // Les actions sur des parcelles supprimées
            ActionCollection allDeletedPlotsActions = new ActionCollection(checkingActions.Where(action => action.ActionPlots.Any(actionPlot => unexistingPlotIds.Contains(actionPlot.PlotId))));

            // Suppression des parcelles supprimés
            List<Guid> unexistingPlotSupportIds = allDeletedPlotsActions.SelectMany(item => item.ActionPlots).Where(item => unexistingPlotIds.Contains(item.PlotId)).Select(item => item.SupportId).Distinct().ToList();
            new ActionRule().DeleteActionSupports(allDeletedPlotsActions, unexistingPlotSupportIds, DeleteKinds.Sync, domainSettings);

            // On ajoute a allDeletedPlotsActions aux actions a garder en base et renvoyer a la synchro
            if (localBusinessResult.IsSuccess)
            {
                foreach (Common.Action.Action action in allDeletedPlotsActions)
                {
                    // ajout à la liste des actions à renvoyer au poste si elle n'existe pas déjà dans la liste
                    if (!actionsToUpdate.Exists(item => item.Id == action.Id))
                    {
                        actionsToUpdate.Add(action);
                    }
                }
            }

            businessResult.Merge(localBusinessResult);
        }

        /// <summary>
        /// Retire les actions qui n'ont pas de parcelles
        /// </summary>
        /// <param name="actions">Liste des action en cours de traitement</param>
        /// <returns>La liste passée en paramètre débarrassée des actions sans parcelles</returns>
        private static ActionCollection RemoveEmptyPlotActions(ActionCollection actions)
        {
            // The list is filtered in place and returned, so the caller's collection also loses
            // these actions. A null list stays null.
            actions?.RemoveAll(item => item.ActionPlots.IsNullOrEmpty());
            return actions;
        }

        #endregion

        #region Surchage dynamique

        /// <summary>
        /// Ajoute les filtres propres à la table.
        /// </summary>
        /// <param name="syncContext">Contexte de synchronisation.</param>
        /// <returns>Les filtres spécifiques pour la table</returns>
        public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
        {
            // Restricts the change tracking queries on PV.Action to the farm groups of the sync.
            return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.Action", false);
        }

        #endregion

        #region Traitement des actions vides de parcelles restantes

        private static BusinessResult DeleteEmptyActions(IEnumerable<Guid> farmGroupIds)
        {
            // A null farm group list throws, even though this runs after the data has been saved.
            ParameterHelper.CheckNullParameter(farmGroupIds, "farmGroupIds");

            BusinessResult result = new BusinessResult();

            BusinessResult<List<Guid>> businessResult = ActionDalService.GetEmptyActionIds(farmGroupIds, null);
            result.Merge(businessResult);
            // Nothing is deleted after a failed lookup or when no empty action is found.
            if (!result.IsSuccess || businessResult.Value.IsNullOrEmpty())
            {
                return result;
            }

            // The current mode is saved and restored, not forced to Full, so the caller's mode is
            // kept.
            LoadingMode loadingMode = SyncSqlQueryService.CurrentSyncContext.LoadingMode;
            SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.OnlyOldData;
            BusinessResult deleteResult = new BusinessResult();
            // A blank filter is passed so that the sync filter's IdsToLoad does not restrict this
            // delete.
            new ActionDalService().DeleteActions(businessResult.Value, false, ActionDeleteMode.Sync, new ActionFilter(), null, deleteResult);
            result.Merge(deleteResult);
            SyncSqlQueryService.CurrentSyncContext.LoadingMode = loadingMode;

            return result;
        }

        #endregion
    }
}
