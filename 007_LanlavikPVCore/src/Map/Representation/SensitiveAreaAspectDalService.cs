/*
 * Reads and writes the links between sensitive areas and map aspects stored in
 * PV.SensitiveArea_Aspect, and copies the links of the source domain bound to @LanlavikDomainId
 * into the current domain. Duplication loads each distinct source aspect id, gives it fresh ids,
 * and copies the aspect, its link rows and its surface, point and line children through
 * AspectDalService inside one session that is committed only on success. Loading builds link
 * objects either for the current domain or, for sync change loads, from the change-tracking SQL
 * that CompleteCommand rewrites, and can swap the bare aspects for fully loaded ones. Adding
 * writes the aspects first and then one link row per item in a new transaction scope, while
 * updating touches only the aspects.
 */
using Microsoft.Data.SqlClient;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlTypes;

namespace Lanlavik.PV.Core.Map.Representation
{
    public static class SensitiveAreaAspectDalService
    {
        /// <summary>
        /// Sync concept shared by the inserts in AddSensitiveAreaAspects and by the
        /// AspectDalService used in UpdateSensitiveAreaAspects.
        /// </summary>
        public static SyncConcept SyncConcept { get { return SyncConcept.Ilots; } }

        #region Publics methods

        /// <summary>
        /// Copies every source-domain aspect with its area links and child aspects into the current
        /// domain, all in one session, and returns the collected violations.
        /// </summary>
        internal static BusinessResult DuplicateSensitiveAreaKindAspects(Connect connect)
        {
            Guid aspectId, aspectSurfaceId, aspectPointId;

            AspectDalService aspectDalService = new AspectDalService();
            BusinessResult result = new BusinessResult();

            // The session commits only if Complete is called, so any failure leaves nothing
            // duplicated.
            using (DataAccessSession<SqlDataExceptionHandler<SensitiveAreaKindAspect>> session = new DataAccessSession<SqlDataExceptionHandler<SensitiveAreaKindAspect>>(connect, result))
            {
                try
                {
                    // Récupération de la liste des anciennes sensitiveAreaAspects à dupliquer
                    List<Guid> aspectIds = LoadAspectToDuplicate(session);
                    // Each source aspect gets three new ids: one for the copied aspect, and the
                    // surface and point ids handed to DuplicateSurfaceAspect.
                    foreach (Guid aspectId2 in aspectIds)
                    {
                        aspectId = Guid.NewGuid();
                        aspectSurfaceId = Guid.NewGuid();
                        aspectPointId = Guid.NewGuid();
                        //Duplication de l'Aspect
                        aspectDalService.DuplicateAspect(aspectId, session.Connection);
                        //Duplication des liens entre SensitiveArea et SensitiveAreaAspect
                        DuplicateSensitiveAreaKindAspect(aspectId2, aspectId, session);
                        //Duplication de l'enfant SurfaceAspect
                        aspectDalService.DuplicateSurfaceAspect(aspectId2, aspectId, aspectSurfaceId, aspectPointId, session.Connection);
                        //Duplication de l'enfant PointAspect
                        aspectDalService.DuplicatePointAspect(aspectId2, aspectId, session.Connection);
                        //Duplication de l'enfant LineAspect
                        aspectDalService.DuplicateLineAspect(aspectId2, aspectId, session.Connection);
                    }
                }
                catch (SqlException ex)
                {
                    // The SQL error is recorded in result instead of being thrown; it also ends
                    // the loop at the first failing aspect, and IsSuccess then turns false so the
                    // session is not completed.
                    SqlExceptionHandler.Analyze(ex, result, null);
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Copies every area link of the old aspect in the source domain to the new aspect in the
        /// current domain. For example, if the old aspect is linked to areas 3 and 7, two rows (3,
        /// newId) and (7, newId) are inserted, both sharing the one new aspect.
        /// </summary>
        private static void DuplicateSensitiveAreaKindAspect(Guid aspectId, Guid newAspectId, DataAccessSession<SqlDataExceptionHandler<SensitiveAreaKindAspect>> session)
        {
            string query =
                    @" INSERT INTO PV.SensitiveArea_Aspect (SensitiveAreaId,AspectId,DomainId)
                        SELECT 
                            PV.SensitiveArea_Aspect.SensitiveAreaId,
                            @NewAspectId,                                                
                            @DomainId
                    FROM PV.SensitiveArea_Aspect
                    WHERE PV.SensitiveArea_Aspect.DomainId = @LanlavikDomainId
                    AND PV.SensitiveArea_Aspect.AspectId = @OldAspectId;";

            using (DataAccessCommand command = session.CreateSqlCommand(query))
            {
                // The new rows are stamped with the current domain, while @LanlavikDomainId only
                // selects the source rows.
                command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                command.SetParam("@NewAspectId", newAspectId);
                command.SetParam("@OldAspectId", aspectId);
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns each reference aspect id once, even when the aspect is shared by several areas,
        /// so it is duplicated only once.
        /// </summary>
        private static List<Guid> LoadAspectToDuplicate(DataAccessSession<SqlDataExceptionHandler<SensitiveAreaKindAspect>> session)
        {
            List<Guid> ids = new List<Guid>();

            string query = @"  SELECT DISTINCT PV.SensitiveArea_Aspect.AspectId AS AspectId
                                        FROM PV.SensitiveArea_Aspect
                                        WHERE PV.SensitiveArea_Aspect.DomainId = @LanlavikDomainId;";

            using (DataAccessCommand command = session.CreateSqlCommand(query))
            {
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                using (DataAccessReaderResult reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        ids.Add(reader.GetGuidValue("AspectId"));
                }
            }

            return ids;
        }

        /// <summary>
        /// Loads the area-to-aspect links, either all links of the current domain or, when
        /// FilterInfoLevels is ChangesOnly, the sync changes produced by the change-tracking query.
        /// On a SQL error the violations are kept and Value is null.
        /// </summary>
        public static BusinessResult<SensitiveAreaKindAspectCollection> LoadSensitiveAreaAspect(FilterBase filter)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");
            // The flag tells the sync check whether this is a change load; filter itself must be
            // non-null before this line reads it.
            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.ChangesOnly);

            BusinessResult<SensitiveAreaKindAspectCollection> result = new BusinessResult<SensitiveAreaKindAspectCollection>();
            SensitiveAreaKindAspectCollection sensitiveAreaKindAspects = null;
            SensitiveAreaKindAspect sensitiveAreaKindAspect = null;
            SqlDataReader reader = null;

            // Read once before the loop; it decides below whether each row carries an aspect.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

            // The @SELECT, @FROM and @WHERE markers are kept as they are, and the text is passed
            // to CompleteCommand before it runs.
            string query = @" @SELECT PV.SensitiveArea_Aspect.SensitiveAreaId,
                                                    PV.SensitiveArea_Aspect.AspectId
                                            @FROM PV.SensitiveArea_Aspect";

            // The domain restriction is added only for plain loads, and the matching @DomainId
            // parameter is added in CompleteCommand under the same condition.
            if (filter.FilterInfoLevels != FilterInfoLevels.ChangesOnly)
            {
                query += " @WHERE PV.SensitiveArea_Aspect.DomainId = @DomainId";
            }

            using (Connect connect = new Connect())
            {
                connect.Open();
                try
                {
                    using (SqlCommand command = connect.CreateSqlCommand(query))
                    {
                        CompleteCommand(command, filter);

                        using (reader = command.ExecuteReader())
                        {
                            sensitiveAreaKindAspects = new SensitiveAreaKindAspectCollection();

                            while (reader.Read())
                            {
                                sensitiveAreaKindAspect = new SensitiveAreaKindAspect();

                                // SensitiveAreaId is stored as an int and cast straight to the
                                // SensitiveArea enum.
                                sensitiveAreaKindAspect.SensitiveArea = (SensitiveArea)SqlQueryService.GetIntFromDataReader(reader, "SensitiveAreaId");
                                // When deleting, only the area is set and Aspect stays null, so
                                // LoadAspects skips these items.
                                if (syncAction != SyncAction.Deleting)
                                {
                                    sensitiveAreaKindAspect.Aspect = new Lanlavik.PV.Common.Map.Representation.Aspect();
                                    sensitiveAreaKindAspect.Aspect.Id = SqlQueryService.GetGuidFromDataReader(reader, "AspectId");
                                }

                                sensitiveAreaKindAspects.Add(sensitiveAreaKindAspect);
                            }
                        }

                        // Full style details are fetched only for sync loads that ask for them;
                        // the result LoadAspects returns is merged, so its errors reach the
                        // caller.
                        if (filter.FilterInfoLevels == FilterInfoLevels.ChangesOnly && filter.SyncFilter.LoadAspect && sensitiveAreaKindAspects.IsNotNullOrEmpty())
                            result.Merge(LoadAspects(sensitiveAreaKindAspects, connect));
                    }

                    // Any violations merged from LoadAspects are still returned with the
                    // collection.
                    result.Value = sensitiveAreaKindAspects;
                    return result;
                }
                catch (SqlException ex)
                {
                    new SqlDataExceptionHandler<SensitiveAreaKindAspect>().Analyze(ex, result);
                    result.Value = null;

                    return result;
                }
            }
        }

        /// <summary>
        /// Loads all referenced aspects in one call and replaces each placeholder aspect, which
        /// only carries an Id, with the matching loaded object. Items with a null or empty aspect
        /// are left untouched. Value is set only when the load reports no violations and returns at
        /// least one aspect.
        /// </summary>
        private static BusinessResult<SensitiveAreaKindAspectCollection> LoadAspects(SensitiveAreaKindAspectCollection sensitiveAreaAspects, Connect connect)
        {
            BusinessResult<SensitiveAreaKindAspectCollection> result = new BusinessResult<SensitiveAreaKindAspectCollection>();
            BusinessResult innerResult;


            // Duplicate ids are not removed, so an aspect shared by two items is listed twice in
            // the request.
            List<Guid> aspectIds = sensitiveAreaAspects
                                                .Where(item => item.Aspect != null && item.Aspect.Id != Guid.Empty)
                                                .Select(item => item.Aspect.Id)
                                                .ToList();

            if (aspectIds != null && aspectIds.Any())
            {
                innerResult = new BusinessResult();
                AspectCollection aspects = new AspectDalService().LoadAspects(connect, aspectIds, innerResult);
                result.Merge(innerResult);

                if (!innerResult.HasViolations() && aspects != null && aspects.Any())
                {
                    Aspect aspect;

                    foreach (SensitiveAreaKindAspect item in sensitiveAreaAspects)
                    {
                        if (item.Aspect != null && item.Aspect.Id != Guid.Empty)
                        {
                            // Linear search over the loaded aspects for each item. An id with no
                            // loaded aspect keeps its placeholder rather than being cleared.
                            aspect = aspects.FirstOrDefault(asp => asp.Id == item.Aspect.Id);
                            if(aspect != null)
                                item.Aspect = aspect;
                        }
                    }
                    result.Value = sensitiveAreaAspects;
                }
            }

            return result;
        }

        /// <summary>
        /// Prepares the command for both load modes and adapts the change-tracking SQL to this
        /// table's two-column key.
        /// </summary>
        private static void CompleteCommand(SqlCommand command, FilterBase filter)
        {
            // Clearing first keeps the parameter list valid if the command is prepared more than
            // once.
            command.Parameters.Clear();

            if (filter.FilterInfoLevels != FilterInfoLevels.ChangesOnly)
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            }

            // AspectId is the key column given to CompleteQuery; the two replacements below add
            // SensitiveAreaId to it.
            SqlQueryService.CompleteQuery(command, "PV.SensitiveArea_Aspect", "AspectId");

            // A single CHANGE_ID column cannot identify a link row, so it is split into
            // CHANGE_AspectID and CHANGE_SensitiveAreaID. For example, a change to (area 3, aspect
            // X) is reported with both values.
            if (command.CommandText.Contains("CT.AspectId as CHANGE_ID"))
                command.CommandText = command.CommandText.Replace("CT.AspectId as CHANGE_ID", "CT.AspectId as CHANGE_AspectID , CT.SensitiveAreaId as CHANGE_SensitiveAreaID ");

            // Without the added SensitiveAreaId condition, each change to an aspect would join
            // every area row that uses that aspect.
            if (command.CommandText.Contains("CT.AspectId = PV.SensitiveArea_Aspect.AspectId"))
                command.CommandText = command.CommandText.Replace("CT.AspectId = PV.SensitiveArea_Aspect.AspectId", "CT.AspectId = PV.SensitiveArea_Aspect.AspectId AND CT.SensitiveAreaId = PV.SensitiveArea_Aspect.SensitiveAreaId ");
        }

        /// <summary>
        /// Inserts the aspects and then one link row per non-null item. Everything commits together
        /// or not at all.
        /// </summary>
        public static BusinessResult AddSensitiveAreaAspects(SensitiveAreaKindAspectCollection aspectsToAdd, FilterBase filter)
        {
            ParameterHelper.CheckNullParameter(aspectsToAdd, "aspectsToAdd");
            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.ChangesOnly);

            BusinessResult result = new BusinessResult();
            BusinessResult innerResult;

            // RequiresNew gives these inserts their own transaction, independent of any
            // transaction the caller has open.
            using (System.Transactions.TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();


                    string query =
                        @"INSERT INTO PV.SensitiveArea_Aspect
                                                    (
                                                        SensitiveAreaId, 
                                                        AspectId,
                                                        DomainId
                                                    )
                                                    VALUES
                                                    (
                                                        @Id,
                                                        @AspectId,
                                                        @DomainId
                                                    );";

                    AspectDalService aspectDalService = new AspectDalService();

                    // The aspects are written before the links, on the same connection and in the
                    // same scope, so a later failure rolls them back too.
                    AspectCollection aspects = new AspectCollection(aspectsToAdd.Select(item => item.Aspect));

                    innerResult = aspectDalService.AddAspects(aspects, connect);
                    result.Merge(innerResult);

                    foreach (SensitiveAreaKindAspect sensitiveAreaAspect in aspectsToAdd)
                    {
                        // Null entries are skipped when links are written.
                        if (sensitiveAreaAspect != null)
                        {
                            try
                            {
                                using (SqlCommand command = connect.CreateSqlCommand(query))
                                {

                                    command.Parameters.Clear();
                                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    // The SensitiveArea enum is written as its int value into
                                    // SensitiveAreaId.
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@Id", (int)sensitiveAreaAspect.SensitiveArea));
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@AspectId", sensitiveAreaAspect.Aspect.Id));

                                    // Attaches the Ilots sync context to each insert.
                                    SyncSqlQueryService.UseContextInQuery(SensitiveAreaAspectDalService.SyncConcept, command);
                                    command.ExecuteNonQuery();
                                }
                            }
                            catch (SqlException sqlException)
                            {
                                new SqlDataExceptionHandler<SensitiveAreaKindAspect>().Analyze(sqlException, result);
                                // Stops at the first failed insert. The recorded violation then
                                // prevents scope.Complete, so the earlier links and the aspects
                                // are rolled back.
                                break;
                            }
                        }
                    }

                    // This also covers violations merged from AddAspects: in that case the links
                    // are still attempted, but nothing is committed.
                    if (!result.HasViolations())
                        scope.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Updates only the aspects of the given items through an AspectDalService tied to the
        /// Ilots concept. The link rows are not changed, and filter is read only for the sync
        /// check.
        /// </summary>
        public static BusinessResult UpdateSensitiveAreaAspects(SensitiveAreaKindAspectCollection aspectsToUpdate, FilterBase filter)
        {
            ParameterHelper.CheckNullParameter(aspectsToUpdate, "aspectsToUpdate");
            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.ChangesOnly);

            BusinessResult result = new BusinessResult();

            AspectCollection aspects = new AspectCollection(aspectsToUpdate.Select(item => item.Aspect));
            new AspectDalService(SensitiveAreaAspectDalService.SyncConcept).UpdateAspects(false, aspects, null, result);

            return result;
        }
        #endregion
    }
}
