/*
 * Reads and writes the links between fertilizing records and aspects stored in
 * PV.OADFertilizing_Aspect, always together with the aspect rows themselves through
 * AspectDalService. The duplicate path copies every link held under the reference domain into the
 * current domain, creating a fresh aspect for each source aspect inside one transaction scope. The
 * load path reads link rows and, in sync mode, can replace each placeholder aspect with the fully
 * loaded aspect. The add path inserts aspects before their link rows in its own transaction, while
 * the update path only updates the aspects. No state is shared between calls apart from the
 * constant SyncConcept.
 */
using Microsoft.Data.SqlClient;
using Lanlavik.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.BusinessFilter;
using System.Transactions;

namespace Lanlavik.PV.Core.Map.Representation
{
    public static class OADFertilizingAspectDalService
    {
        #region ================================================== SyncConcept ==================================

        /// <summary>
        /// Passed to SyncSqlQueryService when inserting links and to the AspectDalService used for
        /// updates, so both tag their work with the same concept.
        /// </summary>
        public static SyncConcept SyncConcept
        {
            get { return SyncConcept.OADFertilizingAspect; }
        }
        #endregion

        #region ================================================== Duplicate ==================================
        /// <summary>
        /// Returns an empty BusinessResult on success; a SqlException is not rethrown but recorded
        /// in the result, and the scope is then disposed without Complete. The scope option comes
        /// from the caller's connect, so the work can take part in a transaction the caller already
        /// holds.
        /// </summary>
        internal static BusinessResult DuplicateOADFertilizingAspects(Connect connect)
        {
            var result = new BusinessResult();
            Connect oADFertilizingConnect = null;

            var aspectDalService = new AspectDalService();

            using (var transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    // Paired with DisposeConnectLocal in the finally block, which receives both
                    // this connection and the caller's, so the connection is released on every
                    // path, including a failed load.
                    oADFertilizingConnect = DalHelper.GetConnectLocal(connect);

                    // The whole id list is read, and its reader closed, before the loop starts,
                    // because the loop runs further commands on the same connection and an open
                    // reader would block them.
                    var listAspectsToDuplicate = LoadAspectToDuplicate(oADFertilizingConnect);
                    foreach (var aspectToDuplicate in listAspectsToDuplicate)
                    {
                        // Each source aspect gets its own new aspect id, plus new attribute-date
                        // and harvest-date ids that are used only by the surface-aspect copy.
                        var newAspectId = Guid.NewGuid();
                        var newAttributeDateId = Guid.NewGuid();
                        var newHarvestDateId = Guid.NewGuid();

                        // Duplicate aspect and surface, point, line aspects to get a defined new AspectId
                        aspectDalService.DuplicateAspect(newAspectId, oADFertilizingConnect);

                        // Runs after DuplicateAspect, so the copied link rows point at an aspect
                        // id that has already been created within the same scope.
                        DuplicateOADFertilizingAspect(aspectToDuplicate, newAspectId, oADFertilizingConnect);

                        aspectDalService.DuplicateSurfaceAspect(aspectToDuplicate, newAspectId, newAttributeDateId, newHarvestDateId, oADFertilizingConnect);
                        aspectDalService.DuplicatePointAspect(aspectToDuplicate, newAspectId, oADFertilizingConnect);
                        aspectDalService.DuplicateLineAspect(aspectToDuplicate, newAspectId, oADFertilizingConnect);
                    }

                    // Nothing in the try block adds violations, so a finished loop completes the
                    // scope. A SqlException jumps to the catch, and the rows copied for every
                    // aspect so far are rolled back together.
                    if (!result.HasViolations())
                    {
                        transactionScope.Complete();
                    }
                }
                catch (SqlException ex)
                {
                    SqlExceptionHandler.Analyze(ex, result);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(oADFertilizingConnect, connect);
                }
            }

            return result;
        }


        /// <summary>
        /// A single INSERT ... SELECT copies every link of the old aspect in the reference domain,
        /// one new row per OADFertilizingId. For example, an aspect linked to two fertilizing ids
        /// yields two rows that both point to newAspectId under the current domain.
        /// </summary>
        private static void DuplicateOADFertilizingAspect(Guid aspectId, Guid newAspectId, Connect connect)
        {
            // Apporting DomainID because PV is using TemporaryLanlavikDomainId
            string oadFertilizingDuplicateAspect = @" INSERT INTO PV.OADFertilizing_Aspect (OADFertilizingId,AspectId,DomainId)
                                            SELECT 
                                                PV.OADFertilizing_Aspect.OADFertilizingId,
                                                @NewAspectId,                                                
                                                @DomainId
                                        FROM PV.OADFertilizing_Aspect
                                        WHERE PV.OADFertilizing_Aspect.DomainId = @LanlavikDomainId
                                        AND PV.OADFertilizing_Aspect.AspectId = @OldAspectId;";

            using (SqlCommand command = connect.CreateSqlCommand(oadFertilizingDuplicateAspect))
            {
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@NewAspectId", newAspectId));
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@OldAspectId", aspectId));
                // The new rows are written with the domain from CreateDomainIdParameter, while the
                // source rows are selected with the separate @LanlavikDomainId value.
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// AspectId to Duplicate
        /// </summary>
        /// <param name="connect"></param>
        /// <returns></returns>
        private static List<Guid> LoadAspectToDuplicate(Connect connect)
        {
            var result = new List<Guid>();


            // DISTINCT matters because an aspect linked to three fertilizing ids would otherwise
            // appear three times. It would then be duplicated three times, and each copy would
            // again receive all three links.
            string oadFertilizingCommandText = @"  SELECT DISTINCT PV.OADFertilizing_Aspect.AspectId AS AspectId
                                FROM PV.OADFertilizing_Aspect
                                WHERE PV.OADFertilizing_Aspect.DomainId = @LanlavikDomainId;";
            using (SqlCommand command = connect.CreateSqlCommand(oadFertilizingCommandText))
            {
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                using (SqlDataReader dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        result.Add(SqlQueryService.GetGuidFromDataReader(dr, "AspectId"));
                    }
                }
            }
           
            return result;
        }
        #endregion

        #region ================================================== Load ==================================
        /// <summary>
        /// Throws through CheckNullParameter on a null filter before any query runs. A SqlException
        /// yields a result whose Value is null, while success yields a collection that can be empty
        /// but is never null.
        /// </summary>
        public static BusinessResult<OADFertilizingAspectCollection> LoadOADFertilizingAspect(FilterBase filter)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");
            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.Sync);

            BusinessResult<OADFertilizingAspectCollection> result = new BusinessResult<OADFertilizingAspectCollection>();

            OADFertilizingAspectCollection oADFertilizingAspects = null;
            OADFertilizingAspect oADFertilizingAspect = null;
            SqlDataReader dr = null;

            var syncAction = SyncSqlQueryService.GetSyncAction();

            // The @SELECT, @FROM and @WHERE markers do not work as SQL on their own. They only
            // become SQL after CompleteCommand hands the command to SqlQueryService.CompleteQuery.
            string oADFertilizingPlaceCommandText = @" @SELECT PV.OADFertilizing_Aspect.OADFertilizingId,
                                                    PV.OADFertilizing_Aspect.AspectId
                                            @FROM PV.OADFertilizing_Aspect";

            // This condition must stay in step with the one in CompleteCommand. The clause uses
            // @DomainId, and that parameter is added only when the filter is not a sync filter.
            if (filter.FilterInfoLevels != FilterInfoLevels.Sync)
            {
                oADFertilizingPlaceCommandText += " @WHERE PV.OADFertilizing_Aspect.DomainId = @DomainId";
            }

            using (Connect connect = new Connect())
            {
                connect.Open();
                try
                {
                    using (SqlCommand oADFertilizingAspectCommand = connect.CreateSqlCommand(oADFertilizingPlaceCommandText))
                    {

                        CompleteCommand(oADFertilizingAspectCommand, filter);

                        using (dr = oADFertilizingAspectCommand.ExecuteReader())
                        {
                            oADFertilizingAspects = new OADFertilizingAspectCollection();
                            while (dr.Read())
                            {
                                oADFertilizingAspect = new OADFertilizingAspect();

                                oADFertilizingAspect.OADFertilizingId = SqlQueryService.GetGuidFromDataReader(dr, "OADFertilizingId");
                                // With SyncDependingIds each item carries only its
                                // OADFertilizingId. Aspect stays null, so LoadAspects later finds
                                // no ids to load for it.
                                if (syncAction != SyncAction.SyncDependingIds)
                                {
                                    oADFertilizingAspect.Aspect = new Aspect { Id = SqlQueryService.GetGuidFromDataReader(dr, "AspectId") };
                                }

                                oADFertilizingAspects.Add(oADFertilizingAspect);
                            }
                        }

                        // Full aspects are loaded only for a sync filter that asks for them and
                        // only when at least one row was read, which saves a second query
                        // otherwise.
                        if (filter.FilterInfoLevels == FilterInfoLevels.Sync &&
                            filter.SyncFilter.LoadAspect &&
                           oADFertilizingAspects.IsNotNullOrEmpty()
                               )
                        {
                            // Only the violations matter here: LoadAspects swaps the Aspect of
                            // each item in place, so the collection assigned below already holds
                            // the loaded aspects.
                            result.Merge(LoadAspects(oADFertilizingAspects, connect));
                        }
                    }
                    result.Value = oADFertilizingAspects;
                }
                catch (SqlException ex)
                {
                    new SqlDataExceptionHandler<OADFertilizingAspect>().Analyze(ex, result);
                    result.Value = null;
                    return result;
                }
            }

            return result;
        }

        /// <summary>
        /// Gathers the non-empty aspect ids, loads them with one call on the caller's connection,
        /// then replaces each id-only placeholder with the loaded aspect that has the same id.
        /// Placeholders with no match keep their bare id, and Value is set only when the load
        /// succeeded and returned aspects.
        /// </summary>
        private static BusinessResult<OADFertilizingAspectCollection> LoadAspects(OADFertilizingAspectCollection oADFertilizingAspects, Connect connect)
        {
            BusinessResult<OADFertilizingAspectCollection> result = new BusinessResult<OADFertilizingAspectCollection>();

            var aspectIds = oADFertilizingAspects
                    .Where(item => item.Aspect != null && item.Aspect.Id != Guid.Empty)
                    .Select(item => item.Aspect.Id)
                    .ToList();

            if (aspectIds != null && aspectIds.Any())
            {
                BusinessResult loadAspectBusinessResult = new BusinessResult();
                var aspects = new AspectDalService().LoadAspects(connect, aspectIds, loadAspectBusinessResult);

                result.Merge(loadAspectBusinessResult);

                if (!loadAspectBusinessResult.HasViolations()
                    && aspects != null
                    && aspects.Any())
                {
                    foreach (var item in oADFertilizingAspects)
                    {
                        if (item.Aspect != null && item.Aspect.Id != Guid.Empty)
                        {
                            // This is a linear search per item, so the work grows with the item
                            // count times the loaded aspect count.
                            Aspect aspect = aspects.FirstOrDefault(asp => asp.Id == item.Aspect.Id);
                            if (aspect != null)
                            {
                                item.Aspect = aspect;
                            }
                        }
                    }
                    result.Value = oADFertilizingAspects;
                }
            }

            return result;
        }

        /// <summary>
        /// Resets any parameters and then lets CompleteQuery finish the text, after which two
        /// pieces of its output are rewritten for this table's two-column key.
        /// </summary>
        private static void CompleteCommand(SqlCommand oADFertilizingAspectCommand, FilterBase filter)
        {
            oADFertilizingAspectCommand.Parameters.Clear();
            if (filter.FilterInfoLevels != FilterInfoLevels.Sync)
                oADFertilizingAspectCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

            SqlQueryService.CompleteQuery(oADFertilizingAspectCommand, "PV.OADFertilizing_Aspect", "AspectId");
            // The change-tracking select, keyed only on AspectId, is widened so that each change
            // row also reports the OADFertilizingId of the link it belongs to.
            if (oADFertilizingAspectCommand.CommandText.Contains("CT.AspectId as CHANGE_ID"))
            {
                oADFertilizingAspectCommand.CommandText = oADFertilizingAspectCommand.CommandText.Replace(
                   "CT.AspectId as CHANGE_ID",
                   "CT.AspectId as CHANGE_AspectID , CT.OADFertilizingId as CHANGE_OADFertilizingID ");
            }
            // Adding the OADFertilizingId match makes each change row join only its own link.
            // Without it, a change would match every link that shares the aspect, for example both
            // links of an aspect used by two fertilizing records.
            if (oADFertilizingAspectCommand.CommandText.Contains("CT.AspectId = PV.OADFertilizing_Aspect.AspectId"))
            {
                oADFertilizingAspectCommand.CommandText = oADFertilizingAspectCommand.CommandText.Replace(
                    "CT.AspectId = PV.OADFertilizing_Aspect.AspectId",
                    "CT.AspectId = PV.OADFertilizing_Aspect.AspectId AND CT.OADFertilizingId = PV.OADFertilizing_Aspect.OADFertilizingId ");
            }
        }
        #endregion

        #region ================================================== Add ==================================

        /// <summary>
        /// Always opens a RequiresNew scope, so this work commits or rolls back on its own, apart
        /// from any surrounding transaction. The filter only feeds the sync check, and a null
        /// filter would fail on that check's property access.
        /// </summary>
        public static BusinessResult AddOADFertilizingAspects(OADFertilizingAspectCollection oADFertilizingAspects, FilterBase oADFertilizingAspectFilter)
        {
            ParameterHelper.CheckNullParameter(oADFertilizingAspects, "OADFertilizingApects");
            SyncSqlQueryService.CheckSyncNullParameter(oADFertilizingAspectFilter.FilterInfoLevels == FilterInfoLevels.Sync);

            BusinessResult result = new BusinessResult();


            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();

                    string oADFertilizingPlaceCommandText = @"INSERT INTO PV.OADFertilizing_Aspect
                                                    (
                                                        OADFertilizingId, 
                                                        AspectId,
                                                        DomainId
                                                    )
                                                    VALUES
                                                    (
                                                        @Id,
                                                        @AspectId,
                                                        @DomainId
                                                    );";

                    // Add Aspect
                    var aspectDalService = new AspectDalService();
                    // The aspects are added before any link row, so each link inserted below can
                    // refer to an aspect that already exists on this connection.
                    var aspectCollection = new AspectCollection(oADFertilizingAspects.Select(item => item.Aspect));

                    var addAspectResult = aspectDalService.AddAspects(aspectCollection, connect);
                    // Violations from adding aspects do not stop the link inserts, but they still
                    // keep the scope from completing, so nothing is committed.
                    result.Merge(addAspectResult);

                    // Add OADFertilizingAspect Association
                    foreach (var oADFertilizingAspect in oADFertilizingAspects)
                    {
                        if (oADFertilizingAspect != null)
                        {
                            try
                            {
                                using (SqlCommand oADFertilizingAspectCommand = connect.CreateSqlCommand(oADFertilizingPlaceCommandText))
                                {
                                    oADFertilizingAspectCommand.Parameters.Clear();
                                    oADFertilizingAspectCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    oADFertilizingAspectCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", oADFertilizingAspect.OADFertilizingId));
                                    oADFertilizingAspectCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@AspectId", oADFertilizingAspect.Aspect.Id));
                                    // Every insert command carries the sync context for this
                                    // concept before it runs.
                                    SyncSqlQueryService.UseContextInQuery(SyncConcept, oADFertilizingAspectCommand);

                                    oADFertilizingAspectCommand.ExecuteNonQuery();
                                }
                            }
                            catch (SqlException ex)
                            {
                                new SqlDataExceptionHandler<OADFertilizingAspect>().Analyze(ex, result);
                                // The first failing insert ends the loop. Its violation blocks
                                // Complete, which rolls back the aspects and every link inserted
                                // earlier.
                                break;
                            }
                        }
                    }

                    if (!result.HasViolations())
                        transactionScope.Complete();
                }
            }

            return result;
        }
        #endregion

        #region ================================================== Update ==================================

        /// <summary>
        /// Updates only the aspects of the given items; link rows are left as they are. The connect
        /// argument is null and no scope is opened here, so the connection and any transaction are
        /// left to AspectDalService, and violations are written straight into result.
        /// </summary>
        public static BusinessResult UpdateOADFertilizingAspects(OADFertilizingAspectCollection oADFertilizingAspects, FilterBase oADFertilizingAspectFilter)
        {
            ParameterHelper.CheckNullParameter(oADFertilizingAspects, nameof(oADFertilizingAspects));
            SyncSqlQueryService.CheckSyncNullParameter(oADFertilizingAspectFilter.FilterInfoLevels == FilterInfoLevels.Sync);

            var result = new BusinessResult();

            var aspectCollection = new AspectCollection(oADFertilizingAspects.Select(item => item.Aspect));
            new AspectDalService(SyncConcept).UpdateAspects(false, aspectCollection, (Connect)null, result);

            return result;
        }
        #endregion
    }
}
