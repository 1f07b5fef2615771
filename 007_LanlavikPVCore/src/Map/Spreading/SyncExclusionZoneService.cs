namespace Lanlavik.PV.Core.Map.Spreading
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    using Lanlavik.Data;
    using Lanlavik.Progiciel.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Map.Spreading;
    using Lanlavik.PV.Common.Rules;
    using Lanlavik.PV.Common.Sync;
    using Lanlavik.PV.Sync;

    /// <summary>
    /// Synchronisation entre client et serveur pour les zones d'épandage
    /// </summary>
    public class SyncExclusionZoneService : SyncServiceBase, ISyncExclusionZoneService
    {
        #region Private fields

        /// <summary>
        /// Variable utilisée pour récupérer la LastAddedEntityId appartenant à l'ancienne date de synchronisation.
        /// </summary>
        private Guid? _previousLastAddedEntityId;

        #endregion Private fields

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
            // LoadData returns the same context it received; the three out lists start empty so a
            // caller always gets non-null collections even when a category is skipped.
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ExclusionZoneDalService dalService = new ExclusionZoneDalService();
            ExclusionZoneFilter filter = new ExclusionZoneFilter();

            addedEntities = new List<ExclusionZone>();
            updatedEntities = new List<ExclusionZone>();
            deletedEntityIds = new List<Guid>();

            businessResult = new BusinessResult();

            // chargement des zones d'épandage sur le serveur
            filter.FilterInfoLevels = FilterInfoLevels.OneLevel;
            // The server query is driven by the client's sync parameters, so the loaded zones are
            // restricted to what that client's context selects.
            filter.SyncFilter = syncContext.Parameters;

            // On met à jour le contexte avec les p'tits nouveaux puisqu'on filtre là dessus pour charger les ajoutés
            Lanlavik.PV.Common.Sync.SyncSqlQueryService.CurrentSyncContext = syncContext;

            // Mémorisation de la dernière date de mise à jour locale
            this._previousLastAddedEntityId = Lanlavik.PV.Common.Sync.SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId != null
                ? new Guid(Lanlavik.PV.Common.Sync.SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId)
                : (Guid?)null;

            // chargement des zones d'épandage ajoutées
            // si l'utilisateur a changé de domaine, lastaddentityid sera à null => pas de données à charger
            if (Lanlavik.PV.Common.Sync.SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId != null)
            {
                // The shared context's SyncAction decides which of the three queries the same
                // filter runs, so it must be set before each Load call on this one DAL service.
                Lanlavik.PV.Common.Sync.SyncSqlQueryService.CurrentSyncContext.SyncAction =
                    SyncAction.ElementsAdded;
                // A fresh result per load keeps errors from one category apart; they reach
                // businessResult only through Merge.
                dalService.Br = new BusinessResult();
                addedEntities = dalService.Load(filter);

                // Added, updated and deleted loads chain on IsSuccess, so a failure here leaves
                // the later lists empty rather than partly filled.
                businessResult.Merge(dalService.Br);
            }

            // chargement des zones d'épandage modifiées
            if (businessResult.IsSuccess && Lanlavik.PV.Common.Sync.SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId != null)
            {
                Lanlavik.PV.Common.Sync.SyncSqlQueryService.CurrentSyncContext.SyncAction =
                    SyncAction.ElementsUpdated;
                dalService.Br = new BusinessResult();
                updatedEntities = dalService.Load(filter);

                businessResult.Merge(dalService.Br);
            }

            // chargement des zones d'épandage supprimées
            if (businessResult.IsSuccess
                && Lanlavik.PV.Common.Sync.SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId != null)
            {
                Lanlavik.PV.Common.Sync.SyncSqlQueryService.CurrentSyncContext.SyncAction =
                    SyncAction.ElementsDeleted;
                dalService.Br = new BusinessResult();
                // Deleted rows are still loaded as entities, but only their Ids go back to the
                // client.
                List<ExclusionZone> exclusionZones = dalService.Load(filter);

                deletedEntityIds = exclusionZones.Select(item => item.Id).ToList();

                businessResult.Merge(dalService.Br);
            }

            // The context is returned unchanged by this method; any update to it comes from the
            // static CurrentSyncContext, which holds the same instance.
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
            // All four inputs must be non-null; empty collections are accepted and simply skip
            // their step.
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

            UpdateDataResult resultUpdateData = new UpdateDataResult();
            BusinessResult tempResult;
            // Copies are taken because the steps below move items between these lists; the
            // caller's sequences are not altered.
            List<ExclusionZone> addedExclusionZones = new List<ExclusionZone>(addedEntities.Cast<ExclusionZone>());
            List<ExclusionZone> updatedExclusionZones = new List<ExclusionZone>(updatedEntities.Cast<ExclusionZone>());
            List<Guid> deletedExclusionZoneIds = deletedEntityIds.Cast<Guid>().ToList();
            List<Guid> exclusionZoneIdsToDelete = new List<Guid>();
            ExclusionZoneFilter exclusionZoneFilter = new ExclusionZoneFilter();
            ExclusionZoneDalService dalService = new ExclusionZoneDalService();

            // résultats de synchronisation
            businessResult = new BusinessResult();

            exclusionZoneFilter.FilterInfoLevels = FilterInfoLevels.OneLevel;
            // IdsToLoad starts empty and is filled by CheckLinkedData with Ids of updated zones
            // that failed the business rules.
            exclusionZoneFilter.SyncFilter = new SyncFilter() { IdsToLoad = new List<Guid>() };
            Lanlavik.PV.Common.Sync.SyncSqlQueryService.CurrentSyncContext = syncContext;
            // CallerKind stays Synchro until line 218; an exception in between leaves it set,
            // since there is no finally block.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Synchro;

            // Traitement des zones d'épandage ajoutées sur le client chez un utilisateur qui n'est pas le seul à travailler sur le référentiel
            // La zone d'épandage est peut-être déjà dans la base du serveur
            tempResult = GetExistingExclusionZones(

                                 // les zones d'épandage ajoutées sur le client
                                 addedExclusionZones.ToList(),

                                 // la modification des zones d'épandage déjà existantes sur le serveur et empêchées par une suppression
                                 deletedExclusionZoneIds);

            // This runs before the delete step on purpose: Ids found here are appended to
            // deletedExclusionZoneIds and so are removed by DeleteItems next.
            businessResult.Merge(tempResult);

            // traitement des zones d'épandage supprimées sur le client
            if (businessResult.IsSuccess && Lanlavik.Data.EnumerableHelper.IsNotNullOrEmpty(deletedExclusionZoneIds))
            {
                // Deletes run before the added/updated checks so that an added zone whose server
                // twin was just removed is not then turned into an update.
                tempResult = DeleteItems(deletedExclusionZoneIds);
                businessResult.Merge(tempResult);
            }

            // Traitement des zones d'épandage ajoutées sur le client chez un utilisateur qui n'est pas le seul à travailler sur le référentiel
            // La zone d'épandage est déjà dans la base du serveur
            tempResult = CheckExistingItems(

                                 // les zones d'épandage ajoutées sur le client
                                 addedExclusionZones,

                                 // la modification des zones d'épandage déjà existantes sur le serveur
                                 updatedExclusionZones);

            // This result is merged but does not stop the rule check below; only the final Update
            // and Add are gated on IsSuccess.
            businessResult.Merge(tempResult);

            // les cultures ajoutées ou modifiées sur le client doivent être conservées que si les règles de gestion sont respectées sinon elle encienne version (celle du serveur) est renvoyée au client
            tempResult = CheckLinkedData(

                             // les zones d'épandage ajoutées sur le client
                             addedExclusionZones,

                             // les zones d'épandage modifiées sur le client
                             updatedExclusionZones,

                             // IDs des zones d'épandage à supprimer localement sur le client
                             exclusionZoneIdsToDelete,

                             // les zones d'épandage à recharger sur le serveur pour être renvoyée au client à la prochaine synchronisation pour les zones d'épandage qui ne respectent pas les règles de gestion pour cette synchro
                             exclusionZoneFilter);

            // Zones failing the rules have been taken out of the added list here, so they are
            // neither saved nor counted below.
            businessResult.Merge(tempResult);

            // Mise à jour des zones d'épandage existantes sur le serveur
            if (businessResult.IsSuccess && Lanlavik.Data.EnumerableHelper.IsNotNullOrEmpty(updatedExclusionZones))
            {
                dalService.Br = new BusinessResult();
                // Updates go before adds; the updated list already contains added zones that were
                // found to exist on the server.
                dalService.Update(updatedExclusionZones);
                businessResult.Merge(dalService.Br);
            }

            // Ajout des zones d'épandage qui n'existent pas sur le serveur
            if (businessResult.IsSuccess && Lanlavik.Data.EnumerableHelper.IsNotNullOrEmpty(addedExclusionZones))
            {
                dalService.Br = new BusinessResult();
                dalService.Add(addedExclusionZones);
                businessResult.Merge(dalService.Br);
            }

            // Reset so later calls on this thread are not treated as synchronisation.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.None;

            // résultats de la synchronisation
            resultUpdateData.EntityIdsToDelete = exclusionZoneIdsToDelete;
            resultUpdateData.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            // Counts are taken after the lists were reshuffled, so an added zone that already
            // existed is counted as updated, not added.
            resultUpdateData.SynchronizedElementsInfos.AddedEntitiesCount = addedExclusionZones.Count;
            resultUpdateData.SynchronizedElementsInfos.DeletedEntitiesCount = deletedExclusionZoneIds.Count;
            resultUpdateData.SynchronizedElementsInfos.UpdatedEntitiesCount = updatedExclusionZones.Count;

            return resultUpdateData;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Suppression des zones d'épandage dans la base de données
        /// </summary>
        /// <param name="deletedExclusionZoneIds">Zones d'épandage supprimés</param>
        /// <returns>business result de la méthode</returns>
        private static BusinessResult DeleteItems(List<Guid> deletedExclusionZoneIds)
        {
            BusinessResult resultMerge = new BusinessResult();
            BusinessResult checkExistingItemResult = new BusinessResult();

            // vérification de l'existence en base de données des zones d'épandages à supprimer
            deletedExclusionZoneIds = new CommonRuleService().GetExistingIds(deletedExclusionZoneIds, "PV.ExclusionZone", "Id", null, checkExistingItemResult);
            resultMerge.Merge(checkExistingItemResult);
            if (resultMerge.IsSuccess)
            {
                // Deletion runs in its own session, which is committed only when every delete
                // succeeded; otherwise disposing it discards the work.
                using (DataAccessSession<SqlDataExceptionHandler<ExclusionZone>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<ExclusionZone>>(resultMerge))
                {
                    ExclusionZoneDalService dalService = new ExclusionZoneDalService() { Connect = dataAccessSession.Connection as Connect };
                    dalService.Br = new BusinessResult();
                    dalService.Delete(deletedExclusionZoneIds);
                    resultMerge.Merge(dalService.Br);

                    if (resultMerge.IsSuccess)
                    {
                        dataAccessSession.Complete();
                    }
                }
            }

            return resultMerge;
        }

        /// <summary>
        /// Vérifications sur la liste des zones d'épandages
        /// </summary>
        /// <param name="addedExclusionZones">Liste des zones d'épandages ajoutés</param>
        /// <param name="updatedExclusionZones">Liste des zones d'épandages modifiés</param>
        /// <returns>Les zones d'épandages sans conflit</returns>
        private static BusinessResult CheckExistingItems(
            List<ExclusionZone> addedExclusionZones,
            List<ExclusionZone> updatedExclusionZones)
        {
            BusinessResult resultMerge = new BusinessResult();
            List<Guid> existingExclusionZoneIds = null;

            // Throws if the list is null; an empty list yields no lookup and leaves both lists
            // unchanged.
            List<Guid> addedExclusionZoneIds = addedExclusionZones.Select(item => item.Id).ToList();

            // Ajout des Ids des cultures si elles existent déjà
            if (addedExclusionZoneIds != null && addedExclusionZoneIds.Any())
            {
                BusinessResult checkExistingItemResult = new BusinessResult();
                existingExclusionZoneIds = new CommonRuleService().GetExistingIds(addedExclusionZoneIds, "PV.ExclusionZone", "Id", null, checkExistingItemResult);
                resultMerge.Merge(checkExistingItemResult);
            }

            // A zone the client thinks is new but whose Id exists on the server is moved from
            // added to updated, so it is written with Update rather than inserted twice.
            if (resultMerge.IsSuccess
                && existingExclusionZoneIds != null
                && existingExclusionZoneIds.Any())
            {
                // Si la zone d'épandage existe déjà, on la passe dans les zones modifiées
                updatedExclusionZones.AddRange(addedExclusionZones
                                        .Where(item => existingExclusionZoneIds.Contains(item.Id)));
                addedExclusionZones.RemoveAll(item => existingExclusionZoneIds.Contains(item.Id));

                return resultMerge;
            }

            return resultMerge;
        }

        /// <summary>
        /// On ne charge les zones d'épandage sur le client que si toutes les règles de gestion pour cette zone d'épandage sont respectées
        /// </summary>
        /// <param name="addedExclusionZones">Liste des zones d'épandage ajoutées sur le client</param>
        /// <param name="updatedExclusionZones">Liste des zones d'épandage modifiés sur le client</param>
        /// <param name="exclusionZoneIdsToDelete">Liste des zones d'épandage à supprimer localement sur le client</param>
        /// <param name="exclusionZoneFilter">Filtre sur les zones d'épandage qui sera utilisé pour récupérer les valeurs du serveurm pour renvoyer les valeurs pour les cultures non mise à jour sur le client</param>
        /// <returns>Résultat de la méthode CheckLinkedData</returns>
        private static BusinessResult CheckLinkedData(
            List<ExclusionZone> addedExclusionZones,
            List<ExclusionZone> updatedExclusionZones,
            List<Guid> exclusionZoneIdsToDelete,
            ExclusionZoneFilter exclusionZoneFilter)
        {
            BusinessResult resultMerge = new BusinessResult();
            ExclusionZoneRuleService exclusionZoneRuleService = new ExclusionZoneRuleService();

            // Both lists are checked before any warning is handled, so warnings from either pass
            // go through the loop below.
            BusinessResult result = exclusionZoneRuleService.CheckLinkedData(addedExclusionZones);
            resultMerge.Merge(result);

            result = exclusionZoneRuleService.CheckLinkedData(updatedExclusionZones);
            resultMerge.Merge(result);

            if (resultMerge.AllWarnings() != null
                && resultMerge.AllWarnings().Any())
            {
                foreach (var warning in resultMerge.AllWarnings())
                {
                    // Each warning is expected to carry the zone's Guid under the "Id" key; a
                    // missing key or another type throws here.
                    var exclusionZoneId = (Guid)warning.EntityRefKey["Id"];

                    if (addedExclusionZones != null && addedExclusionZones.Any())
                    {
                        // A rejected new zone is dropped from the save and its Id returned to the
                        // client to delete locally.
                        if (addedExclusionZones.Select(item => item.Id).Contains(exclusionZoneId))
                        {
                            exclusionZoneIdsToDelete.Add(exclusionZoneId);
                            addedExclusionZones.RemoveAll(item => item.Id == exclusionZoneId);
                        }
                    }

                    if (updatedExclusionZones != null && updatedExclusionZones.Any())
                    {
                        // A rejected update is removed from the save and its Id queued in the
                        // filter so the server copy can be reloaded for the client.
                        if (updatedExclusionZones.Select(item => item.Id).Contains(exclusionZoneId))
                        {
                            exclusionZoneFilter.SyncFilter.IdsToLoad.Add(exclusionZoneId);
                            updatedExclusionZones.RemoveAll(item => item.Id == exclusionZoneId);
                        }
                    }
                }
            }

            return resultMerge;
        }

        /// <summary>
        /// Récupération les zones d'épandages existantes
        /// </summary>
        /// <param name="addedExclusionZones">Liste des cultures ajoutées sur le client</param>
        /// <param name="deletedExclusionZoneIds">Liste des ids des cultures supprimées sur le client</param>
        /// <returns>Résultat de la méthode</returns>
        private BusinessResult GetExistingExclusionZones(List<ExclusionZone> addedExclusionZones, List<Guid> deletedExclusionZoneIds)
        {
            BusinessResult resultMerge = new BusinessResult();

            // With no added zones nothing is looked up and deletedExclusionZoneIds is left
            // unchanged.
            if (addedExclusionZones != null && addedExclusionZones.Any())
            {
                // The DAL writes into resultMerge directly, so the IsSuccess test below reflects
                // this lookup.
                ExclusionZoneDalService dalService = new ExclusionZoneDalService() { Br = resultMerge };
                // The lookup uses the LastAddedEntityId saved in LoadData, so UpdateData depends
                // on LoadData having run on the same instance first.
                List<Guid> existingExclusionZoneIds =
                    dalService.GetExistingIdsOnExclusionCause(
                            addedExclusionZones.Select(item => item.Id).ToList(),
                            _previousLastAddedEntityId,
                            addedExclusionZones.Select(item => item.ExclusionCauseId).ToList());

                if (resultMerge.IsSuccess)
                {
                    deletedExclusionZoneIds.AddRange(existingExclusionZoneIds);
                }
            }

            return resultMerge;
        }

        #endregion Private Methods

        #region Specific SQL

        /// <summary>
        /// Ajout d'un INNER avec une table
        /// </summary>
        /// <returns>La requête SQL pour CTT</returns>
        public static string AddJoinCTTable(SyncContext syncContext)
        {
            // The join on both FarmId and DomainId ties each zone to its farm within the same
            // domain, which the farm-group filter below needs.
            return "   INNER JOIN PV.Farm ON (PV.ExclusionZone.FarmId = PV.Farm.FarmId AND PV.ExclusionZone.DomainId = PV.Farm.DomainId)";
        }

        /// <summary>
        /// Filtre sur les groupes d'exploitations
        /// </summary>
        /// <returns>Le filtre CTT</returns>
        public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
        {
            // The filter targets the PV.Farm alias brought in by AddJoinCTTable, so the two must
            // be used together.
            return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.Farm", false);
        }

        #endregion       
    }
}
