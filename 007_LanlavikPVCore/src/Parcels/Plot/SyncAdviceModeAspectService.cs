using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Service de synchronisation des distinctions aspect / Abri
    /// </summary>
    public class SyncAdviceModeAspectService : SyncServiceBase, ISyncAdviceModeAspectService
    {
        /// <summary>
        /// Charge les données à ajouter, modifier ou à supprimer sur le poste client
        /// </summary>
        /// <param name="syncContext">Contexte de synchronisation</param>
        /// <param name="addedEntities">Entités à ajouter</param>
        /// <param name="updatedEntities">Entités à modifier</param>
        /// <param name="deletedEntityIds">Entités à supprimer</param>
        /// <param name="businessResult">Avertissements</param>
        /// <returns>Le contexte de synchronisation </returns>
        public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            // Vérification des paramètres
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");

            // Initialisation des retours
            addedEntities = new AdviceModeAspectCollection();
            // These start empty so that any branch that is skipped below still hands back empty
            // collections instead of null.
            updatedEntities = new AdviceModeAspectCollection();
            deletedEntityIds = new List<Guid>();
            businessResult = new BusinessResult();

            BusinessResult<AdviceModeAspectCollection> localBusinessResult;

            FilterBase filter = new FilterBase
            {
                FilterInfoLevels = FilterInfoLevels.SyncFilter,
                SyncFilter = syncContext.Parameters
            };

            // Sauvegarde du contexte de synchro
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            // Chargement des données
            // 1 : Cas des lignes créées
            if (SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId != null)
            {
                // The shared context's SyncAction is what makes the same load call return added
                // rows here and updated rows further down, so it has to be set before each load.
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.ActionAdd;

                // The filter passes the client's sync parameters on; which rows come back depends
                // on the shared context and not on this filter alone.
                localBusinessResult = AdviceModeAspectDalService.LoadAdviceModeAspect(filter);

                addedEntities = localBusinessResult.Value;
                businessResult.Merge(localBusinessResult);
            }

            // 2 : Cas des lignes modifiés
            if (businessResult.IsSuccess && SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId != null)
            {
                // The update load runs only when the add step left no violation, so a failed add
                // also leaves updatedEntities empty.
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.ActionUpdate;

                localBusinessResult = AdviceModeAspectDalService.LoadAdviceModeAspect(filter);

                updatedEntities = localBusinessResult.Value;
                businessResult.Merge(localBusinessResult);
            }

            // Remise à zero
            syncContext.LastDeletedEntityId = null;

            // Deletions are never loaded here and LastDeletedEntityId is cleared, so the client
            // receives no deletions from this service.
            return syncContext;
        }

        /// <summary>
        /// Met à jour des donnéens sur le serveur web
        /// </summary>
        /// <param name="syncContext">Contexte de synchronisation</param>
        /// <param name="addedEntities">Entités à ajouter</param>
        /// <param name="updatedEntities">Entités à modifier</param>
        /// <param name="deletedEntityIds">Entités à supprimer</param>
        /// <param name="switchedEntityIds">Identifiants temporaires convertis en vrai identifiants</param>
        /// <param name="businessResult">Avertissements</param>
        /// <returns>Le résultat de la mise à jour </returns>
        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            // Vérification des paramètres
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            // All three collections must be non-null; deletedEntityIds is checked but not used
            // anywhere below.
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

            //Résultat
            UpdateDataResult updateDataResult = new UpdateDataResult();
            businessResult = new BusinessResult();


            // Conversion des entités
            AdviceModeAspectCollection adviceModeAspectAddedEntities = new AdviceModeAspectCollection(addedEntities.Cast<AdviceModeAspect>().ToList());
            // Copying into typed collections lets the rows be moved from the added list to the
            // updated list without changing the caller's enumerables.
            AdviceModeAspectCollection adviceModeAspectUpdatedEntities = new AdviceModeAspectCollection(updatedEntities.Cast<AdviceModeAspect>().ToList());

            FilterBase filter = new FilterBase()
            {
                FilterInfoLevels = FilterInfoLevels.SyncFilter,
                SyncFilter = new SyncFilter() { IdsToLoad = new List<Guid>() }
            };

            // Sauvegarde du contexte de synchro
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            // AutoCall is set on the ambient service context, not on this call alone, so
            // everything run later in the same context sees it as well.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.AutoCall; // ici il faut mettre AutoCall afin de bypasser la règle d'accès sur domaine #COH#

            // PostTraitement sur les données postées (en cas de datégroupage des distinction aspect/Abris par exemple)
            // Cas POST: Ajout 
            if (!businessResult.HasViolations() && EnumerableHelper.IsNotNullOrEmpty(adviceModeAspectAddedEntities))
            {
                // A separate result collects the existence check's violations; they are merged in
                // next so that a failure stops every write that follows.
                BusinessResult localBusinessResult = new BusinessResult();

                // Vérification de l'existance en base donnée via la règle générique des enum, appliquée à chaque éléménts des collections.

                List<int> addedAspectExisting = new CommonRuleService().GetExistingIds((from item in adviceModeAspectAddedEntities
                                                                                                   select (int)item.AdviceMode).ToList(),
                                                                                                        "PV.AdviceMode_Aspect", "AdviceModeId",
                                                                                                        null, localBusinessResult);
                // The match is on the AdviceMode value in PV.AdviceMode_Aspect.AdviceModeId; for
                // example, if modes 1 and 3 are posted as added and only 3 is already stored, 3 is
                // moved to the updates and 1 stays an add.
                businessResult.Merge(localBusinessResult);

                //// Déplacement des entity existants dans la liste des updates via une différence d'ensemble en utilisant les infortmations de la règle générique
                if (!businessResult.HasViolations() && EnumerableHelper.IsNotNullOrEmpty(addedAspectExisting))
                {
                    // Ajout dans la liste des entites à update
                    adviceModeAspectUpdatedEntities.AddRange(adviceModeAspectAddedEntities.Where(item => addedAspectExisting.Contains((int) item.AdviceMode)));

                    // Retrait dans la liste des ajouts
                    adviceModeAspectAddedEntities.RemoveAll(item => addedAspectExisting.Contains((int)item.AdviceMode));
                }
            }

            ////Mise à jour des données
            // 1 : cas des lignes modifiées
            if (!businessResult.HasViolations() && adviceModeAspectUpdatedEntities.Any())
            {
                // Updates go first, so rows already stored and posted again as adds are written
                // before any new rows are inserted.
                var localBusinessResult = AdviceModeAspectDalService.UpdateAdviceModeAspects(adviceModeAspectUpdatedEntities, filter);
                businessResult.Merge(localBusinessResult);
            }


            // 2 : cas des lignes créées
            if (!businessResult.HasViolations() && adviceModeAspectAddedEntities.Any())
            {
                // Adds are skipped once any earlier step has a violation, so a failed update
                // leaves the new rows unsaved as well.
                var localBusinessResult = AdviceModeAspectDalService.AddAdviceModeAspects(adviceModeAspectAddedEntities, filter);
                businessResult.Merge(localBusinessResult);
            }

            return updateDataResult;
        }

    }
}
