/*
 * Reads and writes a parcel's trafficability areas and their cause rows, always within the current
 * domain. Each method opens its own DataAccessSession on Connect and Br, and completes it only
 * while Br is still successful. Add inserts the areas first and then their causes in a second
 * session. Delete removes causes before areas. For sync, GetAddedOrUpdatedSync picks a batch of
 * changed plot ids after the last saved plot and loads every area of those plots grouped by plot.
 * It saves the batch's last plot id for the next call and then attaches causes read in a separate
 * query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;

namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>
    /// Accès aux données des zones de praticabilité des parcelles (PV.Trafficability, une zone par statut de
    /// praticabilité) et de leurs causes (PV.TrafficabilityParameter). Toutes les lectures et écritures sont limitées au
    /// domaine courant.
    /// </summary>
    public class TrafficabilityDalService
    {
        /// <summary>
        /// Connection handed to every session this class opens. It and Br must be set before any
        /// method is called.
        /// </summary>
        public ConnectBase Connect { get; set; }

        /// <summary>
        /// Shared by every session and checked before each Complete. A failure recorded during an
        /// earlier call therefore also keeps later calls on this instance from committing.
        /// </summary>
        public BusinessResult Br { get; set; }

        /// <summary>
        /// Retourne les identifiants des zones de praticabilité des parcelles du filtre (toutes celles du domaine sans
        /// parcelles).
        /// </summary>
        /// <param name="filter">Filtre</param>
        public List<Guid> GetIds(TrafficabilityFilter filter)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");
            string query = @"
SELECT PV.Trafficability.Id
FROM PV.Trafficability
WHERE PV.Trafficability.DomainId = @DomainId";
            // A null PlotIds leaves the whole domain in scope. An empty, non-null list still adds
            // the IN clause, which then matches nothing, so the result is an empty list.
            if (filter.PlotIds != null)
            {
                query += " AND PV.Trafficability.PlotId IN (SELECT Id FROM @PlotIds)";
            }

            List<Guid> ids = new List<Guid>();
            // Read-only, but the session is still completed only when Br reports success, like
            // every other method here.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            using (DataAccessCommand cmd = session.CreateSqlCommand(query))
            {
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                if (filter.PlotIds != null)
                {
                    cmd.Parameters.Add(SqlQueryService.CreateTableParameter("@PlotIds", filter.PlotIds));
                }

                using (DataAccessReaderResult reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ids.Add(reader.GetValue<Guid>("Id"));
                    }
                }

                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return ids;
        }

        /// <summary>
        /// Ajoute des zones de praticabilité et leurs causes dans la base.
        /// </summary>
        /// <param name="areas">Les zones à ajouter</param>
        public void Add(IEnumerable<Trafficability> areas)
        {
            // Materialised once because the areas are walked twice: by the insert loop and by the
            // cause query passed to AddCauses afterwards. A null argument fails here, since
            // Enumerable.ToList rejects a null source.
            List<Trafficability> areaList = areas.ToList();
            string query = @"
INSERT INTO PV.Trafficability (Id, DomainId, MapObjectId, PlotId, TrafficabilityByStatus)
VALUES (@Id, @DomainId, @MapObjectId, @PlotId, @TrafficabilityByStatus)";

            // Read once and written on every area row, so all areas of one call land in the same
            // domain.
            int domainId = SqlQueryService.GetCurrentDomainId(true);
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            using (DataAccessCommand cmd = session.CreateSqlCommand(query))
            {
                // One command serves every row. UseSyncContext may extend its text once here, and
                // the per-row loop then re-adds all parameters, including the sync context one.
                UseSyncContext(cmd, out SyncConcept? concept);

                foreach (Trafficability area in areaList)
                {
                    // Needed because the command is reused. Without clearing, the previous row's
                    // parameters would still be attached when the next row's are set.
                    cmd.ClearParams();
                    cmd.SetParam("@Id", area.Id);
                    cmd.SetParam("@DomainId", domainId);
                    cmd.SetParam("@MapObjectId", area.MapObjectId);
                    cmd.SetParam("@PlotId", area.PlotId);
                    cmd.SetParam("@TrafficabilityByStatus", area.TrafficabilityByStatus);
                    if (concept.HasValue)
                    {
                        SyncSqlQueryService.AddContextParameter(concept.Value, cmd);
                    }

                    cmd.ExecuteNonQuery();
                }

                // The areas commit before AddCauses runs in its own session. A cause failure
                // therefore leaves the areas already written.
                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }

            // Causes are written once their areas are in.
            AddCauses(from area in areaList
                      from cause in area.Causes ?? new List<ExcludedAreaCause>()
                      select Tuple.Create(area.Id, cause));
        }

        /// <summary>
        /// Ajoute les causes des zones de praticabilité (Item1 : l'identifiant de la zone, Item2 : la cause).
        /// </summary>
        private void AddCauses(IEnumerable<Tuple<Guid, ExcludedAreaCause>> causes)
        {
            // Each cause row gets a fresh Guid, so calling this twice with the same pairs inserts
            // duplicate rows rather than updating. Unlike Add and Delete, no sync context is
            // attached to these writes.
            string query = @"
INSERT INTO PV.TrafficabilityParameter (Id, DomainId, Distance, CauseBusinessKindId, TrafficabilityId)
VALUES (@Id, @DomainId, @Distance, @CauseBusinessKindId, @TrafficabilityId)";
            int domainId = SqlQueryService.GetCurrentDomainId(true);
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            using (DataAccessCommand cmd = session.CreateSqlCommand(query))
            {
                // The LINQ query built in Add runs lazily during this loop. An area whose Causes
                // is null yields nothing, so an area with two causes and one with none give
                // exactly two inserts.
                foreach (Tuple<Guid, ExcludedAreaCause> item in causes)
                {
                    cmd.ClearParams();
                    cmd.SetParam("@Id", Guid.NewGuid());
                    cmd.SetParam("@DomainId", domainId);
                    cmd.SetParam("@Distance", item.Item2.Distance);
                    cmd.SetParam("@CauseBusinessKindId", item.Item2.ObjectKindId);
                    cmd.SetParam("@TrafficabilityId", item.Item1);
                    cmd.ExecuteNonQuery();
                }

                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Supprime des zones de praticabilité et leurs causes par leurs identifiants.
        /// </summary>
        /// <param name="ids">Les identifiants des zones à supprimer</param>
        public void Delete(IList<Guid> ids)
        {
            // Null or empty input returns before any session is opened, so nothing is read,
            // written or completed.
            if (ids == null || ids.Count == 0)
            {
                return;
            }

            // Both deletes run in this one session, which is completed once at the end after the
            // second statement.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                // The join keeps only rows of the current domain, so ids belonging to another
                // domain are left untouched in both statements.
                using (DataAccessCommand cmdDeleteSub = session.CreateSqlCommand(@"
DELETE TP
FROM PV.TrafficabilityParameter TP
    INNER JOIN @TrafficabilityIds I ON (TP.DomainId = @DomainId AND TP.TrafficabilityId = I.Id);"))
                {
                    cmdDeleteSub.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmdDeleteSub.Parameters.Add(SqlQueryService.CreateTableParameter("@TrafficabilityIds", ids));
                    // Causes go before the areas they refer to.
                    cmdDeleteSub.ExecuteNonQuery();
                }

                // The area delete is the only statement here that carries the sync context,
                // matching Add, where only area inserts carry it.
                using (DataAccessCommand cmd = session.CreateSqlCommand(@"
DELETE T
FROM PV.Trafficability T
    INNER JOIN @Ids I ON (T.DomainId = @DomainId AND T.Id = I.Id);"))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateTableParameter("@Ids", ids));
                    // Must come before the context parameter is added, because it prepares the
                    // command text that parameter belongs to.
                    UseSyncContext(cmd, out SyncConcept? concept);
                    if (concept.HasValue)
                    {
                        SyncSqlQueryService.AddContextParameter(concept.Value, cmd);
                    }

                    cmd.ExecuteNonQuery();
                }

                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Supprime les zones de praticabilité du filtre.
        /// </summary>
        /// <param name="filter">Filtre</param>
        public void Delete(TrafficabilityFilter filter)
        {
            // The outer session wraps GetIds and Delete(ids), which each open their own session.
            // If the filter matches nothing, Delete returns at once and only this outer session is
            // completed.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                Delete(GetIds(filter));
                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        #region Sync

        /// <summary>
        /// Charge, par parcelle, les zones de praticabilité ajoutées ou mises à jour depuis la dernière synchro : au plus
        /// le seuil des parcelles d'épandage par paquet, une parcelle n'étant jamais coupée entre deux paquets.
        /// </summary>
        /// <param name="filter">Filtre de synchro</param>
        public List<PlotTrafficabilitiesSync> GetAddedOrUpdatedSync(SyncFilter filter)
        {
            List<PlotTrafficabilitiesSync> plots = new List<PlotTrafficabilitiesSync>();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                // Maximum number of plots, not areas, sent in one batch.
                int threshold = ThresholdService.GetThresholdValue(ThresholdConcept.SpreadingPlotsAmount, session.Connection as Lanlavik.Progiciel.Data.Connect, Br);
                // Selecting plot ids first makes the limit count plots. With a threshold of 100
                // and three areas per plot, one batch can hold 300 areas, and a plot's areas
                // always travel together.
                List<Guid> plotIds = GetAddedOrUpdatedPlotIdsSync(filter, threshold);
                string query = @"
SELECT PV.Trafficability.Id, PV.Trafficability.PlotId, PV.Trafficability.MapObjectId, PV.Trafficability.TrafficabilityByStatus
FROM PV.Trafficability
WHERE PV.Trafficability.DomainId = @DomainId AND PV.Trafficability.PlotId IN (SELECT Id FROM @PlotIds)
ORDER BY PV.Trafficability.PlotId, PV.Trafficability.Id";

                // Tracks the group being filled. The ORDER BY on PlotId guarantees each plot's
                // rows arrive consecutively, so each plot gets exactly one group.
                PlotTrafficabilitiesSync currentPlot = null;
                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    // Reloads every area of the chosen plots, not just the changed ones, so the
                    // receiver gets each plot's full set.
                    cmd.Parameters.Add(SqlQueryService.CreateTableParameter("@PlotIds", plotIds));
                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Guid plotId = reader.GetValue<Guid>("PlotId");
                            // Rows come sorted by plot: a new group starts when the plot changes.
                            if (currentPlot == null || currentPlot.PlotId != plotId)
                            {
                                currentPlot = new PlotTrafficabilitiesSync { PlotId = plotId, Areas = new List<TrafficabilitySync>() };
                                plots.Add(currentPlot);
                            }

                            currentPlot.Areas.Add(new TrafficabilitySync
                            {
                                Id = reader.GetValue<Guid>("Id"),
                                MapObjectId = reader.GetValue<Guid>("MapObjectId"),
                                TrafficabilityByStatus = reader.GetValue<int>("TrafficabilityByStatus")
                            });
                        }
                    }

                    // The last plot of this batch is saved so that the next batch resumes after it.
                    SyncSqlQueryService.SaveLastEntityId(plots, item => item.PlotId, threshold);
                }

                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }

            // Causes are read in a separate session after the batch's session has closed. The id
            // list spans all areas of all plots in the batch, and an empty batch skips the query
            // inside LoadCauses.
            Dictionary<Guid, List<ExcludedAreaCause>> causes = LoadCauses(plots.SelectMany(item => item.Areas).Select(item => item.Id).ToList());
            foreach (TrafficabilitySync area in plots.SelectMany(item => item.Areas))
            {
                // Areas without cause rows get an empty list, so Causes is never null on returned
                // items.
                area.Causes = causes.TryGetValue(area.Id, out List<ExcludedAreaCause> areaCauses) ? areaCauses : new List<ExcludedAreaCause>();
            }

            return plots;
        }

        /// <summary>
        /// Les parcelles (au plus le seuil, triées) dont des zones ont été ajoutées ou mises à jour depuis la dernière
        /// synchro, après la dernière parcelle du paquet précédent.
        /// </summary>
        private List<Guid> GetAddedOrUpdatedPlotIdsSync(SyncFilter filter, int threshold)
        {
            // Join text that limits rows to areas recorded as added or updated since the last
            // sync. A null filter is allowed below and simply adds no id restriction.
            string changeTableJoin = SyncSqlQueryService.GetJoinChangeTableQueryPart(Trafficability.EntityName, null, "Id");
            // The > comparison and the ORDER BY use the same uniqueidentifier ordering in SQL, so
            // resuming after the saved plot id continues the sequence without skipping or
            // repeating plots.
            string query = string.Format(System.Globalization.CultureInfo.InvariantCulture, @"
SELECT DISTINCT TOP (@MaxRecord) PV.Trafficability.PlotId
FROM PV.Trafficability{0}
WHERE PV.Trafficability.DomainId = @DomainId AND PV.Trafficability.PlotId > @MinPlotId{1}
ORDER BY PV.Trafficability.PlotId", changeTableJoin, filter != null && filter.HaveIdsToLoad ? " AND PV.Trafficability.Id IN (SELECT Id FROM @IdsToLoad)" : string.Empty);
            query = SyncSqlQueryService.CommentQuery(query);

            List<Guid> plotIds = new List<Guid>();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            using (DataAccessCommand cmd = session.CreateSqlCommand(query))
            {
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                // Caps the distinct plots returned. With TOP and DISTINCT together, the cap
                // applies to plots even when one plot has many changed areas.
                cmd.SetParam("@MaxRecord", threshold);
                // The batch starts strictly after the plot saved by the previous batch's
                // SaveLastEntityId call.
                cmd.SetParam("@MinPlotId", new Guid(SyncSqlQueryService.CurrentLastEntityId));
                // When the filter names specific area ids, only plots owning one of those changed
                // areas are picked.
                if (filter != null && filter.HaveIdsToLoad)
                {
                    cmd.Parameters.Add(SqlQueryService.CreateTableParameter("@IdsToLoad", filter.IdsToLoad));
                }

                using (DataAccessReaderResult reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        plotIds.Add(reader.GetValue<Guid>("PlotId"));
                    }
                }

                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return plotIds;
        }

        /// <summary>
        /// Charge les identifiants des zones de praticabilité supprimées depuis la dernière synchro.
        /// </summary>
        /// <param name="filter">Filtre de synchro</param>
        public List<Guid> GetDeletedSync(SyncFilter filter)
        {
            string query = @"
@SELECT PV.Trafficability.Id
@FROM PV.Trafficability
@WHERE PV.Trafficability.DomainId = @DomainId";

            List<Guid> areaIds = new List<Guid>();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            using (DataAccessCommand cmd = session.CreateSqlCommand(query))
            {
                // Uses the same threshold concept as the plot batches, but here it counts area ids
                // per batch.
                int threshold = ThresholdService.GetThresholdValue(ThresholdConcept.SpreadingPlotsAmount, session.Connection as Lanlavik.Progiciel.Data.Connect, Br);
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                // The command is handed to SqlQueryService.CompleteQuery with the entity name, key
                // column and threshold before it runs.
                SqlQueryService.CompleteQuery(cmd, Trafficability.EntityName, "Id", threshold);
                using (DataAccessReaderResult reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        areaIds.Add(reader.GetValue<Guid>("Id"));
                    }
                }

                // The last id is saved so that the next batch of deletions resumes after it.
                SyncSqlQueryService.SaveLastEntityId(areaIds, threshold);

                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return areaIds;
        }

        #endregion

        /// <summary>
        /// Les causes des zones données, par zone (une zone sans cause est absente du dictionnaire).
        /// </summary>
        private Dictionary<Guid, List<ExcludedAreaCause>> LoadCauses(IList<Guid> trafficabilityIds)
        {
            // Keyed by area id. Callers treat a missing key as "no causes", as
            // GetAddedOrUpdatedSync does with TryGetValue.
            Dictionary<Guid, List<ExcludedAreaCause>> dispatch = new Dictionary<Guid, List<ExcludedAreaCause>>();
            // An empty list returns without opening a session. The list itself must not be null,
            // because Count is read directly.
            if (trafficabilityIds.Count == 0)
            {
                return dispatch;
            }

            string query = @"
SELECT TrafficabilityId, CauseBusinessKindId, Distance
FROM PV.TrafficabilityParameter
WHERE DomainId = @DomainId AND TrafficabilityId IN (SELECT Id FROM @Ids)";

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            using (DataAccessCommand cmd = session.CreateSqlCommand(query))
            {
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateTableParameter("@Ids", trafficabilityIds));
                using (DataAccessReaderResult reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Guid areaId = reader.GetValue<Guid>("TrafficabilityId");
                        // The first row for an area creates its list, and later rows for the same
                        // area append to it. Row order among causes is whatever the query returns,
                        // since there is no ORDER BY.
                        if (!dispatch.TryGetValue(areaId, out List<ExcludedAreaCause> causes))
                        {
                            causes = new List<ExcludedAreaCause>();
                            dispatch.Add(areaId, causes);
                        }

                        causes.Add(new ExcludedAreaCause
                        {
                            ObjectKindId = reader.GetValue<Guid>("CauseBusinessKindId"),
                            Distance = reader.GetNullableValue<double>("Distance")
                        });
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
        /// Inside a synchronisation, the writes carry its context (its concept), so that they are not sent back to
        /// the site they come from.
        /// </summary>
        private static void UseSyncContext(DataAccessCommand cmd, out SyncConcept? concept)
        {
            // Null when no sync context is current, in which case the command is left unchanged.
            concept = SyncSqlQueryService.CurrentSyncContext?.SyncConcept;
            if (concept.HasValue)
            {
                // Only the query text is prepared here. Each caller must still add the context
                // parameter for every execution after clearing parameters, as Add and Delete do.
                SyncSqlQueryService.AddContextQuery(cmd);
            }
        }
    }
}
