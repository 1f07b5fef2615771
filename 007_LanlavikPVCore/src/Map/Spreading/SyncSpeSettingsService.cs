namespace Lanlavik.PV.Core.Map.Spreading
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    using Lanlavik.Data;
    using Lanlavik.Progiciel.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Settings;
    using Lanlavik.PV.Common.Sync;
    using Lanlavik.PV.Sync;

    /// <summary>
    /// Synchronisation entre client et serveur pour les paramètres clients
    /// </summary>
    public class SyncSpeSettingsService : SyncServiceBase, ISyncSpeSettingsService
    {
        #region Public Methods

        /// <summary>
        /// Chargement des données du client / serveur
        /// </summary>
        /// <param name="syncContext">contexte de la synchronisation</param>
        /// <param name="addedEntities">Liste des entités ajoutées sur le client</param>
        /// <param name="updatedEntities">Liste des entités modifiées sur le client</param>
        /// <param name="deletedEntityIds">Liste des entités supprimées sur le client</param>
        /// <returns>BusinessResult</returns>
        public override SyncContext LoadData(
            SyncContext syncContext,
            out IEnumerable addedEntities,
            out IEnumerable updatedEntities,
            out IEnumerable deletedEntityIds,
            out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            deletedEntityIds = new List<Guid>();

            // On met à jour le contexte avec les p'tits nouveaux puisqu'on filtre là dessus pour charger les ajoutés
            Lanlavik.PV.Common.Sync.SyncSqlQueryService.CurrentSyncContext = syncContext;

            // Load and update reads share one session and one BusinessResult, so a failure in
            // either read prevents the commit.
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(null, businessResult))
            {
                SpeSettingsDalService dalService = new SpeSettingsDalService();
                dalService.Br = businessResult;
                dalService.Connect = dataAccessSession.Connection as Connect;

                // Settings are selected by farm group, not by the Last*EntityId markers used by
                // the other sync services.
                List<Guid> farmGroupIds = syncContext.Parameters.FarmGroupIds;

                // memorization du context pour les requetes sql d'ajout et de modif
                Lanlavik.PV.Common.Sync.SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.ElementsAdded;
                // The same call returns added or updated rows depending on the SyncAction set just
                // before it.
                addedEntities = dalService.GetAddedOrUpdatedSync(farmGroupIds);

                // chargement des entités modifiées
                Lanlavik.PV.Common.Sync.SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.ElementsUpdated;
                updatedEntities = dalService.GetAddedOrUpdatedSync(farmGroupIds);

                if (dalService.Br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            // The markers are cleared after loading, so later steps get null markers from the
            // shared context.
            Lanlavik.PV.Common.Sync.SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId = null;
            Lanlavik.PV.Common.Sync.SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId = null;
            Lanlavik.PV.Common.Sync.SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId = null;

            return syncContext;
        }

        /// <summary>
        /// Mise à jour des données du client / serveur
        /// </summary>
        /// <param name="syncContext">Context de synchronisation</param>
        /// <param name="addedEntities">Liste des entités ajoutées sur le client</param>
        /// <param name="updatedEntities">Liste des entités modifiées sur le client</param>
        /// <param name="deletedEntityIds">Liste des entités supprimées sur le client</param>
        /// <returns>BusinessResult</returns>
        public override UpdateDataResult UpdateData(
            SyncContext syncContext,
            IEnumerable addedEntities,
            IEnumerable updatedEntities,
            IEnumerable deletedEntityIds,
            Dictionary<object, object> switchedEntityIds,
            out BusinessResult businessResult)
        {
            Lanlavik.PV.Common.Sync.SyncSqlQueryService.CurrentSyncContext = syncContext;
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Synchro;
            businessResult = new BusinessResult();
            // Added and updated settings are merged and handled alike by Save; this sequence is
            // lazy and is enumerated again by Count at the end.
            IEnumerable<SpeSettings> speModifications = addedEntities.Cast<SpeSettings>().Concat(updatedEntities.Cast<SpeSettings>());

            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(null, businessResult))
            {
                var dalService = new SpeSettingsDalService { Br = businessResult, Connect = dataAccessSession.Connection as Connect };
                foreach (var units in speModifications)
                {
                    dalService.Save(units);
                }

                if (dalService.Br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            UpdateDataResult resultUpdateData = new UpdateDataResult();
            // Client deletions are never processed here; deletedEntityIds is ignored.
            resultUpdateData.EntityIdsToDelete = null; // aucune action de suppression
            resultUpdateData.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            resultUpdateData.SynchronizedElementsInfos.AddedEntitiesCount = 0;
            resultUpdateData.SynchronizedElementsInfos.DeletedEntitiesCount = 0;
            // Every saved item is reported as an update, even those the client sent as added.
            resultUpdateData.SynchronizedElementsInfos.UpdatedEntitiesCount = speModifications.Count();
            return resultUpdateData;
        }

        #endregion Public Methods
    }
}
