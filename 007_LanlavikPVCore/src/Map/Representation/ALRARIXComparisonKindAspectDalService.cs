/*
 * Reads and writes the PV.ALRARIXComparisonKind_Aspect table, which links each comparison kind to
 * an aspect within a domain. LoadAlrarixComparison returns the current domain's (kind, aspect)
 * pairs, and UpdateSync uses them to decide which incoming aspects to add, update or replace
 * before it merges the link rows. LoadSync builds a query that CompleteCommand adapts to the
 * table's two-column key, then optionally swaps placeholder aspects for fully loaded ones through
 * LoadAspects. DuplicateALRARIXComparisonKindAspects copies every aspect linked in the domain
 * given by CreateLanlavikDomainIdParameter into the current domain under new ids, inside a single
 * transaction scope.
 */
namespace Lanlavik.PV.Core.Map.Representation
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Transactions;

    using Microsoft.Data.SqlClient;

    using Lanlavik.Data;
    using Lanlavik.Data.SqlClient;
    using Lanlavik.Diagnostics;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Map.Representation;
    using Lanlavik.PV.Common.Parcels.Islet;
    using Lanlavik.PV.Common.Sync;
    using Lanlavik.Progiciel.Data;

    /// <summary>
    /// Concrete Lanlavik.PV.Core.ALRARIXComparisonKindAspectDalService class implementation.
    /// </summary>
    public static class ALRARIXComparisonKindAspectDalService
    {
        /// <summary>
        /// Sync concept
        /// </summary>
        public static SyncConcept SyncConcept
        {
            // UpdateSync passes this value to the AspectDalService constructor and to
            // UseContextInQuery, so those aspect writes and the merge are tagged with this
            // concept.
            get { return SyncConcept.ALRARIXComparisonKindAspects; }
        }

        /// <summary>
        /// Load alrarix comparison
        /// </summary>
        /// <param name="connect">Sql connection</param>
        /// <param name="br">Business result</param>
        /// <returns>Alrarix comparison list</returns>
        public static List<ALRARIXComparison> LoadAlrarixComparison(ConnectBase connect, BusinessResult br)
        {
            // The list is created before the session opens, so the caller gets an empty list, not
            // null, when there are no rows or the read fails.
            List<ALRARIXComparison> result = new List<ALRARIXComparison>();
            using (var sessionHelper = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                // The reader below reads by position, so the kind id must stay the first column
                // and the aspect id the second.
                const string Query =
                    "\r\nSELECT ALRARIXComparisonKindId, AspectId\r\nFROM PV.ALRARIXComparisonKind_Aspect\r\nWHERE PV.ALRARIXComparisonKind_Aspect.DomainId = @DomainId\r\n";

                using (var cmd = sessionHelper.CreateSqlCommand(Query))
                {
                    cmd.Parameters.Add(new SqlParameter("@DomainId", SqlQueryService.GetCurrentDomainId()));
                    using (Lanlavik.Data.SqlClient.DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Column 0 is cast straight to the enum, so an integer with no named
                            // member still produces a value here.
                            ALRARIXComparisonKind alrarixComparisonKind = (ALRARIXComparisonKind)reader.GetInt32(0);
                            Guid aspectId = reader.GetGuid(1);

                            result.Add(
                                new ALRARIXComparison() { ALRARIXComparisonKind = alrarixComparisonKind, AspectId = aspectId });
                        }
                    }

                    // br is shared with the caller, so a failure already recorded there before
                    // this call also prevents the session from completing.
                    if (br.IsSuccess)
                    {
                        sessionHelper.Complete();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// For each source aspect it creates three new ids and runs the copy steps in a fixed
        /// order: the aspect itself first, then its link rows, surface, point and line data, all of
        /// which carry newAspectId.
        /// </summary>
        internal static BusinessResult DuplicateALRARIXComparisonKindAspects(Connect connect)
        {
            Guid newAspectId;
            Guid newSurfaceId;
            Guid newSurfaceAspectId;
            Connect connectLocal = null;
            AspectDalService aspectDalService = new AspectDalService();
            BusinessResult businessResult = new BusinessResult();
            // Every insert in the loop runs inside this one scope, so leaving the block without
            // Complete, for example after a SqlException, rolls all copies back together.
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);
                    // LoadAspectToDuplicate reads every id into a list and disposes its reader
                    // before the loop starts, so the inserts below can run on the same connection.
                    foreach (Guid aspectId in LoadAspectToDuplicate(connectLocal))
                    {
                        // Ids are new for each source aspect; with two source aspects the loop
                        // creates six Guids in total, three per aspect.
                        newAspectId = Guid.NewGuid();
                        newSurfaceId = Guid.NewGuid();
                        newSurfaceAspectId = Guid.NewGuid();
                        // Duplicate Aspect.
                        aspectDalService.DuplicateAspect(newAspectId, connectLocal);
                        // Duplicate ALRARIXComparisonKindAspect
                        DuplicateALRARIXComparisonKindAspect(aspectId, newAspectId, connectLocal);
                        // Duplicate Surface and SurfaceAspect.
                        aspectDalService.DuplicateSurfaceAspect(aspectId, newAspectId, newSurfaceId, newSurfaceAspectId, connectLocal);
                        // Duplicate PointAspect.
                        aspectDalService.DuplicatePointAspect(aspectId, newAspectId, connectLocal);
                        // Duplicate LineAspect.
                        aspectDalService.DuplicateLineAspect(aspectId, newAspectId, connectLocal);
                    }

                    if (!businessResult.HasViolations())
                    {
                        transactionScope.Complete();
                    }
                }
                catch (SqlException sqlException)
                {
                    // The exception jumps past Complete, so the scope rolls back and the SQL error
                    // is returned only through businessResult.
                    SqlExceptionHandler.Analyze(sqlException, businessResult, null);
                }
                finally
                {
                    // This runs in finally so the local connection is handed back to
                    // DisposeConnectLocal after both success and failure.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Copies every link row of the old aspect from the Lanlavik domain into the current domain
        /// under the new aspect id, keeping the kind ids. For example, an old aspect linked to
        /// kinds 1 and 3 yields two new rows, (1, new, current) and (3, new, current).
        /// </summary>
        private static void DuplicateALRARIXComparisonKindAspect(Guid aspectId, Guid newAspectId, Connect connectLocal)
        {
            string query = @" INSERT INTO PV.ALRARIXComparisonKind_Aspect (ALRARIXComparisonKindId,AspectId,DomainId)
                                            SELECT 
                                                PV.ALRARIXComparisonKind_Aspect.ALRARIXComparisonKindId,
                                                @NewAspectId,                                                
                                                @DomainId
                                        FROM PV.ALRARIXComparisonKind_Aspect
                                        WHERE PV.ALRARIXComparisonKind_Aspect.DomainId = @LanlavikDomainId
                                        AND PV.ALRARIXComparisonKind_Aspect.AspectId = @OldAspectId;";

            using (SqlCommand queryCommand = connectLocal.CreateSqlCommand(query))
            {
                // Set parameters.
                queryCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@NewAspectId", newAspectId));
                queryCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@OldAspectId", aspectId));
                queryCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                queryCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                queryCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Lists the aspect ids linked in the supplier domain; an aspect linked to several kinds
        /// appears only once.
        /// </summary>
        private static List<Guid> LoadAspectToDuplicate(Connect connectLocal)
        {
            List<Guid> aspectIds = new List<Guid>();
            // DISTINCT matters because DuplicateALRARIXComparisonKindAspect already copies every
            // kind row of an aspect; without it, an aspect with two kinds would be duplicated
            // twice, each copy carrying both kinds.
            string query = @"  SELECT DISTINCT PV.ALRARIXComparisonKind_Aspect.AspectId AS AspectId
                                FROM PV.ALRARIXComparisonKind_Aspect
                                WHERE PV.ALRARIXComparisonKind_Aspect.DomainId = @LanlavikDomainId;";
            using (SqlCommand queryCommand = connectLocal.CreateSqlCommand(query))
            {
                queryCommand.Parameters.Clear();
                queryCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                using (SqlDataReader dataReader = queryCommand.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        aspectIds.Add(SqlQueryService.GetGuidFromDataReader(dataReader, "AspectId"));
                    }
                }
            }

            return aspectIds;
        }

        /// <summary>
        /// Load ALRARIX comparison Kind Aspect synchronisation info from Database 'LOCAL' database.
        /// </summary>
        /// <param name="filter">The filter description.</param>
        /// <returns>A business result, witch contains list of ALRARIXComparisonKindAspect for filter.</returns>
        public static BusinessResult<List<ALRARIXComparisonKindAspect>> LoadSync(FilterBase filter)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");
            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.Sync);

            var businessResult = new BusinessResult<List<ALRARIXComparisonKindAspect>>();
            List<ALRARIXComparisonKindAspect> result = null;
            ALRARIXComparisonKindAspect alrarixComparisonKindAspect = null;
            SqlDataReader dataReader = null;

            // The sync action is read once and decides for every row whether an aspect id is
            // loaded at all.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();
            // The text is not run as written: CompleteCommand passes it through
            // SqlQueryService.CompleteQuery and its replacements before it executes.
            string alrarixComparisonKindAspectQuery
                = " @SELECT PV.ALRARIXComparisonKind_Aspect.ALRARIXComparisonKindId,\r\n                                                    PV.ALRARIXComparisonKind_Aspect.AspectId\r\n                                            @FROM PV.ALRARIXComparisonKind_Aspect";

            // The domain filter is added only outside the Sync level; CompleteCommand uses the
            // same test to decide whether to add the DomainId parameter, so the two must stay in
            // step.
            if (filter.FilterInfoLevels != FilterInfoLevels.Sync)
            {
                alrarixComparisonKindAspectQuery += " @WHERE PV.ALRARIXComparisonKind_Aspect.DomainId = @DomainId";
            }

            // LoadSync opens its own connection instead of taking one from the caller, and
            // LoadAspects reuses it while it is still open.
            using (var connect = new Connect())
            {
                connect.Open();
                try
                {
                    using (var alrarixComparisonKindAspectCommand = connect.CreateSqlCommand(alrarixComparisonKindAspectQuery))
                    {
                        CompleteCommand(alrarixComparisonKindAspectCommand, filter);

                        using (dataReader = alrarixComparisonKindAspectCommand.ExecuteReader())
                        {
                            result = new List<ALRARIXComparisonKindAspect>();

                            while (dataReader.Read())
                            {
                                alrarixComparisonKindAspect = new ALRARIXComparisonKindAspect();
                                alrarixComparisonKindAspect.ALRARIXComparisonKindId = (ALRARIXComparisonKind)SqlQueryService.GetIntFromDataReader(dataReader, "ALRARIXComparisonKindId");
                                // For a Delete action each row holds only its kind id and Aspect
                                // stays null; LoadAspects then skips such rows because it ignores
                                // null aspects.
                                if (syncAction != SyncAction.Delete)
                                {
                                    alrarixComparisonKindAspect.Aspect = new Aspect();
                                    alrarixComparisonKindAspect.Aspect.Id = SqlQueryService.GetGuidFromDataReader(dataReader, "AspectId");
                                }

                                result.Add(alrarixComparisonKindAspect);
                            }
                        }

                        // SyncFilter is read only when the level is Sync, thanks to short-circuit
                        // evaluation, and aspects are loaded only if that filter asks for them and
                        // at least one row came back.
                        if (filter.FilterInfoLevels == FilterInfoLevels.Sync && filter.SyncFilter.LoadAspect && result.Any())
                        {
                            LoadAspects(result, connect, businessResult);
                        }
                    }

                    businessResult.Value = result;
                }
                catch (SqlException sqlException)
                {
                    // The error is analysed into businessResult and Value is set to null, so
                    // callers never see a partly filled list.
                    var analyze = new SqlDataExceptionHandler<ALRARIXComparisonKindAspect>();
                    analyze.Analyze(sqlException, businessResult);
                    businessResult.Value = null;
                    return businessResult;
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Gathers the non-empty aspect ids, loads them in one batch and replaces each placeholder
        /// Aspect with its loaded object. Rows whose id is empty or was not found keep their
        /// placeholder, and several rows sharing one id all get the same loaded instance.
        /// </summary>
        public static void LoadAspects(IList<ALRARIXComparisonKindAspect> alrarixComparisonKindAspects, Progiciel.Data.Connect connect, BusinessResult br)
        {
            List<Guid> aspectIds = alrarixComparisonKindAspects.Where(item => item.Aspect != null && item.Aspect.Id != Guid.Empty).Select(item => item.Aspect.Id).ToList();
            if (aspectIds.Count == 0)
            {
                return;
            }

            Dictionary<Guid, Aspect> aspects = new AspectDalService().LoadAspects(connect, aspectIds, br).ToDictionary(item => item.Id);
            // On a failed load the placeholders are left untouched and the failure stays in br for
            // the caller.
            if (!br.IsSuccess)
            {
                return;
            }

            if (aspects.Count == 0)
            {
                return;
            }

            foreach (ALRARIXComparisonKindAspect alrarixComparisonKindAspect in alrarixComparisonKindAspects)
            {
                if (alrarixComparisonKindAspect.Aspect != null
                    && alrarixComparisonKindAspect.Aspect.Id != Guid.Empty
                    && aspects.TryGetValue(alrarixComparisonKindAspect.Aspect.Id, out Aspect aspect))
                {
                    alrarixComparisonKindAspect.Aspect = aspect;
                }
            }
        }

        /// <summary>
        /// Complete command to load alrarix comparison Kind Aspect.
        /// </summary>
        /// <param name="alrarixComparisonKindAspectCommand">The command.</param>
        /// <param name="filter">The filter to load alrarix comparison Kind Aspect.</param>
        private static void CompleteCommand(SqlCommand alrarixComparisonKindAspectCommand, FilterBase filter)
        {
            alrarixComparisonKindAspectCommand.Parameters.Clear();
            // The DomainId parameter is added only when LoadSync appended the @DomainId filter, so
            // the parameter list matches the query text.
            if (filter.FilterInfoLevels != FilterInfoLevels.Sync)
            {
                alrarixComparisonKindAspectCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            }

            // The two replacements below look for exact text that CompleteQuery may produce; if
            // that text is absent, the Contains checks are false and the command stays unchanged.
            SqlQueryService.CompleteQuery(alrarixComparisonKindAspectCommand, "PV.ALRARIXComparisonKind_Aspect", "AspectId");

            if (alrarixComparisonKindAspectCommand.CommandText.Contains("CT.AspectId as CHANGE_ID"))
            {
                // The change-tracking key of this table is the pair (AspectId,
                // ALRARIXComparisonKindId), so the generic single-column change id is split into two
                // columns, one per key part.
                alrarixComparisonKindAspectCommand.CommandText = alrarixComparisonKindAspectCommand.CommandText.Replace("CT.AspectId as CHANGE_ID", "CT.AspectId as CHANGE_AspectID , CT.ALRARIXComparisonKindId as CHANGE_ALRARIXComparisonKindID ");
            }

            if (alrarixComparisonKindAspectCommand.CommandText.Contains("CT.AspectId = PV.ALRARIXComparisonKind_Aspect.AspectId"))
            {
                // Joining change rows on AspectId alone would match every comparison kind sharing
                // that aspect; adding ALRARIXComparisonKindId restricts each change row to its own
                // composite-key row.
                alrarixComparisonKindAspectCommand.CommandText = alrarixComparisonKindAspectCommand.CommandText.Replace("CT.AspectId = PV.ALRARIXComparisonKind_Aspect.AspectId", "CT.AspectId = PV.ALRARIXComparisonKind_Aspect.AspectId AND CT.ALRARIXComparisonKindId = PV.ALRARIXComparisonKind_Aspect.ALRARIXComparisonKindId ");
            }
        }

        /// <summary>
        /// Classifies each incoming row against the domain's current links, adds new aspects,
        /// merges the link rows, updates aspects whose link is unchanged and deletes the aspects it
        /// replaced, in that order. The session completes only if br is still successful at the
        /// end.
        /// </summary>
        public static void UpdateSync(IList<ALRARIXComparisonKindAspect> aspects, Connect conn, BusinessResult br)
        {
            using (var sessionHelper = new DataAccessSession<SqlDataExceptionHandler<object>>(conn, br))
            {
                // ToDictionary throws ArgumentException if the domain holds two rows for the same
                // kind; the MERGE below matches on domain and kind, which keeps one row per kind.
                var oldAlrarixComparisonKinds = LoadAlrarixComparison(sessionHelper.Connection, br).ToDictionary(item => item.ALRARIXComparisonKind);
                var aspectIdsToDelete = new List<Guid>();
                var aspectsToInsert = new List<Aspect>();
                var aspectsToUpdate = new List<Aspect>();
                foreach (ALRARIXComparisonKindAspect alrarixComparisonKindAspect in aspects)
                {
                    // Example: the domain has kind 2 linked to aspect A. An incoming kind 2 with
                    // aspect B puts A on the delete list and B on the insert list; kind 2 with A
                    // puts A on the update list; kind 5, not yet linked, puts its aspect on the
                    // insert list.
                    if (!oldAlrarixComparisonKinds.TryGetValue(alrarixComparisonKindAspect.ALRARIXComparisonKindId, out ALRARIXComparison alrarixComparisonToupdate))
                    {
                        aspectsToInsert.Add(alrarixComparisonKindAspect.Aspect);
                    }
                    else if (alrarixComparisonToupdate.AspectId != alrarixComparisonKindAspect.Aspect.Id)
                    {
                        aspectIdsToDelete.Add(alrarixComparisonToupdate.AspectId);
                        aspectsToInsert.Add(alrarixComparisonKindAspect.Aspect);
                    }
                    else
                    {
                        aspectsToUpdate.Add(alrarixComparisonKindAspect.Aspect);
                    }
                }

                if (aspectsToInsert.Count != 0)
                {
                    // New aspects are added before the MERGE so the link rows written next point
                    // at aspects that already exist; the result of the add is merged into br.
                    var deleteAspectResult = new AspectDalService(SyncConcept).AddAspects(aspectsToInsert, sessionHelper.Connection);
                    br.Merge(deleteAspectResult);
                }

                // The MERGE pairs element N of @AspectIds with element N of @KindIds. HOLDLOCK
                // keeps the match and the insert in one locked range. There is no delete branch,
                // so kinds missing from the input keep their current rows.
                const string query =
                    @"
MERGE INTO PV.ALRARIXComparisonKind_Aspect WITH (HOLDLOCK) AS Dst
USING (
   SELECT KindIds.Value1 AS ALRARIXComparisonKindId, AspectIds.Value1 AS AspectId
   FROM @AspectIds AspectIds
      INNER JOIN @KindIds KindIds ON AspectIds.N = KindIds.N
   ) AS Src
ON Dst.DomainId = @DomainId AND Dst.ALRARIXComparisonKindId = Src.ALRARIXComparisonKindId
WHEN NOT MATCHED THEN INSERT (DomainId, ALRARIXComparisonKindId, AspectId) VALUES (@DomainId, Src.ALRARIXComparisonKindId, Src.AspectId)
WHEN MATCHED AND Src.AspectId != Dst.AspectId THEN UPDATE SET AspectId=Src.AspectId
;
";

                using (var commandHelper = sessionHelper.CreateSqlCommand(query))
                {
                    commandHelper.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // Both lists are projected from the same aspects sequence in the same order,
                    // which keeps their positions aligned for the join on N.
                    commandHelper.Parameters.Add(
                        SqlQueryService.CreateNListParameter("@AspectIds", aspects.Select(item => item.Aspect.Id).ToList()));
                    commandHelper.Parameters.Add(
                        SqlQueryService.CreateNListParameter("@KindIds", aspects.Select(item => (int)item.ALRARIXComparisonKindId).ToList()));
                    SyncSqlQueryService.UseContextInQuery(SyncConcept, commandHelper);

                    commandHelper.ExecuteNonQuery();
                }

                // Aspects whose kind keeps the same aspect id are updated only after the link rows
                // have been merged.
                if (aspectsToUpdate.Count != 0)
                {
                    var valuesToUpdate = new AspectCollection(aspectsToUpdate);
                    new AspectDalService(SyncConcept).UpdateAspects(false, false, valuesToUpdate, sessionHelper.Connection as Connect, br);
                }

                // Replaced aspects are deleted last, after the MERGE has moved their links onto
                // the new aspects.
                if (aspectIdsToDelete.Count != 0)
                {
                    // Delete older Aspects.
                    AspectDalService.DeleteAspects(aspectIdsToDelete, sessionHelper.Connection as Connect, br);
                }

                // br collects results from the add, update and delete steps as well as the
                // session, so any failure among them leaves the session incomplete.
                if (br.IsSuccess)
                {
                    sessionHelper.Complete();
                }
            }
        }
    }
}
