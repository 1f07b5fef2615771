using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Service de synchronisation des distinctions aspect / Arrosage
    /// </summary>
    public class SyncIrrigationKindAspectService : SyncServiceBase, ISyncIrrigationKindAspectService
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
        public override Common.Sync.SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            // Vérification des paramètres
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");

            // Initialisation des retours
            addedEntities = new IrrigationKindAspectCollection();
            // These start empty so that any branch that is skipped below still hands back empty
            // collections instead of null.
            updatedEntities = new IrrigationKindAspectCollection();
            deletedEntityIds = new List<Guid>();
            businessResult = new BusinessResult();

            BusinessResult<IrrigationKindAspectCollection> localBusinessResult;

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

                // The filter carries the client's sync parameters; the action and the last ids
                // come from the shared context set above.
                localBusinessResult = IrrigationKindAspectDalService.LoadIrrigationKindAspect(filter);

                addedEntities = localBusinessResult.Value;

                businessResult.Merge(localBusinessResult);
            }

            // 2 : Cas des lignes modifiés
            if (businessResult.IsSuccess && SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId != null)
            {
                // This load runs only when the add step succeeded, so a failed add also leaves
                // updatedEntities empty.
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.ActionUpdate;

                localBusinessResult = IrrigationKindAspectDalService.LoadIrrigationKindAspect(filter);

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
            // It is created empty, so every HasViolations test before the first merge is false.
            businessResult = new BusinessResult();

            // Conversion des entités
            IrrigationKindAspectCollection irrigationKindAspectAddedEntities = new IrrigationKindAspectCollection(addedEntities.Cast<IrrigationKindAspect>().ToList());
            // Copying into typed collections lets rows move between the added and updated lists
            // without touching the caller's enumerables.
            IrrigationKindAspectCollection irrigationKindAspectUpdatedEntities = new IrrigationKindAspectCollection(updatedEntities.Cast<IrrigationKindAspect>().ToList());

            FilterBase filter = new FilterBase()
            {
                FilterInfoLevels = FilterInfoLevels.SyncFilter,
                SyncFilter = new SyncFilter() { IdsToLoad = new List<Guid>() }
            };

            // Sauvegarde du contexte de synchro
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            // AutoCall is set on the ambient service context, so it stays in force for later calls
            // in the same context, not just for this method.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.AutoCall; // ici il faut mettre AutoCall afin de bypasser la règle d'accès sur domaine #COH#

            // PostTraitement sur les données postées (en cas de datégroupage des distinction aspect/arrosage par exemple)
            // Cas POST: Ajout -------------------------------
            if (!businessResult.HasViolations() && EnumerableHelper.IsNotNullOrEmpty(irrigationKindAspectAddedEntities))
            {
                // Violations from the existence check are kept apart and then merged, so that a
                // failed check blocks both writes.
                var localBusinessResult = new BusinessResult();

                // Vérification de l'existance en base donnée via la règle générique des enum, appliquée à chaque éléménts des collections.

                List<int> addedAspectExisting = new CommonRuleService().GetExistingIds((from item in irrigationKindAspectAddedEntities
                                                                                                   select (int)item.IrrigationKind).ToList(),
                                                                                                        "PV.IrrigationKind_Aspect", "IrrigationKindId", null,
                                                                                                        localBusinessResult);

                // The match is on the IrrigationKind value in
                // PV.IrrigationKind_Aspect.IrrigationKindId; for example, if kinds 2 and 5 are
                // posted as adds and only 5 is stored, 5 becomes an update and 2 stays an add.
                businessResult.Merge(localBusinessResult);

                //// Déplacement des entity existants dans la liste des updates via une différence d'ensemble en utilisant les infortmations de la règle générique
                if (!businessResult.HasViolations() && EnumerableHelper.IsNotNullOrEmpty(addedAspectExisting))
                {
                    // Ajout dans la liste des entites à update
                    irrigationKindAspectUpdatedEntities.AddRange(irrigationKindAspectAddedEntities.Where(item => addedAspectExisting.Contains((int)item.IrrigationKind)));

                    // Retrait dans la liste des ajouts
                    irrigationKindAspectAddedEntities.RemoveAll(item => addedAspectExisting.Contains((int)item.IrrigationKind));
                }
            }

            //Mise à jour des données
            // 1 : cas des lignes modifiées
            if (!businessResult.HasViolations() && irrigationKindAspectUpdatedEntities.Any())
            {
                // Updates run before adds, so rows already present that were posted as adds are
                // written first.
                var localBusinessResult = IrrigationKindAspectDalService.UpdateIrrigationKindAspects(
                    irrigationKindAspectUpdatedEntities, filter);
                businessResult.Merge(localBusinessResult);
            }

            // 2 : cas des lignes créées
            if (!businessResult.HasViolations() && irrigationKindAspectAddedEntities.Any())
            {
                // Adds are skipped once any earlier step has a violation, so a failed update
                // leaves the new rows unwritten.
                var localBusinessResult = IrrigationKindAspectDalService.AddIrrigationKindAspects(
                    irrigationKindAspectAddedEntities, filter);
                businessResult.Merge(localBusinessResult);
            }

            // The result is returned empty; nothing in this method fills it, and switchedEntityIds
            // is never read.
            return updateDataResult;
        }
    }
}
