using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.TreatmentKind;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;
using Lanlavik.Progiciel.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace Lanlavik.PV.Core.List.TreatmentKind
{
    /// <summary>
    /// Implmentation du service ISyncTreatmentKindService.
    /// </summary>
    public class SyncTreatmentKindService : Lanlavik.PV.Sync.SyncServiceBase, ISyncTreatmentKindService
    {
        #region LoadData

        /// <summary>
        /// Mthode pour la rcupration des donnes de synchronisation.
        /// </summary>
        /// <param name="syncContext">Contexte de synchronisation.</param>
        /// <param name="deletedEntityIds">Liste identifiants des diffrentes entits supprimes.</param>
        /// <param name="addedEntities">Liste des diffrentes entits ajoutes.</param>
        /// <param name="updatedEntities">Liste des diffrentes entits modifies.</param>
        /// <param name="businessResult">Rsultat busines concernant l'appel de la mthode.</param>
        /// <returns>Contexte de synchronisation mis  jour.</returns>
        public override SyncContext LoadData(SyncContext syncContext,
            out IEnumerable addedEntities, out IEnumerable updatedEntities,
            out IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");

            TreatmentKindDalService dalService = new TreatmentKindDalService();

            // Initialisation des variables de sortie
            addedEntities = null;
            updatedEntities = null;
            // Deleted ids are always an empty list, so treatment kind deletions are never sent by
            // this service.
            deletedEntityIds = new List<Guid>();

            // The last deleted id is cleared because this service reports no deletions.
            syncContext.LastDeletedEntityId = null;

            businessResult = new BusinessResult();

            // Filtre de recherche.
            TreatmentKindFilter filter = new TreatmentKindFilter();
            filter.SyncFilter = syncContext.Parameters;
            filter.FilterInfoLevels = FilterInfoLevels.NoManagementDates | FilterInfoLevels.NoModificationDate;

            // The shared sync context must be set before each load; the DAL picks rows to add or
            // update from its current action.
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            // Rcupration des donnes  ajouter
            SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.AddEntities;
            addedEntities = dalService.LoadTreatmentKinds(filter, businessResult);

            // Updates are loaded only when the add load succeeded, so on failure updatedEntities
            // stays null.
            if (!businessResult.HasViolations())
            {
                // Rcupration des donnes  mettre  jour
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.UpdateEntities;
                updatedEntities = dalService.LoadTreatmentKinds(filter, businessResult);
            }

            return syncContext;
        }
        #endregion LoadData

        #region UpdateData

        /// <summary>
        /// Mthode pour la mise  jour des donnes de synchronisation.
        /// </summary>
        /// <param name="syncContext">Contexte de synchronisation.</param>
        /// <param name="deletedEntityIds">Liste identifiants des diffrentes entits supprimes.</param>
        /// <param name="addedEntities">Liste des diffrentes entits ajoutes.</param>
        /// <param name="updatedEntities">Liste des diffrentes entits modifies.</param>
        /// <param name="switchedEntityIds">Liste des identifiants des diffrentes entits o l'identifiants a t modifi.</param>
        /// <param name="businessResult">Rsultat busines concernant l'appel de la mthode.</param>
        /// <returns>
        /// Contexte de synchronisation mis  jour.
        /// </returns>
        public override UpdateDataResult UpdateData(SyncContext syncContext,
            IEnumerable addedEntities, IEnumerable updatedEntities,
            IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds,
            out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            // Each collection must be given, even when empty, or the call throws before any write.
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

            UpdateDataResult updateDataResult = new UpdateDataResult();

            businessResult = new BusinessResult();

            // Filtre de recherche.
            TreatmentKindFilter filter = new TreatmentKindFilter();
            filter.SyncFilter = syncContext.Parameters;
            filter.FilterInfoLevels = FilterInfoLevels.NoManagementDates | FilterInfoLevels.NoModificationDate;

            // Cration des collections.
            TreatmentKindCollection addedEntitiesCol = new TreatmentKindCollection
                (addedEntities.Cast<Lanlavik.PV.Common.List.TreatmentKind.TreatmentKind>().ToList());

            TreatmentKindCollection updatedEntitiesCol = new TreatmentKindCollection
                (updatedEntities.Cast<Lanlavik.PV.Common.List.TreatmentKind.TreatmentKind>().ToList());

            List<Guid> addedIds = null;
            List<Guid> existingIdsAdded = null;

            addedIds = addedEntitiesCol.Select(treatmentKind => treatmentKind.Id).ToList();

            SyncSqlQueryService.CurrentSyncContext = syncContext;

            // Ids sent as added may already exist in the target base, for example after an
            // interrupted earlier sync.
            if (businessResult.IsSuccess && addedIds != null && addedIds.Any())
            {
                existingIdsAdded = new CommonRuleService().GetExistingIds(addedIds, "PV.TreatmentKind", "Id", null, businessResult);

                if (existingIdsAdded != null && existingIdsAdded.Any())
                {
                    // Existing ids are moved from the add list to the update list, so inserts do
                    // not collide on the key. With 5 added, 2 of them existing, 3 are inserted and
                    // 2 more are updated.
                    updatedEntitiesCol.AddRange(addedEntitiesCol.Where(item => existingIdsAdded.Contains(item.Id)));
                    addedEntitiesCol.RemoveAll(item => existingIdsAdded.Contains(item.Id));
                }
            }

            // Si pas de problme lors de la vrification de
            // l'existance des identifiants, on peut ajouter les donnes
            // recuperes dans la base d'origine  la base de synchronisation.
            if (businessResult.IsSuccess && addedEntitiesCol.Any())
            {
                // Inserts run before updates, and updates are skipped once an insert has added a
                // violation.
                new TreatmentKindDalService().AddTreatmentKinds(filter, new TreatmentKindCollection(addedEntitiesCol), businessResult);
            }

            if (businessResult.IsSuccess && updatedEntitiesCol.Any())
            {
                new TreatmentKindDalService().UpdateTreatmentKinds(filter, new TreatmentKindCollection(updatedEntitiesCol), businessResult);
            }

            // Renseignement des informations de synchronisation.
            updateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            // The counts come from the lists after the move, even when the write failed, so they
            // give rows sent, not rows written.
            updateDataResult.SynchronizedElementsInfos.AddedEntitiesCount = addedEntitiesCol.Count;
            updateDataResult.SynchronizedElementsInfos.UpdatedEntitiesCount = updatedEntitiesCol.Count;
            // Always zero, matching the empty delete list from LoadData.
            updateDataResult.SynchronizedElementsInfos.DeletedEntitiesCount = 0;

            return updateDataResult;
        }
        #endregion UpdateData
    }
}
