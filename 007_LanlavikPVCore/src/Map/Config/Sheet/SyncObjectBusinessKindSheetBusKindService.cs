/*
 * Synchronizes the assignments of sheets to element kinds in two steps called by the sync
 * framework: LoadData reads added assignments for the context's concept, and UpdateData writes the
 * ones the rule service selects. Only additions are handled. LoadData leaves its updated and
 * deleted outputs empty, and UpdateData only null-checks those inputs. Both methods store the
 * context in the static SyncSqlQueryService.CurrentSyncContext before calling the data layer, and
 * LoadData sets its SyncAction to Add there. Each sub-step writes into its own BusinessResult,
 * which is then merged into the one returned.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Map.Config.Sheet
{
    /// <summary>Service de synchronisation portant sur les affectations des fiches aux types d'éléments.</summary>
    public class SyncObjectBusinessKindSheetBusKindService : SyncServiceBase, ISyncObjectBusinessKindSheetBusKindService
    {
        #region Méthodes

        public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");

            businessResult = new BusinessResult();
            addedEntities = new ObjectBusinessKindSheetBusKindCollection();
            updatedEntities = new ObjectBusinessKindSheetBusKindCollection();
            deletedEntityIds = new List<Guid>();

            // The filter carries the caller's sync parameters at Level3, so the load is limited to
            // what the sync run asks for.
            ObjectBusinessKindSheetBusKindFilter filter = new ObjectBusinessKindSheetBusKindFilter
                                                          {
                                                              FilterInfoLevels = FilterInfoLevels.Level3,
                                                              SyncFilter = syncContext.Parameters
                                                          };
            ObjectBusinessKindDalService ObjectBusinessKindDalService = new ObjectBusinessKindDalService(syncContext.SyncConcept);
            // The context is shared through a static property and the data service is built for
            // the context's concept, so the Add action must be set before the load below.
            SyncSqlQueryService.CurrentSyncContext = syncContext;
            SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Add;
            // Unlike the sheet service, this load runs whatever LastAddedEntityId holds, and its
            // collection replaces the empty one created above.
            addedEntities = ObjectBusinessKindDalService.LoadObjectBusinessKindSheetBusKinds(filter, null, businessResult);

            // On limite le jeu de données
            syncContext.LastAddedEntityId = null;
            // After this the returned context carries no marker for any of the three actions.
            syncContext.LastUpdatedEntityId = null;
            syncContext.LastDeletedEntityId = null;

            return syncContext;
        }

        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

            businessResult = new BusinessResult();

            // Conversion de la collection issues du service de sync
            ObjectBusinessKindSheetBusKindCollection addedObjectBusinessKindSheetBusKindCollection = new ObjectBusinessKindSheetBusKindCollection((List<ObjectBusinessKindSheetBusKind>)addedEntities.Cast<ObjectBusinessKindSheetBusKind>().ToList());

            ObjectBusinessKindRuleService objectBusinessKindRuleService = new ObjectBusinessKindRuleService();

            // Dans le cas d'une synchronisation, il n'y a pas lieu d'utiliser le filtre.
            ObjectBusinessKindSheetBusKindFilter ObjectBusinessKindSheetBusKindFilter = new ObjectBusinessKindSheetBusKindFilter
                                                                                          {
                                                                                              FilterInfoLevels = FilterInfoLevels.Level3,
                                                                                              SyncFilter = new SyncFilter
                                                                                                                {
                                                                                                                    IdsToLoad = new List<Guid>(),
                                                                                                                }
                                                                                          };

            // Returned as created: no counts and no ids to delete are set on it.
            UpdateDataResult updateDataResult = new UpdateDataResult();
            ObjectBusinessKindDalService DALService = new ObjectBusinessKindDalService(syncContext.SyncConcept);
            SyncSqlQueryService.CurrentSyncContext = syncContext;


            BusinessResult currentBusinessResult;

            #region Case : Echange entre SalesPlanning -> MapStudio
            // Les Fiches sont échangées seulement de SalesPlanning vers MapStudio
            // à l'inverse des domaines ou des NatureSite par exemple. Comme les Fiches ne passent pas par la sync avec saveEntity,
            // aucun event n'est déclenché lors de la synchro de BusinessKind : cela va donc créer les ObjectBusinessKindSheetBusKind qui manquaient
            // dans MapStudio lors de l'ajout des types d'élements.
            if (addedObjectBusinessKindSheetBusKindCollection.Any())
            {
                //Vérification que les éléments n'existent pas 
                currentBusinessResult = new BusinessResult();
                // The rule service selects which incoming assignments are written, and its
                // messages are merged into the overall result even when nothing is left to add.
                ObjectBusinessKindSheetBusKindCollection objectBusinessKindSheetBusKindsToAdd =
                     objectBusinessKindRuleService.GetUnExistingObjectBusinessKindSheetBusKind(addedObjectBusinessKindSheetBusKindCollection, null, currentBusinessResult);

                businessResult.Merge(currentBusinessResult);

                // A null or empty selection means no write is made; otherwise only the selected
                // assignments reach the data layer.
                if (objectBusinessKindSheetBusKindsToAdd != null && objectBusinessKindSheetBusKindsToAdd.Any())
                {
                    currentBusinessResult = new BusinessResult();
                    // The filter built above is passed here with an empty IdsToLoad list.
                    DALService.AddObjectBusinessKindSheetBusKinds(objectBusinessKindSheetBusKindsToAdd, ObjectBusinessKindSheetBusKindFilter, currentBusinessResult);

                    businessResult.Merge(currentBusinessResult);
                }
            }
            #endregion

            // Errors surface only through businessResult; the returned object says nothing about
            // what was added.
            return updateDataResult;
        }
        #endregion
    }
}
