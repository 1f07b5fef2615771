/*
 * Reads and writes the PV.Harvest rows of the current domain through ADO.NET commands, wrapping
 * each write in a TransactionScope that completes only according to the violations gathered in a
 * BusinessResult. Adds and updates handle one harvest at a time, each in its own scope, and an
 * update that may change the kind first invalidates economic data of the farms using the harvest
 * through InvalidateEconomic. Deletion sorts the ids into harvests to hide (standard ones or ones
 * flagged by the usage check) and harvests to delete, and removes dependent price rows before the
 * harvest rows. Loading builds its text in GetQueryForLoading and adds only the parameters that
 * text can reference, while GetUpdateHarvestQuery and GetParametersForUpdatingQuery must pick the
 * same columns from the same info levels. UpdateHarvestQuantity converts stored movement
 * quantities when a harvest's unit kind changes and then reuses UpdateHarvests; GetUsedHarvests
 * and the lookup Load are read-only listings.
 */
namespace Lanlavik.PV.Core.Harvest
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Transactions;
    using Lanlavik.Data;
    using Lanlavik.Data.SqlClient;
    using Lanlavik.IC.Common.Linq;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Harvest;
    using Lanlavik.PV.Common.Lookup;
    using Lanlavik.PV.Common.Sync;
    using Lanlavik.PV.Common.Threshold;
    using Lanlavik.PV.Core.Economic.Harvest;
    using Lanlavik.PV.Engine.Economic;
    using Lanlavik.Progiciel.Data;
    using Lanlavik.Progiciel.ServiceModel;
    using Microsoft.Data.SqlClient;

    /// <summary>
    /// Dal Service to manage harvests.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1053:Static holder types should not have constructors", Justification = "To support DalAdapter")]
    public class HarvestDalService
    {
        /// <summary>
        ///  Gets the sync concept of the service
        /// </summary>
        public static SyncConcept SyncConcept => SyncConcept.Harvest;

        /// <summary>
        /// Adds harvests.
        /// </summary>
        /// <param name="harvests">The harvest collection.</param>
        /// <param name="harvestFilter">The harvest filter</param>
        /// <param name="connect">The Connect</param>
        /// <param name="businessResult">The business result.</param>
        public static void AddHarvests(HarvestCollection harvests, HarvestFilter harvestFilter, Connect connect, BusinessResult businessResult)
        {
            // Inserts each harvest in its own transaction scope. The scope completes only if the
            // shared businessResult has no violations at all, so a violation already present in a
            // caller's result, or left by an earlier harvest, keeps every later insert from
            // committing. Null entries are skipped, but they still open and complete an empty
            // scope.
            ParameterHelper.CheckNullParameter(harvests, "harvests");
            ParameterHelper.CheckNullParameter(harvestFilter, "harvestFilter");
            SyncSqlQueryService.CheckSyncNullParameter(harvestFilter.FilterInfoLevels == Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.Sync);

            // All ten columns are written in one statement, including DomainId from the current
            // domain and VegetalProductId, which is null when the harvest has no CuadernoInfo.
            var queryAddFormat = @"INSERT INTO PV.Harvest (Id, BotanicalSpeciesId, UnitId, HarvestKindId, DomainId, ImageId, Name, IsCustom, IsVisible, VegetalProductId)
                                        VALUES (@Id, @BotanicalSpeciesId, @UnitId, @HarvestKindId, @DomainId, @ImageId, @Name, @IsCustom, @IsVisible, @VegetalProductId);";

            SqlCommand sqlCommand;

            var transactionScopeOption = TransactionScopeOption.Required;
            // Records that this method opened its own connection, which it then disposes at the
            // end of each harvest's pass.
            var connectDisposable = false;

            if (connect == null)
            {
                // Without a caller connection, each harvest asks the helper for RequiresNew
                // instead of Required, so its insert gets a transaction of its own rather than
                // joining an ambient one.
                transactionScopeOption = TransactionScopeOption.RequiresNew;
            }

            if (businessResult == null)
            {
                // A result created here is local to this method, because the parameter is passed
                // by value, but it still drives the completion check below.
                businessResult = new BusinessResult();
            }

            foreach (Harvest? harvest in harvests)
            {
                using TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(transactionScopeOption);
                // A caller's connection that is not open is reopened rather than replaced, so
                // connectDisposable stays false and the caller keeps ownership of it.
                if (connect == null)
                {
                    connect = new Connect();
                    connect.Open();
                    connectDisposable = true;
                }
                else if (connect != null && connect.CurrentConnection.State != System.Data.ConnectionState.Open)
                {
                    connect.Open();
                }

                if (harvest != null)
                {
                    try
                    {
                        using (sqlCommand = connect.CreateSqlCommand(queryAddFormat))
                        {
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", harvest.Id));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@BotanicalSpeciesId", harvest.HarvestDescription.BotanicalSpeciesId));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@UnitId", harvest.HarvestDescription.UnitId));
                            // The kind is stored as an integer: StringValueOf gives the enum's
                            // string value, which must parse as an invariant-culture integer, or
                            // Convert.ToInt32 throws a FormatException.
                            sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@HarvestKindId", Convert.ToInt32(harvest.HarvestDescription.HarvestKind.StringValueOf(), CultureInfo.InvariantCulture)));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@ImageId", harvest.HarvestDescription.ImageId));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", harvest.HarvestDescription.Name, false));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsCustom", harvest.HarvestDescription.IsCustom));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsVisible", harvest.HarvestDescription.IsVisible));
                            // The null-conditional access gives a null parameter value when
                            // CuadernoInfo is null.
                            sqlCommand.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@VegetalProductId", harvest.CuadernoInfo?.VegetalProductId));
                            SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCommand);
                            // The command timeout comes from the filter, so the same filter
                            // governs every insert of the call.
                            sqlCommand.CommandTimeout = SqlQueryService.GetSqlCommandTimeOut(harvestFilter);
                            sqlCommand.ExecuteNonQuery();
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        // The SQL error becomes violations on this harvest and the method returns
                        // at once. The scope is disposed without Complete, so this insert rolls
                        // back, and the harvests after it in the collection are never attempted.
                        new SqlDataExceptionHandlerHarvest().Analyze(sqlException, harvest, businessResult);

                        return;
                    }
                }

                if (!businessResult.HasViolations())
                {
                    // This check covers the whole result, not only violations from this harvest,
                    // so earlier violations keep this scope from completing as well.
                    transactionScope.Complete();
                }

                // A connection created here is disposed after each harvest, and connect is reset
                // so that the next pass creates a new one.
                if (connectDisposable)
                {
                    connect.Dispose();
                    connect = null;
                }
            }
        }

        /// <summary>
        /// Deletes harvests.
        /// </summary>
        /// <param name="harvestIds">The ids of the harvests to delete.</param>
        /// <param name="deleteCustomHarvest">Wether we want to delete the custom harvests or the others</param>
        /// <param name="harvestFilter">the harvest filter</param>
        /// <param name="connect">The Connect</param>
        /// <returns>The business result.</returns>
        public BusinessResult DeleteHarvests(List<Guid> harvestIds, bool deleteCustomHarvest, HarvestFilter harvestFilter, Connect connect = null)
        {
            // Sorts the ids into harvests to hide and harvests to delete, then runs up to three
            // scopes in order: the standard-harvest check, the hide update and the delete. When
            // deleteCustomHarvest is false, standard harvests of the current domain get a
            // UsingError and are only hidden; the remaining ids, or all of them when it is true,
            // go one by one through HarvestRuleService.CheckHarvestUsed. Ids with violations are
            // hidden by setting IsVisible to 0, the others are deleted, and every violation ends
            // up in the returned global result.
            ParameterHelper.CheckNullParameter(harvestIds, "harvestIds");
            ParameterHelper.CheckNullParameter(harvestFilter, "harvestFilter");
            SyncSqlQueryService.CheckSyncNullParameter(harvestFilter.FilterInfoLevels == Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.Sync);

            string queryString;
            SqlCommand sqlCommand;

            var transactionScopeOption = TransactionScopeOption.Required;
            var connectDisposable = false;

            HarvestRuleService harvestRuleService = new HarvestRuleService();

            // harvestWithViolations collects the ids to hide and harvestWithoutViolations the ids
            // to delete; both are sent as table parameters later.
            var harvestWithViolations = new List<Guid>();
            var harvestWithoutViolations = new List<Guid>();
            TransactionScope transactionScope;

            SqlDataReader sqlReader;
            var businessResultGlobal = new BusinessResult();

            if (connect == null)
            {
                // Without a caller connection, each of the three scopes asks for RequiresNew, so
                // every step commits or rolls back on its own.
                transactionScopeOption = TransactionScopeOption.RequiresNew;
            }

            if (harvestIds.FirstOrDefault().IsNullOrEmpty())
            {
                return businessResultGlobal;
            }

            try
            {
                // Skipped when custom harvests are being deleted, so in that case the IsCustom
                // flag is never tested and every id goes straight to the usage check.
                if (!deleteCustomHarvest)
                {
                    using (transactionScope = TransactionScopeHelper.GetNewTransactionScope(transactionScopeOption))
                    {
                        if (connect == null)
                        {
                            connect = new Connect();
                            connect.Open();
                            connectDisposable = true;
                        }

                        // Finds which requested ids are standard harvests (IsCustom = 0) of the
                        // current domain; ids of other domains and unknown ids simply yield no
                        // row.
                        queryString = @"SELECT Id
                                                                                  FROM PV.Harvest
                                                                                  WHERE Id in (SELECT id FROM @harvestIds)
                                                                                  AND DomainId = @DomainId
                                                                                  AND IsCustom = 0;";

                        using (sqlCommand = connect.CreateSqlCommand(queryString))
                        {
                            sqlCommand.Parameters.Clear();
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@harvestIds", harvestIds));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            sqlCommand.CommandTimeout = SqlQueryService.GetSqlCommandTimeOut(harvestFilter);
                            using (sqlReader = sqlCommand.ExecuteReader())
                            {
                                while (sqlReader.Read())
                                {
                                    var currentHarvest = new Harvest
                                    {
                                        Id = SqlQueryService.GetGuidFromDataReader(sqlReader, "Id"),
                                    };

                                    harvestWithViolations.Add(currentHarvest.Id);
                                    // Only the Id is set on this harvest object, which serves as
                                    // the key of the entity reference that carries the UsingError.
                                    businessResultGlobal.EntitiesRef[currentHarvest].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Error);
                                }
                            }
                        }

                        // Only UsingError violations are tolerated here; this scope runs nothing
                        // but a read.
                        if (businessResultGlobal.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count() == 0)
                        {
                            transactionScope.Complete();
                        }

                        // A connection opened for this step is disposed and reset to null, so
                        // later steps create their own and the usage checks below receive a null
                        // connect.
                        if (connectDisposable)
                        {
                            connect.Dispose();
                            connect = null;
                        }
                    }

                    // Example: with ids A, B and C where B is a standard harvest, B goes to the
                    // hide list with a UsingError and only A and C go through the usage check.
                    harvestIds = harvestIds.Except(harvestWithViolations).ToList();
                }

                BusinessResult businessResult = null;

                foreach (var harvestId in harvestIds)
                {
                    // A fresh result per id lets the check judge that id alone; only failing
                    // results are merged into the global one, and they send the id to the hide
                    // list.
                    businessResult = new BusinessResult();

                    harvestRuleService.CheckHarvestUsed(harvestId, connect, businessResult);

                    if (businessResult.HasViolations())
                    {
                        harvestWithViolations.Add(harvestId);

                        businessResultGlobal.Merge(businessResult);
                    }
                    else
                    {
                        harvestWithoutViolations.Add(harvestId);
                    }
                }

                // The hide step covers both the standard harvests found in the first step and the
                // ids that failed the usage check.
                if (!harvestWithViolations.FirstOrDefault().IsNullOrEmpty())
                {
                    using (transactionScope = TransactionScopeHelper.GetNewTransactionScope(transactionScopeOption))
                    {
                        if (connect == null)
                        {
                            connect = new Connect();
                        }

                        if (connect != null && connect.CurrentConnection.State != System.Data.ConnectionState.Open)
                        {
                            connect.Open();
                            connectDisposable = true;
                        }

                        // Hidden harvests stay in the table with IsVisible set to 0; only rows of
                        // the current domain are touched.
                        queryString = @"UPDATE PV.Harvest
                                                                                    SET PV.Harvest.IsVisible = 0
                                                                                    WHERE PV.Harvest.Id IN (SELECT id FROM @usedHarvestIds)
                                                                                    AND PV.Harvest.DomainId = @DomainId;";

                        using (sqlCommand = connect.CreateSqlCommand(queryString))
                        {
                            sqlCommand.Parameters.Clear();
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@usedHarvestIds", harvestWithViolations));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCommand);
                            sqlCommand.CommandTimeout = SqlQueryService.GetSqlCommandTimeOut(harvestFilter);
                            sqlCommand.ExecuteNonQuery();
                        }

                        // In sync mode the only tolerated kind is ActionUsedSupply, so a
                        // UsingError from the first step keeps the hide update from committing;
                        // outside sync mode UsingError is the tolerated kind. Example: outside
                        // sync mode, a usage check that recorded any other kind rolls the hide
                        // update back.
                        if ((harvestFilter.FilterInfoLevels == Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.Sync && businessResultGlobal.AllViolationsExcept(BusinessErrorKindsPV.Sync.SupplyRef.ActionUsedSupply).Count() == 0) ||
                            (harvestFilter.FilterInfoLevels != Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.Sync && businessResultGlobal.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count() == 0))
                        {
                            transactionScope.Complete();
                        }

                        if (connectDisposable)
                        {
                            connect.Dispose();
                            connect = null;
                        }
                    }
                }

                if (!harvestWithoutViolations.FirstOrDefault().IsNullOrEmpty())
                {
                    using (transactionScope = TransactionScopeHelper.GetNewTransactionScope(transactionScopeOption))
                    {
                        if (connect == null)
                        {
                            connect = new Connect();
                        }

                        if (connect != null && connect.CurrentConnection.State != System.Data.ConnectionState.Open)
                        {
                            connect.Open();
                            connectDisposable = true;
                        }

                        // Price rows referring to the harvests are read and deleted inside the
                        // same scope as the harvest DELETE, before it runs, so both changes commit
                        // or roll back together.
                        BusinessResult<List<Guid>> priceHarvestIds = this.GetHarvestConceptIds("PV.HarvestPrice", "Id", "HarvestId", harvestWithoutViolations, connect);
                        businessResultGlobal.Merge(priceHarvestIds);

                        // GetHarvestConceptIds always returns a list, which is empty when no price
                        // row matches; an empty list skips the price deletion call.
                        if (priceHarvestIds.Value != null && priceHarvestIds.Value.Count > 0)
                        {
                            BusinessResult businessResultDeletePriceHarvest = StockPriceHarvestDalService.DeletePriceHarvests(priceHarvestIds.Value, connect);
                            businessResultGlobal.Merge(businessResultDeletePriceHarvest);
                        }

                        queryString = @"DELETE PV.Harvest 
                                                                                    FROM PV.Harvest 
                                                                                    WHERE PV.Harvest.Id IN (SELECT Id FROM @unusedHarvestIds) 
                                                                                    AND DomainId = @DomainId;";

                        using (sqlCommand = connect.CreateSqlCommand(queryString))
                        {
                            sqlCommand.Parameters.Clear();
                            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@unusedHarvestIds", harvestWithoutViolations));
                            SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCommand);
                            sqlCommand.CommandTimeout = SqlQueryService.GetSqlCommandTimeOut(harvestFilter);
                            sqlCommand.ExecuteNonQuery();
                        }

                        // Completion looks at every violation gathered so far, including those
                        // merged from the usage checks and the price deletion, so any kind other
                        // than UsingError, for instance a merged ActionUsedSupply in sync mode,
                        // rolls the delete back.
                        if (businessResultGlobal.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count() == 0)
                        {
                            transactionScope.Complete();
                        }

                        if (connectDisposable)
                        {
                            connect.Dispose();
                        }
                    }
                }
            }
            catch (SqlException sqlException)
            {
                // A SQL error in any step is analyzed into the global result, which is then
                // returned. The scope open at that moment is disposed without Complete, so its
                // changes roll back, while steps whose scopes completed earlier are not undone
                // here.
                new SqlDataExceptionHandlerHarvest().Analyze(
                    sqlException,
                    businessResultGlobal);
                return businessResultGlobal;
            }

            return businessResultGlobal;
        }

        /// <summary>
        /// Gets harvests and initialize a <see cref="HarvestCollection"/>.
        /// </summary>
        /// <param name="harvestFilter">The harvest filter</param>
        /// <param name="connect">The connect</param>
        /// <returns>The harvest collection.</returns>
        public static BusinessResult<HarvestCollection> LoadHarvests(HarvestFilter harvestFilter, Connect connect = null)
        {
            // Builds the query with GetQueryForLoading, adds the parameters its text can
            // reference, passes the command through SqlQueryService.CompleteQuery and maps each
            // row into a Harvest. In sync mode a threshold for the harvest concept may be handed
            // to CompleteQuery, and the loaded collection goes to SaveLastEntityId. On a
            // SqlException the violations go into the local result but the method returns null, so
            // callers get null rather than a failed result.
            var businessResult = new BusinessResult<HarvestCollection>();
            Harvest harvest;
            HarvestCollection harvestCollection = null;
            // The sync action is read once and shared by the query builder, the threshold decision
            // and the row mapping, which reads only the Id for the Delete action.
            var syncAction = SyncSqlQueryService.GetSyncAction();

            // connectLocal is the connection actually used; the finally block passes it together
            // with the caller's connect to DisposeConnectLocal.
            Connect connectLocal = DalHelper.GetConnectLocal(connect);
            using var transaction = new DataAccessSession<SqlDataExceptionHandlerHarvest>(connectLocal, businessResult);

            try
            {
                // The domain parameter is set for every action, because the joins of the loading
                // query reference it even when the sync Delete action has no domain filter.
                string query = GetQueryForLoading(harvestFilter, syncAction);
                using (var sqlCommand = transaction.CreateSqlCommand(query))
                {
                    sqlCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                    // Must keep the same condition that makes GetQueryForLoading add the
                    // @HarvestIds filter in sync mode, since a referenced table parameter that is
                    // not sent makes the command fail.
                    if (harvestFilter.FilterInfoLevels == Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.Sync && harvestFilter.SyncFilter != null && harvestFilter.SyncFilter.IdsToLoad.IsNotNullOrEmpty())
                    {
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestIds", harvestFilter.SyncFilter.IdsToLoad));
                    }

                    // Added whenever species ids are given, even though the query text references
                    // @BotanicalSpeciesIds only outside sync mode.
                    if ((harvestFilter.HarvestFilterSettings != null) && (harvestFilter.HarvestFilterSettings.BotanicalSpeciesIds.IsNotNullOrEmpty()))
                    {
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntTableParameter("@BotanicalSpeciesIds", harvestFilter.HarvestFilterSettings.BotanicalSpeciesIds));
                    }

                    if (harvestFilter.OnlyLoadUsed)
                    {
                        // Only the first farm group id is used in the EXISTS test, so
                        // DefaultFilterSettings must be set and FarmGroupIds must hold at least
                        // one id, otherwise this line throws.
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", harvestFilter.DefaultFilterSettings.FarmGroupIds[0]));
                    }

                    int thresholdValue = 0;
                    bool thresholdToUse = false;

                    // The threshold applies only in sync mode, when the filter asks for it and a
                    // sync action is in progress. Its value is read with a result of its own,
                    // which is merged into the returned one.
                    if (harvestFilter.FilterInfoLevels == Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.Sync && harvestFilter.RespectThreshold && syncAction != SyncAction.None)
                    {
                        thresholdToUse = true;
                        BusinessResult thresholdBusinessResult = new BusinessResult();
                        thresholdValue = ThresholdService.GetThresholdValue(ThresholdConcept.HarvestThresholdConcept, connectLocal, thresholdBusinessResult);
                        businessResult.Merge(thresholdBusinessResult);
                        SqlQueryService.CompleteQuery(sqlCommand, "PV.Harvest", "Id", thresholdValue, harvestFilter);
                    }
                    else
                    {
                        SqlQueryService.CompleteQuery(sqlCommand, "PV.Harvest", "Id");
                    }

                    using (var sqlReader = sqlCommand.ExecuteReader())
                    {
                        harvestCollection = new HarvestCollection();
                        while (sqlReader.Read())
                        {
                            // In sync mode every row returned by the command is taken into the
                            // collection.
                            if ((harvestFilter.FilterInfoLevels != Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.Sync && (harvestFilter == null || !thresholdToUse || harvestCollection.Count <= thresholdValue)) || (harvestFilter.FilterInfoLevels == Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.Sync))
                            {
                                harvest = new Harvest();
                                harvest.Id = sqlReader.GetEntityId<Guid>("Id");

                                // For the Delete sync action only the Id is needed, so the other
                                // properties keep the defaults of a new Harvest.
                                if (syncAction != SyncAction.Delete)
                                {
                                    harvest.HarvestDescription.BotanicalSpeciesId = sqlReader.GetValue<int>("BotanicalSpeciesId");
                                    harvest.HarvestDescription.UnitId = sqlReader.GetValue<Guid>("UnitId");
                                    // The stored integer goes back through its invariant-culture
                                    // string form to a HarvestKinds value, the reverse of the
                                    // conversion used when writing.
                                    harvest.HarvestDescription.HarvestKind = EnumHelperPV.EnumValueOf<HarvestKinds>(sqlReader.GetValue<int>("HarvestKindId").ToString(CultureInfo.InvariantCulture));
                                    harvest.HarvestDescription.ImageId = sqlReader.GetValue<Guid>("ImageId");
                                    harvest.HarvestDescription.Name = sqlReader.GetStringValue("Name");
                                    harvest.HarvestDescription.IsCustom = sqlReader.GetValue<short>("IsCustom");
                                    harvest.HarvestDescription.IsVisible = sqlReader.GetValue<short>("IsVisible");
                                    // Origin precedence: an IsCustom of 1 wins, then a matching
                                    // Crop row, then a matching Variety row; when none applies the
                                    // origin keeps its default. Example: a standard harvest with
                                    // both a crop and a variety row becomes StandardCrop.
                                    if (harvest.HarvestDescription.IsCustom == 1)
                                    {
                                        harvest.HarvestDescription.HarvestOriginKind = HarvestOriginKind.Custom;
                                    }
                                    else if (!sqlReader.GetNullableValue<Guid>("CropId").IsNullOrEmpty())
                                    {
                                        harvest.HarvestDescription.HarvestOriginKind = HarvestOriginKind.StandardCrop;
                                    }
                                    else if (!sqlReader.GetNullableValue<Guid>("VarietyId").IsNullOrEmpty())
                                    {
                                        harvest.HarvestDescription.HarvestOriginKind = HarvestOriginKind.StandardVariety;
                                    }

                                    // Every non-Delete row gets a CuadernoInfo, with
                                    // VegetalProductId read as a nullable small integer.
                                    harvest.CuadernoInfo = new HarvestCuadernoInfo();
                                    harvest.CuadernoInfo.VegetalProductId = SqlQueryService.GetNullableSmallIntFromDataReader(sqlReader, "VegetalProductId");
                                }

                                harvestCollection.Add(harvest);
                            }
                            else
                            {
                                if (harvestFilter.FilterInfoLevels == Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.Sync)
                                {
                                    break;
                                }
                                else
                                {
                                    harvestCollection = null;
                                    businessResult.Violations.Add(BusinessErrorKindsPV.Rule.HasTooManyItems, BusinessViolationLevel.Error);
                                    break;
                                }
                            }
                        }

                        if (harvestFilter.FilterInfoLevels == Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.Sync)
                        {
                            // Receives the collection, the id selector and the threshold value,
                            // which stays 0 when no threshold was used.
                            SyncSqlQueryService.SaveLastEntityId(harvestCollection, item => item.Id, thresholdValue);
                        }
                    }
                }

                if (businessResult.IsSuccess)
                {
                    // The session completes only when the result, threshold violations included,
                    // is still a success.
                    transaction.Complete();
                }
            }
            catch (SqlException sqlException)
            {
                new SqlDataExceptionHandlerHarvest().Analyze(
                    sqlException,
                    businessResult);
                return null;
            }
            finally
            {
                // Runs on the normal path and after a SQL error alike.
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }

            // Value is set only on the normal path, after the session has been disposed.
            businessResult.Value = harvestCollection;
            return businessResult;
        }

        /// <summary>
        /// Check if the harvesIt given exists in PV.Harvest.
        /// </summary>
        /// <param name="harvestId">The harvestId.</param>
        /// <param name="connect">The connect.</param>
        /// <returns>The chesk harvest business result.</returns>
        public static BusinessResult<bool> CheckHarvestId(Guid harvestId, ConnectBase connect)
        {
            // Tells whether a row with this id exists in the current domain: the IF EXISTS batch
            // always yields a single 1 or 0, and Value is true only for 1. The session completes
            // only when no violations were recorded.
            ParameterHelper.CheckNullParameter(harvestId, "harvestId");

            string query = @"IF EXISTS (SELECT 1
                                             FROM PV.Harvest 
                                             WHERE PV.Harvest.Id = @HarvestId
                                             AND PV.Harvest.DomainId = @DomainId)
                                                SELECT 1
                                           ELSE
                                                SELECT 0";

            // Initialize the result
            BusinessResult<bool> br = new BusinessResult<bool>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    cmd.SetParam("@HarvestId", harvestId);
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    using (DataAccessScalarResult result = cmd.ExecuteScalar())
                    {
                        br.Value = result.CommandResultAsInt.Value == 1;
                    }
                }

                if (!br.HasViolations())
                {
                    session.Complete();
                }
            }

            return br;
        }

        /// <summary>
        /// Updates the harvests.
        /// </summary>
        /// <param name="harvests">The harvest.</param>
        /// <param name="harvestFilter">The harvest filter.</param>
        /// <param name="connect">The connect.</param>
        /// <returns>The business result.</returns>
        public static BusinessResult UpdateHarvests(HarvestCollection harvests, HarvestFilter harvestFilter, Connect connect = null)
        {
            // Builds the SET list once from InfoLevels and reuses it for every harvest, while
            // GetParametersForUpdatingQuery rebuilds the parameters per harvest from the same
            // InfoLevels. Each non-null harvest gets its own scope, RequiresNew when no connection
            // is passed. The loop stops at the first harvest whose row is not found or whose
            // command raises a SqlException, and that harvest's scope is disposed without
            // Complete.
            string queryString = GetUpdateHarvestQuery(harvestFilter.InfoLevels);

            var transactionScopeOption = TransactionScopeOption.Required;
            var connectDisposable = false;
            var businessResult = new BusinessResult();

            if (connect == null)
            {
                transactionScopeOption = TransactionScopeOption.RequiresNew;
            }

            foreach (Harvest? harvest in harvests)
            {
                if (harvest != null)
                {
                    try
                    {
                        using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(transactionScopeOption))
                        {
                            if (connect == null)
                            {
                                connect = new Connect();
                                connect.Open();
                                connectDisposable = true;
                            }
                            else if (connect != null && connect.CurrentConnection.State != System.Data.ConnectionState.Open)
                            {
                                connect.Open();
                            }

                            // Invalidate the economic data of the farms using the harvest when its kind may change
                            if (harvestFilter.InfoLevels == HarvestInfoLevels.All || harvestFilter.InfoLevels.HasFlag(HarvestInfoLevels.HarvestKind))
                            {
                                // Runs inside this harvest's scope and before the UPDATE, with any
                                // violations added to the shared result.
                                InvalidateEconomic(
                                    harvest.Id.Yield(),
                                    connect,
                                    businessResult);
                            }

                            using (SqlCommand sqlCommand = connect.CreateSqlCommand(queryString))
                            {
                                sqlCommand.Parameters.AddRange(GetParametersForUpdatingQuery(harvestFilter, harvest).ToArray());
                                SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCommand);

                                // Zero affected rows means no row with this Id in the current
                                // domain, so a NotExistError is recorded and the loop ends,
                                // leaving later harvests unchanged.
                                if (sqlCommand.ExecuteNonQuery() == 0)
                                {
                                    businessResult.EntitiesRef[harvest].Violations.Add(BusinessErrorKindsPV.EntityRef.NotExistError, BusinessViolationLevel.Error, "Common.Message.ErrorEntityNotExist");
                                    break;
                                }
                            }

                            // Only UsingError violations are tolerated, and the test covers the
                            // whole shared result, so a violation left by InvalidateEconomic also
                            // rolls back this harvest's update.
                            if (businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError) != null && businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count() == 0)
                            {
                                transactionScope.Complete();
                            }

                            if (connectDisposable)
                            {
                                connect.Dispose();
                                connect = null;
                            }
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        // The error is analyzed for this harvest and the loop ends; the scope was
                        // already disposed without Complete, so the update rolls back.
                        new SqlDataExceptionHandlerHarvest().Analyze(
                        sqlException,
                         harvest,
                         businessResult);

                        break;
                    }
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Get the query to update a harvest.
        /// </summary>
        /// <param name="harvestInfoLevels">The harvest info levels.</param>
        /// <returns>The query to update a harvest</returns>
        public static string GetUpdateHarvestQuery(HarvestInfoLevels harvestInfoLevels)
        {
            // Name is always set; each info-level flag, or All, appends its columns as a comma-led
            // line, and the WHERE clause limits the update to one Id in the current domain.
            // Example: HarvestKind together with UnitId gives SET Name = @Name, then the
            // HarvestKindId and IsVisible line, then the UnitId line, then WHERE. These tests must
            // stay the same as in GetParametersForUpdatingQuery, because every placeholder in the
            // text needs a parameter.
            StringBuilder query = new StringBuilder();

            query.AppendLine("UPDATE PV.Harvest SET Name = @Name");

            if (harvestInfoLevels == HarvestInfoLevels.All || harvestInfoLevels.HasFlag(HarvestInfoLevels.BotanicalSpeciesId))
            {
                query.AppendLine(", BotanicalSpeciesId = @BotanicalSpeciesId, ImageId = @ImageId");
            }

            if (harvestInfoLevels == HarvestInfoLevels.All || harvestInfoLevels.HasFlag(HarvestInfoLevels.HarvestKind))
            {
                query.AppendLine(", HarvestKindId = @HarvestKindId, IsVisible = @Isvisible");
            }

            if (harvestInfoLevels == HarvestInfoLevels.All || harvestInfoLevels.HasFlag(HarvestInfoLevels.UnitId))
            {
                query.AppendLine(", UnitId = @UnitId");
            }

            if (harvestInfoLevels == HarvestInfoLevels.All || harvestInfoLevels.HasFlag(HarvestInfoLevels.VegetalProductId))
            {
                query.AppendLine(", VegetalProductId = @VegetalProductId");
            }

            query.Append("WHERE Id = @Id AND DomainId = @DomainId;");

            return query.ToString();
        }

        /// <summary>
        /// Updates the harvest quantity.
        /// </summary>
        /// <param name="harvest">The harvest.</param>
        /// <param name="harvestInfoLevels">The harvest info levels.</param>
        /// <param name="businessResult">The business result.</param>
        public static void UpdateHarvestQuantity(Harvest harvest, HarvestInfoLevels harvestInfoLevels, out BusinessResult businessResult)
        {
            // Converts the stored movement quantities of a harvest when its new UnitId has a
            // different UnitKindCode than the unit currently stored, then writes the harvest
            // through UpdateHarvests with the given info levels. Each database step opens its own
            // Connect and scope through the parameterless helper overload, so the steps run one
            // after another on separate connections. Only SqlException is caught, and its
            // violations go to the out result.
            businessResult = new BusinessResult();
            try
            {
                decimal coeff;
                string actualUnitKind;
                string newUnitKind;

                using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope())
                {
                    using (Connect connect = new Connect())
                    {
                        connect.Open();
                        // Reads the unit kind of the unit the stored harvest row refers to, before
                        // anything is written.
                        string queryString = @"   SELECT PV.Unit.UnitKindCode AS UnitKindCode
                                                FROM PV.Unit
                                                        INNER JOIN PV.Harvest
                                                        ON PV.Harvest.UnitId = PV.Unit.Id
                                                WHERE PV.Harvest.Id = @HarvestId
                                                AND PV.Harvest.DomainId = @DomainId;";

                        using (SqlCommand sqlCommand = connect.CreateSqlCommand(queryString))
                        {
                            sqlCommand.Parameters.Clear();
                            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestId", harvest.Id));
                            // string.Format turns a null scalar and DBNull alike into a string, so
                            // both reads always yield strings to compare.
                            actualUnitKind = string.Format(CultureInfo.InvariantCulture, "{0}", sqlCommand.ExecuteScalar());
                        }

                        if (!businessResult.HasViolations())
                        {
                            transactionScope.Complete();
                        }
                    }
                }

                // The new unit may be a shared one from the Lanlavik domain or one of the current
                // domain, which is why both domain ids are accepted.
                using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope())
                {
                    using (Connect connect = new Connect())
                    {
                        connect.Open();
                        string queryString = @"   SELECT PV.Unit.UnitKindCode AS UnitKindCode
                                                FROM PV.Unit
                                                WHERE PV.Unit.Id = @UnitId
                                                AND PV.Unit.DomainId IN (@LanlavikDomainId, @DomainId);";

                        using (SqlCommand sqlCommand = connect.CreateSqlCommand(queryString))
                        {
                            sqlCommand.Parameters.Clear();
                            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@UnitId", harvest.HarvestDescription.UnitId));
                            newUnitKind = string.Format(CultureInfo.InvariantCulture, "{0}", sqlCommand.ExecuteScalar());
                        }

                        if (!businessResult.HasViolations())
                        {
                            transactionScope.Complete();
                        }
                    }
                }

                // Only a change of unit kind converts quantities; with a new unit of the same kind
                // the stored quantities and the UnitId of the ActionSupport_Harvest rows stay as
                // they are.
                if (actualUnitKind != newUnitKind)
                {
                    using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope())
                    {
                        using (Connect connect = new Connect())
                        {
                            connect.Open();
                            string queryString = @"   SELECT PV.Unit.Conversion
                                                        FROM PV.Unit
                                                        WHERE PV.Unit.DomainId IN (@LanlavikDomainId, @DomainId)
                                                        AND PV.Unit.Id = @UnitId;";

                            using (SqlCommand sqlCommand = connect.CreateSqlCommand(queryString))
                            {
                                sqlCommand.Parameters.Clear();
                                sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@UnitId", harvest.HarvestDescription.UnitId));
                                // The new unit must exist in one of the two domains with a
                                // non-null Conversion: a missing row makes the unboxing cast throw
                                // a NullReferenceException and a null column an
                                // InvalidCastException, and neither is caught by the SqlException
                                // handler.
                                coeff = (decimal)sqlCommand.ExecuteScalar();
                            }

                            if (!businessResult.HasViolations())
                            {
                                transactionScope.Complete();
                            }
                        }
                    }

                    using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope())
                    {
                        using (Connect connect = new Connect())
                        {
                            connect.Open();
                            // Each movement quantity is multiplied by the new unit's Conversion
                            // and divided by the Conversion of the unit its ActionSupport_Harvest
                            // row still refers to. Example: a quantity of 5 with an old Conversion
                            // of 100 and a new one of 1000 becomes 5 × 1000 / 100 = 50. This must
                            // run before the UnitId update below, since the join reads the old
                            // unit from that row; an old Conversion of 0 raises a SQL divide
                            // error, caught as a SqlException.
                            string queryString = @"UPDATE PV.ActionSupport_HarvestMovement
SET PV.ActionSupport_HarvestMovement.Quantity = ((PV.ActionSupport_HarvestMovement.Quantity * @NewCoeff) / PV.Unit.Conversion )
FROM PV.ActionSupport_HarvestMovement
INNER JOIN PV.ActionSupport_Harvest ON 
    PV.ActionSupport_Harvest.SupportId = PV.ActionSupport_HarvestMovement.SupportId 
    AND PV.ActionSupport_Harvest.ActionId = PV.ActionSupport_HarvestMovement.ActionId
    AND PV.ActionSupport_Harvest.HarvestId = PV.ActionSupport_HarvestMovement.HarvestId
    AND PV.ActionSupport_Harvest.DomainId = PV.ActionSupport_HarvestMovement.DomainId
INNER JOIN PV.Unit ON PV.ActionSupport_Harvest.UnitId = PV.Unit.Id
WHERE PV.ActionSupport_Harvest.HarvestId = @HarvestId
    AND PV.ActionSupport_Harvest.DomainId = @DomainId;";

                            using (SqlCommand sqlCommand = connect.CreateSqlCommand(queryString))
                            {
                                sqlCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@NewCoeff", coeff));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestId", harvest.Id));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                                sqlCommand.ExecuteNonQuery();
                            }

                            if (!businessResult.HasViolations())
                            {
                                transactionScope.Complete();
                            }
                        }
                    }

                    using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope())
                    {
                        using (Connect connect = new Connect())
                        {
                            connect.Open();
                            // Points every action support row of the harvest at the new unit, now
                            // that the quantities have been converted with the old one.
                            string queryString = @"UPDATE PV.ActionSupport_Harvest
                                             SET  PV.ActionSupport_Harvest.UnitId = @UnitId
                                            FROM PV.ActionSupport_Harvest
                                            WHERE PV.ActionSupport_Harvest.HarvestId = @HarvestId
                                            AND PV.ActionSupport_Harvest.DomainId = @DomainId;";

                            using (SqlCommand sqlCommand = connect.CreateSqlCommand(queryString))
                            {
                                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@UnitId", harvest.HarvestDescription.UnitId));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestId", harvest.Id));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                                sqlCommand.ExecuteNonQuery();
                            }

                            if (!businessResult.HasViolations())
                            {
                                transactionScope.Complete();
                            }
                        }
                    }
                }

                // Runs only when no violations were recorded; the filter carries only the info
                // levels, and the null connection makes UpdateHarvests open its own with
                // RequiresNew.
                if (!businessResult.HasViolations())
                {
                    HarvestCollection harvestCollection = new HarvestCollection();
                    harvestCollection.Add(harvest);
                    BusinessResult updateBusinessResult = HarvestDalService.UpdateHarvests(
                           harvestCollection,
                           new HarvestFilter { InfoLevels = harvestInfoLevels },
                           null);

                    businessResult.Merge(updateBusinessResult);
                }
            }
            catch (SqlException sqlException)
            {
                new SqlDataExceptionHandlerHarvest().Analyze(
                        sqlException,
                         businessResult);
            }
        }

        /// <summary>
        /// Applies StockAction stock depreciation mechanism
        /// </summary>
        /// <param name="ids">action harvest Ids list</param>
        /// <param name="conn">connection object</param>
        /// <param name="br">BusinessResult</param>
        public static void InvalidateEconomic(IEnumerable<Guid> ids, ConnectBase conn, BusinessResult br)
        {
            // Selects the distinct farm and harvest year pairs of plots whose supports carry one
            // of the given harvests in actions with ActionStatusId 1 of the current domain, and
            // hands that query with the @Ids table parameter to
            // EconomicDalService.InvalidateEconomicFarms, which works on the given connection and
            // result.
            var sql = @"
SELECT DISTINCT PV.Plot.FarmId, PV.Plot.HarvestYearId
FROM PV.ActionSupport_Harvest
    INNER JOIN PV.Plot ON PV.ActionSupport_Harvest.SupportId = PV.Plot.SupportId AND PV.ActionSupport_Harvest.DomainId = PV.Plot.DomainId
    INNER JOIN PV.Action ON PV.Action.Id = PV.ActionSupport_Harvest.ActionId AND PV.Action.DomainId = PV.ActionSupport_Harvest.DomainId
WHERE
    PV.ActionSupport_Harvest.DomainId = @DomainId
    AND PV.ActionSupport_Harvest.HarvestId IN (SELECT Id FROM @Ids)
    AND PV.Action.ActionStatusId = 1
";

            var sqlParameters = new List<SqlParameter>();
            sqlParameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", ids));

            EconomicDalService.InvalidateEconomicFarms(
                        sql,
                        true,
                        sqlParameters,
                        conn,
                        br);
        }

        private static List<SqlParameter> GetParametersForUpdatingQuery(HarvestFilter harvestFilter, Harvest harvest)
        {
            // Always adds @DomainId, @Id and @Name, then the parameters of each enabled info
            // level, using the same tests as GetUpdateHarvestQuery so every placeholder in the SET
            // list has a value and no parameter is created for a disabled level.
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(SqlQueryService.CreateDomainIdParameter());
            parameters.Add(SqlQueryService.CreateGuidParameter("@Id", harvest.Id));
            parameters.Add(SqlQueryService.CreateStringParameter("@Name", harvest.HarvestDescription.Name, false));

            if (harvestFilter.InfoLevels == HarvestInfoLevels.All || harvestFilter.InfoLevels.HasFlag(HarvestInfoLevels.BotanicalSpeciesId))
            {
                parameters.Add(SqlQueryService.CreateIntParameter("@BotanicalSpeciesId", harvest.HarvestDescription.BotanicalSpeciesId));
                parameters.Add(SqlQueryService.CreateGuidParameter("@ImageId", harvest.HarvestDescription.ImageId));
            }

            if (harvestFilter.InfoLevels == HarvestInfoLevels.All || harvestFilter.InfoLevels.HasFlag(HarvestInfoLevels.HarvestKind))
            {
                // Same integer conversion of the kind as in AddHarvests; a non-numeric string
                // value throws a FormatException.
                parameters.Add(SqlQueryService.CreateIntParameter("@HarvestKindId", Convert.ToInt32(harvest.HarvestDescription.HarvestKind.StringValueOf(), CultureInfo.InvariantCulture)));
                parameters.Add(SqlQueryService.CreateIntParameter("@IsVisible", harvest.HarvestDescription.IsVisible));
            }

            if (harvestFilter.InfoLevels == HarvestInfoLevels.All || harvestFilter.InfoLevels.HasFlag(HarvestInfoLevels.UnitId))
            {
                parameters.Add(SqlQueryService.CreateGuidParameter("@UnitId", harvest.HarvestDescription.UnitId));
            }

            if (harvestFilter.InfoLevels == HarvestInfoLevels.All || harvestFilter.InfoLevels.HasFlag(HarvestInfoLevels.VegetalProductId))
            {
                parameters.Add(SqlQueryService.CreateNullableIntParameter("@VegetalProductId", harvest.CuadernoInfo?.VegetalProductId));
            }

            return parameters;
        }

        private BusinessResult<List<Guid>> GetHarvestConceptIds(string tableName, string idName, string harvestIdName, List<Guid> harvestIds, Connect connect)
        {
            // Returns the ids of rows in tableName whose harvestIdName column holds one of
            // harvestIds in the current domain. The names are placed into the SQL text as given,
            // while the ids and the domain go through parameters. Example: PV.HarvestPrice, Id and
            // HarvestId give SELECT Id as Id FROM PV.HarvestPrice WHERE PV.HarvestPrice.HarvestId
            // IN (SELECT Id FROM @HarvestIds) AND PV.HarvestPrice.DomainId = @DomainId.
            ParameterHelper.CheckNullParameter(tableName, "tableName");
            ParameterHelper.CheckNullParameter(idName, "idName");
            ParameterHelper.CheckNullParameter(harvestIdName, "harvestIdName");
            ParameterHelper.CheckNullParameter(harvestIds, "harvestIds");

            var businessResult = new BusinessResult<List<Guid>>();

            string query;
            SqlCommand sqlCommand;
            var idList = new List<Guid>();
            SqlDataReader sqlReader;

            // The scope option comes from DalHelper according to whether a connection was passed,
            // and connectLocal is released through DisposeConnectLocal before the scope completes.
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                var connectLocal = DalHelper.GetConnectLocal(connect);
                query = "SELECT " + idName + " as Id" +
                                    @"
                                    FROM " + tableName + @"
                                    WHERE " + tableName + @"." + harvestIdName + @" IN (SELECT Id FROM @HarvestIds)
                                    AND " + tableName + ".DomainId = @DomainId;";

                using (sqlCommand = connectLocal.CreateSqlCommand(query))
                {
                    sqlCommand.Parameters.Clear();
                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestIds", harvestIds));

                    using (sqlReader = sqlCommand.ExecuteReader())
                    {
                        while (sqlReader.Read())
                        {
                            idList.Add(SqlQueryService.GetGuidFromDataReader(sqlReader, "Id"));
                        }
                    }
                }

                DalHelper.DisposeConnectLocal(connectLocal, connect);

                // Nothing in this method adds a violation, so the scope completes whenever no
                // exception is thrown, and Value is an empty list when no row matches.
                if (!businessResult.HasViolations())
                {
                    transactionScope.Complete();
                }
            }

            businessResult.Value = idList;

            return businessResult;
        }

        private static string GetQueryForLoading(HarvestFilter harvestFilter, SyncAction syncAction)
        {
            // Assembles the loading query from the column list, the joins, a filter part that
            // depends on sync mode and sync action, and a closing part. The @SELECT, @FROM and
            // @WHERE markers are kept as written; LoadHarvests passes the command through
            // CompleteQuery before running it.
            string query = string.Empty;
            query = @"
                @SELECT
                    PV.Harvest.Id,
                    PV.Harvest.BotanicalSpeciesId,
                    PV.Harvest.UnitId,
                    PV.Harvest.HarvestKindId,
                    PV.Harvest.ImageId,
                    PV.Harvest.Name,
                    PV.Harvest.IsCustom,
                    PV.Harvest.IsVisible,
                    PV.Variety.VarietyId,
                    PV.Harvest.VegetalProductId,
                    PV.Crop.CropId";
            // Crop and Variety are left outer joins keyed on the harvest id, so CropId or
            // VarietyId is null when no such row exists, which LoadHarvests uses to choose the
            // origin kind; the inner join drops harvests whose species id has no BotanicalSpecies
            // row.
            query += @"
                @FROM PV.Harvest
                INNER JOIN PV_System.BotanicalSpecies ON PV.Harvest.BotanicalSpeciesId = PV_System.BotanicalSpecies.Id 
                LEFT OUTER JOIN PV.Crop ON  PV.Harvest.Id = PV.Crop.CropId AND PV.Crop.DomainId = @DomainId 
                LEFT OUTER JOIN PV.Variety ON PV.Harvest.Id = PV.Variety.VarietyId AND PV.Variety.DomainId = @DomainId ";

            // Outside sync mode the domain filter is always written, and the custom-only,
            // visible-only and species filters are added as the filter asks.
            if (harvestFilter.FilterInfoLevels != Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.Sync)
            {
                query += @" @WHERE PV.Harvest.DomainId = @DomainId ";

                if (harvestFilter.DisplayOnlyCustomHarvest)
                {
                    query += " AND PV.Harvest.IsCustom = 1 ";
                }

                if (harvestFilter.DefaultFilterSettings?.DisplayOnlyVisibleInList ?? false)
                {
                    query += " AND PV.Harvest.IsVisible = 1 ";
                }

                if ((harvestFilter.HarvestFilterSettings != null) && (harvestFilter.HarvestFilterSettings.BotanicalSpeciesIds.IsNotNullOrEmpty()))
                {
                    query += " AND PV.Harvest.BotanicalSpeciesId IN (SELECT Id FROM @BotanicalSpeciesIds)";
                }
            }
            else
            {
                // In sync mode for actions other than Delete, the domain filter and, when ids are
                // given, the @HarvestIds filter apply; for Delete no domain filter is written and
                // only the custom-only test adds a WHERE part.
                if (syncAction != SyncAction.Delete)
                {
                    query += " @WHERE PV.Harvest.DomainId = @DomainId ";

                    if (harvestFilter.DisplayOnlyCustomHarvest)
                    {
                        query += " AND PV.Harvest.IsCustom = 1 ";
                    }

                    if (harvestFilter.SyncFilter != null && harvestFilter.SyncFilter.IdsToLoad.IsNotNullOrEmpty())
                    {
                        query += " AND PV.Harvest.Id IN (SELECT Id FROM @HarvestIds) ";
                    }
                }
                else
                {
                    if (harvestFilter.DisplayOnlyCustomHarvest)
                    {
                        query += " @WHERE PV.Harvest.IsCustom = 1 ";
                    }
                }
            }

            // With OnlyLoadUsed only harvests referenced by an action of the @FarmGroupId group in
            // the current domain are kept; either way the text ends with a semicolon.
            query += harvestFilter.OnlyLoadUsed
                ? " AND EXISTS (" +
                "SELECT TOP 1 1 " +
                "FROM PV.ActionSupport_Harvest " +
                "INNER JOIN PV.Action ON (PV.Action.Id = PV.ActionSupport_Harvest.ActionId AND PV.Action.DomainId = PV.ActionSupport_Harvest.DomainId) " +
                "WHERE PV.ActionSupport_Harvest.HarvestId = PV.Harvest.Id " +
                "AND PV.Action.FarmGroupId = @FarmGroupId " +
                "AND PV.ActionSupport_Harvest.DomainId = @DomainId);"
                : ";";

            return query;
        }

        #region GetUsedHarvests
        /// <summary>
        /// Gets the harvests currently used by a plot for each farm group.
        /// </summary>
        /// <param name="harvestYearId">The harvest year id.</param>
        /// <param name="farmGroupIds">The list of farm group ids.</param>
        /// <param name="conn">The DB connection.</param>
        /// <param name="br">Business result.</param>
        /// <returns>The used harvest for each of the given farm groups, in a dictionay with the farm group ids as key and the used harvest ids as value.</returns>
        public static Dictionary<Guid, List<Guid>> GetUsedHarvests(Guid? harvestYearId, IList<Guid> farmGroupIds, Connect conn, BusinessResult br)
        {
            // Build query
            string query = @"
SELECT DISTINCT A.FarmGroupId, ASH.HarvestId
FROM PV.ActionSupport_Harvest ASH
    INNER JOIN PV.Action A ON A.Id = ASH.ActionId AND A.DomainId = ASH.DomainId
WHERE A.DomainId = @DomainId
    AND A.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)
";
            // The year filter and its parameter are added under the same test, so a null
            // harvestYearId covers every year.
            if (harvestYearId.HasValue)
            {
                query += @"
    AND A.HarvestYearId = @HarvestYearId
";
            }

            Dictionary<Guid, List<Guid>> usedHarvests = new Dictionary<Guid, List<Guid>>();
            // Every requested farm group gets an entry first, so groups without used harvests map
            // to an empty list; a duplicate id in farmGroupIds makes Dictionary.Add throw an
            // ArgumentException.
            foreach (Guid farmGroupId in farmGroupIds)
            {
                usedHarvests.Add(farmGroupId, new List<Guid>());
            }

            // Execute query
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(conn, br))
            using (var cmd = session.CreateSqlCommand(query))
            {
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", farmGroupIds));
                if (harvestYearId.HasValue)
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId.Value));
                }

                using (var result = cmd.ExecuteReader())
                {
                    while (result.Read())
                    {
                        Guid farmGroupId = result.GetValue<Guid>("FarmGroupId");
                        Guid harvestId = result.GetValue<Guid>("HarvestId");
                        // The IN filter limits rows to the requested groups, so the indexer always
                        // finds an entry, and DISTINCT keeps a harvest from being listed twice for
                        // one group.
                        usedHarvests[farmGroupId].Add(harvestId);
                    }
                }

                // The dictionary is returned even when the session is not completed.
                if (br.IsSuccess)
                {
                    session.Complete();
                }

                return usedHarvests;
            }
        }
        #endregion GetUsedHarvests

        #region Lookup

        /// <summary>
        /// Load existing Harvests.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="conn">The connection.</param>
        /// <param name="br">Business result.</param>
        /// <returns>A list of every existing Harvest or a subset if some defaults values are set in the filter.</returns>
        public static List<LookupHarvest> Load(LookupHarvestFilter filter, Connect conn, BusinessResult br)
        {
            // Builds one SELECT over the harvests of the current domain with species, unit and
            // vegetal product names, appends a WHERE condition with its parameter for each filter
            // setting, and maps the rows into LookupHarvest items with a localized kind name and
            // an origin kind.
            List<SqlParameter> parameters = new List<SqlParameter>();
            // The text from GetResourceString is the first argument of ISNULL, so PV.Unit.Symbol
            // is used wherever that expression is null; vegetal product names are joined only from
            // the Lanlavik domain.
            string query = string.Format(
                CultureInfo.InvariantCulture,
                @"
SELECT 
    PV.Harvest.Id AS Id,
    PV.Harvest.Name AS Name,
    PV.Harvest.UnitId AS UnitId,
    ISNULL({0}, PV.Unit.Symbol) AS UnitSymbol,
    PV.Harvest.HarvestKindId AS HarvestKindId,
    PV.Harvest.BotanicalSpeciesId AS BotanicalSpeciesId,
    PV_System.BotanicalSpecies.Name AS BotanicalSpeciesName,
    PV.Harvest.IsVisible AS IsVisible,
    PV.Variety.VarietyId,
    PV.Crop.CropId,
    PV.Harvest.IsCustom,
    VP.Name AS VegetalProductName
FROM PV.Harvest
    INNER JOIN PV_System.BotanicalSpecies ON PV.Harvest.BotanicalSpeciesId = PV_System.BotanicalSpecies.Id
    INNER JOIN PV.Unit ON PV.Harvest.UnitId = PV.Unit.Id
    LEFT OUTER JOIN PV.Crop ON  PV.Harvest.Id = PV.Crop.CropId AND PV.Crop.DomainId = PV.Harvest.DomainId
    LEFT OUTER JOIN PV.Variety ON PV.Harvest.Id = PV.Variety.VarietyId AND PV.Variety.DomainId = PV.Harvest.DomainId
    LEFT OUTER JOIN PV_System.VegetalProduct VP ON PV.Harvest.VegetalProductId = VP.Id AND VP.DomainId = @LanlavikDomainId
WHERE PV.Harvest.DomainId = @DomainId", SqlQueryService.GetResourceString("PV.Unit.SymbolResourceId"));
            parameters.Add(SqlQueryService.CreateDomainIdParameter());
            parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

            // A non-null IdsToLoad adds the IN filter even when it is empty, in which case no row
            // is returned; null means no id filter.
            if (filter.IdsToLoad != null)
            {
                query += "\r\n    AND PV.Harvest.Id IN (SELECT Id FROM @Ids)";
                parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", filter.IdsToLoad));
            }

            if (filter.FilterValue != null)
            {
                // The name test uses LIKE with the collation clause from GetCollate, and the
                // pattern comes from CreateContainsStringParameter.
                query += FormattableString.Invariant($@" 
    AND (PV.Harvest.Name LIKE @FilterValue {SqlQueryService.GetCollate()})");
                parameters.Add(SqlQueryService.CreateContainsStringParameter("@FilterValue", filter.FilterValue));
            }

            // Keeps harvests used by an action of the filter's harvest year in one of its farm
            // groups; HarvestYearId and FarmGroupIds are read only in this case.
            if (filter.UsedActionOnly)
            {
                query += @"
    AND PV.Harvest.Id IN (
        SELECT PV.ActionSupport_Harvest.HarvestId
        FROM PV.Action
            INNER JOIN PV.ActionSupport_Harvest ON PV.Action.DomainId = PV.ActionSupport_Harvest.DomainId AND PV.Action.Id = PV.ActionSupport_Harvest.ActionId
        WHERE PV.Action.DomainId = @DomainId 
            AND PV.Action.HarvestYearId = @HarvestYearId
            AND PV.Action.FarmGroupId IN (SELECT id FROM @FarmGroupIds)
        )
";
                parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", filter.HarvestYearId));
                parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", filter.FarmGroupIds));
            }

            if (filter.BotanicalSpeciesIds != null)
            {
                // As with IdsToLoad, an empty but non-null species list filters out every row.
                query += "\r\n    AND PV.Harvest.BotanicalSpeciesId IN (SELECT Id FROM @BotanicalSpeciesIds)";
                parameters.Add(SqlQueryService.CreateIntTableParameter("@BotanicalSpeciesIds", filter.BotanicalSpeciesIds));
            }

            if (filter.HarvestKinds != HarvestKinds.None)
            {
                // Bitwise test: a row matches when its kind id shares at least one bit with the
                // filter. Example: a filter of 3 matches kind ids 1, 2 and 3, while a kind id of 0
                // never matches.
                query += "\r\n    AND (PV.Harvest.HarvestKindId & @HarvestKindId) != 0";
                parameters.Add(SqlQueryService.CreateIntParameter("@HarvestKindId", (int)filter.HarvestKinds));
            }

            // The two flags combine: both true add no visibility test, one false keeps only the
            // other group, and both false add IsVisible = 0 and IsVisible = 1 together, so no row
            // is returned.
            if (!filter.ShowVisible)
            {
                query += "\r\n    AND PV.Harvest.IsVisible = 0";
            }

            if (!filter.ShowHidden)
            {
                query += "\r\n    AND PV.Harvest.IsVisible = 1";
            }

            var result = new List<LookupHarvest>();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(conn, br))
            using (var cmd = session.CreateSqlCommand(query))
            {
                foreach (SqlParameter parameter in parameters)
                {
                    cmd.Parameters.Add(parameter);
                }

                // Spellings are indexed by the kind's integer value, index 0 for Undefined, 1 for
                // Main and 2 for Other, each read in the language of the current service context.
                var harvestKindSpellings = new[]
                {
                    ApplicationResources.Instance.GetStringByLanguage("Core.Harvest.InputHarvestForm.Undefined", ServiceContext.Current.Language),
                    ApplicationResources.Instance.GetStringByLanguage("Core.Harvest.InputHarvestForm.Main", ServiceContext.Current.Language),
                    ApplicationResources.Instance.GetStringByLanguage("Core.Harvest.InputHarvestForm.Other", ServiceContext.Current.Language),
                };

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var h = new LookupHarvest
                        {
                            Id = reader.GetValue<Guid>("Id"),
                            Name = reader.GetValue("Name", string.Empty),
                            UnitId = reader.GetValue<Guid>("UnitId"),
                            UnitSymbol = reader.GetValue("UnitSymbol", string.Empty),
                            HarvestKind = (HarvestKinds)reader.GetValue<int>("HarvestKindId"),
                            BotanicalSpeciesId = reader.GetValue<int>("BotanicalSpeciesId"),
                            BotanicalSpeciesName = reader.GetValue("BotanicalSpeciesName", string.Empty),
                            IsVisible = reader.GetValue<short>("IsVisible"),
                            VegetalProductName = reader.GetStringValue("VegetalProductName"),
                        };
                        // A kind value outside 0 to 2 indexes past the array and throws an
                        // IndexOutOfRangeException.
                        h.HarvestKindName = harvestKindSpellings[(int)h.HarvestKind];
                        // Same origin precedence as in LoadHarvests: custom first, then a crop
                        // row, then a variety row, otherwise the default.
                        if (SqlQueryService.GetSmallIntFromDataReader(reader, "IsCustom") == 1)
                        {
                            h.HarvestOriginKind = HarvestOriginKind.Custom;
                        }
                        else if (!SqlQueryService.GetGuidFromDataReader(reader, "CropId").IsNullOrEmpty())
                        {
                            h.HarvestOriginKind = HarvestOriginKind.StandardCrop;
                        }
                        else if (!SqlQueryService.GetGuidFromDataReader(reader, "VarietyId").IsNullOrEmpty())
                        {
                            h.HarvestOriginKind = HarvestOriginKind.StandardVariety;
                        }

                        result.Add(h);
                    }
                }

                // The session completes only on success, and the list is returned either way.
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }
        #endregion Lookup
    }
}
