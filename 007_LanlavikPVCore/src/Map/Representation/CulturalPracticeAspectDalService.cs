/*
 * Copies, reads and writes the rows of PV.CulturalPractice_Aspect, which link cultural practice
 * ids to aspect ids. DuplicateAspects reads every aspect linked in the domain that
 * CreateLanlavikDomainIdParameter selects, and gives each one a copy with new ids in the current
 * domain. All of this runs through one DataAccessSession that is completed only when no SQL error
 * was recorded. Load reads link rows through CompleteCommand and can then swap the id-only aspects
 * for fully loaded ones through LoadAspects. Add writes the aspects first and then the link rows
 * inside a new transaction scope, while Update changes only the aspects, through AspectDalService.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Diagnostics;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Map.Representation
{
    static class CulturalPracticeAspectDalService
    {
        #region Public Properties

        /// <summary>
        /// Returns SyncConcept of Aspect
        /// </summary>
        public static SyncConcept SyncConcept
        {
            // Add passes this value to UseContextInQuery for each insert, and Update passes it to
            // the AspectDalService constructor.
            get { return SyncConcept.PlotCulturePracticeAspect; }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Duplicates the CulturalPracticeAspects
        /// </summary>
        internal static BusinessResult DuplicateAspects(Connect connect)
        {
            // These three ids get new values on each pass of the loop, so each copied aspect gets
            // its own aspect, surface type and surface unit ids.
            Guid newId;
            Guid surfaceTypeId;
            Guid surfaceUnitId;

            // One AspectDalService serves the whole loop, and each of its calls gets
            // session.Connection, so all copies go through the same session as the link inserts.
            AspectDalService aspectDalService = new AspectDalService();
            BusinessResult br = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandler<CulturalPracticeAspect>> session = new DataAccessSession<SqlDataExceptionHandler<CulturalPracticeAspect>>(connect, br))
            {
                try
                {
                    // The id list is fully read and its reader is disposed before the loop issues
                    // new commands on the same session.
                    var aspectListToDuplicate = LoadAspectToDuplicate(session);
                    foreach (var aspectId in aspectListToDuplicate)
                    {
                        // generate new Ids
                        newId = Guid.NewGuid();
                        surfaceTypeId = Guid.NewGuid();
                        surfaceUnitId = Guid.NewGuid();

                        // aspect duplication
                        aspectDalService.DuplicateAspect(newId, session.Connection);

                        // table relation duplication 
                        DuplicateAspect(aspectId, newId, session);

                        //duplicate surface type, surface temporal distribution, surface sowing
                        aspectDalService.DuplicateSurfaceAspect(aspectId, newId, surfaceTypeId, surfaceUnitId, session.Connection);

                        //duplicate point type
                        aspectDalService.DuplicatePointAspect(aspectId, newId, session.Connection);

                        //duplicate line type
                        aspectDalService.DuplicateLineAspect(aspectId, newId, session.Connection);
                    }
                }
                catch (SqlException ex)
                {
                    // A SqlException leaves the foreach, so aspects after the failing one are not
                    // copied, and the error is recorded in br instead of being thrown.
                    SqlExceptionHandler.Analyze(ex, br);
                }

                // Complete is reached only when br holds no error from any pass of the loop,
                // including one recorded by SqlExceptionHandler.Analyze.
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return br;
        }

        /// <summary>
        /// The INSERT ... SELECT writes one new link row for each practice that the old aspect is
        /// linked to in the source domain. It keeps CulturalPracticeId, swaps in the new aspect id
        /// and stamps the current domain. For example, if the old aspect is linked to practices 3
        /// and 7, the rows (3, newId, current) and (7, newId, current) are added. If it has no
        /// links, nothing is inserted.
        /// </summary>
        private static void DuplicateAspect(Guid aspectId, Guid newAspectId, DataAccessSession<SqlDataExceptionHandler<CulturalPracticeAspect>> session)
        {
            string queryDuplicateTableRelation = @" INSERT INTO PV.CulturalPractice_Aspect (CulturalPracticeId,AspectId,DomainId)
                                                    SELECT 
                                                        PV.CulturalPractice_Aspect.CulturalPracticeId,
                                                        @NewAspectId,                                                
                                                        @DomainId
                                                FROM PV.CulturalPractice_Aspect
                                                WHERE PV.CulturalPractice_Aspect.DomainId = @LanlavikDomainId
                                                AND PV.CulturalPractice_Aspect.AspectId = @OldAspectId;";

            using (DataAccessCommand tableRelationDuplicationCommand = session.CreateSqlCommand(queryDuplicateTableRelation))
            {
                // There are two domains here: @DomainId is the target that gets stamped on the new
                // rows, and @LanlavikDomainId selects the source rows.
                tableRelationDuplicationCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                tableRelationDuplicationCommand.SetParam("@NewAspectId", newAspectId);
                tableRelationDuplicationCommand.SetParam("@OldAspectId", aspectId);
                tableRelationDuplicationCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                tableRelationDuplicationCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the distinct aspect ids of the link rows in the reference domain; an aspect
        /// linked to several practices appears once and is copied once.
        /// </summary>
        private static List<Guid> LoadAspectToDuplicate(DataAccessSession<SqlDataExceptionHandler<CulturalPracticeAspect>> session)
        {
            // If the source domain has no link rows, the list stays empty, the loop in
            // DuplicateAspects does nothing, and the session is still completed.
            List<Guid> aspectIdList = new List<Guid>();

            string queryLoadAspects = @"  SELECT DISTINCT PV.CulturalPractice_Aspect.AspectId AS AspectId
                                        FROM PV.CulturalPractice_Aspect
                                        WHERE PV.CulturalPractice_Aspect.DomainId = @LanlavikDomainId;";

            using (DataAccessCommand loadCommand = session.CreateSqlCommand(queryLoadAspects))
            {
                loadCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                using (var dreader = loadCommand.ExecuteReader())
                {
                    while (dreader.Read())
                    {
                        aspectIdList.Add(dreader.GetGuidValue("AspectId"));
                    }
                }
            }

            return aspectIdList;
        }

        /// <summary>
        /// Loads the CulturalPracticeAspect list.
        /// </summary>
        public static BusinessResult<List<CulturalPracticeAspect>> Load(FilterBase filter)
        {
            // The argument is just whether the filter asks for base data.
            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.BaseData);

            BusinessResult<List<CulturalPracticeAspect>> br = new BusinessResult<List<CulturalPracticeAspect>>();
            List<CulturalPracticeAspect> aspectList = null;
            CulturalPracticeAspect aspect = null;

            SqlDataReader sqlReader = null;

            // The sync action is read once, before any row is read. With RetreiveNewId, each item
            // keeps a null Aspect and only CulturalPracticeId is filled.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

            // @SELECT, @FROM and @WHERE are markers in the text, not SQL parameters. The command
            // runs only after CompleteCommand has passed it to SqlQueryService.CompleteQuery.
            string queryAspects = @" @SELECT PV.CulturalPractice_Aspect.CulturalPracticeId,
                                                    PV.CulturalPractice_Aspect.AspectId
                                            @FROM PV.CulturalPractice_Aspect";

            // At base-data level no domain condition is added here, so the rows are not limited to
            // the current domain by this text.
            if (filter.FilterInfoLevels != FilterInfoLevels.BaseData)
            {
                queryAspects += " @WHERE PV.CulturalPractice_Aspect.DomainId = @DomainId";
            }

            using (Connect connect = new Connect())
            {
                connect.Open();

                try
                {
                    using (SqlCommand command = connect.CreateSqlCommand(queryAspects))
                    {
                        // CompleteCommand adds the @DomainId parameter under the same condition
                        // that added the WHERE text, so the text and the parameters stay matched.
                        CompleteCommand(command, filter);

                        // Loading data...
                        using (sqlReader = command.ExecuteReader())
                        {
                            aspectList = new List<CulturalPracticeAspect>();

                            while (sqlReader.Read())
                            {
                                aspect = new CulturalPracticeAspect();
                                aspect.CulturalPracticeId = SqlQueryService.GetIntFromDataReader(sqlReader, "CulturalPracticeId");

                                if (syncAction != SyncAction.RetreiveNewId)
                                {
                                    aspect.Aspect = new Aspect();
                                    aspect.Aspect.Id = SqlQueryService.GetGuidFromDataReader(sqlReader, "AspectId");
                                }

                                aspectList.Add(aspect);
                            }
                        }

                        // Full aspects are loaded only at base-data level, when the sync filter
                        // asks for them, and when there is at least one row. In every other case
                        // each Aspect holds only its Id, or is null under RetreiveNewId.
                        if (filter.FilterInfoLevels == FilterInfoLevels.BaseData && filter.SyncFilter.LoadAspect && aspectList.Any())
                        {
                            br.Merge(LoadAspects(aspectList, connect));
                        }
                    }
                    // The list is returned even if LoadAspects recorded violations; in that case
                    // its items keep their id-only aspects.
                    br.Value = aspectList;
                }
                catch (SqlException e)
                {
                    var sqlExceptionHandler = new SqlDataExceptionHandler<CulturalPracticeAspect>();
                    sqlExceptionHandler.Analyze(e, br);
                    // After an SQL error the caller gets a null Value and the violations, never a
                    // partly filled list.
                    br.Value = null;
                    return br;
                }
            }

            return br;
        }

        /// <summary>
        /// Collects the aspect ids of the items that have a non-empty id and loads them in one
        /// AspectDalService call. It then gives each such item the loaded aspect with the same Id.
        /// Items whose id was not found keep their id-only Aspect, and items that share an id end
        /// up sharing one loaded instance.
        /// </summary>
        private static BusinessResult LoadAspects(List<CulturalPracticeAspect> culturalPracticeAspects, Connect connect)
        {
            BusinessResult<List<CulturalPracticeAspect>> br = new BusinessResult<List<CulturalPracticeAspect>>();

            List<Guid> aspectIds = culturalPracticeAspects.Where(item => item.Aspect != null && item.Aspect.Id != Guid.Empty).Select(item => item.Aspect.Id).ToList();
            if (aspectIds != null && aspectIds.Any())
            {
                var brAspect = new BusinessResult();

                AspectCollection allAspect = new AspectDalService().LoadAspects(connect, aspectIds, brAspect);
                br.Merge(brAspect);

                // If loading recorded violations, no replacement is made.
                if (!br.HasViolations())
                {
                    if (allAspect != null && allAspect.Any())
                    {
                        Aspect aspectFound;
                        foreach (var item in culturalPracticeAspects)
                        {
                            if (item.Aspect != null && item.Aspect.Id != Guid.Empty)
                            {
                                // This is a linear search for each item, so the cost grows as
                                // items times loaded aspects.
                                aspectFound = allAspect.FirstOrDefault(asp => asp.Id == item.Aspect.Id);
                                if (aspectFound != null)
                                {
                                    item.Aspect = aspectFound;
                                }
                            }
                        }
                    }
                }
            }

            return br;
        }

        /// <summary>
        /// Rebuilds the parameter list from scratch and adds the domain parameter only when Load
        /// added the matching WHERE. It then lets CompleteQuery adjust the text for the table,
        /// keyed on AspectId. The two replacements that follow widen any change-tracking fragment
        /// keyed on AspectId alone so that it also carries CulturalPracticeId. Each replacement
        /// happens only when its exact text is present.
        /// </summary>
        private static void CompleteCommand(SqlCommand command, FilterBase filter)
        {
            command.Parameters.Clear();
            if (filter.FilterInfoLevels != FilterInfoLevels.BaseData)
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            }

            SqlQueryService.CompleteQuery(command, "PV.CulturalPractice_Aspect", "AspectId");

            if (command.CommandText.Contains("CT.AspectId as CHANGE_ID"))
            {
                // For example, "CT.AspectId as CHANGE_ID" becomes two columns, CHANGE_AspectID and
                // CHANGE_CulturalPracticeID, one for each part of the link.
                command.CommandText = command.CommandText.Replace("CT.AspectId as CHANGE_ID", "CT.AspectId as CHANGE_AspectID , CT.CulturalPracticeId as CHANGE_CulturalPracticeID ");
            }

            if (command.CommandText.Contains("CT.AspectId = PV.CulturalPractice_Aspect.AspectId"))
            {
                // Adding CulturalPracticeId to the join pairs each change row with its own link
                // row, instead of with every practice linked to the same aspect.
                command.CommandText = command.CommandText.Replace("CT.AspectId = PV.CulturalPractice_Aspect.AspectId", "CT.AspectId = PV.CulturalPractice_Aspect.AspectId AND CT.CulturalPracticeId = PV.CulturalPractice_Aspect.CulturalPracticeId ");
            }
        }

        public static BusinessResult Add(List<CulturalPracticeAspect> aspectsToAdd, FilterBase filter)
        {
            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.BaseData);
            BusinessResult brResult = new BusinessResult();
            BusinessResult brAddAspects;

            // RequiresNew makes this scope independent of any ambient transaction; its work is
            // kept only if Complete is called further down.
            using (System.Transactions.TransactionScope transactionScope = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();

                    string queryAdd = @"INSERT INTO PV.CulturalPractice_Aspect
                                                    (
                                                        CulturalPracticeId, 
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
                    // All the aspects are added in one call, before any link row is inserted.
                    // Violations from that call do not stop the inserts, but they do block
                    // Complete.
                    AspectCollection aspectCollection = new AspectCollection(aspectsToAdd.Select(item => item.Aspect));
                    brAddAspects = aspectDalService.AddAspects(aspectCollection, connect);
                    brResult.Merge(brAddAspects);

                    foreach (var item in aspectsToAdd)
                    {
                        if (item != null)
                        {
                            try
                            {
                                // A new command is built for each item, and its parameters are
                                // cleared and set again each time.
                                using (SqlCommand command = connect.CreateSqlCommand(queryAdd))
                                {
                                    command.Parameters.Clear();
                                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@Id", item.CulturalPracticeId));
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@AspectId", item.Aspect.Id));
                                    SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                                    command.ExecuteNonQuery();
                                }
                            }
                            catch (SqlException e)
                            {
                                var sqlExceptionHandler = new SqlDataExceptionHandler<CulturalPracticeAspect>();
                                sqlExceptionHandler.Analyze(e, brResult);
                                // The first SQL error stops the remaining inserts, so later items
                                // are never attempted.
                                break;
                            }
                        }
                    }

                    // This check covers violations from AddAspects as well as from the link
                    // inserts.
                    if (!brResult.HasViolations())
                    {
                        transactionScope.Complete();
                    }
                }
            }

            return brResult;
        }

        /// <summary>
        /// Only the aspects are written; the link rows are left unchanged. The filter is used only
        /// for the level check.
        /// </summary>
        public static BusinessResult Update(List<CulturalPracticeAspect> aspectsToUpdate, FilterBase filter)
        {
            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.BaseData);
            var br = new BusinessResult();

            AspectCollection aspectCollection = new AspectCollection(aspectsToUpdate.Select(item => item.Aspect));
            AspectDalService aspectDalService = new AspectDalService(SyncConcept);
            aspectDalService.UpdateAspects(false, aspectCollection, default(Connect), br);

            return br;
        }

        #endregion Public Methods
    }
}
