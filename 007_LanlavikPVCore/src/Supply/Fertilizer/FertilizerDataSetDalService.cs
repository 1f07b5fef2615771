/*
 * Reads and writes rows of PV.FertilizerDataSet, each tying a fertilizer (FertilizerSupplyId) and
 * a harvest year to a set of nutrient and composition decimals, always scoped by DomainId. A load
 * builds its query text in GetLoadFertilizerDataSetQuery, binds the matching parameters in
 * CompleteParameters and maps each row in ReadFertilizerDataSet. The builder and the binder must
 * agree on when @Ids and @FarmGroupIds appear, and the reader must agree on which columns are
 * read. Sync-level loads also fetch a threshold and record the last loaded id. Inserts, updates
 * and deletes run inside a TransactionScope or DataAccessSession, record SqlExceptions in a
 * BusinessResult, and commit only while that result is still successful. Recognize looks for
 * another data set with the same harvest year and fertilizer.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Transactions;

namespace Lanlavik.PV.Core.Supply.Fertilizer
{
    /// <summary>
    ///  The class that interacts with the database for the Planning.FertilizerDataSet entity.
    /// </summary>
    public class FertilizerDataSetDalService
    {
        /// <summary>
        /// Query for updating a list of FertilizerDataSets.
        /// </summary>
        private const string UpdateFertilizerDataSetsQuery =
@"
UPDATE PV.FertilizerDataSet SET 
FertilizerSupplyId = @FertilizerSupplyId,
HarvestYearId = @HarvestYearId,
N = @N,
P2O5 = @P2O5,
K2O = @K2O,
CaO = @CaO,
MgO = @MgO,
SO3 = @SO3,
Na2O = @Na2O,
B = @B,
Cu = @Cu,
Zn = @Zn,
Mn = @Mn,
Fe = @Fe,
Mo = @Mo,
Co = @Co,
OrganicMatter = @OrganicMatter,
DryMatter = @DryMatter,
C_N = @C_N,
NH4 = @NH4,
LivestockOrigin = @LivestockOrigin
WHERE DomainId = @DomainId 
AND Id = @Id;
";

        private const string DeleteQuery = @"
DELETE
FROM PV.FertilizerDataSet
WHERE PV.FertilizerDataSet.DomainId = @DomainId 
AND PV.FertilizerDataSet.Id IN (SELECT Id FROM @FertilizerDataSetIds);
";
        private const string RecognizeQuery = @"
SELECT FDS.Id AS IdThatReplace
FROM PV.FertilizerDataSet FDS
WHERE FDS.HarvestYearId = @HarvestYearId
AND FDS.FertilizerSupplyId = @FertilizerId
AND FDS.Id <> @IdToReplace
AND FDS.DomainId = @DomainId;
";

        /// <summary>
        /// Sync concept
        /// </summary>
        public static SyncConcept SyncConcept
        {
            // Passed to SyncSqlQueryService.UseContextInQuery just before each insert, update and
            // delete command in this class executes; the load and recognize queries do not use it.
            get { return SyncConcept.FertilizerDataSet; }
        }


        /// <summary>
        /// Load a fertilizerDataSets based on a FilterFertilizerDataSet.  
        /// </summary>
        /// <param name="filter">Object that contains parameters with wich elements will be select</param>
        /// <param name="connect">The connect to the database</param>
        /// <param name="br">Object that will contain errors if an exception is throw</param>
        /// <returns>The fertilizer data sets if it was successful. Otherwise, it retuns null.</returns>
        public FertilizerDataSetCollection LoadFertilizerDataSets(FertilizerDataSetFilter filter, Connect connect, BusinessResult br)
        {
            // Stays null until the reader has been opened. The threshold failure path returns its
            // own empty collection instead.
            FertilizerDataSetCollection fertilizerDataSets = null;
#pragma warning disable CS0612 // Le type ou le membre est obsolète
            // Read once and shared by query building, parameter binding and row reading, so all
            // three agree on whether this is a Forget load that keeps ids only.
            var syncAction = SyncSqlQueryService.GetSyncAction();
#pragma warning restore CS0612 // Le type ou le membre est obsolète
            /// Acquires a serialized access to database in read only in order to load the fertilizer tables (Fertilizer, FertilizerDataSet)            
            using (DataAccessSession<SqlDataExceptionHandler<Common.Supply.Fertilizer.FertilizerDataSet>> session = new DataAccessSession<SqlDataExceptionHandler<Common.Supply.Fertilizer.FertilizerDataSet>>(connect, br))
            {
                // The query text is fixed before the command exists. CompleteParameters must then
                // add exactly the table parameter, if any, that the text refers to.
                using (DataAccessCommand cmd = session.CreateSqlCommand(GetLoadFertilizerDataSetQuery(filter, syncAction)))
                {
                    CompleteParameters(filter, syncAction, cmd);
                    // Zero means no threshold. Only sync-level loads can change it.
                    int thresholdResult = 0;
                    if (filter.FilterInfoLevels == FilterInfoLevels.Sync)
                    {
                        // A separate result collects the threshold lookup's errors, which are then
                        // merged into the caller's br so they are reported together with the load.
                        BusinessResult br1 = new BusinessResult();
                        thresholdResult = ThresholdService.GetThresholdValue(ThresholdConcept.FertilizerDataSet, connect, br1);
                        br.Merge(br1);
                        if (br.IsSuccess == false)
                        {
                            // Returning here leaves the session without Complete. The caller gets
                            // an empty collection rather than null, and the errors are in br.
                            return new FertilizerDataSetCollection();
                        }
                    }
                    // A positive threshold is handed to CompleteQuery as an extra argument; zero
                    // or a negative value uses the call without it.
                    if (thresholdResult > 0)
                    {
                        SqlQueryService.CompleteQuery(cmd, "PV.FertilizerDataSet", "Id", thresholdResult, null);
                    }
                    else
                    {
                        SqlQueryService.CompleteQuery(cmd, "PV.FertilizerDataSet", "Id", null);
                    }
                    // The reader is read to the end before the sync step below, so
                    // SaveLastEntityId sees every loaded item.
                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        fertilizerDataSets = new FertilizerDataSetCollection();
                        while (reader.Read())
                        {
                            // Each row is mapped with the same syncAction that shaped the query,
                            // so the columns read are among those selected.
                            fertilizerDataSets.Add(ReadFertilizerDataSet(syncAction, reader));
                        }

                        if (filter.FilterInfoLevels == FilterInfoLevels.Sync)
                        {
                            // Only sync loads record the last entity id. It receives the loaded
                            // items, the Id selector and the threshold used for this query.
                            SyncSqlQueryService.SaveLastEntityId(fertilizerDataSets, item => item.Id, thresholdResult);
                        }
                    }
                }

                // The session is completed only when br holds no error. This includes errors the
                // session's handler recorded and any error br already held on entry.
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
            // Returned even when br holds errors, so callers should check br rather than rely on
            // the collection alone.
            return fertilizerDataSets;
        }


        private static void CompleteParameters(Common.Supply.Fertilizer.FertilizerDataSetFilter filter, SyncAction syncAction, DataAccessCommand cmd)
        {
            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            if (filter.FilterInfoLevels == FilterInfoLevels.Sync)
            {
                if (syncAction != SyncAction.Forget)
                {
                    // Example: IdsToLoad = {A} and FarmGroupIds = {G} binds only @Ids, because in
                    // that case the query filters by id and never mentions @FarmGroupIds.
                    if (filter.SyncFilter != null && filter.SyncFilter.IdsToLoad != null && filter.SyncFilter.IdsToLoad.Any() == true)
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", filter.SyncFilter.IdsToLoad));
                        return;
                    }
                    if(filter.SyncFilter != null && filter.SyncFilter.FarmGroupIds != null && filter.SyncFilter.FarmGroupIds.Any() == true)
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", filter.SyncFilter.FarmGroupIds));
                        return;
                    }
                }                
            }
            else
            {
                // Non-sync loads ignore SyncFilter entirely; only filter.Ids narrows the result.
                if (filter.Ids != null && filter.Ids.Count > 0)
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", filter.Ids));
                }
            }
        }


        /// <summary>
        /// Reads a FertilizerDataSet from the database.
        /// </summary>
        /// <param name="reader">The reader used to read the database.</param>
        /// <returns>A fertilized dataset</returns>
        private static Common.Supply.Fertilizer.FertilizerDataSet ReadFertilizerDataSet(SyncAction syncAction, DataAccessReaderResult reader)
        {
            Common.Supply.Fertilizer.FertilizerDataSet entity = new Common.Supply.Fertilizer.FertilizerDataSet();
            // The id is the only value read for every sync action.
            entity.Id = SyncSqlQueryService.GetEntityId<Guid>(reader, "Id");
            // For Forget, only the id is filled in. HarvestYearId, FertilizerId and Description
            // keep whatever a new entity starts with.
            if (syncAction != SyncAction.Forget)
            {
                entity.HarvestYearId = SqlQueryService.GetGuidFromDataReader(reader, "HarvestYearId");
                // An empty Guid from the reader becomes null, so a row without a harvest year
                // comes back with HarvestYearId == null. Recognize later calls .Value on this
                // property.
                if (entity.HarvestYearId == Guid.Empty)
                {
                    entity.HarvestYearId = null;
                }
                entity.FertilizerId = SqlQueryService.GetGuidFromDataReader(reader, "FertilizerSupplyId");
                // A fresh Description is created for each row, so loaded entities never share a
                // nutrient object.
                entity.Description = new FertilizerComponentDataSetDescription();
                // Each of these columns falls back to 0 through the OrDefault helper, so callers
                // get 0 rather than null for them.
                entity.Description.N = SqlQueryService.GetDecimalFromDataReaderOrDefault(reader, "N", 0);
                entity.Description.P2O5 = SqlQueryService.GetDecimalFromDataReaderOrDefault(reader, "P2O5", 0);
                entity.Description.K2O = SqlQueryService.GetDecimalFromDataReaderOrDefault(reader, "K2O", 0);
                entity.Description.CaO = SqlQueryService.GetDecimalFromDataReaderOrDefault(reader, "CaO", 0);
                entity.Description.MgO = SqlQueryService.GetDecimalFromDataReaderOrDefault(reader, "MgO", 0);
                entity.Description.SO3 = SqlQueryService.GetDecimalFromDataReaderOrDefault(reader, "SO3", 0);
                entity.Description.Na2O = SqlQueryService.GetDecimalFromDataReaderOrDefault(reader, "Na2O", 0);
                entity.Description.B = SqlQueryService.GetDecimalFromDataReaderOrDefault(reader, "B", 0);
                entity.Description.Cu = SqlQueryService.GetDecimalFromDataReaderOrDefault(reader, "Cu", 0);
                entity.Description.Zn = SqlQueryService.GetDecimalFromDataReaderOrDefault(reader, "Zn", 0);
                entity.Description.Mn = SqlQueryService.GetDecimalFromDataReaderOrDefault(reader, "Mn", 0);
                entity.Description.Fe = SqlQueryService.GetDecimalFromDataReaderOrDefault(reader, "Fe", 0);
                entity.Description.Mo = SqlQueryService.GetDecimalFromDataReaderOrDefault(reader, "Mo", 0);
                entity.Description.Co = SqlQueryService.GetDecimalFromDataReaderOrDefault(reader, "Co", 0);
                entity.Description.NH4 = SqlQueryService.GetDecimalFromDataReaderOrDefault(reader, "NH4", 0);
                entity.Description.OrganicMatter = SqlQueryService.GetDecimalFromDataReaderOrDefault(reader, "OrganicMatter", 0);
                entity.Description.DryMatter = SqlQueryService.GetDecimalFromDataReaderOrDefault(reader, "DryMatter", 0);
                // LivestockOrigin is the only value in Description kept nullable. This matches
                // CreateNullableDecimalParameter on insert and update.
                entity.Description.LivestockOrigin = SqlQueryService.GetNullableDecimalFromDataReader(reader, "LivestockOrigin");
                entity.Description.C_N = SqlQueryService.GetDecimalFromDataReaderOrDefault(reader, "C_N", 0);
            }
            return entity;
        }


        /// <summary>
        /// Builds the query that loads the fertilizer data sets
        /// </summary>
        /// <param name="filter">The object filter that contains the conditions.</param>
        /// <param name="syncAction"> The synchro action that determines what type of data should be return</param>
        /// <returns>The load query.</returns>
        private static string GetLoadFertilizerDataSetQuery(FertilizerDataSetFilter filter, Common.Sync.SyncAction syncAction)
        {
            // Every branch starts from the same column list, so ReadFertilizerDataSet can read the
            // same columns whatever the filter. The @SELECT, @FROM and @WHERE markers are kept as
            // written. LoadFertilizerDataSets passes the command to SqlQueryService.CompleteQuery
            // before executing it.
            string query = @"@SELECT 
                                                        PV.FertilizerDataSet.Id,
                                                        PV.FertilizerDataSet.HarvestYearId,
                                                        PV.FertilizerDataSet.FertilizerSupplyId,
                                                        PV.FertilizerDataSet.N,
                                                        PV.FertilizerDataSet.P2O5,
                                                        PV.FertilizerDataSet.K2O,
                                                        PV.FertilizerDataSet.CaO,
                                                        PV.FertilizerDataSet.MgO,
                                                        PV.FertilizerDataSet.SO3,
                                                        PV.FertilizerDataSet.Na2O,
                                                        PV.FertilizerDataSet.B,
                                                        PV.FertilizerDataSet.Cu,
                                                        PV.FertilizerDataSet.Zn,
                                                        PV.FertilizerDataSet.Mn,
                                                        PV.FertilizerDataSet.Fe,
                                                        PV.FertilizerDataSet.Mo,
                                                        PV.FertilizerDataSet.Co,
                                                        PV.FertilizerDataSet.OrganicMatter,
                                                        PV.FertilizerDataSet.DryMatter,
                                                        PV.FertilizerDataSet.C_N,
                                                        PV.FertilizerDataSet.NH4,
                                                        PV.FertilizerDataSet.LivestockOrigin
                                                    @FROM PV.FertilizerDataSet ";
            // Non-sync loads filter only by domain and, when given, by id. No join to
            // PV.Fertilizer is added, so a data set is returned whether or not a matching
            // fertilizer row exists.
            if (filter.FilterInfoLevels != FilterInfoLevels.Sync)
            {
                query = query + @"
                        @WHERE   
                                PV.FertilizerDataSet.DomainId = @DomainId ";
                if (filter.Ids != null && filter.Ids.Count > 0)
                {
                    // The leading AND relies on the domain condition just above, so the two pieces
                    // must stay in this order.
                    query += " AND PV.FertilizerDataSet.Id IN (SELECT Id FROM @Ids) ";
                }
            }
            else if (syncAction != SyncAction.Forget)
            {
                // The inner join drops data sets whose fertilizer has no row in the same domain.
                // It also exposes PV.Fertilizer.FarmGroupId for the farm group conditions below.
                query += @" INNER JOIN PV.Fertilizer ON (PV.Fertilizer.FertilizerId = PV.FertilizerDataSet.FertilizerSupplyId AND PV.Fertilizer.DomainId = PV.FertilizerDataSet.DomainId)
                                                         @WHERE PV.FertilizerDataSet.DomainId = @DomainId ";
                // When SyncFilter is null, no further condition is added, so every joined row of
                // the domain is loaded.
                if (filter.SyncFilter != null)
                {
                    // Explicit ids take priority and skip the farm group test entirely, even when
                    // FarmGroupIds is also filled.
                    if (filter.SyncFilter.IdsToLoad != null && filter.SyncFilter.IdsToLoad.Any() == true)
                    {
                        query += " AND PV.FertilizerDataSet.Id IN (SELECT Id FROM @Ids) ";
                    }
                    else if(filter.SyncFilter.FarmGroupIds != null && filter.SyncFilter.FarmGroupIds.Any() == true)
                    {
                        // Example: FarmGroupIds = {G1, G2} loads data sets of fertilizers without
                        // a farm group, plus those of fertilizers in G1 or G2, but not those of
                        // fertilizers in G3.
                        query += " AND (PV.Fertilizer.FarmGroupId IS NULL OR PV.Fertilizer.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)) ";
                    }
                    else
                    {
                        // When a SyncFilter has neither ids nor farm groups, only data sets of
                        // fertilizers without a farm group are loaded.
                        query += " AND PV.Fertilizer.FarmGroupId IS NULL ";
                    }
                }
                
            }
            // For a sync-level Forget load, no join or condition is appended, and
            // ReadFertilizerDataSet then keeps only each row's Id.
            return query;
        }

        /// <summary>
        /// Add the fertilizers data sets in the fertilizerDataSets in the database
        /// </summary>
        /// <param name="fertilizerDataSets">List of fertilizers data sets to add.</param>
        /// <param name="fertilizerDataSetFilter">The filter to specify what to do on recognition</param>
        /// <param name="connect">The connect to the database.</param>
        /// <param name="businessResult">The object that will contain errors if an exception is throw.</param>
        public void AddFertilizerDataSets(FertilizerDataSetCollection fertilizerDataSets, FertilizerDataSetFilter fertilizerDataSetFilter, Connect connect, BusinessResult businessResult)
        {
            // A null collection or filter is rejected through ParameterHelper before any
            // transaction or connection is created.
            ParameterHelper.CheckNullParameter(fertilizerDataSets, "fertilizerDataSets");
            ParameterHelper.CheckNullParameter(fertilizerDataSetFilter, "fertilizerDataSetFilter");
            // When no result is supplied, errors go into a local one that only decides whether the
            // transaction completes; the caller cannot read them.
            if (businessResult == null)
                businessResult = new BusinessResult();

            // All inserts run in one Required scope, which joins an ambient transaction if the
            // caller has one. scope.Complete below is the only commit signal.
            using (var scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.Required))
            {
                // The connect argument is reassigned to a new Connect that this method opens and
                // disposes, so the inserts use that connection rather than the one passed in.
                using (Connect dalConnection = connect = new Connect())
                {
                    try
                    {
                        // Open sits inside the outer try, so a SqlException while opening is
                        // recorded in businessResult rather than thrown.
                        connect.Open();
                        string query =
                        @"INSERT INTO PV.FertilizerDataSet
                                                    (Id,
                                                        FertilizerSupplyId,
                                                        DomainId,
                                                        HarvestYearId,
                                                        N,
                                                        P2O5,
                                                        K2O,
                                                        CaO,
                                                        MgO,
                                                        SO3,
                                                        Na2O,
                                                        B,
                                                        Cu,
                                                        Zn,
                                                        Mn,
                                                        Fe,
                                                        Mo,
                                                        Co,
                                                        OrganicMatter,
                                                        DryMatter,
                                                        C_N,
                                                        NH4,
                                                        LivestockOrigin
                                                        )
                                                    VALUES 
                                                    (@Id,
                                                        @FertilizerSupplyId,                                                 
                                                        @DomainId,
                                                        @HarvestYearId,
                                                        @N,
                                                        @P2O5,
                                                        @K2O,
                                                        @CaO,
                                                        @MgO,
                                                        @SO3,
                                                        @Na2O,
                                                        @B,
                                                        @Cu,
                                                        @Zn,
                                                        @Mn,
                                                        @Fe,
                                                        @Mo,
                                                        @Co,
                                                        @OrganicMatter,
                                                        @DryMatter,
                                                        @C_N,
                                                        @NH4,
                                                        @LivestockOrigin
                                                        )";
                        // Null entries are skipped. The other items are inserted one by one, in
                        // collection order, each with its own command.
                        foreach (Common.Supply.Fertilizer.FertilizerDataSet fds in fertilizerDataSets)
                        {
                            if (fds != null)
                            {
                                // An item without an id gets a new Guid written back onto it, so
                                // the caller can read the generated id after the call.
                                if (fds.Id == Guid.Empty)
                                    fds.Id = Guid.NewGuid();
                                try
                                {
                                    using (SqlCommand dbCommand = connect.CreateSqlCommand(query))
                                    {
                                        dbCommand.Parameters.Clear();
                                        dbCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", fds.Id));
                                        // FertilizerId and HarvestYearId go through nullable Guid
                                        // parameters. fds.Description must be non-null, or this
                                        // item throws a NullReferenceException, which neither
                                        // catch handles.
                                        dbCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FertilizerSupplyId", fds.FertilizerId));
                                        dbCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("HarvestYearId", fds.HarvestYearId));
                                        dbCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                        dbCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("N", fds.Description.N));
                                        dbCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("P2O5", fds.Description.P2O5));
                                        dbCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("K2O", fds.Description.K2O));
                                        dbCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("CaO", fds.Description.CaO));
                                        dbCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("MgO", fds.Description.MgO));
                                        dbCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("SO3", fds.Description.SO3));
                                        dbCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("Na2O", fds.Description.Na2O));
                                        dbCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("B", fds.Description.B));
                                        dbCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("Cu", fds.Description.Cu));
                                        dbCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("Zn", fds.Description.Zn));
                                        dbCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("Mn", fds.Description.Mn));
                                        dbCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("Fe", fds.Description.Fe));
                                        dbCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("Mo", fds.Description.Mo));
                                        dbCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("Co", fds.Description.Co));
                                        dbCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("NH4", fds.Description.NH4));
                                        dbCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("OrganicMatter", fds.Description.OrganicMatter));
                                        dbCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("DryMatter", fds.Description.DryMatter));
                                        dbCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("LivestockOrigin", fds.Description.LivestockOrigin));
                                        dbCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("C_N", fds.Description.C_N));
                                        // The sync context is attached after all values are bound
                                        // and right before execution, as in
                                        // UpdateFertilizerDataSets and Delete.
                                        SyncSqlQueryService.UseContextInQuery(SyncConcept, dbCommand);
                                        dbCommand.ExecuteNonQuery();
                                    }
                                }
                                catch (SqlException ex)
                                {
                                    (new SqlDataExceptionHandler<Common.Supply.Fertilizer.FertilizerDataSet>()).Analyze(ex, businessResult);
                                    // The first failing insert stops the loop. With the failure in
                                    // businessResult, the remaining items are not attempted and
                                    // the scope is not completed.
                                    break;
                                }
                            }
                        }

                    }
                    catch (SqlException ex)
                    {
                        (new SqlDataExceptionHandler<Common.Supply.Fertilizer.FertilizerDataSet>()).Analyze(ex, businessResult);
                    }
                }
                // If businessResult already held an error from the caller, the scope is not
                // completed even when every insert succeeded.
                if (businessResult.IsSuccess)
                {
                    scope.Complete();
                }
            }
        }

        /// <summary>
        /// Update fertilizers data sets in the database.
        /// </summary>
        /// <param name="fertilizerDataSets">FertilizerDataSet to update.</param>
        /// <param name="connect">The connect to the database.</param>
        /// <param name="br">The object that will contain errors if an exception is throw.</param>
        public static void UpdateFertilizerDataSets(FertilizerDataSetCollection fertilizerDataSets, ConnectBase connect, BusinessResult br)
        {
            // Each data set is updated by its own command inside one session over the caller's
            // connection. The session commits only if br is still successful after the loop.
            using (DataAccessSession<SqlDataExceptionHandler<Common.Supply.Fertilizer.FertilizerDataSet>> session =
                new DataAccessSession<SqlDataExceptionHandler<Common.Supply.Fertilizer.FertilizerDataSet>>(connect, br))
            {
                // Null items are not skipped here, unlike in AddFertilizerDataSets. Both the item
                // and its Description are dereferenced for every column.
                foreach (Common.Supply.Fertilizer.FertilizerDataSet entityFilter in fertilizerDataSets)
                {
                    try
                    {
                        using (DataAccessCommand cmd = session.CreateSqlCommand(UpdateFertilizerDataSetsQuery))
                        {
                            // The row is matched on @Id and @DomainId. If no row matches, nothing
                            // is updated; ExecuteNonQuery's count is not checked, so br stays
                            // successful.
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", entityFilter.Id));
                            // FertilizerSupplyId and HarvestYearId are overwritten too, so an
                            // update can move a data set to another fertilizer or harvest year.
                            cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FertilizerSupplyId", entityFilter.FertilizerId));
                            cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("HarvestYearId", entityFilter.HarvestYearId));
                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("N", entityFilter.Description.N));
                            cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("P2O5", entityFilter.Description.P2O5));
                            cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("K2O", entityFilter.Description.K2O));
                            cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("CaO", entityFilter.Description.CaO));
                            cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("MgO", entityFilter.Description.MgO));
                            cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("SO3", entityFilter.Description.SO3));
                            cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("Na2O", entityFilter.Description.Na2O));
                            cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("B", entityFilter.Description.B));
                            cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("Cu", entityFilter.Description.Cu));
                            cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("Zn", entityFilter.Description.Zn));
                            cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("Mn", entityFilter.Description.Mn));
                            cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("Fe", entityFilter.Description.Fe));
                            cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("Mo", entityFilter.Description.Mo));
                            cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("Co", entityFilter.Description.Co));
                            cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("NH4", entityFilter.Description.NH4));
                            cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("OrganicMatter", entityFilter.Description.OrganicMatter));
                            cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("DryMatter", entityFilter.Description.DryMatter));
                            cmd.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("LivestockOrigin", entityFilter.Description.LivestockOrigin));
                            cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("C_N", entityFilter.Description.C_N));
                            // The sync context is attached last, after every value parameter is in
                            // place.
                            SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);
                            cmd.ExecuteNonQuery();
                        }
                    }
                    catch (SqlException ex)
                    {
                        (new SqlDataExceptionHandler<Common.Supply.Fertilizer.FertilizerDataSet>()).Analyze(ex, br);
                        // Stops at the first SqlException, once the handler has recorded it in br,
                        // so later items are not sent and the session is not completed.
                        break;
                    }
                }
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Delete list of fertilizer dataset in database
        /// </summary>
        /// <param name="fertilizerDataSetIds"> List of fertilizer dataset ids to delete </param>
        /// <param name="connect">The connect to the database</param>
        /// <param name="br">The object containing errors if an exception is throw</param>
        public static void Delete(List<Guid> fertilizerDataSetIds, ConnectBase connect, BusinessResult br)
        {
            // Unlike Add and Update, this method has no catch block of its own around the command.
            using (DataAccessSession<SqlDataExceptionHandler<Common.Supply.Fertilizer.FertilizerDataSet>> session =
                 new DataAccessSession<SqlDataExceptionHandler<Common.Supply.Fertilizer.FertilizerDataSet>>(connect, br))
            {

                using (DataAccessCommand cmd = session.CreateSqlCommand(DeleteQuery))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // All ids travel in one table-valued parameter, so a single statement removes
                    // the whole list. Ids outside the current domain match nothing, because
                    // DeleteQuery also filters on @DomainId.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertilizerDataSetIds", fertilizerDataSetIds));
                    // The sync context is attached before execution, as for the other write
                    // commands.
                    SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);
                    cmd.ExecuteNonQuery();
                }

                // If br held an error on entry, the deletion is not committed even when the
                // statement succeeded.
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Search if there is a FertilizerDataSet with same (HarvestYearId, FertilizerId) as fds
        /// </summary>
        /// <param name="fds">FertilizerDataSet to search conflicts in first level table (= not yet acknowledged)</param>
        /// <param name="connect">The connect to the database.</param>
        /// <returns>The id to replace and the id of the existing data set that replaces it, if one was found</returns>
        public static BusinessResult<RecognizeIds> Recognize(Common.Supply.Fertilizer.FertilizerDataSet fds, ConnectBase connect)
        {
            // The result is created here rather than passed in, so its errors come only from this
            // lookup.
            BusinessResult<RecognizeIds> br = new BusinessResult<RecognizeIds>();
            using (DataAccessSession<SqlDataExceptionHandler<Common.Supply.Fertilizer.FertilizerDataSet>> session =
                 new DataAccessSession<SqlDataExceptionHandler<Common.Supply.Fertilizer.FertilizerDataSet>>(connect, br))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(RecognizeQuery))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@IdToReplace", fds.Id));
                    // HarvestYearId.Value throws InvalidOperationException when the data set has
                    // no harvest year. Callers must only pass data sets that have one.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", fds.HarvestYearId.Value));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertilizerId", fds.FertilizerId));
                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        // Only the first matching row is read. Example: fds has Id A, year Y and
                        // fertilizer F, and another row B in the domain also has Y and F, so the
                        // result is IdToReplace = A and IdThatReplace = B. With no match, br.Value
                        // is left unset.
                        if (reader.Read())
                        {
                            RecognizeIds ids = new RecognizeIds();
                            ids.IdToReplace = fds.Id;
                            ids.IdThatReplace = SqlQueryService.GetGuidFromDataReader(reader, "IdThatReplace");


                            br.Value = ids;
                        }
                    }
                }

                // The session completes only when the lookup recorded no error.
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
            // Holds either the match, no value, or the errors recorded during the lookup.
            return br;
        }
    }
}
