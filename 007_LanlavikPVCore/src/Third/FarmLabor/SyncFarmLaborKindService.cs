using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Sync;
using System.Collections;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Third.FarmLabor
{
    /// <summary>
    /// Service de synchronisation des types de prestations.
    /// </summary>
    public class SyncFarmLaborKindService : SyncServiceBase, ISyncFarmLaborKindService
    {
        /// <summary>
        /// Retourne les types de prestations selon des critères de filtres.
        /// </summary>
        /// <param name="syncContext">Contexte de la synchronisation.</param>
        /// <param name="addedEntities">Entités à ajouter sur le client.</param>
        /// <param name="updatedEntities">Entités à mettre à jour sur le client.</param>
        /// <param name="deletedEntityIds">Entités à supprimer sur le client.</param>
        /// <param name="businessResult">Contient les informations sur l'exécution de la méthode.</param>
        /// <returns>Le contexte de synchronisation séquentielle.</returns>
        public override SyncContext LoadData(SyncContext syncContext, out System.Collections.IEnumerable addedEntities, out System.Collections.IEnumerable updatedEntities, out System.Collections.IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            // Fails fast on a null context, before the static CurrentSyncContext below is set to
            // it.
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");

            // Every kind loaded is returned as added; the update and delete lists always go back
            // empty, so a client holding a kind the server no longer returns keeps it.
            addedEntities = null;
            updatedEntities = new FarmLaborKindCollection();
            deletedEntityIds = new List<int>();

            businessResult = new BusinessResult();

            // Orphan and NoCollections load each kind without its child collections;
            // LoadWorkProviderKind still pulls in the work provider kind.
            FarmLaborKindFilter filter = new FarmLaborKindFilter
            {
                SyncFilter = syncContext.Parameters,
                FilterInfoLevels = Common.BusinessFilter.FilterInfoLevels.Orphan | Common.BusinessFilter.FilterInfoLevels.NoCollections,
                LoadWorkProviderKind = true
            };

            // Mettre le syncContext dans SyncSqlQueryService.CurrentSyncContext pour pouvoir forcer sync filter dans le fromClause.
            SyncSqlQueryService.CurrentSyncContext = syncContext;
            // Set on the shared static context before the DAL call, since the query built there
            // reads it to apply the sync filter.
            SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.LoadActions;

            BusinessResult<FarmLaborKindCollection> collectionResult = new FarmLaborKindDalService().LoadFarmLaborKinds(filter);

            // Overwrites the null set above; if the load fails, Value may be null and the failure
            // travels only through the merged businessResult.
            addedEntities = collectionResult.Value;
            businessResult.Merge(collectionResult);

            // The whole list is sent in one pass, so all resume markers are cleared and the next
            // sync starts from nothing.
            syncContext.LastAddedEntityId = null;
            syncContext.LastUpdatedEntityId = null;
            syncContext.LastDeletedEntityId= null;  

            return syncContext;
        }
    }
}
