/*
 * Persists the links between advice modes and aspects stored in PV.AdviceMode_Aspect, where each
 * row pairs an integer advice mode, an aspect identifier and a domain. Loading builds one
 * AdviceModeAspect per row and filters on the current domain, except in a handheld sync, where
 * shared sync helpers reshape the command and full aspects can be fetched afterwards through
 * AspectDalService. Adding writes the aspects first and then the link rows, all in one new
 * transaction scope that commits only when no violation was recorded. Duplication copies each
 * aspect linked in the domain bound to @LanlavikDomainId, with its surface, point and line parts,
 * and links each copy to the current domain. Updating hands only the aspects to AspectDalService
 * and leaves the link rows as they are.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;

namespace Lanlavik.PV.Core.Map.Representation
{
    using Lanlavik.Data;
    using Lanlavik.Data.SqlClient;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Map.Representation;
    using Lanlavik.PV.Common.Parcels.Plot;
    using Lanlavik.PV.Common.Sync;
    using Lanlavik.Progiciel.Data;

    /// <summary>
    /// Provides tools to handle persistence for the <see cref="Aspect"/> class in advicemode context.
    /// </summary>
    /// <remarks>
    /// This class is sealed.
    /// </remarks>
    public static class AdviceModeAspectDalService
    {
        #region Constantes

        /// <summary>
        /// Gets the identifier of the sync concept.
        /// </summary>
        public static SyncConcept SyncConcept
        {
            // Passed to SyncSqlQueryService.UseContextInQuery for every inserted link row and to
            // the AspectDalService that performs updates.
            get { return SyncConcept.AdviceMode_Aspect; }
        }

        #endregion

        #region Methods

        #region public

        /// <summary>
        /// Duplicates the advice mode aspects.
        /// </summary>
        /// <param name="connect">The connect.</param>
        /// <returns></returns>
        internal static BusinessResult DuplicateAdviceModeAspects(Connect connect)
        {
            // One instance serves every aspect copied in the loop below.
            AspectDalService aspectDalService = new AspectDalService();
            BusinessResult businessResult = new BusinessResult();

            // All copies run in this one session, and Complete is called only when the result
            // reports success.
            using (DataAccessSession<SqlDataExceptionHandler<AdviceModeAspect>> session = new DataAccessSession<SqlDataExceptionHandler<AdviceModeAspect>>(connect, businessResult))
            {
                try
                {
                    // The identifiers come from links in the domain bound to @LanlavikDomainId.
                    // Each one gets a fresh aspect, surface aspect and surface geometry
                    // identifier, so the copies never share keys with the source rows.
                    foreach (Guid aspectId in LoadAspectToDuplicate(session))
                    {
                        Guid newAspectId = Guid.NewGuid();
                        Guid newSurfaceAspectId = Guid.NewGuid();
                        Guid newSurfaceGeometryId = Guid.NewGuid();
                        // The new aspect row is written before the advice mode links and the
                        // surface, point and line parts that are given the new identifier.
                        aspectDalService.DuplicateAspect(newAspectId, session.Connection);
                        DuplicateAdviceModeAspect(aspectId, newAspectId, session);
                        // The fresh surface geometry and surface aspect identifiers are used only
                        // by this call.
                        aspectDalService.DuplicateSurfaceAspect(aspectId, newAspectId, newSurfaceGeometryId, newSurfaceAspectId, session.Connection);
                        aspectDalService.DuplicatePointAspect(aspectId, newAspectId, session.Connection);
                        aspectDalService.DuplicateLineAspect(aspectId, newAspectId, session.Connection);
                    }
                }
                catch (SqlException exception)
                {
                    // A SQL error ends the loop at the failing aspect, and later aspects are not
                    // copied; the analyzer records the error in businessResult, whose IsSuccess
                    // then decides whether the session is completed.
                    SqlExceptionHandler.Analyze(exception, businessResult, null);
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            // The result carries no value, only its success state and any violations.
            return businessResult;
        }

        /// <summary>
        /// Duplicate Advice Mode aspects.
        /// </summary>
        /// <param name="aspectId">Aspect identifier to duplicate.</param>
        /// <param name="newAspectId">The new AspectId to create.</param>
        /// <param name="session">Sql connexion.</param>
        private static void DuplicateAdviceModeAspect(Guid aspectId, Guid newAspectId, DataAccessSession<SqlDataExceptionHandler<AdviceModeAspect>> session)
        {
            // Copies every advice mode link of the old aspect that belongs to the domain bound to
            // @LanlavikDomainId, pointing the copies at the new aspect and stamping them with the
            // current domain. If the old aspect has no such link, nothing is inserted and no error
            // is raised.
            string query = @" INSERT INTO PV.AdviceMode_Aspect (AdviceModeId,AspectId,DomainId)
                                                    SELECT 
                                                        PV.AdviceMode_Aspect.AdviceModeId,
                                                        @NewAspectId,                                                
                                                        @DomainId
                                                FROM PV.AdviceMode_Aspect
                                                WHERE PV.AdviceMode_Aspect.DomainId = @LanlavikDomainId
                                                AND PV.AdviceMode_Aspect.AspectId = @OldAspectId;";
            using (
                         DataAccessCommand command = session.CreateSqlCommand(query))
            {
                // Two domain parameters serve different roles: @DomainId is the current domain
                // stamped on the copies, and @LanlavikDomainId, built by a helper and added
                // directly, selects the source rows.
                command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                command.SetParam("@NewAspectId", newAspectId);
                command.SetParam("@OldAspectId", aspectId);
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Loads the identifiers of the advice mode aspects to duplicate.
        /// </summary>
        /// <param name="session">Sql connexion.</param>
        /// <returns>list of <see cref="Aspect"/> identifiers</returns>
        private static List<Guid> LoadAspectToDuplicate(DataAccessSession<SqlDataExceptionHandler<AdviceModeAspect>> session)
        {
            // An aspect linked to several advice modes is listed once, and its copy receives
            // every link.
            List<Guid> aspectIds = new List<Guid>();
            // The whole list is read and the reader closed before the caller's loop inserts
            // anything, so link rows created by the copies cannot be picked up as sources, even if
            // they land in the same domain.
            string query = @"  SELECT DISTINCT PV.AdviceMode_Aspect.AspectId AS AspectId
                                        FROM PV.AdviceMode_Aspect
                                        WHERE PV.AdviceMode_Aspect.DomainId = @LanlavikDomainId;";

            using (DataAccessCommand command = session.CreateSqlCommand(query))
            {
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                using (DataAccessReaderResult result = command.ExecuteReader())
                {
                    while (result.Read())
                    {
                        aspectIds.Add(result.GetGuidValue("AspectId"));
                    }
                }
            }

            return aspectIds;
        }

        /// <summary>
        /// Retrieves <see cref="AdviceModeAspectCollection"/> parameter list according to filter.
        /// </summary>
        /// <param name="filter">Filter for parameters.</param>
        /// <returns>A <see cref="AdviceModeAspect"/> list if OK else null.</returns>
        /// <exception cref="ArgumentNullException">filter is null.</exception>
        public static BusinessResult<AdviceModeAspectCollection> LoadAdviceModeAspect(FilterBase filter)
        {
            // A null filter is rejected here, before the sync check reads it.
            ParameterHelper.CheckNullParameter(filter, "filter");

            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.PocketWindowsSync);

            // Initialization
            BusinessResult<AdviceModeAspectCollection> returnValue = new BusinessResult<AdviceModeAspectCollection>();
            AdviceModeAspectCollection adviceModeAspects = null;
            AdviceModeAspect adviceModeAspect = null;
            SqlDataReader dataReader = null;
            // The sync action is read once; for Delete, rows carry only their advice mode and
            // Aspect stays null, so LoadAspects later skips them.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();
            // The @SELECT, @FROM and @WHERE markers are part of the text handed to
            // SqlQueryService.CompleteQuery through CompleteCommand.
            string query = @" @SELECT PV.AdviceMode_Aspect.AdviceModeId,
                                                    PV.AdviceMode_Aspect.AspectId
                                            @FROM PV.AdviceMode_Aspect";

            // Outside a handheld sync only the current domain's rows are read, and CompleteCommand
            // adds the matching @DomainId parameter under the same condition, which keeps the text
            // and the parameters in step.
            if (filter.FilterInfoLevels != FilterInfoLevels.PocketWindowsSync)
            {
                query += " @WHERE PV.AdviceMode_Aspect.DomainId = @DomainId";
            }

            using (Connect connect = new Connect())
            {
                connect.Open();
                try
                {
                    using (SqlCommand command = connect.CreateSqlCommand(query))
                    {
                        CompleteCommand(command, filter);
                        using (dataReader = command.ExecuteReader())
                        {
                            adviceModeAspects = new AdviceModeAspectCollection();
                            while (dataReader.Read())
                            {
                                adviceModeAspect = new AdviceModeAspect();

                                // The stored int is cast straight to the enum, so a value with no
                                // named member is kept as that number rather than rejected.
                                adviceModeAspect.AdviceMode = (AdviceModeKind)(SqlQueryService.GetIntFromDataReader(dataReader, "AdviceModeId"));

                                if (syncAction != SyncAction.Delete)
                                {
                                    adviceModeAspect.Aspect = new Aspect();
                                    adviceModeAspect.Aspect.Id = SqlQueryService.GetGuidFromDataReader(dataReader, "AspectId");
                                }
                                adviceModeAspects.Add(adviceModeAspect);
                            }
                        }

                        // Full aspects are fetched only for a handheld sync that asks for them,
                        // and only when at least one row was read. If that load fails the rows
                        // keep their bare aspects and its violations are merged into the result.
                        if (filter.FilterInfoLevels == FilterInfoLevels.PocketWindowsSync && filter.SyncFilter.LoadAspect && adviceModeAspects.IsNotNullOrEmpty())
                        {
                            // LoadAspects replaces aspects on the objects already in
                            // adviceModeAspects, and Value is set from that collection just below,
                            // so the merge here matters only for its violations.
                            returnValue.Merge(LoadAspects(adviceModeAspects, connect)); ;
                        }
                    }

                    returnValue.Value = adviceModeAspects;
                    return returnValue;
                }
                catch (SqlException exception)
                {
                    // On a SQL error the analyzer fills the result and Value is cleared, so
                    // callers get null rather than a partly read list.
                    SqlDataExceptionHandler<AdviceModeAspect> exceptionHandler = new SqlDataExceptionHandler<AdviceModeAspect>();
                    exceptionHandler.Analyze(exception, returnValue);

                    returnValue.Value = null;

                    return returnValue;
                }
            }
        }

        private static BusinessResult<AdviceModeAspectCollection> LoadAspects(AdviceModeAspectCollection adviceModeAspects, Connect connect)
        {
            //Initialization
            BusinessResult<AdviceModeAspectCollection> returnValue = new BusinessResult<AdviceModeAspectCollection>();
            // Rows without an aspect, such as Delete sync rows, and rows with an empty id are left
            // out; repeated ids are passed through as they are.
            var ids = adviceModeAspects.Where(item => item.Aspect != null && item.Aspect.Id != Guid.Empty).Select(item => item.Aspect.Id).ToList();
            if (ids != null && ids.Any())
            {
                var sr = new BusinessResult();
                // All ids are loaded in one call, and errors reported by that load land in sr,
                // which is merged into the result before it is checked.
                AspectCollection aspects = new AspectDalService().LoadAspects(connect, ids, sr);
                returnValue.Merge(sr);

                // If sr has violations or nothing came back, Value stays unset and every row keeps
                // its bare aspect.
                if (sr.HasViolations() == false && aspects != null && aspects.Any())
                {
                    foreach (AdviceModeAspect item in adviceModeAspects)
                    {
                        if (item.Aspect != null && item.Aspect.Id != Guid.Empty)
                        {
                            // Set the full aspect (see mantis #0013262)
                            Aspect fullAspect = aspects.FirstOrDefault(asp => asp.Id == item.Aspect.Id);
                            // An id with no match keeps its bare Aspect holding only the id. For
                            // example, with rows for ids A, A and B and a loaded set of just A,
                            // both A rows get the same full Aspect object and the B row keeps its
                            // bare one.
                            if (fullAspect != null)
                            {
                                item.Aspect = fullAspect;
                            }
                        }
                    }
                    returnValue.Value = adviceModeAspects;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Therapy² : Prepare the command according to the concept sync.
        /// </summary>
        private static void CompleteCommand(SqlCommand command, FilterBase filter)
        {
            // The command starts with no parameters, so the only ones it carries are those added
            // here and by CompleteQuery.
            command.Parameters.Clear();

            if (filter.FilterInfoLevels != FilterInfoLevels.PocketWindowsSync)
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            }

            // The helper is given the table and AspectId as its key column, and the replacements
            // below extend what it produced.
            SqlQueryService.CompleteQuery(command, "PV.AdviceMode_Aspect", "AspectId");

            // If the completed text contains these fragments, the single change column for
            // AspectId becomes one column each for AspectId and AdviceModeId, and the join is
            // widened so change rows match on both columns rather than on AspectId alone.
            if (command.CommandText.Contains("CT.AspectId as CHANGE_ID"))
                command.CommandText = command.CommandText.Replace("CT.AspectId as CHANGE_ID", "CT.AspectId as CHANGE_AspectID , CT.AdviceModeId as CHANGE_AdviceModeID ");         
            if (command.CommandText.Contains("CT.AspectId = PV.AdviceMode_Aspect.AspectId"))
                command.CommandText = command.CommandText.Replace("CT.AspectId = PV.AdviceMode_Aspect.AspectId", "CT.AspectId = PV.AdviceMode_Aspect.AspectId AND CT.AdviceModeId = PV.AdviceMode_Aspect.AdviceModeId ");
        }

        /// <summary>
        /// Adds the advice mode aspects.
        /// </summary>
        /// <param name="aspectsToAdd">The aspects to add.</param>
        /// <param name="filter">The filter.</param>
        /// <returns></returns>
        public static BusinessResult AddAdviceModeAspects(AdviceModeAspectCollection aspectsToAdd, FilterBase filter)
        {   
            ParameterHelper.CheckNullParameter(aspectsToAdd, "aspectsToAdd");
            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.PocketWindowsSync);

            BusinessResult returnValue = new BusinessResult();
            BusinessResult tempValue;

            // RequiresNew gives these inserts their own transaction, apart from any ambient one,
            // and disposing the scope without Complete rolls back both the aspects and the links.
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();
                    string query = @"INSERT INTO PV.AdviceMode_Aspect
                                                    (
                                                        AdviceModeId, 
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
                    //Save the aspects
                    AspectCollection aspects = new AspectCollection(aspectsToAdd.Select(item => item.Aspect));
                    // Violations from saving the aspects are merged but do not stop the link
                    // inserts; they only block the commit further down.
                    tempValue = aspectDalService.AddAspects(aspects, connect);
                    returnValue.Merge(tempValue);

                    foreach (AdviceModeAspect aspectToAdd in aspectsToAdd)
                    {
                        // Null entries are skipped and produce no link row.
                        if (aspectToAdd != null)
                        {
                            try
                            {
                                using (SqlCommand command = connect.CreateSqlCommand(query))
                                {
                                    command.Parameters.Clear();
                                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@Id", (int)aspectToAdd.AdviceMode));
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@AspectId", aspectToAdd.Aspect.Id));
                                    // Therapy²   
                                    SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                                    // UseContextInQuery has applied the sync context for this
                                    // concept to the command before it runs.
                                    command.ExecuteNonQuery();
                                }
                            }
                            catch (SqlException exception)
                            {
                                SqlDataExceptionHandler<AdviceModeAspect> exceptionHandler = new SqlDataExceptionHandler<AdviceModeAspect>();
                                exceptionHandler.Analyze(exception, returnValue);
                                // The first SQL error ends the loop, so later links are not
                                // attempted, and any violation recorded by the analyzer keeps the
                                // scope from being completed.
                                break;
                            }
                        }
                    }


                    // A violation from either the aspect save or a link insert leaves the scope
                    // uncompleted, so none of this call's rows are kept.
                    if (returnValue.HasViolations() == false)
                    {
                        transactionScope.Complete();
                    }
                    // The connection and then the scope are disposed after this return, which is
                    // when an uncompleted scope is rolled back.
                    return returnValue;
                }
            }
        }

        /// <summary>
        /// Updates the advice mode aspects.
        /// </summary>
        /// <param name="aspectsToUpdate">The aspects to update.</param>
        /// <param name="filter">The filter.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException"></exception>
        public static BusinessResult UpdateAdviceModeAspects(AdviceModeAspectCollection aspectsToUpdate, FilterBase filter)
        {
            ParameterHelper.CheckNullParameter(aspectsToUpdate, "aspectsToUpdate");
            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.PocketWindowsSync);

            BusinessResult returnValue = new BusinessResult();
            // Only the Aspect of each entry is used, and advice mode values and link rows are not
            // touched.
            AspectCollection aspects = new AspectCollection(aspectsToUpdate.Select(item => item.Aspect));

            // Violations are written into returnValue, which is passed in, rather than returned by
            // the call.
            new AspectDalService(SyncConcept).UpdateAspects(false, aspects, null, returnValue);
            
            return returnValue;
        }
        #endregion
        #endregion
    }
}
