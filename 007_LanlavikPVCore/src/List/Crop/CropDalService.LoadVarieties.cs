/*
 * Deletes growth stages and loads and updates varieties against the PV tables. Each method takes
 * an optional Connect: when it is null the method opens its own connection and disposes it
 * afterwards, otherwise it works on the caller's connection. DeleteGrowthStages runs in a
 * TransactionScope. It deletes only the stages that no action support references. Stages still in
 * use get a warning and are moved to the end of their species' ordering. The variety loaders build
 * SQL from the filter, map rows onto Variety objects and, when synchronizing, record the last id
 * read and can attach full Aspect objects. UpdateVarieties runs inside a DataAccessSession and
 * applies aspect, harvest, variety and seed updates in sequence, stopping as soon as
 * businessResult stops being successful.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

namespace Lanlavik.PV.Core.List.Crop
{
    /// <summary>
    /// Dal service for crop entities.
    /// </summary>
    public partial class CropDalService
    {
        #region Growth stage

        /// <summary>
        /// Delete growth stages
        /// </summary>
        /// <param name="growthStageIds">The ids of the growth stages to delete</param>
        /// <param name="growthStageFilter">The GrowthStageFilter</param>
        /// <param name="connect">The connect, can be null</param>
        /// <param name="businessResult">The business result</param>
        public static void DeleteGrowthStages(IEnumerable<Guid> growthStageIds, GrowthStageFilter growthStageFilter, Connect connect, BusinessResult businessResult)
        {
            // Check parameters
            ParameterHelper.CheckNullParameter(growthStageIds, "growthStageIds");
            ParameterHelper.CheckNullParameter(growthStageFilter, "growthStageFilter");
            SyncSqlQueryService.CheckSyncNullParameter(growthStageFilter.FilterInfoLevels == FilterInfoLevels.Synchronization);

            string dataCheckQuery;
            SqlCommand sqlCommand;
            List<Guid> actionSupportGrowthStageIds = null;
            GrowthStage growthStage = null;

            // An empty id list returns before any transaction or connection is created, so nothing
            // is read or written and businessResult is left unchanged.
            if (!growthStageIds.Any())
            {
                return;
            }

            // With a caller's connection the scope uses Required and joins any transaction the
            // caller already has open; with no connection it uses RequiresNew, so this delete
            // commits or rolls back on its own.
            TransactionScopeOption transactionScopeOption = TransactionScopeOption.Required;

            bool connectNeedClose = false;
            if (connect == null)
            {
                transactionScopeOption = TransactionScopeOption.RequiresNew;
            }

            // If the scope is disposed without Complete being called, every update and delete
            // issued inside it is rolled back.
            using (TransactionScope transactionScope = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(transactionScopeOption))
            {
                try
                {
                    // connectNeedClose records that this method created the connection, so only a
                    // connection opened here is disposed; a caller's connection is left open.
                    if (connect == null)
                    {
                        connect = new Connect();
                        connect.Open();
                        connectNeedClose = true;
                    }

                    // Check used growth stages
                    dataCheckQuery = "SELECT PV.ActionSupport.GrowthStageId" +
                                                " FROM PV.ActionSupport" +
                                                " WHERE PV.ActionSupport.GrowthStageId IN (SELECT Id FROM @growthStageIds)" +
                                                " AND PV.ActionSupport.DomainId = @DomainId;";
                    using (sqlCommand = connect.CreateSqlCommand(dataCheckQuery))
                    {
                        sqlCommand.Parameters.Clear();
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@growthStageIds", growthStageIds));
                        using (SqlDataReader dataReader = sqlCommand.ExecuteReader())
                        {
                            // The list is created before reading, so when no rows match it is
                            // empty rather than null and the Except call below still works.
                            actionSupportGrowthStageIds = new List<Guid>();
                            while (dataReader.Read())
                            {
                                // A GrowthStage carrying only its Id serves as the key into
                                // EntitiesRef, so the usage warning is attached to that stage.
                                growthStage = new GrowthStage();
                                growthStage.Id = SqlQueryService.GetGuidFromDataReader(dataReader, "GrowthStageId");
                                if (!actionSupportGrowthStageIds.Contains(growthStage.Id))
                                {
                                    businessResult.EntitiesRef[growthStage].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Warning);
                                    actionSupportGrowthStageIds.Add(growthStage.Id);
                                }
                            }
                        }
                    }

                    // Update after delete used growth stages
                    if (actionSupportGrowthStageIds != null && actionSupportGrowthStageIds.Count > 0)
                    {
                        string dataUpdateQuery = " UPDATE PV.GrowthStage" +
                                                                "        SET PV.GrowthStage.GrowthStageOrder = " +
                                                                "               (SELECT MAX(GrowthStageOrder)" +
                                                                "               FROM PV.GrowthStage" +
                                                                "               WHERE DomainId = @DomainId AND BotanicalSpeciesId = " +
                                                                "                   (Select BotanicalSpeciesId From PV.GrowthStage" +
                                                                "                   Where DomainId = @DomainId and Id = @GrowthStageId)" +
                                                                "               ) + 1" +
                                                                "           WHERE PV.GrowthStage.Id = @GrowthStageId" +
                                                                "           AND PV.GrowthStage.DomainId = @DomainId;";

                        // Each id gets its own statement because the subquery takes the maximum
                        // for that stage's own species, and each update raises the maximum seen by
                        // the next. Two used stages of the same species therefore become 6 and
                        // then 7.
                        foreach (Guid growthStageId in actionSupportGrowthStageIds)
                        {
                            using (sqlCommand = connect.CreateSqlCommand(dataUpdateQuery))
                            {
                                sqlCommand.Parameters.Clear();
                                sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@GrowthStageId", growthStageId));
                                SyncSqlQueryService.UseContextInQuery(GrowthStageSyncConcept, sqlCommand);
                                sqlCommand.ExecuteNonQuery();
                            }
                        }
                    }

                    // Except removes the used ids and also removes duplicates, so the input {A, B,
                    // B, C} with B in use gives {A, C}.
                    List<Guid> unusedGrowthStageIds = growthStageIds.Except(actionSupportGrowthStageIds).ToList();
                    if (unusedGrowthStageIds.Count > 0)
                    {
                        // The delete is limited to the current domain through @DomainId, so ids
                        // belonging to another domain are not removed.
                        dataCheckQuery = "DELETE PV.GrowthStage " +
                                                        "        FROM PV.GrowthStage " +
                                                        "        WHERE PV.GrowthStage.Id IN (SELECT Id FROM @unusedGrowthStageIds) " +
                                                        "        AND DomainId = @DomainId;";
                        using (sqlCommand = connect.CreateSqlCommand(dataCheckQuery))
                        {
                            sqlCommand.Parameters.Clear();
                            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@unusedGrowthStageIds", unusedGrowthStageIds));
                            SyncSqlQueryService.UseContextInQuery(GrowthStageSyncConcept, sqlCommand);
                            sqlCommand.ExecuteNonQuery();
                        }
                    }

                    // Usage warnings on their own do not block the commit. Any other violation in
                    // businessResult prevents Complete, including one that was already recorded
                    // before this call, and the scope then rolls back.
                    if (businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count == 0)
                    {
                        transactionScope.Complete();
                    }
                    // The connection is disposed here on the success path. When a SqlException is
                    // thrown, it is disposed in the catch below.
                    if (connectNeedClose)
                    {
                        connect.Dispose();
                    }
                }
                catch (SqlException sqlEx)
                {
                    // The SQL error is recorded in businessResult and is not rethrown. Complete
                    // was not reached, so the scope rolls back and the method returns normally.
                    new SqlDataExceptionHandlerGrowthStage().Analyze(sqlEx, businessResult);
                    if (connectNeedClose)
                    {
                        connect.Dispose();
                    }
                }
            }
        }

        #endregion

        #region Variety

        /// <summary>
        /// Load varieties according to criterion
        /// </summary>
        /// <param name="varietyFilter">A variety filter</param>
        /// <param name="connect">Connect (can be null)</param>
        /// <param name="businessResult">The business result</param>
        /// <returns>Collection of Variety</returns>
        public VarietyCollection LoadVarieties(VarietyFilter varietyFilter, Connect connect, BusinessResult businessResult)
        {
            // Check parameters
            ParameterHelper.CheckNullParameter(varietyFilter, "varietyFilter");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");
            // Outside synchronization a botanical species id is required; synchronization loads
            // may cover every species.
            if (varietyFilter.FilterInfoLevels != FilterInfoLevels.Synchronization)
            {
                ParameterHelper.CheckNullParameter(varietyFilter.BotanicalSpeciesId, "varietyFilter.BotanicalSpeciesId");
            }
            SyncSqlQueryService.CheckSyncNullParameter(varietyFilter.FilterInfoLevels == FilterInfoLevels.Synchronization);
            VarietyCollection varieties = null;
            string selectQuery;
            Connect connectLocal = null;
            // The sync action is read once before the rows are read; with Delete, only ids are
            // read from each row.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();
            BusinessResult aspectBusinessResult;
            int synchroUID = 0;

            // connectLocal is paired with the caller's connect in the finally block, which passes
            // both to DalHelper.DisposeConnectLocal.
            connectLocal = DalHelper.GetConnectLocal(connect);
            // The @SELECT, @FROM and @WHERE markers are not plain SQL; the text is passed through
            // SqlQueryService.CompleteQuery on the command before it runs. The join also accepts
            // Harvest rows whose DomainId is NULL, as well as rows in the variety's own domain.
            selectQuery = " @SELECT" +
                                        "        PV.Variety.VarietyId," +
                                        "        PV.Variety.NationalVarietyId," +
                                        "        PV.Variety.Code," +
                                        "        PV.Variety.IsVisible," +
                                        "        PV.Variety.SiexCode," +
                                        "        PV.Variety.AspectId," +
                                        "        PV.Variety.DefaultPACSpecificationId," +
                                        "        PV.Harvest.Name," +
                                        "        PV.Harvest.BotanicalSpeciesId" +
                                        " @FROM" +
                                        "        PV.Variety " +
                                        " INNER JOIN PV.Harvest ON (PV.Variety.VarietyId = PV.Harvest.Id AND (PV.Variety.DomainId = PV.Harvest.DomainId OR PV.Harvest.DomainId IS NULL)) ";
            // The line break puts the @WHERE marker at the start of its own line in the query
            // text.
            selectQuery += "\r\n" + "@WHERE PV.Variety.DomainId = @DomainId ";

            if (varietyFilter.FilterInfoLevels != FilterInfoLevels.Synchronization)
            {
                selectQuery += " AND PV.Harvest.BotanicalSpeciesId = @BotanicalSpeciesId ";
                if (varietyFilter.DisplayOnlyVisibleInList)
                {
                    selectQuery += " AND PV.Variety.IsVisible = 1";
                }
                else
                {
                    // This condition accepts 1, 0 and NULL, so it places no restriction on
                    // IsVisible and simply lets hidden varieties through.
                    selectQuery += " AND (PV.Variety.IsVisible = 1 OR PV.Variety.IsVisible = 0 OR PV.Variety.IsVisible IS NULL) ";
                }
            }
            else
            {
                // In synchronization the id list and the species filter are both optional; a
                // BotanicalSpeciesId of 0 means every species.
                if (varietyFilter.SyncFilter != null && varietyFilter.SyncFilter.IdsToLoad != null && varietyFilter.SyncFilter.IdsToLoad.Count > 0)
                {
                    selectQuery += " AND PV.Variety.VarietyId IN (SELECT id FROM @VarietyIds) ";
                }
                if (varietyFilter.BotanicalSpeciesId != 0)
                {
                    selectQuery += " AND PV.Harvest.BotanicalSpeciesId = @BotanicalSpeciesId ";
                }
            }

            // Name is matched by exact equality, not by pattern.
            if (!String.IsNullOrEmpty(varietyFilter.Name))
            {
                selectQuery += " AND PV.Harvest.Name = @Name ";
            }
            // Both null and Guid.Empty skip the national id filter.
            if (varietyFilter.NationalId != null && varietyFilter.NationalId != Guid.Empty)
            {
                selectQuery += " AND PV.Variety.NationalVarietyId = @NationalId ";
            }

            selectQuery += ";";

            try
            {
                using (SqlCommand sqlCommand = connectLocal.CreateSqlCommand(selectQuery))
                {
                    // LoadFromReferential switches @DomainId from the current domain to the
                    // Lanlavik referential domain; the WHERE clause itself does not change.
                    if (varietyFilter.LoadFromReferential)
                    {
                        sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                    }
                    else
                    {
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    }
                    // These parameter blocks mirror the conditions that built the clauses above,
                    // so each clause added gets its parameter. Any change to one set of conditions
                    // has to be made to the other as well.
                    if (varietyFilter.FilterInfoLevels != FilterInfoLevels.Synchronization)
                    {
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@BotanicalSpeciesId", varietyFilter.BotanicalSpeciesId));
                    }
                    else
                    {
                        if (varietyFilter.SyncFilter != null && varietyFilter.SyncFilter.IdsToLoad != null && varietyFilter.SyncFilter.IdsToLoad.Count > 0)
                        {
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@VarietyIds", varietyFilter.SyncFilter.IdsToLoad));
                        }
                        if (varietyFilter.BotanicalSpeciesId != 0)
                        {
                            sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@BotanicalSpeciesId", varietyFilter.BotanicalSpeciesId));
                        }
                    }
                    if (!String.IsNullOrEmpty(varietyFilter.Name))
                    {
                        sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", varietyFilter.Name));
                    }
                    if (varietyFilter.NationalId != null && varietyFilter.NationalId != Guid.Empty)
                    {
                        sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@NationalId", varietyFilter.NationalId));
                    }

                    // Only a synchronization load across all species reads the
                    // BotanicalVarietySQLVersion threshold into synchroUID. Otherwise synchroUID
                    // stays 0 for SaveLastEntityId below.
                    if (varietyFilter.FilterInfoLevels == FilterInfoLevels.Synchronization && varietyFilter.BotanicalSpeciesId == 0)
                    {
                        BusinessResult businessResultSynchroUID = new BusinessResult();
                        synchroUID = ThresholdService.GetThresholdValue(ThresholdConcept.BotanicalVarietySQLVersion, connectLocal, businessResultSynchroUID);
                        businessResult.Merge(businessResultSynchroUID);
                        // The check covers every violation in businessResult, including any the
                        // caller passed in, not only the threshold's. On null return the finally
                        // block still releases the connection.
                        if (businessResult.HasViolations())
                        {
                            return null;
                        }
                        SqlQueryService.CompleteQuery(sqlCommand, "PV.Variety", "VarietyId", synchroUID);
                    }
                    else
                    {
                        SqlQueryService.CompleteQuery(sqlCommand, "PV.Variety", "VarietyId");
                    }

                    using (SqlDataReader dataReader = sqlCommand.ExecuteReader())
                    {
                        // The collection is created only once the query has run. A null return
                        // therefore means a SQL error or threshold violation, while an empty
                        // collection means no matching rows.
                        varieties = new VarietyCollection();
                        while (dataReader.Read())
                        {
                            Variety variety = new Variety();
                            variety.Id = SyncSqlQueryService.GetEntityId<Guid>(dataReader, "VarietyId");
                            // For a delete sync action only Id is filled in; the other properties
                            // keep their defaults and Aspect stays null.
                            if (syncAction != SyncAction.Delete)
                            {
                                variety.BotanicalSpeciesId = SqlQueryService.GetIntFromDataReader(dataReader, "BotanicalSpeciesId");
                                variety.Code = SqlQueryService.GetStringFromDataReader(dataReader, "Code");
                                variety.IsVisible = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsVisible");
                                variety.Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name");
                                variety.NationalId = SqlQueryService.GetGuidFromDataReader(dataReader, "NationalVarietyId");
                                variety.DefaultPACSpecificationId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "DefaultPACSpecificationId");

                                // At this point Aspect carries only its Id; full aspects are
                                // loaded further down, and only when synchronizing with LoadAspect
                                // set.
                                variety.CuadernoInfo = new VarietyCuadernoInfo();
                                variety.CuadernoInfo.SiexCode = SqlQueryService.GetStringFromDataReader(dataReader, "SiexCode");

                                variety.Aspect = new Aspect();
                                variety.Aspect.Id = SqlQueryService.GetGuidFromDataReader(dataReader, "AspectId");

                            }
                            varieties.Add(variety);
                        }

                        // All loaded varieties are passed together with synchroUID, which is 0
                        // unless the threshold branch ran.
                        if (varietyFilter.FilterInfoLevels == FilterInfoLevels.Synchronization)
                        {
                            // Save the last ID fetched for our SyncSync
                            SyncSqlQueryService.SaveLastEntityId<Variety, Guid>(varieties, item => item.Id, synchroUID);
                        }
                    }

                    if (varietyFilter.FilterInfoLevels == FilterInfoLevels.Synchronization && varietyFilter.SyncFilter != null && varietyFilter.SyncFilter.LoadAspect)
                    {
                        // Varieties with a null Aspect, such as delete rows, or an empty aspect id
                        // are skipped. Varieties that share an aspect contribute its id more than
                        // once.
                        List<Guid> aspectIds = varieties.Where(item => item.Aspect != null && (item.Aspect.Id != Guid.Empty)).Select(item => item.Aspect.Id).ToList();

                        if (aspectIds != null && aspectIds.Any())
                        {
                            AspectDalService aspectDalService = new AspectDalService();
                            AspectCollection aspects = null;

                            aspectBusinessResult = new BusinessResult();

                            // Load Aspects
                            aspects = aspectDalService.LoadAspects(connectLocal, aspectIds, aspectBusinessResult);

                            // Aspect errors reach the caller's result but do not turn the return
                            // value into null; the varieties are then returned with id-only
                            // aspects.
                            businessResult.Merge(aspectBusinessResult);

                            if (!aspectBusinessResult.HasViolations() && aspects != null && aspects.Any())
                            {
                                foreach (Variety item in varieties)
                                {
                                    if (item.Aspect != null && item.Aspect.Id != Guid.Empty)
                                    {
                                        // This is a linear search for each variety, so n varieties
                                        // and m aspects cost about n times m comparisons. A
                                        // variety whose aspect was not returned keeps its id-only
                                        // placeholder.
                                        Aspect aspect = aspects.FirstOrDefault(asp => asp.Id == item.Aspect.Id);
                                        if (aspect != null)
                                        {
                                            item.Aspect = aspect;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (SqlException sqlEx)
            {
                // On any SQL error the partly filled collection is discarded and null is returned,
                // with the error recorded in businessResult.
                new SqlDataExceptionHandlerVariety().Analyze(sqlEx, businessResult);
                return null;
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }

            return varieties;
        }

        /// <summary>
        /// Load variety according to criterion
        /// </summary>
        /// <param name="codeGNIS">The GNIS code of the variety</param>
        /// <param name="loadFromReferential">Indique si on charge depuis le référentiel</param>
        /// <param name="connect">Connect (can be null)</param>
        /// <param name="businessResult">The business result</param>
        /// <returns>Collection of Variety</returns>
        public VarietyCollection LoadVarieties(string codeGNIS, bool loadFromReferential, Connect connect, BusinessResult businessResult)
        {
            // Check parameters
            ParameterHelper.CheckNullParameter(codeGNIS, "codeGNIS");

            VarietyCollection varieties = null;
            string selectQuery;
            Connect connectLocal = null;

            // When businessResult is null a local one is used, so the caller cannot see the
            // recorded SQL errors; only the null return shows that the load failed.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            connectLocal = DalHelper.GetConnectLocal(connect);
            // Unlike the filter overload, this query has no markers and is run as written, and its
            // join has no domain condition on PV.Harvest. Several varieties can match one code
            // within a domain, so a collection is returned.
            selectQuery = "SELECT PV.Variety.VarietyId,\r\n" +
                                        "       PV.Variety.NationalVarietyId,\r\n" +
                                        "       PV.Variety.AspectId,\r\n" +
                                        "       PV.Variety.Code,\r\n" +
                                        "       PV.Variety.IsVisible,\r\n" +
                                        "       PV.Variety.DefaultPACSpecificationId,\r\n" +
                                        "       PV.Harvest.Name,\r\n" +
                                        "       PV.Harvest.BotanicalSpeciesId\r\n" +
                                        "FROM PV.Variety \r\n" +
                                        "INNER JOIN PV.Harvest ON (PV.Variety.VarietyId = PV.Harvest.Id) \r\n" +
                                        "WHERE (PV.Variety.Code = @CodeGNIS AND PV.Variety.DomainId=@DomainId)";
            try
            {
                using (SqlCommand sqlCommand = connectLocal.CreateSqlCommand(selectQuery))
                {
                    sqlCommand.Parameters.Clear();
                    sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@CodeGNIS", codeGNIS));
                    // As in the filter overload, the referential flag only chooses which domain id
                    // is bound to @DomainId.
                    if (loadFromReferential)
                    {
                        sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                    }
                    else
                    {
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    }

                    using (SqlDataReader dataReader = sqlCommand.ExecuteReader())
                    {
                        varieties = new VarietyCollection();
                        while (dataReader.Read())
                        {
                            Variety variety = new Variety();
                            variety.Id = SyncSqlQueryService.GetEntityId<Guid>(dataReader, "VarietyId");
                            variety.BotanicalSpeciesId = SqlQueryService.GetIntFromDataReader(dataReader, "BotanicalSpeciesId");
                            variety.Code = SqlQueryService.GetStringFromDataReader(dataReader, "Code");
                            variety.IsVisible = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsVisible");
                            variety.Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name");
                            variety.NationalId = SqlQueryService.GetGuidFromDataReader(dataReader, "NationalVarietyId");
                            variety.DefaultPACSpecificationId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "DefaultPACSpecificationId");
                            // Aspect is created only for a non-empty aspect id and otherwise stays
                            // null. The filter overload, by contrast, always creates an Aspect
                            // outside delete syncs.
                            Guid aspectId = SqlQueryService.GetGuidFromDataReader(dataReader, "AspectId");
                            if (!GuidHelper.IsNullOrEmpty(aspectId))
                            {
                                variety.Aspect = new Aspect();
                                variety.Aspect.Id = aspectId;
                            }

                            varieties.Add(variety);
                        }
                    }
                }
            }
            catch (SqlException sqlEx)
            {
                // A SQL error yields null and is recorded in businessResult, or in the local
                // result when none was passed.
                new SqlDataExceptionHandlerVariety().Analyze(sqlEx, businessResult);
                return null;
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }
            return varieties;
        }

        /// <summary>
        /// Update varieties
        /// </summary>
        /// <param name="varieties">The collection of varieties</param>
        /// <param name="varietyFilter">A variety filter</param>
        /// <param name="connect">Connect (can be null)</param>
        /// <param name="businessResult">The business result</param>
        public void UpdateVarieties(VarietyCollection varieties, VarietyFilter varietyFilter, Connect connect, BusinessResult businessResult)
        {
            // Check parameters
            ParameterHelper.CheckNullParameter(varieties, "varieties");
            ParameterHelper.CheckNullParameter(varietyFilter, "varietyFilter");

            SyncSqlQueryService.CheckSyncNullParameter(varietyFilter.FilterInfoLevels == FilterInfoLevels.Synchronization);


            // A null businessResult is replaced locally, so the success checks below still work
            // even though the caller cannot see the outcome.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            Connect connectLocal = DalHelper.GetConnectLocal(connect);
            // The session is built over connectLocal and businessResult, with
            // SqlDataExceptionHandlerVariety as its type argument. It is completed only at the
            // end, and every early return leaves the using block without calling Complete.
            using (var session = new DataAccessSession<SqlDataExceptionHandlerVariety>(connectLocal, businessResult))
            {
                IEnumerable<Variety> varietyWithAspect = null;

                // If the caller's result already holds a failure, nothing is read or written.
                if (!businessResult.IsSuccess)
                {
                    return;
                }

                // ASSOCIATED VARIETIES
                List<Guid> associatedVarietiesIds = new CommonRuleService().GetExistingIds(varieties.Select(item => item.Id).ToList(), "PV.Variety", "VarietyId", connectLocal, businessResult);

                // This is a deferred query evaluated on each enumeration. It holds only varieties
                // that already existed; varieties inserted by AddVarieties below are not included,
                // because associatedVarietiesIds is not refreshed.
                varietyWithAspect = varieties.Where(item => associatedVarietiesIds.Contains(item.Id));

                if (!businessResult.IsSuccess)
                {
                    return;
                }

                // For example, with input {A, B} and only A existing, synchronization inserts B
                // and then updates A. Otherwise B gets NotExistError, and the check that follows
                // returns before anything is updated.
                if (varietyFilter.FilterInfoLevels == FilterInfoLevels.Synchronization)
                {
                    IEnumerable<Variety> notFoundVarieties = varieties.Where(item => !associatedVarietiesIds.Contains(item.Id));
                    if (notFoundVarieties.IsNotNullOrEmpty())
                    {
                        AddVarieties(new VarietyCollection(notFoundVarieties), varietyFilter, true, connectLocal, businessResult);
                    }
                }
                else
                {
                    foreach (Variety variety in varieties.Where(item => !associatedVarietiesIds.Contains(item.Id)))
                    {
                        businessResult.EntitiesRef[variety].Violations.Add(BusinessErrorKindsPV.EntityRef.NotExistError, BusinessViolationLevel.Error, "Common.Message.ErrorEntityNotExist");
                    }
                }
                if (!businessResult.IsSuccess)
                {
                    return;
                }

                // The steps run in order: aspects, then harvest, then variety data, then seed.
                // Each step runs only while businessResult is still successful. UpdateVarietyData
                // receives no result object, so it cannot stop the seed step.
                if (varietyWithAspect.IsNotNullOrEmpty())
                {
                    AspectDalService aspectDalService = new AspectDalService(VarietySyncConcept);
                    aspectDalService.UpdateAspects(false, new AspectCollection(varietyWithAspect.Select(item => item.Aspect)), connectLocal, businessResult);
                    if (businessResult.IsSuccess)
                    {
                        UpdateHarvestFromVariety(varietyFilter, businessResult, connectLocal, varietyWithAspect);
                    }

                    if (businessResult.IsSuccess)
                    {
                        UpdateVarietyData(connectLocal, varietyWithAspect);
                    }

                    // The seed update is skipped entirely while IsSynchronizing is set.
                    if (businessResult.IsSuccess && !IsSynchronizing)
                    {
                        UpdateSeedFromVariety(businessResult, connectLocal, varietyWithAspect);
                    }
                }

                // Completing the session only on success ties the commit to every earlier step
                // having left businessResult successful.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        #endregion
    }
}
