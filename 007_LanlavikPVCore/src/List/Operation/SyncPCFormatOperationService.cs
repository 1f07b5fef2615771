namespace Lanlavik.PV.Core.List.Operation;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;
using Lanlavik.PV.Core.Mobility;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Pushes deleted, added and updated operations to mobile devices through the PC-format sync
/// service.
/// </summary>
public class SyncPCFormatOperationService : SyncPCServiceBase, ISyncPCFormatOperationService
{
    #region SyncPCServiceBase Overrides

    /// <summary>
    /// Mettre à jour la base de données PC.
    /// </summary>
    /// <param name="syncContext">Clefs nécessaires à la synchronisation.</param>
    /// <param name="addedEntities">Les Operation datées à ajouter dans la base de données PC</param>
    /// <param name="updatedEntities">Les Operation datées à modifier dans la base de données PC</param>
    /// <param name="deletedEntityIds">Les ids des Operation supprimées.</param>
    /// <param name="switchedEntityIds">Les éventuels identifiants modifiés.(Clé : Source / Valeur Destination)</param>
    /// <param name="businessResult">Les éventuelles violations survenues.</param>
    /// <returns>Le résultat de la synchronisation de la base de données PC avec le poste mobile.</returns>
    public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
    {
        // The switched id map is not checked and not used.
        ParameterHelper.CheckNullParameter(syncContext, nameof(syncContext));
        ParameterHelper.CheckNullParameter(addedEntities, nameof(addedEntities));
        ParameterHelper.CheckNullParameter(updatedEntities, nameof(updatedEntities));
        ParameterHelper.CheckNullParameter(deletedEntityIds, nameof(deletedEntityIds));


        #region Variables

        UpdateDataResult syncResult = new UpdateDataResult();

        List<Operation> addedOperations = new List<Operation>(addedEntities.Cast<Operation>());
        List<Operation> updatedOperations = new List<Operation>(updatedEntities.Cast<Operation>());
        List<Operation> deletedOperations = new List<Operation>();
        List<Guid> deletedOperationIds = new List<Guid>(deletedEntityIds.Cast<Guid>());


        // Download parameters
        Lanlavik.PV.Common.Mobility.PCFormatFromEntityParameters downloadParameters = new Lanlavik.PV.Common.Mobility.PCFormatFromEntityParameters();
        // The cast throws InvalidCastException if the context parameters are not a
        // DeviceSyncFilter.
        DeviceSyncFilter deviceSyncFilter = (DeviceSyncFilter)syncContext.Parameters;

        #endregion

        #region Ajout des Opération et Opérations Datées

        // Set context
        businessResult = new BusinessResult();

        Lanlavik.PV.Core.Mobility.SyncPCFormatService syncService = new Lanlavik.PV.Core.Mobility.SyncPCFormatService();

        // Définition du contexte de synchronisation
        Lanlavik.PV.Common.Sync.SyncSqlQueryService.CurrentSyncContext = syncContext;
        // Sets the caller kind to SyncPC for the sync calls below. It is reset to None only at the
        // end, so an exception leaves it set.
        ServiceContextPV.Current.CallerKind = ServiceCallerKind.SyncPC;

        downloadParameters.DeviceSyncFilter = deviceSyncFilter;
        downloadParameters.EntityKind = EntityKind.PCFormat;
        downloadParameters.PCFormatNode = PCFormatNode.Operation;

        // One parameters object is reused for all three batches. Only SyncStatus changes between
        // them.
        downloadParameters.SyncDirection = SyncMobilityDirection.PCToHandheld;
        downloadParameters.IsSyncStatusNeeded = true;

        // Si le tableau n'est pas vide on lance la sync des opera
        if (deletedOperationIds.Any())
        {

            // Deletions carry only ids, so stub operations holding just the Id are built for the
            // download.
            foreach (Guid id in deletedOperationIds)
            {
                // Création de nouvelles opération (à lancer dans un premier temps pour remplir _schemaHelper.entites)
                deletedOperations.Add(new Operation
                {
                    Id = id
                });
            }

            // Ajout des opération
            downloadParameters.SyncStatus = SyncStatus.Deleted;
            // Deletions are sent first, then additions, then updates. Each batch's violations are
            // merged into one result.
            businessResult.Merge(syncService.AddPCFormatFromEntities(downloadParameters, deletedOperations, null));

        }

        // Si le tableau n'est pas vide on lance la sync des opera
        if (addedOperations.Any())
        {
            // Ajout des opération
            downloadParameters.SyncStatus = SyncStatus.Added;
            businessResult.Merge(syncService.AddPCFormatFromEntities(downloadParameters, addedOperations, null));

        }

        // Si le tableau n'est pas vide on lance la sync des opera
        if (updatedOperations.Any())
        {
            // Ajout des opération
            downloadParameters.SyncStatus = SyncStatus.Updated;
            businessResult.Merge(syncService.AddPCFormatFromEntities(downloadParameters, updatedOperations, null));
        }

        // Create new synchronization elements
        syncResult.SynchronizedElementsInfos = new SynchronizedElementsInfos();
        // The counts reflect the inputs, not what succeeded. Check businessResult for failures.
        syncResult.SynchronizedElementsInfos.AddedEntitiesCount = addedOperations.Count;
        syncResult.SynchronizedElementsInfos.DeletedEntitiesCount = deletedOperationIds.Count;
        syncResult.SynchronizedElementsInfos.UpdatedEntitiesCount = updatedOperations.Count;
        ServiceContextPV.Current.CallerKind = ServiceCallerKind.None;
        #endregion

        return syncResult;
    }
    #endregion
}
