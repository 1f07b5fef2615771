/*
 * Reads and writes exclusion zone rows of the current domain, along with the map objects they
 * point to. It uses a connection and result object that the caller sets on Connect and Br before
 * any call. Each method opens its own data access session on that connection and completes it only
 * while Br still reports success, so an error recorded by any earlier step or call stops
 * completion. Reads go through ExclusionZoneQueryBuilder and a filter, while writes issue one
 * parameterised statement per zone under the exclusion zone sync concept. Composite calls add or
 * update map objects before zones, and on delete capture the map object ids first and remove the
 * map objects last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Resources;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Map;

// <summary>
// Services d'acces aux données des zones d'exclusion
// </summary>
namespace Lanlavik.PV.Core.Map.Spreading
{
    public class ExclusionZoneDalService
    {
        /// <summary>
        /// Connection on which every session of this class is opened; it must be assigned before
        /// any method runs, including the nested GetIds and GetMapObjectIds calls.
        /// </summary>
        public Progiciel.Data.Connect Connect { get; set; }

        /// <summary>
        /// Shared result that every session reports into and that gates session completion; nothing
        /// here resets it, so a failure stays recorded for later calls on the same instance.
        /// </summary>
        public BusinessResult Br { get; set; }

        /// <summary>
        /// Passed to UseContextInQuery on every insert, update and delete, so each write statement
        /// runs under the exclusion zone sync context.
        /// </summary>
        public static SyncConcept SyncConcept
        {
            get { return SyncConcept.ExclusionZone; }
        }

        /// <summary>
        /// Returns the ids of zones matching the filter with the same filter translation as Load,
        /// but without a threshold, a sync action or sync bookkeeping.
        /// </summary>
        public List<Guid> GetIds(ExclusionZoneFilter filter)
        {
            // Construction de la requete
            var qb = new ExclusionZoneQueryBuilder();
            qb.KeywordsPrefix = string.Empty;
            qb.Fields.Set(PVExclusionZone.ColumnIdRef);

            ExclusionZoneFilterHelper.SetFilter(qb, filter);
            qb.Build();

            var result = new List<Guid>();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                // Définition de la commande
                using (DataAccessCommand cmd = session.CreateSqlCommand(qb.Query))
                {
                    qb.CopyParams(cmd.Parameters);
                    using (var res = cmd.ExecuteReader())
                    {
                        while (res.Read())
                        {
                            result.Add(res.GetValue<Guid>(PVExclusionZone.ColumnId));
                        }
                    }

                    if (Br.IsSuccess)
                        session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Looks up the map object ids of the given zones with no lock hint on the zone table;
        /// Delete calls it before removing the zones, since the rows it reads are gone afterwards.
        /// </summary>
        public List<Guid> GetMapObjectIds(IList<Guid> zoneIds)
        {
            var qb = new ExclusionZoneQueryBuilder();
            qb.KeywordsPrefix = String.Empty;
            qb.Fields.Set(PVExclusionZone.ColumnMapObjectId);
            qb.TableHints.Add(new TableHint(PVExclusionZone.TableName, LockType.None));
            qb.Ids = zoneIds;

            qb.Build();

            // The capacity assumes one map object per zone, but entries are added per returned
            // row, so ids with no matching row simply add nothing.
            var result = new List<Guid>(zoneIds.Count);
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                // Définition de la commande
                using (DataAccessCommand cmd = session.CreateSqlCommand(qb.Query))
                {
                    qb.CopyParams(cmd.Parameters);
                    using (var res = cmd.ExecuteReader())
                    {
                        while (res.Read())
                        {
                            result.Add(res.GetValue<Guid>(PVExclusionZone.ColumnMapObjectId));
                        }
                    }

                    if (Br.IsSuccess)
                        session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Chargement des zones d'exclusion
        /// </summary>
        public List<ExclusionZone> Load(ExclusionZoneFilter filter)
        {
            // Rejects a null filter before its FilterInfoLevels is read below.
            ParameterHelper.CheckNullParameter(filter, "filter");

            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.SyncFromSOTAndNotify);

            // Read once before the loop; when it is Remove, each row is read for its id only.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

            // Construction de la requete
            var qb = new ExclusionZoneQueryBuilder();
            qb.KeywordsPrefix = "@";
            // ObjectBusinessKindId comes from the map object table rather than the zone table, so
            // the built query has to reach the map object row of each zone.
            qb.Fields.Set(
                PVExclusionZone.ColumnIdRef,
                PVExclusionZone.ColumnExclusionCauseId,
                PVExclusionZone.ColumnMapObjectId,
                PVExclusionZone.ColumnFarmId,
                PVExclusionZone.ColumnSPEKindId,
                PVExclusionZone.ColumnDistance,
                PVMapObject.ColumnObjectBusinessKindId);

            ExclusionZoneFilterHelper.SetFilter(qb, filter);
            qb.Build();

            // The per-package threshold is read into its own result and then merged into Br, so a
            // failure here also prevents the session below from completing.
            int thresholdMax = 0;
            BusinessResult brThreshold = new BusinessResult();
            thresholdMax = ThresholdService.GetThresholdValue(ThresholdConcept.ExclusionZonesLoadingPerPackage, Connect, brThreshold);
            Br.Merge(brThreshold);

            List<ExclusionZone> zones = new List<ExclusionZone>();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                // Définition de la commande
                using (DataAccessCommand cmd = session.CreateSqlCommand(qb.Query))
                {
                    // Assignation des paramètres
                    qb.CopyParams(cmd.Parameters);

                    // The same thresholdMax goes to CompleteQuery here and to SaveLastEntityId
                    // after reading, so both steps work with one package size.
                    SqlQueryService.CompleteQuery(cmd, PVExclusionZone.TableName, PVExclusionZone.ColumnId, thresholdMax);
                    // Exécution de la requete
                    using (var res = cmd.ExecuteReader())
                    {
                        // Lecture des résultats
                        while (res.Read())
                        {
                            ExclusionZone zone = new ExclusionZone();

                            zone.Id = res.GetValue<Guid>(PVExclusionZone.ColumnId);

                            // For Remove only Id is filled; the other properties keep whatever
                            // defaults a new ExclusionZone has.
                            if (syncAction != SyncAction.Remove)
                            {
                                zone.ExclusionCauseId = res.GetValue<Guid>(PVExclusionZone.ColumnExclusionCauseId);
                                zone.MapObjectId = res.GetValue<Guid>(PVExclusionZone.ColumnMapObjectId);
                                zone.ObjectBusinessKindId = res.GetValue<Guid>(PVMapObject.ColumnObjectBusinessKindId);
                                zone.FarmId = res.GetValue<Guid>(PVExclusionZone.ColumnFarmId);
                                zone.SPEKindId = res.GetValue<Guid>(PVExclusionZone.ColumnSPEKindId);
                                // Distance can be NULL in the table, so it is read as a nullable
                                // value.
                                zone.Distance = res.GetNullableValue<double>(PVExclusionZone.ColumnDistance);
                            }

                            zones.Add(zone);
                        }

                        // In sync mode the ids of this package are saved with the threshold once
                        // every row has been read.
                        if (filter.FilterInfoLevels == FilterInfoLevels.SyncFromSOTAndNotify)
                        {
                            SyncSqlQueryService.SaveLastEntityId(zones, item => { return item.Id; }, thresholdMax);
                        }
                    }

                    if (Br.IsSuccess)
                        session.Complete();
                }
            }

            return zones;
        }

        /// <summary>
        /// Ajouter des zones d'exclusions
        /// </summary>
        public void Add(IEnumerable<ExclusionZone> zones)
        {
            // Connexion à la base de données
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                // Built once as a constant and reused for every zone; only the parameter values
                // change between commands.
                const string query =  @"
INSERT INTO " + PVExclusionZone.TableName + @"
    (" + PVExclusionZone.ColumnId + ", " + PVExclusionZone.ColumnDomainId + @", " + PVExclusionZone.ColumnExclusionCauseId + ", " + PVExclusionZone.ColumnMapObjectId + ", " + PVExclusionZone.ColumnFarmId + @", " + PVExclusionZone.ColumnSPEKindId + @", " + PVExclusionZone.ColumnDistance + @")
VALUES
    (@" + PVExclusionZone.ColumnId + ", @" + PVExclusionZone.ColumnDomainId + ", @" + PVExclusionZone.ColumnExclusionCauseId + ", @" + PVExclusionZone.ColumnMapObjectId + ", @" + PVExclusionZone.ColumnFarmId + ", @" + PVExclusionZone.ColumnSPEKindId + ", @" + PVExclusionZone.ColumnDistance + @")
";
                // The domain id is fetched once for the whole batch and written into every
                // inserted row.
                int domainId = SqlQueryService.GetCurrentDomainId(true);

                foreach (var zone in zones)
                {
                    // Définition de la commande
                    using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                    {
                        cmd.ClearParams();
                        cmd.SetParam("@" + PVExclusionZone.ColumnId, zone.Id);
                        cmd.SetParam("@" + PVExclusionZone.ColumnDomainId, domainId);
                        cmd.SetParam("@" + PVExclusionZone.ColumnExclusionCauseId, zone.ExclusionCauseId);
                        cmd.SetParam("@" + PVExclusionZone.ColumnMapObjectId, zone.MapObjectId);
                        cmd.SetParam("@" + PVExclusionZone.ColumnFarmId, zone.FarmId);
                        cmd.SetParam("@" + PVExclusionZone.ColumnSPEKindId, zone.SPEKindId);
                        cmd.SetParam("@" + PVExclusionZone.ColumnDistance, zone.Distance);

                        // Applied per command, so each insert carries the sync context rather than
                        // only the first one.
                        SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);

                        // Exécution de la requete
                        cmd.ExecuteNonQuery();
                    }
                }

                // The session is completed once, after all inserts, and only if no error was
                // recorded during any of them.
                if (Br.IsSuccess)
                    session.Complete();
            }
        }

        /// <summary>
        /// Adds map objects and then their zones. An empty or null list returns at once, every item
        /// must carry a non-null MapObject, and the SheetId of the first item is the only one
        /// passed for the whole batch.
        /// </summary>
        public void Add(IList<ExclusionZoneMapObject> zones)
        {
            if (zones == null || zones.Count == 0)
                return;

            // Ajout des objets carte
            new MapObjectDalService().AddMapObjects(zones[0].MapObject.SheetId, zones.Select(item => { return item.MapObject; }).ToList(), Connect, Br);

            // Ajout des zones
            Add(zones.Select(item => { return item.Zone; }));
        }

        /// <summary>
        /// Deletes zones by id in the current domain and then removes their map objects; a null or
        /// empty list returns without opening a session.
        /// </summary>
        public void Delete(IList<Guid> ids)
        {
            if (ids == null || ids.Count == 0)
                return;

            // Connexion à la base de données
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                // Map object ids are captured before the zones are deleted, because the lookup
                // reads them from the zone rows.
                var mapObjectIds = GetMapObjectIds(ids);

                // Verrouillage de l'objet carte
                MapObjectDalService.LockMapObjectTable(session);

                // Définition de la commande
                using (DataAccessCommand cmd = session.CreateSqlCommand(@"
DELETE EZ
FROM " + PVExclusionZone.TableName + @" EZ WITH (FORCESEEK)
    INNER JOIN @Ids I ON (EZ." + PVExclusionZone.ColumnDomainId + " = @DomainId AND EZ." + PVExclusionZone.ColumnId + @" = I.Id)
"))
                {
                    cmd.ClearParams();
                    // The ids travel as a table parameter joined to the zone table, so one
                    // statement removes every listed zone of the current domain; unknown ids or
                    // ids of another domain match nothing.
                    cmd.Parameters.Add(SqlQueryService.CreateTableParameter("@Ids", ids));
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);

                    // Exécution de la requete
                    cmd.ExecuteNonQuery();
                }

                // Map objects are removed after the zones, using the ids captured before the
                // delete.
                new MapObjectDalService().DeleteMapObjects(mapObjectIds, Connect, Br);

                if (Br.IsSuccess)
                    session.Complete();
            }
        }

        /// <summary>
        /// Resolves the filter to ids and deletes them through the id-based overload; the filter
        /// must not be null since its FilterInfoLevels is read directly.
        /// </summary>
        public void Delete(ExclusionZoneFilter filter)
        {
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                if (filter.FilterInfoLevels == FilterInfoLevels.SyncFromSOTAndNotify)
                {
                    // In sync mode the id lookup runs with LastEntitySent, and the mode is set to
                    // FromOrigin right after it, before anything is deleted.
                    SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.LastEntitySent;
                }

                var ids = GetIds(filter);

                if (filter.FilterInfoLevels == FilterInfoLevels.SyncFromSOTAndNotify)
                {
                    SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.FromOrigin;
                }

                // An empty id list returns early inside Delete, yet this outer session is still
                // completed when Br succeeds.
                Delete(ids);

                if (Br.IsSuccess)
                    session.Complete();
            }
        }

        /// <summary>
        /// Updates each zone by Id within the current domain; a zone whose id is absent or belongs
        /// to another domain changes no row and records no error here.
        /// </summary>
        public void Update(IEnumerable<ExclusionZone> causes)
        {
            // Connexion à la base de données
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                const string query = @"
UPDATE " + PVExclusionZone.TableName + @"
SET
    " + PVExclusionZone.ColumnExclusionCauseId + @" = @" + PVExclusionZone.ColumnExclusionCauseId + @", 
    " + PVExclusionZone.ColumnMapObjectId + @" = @" + PVExclusionZone.ColumnMapObjectId + @", 
    " + PVExclusionZone.ColumnFarmId + @" = @" + PVExclusionZone.ColumnFarmId + @", 
    " + PVExclusionZone.ColumnSPEKindId + @" = @" + PVExclusionZone.ColumnSPEKindId + @",
    " + PVExclusionZone.ColumnDistance + @" = @" + PVExclusionZone.ColumnDistance + @"
WHERE " + PVExclusionZone.ColumnId + @" = @" + PVExclusionZone.ColumnId + @" AND " + PVExclusionZone.ColumnDomainId + @" = @" + PVExclusionZone.ColumnDomainId + @"
";

                int domainId = SqlQueryService.GetCurrentDomainId();

                foreach (var zone in causes)
                {
                    // Définition de la commande
                    using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                    {
                        cmd.ClearParams();
                        cmd.SetParam("@" + PVExclusionZone.ColumnId, zone.Id);
                        cmd.SetParam("@" + PVExclusionZone.ColumnDomainId, domainId);
                        cmd.SetParam("@" + PVExclusionZone.ColumnExclusionCauseId, zone.ExclusionCauseId);
                        cmd.SetParam("@" + PVExclusionZone.ColumnMapObjectId, zone.MapObjectId);
                        cmd.SetParam("@" + PVExclusionZone.ColumnFarmId, zone.FarmId);
                        cmd.SetParam("@" + PVExclusionZone.ColumnSPEKindId, zone.SPEKindId);
                        cmd.SetParam("@" + PVExclusionZone.ColumnDistance, zone.Distance);

                        SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);

                        // Exécution de la requete
                        cmd.ExecuteNonQuery();
                    }
                }

                if (Br.IsSuccess)
                    session.Complete();
            }
        }

        /// <summary>
        /// Null map objects and null zones are dropped before their respective updates, so an item
        /// can update only one of its two sides.
        /// </summary>
        public void Update(IList<ExclusionZoneMapObject> zones)
        {
            if(zones == null || zones.Count == 0)
                return;

            var mapobjects = zones.Select(item => { return item.MapObject; })
                .Where(item => item != null)
                .ToList();

            if (mapobjects.Any())
            {
                // The SheetId of the first non-null map object is passed for the whole list.
                new MapObjectDalService().UpdateMapObjects(mapobjects.ToList(), mapobjects[0].SheetId, false, Connect, Br);
            }

            Update(zones.Select(item =>
            {
                return item.Zone;
            }).Where(item => item != null));
        }

        /// <summary>
        /// Resets all five builder criteria to null first, so nothing remains from an earlier use,
        /// and a null sync filter leaves the query unfiltered. Only farm groups and ids can be set
        /// from the sync filter; cause, farm and SPE kind criteria always stay null after this
        /// call.
        /// </summary>
        internal static void SetFilter(ExclusionZoneQueryBuilder qb, SyncFilter syncFilter)
        {
            qb.ExclusionCauseIds = null;
            qb.FarmGroupIds = null;
            qb.FarmIds = null;
            qb.Ids = null;
            qb.SpeKindIds = null;

            if (syncFilter == null)
                return;

            if (syncFilter.HaveFarmGroups)
            {
                qb.FarmGroupIds = syncFilter.FarmGroupIds;
            }

            if (syncFilter.HaveIdsToLoad)
            {
                qb.Ids = syncFilter.IdsToLoad;
            }
        }
        
        /// <summary>
        /// Permet de obtenir les ids des exclusions zones existant ayant des causes d'exclusions particulieres
        /// </summary>
        /// <param name="exclusionZoneIds">Liste des ids de zone d'exclusions à ignorer</param>
        /// <param name="minExclusionZoneId">Id minimal des exclusions zones à charger</param>
        /// <param name="exclusionCauseIds">Liste des exclusions causes dont on veut récupérer les zones d'exclusions</param>
        public List<Guid> GetExistingIdsOnExclusionCause(List<Guid> exclusionZoneIds, Guid? minExclusionZoneId, List<Guid> exclusionCauseIds)
        {
            List<Guid> result = new List<Guid>();

            // A null lower bound returns an empty list without touching the database.
            if (minExclusionZoneId == null)
                return result;

            using (DataAccessSession<SqlDataExceptionHandler<ExclusionZone>> session = new DataAccessSession<SqlDataExceptionHandler<ExclusionZone>>(Connect, Br))
            {
                // Ids are compared with SQL Server's uniqueidentifier ordering, which differs from
                // Guid ordering in .NET. An empty @ExclusionZoneIds excludes nothing, while an
                // empty @ExclusionCauseIds makes the IN test false for every row, so the result is
                // empty.
                const string query = @"
SELECT PV.ExclusionZone.Id
FROM PV.ExclusionZone
WHERE 
    PV.ExclusionZone.DomainId = @DomainId
    AND PV.ExclusionZone.Id NOT IN (SELECT Id FROM @ExclusionZoneIds)
    AND PV.ExclusionZone.Id > @MinExclusionZoneId
    AND PV.ExclusionZone.ExclusionCauseId IN (SELECT Id FROM @ExclusionCauseIds)
";

                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.SetParam("@MinExclusionZoneId", minExclusionZoneId);
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ExclusionZoneIds", exclusionZoneIds));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ExclusionCauseIds", exclusionCauseIds));

                    using (var res = cmd.ExecuteReader())
                    {
                        // Lecture des résultats
                        while (res.Read())
                        {
                            result.Add(res.GetGuidValue(PVExclusionZone.ColumnId));
                        }
                    }
                }

                // The session is completed only on success, but the ids collected so far are
                // returned either way.
                if (Br.IsSuccess)
                    session.Complete();
            }

            return result;
        }
    }
}
