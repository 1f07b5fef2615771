/*
 * Reads and writes the PV.ZDHDensity_Aspect link table, whose rows pair a ZDH density id with an
 * aspect Guid and a domain id, and keeps those rows in step with AspectDalService, which holds the
 * aspect records themselves. Loading builds its query through CompleteCommand and, for detailed
 * sync filters, swaps each id-only aspect for the full record. Adding writes the aspects before
 * their link rows, while updating touches only the aspects. DuplicateZDHDensityAspects copies
 * every link row of the Lanlavik domain into the current domain, each with freshly duplicated
 * aspect data.
 */
namespace Lanlavik.PV.Core.Map.Representation
{
    using System;
    using System.Collections.Generic;

    using Lanlavik.Data;
    using Lanlavik.Data.SqlClient;
    using Microsoft.Data.SqlClient;
    using Lanlavik.Progiciel.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Map.Representation;
    using Lanlavik.PV.Common.Map.ZDH;
    using Lanlavik.PV.Common.Sync;
    using System.Linq;

    /// <summary>
    /// DalService for ZDHDensityAspect items
    /// </summary>
    public static class ZDHDensityAspectDalService
    {
        /// <summary>
        /// Gets the synchronisation concept
        /// </summary>
        public static SyncConcept SyncConcept { get { return SyncConcept.Progiciel_ZDHDensityAspect; } }

        /// <summary>
        /// Runs the whole copy in one session built on the caller's connection, so every
        /// duplication and insert shares it; the session is completed only when no SqlException was
        /// recorded in the result.
        /// </summary>
        internal static BusinessResult DuplicateZDHDensityAspects(Connect connect)
        {
            var result = new BusinessResult();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<ZDH>>(connect, result))
            {
                try
                {
                    var aspectDalService = new AspectDalService();
                    // Each loaded entry holds an Aspect carrying only its Id, which is all the
                    // duplication calls below need.
                    var aspects = LoadAspects(session, SqlQueryService.GetLanlavikDomainId());

                    foreach (var aspect in aspects)
                    {
                        var newAspectId = Guid.NewGuid();
                        aspectDalService.DuplicateAspect(newAspectId, session.Connection as Connect);

                        var newSurfaceAspectId1 = Guid.NewGuid();
                        var newSurfaceAspectId2 = Guid.NewGuid();
                        // The old aspect id is the copy source and newAspectId the target; the two
                        // extra Guids are fresh ids that DuplicateSurfaceAspect receives for its
                        // own copies.
                        aspectDalService.DuplicateSurfaceAspect(aspect.Aspect.Id, newAspectId, newSurfaceAspectId1, newSurfaceAspectId2, session.Connection as Connect);

                        aspectDalService.DuplicatePointAspect(aspect.Aspect.Id, newAspectId, session.Connection as Connect);

                        aspectDalService.DuplicateLineAspect(aspect.Aspect.Id, newAspectId, session.Connection as Connect);

                        // The id is swapped only after all duplication calls, because they still
                        // need the old id as their source; Insert then links each density to the
                        // new aspect instead of the original one.
                        aspect.Aspect.Id = newAspectId;
                    }

                    // The copies go to the current domain, while the source rows were read from
                    // the Lanlavik domain.
                    Insert(session, aspects, SqlQueryService.GetCurrentDomainId());
                }
                catch (SqlException sqlException)
                {
                    // Only SqlException is turned into violations on the result; any other
                    // exception leaves the using block without Complete being called.
                    SqlExceptionHandler.Analyze(sqlException, result);
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        private static void Insert(DataAccessSession<SqlDataExceptionHandler<ZDH>> session, List<ZDHDensityAspect> aspects, int domainId)
        {
            // The domain id is an int written into the text with the invariant culture, so the
            // text is the same for every row; only @ZDHDensityId and @AspectId change per row.
            string query = string.Format(System.Globalization.CultureInfo.InvariantCulture, @"INSERT INTO PV.ZDHDensity_Aspect 
                                            (ZDHDensityId, AspectId, DomainId)
                                        VALUES 
                                            (@ZDHDensityId, @AspectId, {0})", domainId);

            foreach (ZDHDensityAspect aspect in aspects)
            {
                // A new command is created for each row, and an empty list inserts nothing.
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.ClearParams();

                    command.SetParam("@ZDHDensityId", aspect.ZDHDensityId);
                    command.SetParam("@AspectId", aspect.Aspect.Id);

                    // Tags the command with this class's sync concept before it runs, so each
                    // inserted row is recorded under Progiciel_ZDHDensityAspect.
                    SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                    command.ExecuteNonQuery();
                }
            }
        }

        private static List<ZDHDensityAspect> LoadAspects(DataAccessSession<SqlDataExceptionHandler<ZDH>> session, int domainId)
        {
            ZDHDensityAspectCollection aspects = new ZDHDensityAspectCollection();
            // Rows come back sorted by ZDHDensityId, so the links of one density sit next to each
            // other in the list.
            string query = @"SELECT
                                PV.ZDHDensity_Aspect.ZDHDensityId,
                                PV.ZDHDensity_Aspect.AspectId
                            FROM PV.ZDHDensity_Aspect
                            WHERE PV.ZDHDensity_Aspect.DomainId = @DomainId
                            ORDER BY PV.ZDHDensity_Aspect.ZDHDensityId";

            using (DataAccessCommand cmd = session.CreateSqlCommand(query))
            {
                cmd.SetParam("@DomainId", domainId);

                using (DataAccessReaderResult dataReader = cmd.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        ZDHDensityAspect aspect = new ZDHDensityAspect();
                        aspect.ZDHDensityId = dataReader.GetValue<int>("ZDHDensityId");
                        aspect.Aspect = new Aspect { Id = dataReader.GetGuidValue("AspectId") };

                        aspects.Add(aspect);
                    }
                }
            }

            return aspects;
        }

        /// <summary>
        /// Loads ZDH densities depending on the criterias on the specified filter.
        /// </summary>
        /// <param name="filter">Filter to use</param>
        /// <returns>
        /// ZDH densities found.
        /// </returns>
        public static BusinessResult<ZDHDensityAspectCollection> LoadZDHDensityAspects(FilterBase filter)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");
            // The sync-parameter check is given whether the filter asks for detailed sync data.
            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.Sync_Detailed);

            BusinessResult<ZDHDensityAspectCollection> result = new BusinessResult<ZDHDensityAspectCollection>();
            ZDHDensityAspectCollection resultZDHDensityAspects = null;
            ZDHDensityAspect resultZDHDensityAspect = null;
            // A Delete sync action means only the density id is read below, leaving each entry's
            // Aspect null.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<ZDHDensityAspect>>(null, result))
            {
                // The @-prefixed keywords are not plain SQL, so this text depends on
                // CompleteCommand running SqlQueryService.CompleteQuery on it before execution.
                string query = @"   @SELECT PV.ZDHDensity_Aspect.ZDHDensityId,
                                            PV.ZDHDensity_Aspect.AspectId
                                    @FROM PV.ZDHDensity_Aspect";
                // The domain restriction is added under the same condition that makes
                // CompleteCommand add the domain parameter; changing one without the other leaves
                // the query and its parameters out of step.
                if (filter.FilterInfoLevels != FilterInfoLevels.Sync_Detailed)
                {
                    query += " @WHERE PV.ZDHDensity_Aspect.DomainId = @DomainId";
                }

                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    CompleteCommand(cmd, filter);

                    using (DataAccessReaderResult dataReader = cmd.ExecuteReader())
                    {
                        resultZDHDensityAspects = new ZDHDensityAspectCollection();

                        while (dataReader.Read())
                        {
                            resultZDHDensityAspect = new ZDHDensityAspect();
                            resultZDHDensityAspect.ZDHDensityId = dataReader.GetValue<int>("ZDHDensityId");
                            // For deletions, an entry whose Aspect is null is also skipped by
                            // LoadAspects below, so no aspect lookup happens for it.
                            if (syncAction != SyncAction.Delete)
                            {
                                resultZDHDensityAspect.Aspect = new Aspect();
                                resultZDHDensityAspect.Aspect.Id = dataReader.GetGuidValue("AspectId");
                            }

                            resultZDHDensityAspects.Add(resultZDHDensityAspect);
                        }
                    }

                    // Full aspect records are fetched only for detailed sync filters that ask for
                    // them and only when at least one row was read.
                    if (filter.FilterInfoLevels == FilterInfoLevels.Sync_Detailed && filter.SyncFilter.LoadAspect && !resultZDHDensityAspects.IsNullOrEmpty())
                    {
                        // The entries in resultZDHDensityAspects are updated in place, so only the
                        // violations of the merged result matter here.
                        result.Merge(LoadAspects(resultZDHDensityAspects, session.Connection as Connect));
                    }

                    if (result.IsSuccess)
                    {
                        session.Complete();
                    }
                }
                // The collection is set as the value even when the result holds violations.
                result.Value = resultZDHDensityAspects;
            }

            return result;
        }

        /// <summary>
        /// Clears any existing parameters first, so the domain parameter is never added twice when
        /// a command is completed again.
        /// </summary>
        private static void CompleteCommand(DataAccessCommand command, FilterBase filter)
        {
            command.Parameters.Clear();

            if (filter.FilterInfoLevels != FilterInfoLevels.Sync_Detailed)
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            }

            // AspectId is passed as the column that change rows are matched on; the two
            // replacements below widen that to the table's two id columns.
            SqlQueryService.CompleteQuery(command, "PV.ZDHDensity_Aspect", "AspectId", filter);

            if (command.CommandText.Contains("CT.AspectId as CHANGE_ID"))
            {
                // The single CHANGE_ID column is split into one column per id, so a change row
                // reports both the aspect id and the density id.
                command.CommandText = command.CommandText.Replace("CT.AspectId as CHANGE_ID", "CT.AspectId as CHANGE_AspectID , CT.ZDHDensityId as CHANGE_ZDHDensityID ");
            }

            if (command.CommandText.Contains("CT.AspectId = PV.ZDHDensity_Aspect.AspectId"))
            {
                // Adding the density id to the join condition makes a change row match only the
                // link row with the same aspect and the same density. Both replacements look for
                // exact text, so any change in the text CompleteQuery produces silently disables
                // them.
                command.CommandText = command.CommandText.Replace("CT.AspectId = PV.ZDHDensity_Aspect.AspectId", "CT.AspectId = PV.ZDHDensity_Aspect.AspectId AND CT.ZDHDensityId = PV.ZDHDensity_Aspect.ZDHDensityId ");
            }
        }

        private static BusinessResult<ZDHDensityAspectCollection> LoadAspects(ZDHDensityAspectCollection zdhDensityAspects, Connect connect)
        {
            var result = new BusinessResult<ZDHDensityAspectCollection>();
            // Entries without an aspect, or whose aspect id is Guid.Empty, are skipped; repeated
            // ids are passed on as they are.
            var aspectIds = zdhDensityAspects.Where(item => item.Aspect != null && item.Aspect.Id != Guid.Empty).Select(item => item.Aspect.Id).ToList();

            if (!aspectIds.IsNullOrEmpty())
            {
                BusinessResult loadResult = new BusinessResult();
                AspectCollection aspects = new AspectDalService().LoadAspects(connect, aspectIds, loadResult);
                result.Merge(loadResult);
                // Entries are replaced only when loading raised no violations; otherwise the
                // result keeps a null Value and only the merged violations.
                if (!loadResult.HasViolations())
                {
                    if (!aspects.IsNullOrEmpty())
                    {
                        foreach (var item in zdhDensityAspects)
                        {
                            if (item.Aspect != null && item.Aspect.Id != Guid.Empty)
                            {
                                // Linear search over the loaded aspects for each entry. An entry
                                // whose id was not returned keeps its id-only Aspect.
                                var aspect = aspects.FirstOrDefault(asp => asp.Id == item.Aspect.Id);
                                if (aspect != null)
                                {
                                    item.Aspect = aspect;
                                }
                            }
                        }

                        // The same collection instance that was passed in is returned, now holding
                        // the full records.
                        result.Value = zdhDensityAspects;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Adds ZDH Density Aspects to the database.
        /// </summary>
        /// <param name="zdhDensityAspects">The ZDH Density Aspects to create</param>
        /// <param name="filter">The filter to use to load the created ZDH Density Aspects</param>
        /// <returns>
        /// The result of the creation process.
        /// </returns>
        public static BusinessResult AddZDHDensityAspects(ZDHDensityAspectCollection zdhDensityAspects, FilterBase filter)
        {
            ParameterHelper.CheckNullParameter(zdhDensityAspects, "zdhDensityAspects");
            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.Sync_Detailed);

            BusinessResult result = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandler<ZDHDensityAspect>> session = new DataAccessSession<SqlDataExceptionHandler<ZDHDensityAspect>>(null, result))
            {
                string query = @"INSERT INTO PV.ZDHDensity_Aspect(  ZDHDensityId, 
                                                                    AspectId,
                                                                    DomainId)
                                                                VALUES
                                                                (   @ZDHDensityId,
                                                                    @AspectId,
                                                                    @DomainId);";

                var aspectDalService = new AspectDalService();
                // Every non-null item's style is passed here; null items are left out, as in the
                // loop below.
                var aspects = new AspectCollection(zdhDensityAspects.Where(item => item != null).Select(item => item.Aspect));
                // The aspects are written before the link rows that reference their ids, and all
                // writes share the session connection.
                var insertResult = aspectDalService.AddAspects(aspects, session.Connection as Connect);

                result.Merge(insertResult);

                // Link rows are still inserted when AddAspects reported violations; only the call
                // to session.Complete below depends on the merged result.
                foreach (ZDHDensityAspect item in zdhDensityAspects)
                {
                    if (item != null)
                    {
                        using (DataAccessCommand command = session.CreateSqlCommand(query))
                        {
                            // Each link row is written under the current domain id, whatever
                            // domain the filter names.
                            command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                            command.SetParam("@ZDHDensityId", item.ZDHDensityId);
                            command.SetParam("@AspectId", item.Aspect.Id);
                            SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                            command.ExecuteNonQuery();
                        }
                    }
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Updates the specified ZDHDensityAspect objects.
        /// </summary>
        /// <param name="zdhDensityAspects">ZDH Density Aspects to update.</param>
        /// <param name="filter">Filter to be used.</param>
        /// <returns>
        /// The result of the update process.
        /// </returns>
        public static BusinessResult UpdateZDHDensityAspects(ZDHDensityAspectCollection zdhDensityAspects, FilterBase filter)
        {
            ParameterHelper.CheckNullParameter(zdhDensityAspects, "zdhDensityAspects");
            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.Sync_Detailed);

            BusinessResult result = new BusinessResult();

            var aspectDalService = new AspectDalService(SyncConcept);
            // Only the aspects are updated; the link rows themselves are left unchanged.
            var aspects = new AspectCollection(zdhDensityAspects.Select(item => item.Aspect));
            // The result object is passed in, so any violations from the update land directly in
            // the returned result.
            aspectDalService.UpdateAspects(false, aspects, null, result);

            return result;
        }
    }
}
