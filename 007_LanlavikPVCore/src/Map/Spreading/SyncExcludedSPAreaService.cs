/*
 * Synchronises the excluded areas of spreading units. Each added item groups one spreading unit
 * with its areas, while deletions arrive as area ids. LoadData reads the added groups and the
 * deleted ids in one data session and loads no updates. UpdateData runs in one session: it deletes
 * the removed areas, drops groups whose spreading unit does not exist, replaces the stored areas
 * of the remaining units with the incoming ones, and then returns the counts. Both sessions are
 * completed only while businessResult is still successful. The two static methods give the SQL
 * join and filter that tie change-tracked rows to their farm.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Progiciel.Data;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>
    /// Service de synchronisation des zones d'épandage exclues
    /// </summary>
    public class SyncExcludedSPAreaService : SyncPCServiceBase, ISyncExcludedSPAreaService
    {
        /// <summary>
        /// Charge : les causes d'exclusion / unités d'épandage avec les zones exclues associés
        /// </summary>
        /// <param name="syncContext">Contexte de syncho</param>
        /// <param name="addedEntities">Les unités d'épandage ajouté</param>
        /// <param name="updatedEntities">Les unités d'épandage modifié</param>
        /// <param name="deletedEntityIds">Les ids des zones d'épandage exclues supprimé</param>
        /// <param name="businessResult">Le résultat en cours</param>
        /// <returns>Le résultat</returns>
        public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            businessResult = new BusinessResult();
            // The out parameters start as empty lists, so a skipped branch returns empty
            // collections.
            addedEntities = new List<SpreadingUnitExcludedAreasSync>();
            updatedEntities = new List<SpreadingUnitExcludedAreasSync>();
            deletedEntityIds = new List<Guid>();
            SyncSqlQueryService.CurrentSyncContext = syncContext;
            // The DAL reads share this session's connection, and the session is completed only on
            // success at the end.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(null, businessResult))
            {
                var dalService = new ExcludedSPAreaDalService { Br = businessResult, Connect = session.Connection as Lanlavik.Progiciel.Data.Connect };
                if (SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId != null)
                {
                    SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Add;
                    // Rows from GetAddedOrUpdatedSync are returned only as added entities, so
                    // updatedEntities is always empty.
                    addedEntities = dalService.GetAddedOrUpdatedSync(syncContext.Parameters);
                }
                // The update marker is cleared, since updates are carried by the add path.
                SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId = null;
                // Deleted ids are read only if the add load succeeded and the context carries a
                // LastDeletedEntityId.
                if (businessResult.IsSuccess && SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId != null)
                {
                    SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Delete;
                    deletedEntityIds = dalService.GetDeletedSync(syncContext.Parameters);
                }
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            } 
            return syncContext;
        }

        /// <summary>
        /// Met à jour les causes d'exclusions / unités d'épandages avec les zones exclues associés
        /// </summary>
        /// <param name="syncContext">syncContext : Le contexte de synchronisation.</param>
        /// <param name="addedEntities">Les unités d'épandage ajouté</param>
        /// <param name="updatedEntities">Les unités d'épandage modifié</param>
        /// <param name="deletedEntityIds">Les ids des zones d'épandage exclues supprimé</param>
        /// <param name="switchedEntityIds">Les ids modifié</param>
        /// <param name="businessResult">Le résultat en cours</param>
        /// <returns>Le résultat</returns>
        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            // Nothing is null-checked here: addedEntities and deletedEntityIds are enumerated
            // directly, and Cast throws if an item is not of the expected type.
            SyncSqlQueryService.CurrentSyncContext = syncContext;
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Internal;
            List<SpreadingUnitExcludedAreasSync> addedAreas = addedEntities.Cast<SpreadingUnitExcludedAreasSync>().ToList();
            List<Guid> deletedAreas = deletedEntityIds.Cast<Guid>().ToList();
            businessResult = new BusinessResult();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(null, businessResult))
            {
                var dalService = new ExcludedSPAreaDalService { Br = businessResult, Connect = session.Connection as Lanlavik.Progiciel.Data.Connect };
                // Deletions of removed areas run first, in the same session as the inserts below.
                dalService.Delete(deletedAreas);
                // Groups whose SpreadingUnitId has no row in PV.SpreadingUnit are discarded
                // without a violation being recorded. For example, groups for units U1 and U2 with
                // only U1 stored leave just U1.
                if (addedAreas.Count != 0)
                {
                    HashSet<Guid> existingSpreadingUnitIds =
                            new HashSet<Guid>(
                                new CommonRuleService().GetExistingIds(
                                    addedAreas.Select(item => item.SpreadingUnitId).ToList(),
                                    "PV.SpreadingUnit",
                                    "Id",
                                    session.Connection as Connect,
                                    businessResult));
                    addedAreas.RemoveAll(item => existingSpreadingUnitIds.Contains(item.SpreadingUnitId) == false);
                }
                // Checked again because the filter above can empty the list.
                if (addedAreas.Count != 0)
                {
                    // All stored areas of each incoming unit are deleted first, so the incoming
                    // areas replace them rather than being merged with them.
                    dalService.Delete(new ExcludedSPAreaFilter() { SpreadingUnitIds = addedAreas.Select(item => item.SpreadingUnitId).ToList() });
                    // Areas still present by Id (on other units) are dropped to avoid duplicate
                    // inserts; a spreading unit left with no areas is dropped entirely.
                    HashSet<Guid> existingAreaIds =
                            new HashSet<Guid>(
                                new CommonRuleService().GetExistingIds(
                                    addedAreas.SelectMany(item => item.Areas).Select(item => item.Id).ToList(),
                                    "PV.ExcludedSPArea",
                                    "Id",
                                    session.Connection as Connect,
                                    businessResult));
                    // For example, if unit U brings areas A and B and A still exists on another
                    // unit, U keeps only B. If both still exist, U is removed on the next step and
                    // nothing is inserted for it.
                    foreach (SpreadingUnitExcludedAreasSync esa in addedAreas)
                    {
                        esa.Areas.RemoveAll(item => existingAreaIds.Contains(item.Id));
                    }
                    addedAreas.RemoveAll(item => item.Areas.Count == 0);
                    // GetExcludedAreas is a lazy iterator, so the flattening happens while Add
                    // enumerates it, after the filtering above.
                    dalService.Add(GetExcludedAreas(addedAreas));
                }
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            // The counts are built after the session, even when it failed. AddedEntitiesCount is
            // the number of areas left after filtering, and DeletedEntitiesCount is the number of
            // ids requested for deletion.
            UpdateDataResult updateDataResult = new UpdateDataResult();
            updateDataResult.EntityIdsToDelete = null;
            updateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos() { 
                AddedEntitiesCount = addedAreas.Sum(item => item.Areas.Count), 
                DeletedEntitiesCount = deletedAreas.Count, 
                UpdatedEntitiesCount = 0 
            };
            return updateDataResult;
        }
        /// <summary>
        /// Flattens each group into one ExcludedSPArea per area, taking SpreadingUnitId from the
        /// group and the other fields from the area.
        /// </summary>
        private static IEnumerable<ExcludedSPArea> GetExcludedAreas(IEnumerable<SpreadingUnitExcludedAreasSync> spreadingUnitAreas)
        {
            foreach (var spreadingUnitArea in spreadingUnitAreas)
            {
                foreach (var area in spreadingUnitArea.Areas)
                {
                    yield return new ExcludedSPArea()
                    {
                        Id = area.Id,
                        ExclusionCauses = area.Causes,
                        BadAbility = area.BadAbility,
                        MapObjectId = area.MapObjectId,
                        SpreadingUnitId = spreadingUnitArea.SpreadingUnitId,
                        SPEKindId = area.SPEKindId
                    };
                }
            }
        }
        /// <summary>
        /// Join sur les tables de synchronisation 
        /// </summary>
        /// <param name="syncContext">Données de synchro</param>
        /// <returns>requête personnalisée</returns>
        public static string AddJoinCTTable(SyncContext syncContext)
        {
            // Links each excluded area to its spreading unit and that unit's farm within the same
            // DomainId. This is what lets the filter from AddFilterCTTable, which targets PV.Farm,
            // restrict the changes.
            return "\r\nINNER JOIN PV.SpreadingUnit ON (PV.SpreadingUnit.Id = PV.ExcludedSPArea.SpreadingUnitId AND PV.SpreadingUnit.DomainId = PV.ExcludedSPArea.DomainId)\r\nINNER JOIN PV.Farm ON (PV.Farm.FarmId = PV.SpreadingUnit.FarmId AND PV.Farm.DomainId = PV.ExcludedSPArea.DomainId)";
        }

        /// <summary>
        /// Filtres sur les tables de synchronisation 
        /// </summary>
        /// <param name="syncContext">Données de synchro</param>
        /// <returns>requête personnalisée</returns>
        public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
        {
            // The filter on PV.Farm relies on the joins from AddJoinCTTable being present in the
            // same query.
            return Lanlavik.PV.Sync.SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.Farm", false);
        }
    }
}
