using System;
using System.Collections;
using System.Collections.Generic;
using System.ServiceModel;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Secondary;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;
using Lanlavik.ServiceModel;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Map.Secondary
{
    ///<summary>
    ///<para>Classe de service pour la synchronisation des SecondaryObject.</para>
    ///<para>Classe <see cref="T:Lanlavik.PV.Core.Map.Secondary.SyncSecondaryObjectService"/></para>
    ///</summary>
    public class SyncSecondaryObjectService : SyncServiceBase, ISyncSecondaryObjectService
    {

        /// <summary>
        /// Cette méthode retourne les données à synchroniser à partir du dernier identifiant envoyé par PVM
        /// </summary>
        /// <param name="syncContext">Contexte de synchro envoyé par PVM</param>
        /// <param name="addedEntities">Liste des SecondaryObject ajoutés</param>
        /// <param name="updatedEntities">Liste des SecondaryObject modifiés</param>
        /// <param name="deletedEntityIds">Liste des identifiants des SecondaryObject supprimés</param>
        /// <param name="businessResult">Le contexte métier.</param>
        /// <returns>Le contexte de synchro</returns>
        public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            using (var session = new DataAccessSession<SqlDataExceptionHandlerSecondaryObject>(businessResult))
            {
                SyncFilter filter = syncContext.Parameters;
                SecondaryObjectDalService dalService = new SecondaryObjectDalService
                {
                    Connect = session.Connection as Connect,
                    Br = businessResult
                };
                addedEntities = new List<SecondaryObject>();
                updatedEntities = new List<SecondaryObject>();
                deletedEntityIds = new List<Guid>();
                // The DAL queries read the filter and the action from this shared context.
                // SyncAction is therefore set just before each load.
                SyncSqlQueryService.CurrentSyncContext = syncContext;

                // Avant chaque chargement de données :
                //   - Le lastId sert à savoir si la table a déjà été synchronisée au moins 1 fois. Si null, il ne faut surtout pas envoyer des données supprimées !
                //   - Le SyncAction indique le type de données à charger
                if (SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId != null)
                {
                    SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Add;
                    addedEntities = dalService.GetAddedSync(filter);
                }
                // Each later load runs only if the previous one succeeded. On failure its list
                // stays empty.
                if (businessResult.IsSuccess && SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId != null)
                {
                    SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Update;
                    updatedEntities = dalService.GetUpdatedSync(filter);
                }
                if (businessResult.IsSuccess && SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId != null)
                {
                    SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Remove;
                    deletedEntityIds = dalService.GetDeletedSync(filter);
                }

                return syncContext;
            }
        }

        /// <summary>
        /// Cette méthode met à jour les SecondaryObject envoyés par PVC
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = true)]
        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

            businessResult = new BusinessResult();
            // The incoming collections are copied into new lists, so removals and transfers below
            // do not change what the caller passed in.
            SecondaryObjectCollection toAdd = new SecondaryObjectCollection(addedEntities.Cast<SecondaryObject>().ToList());
            SecondaryObjectCollection toUpdate = new SecondaryObjectCollection(updatedEntities.Cast<SecondaryObject>().ToList());
            List<Guid> toDelete = deletedEntityIds.Cast<Guid>().ToList();

            UpdateDataResult updateDataResult = new UpdateDataResult();
            SyncSecondaryObjectRuleService syncRuleService = new SyncSecondaryObjectRuleService();
            List<Guid> allIdsToDelete = new List<Guid>();
            CommonRuleService commonRuleService = new CommonRuleService();

            using (var session = new DataAccessSession<SqlDataExceptionHandlerSecondaryObject>(businessResult))
            {
                SecondaryObjectDalService dal = new SecondaryObjectDalService
                {
                    Br = businessResult,
                    Connect = session.Connection as Connect
                };
                BusinessResult existingObjectBr;
                BusinessResult unexistingObjectBr = new BusinessResult();

                SyncSqlQueryService.CurrentSyncContext = syncContext;
                // The caller kind is set to PVC before any DAL call, so that rules depending on
                // the caller apply to this sync.
                ServiceContextPV.Current.CallerKind = ServiceCallerKind.PVC;

                // Suppression des SecondaryObject
                dal.Delete(toDelete, RightLinkLevel.EditElement);

                // Les SecondaryObject à ajouter qui existent déjà en Base SQL Server passent en mise à jour
                existingObjectBr = new BusinessResult();
                // For example, if the client sends A, B and C as additions and only B exists, B
                // moves to toUpdate and only A and C stay in toAdd.
                var addedObjectIds = toAdd.Select(item => item.Id).ToList();
            
                List<Guid> existingSecondaryObjectIds = null;
                if (addedObjectIds != null && addedObjectIds.Any())
                {
                    existingSecondaryObjectIds = new CommonRuleService().GetExistingIds<Guid>(addedObjectIds, "PV.SecondaryObject", "Id", null, existingObjectBr);
                    businessResult.Merge(existingObjectBr);
                }

                // Ids the client sent as additions but that already exist in PV.SecondaryObject
                // move to the update list, because a row cannot be inserted twice. The client gets
                // no message for them, since they are then handled as ordinary updates.
                if (businessResult.IsSuccess && existingSecondaryObjectIds != null && existingSecondaryObjectIds.Any())
                {
                    // On envoie les SecondaryObject existant déjà en Base SQL Server en mise à jour
                    toUpdate.AddRange(toAdd.Where(item => existingSecondaryObjectIds.Contains(item.Id)));
                    // On retire les SecondaryObject qui existent déjà en Base SQL Server car ne peuvent pas être insérés 2 fois (passe en mise à jour)
                    toAdd.RemoveAll(item => existingSecondaryObjectIds.Contains(item.Id));
                    // Pas besoin d'envoyer un message car Element passe en simple mise à jour, il est donc géré dans les méthodes de Mise à jour
                }

                // Gestion des SecondaryObject modifiés qui n'existent plus
                var unexistingIds = commonRuleService.GetUnexistingIds<Guid>(toUpdate.Select(item => (Guid)item.Id).ToList(), "PV.SecondaryObject", "Id", null, unexistingObjectBr);
                businessResult.Merge(unexistingObjectBr);

                // These ids go into EntityIdsToDelete so the client removes its copies. A message
                // is added only for items that have a name.
                if (businessResult.IsSuccess && unexistingIds != null && unexistingIds.Any())
                {
                    allIdsToDelete.AddRange(toUpdate.Where(item => unexistingIds.Contains(item.Id)).Select(item => item.Id));
                    foreach (SecondaryObject deletedElement in toUpdate.Where(item => unexistingIds.Contains(item.Id)))
                    {
                        if (!string.IsNullOrEmpty(deletedElement.Name))
                        {
                            syncRuleService.AddBusinessSyncMessage(deletedElement, new SyncSecondaryObjectMessageParameters()
                            {
                                MessageId = "Core.Map.Secondary.Message.DeletedModifiedSyncMessage",
                                ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DeletedModified
                            }, null, businessResult);

                        }

                    }
                    // On retire les SecondaryObject qui n'existent pas de la liste des SecondaryObject modifiés
                    toUpdate.RemoveAll(item => unexistingIds.Contains(item.Id));
                }

                // Updated items whose parent MapObject no longer exists are dropped and returned
                // for deletion. No message is added for them.
                existingObjectBr = new BusinessResult();
                var mapObjectIdsToUpdate = toUpdate.Select(item => (Guid)item.MapObjectId).ToList();
                // Ids taken from MapObjectId are cast to Guid here, while the filters below
                // compare the raw MapObjectId values.
                var unexistingMapObjectIds = commonRuleService.GetUnexistingIds<Guid>(mapObjectIdsToUpdate, "PV.MapObject", "Id", null, existingObjectBr);
                businessResult.Merge(existingObjectBr);

                // Unlike the block above, this one is not guarded by IsSuccess or by a null check
                // on the result.
                allIdsToDelete.AddRange(toUpdate.Where(item => unexistingMapObjectIds.Contains(item.MapObjectId)).Select(item => item.Id).ToList());
                // On retire les SecondaryObject modifiés pour lesquels il n'y a pas de MapObject
                toUpdate.RemoveAll(item => unexistingMapObjectIds.Contains(item.MapObjectId));

                // Same parent check for the remaining additions. It runs after the transfer to
                // updates, so only true inserts are checked here.
                existingObjectBr = new BusinessResult();
                var mapObjectIdsToAdd = toAdd.Select(item => (Guid)item.MapObjectId).ToList();
                unexistingMapObjectIds = commonRuleService.GetUnexistingIds<Guid>(mapObjectIdsToAdd, "PV.MapObject", "Id", null, existingObjectBr);
                businessResult.Merge(existingObjectBr);

                allIdsToDelete.AddRange(toAdd.Where(item => unexistingMapObjectIds.Contains(item.MapObjectId)).Select(item => item.Id).ToList());
                // On retire les SecondaryObject ajoutés pour lesquels il n'y a pas de MapObject
                toAdd.RemoveAll(item => unexistingMapObjectIds.Contains(item.MapObjectId));

                // The list of ids the client must delete is returned even when a later step fails
                // and nothing is committed.
                updateDataResult.EntityIdsToDelete = allIdsToDelete;

                // Mise à jour en Base SQL Server
                if (businessResult.IsSuccess && toUpdate.Any())
                {
                    dal.Update(toUpdate, RightLinkLevel.EditElement);
                }

                if (businessResult.IsSuccess && toAdd.Any())
                {
                    dal.Add(toAdd, RightLinkLevel.EditElement);
                }
                updateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos();
                // The counts come from the lists after filtering, not from what the DAL actually
                // wrote. DeletedEntitiesCount is the number of ids the client sent.
                updateDataResult.SynchronizedElementsInfos.AddedEntitiesCount = toAdd.Count;
                updateDataResult.SynchronizedElementsInfos.DeletedEntitiesCount = toDelete.Count;
                updateDataResult.SynchronizedElementsInfos.UpdatedEntitiesCount = toUpdate.Count;

                // Commit
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
                return updateDataResult;
            }
        }

        /// <summary>
        /// Récupération des filtres par groupes de ferme pour la synchronisation
        /// </summary>
        public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
        {
            // The last argument is passed as false for this table.
            return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.SecondaryObject", false);
        }
    }
}
