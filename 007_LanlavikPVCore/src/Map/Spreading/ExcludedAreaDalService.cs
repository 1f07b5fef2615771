/*
 * Reads and writes exclusion zones stored in PV.ExcludedArea, together with their child rows of
 * causes in PV.ExcludedAreaParameter and bad spreading abilities in PV.ExcludedAreaBadAbility.
 * Each operation opens a DataAccessSession on Connect and Br and calls Complete only when Br still
 * reports success. Loads read the area rows first, then run two more queries keyed by area id and
 * attach the results through the Dispatch overloads. Writes run in the other order: map objects,
 * then areas, then child rows. Deletes remove child rows before areas and remove map objects last.
 * The sync methods page through plots using a threshold and the last entity id held by
 * SyncSqlQueryService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Spreading;

using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>
    /// Set Connect and Br before calling any method, because every session and every helper call
    /// receives them.
    /// </summary>
    public class ExcludedAreaDalService
    {
        public ConnectBase Connect { get; set; }

        /// <summary>
        /// Each method checks IsSuccess on this value after its work and completes its session only
        /// when it is true, so a failure recorded here stops the commit of all later steps that
        /// share it.
        /// </summary>
        public BusinessResult Br { get; set; }

        /// <summary>Concept de synchro utilisé par le service</summary>
        public static SyncConcept SyncConcept { get { return SyncConcept.Excluded; } }

        /// <summary>
        /// Retourne la liste des identifiants de zones d'exclusions dans la base correspondants au filtre.
        /// </summary>
        /// <param name="filter">Filtre</param>
        /// <returns></returns>
        public List<System.Guid> GetIds(ExcludedAreaFilter filter)
        {
            // Reads only the Id column of the areas that match the filter;
            // ExcludedAreaFilterHelper turns the filter into builder conditions before Build
            // creates the query text and parameters.
            ExcludedAreaQueryBuilder qb = new ExcludedAreaQueryBuilder();
            qb.KeywordsPrefix = string.Empty;
            qb.Fields.Set("PV.ExcludedArea.Id");
            ExcludedAreaFilterHelper.SetFilter(qb, filter);
            qb.Build();
            List<System.Guid> ids = new List<System.Guid>();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(qb.Query))
                {
                    // The builder's parameters must be copied after Build and before the command
                    // runs, so the placeholders in qb.Query get their values.
                    qb.CopyParams(cmd.Parameters);
                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            ids.Add(reader.GetValue<System.Guid>("Id"));
                        }
                    }
                    // If Br records a failure during the read, Complete is skipped and the session
                    // is disposed without being completed.
                    if (Br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
            return ids;
        }

        /// <summary>
        /// Retourne les identifants des zones spécifiées. Pour retourner la liste des identifiants n'appelle pas le AreBusinessRuleService au contraire de 
        /// ExclusionAreaRulesService.GetIds
        /// </summary>
        /// <param name="plotIdsSpeKindIds">les parcours à retrouver</param>
        /// <returns>la liste des identifiants trouvés</returns>
        public List<System.Guid> GetIds(IList<System.Tuple<System.Guid, System.Guid>> plotIdsSpeKindIds)
        {
            // Matches areas on the (PlotId, SPEKindId) pair of each tuple, limited to the current
            // domain. This is a join, so a pair that appears twice in the input returns its area
            // ids twice.
            string query = @"
SELECT PV.ExcludedArea.Id
FROM PV.ExcludedArea
   INNER JOIN @Ids Ids ON PV.ExcludedArea.PlotId = Ids.Value1 AND PV.ExcludedArea.SPEKindId = Ids.Value2
WHERE
    PV.ExcludedArea.DomainId = @DomainId
";
            List<System.Guid> ids = new List<System.Guid>();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", SqlQueryService.GetCurrentDomainId()));
                    // Item1 of each tuple fills Value1 and is compared with PlotId; Item2 fills
                    // Value2 and is compared with SPEKindId. Swapping the tuple order gives no
                    // matches.
                    cmd.Parameters.Add(SqlQueryService.CreateNListParameter("@Ids", plotIdsSpeKindIds));
                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Reads by ordinal 0, which is the only selected column, instead of by
                            // column name as the other readers do.
                            ids.Add(reader.GetGuid(0));
                        }
                    }
                    if (Br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
            return ids;
        }

        /// <summary>
        /// Retourne les identifiants des objets graphiques dans la base correspondants aux ids de zones d'exclusions donnés en paramètre.
        /// </summary>
        /// <param name="excludedAreaIds">Liste des identifiants de zones d'exclusions.</param>
        /// <returns>Une liste d'identifiants d'objets graphiques.</returns>
        public List<System.Guid> GetMapObjectIds(IList<System.Guid> excludedAreaIds)
        {
            // Returns one MapObjectId for each area row found, so an id with no matching row adds
            // nothing and the result can be shorter than the input.
            ExcludedAreaQueryBuilder qb = new ExcludedAreaQueryBuilder();
            qb.KeywordsPrefix = string.Empty;
            qb.Fields.Set("PV.ExcludedArea.MapObjectId");
            // Adds a table hint on PV.ExcludedArea. The builder defines what hint text this
            // produces.
            qb.TableHints.Add(new TableHint("PV.ExcludedArea"));

            qb.Ids = excludedAreaIds;
            qb.Build();
            // The capacity is set to the input count because there is at most one map object per
            // requested area.
            var mapObjectIds = new List<System.Guid>(excludedAreaIds.Count);
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            using (DataAccessCommand cmd = session.CreateSqlCommand(qb.Query))
            {
                qb.CopyParams(cmd.Parameters);
                using (DataAccessReaderResult reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        mapObjectIds.Add(reader.GetValue<System.Guid>("MapObjectId"));
                    }
                }
                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }
            return mapObjectIds;
        }

        /// <summary>
        /// Charge la liste des zones d'exclusions correspondant au filtre.
        /// </summary>
        /// <param name="filter">Filtre</param>
        /// <param name="dst">Liste de sortie pour accueillir le résultat</param>
        public void Load(ExcludedAreaFilter filter, ICollection<ExcludedArea> dst)
        {
            // A null filter is rejected here, before any query is built.
            ParameterHelper.CheckNullParameter(filter, "filter");
            ExcludedAreaQueryBuilder qb = new ExcludedAreaQueryBuilder();
            // ObjectBusinessKindId comes from PV.MapObject, so the builder query joins the map
            // object of each area.
            qb.Fields.Set("PV.ExcludedArea.Id", "PV.ExcludedArea.PlotId", "PV.ExcludedArea.MapObjectId", "PV.ExcludedArea.SPEKindId", "PV.MapObject.ObjectBusinessKindId");
            ExcludedAreaFilterHelper.SetFilter(qb, filter);
            qb.Build();
            // dst may already hold items. Recording its size lets the lines after the read pick
            // out only the areas added by this call, and enrich only those.
            int originalCount = dst.Count;
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            using (DataAccessCommand cmd = session.CreateSqlCommand(qb.Query))
            {
                qb.CopyParams(cmd.Parameters);
                using (DataAccessReaderResult reader = cmd.ExecuteReader())
                {
                    ExcludedArea area = null;
                    while (reader.Read())
                    {
                        area = new ExcludedArea();
                        area.Id = reader.GetValue<System.Guid>("Id");
                        area.ObjectBusinessKindId = reader.GetValue<System.Guid>("ObjectBusinessKindId");
                        area.MapObjectId = reader.GetValue<System.Guid>("MapObjectId");
                        area.PlotId = reader.GetValue<System.Guid>("PlotId");
                        area.SPEKindId = reader.GetValue<System.Guid>("SPEKindId");
                        dst.Add(area);
                    }
                }

                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }
            // This sequence is lazy and is enumerated again by each LoadCauses and
            // LoadBadAbilities call. It reads the items past originalCount, which assumes dst
            // keeps insertion order and is not changed between the calls.
            var ids = dst.Skip(originalCount).Select(item => item.Id);
            // After the two Dispatch calls every new area has non-null Causes and BadAbilities
            // lists, which are empty when no child rows exist.
            Dispatch(dst.Skip(originalCount), LoadCauses(ids));
            Dispatch(dst.Skip(originalCount), LoadBadAbilities(ids));
        }

        /// <summary>
        /// Charge la liste des zones d'exclusions et leur objet graphique correspondant au filtre.
        /// </summary>
        /// <param name="filter">Filtre</param>
        /// <param name="dst">Liste de sortie pour accueillir le résultat</param>
        public void Load(ExcludedAreaFilter filter, ICollection<ExcludedAreaMapObject> dst)
        {
            List<ExcludedArea> areas = new List<ExcludedArea>();
            Load(filter, areas);
            // Loads the map objects of all areas in one call and indexes them by Id. If an area's
            // MapObjectId is missing from the result, the indexer on the next lines throws
            // KeyNotFoundException.
            Dictionary<System.Guid, PVMapObject> mapObjects = MapObjectDalService.LoadMapObjects(areas.Select(item => item.MapObjectId).ToList(), System.Guid.Empty, Connect, Br).ToDictionary(item => item.Id);
            foreach (ExcludedArea area in areas)
            {
                // Pairs each area with its own map object, so dst receives exactly one entry per
                // loaded area, in load order.
                dst.Add(new ExcludedAreaMapObject() { Area = area, MapObject = mapObjects[area.MapObjectId] });
            }
        }

        /// <summary>
        /// Returns a map from area id to its causes. Areas without parameter rows are left out, and
        /// the Dispatch overloads give those areas an empty list.
        /// </summary>
        public Dictionary<System.Guid, List<ExcludedAreaCause>> LoadCauses(IEnumerable<System.Guid> excludedAreaIds)
        {
            // ORDER BY ExcludedAreaId keeps the rows of one area together, which the grouping loop
            // below depends on.
            string query = @"
SELECT ExcludedAreaId, CauseBusinessKindId, Distance
FROM PV.ExcludedAreaParameter
WHERE DomainId = @DomainId AND ExcludedAreaId IN (SELECT Id FROM @Ids)
ORDER BY ExcludedAreaId
";
            Dictionary<System.Guid, List<ExcludedAreaCause>> dispatch = new Dictionary<System.Guid, List<ExcludedAreaCause>>();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            using (DataAccessCommand cmd = session.CreateSqlCommand(query))
            {
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateTableParameter("@Ids", excludedAreaIds));
                // Although named currentPlotId, this holds the area id of the group being filled.
                System.Guid currentPlotId = System.Guid.Empty;
                List<ExcludedAreaCause> causes = null;
                using (DataAccessReaderResult reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        System.Guid areaId = reader.GetValue<System.Guid>("ExcludedAreaId");
                        // A new list is started whenever the area id changes. For rows A, A, B
                        // this creates A with two causes and B with one. If the rows of one area
                        // were not next to each other, the second Add for that id would throw
                        // ArgumentException.
                        if (causes == null || areaId != currentPlotId)
                        {
                            causes = new List<ExcludedAreaCause>();
                            currentPlotId = areaId;
                            dispatch.Add(currentPlotId, causes);
                        }
                        ExcludedAreaCause cause = new ExcludedAreaCause();
                        // Distance can be NULL in the table and is read as a nullable double.
                        // CauseBusinessKindId is stored as the cause's ObjectKindId.
                        cause.Distance = reader.GetNullableValue<double>("Distance");
                        cause.ObjectKindId = reader.GetValue<System.Guid>("CauseBusinessKindId");
                        causes.Add(cause);
                    }
                }
                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return dispatch;
        }

        /// <summary>
        /// Works like LoadCauses but for bad abilities. Each list is filled in descending
        /// SpreadingAbilityId order, as set by the ORDER BY.
        /// </summary>
        private Dictionary<System.Guid, List<SpreadingAbilities>> LoadBadAbilities(IEnumerable<System.Guid> excludedAreaIds)
        {
            string query = @"
SELECT ExcludedAreaId, SpreadingAbilityId
FROM PV.ExcludedAreaBadAbility
WHERE DomainId = @DomainId AND ExcludedAreaId IN (SELECT Id FROM @Ids)
ORDER BY ExcludedAreaId, SpreadingAbilityId DESC
";
            Dictionary<System.Guid, List<SpreadingAbilities>> dispatch = new Dictionary<System.Guid, List<SpreadingAbilities>>();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            using (DataAccessCommand cmd = session.CreateSqlCommand(query))
            {
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateTableParameter("@Ids", excludedAreaIds));
                System.Guid currentPlotId = System.Guid.Empty;
                List<SpreadingAbilities> badAbilities = null;
                using (DataAccessReaderResult reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        System.Guid areaId = reader.GetValue<System.Guid>("ExcludedAreaId");
                        // The stored integer is cast straight to the SpreadingAbilities enum. A
                        // value with no matching member is still accepted as that enum type.
                        SpreadingAbilities ability = (SpreadingAbilities)reader.GetValue<int>("SpreadingAbilityId");
                        // Same grouping rule as LoadCauses: a new list starts each time the area
                        // id changes, which relies on the ORDER BY.
                        if (badAbilities == null || areaId != currentPlotId)
                        {
                            badAbilities = new List<SpreadingAbilities>();
                            currentPlotId = areaId;
                            dispatch.Add(currentPlotId, badAbilities);
                        }
                        badAbilities.Add(ability);
                    }
                }

                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return dispatch;
        }

        /// <summary>
        /// Assigns to each area the list found under its Id, or a new empty list. The list from the
        /// dictionary is assigned as is, not copied.
        /// </summary>
        private static void Dispatch(IEnumerable<ExcludedArea> excludedArea, IReadOnlyDictionary<System.Guid, List<SpreadingAbilities>> badAbilities)
        {
            foreach (ExcludedArea area in excludedArea)
            {
                List<SpreadingAbilities> badforNewZone;
                if (badAbilities.TryGetValue(area.Id, out badforNewZone))
                {
                    area.BadAbilities = badforNewZone;
                }
                else
                {
                    area.BadAbilities = new List<SpreadingAbilities>();
                }
            }
        }

        /// <summary>
        /// Same assignment as above, for the ExcludedAreaSync items built by GetAddedOrUpdatedSync.
        /// </summary>
        private static void Dispatch(IEnumerable<ExcludedAreaSync> excludedArea, IReadOnlyDictionary<System.Guid, List<SpreadingAbilities>> badAbilities)
        {
            foreach (ExcludedAreaSync area in excludedArea)
            {
                List<SpreadingAbilities> badforNewZone;
                if (badAbilities.TryGetValue(area.Id, out badforNewZone))
                {
                    area.BadAbilities = badforNewZone;
                }
                else
                {
                    area.BadAbilities = new List<SpreadingAbilities>();
                }
            }
        }

        /// <summary>
        /// Gives each area its causes list, or a new empty list when the area has no parameter
        /// rows.
        /// </summary>
        private static void Dispatch(IEnumerable<ExcludedArea> excludedArea, IReadOnlyDictionary<System.Guid, List<ExcludedAreaCause>> causes)
        {
            foreach (ExcludedArea area in excludedArea)
            {
                List<ExcludedAreaCause> plotCause;
                if (causes.TryGetValue(area.Id, out plotCause))
                {
                    area.Causes = plotCause;
                }
                else
                {
                    area.Causes = new List<ExcludedAreaCause>();
                }
            }
        }

        /// <summary>
        /// Causes counterpart for ExcludedAreaSync items.
        /// </summary>
        private static void Dispatch(IEnumerable<ExcludedAreaSync> excludedArea, IReadOnlyDictionary<System.Guid, List<ExcludedAreaCause>> causes)
        {
            foreach (ExcludedAreaSync area in excludedArea)
            {
                List<ExcludedAreaCause> plotCause;
                if (causes.TryGetValue(area.Id, out plotCause))
                {
                    area.Causes = plotCause;
                }
                else
                {
                    area.Causes = new List<ExcludedAreaCause>();
                }
            }
        }

        /// <summary>
        /// Ajoute une liste de zones d'exclusions dans la base de donnée.
        /// </summary>
        /// <param name="areas">Liste des zones d'exclusions à intégrer.</param>
        public void Add(IEnumerable<ExcludedArea> areas)
        {
            // Inserts one area per row, reusing a single command. AddContextQuery adds the sync
            // context part to that command once, before the loop.
            string query = @"
INSERT INTO PV.ExcludedArea (Id, DomainId, MapObjectId, PlotId, SPEKindId)
VALUES (@Id, @DomainId, @MapObjectId, @PlotId, @SPEKindId)";

            // The domain id is read once and used for every inserted row.
            int domainId = SqlQueryService.GetCurrentDomainId(true);
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            using (DataAccessCommand cmd = session.CreateSqlCommand(query))
            {
                SyncSqlQueryService.AddContextQuery(cmd);

                foreach (ExcludedArea area in areas)
                {
                    // Parameters are cleared and set again for each area, and the sync context
                    // parameter is added again after the clear, because ClearParams removes it
                    // too.
                    cmd.ClearParams();
                    cmd.SetParam("@Id", area.Id);
                    cmd.SetParam("@DomainId", domainId);
                    cmd.SetParam("@MapObjectId", area.MapObjectId);
                    cmd.SetParam("@PlotId", area.PlotId);
                    cmd.SetParam("@SPEKindId", area.SPEKindId);

                    SyncSqlQueryService.AddContextParameter(SyncConcept, cmd);
                    cmd.ExecuteNonQuery();
                }
                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }
            // areas is enumerated again here and once more for bad abilities, so it must give back
            // the same items each time. A null Causes or BadAbilities on any area throws
            // ArgumentNullException in these SelectMany queries. Child rows are written in their
            // own sessions only after the area session has been disposed.
            AddExclusionCauses(from item in areas
                               from item2 in item.Causes
                               select Tuple.Create(item.Id, item2));
            AddBadAbilities(from item in areas
                            from item2 in item.BadAbilities
                            select Tuple.Create(item.Id, item2));
        }

        /// <summary>
        /// Ajoute une liste de zones d'exclusions avec leur objet graphique associé dans la base de donnée.
        /// </summary>
        /// <param name="areas">Liste des zones d'exclusions à intégrer.</param>
        public void Add(IList<ExcludedAreaMapObject> areas)
        {
            // A null or empty list returns before any database work.
            if (areas == null || areas.Count == 0)
            {
                return;
            }
            // Map Objects:
            MapObjectDalService mapObjectService = new MapObjectDalService();
            // All map objects are added under the SheetId of the first item, so the batch is
            // treated as belonging to one sheet. They are inserted before the areas that refer to
            // them through MapObjectId.
            mapObjectService.AddMapObjects(areas[0].MapObject.SheetId, areas.Select(item => item.MapObject).ToList(), Connect, Br);
            // Zones:
            Add(areas.Select(item => item.Area));
        }

        /// <summary>
        /// Ajoute au bdd la liste des causes d'exclusions correspondant à une zone d'exclusions.
        /// </summary>
        /// <param name="causes">Liste des zonse avec dans l'element item1 l'id de la zone et dans l'éléméent item2 la cause</param>
        private void AddExclusionCauses(IEnumerable<Tuple<System.Guid, ExcludedAreaCause>> causes)
        {
            // Each cause gets a new Guid as its own row Id, so adding the same cause twice creates
            // two rows.
            string query = @"
INSERT INTO PV.ExcludedAreaParameter (Id, DomainId, Distance, CauseBusinessKindId, ExcludedAreaId)
VALUES (@Id, @DomainId, @Distance, @CauseBusinessKindId, @ExcludedAreaId)";
            // Every cause row is written with the current domain id, which LoadCauses and Delete
            // use as a filter.
            int domainId = SqlQueryService.GetCurrentDomainId(true);
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            using (DataAccessCommand cmd = session.CreateSqlCommand(query))
            {
                foreach (Tuple<System.Guid, ExcludedAreaCause> item in causes)
                {
                    cmd.ClearParams();
                    cmd.SetParam("@Id", System.Guid.NewGuid());
                    cmd.SetParam("@DomainId", domainId);
                    cmd.SetParam("@Distance", item.Item2.Distance);
                    cmd.SetParam("@CauseBusinessKindId", item.Item2.ObjectKindId);
                    cmd.SetParam("@ExcludedAreaId", item.Item1);
                    cmd.ExecuteNonQuery();
                }
                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Ajoute au bdd la liste des mauvaises aptitudes à l'épandage correspondant à une zone d'exclusions.
        /// </summary>
        /// <param name="badAbilities">Liste des zonse avec dans l'element item1 l'id de la zone et dans l'éléméent item2 l'aptitude</param>
        private void AddBadAbilities(IEnumerable<Tuple<System.Guid, SpreadingAbilities>> badAbilities)
        {
            string query = @"
INSERT INTO PV.ExcludedAreaBadAbility (DomainId, ExcludedAreaId, SpreadingAbilityId)
VALUES (@DomainId, @ExcludedAreaId, @SpreadingAbilityId)";
            int domainId = SqlQueryService.GetCurrentDomainId(true);
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            using (DataAccessCommand cmd = session.CreateSqlCommand(query))
            {
                foreach (Tuple<System.Guid, SpreadingAbilities> item in badAbilities)
                {
                    cmd.ClearParams();
                    cmd.SetParam("@DomainId", domainId);
                    cmd.SetParam("@ExcludedAreaId", item.Item1);
                    // The enum is stored as its integer value, which LoadBadAbilities casts back
                    // when reading.
                    cmd.SetParam("@SpreadingAbilityId", (int)item.Item2);
                    cmd.ExecuteNonQuery();
                }
                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Supprime une liste de zones d'exclusions de la base via une liste d'identifiants.
        /// </summary>
        /// <param name="ids">Liste des identifiants des zones d'exclusions à supprimer.</param>
        public void Delete(IList<System.Guid> ids)
        {
            // A null or empty id list returns at once, so Delete(filter) with no matches does no
            // database work.
            if (ids == null || ids.Count == 0)
            {
                return;
            }
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                // The map object ids must be read before the area rows are deleted, because the
                // lookup goes through PV.ExcludedArea.
                List<System.Guid> mapObjectIds = GetMapObjectIds(ids);
                // When a sync context is active its concept is used. Otherwise this service's
                // Excluded concept is used, for both the area delete and the map object delete.
                var concept = SyncSqlQueryService.CurrentSyncContext != null ? SyncSqlQueryService.CurrentSyncContext.SyncConcept : SyncConcept;
                // The map object table is locked in the outer session before any row is deleted.
                MapObjectDalService.LockMapObjectTable(session);
                string query = @"
DELETE EA
FROM PV.ExcludedArea EA WITH (FORCESEEK)
    INNER JOIN @Ids I ON (EA.DomainId = @DomainId AND EA.Id = I.Id);
";
                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    using (DataAccessCommand cmdDeleteSub = session.CreateSqlCommand(@"
DELETE EABA
FROM PV.ExcludedAreaBadAbility EABA WITH (FORCESEEK)
    INNER JOIN @ExcludedAreaIds I ON (EABA.DomainId = @DomainId AND EABA.ExcludedAreaId = I.Id);
DELETE EAP
FROM PV.ExcludedAreaParameter EAP WITH (FORCESEEK)
    INNER JOIN @ExcludedAreaIds I ON (EAP.DomainId = @DomainId AND EAP.ExcludedAreaId = I.Id);
"))
                    {
                        cmdDeleteSub.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmdDeleteSub.Parameters.Add(SqlQueryService.CreateTableParameter("@ExcludedAreaIds", ids));
                        // Bad-ability and parameter rows are deleted first, in one batch, before
                        // the area rows they belong to.
                        cmdDeleteSub.ExecuteNonQuery();

                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmd.Parameters.Add(SqlQueryService.CreateTableParameter("@Ids", ids));
                        // The sync context is attached only to the area delete, not to the child
                        // row delete.
                        SyncSqlQueryService.UseContextInQuery(concept, cmd);

                        cmd.ExecuteNonQuery();
                    }
                }

                MapObjectDalService mapObjectService = new MapObjectDalService(concept);
                // Map objects are removed last, using the ids collected before the areas were
                // deleted. The outer session is completed only if every step left Br successful.
                mapObjectService.DeleteMapObjects(mapObjectIds, Connect, Br);
                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Supprime une liste de zones d'exclusions de la base via un filtre.
        /// </summary>
        /// <param name="filter">Filtre</param>
        public void Delete(ExcludedAreaFilter filter)
        {
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                // GetIds and Delete each open their own session inside this outer one, and the
                // outer session completes only if Br is still successful after both.
                List<System.Guid> ids = GetIds(filter);
                Delete(ids);
                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        #region Sync

        /// <summary>
        /// Always clears any earlier filter first, so a null syncFilter leaves the builder without
        /// conditions. Farm groups and explicit ids are applied only when the sync filter says it
        /// has them.
        /// </summary>
        public static void SetFilter(ExcludedAreaQueryBuilder qb, SyncFilter syncFilter)
        {
            ExcludedAreaFilterHelper.ClearFilter(qb);
            if (syncFilter == null)
            {
                return;
            }
            if (syncFilter.HaveFarmGroups)
            {
                qb.FarmGroupIds = syncFilter.FarmGroupIds;
            }
            if (syncFilter.HaveIdsToLoad)
            {
                qb.Ids = syncFilter.IdsToLoad;
            }
        }

        public List<PlotExcludedAreasSync> GetAddedOrUpdatedSync(SyncFilter filter)
        {
            // Charge la liste des enregistrement ajoutés ou mis à jour
            List<PlotExcludedAreasSync> parcelles = new List<PlotExcludedAreasSync>();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                // The threshold limits how many plots one call returns, and it is also passed to
                // SaveLastEntityId so paging can continue on the next call.
                int threshold = ThresholdService.GetThresholdValue(ThresholdConcept.SpreadingPlotsAmount, session.Connection as Lanlavik.Progiciel.Data.Connect, Br);
                List<System.Guid> plotIds = GetAddedOrUpdatedPlotIdsSync(filter, threshold);
                ExcludedAreaQueryBuilder qb = new ExcludedAreaQueryBuilder();
                qb.Fields.Set("PV.ExcludedArea.Id", "PV.ExcludedArea.PlotId", "PV.ExcludedArea.MapObjectId", "PV.ExcludedArea.SPEKindId");
                // Sorting by PlotId, then Id, keeps the areas of one plot together for the
                // grouping loop.
                qb.SortingFields.Set("PV.ExcludedArea.PlotId", "PV.ExcludedArea.Id");
                // The area query is limited to the plots found for this page, not to the sync
                // filter itself.
                qb.PlotIds = plotIds;
                qb.Build();
                PlotExcludedAreasSync currentPlot = null;

                using (DataAccessCommand cmd = session.CreateSqlCommand(qb.Query))
                {
                    qb.CopyParams(cmd.Parameters);
                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            System.Guid parcelid = reader.GetValue<System.Guid>("PlotId");
                            // A new plot entry starts each time PlotId changes. For rows (P1, A1),
                            // (P1, A2), (P2, A3) this gives two plots, with two areas and one
                            // area.
                            if (currentPlot == null || currentPlot.PlotId != parcelid)
                            {
                                currentPlot = new PlotExcludedAreasSync();
                                currentPlot.PlotId = parcelid;
                                currentPlot.Areas = new List<ExcludedAreaSync>();
                                parcelles.Add(currentPlot);
                            }
                            ExcludedAreaSync area = new ExcludedAreaSync();
                            area.Id = reader.GetValue<System.Guid>("Id");
                            area.MapObjectId = reader.GetValue<System.Guid>("MapObjectId");
                            area.SPEKindId = reader.GetValue<System.Guid>("SPEKindId");
                            currentPlot.Areas.Add(area);
                        }
                        // Records the last plot of this page, using the threshold, so the next
                        // call can start after it.
                        SyncSqlQueryService.SaveLastEntityId(parcelles, item => item.PlotId, threshold);
                    }
                }
                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }

            // Causes and bad abilities are loaded after the main session is disposed, in separate
            // queries over every area of every returned plot.
            IEnumerable<System.Guid> areaIds = parcelles.SelectMany(item => item.Areas).Select(item => item.Id);
            Dispatch(parcelles.SelectMany(item => item.Areas), LoadCauses(areaIds));
            Dispatch(parcelles.SelectMany(item => item.Areas), LoadBadAbilities(areaIds));

            return parcelles;
        }

        private List<System.Guid> GetAddedOrUpdatedPlotIdsSync(SyncFilter filter, int threshold)
        {
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                ExcludedAreaQueryBuilder qb = new ExcludedAreaQueryBuilder();
                // Returns distinct plot ids in ascending order, at most threshold of them, that
                // come after the last entity id already synced.
                qb.Distinct = true;
                qb.Fields.Set("PV.ExcludedArea.PlotId");
                qb.SortingFields.Set("PV.ExcludedArea.PlotId");
                qb.MaxRecord = threshold;
                SetFilter(qb, filter);
                // CurrentLastEntityId is parsed into a Guid. The builder uses it as the lower
                // bound on PlotId.
                qb.MinPlotId = new System.Guid(SyncSqlQueryService.CurrentLastEntityId);
                qb.Build();
                // The query is rebuilt from the builder's parts so the change-table join can be
                // placed between FROM and WHERE; qb.Query is not used here.
                string changeTableJoin = SyncSqlQueryService.GetJoinChangeTableQueryPart("PV.ExcludedArea", null, "Id");
                string selectQuery = string.Format(System.Globalization.CultureInfo.InvariantCulture, @"
{0}{1}{2}
{3}{4}
", qb.Select, qb.From, changeTableJoin, qb.Where, qb.OrderBy);

                selectQuery = SyncSqlQueryService.CommentQuery(selectQuery);

                List<System.Guid> plotIds = new List<System.Guid>();
                using (DataAccessCommand cmd = session.CreateSqlCommand(selectQuery))
                {
                    qb.CopyParams(cmd.Parameters);
                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            plotIds.Add(reader.GetValue<System.Guid>("PlotId"));
                        }
                    }
                }
                if (Br.IsSuccess)
                {
                    session.Complete();
                }
                return plotIds;
            }
        }

        public List<System.Guid> GetDeletedSync(SyncFilter filter)
        {
            ExcludedAreaQueryBuilder qb = new ExcludedAreaQueryBuilder();
            // This builder uses the "@" keyword prefix, unlike the other builders, which set it to
            // an empty string.
            qb.KeywordsPrefix = "@";
            qb.Fields.Set("PV.ExcludedArea.Id");
            SetFilter(qb, filter);
            qb.Build();

            List<System.Guid> areaIds = new List<System.Guid>();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            using (DataAccessCommand cmd = session.CreateSqlCommand(qb.Query))
            {
                int threshold = ThresholdService.GetThresholdValue(ThresholdConcept.SpreadingPlotsAmount, session.Connection as Lanlavik.Progiciel.Data.Connect, Br);
                qb.CopyParams(cmd.Parameters);
                // CompleteQuery adds the rest of the deleted-row query to the command, for
                // PV.ExcludedArea keyed on Id and bounded by the threshold.
                SqlQueryService.CompleteQuery(cmd, "PV.ExcludedArea", "Id", threshold);
                using (DataAccessReaderResult reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        areaIds.Add(reader.GetValue<System.Guid>("Id"));
                    }
                }

                // Saves the paging position from the deleted ids just read, so the next call
                // continues from there.
                SyncSqlQueryService.SaveLastEntityId(areaIds, threshold);

                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return areaIds;
        }

        #endregion
    }
}
