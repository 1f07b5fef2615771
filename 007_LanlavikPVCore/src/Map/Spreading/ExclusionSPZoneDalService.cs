/*
 * Reads, inserts, updates and deletes rows of PV.ExclusionSPZone for the current domain, and keeps
 * the map objects those rows reference in step through MapObjectDalService. Each method opens a
 * DataAccessSession on the shared Connect and Br properties and calls Complete only while
 * Br.IsSuccess holds, so both properties must be set before any call. The map-object overloads of
 * Add and Update write the map objects first, then pass the zones to the plain overloads. Deleting
 * by filter goes through GetIds, then captures map object ids with GetMapObjectIds before removing
 * the zone rows and finally their map objects.
 */
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Spreading;
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>Service d'accès aux données des zones d'exclusion spatiales des objectifs d'épandage</summary>
    public class ExclusionSPZoneDalService
    {
        #region Propriétés

        /// <summary>Accès à la connexion réseau</summary>
        public Connect Connect { get; set; }

        /// <summary>Résultat de traitement</summary>
        public Lanlavik.Data.BusinessResult Br { get; set; }

        #endregion

        #region Sauvegarde

        /// <summary>Ajout des zone d'exclusion spatiales</summary>
        /// <param name="zones">Zone à ajouter</param>
        public void Add(IEnumerable<ExclusionSPZone> zones)
        {
            // Complete runs only after every insert has been attempted and only if Br still
            // reports success, so one failed insert keeps the whole batch from being completed.
            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                const string sqlCommand =
                    @"
                    INSERT INTO PV.ExclusionSPZone
                        (Id, DomainId, ExclusionCauseId, MapObjectId, FarmId, SPEKindId, Distance)
                    VALUES
                        (@Id, @DomainId, @ExclusionCauseId, @MapObjectId, @FarmId, @SPEKindId, @Distance)";

                // The domain id is read once and written to every inserted row; Update calls the
                // same method without the true argument.
                int domainId = SqlQueryService.GetCurrentDomainId(true);

                // Each zone gets its own INSERT on a new command from the same session. An empty
                // sequence runs no statement, and unlike the list overload there is no null check
                // before the loop.
                foreach (ExclusionSPZone zone in zones)
                {
                    using (DataAccessCommand command = dataAccessSession.CreateSqlCommand(sqlCommand))
                    {
                        command.SetParam("@Id", zone.Id);
                        command.SetParam("@DomainId", domainId);
                        command.SetParam("@ExclusionCauseId", zone.ExclusionCauseId);
                        command.SetParam("@MapObjectId", zone.MapObjectId);
                        command.SetParam("@FarmId", zone.FarmId);
                        command.SetParam("@SPEKindId", zone.SPEKindId);
                        command.SetParam("@Distance", zone.Distance);

                        command.ExecuteNonQuery();
                    }
                }

                // This is reached after the loop, so Br reflects the outcome of all inserts at
                // once.
                if (Br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
        }

        /// <summary>Ajout des zone d'exclusion spatiales</summary>
        /// <param name="zones">Zone à ajouter</param>
        public void Add(IList<ExclusionSPZoneMapObject> zones)
        {
            // A null or empty list returns before any database work, so neither map objects nor
            // zones are written.
            if (zones == null || zones.Count == 0)
            {
                return;
            }

            // Unlike Update, items are not filtered for a null MapObject here, so every item must
            // carry one.
            List<PVMapObject> mapObjects = zones.Select(item => item.MapObject).ToList();
            MapObjectDalService mapObjectDalService = new MapObjectDalService();
            // All map objects are inserted under the SheetId of the first item, so the list is
            // expected to share one sheet. They are written before the zone rows that reference
            // them through MapObjectId.
            mapObjectDalService.AddMapObjects(zones[0].MapObject.SheetId, mapObjects, Connect, Br, MapObjectTables.None);
            
            // A List<ExclusionSPZone> is not an IList<ExclusionSPZoneMapObject>, so overload
            // resolution picks Add(IEnumerable<ExclusionSPZone>) and the zone rows are inserted in
            // a separate session.
            IList<ExclusionSPZone> exclusionSPZones = zones.Select(item => item.Zone).ToList();
            Add(exclusionSPZones);
        }
        #endregion

        #region Lecture

        /// <summary>Lecture des zone d'exclusion spatiales</summary>
        /// <param name="filter">Critère de sélection</param>
        /// <returns>La liste des zone d'exclusion spatiale vérifiant les critères</returns>
        /// <exception cref="ArgumentNullException">Paramètre filter non renseigné</exception>
        public List<ExclusionSPZone> Load(ExclusionSPZoneFilter filter)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");

            ExclusionSPZoneQueryBuilder queryBuilder = new ExclusionSPZoneQueryBuilder();
            // PV.MapObject.ObjectBusinessKindId comes from another table, so this query relies on
            // the builder bringing PV.MapObject into the query. The reader later reads it by its
            // bare column name.
            queryBuilder.Fields.Set(new[] {
                    "PV.ExclusionSPZone.Id",
                    "PV.ExclusionSPZone.ExclusionCauseId",
                    "PV.ExclusionSPZone.MapObjectId",
                    "PV.ExclusionSPZone.FarmId",
                    "PV.ExclusionSPZone.SPEKindId",
                    "PV.ExclusionSPZone.Distance",
                    "PV.MapObject.ObjectBusinessKindId"
                });

            // Filter criteria must be set before Build, because Build produces both the Query text
            // and the parameters that CopyParams later copies.
            ExclusionSPZoneFilterHelper.SetFilter(queryBuilder, filter);

            queryBuilder.Build();

            List<ExclusionSPZone> zones = new List<ExclusionSPZone>();
            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                using (DataAccessCommand command = dataAccessSession.CreateSqlCommand(queryBuilder.Query))
                {
                    queryBuilder.CopyParams(command.Parameters);

                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each row becomes one zone. Every column is read as a Guid except
                            // Distance, which is read as nullable, so a NULL distance in the table
                            // comes back as null.
                            ExclusionSPZone zone = new ExclusionSPZone
                            {
                                Id = reader.GetValue<Guid>("Id"),
                                ExclusionCauseId = reader.GetValue<Guid>("ExclusionCauseId"),
                                MapObjectId = reader.GetValue<Guid>("MapObjectId"),
                                ObjectBusinessKindId = reader.GetValue<Guid>("ObjectBusinessKindId"),
                                FarmId = reader.GetValue<Guid>("FarmId"),
                                SPEKindId = reader.GetValue<Guid>("SPEKindId"),
                                Distance = reader.GetNullableValue<double>("Distance"),
                            };

                            zones.Add(zone);
                        }
                    }

                    // A read-only session is still completed when Br is successful, following the
                    // same pattern as the write methods.
                    if (Br.IsSuccess)
                    {
                        dataAccessSession.Complete();
                    }
                }
            }

            // If no row matches the filter, an empty list is returned, never null.
            return zones;
        }
        #endregion

        #region Mise à jour
        
        /// <summary>Mise à jour des zones d'exclusion spatial</summary>
        /// <param name="zones">zones à modifier</param>
        public void Update(IEnumerable<ExclusionSPZone> zones)
        {
            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                // The WHERE clause also matches DomainId, so an id that belongs to another domain
                // updates no row, and no error is raised from this statement.
                const string sqlCommand =
                    @"
                    UPDATE PV.ExclusionSPZone
                    SET
                        ExclusionCauseId = @ExclusionCauseId, 
                        MapObjectId = @MapObjectId, 
                        FarmId = @FarmId, 
                        SPEKindId = @SPEKindId,
                        Distance = @Distance
                    WHERE Id = @Id AND DomainId = @DomainId";

                // No argument is passed here, unlike the call in Add.
                int domainId = SqlQueryService.GetCurrentDomainId();

                // One UPDATE per zone. A zone whose Id is not in the table changes nothing and the
                // loop continues.
                foreach (ExclusionSPZone zone in zones)
                {
                    using (DataAccessCommand command = dataAccessSession.CreateSqlCommand(sqlCommand))
                    {
                        command.SetParam("@Id", zone.Id);
                        command.SetParam("@DomainId", domainId);
                        command.SetParam("@ExclusionCauseId", zone.ExclusionCauseId);
                        command.SetParam("@MapObjectId", zone.MapObjectId);
                        command.SetParam("@FarmId", zone.FarmId);
                        command.SetParam("@SPEKindId", zone.SPEKindId);
                        command.SetParam("@Distance", zone.Distance);

                        command.ExecuteNonQuery();
                    }
                }

                if (Br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
        }

        /// <summary>Mise à jour des zones d'exclusion spatial</summary>
        /// <param name="zones">zones à modifier</param>
        public void Update(IList<ExclusionSPZoneMapObject> zones)
        {
            // A null or empty list returns before any map object or zone is touched.
            if (zones == null || zones.Count == 0)
            {
                return;
            }

            // Items without a map object are skipped, and the sheet is read from the first
            // map object found.
            IEnumerable<PVMapObject> mapObjects = zones.Select(item => item.MapObject).Where(item => item != null);
            // mapObjects is a lazy query, so Any, ToList and First each enumerate zones again. All
            // non-null map objects are updated under the SheetId of the first one, and the step is
            // skipped entirely when every item lacks a map object.
            if (mapObjects.Any())
            {
                MapObjectDalService mapObjectDalService = new MapObjectDalService();
                mapObjectDalService.UpdateMapObjects(
                     mapObjects.ToList(),
                     mapObjects.First().SheetId,
                     false,
                     Connect,
                     Br,
                     MapObjectTables.None);
            }

            // Items with a null Zone are dropped, and the IEnumerable overload is chosen. For
            // example, 3 items with one null Zone run 2 UPDATE statements, evaluated lazily inside
            // that overload's loop.
            IEnumerable<ExclusionSPZone> spZones = zones.Select(item => item.Zone).Where(item => item != null);
            Update(spZones);
        }
        #endregion

        #region Suppression

        /// <summary>Suppression des zone d'exclusion</summary>
        /// <param name="filter">Critère de sélection</param>
        public void Delete(ExclusionSPZoneFilter filter)
        {
            // The outer session wraps GetIds and Delete(ids), which open their own sessions with
            // the same Connect and Br. This outer one is completed only if both left Br
            // successful.
            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                Delete(GetIds(filter));

                if (Br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
        }

        /// <summary>Suppression des zones d'exclusion spatiales</summary>
        /// <param name="ids">Id des zones d'exclusion spatiale à supprimer</param>
        public void Delete(IList<Guid> ids)
        {
            // An empty or null id list returns at once, so no lock is taken and nothing is
            // deleted.
            if (ids == null || ids.Count == 0)
            {
                return;
            }

            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                // Récupération des ids de MapObject avant suppression des exclusions spatiales
                List<Guid> mapObjectIds = GetMapObjectIds(ids);

                // The same MapObjectTables value is used to lock the map-object tables here and
                // later to delete the map objects, so both calls cover the same tables.
                const MapObjectTables tablesTolock = MapObjectTables.None;
                MapObjectDalService.LockMapObjectTable(dataAccessSession, tablesTolock);

                // All ids go in one table-valued parameter joined on Id and DomainId, so a single
                // statement deletes the whole list and leaves rows of other domains alone.
                // FORCESEEK makes SQL Server use an index seek on PV.ExclusionSPZone.
                string sqlCommand = @"
DELETE EZ
FROM PV.ExclusionSPZone EZ WITH (FORCESEEK)
    INNER JOIN @Ids I ON (EZ.DomainId = @DomainId AND EZ.Id = I.Id)";

                using (DataAccessCommand command = dataAccessSession.CreateSqlCommand(sqlCommand))
                {
                    command.Parameters.Add(SqlQueryService.CreateTableParameter("@Ids", ids));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.ExecuteNonQuery();
                }

                //Suppression des objets cartographique
                MapObjectDalService mapObjectDalService = new MapObjectDalService();
                // Map objects are deleted after their zone rows, using the ids captured before the
                // DELETE. Reading them afterwards would find no rows and leave the map objects
                // behind.
                mapObjectDalService.DeleteMapObjects(mapObjectIds, Connect, Br, tablesTolock);

                // This covers the lookup, the lock, the zone delete and the map-object delete
                // together.
                if (Br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
        }
        #endregion

        #region GetMapObjectIds

        /// <summary>Obtenir les identifiants des objets cartographiques de zones d'exclusion sélectionnées</summary>
        /// <param name="zoneIds">Identifiants des zonesd'exclusions</param>
        /// <returns>Identifiants des objets cartographiques de la zone d'exclusion trouvée</returns>
        public List<Guid> GetMapObjectIds(IList<Guid> zoneIds)
        {
            ExclusionSPZoneQueryBuilder queryBuilder = new ExclusionSPZoneQueryBuilder();
            queryBuilder.Fields.Set("PV.ExclusionSPZone.MapObjectId");
            // The table hint is attached to PV.ExclusionSPZone only. Selection is by the Ids list,
            // not by a filter.
            queryBuilder.TableHints.Add(new TableHint("PV.ExclusionSPZone"));
            queryBuilder.Ids = zoneIds;

            queryBuilder.Build();

            // The capacity assumes at most one map object per zone. For example, 3 zone ids of
            // which 2 exist yield 2 map object ids, in reader order.
            List<Guid> ids = new List<Guid>(zoneIds.Count);
            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                using (DataAccessCommand command = dataAccessSession.CreateSqlCommand(queryBuilder.Query))
                {
                    queryBuilder.CopyParams(command.Parameters);

                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            ids.Add(reader.GetValue<Guid>("MapObjectId"));
                        }
                    }

                    // Completion again depends on Br, which Delete(ids) shares and checks again
                    // after the delete.
                    if (Br.IsSuccess)
                    {
                        dataAccessSession.Complete();
                    }
                }
            }

            return ids;
        }
        #endregion

        #region GetIds

        /// <summary>Obtenir les identifiants des zones d'exclusion sélectionnées</summary>
        /// <param name="filter">Critère de sélection</param>
        /// <returns>Identifiants des zones d'exclusion trouvées</returns>
        public List<Guid> GetIds(ExclusionSPZoneFilter filter)
        {
            ExclusionSPZoneQueryBuilder queryBuilder = new ExclusionSPZoneQueryBuilder();
            // Only the Id column is selected, so callers get ids without loading the zones.
            queryBuilder.Fields.Set("PV.ExclusionSPZone.Id");

            // This uses the same filter helper as Load, so a given filter selects the same rows in
            // both methods.
            ExclusionSPZoneFilterHelper.SetFilter(queryBuilder, filter);

            queryBuilder.Build();

            List<Guid> ids = new List<Guid>();
            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                using (DataAccessCommand command = dataAccessSession.CreateSqlCommand(queryBuilder.Query))
                {
                    queryBuilder.CopyParams(command.Parameters);

                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            ids.Add(reader.GetValue<Guid>("Id"));
                        }
                    }

                    if (Br.IsSuccess)
                    {
                        dataAccessSession.Complete();
                    }
                }
            }

            // An empty list is returned when nothing matches, which makes Delete(ids) return early
            // without locking.
            return ids;
        }
        #endregion
    }
}
