/*
 * Reads and writes burying-mode rows of PV.BurryingMode for the current domain, with national rows
 * kept under the Lanlavik domain. Adding and updating run one parameterised statement per non-null
 * mode inside a new transaction scope, stop at the first SqlException and commit only when
 * businessResult holds no violations. Loading builds a query from the filter, binds the domain and
 * an optional sync id list, passes the command to SqlQueryService.CompleteQuery, then applies a
 * row threshold while reading. Deleting splits the requested ids into national rows, rows still
 * referenced by operations or actions, and free rows, then deletes, hides or deletes them in one
 * transaction. Each write command gets the SyncConcept context before it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Burrying;
using Lanlavik.PV.Common.Sync;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.List.Burrying
{
    /// <summary>
    /// Holds no instance fields: each public method opens its own connection or session, so calls
    /// need no particular order.
    /// </summary>
    public class BurryingModeDalService
    {
        /// <summary>
        /// Syncconcept associé pour le service de synchro
        /// </summary>
        public static SyncConcept SyncConcept { get { return SyncConcept.BurryingMode; } }

        #region AddBurryingModes

        /// <summary>
        /// Ajoute des modes d'enfouissement en base.
        /// </summary>
        /// <param name="burryingModeFilter">Filtre pour le chargement des modes d'enfouissement et des objets liés</param>
        /// <param name="burryingModes">Modes d'enfouissement à ajouter en base.</param>
        public void AddBurryingModes(BurryingModeFilter burryingModeFilter, BurryingModeCollection burryingModes,
            BusinessResult businessResult)
        {
            // A null collection or filter is rejected before any database work; the sync check
            // receives whether the ForSyncLoad flag is set in the filter.
            ParameterHelper.CheckNullParameter(burryingModes, "burryingModes");
            ParameterHelper.CheckNullParameter(burryingModeFilter, "burryingModeFilter");
            SyncSqlQueryService.CheckSyncNullParameter((burryingModeFilter.FilterInfoLevels &
                                                        FilterInfoLevels.ForSyncLoad) == FilterInfoLevels.ForSyncLoad);

            // A null businessResult is replaced by a local one so the violation checks below still
            // work, but the caller then sees none of the recorded errors.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // RequiresNew gives these inserts their own transaction, separate from any ambient
            // one; disposing the scope without Complete rolls back every row inserted by this
            // call.
            using (TransactionScope transactionScope =
                TransactionScopeHelper.GetNewTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
            {
                using (Connect dbConnection = new Connect())
                {
                    dbConnection.Open();

					// One statement text is reused for every mode; the @DomainId value comes from
					// CreateDomainIdParameter, not from the entity.
					string query =
										"INSERT INTO PV.BurryingMode (Id,Name,NationalId,IsVisible,DomainId)" +
										"                                        VALUES (@BurryingModeId,@Name,@NationalId,@IsVisible,@DomainId);";

                    foreach (BurryingMode burryingMode in burryingModes)
                    {
                        // Null entries in the collection are skipped without recording any
                        // violation.
                        if (burryingMode != null)
                        {
                            try
                            {
                                // A new command is built for each mode, carrying the
                                // current-domain id, the mode's key and its Name, NationalId and
                                // IsVisible values.
                                using (SqlCommand sqlCommand = dbConnection.CreateSqlCommand(query))
                                {
                                    sqlCommand.Parameters.Clear();
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@BurryingModeId", burryingMode.Id));
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", burryingMode.Name, false));
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@NationalId", burryingMode.NationalId));
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsVisible", Convert.ToInt32(burryingMode.IsVisible)));
                                    // UseContextInQuery receives SyncConcept and the command, so
                                    // the same burying-mode context is applied to every write this
                                    // class issues.
                                    SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCommand);
                                    sqlCommand.ExecuteNonQuery();
                                }
                            }
                            catch (SqlException sqlException)
                            {
                                // The handler turns the database error into violations on
                                // businessResult for this mode; break ends the loop, so later
                                // modes are not attempted.
                                new SqlDataExceptionHandlerBurryingMode().Analyze(sqlException, burryingMode, businessResult);
                                break;
                            }
                        }
                    }

                    // Commit is all-or-nothing: any violation, from the handler or already present
                    // in a businessResult passed in, leaves the scope incomplete and every insert
                    // of this call is rolled back.
                    if (!businessResult.HasViolations())
                    {
                        transactionScope.Complete();
                    }
                }
            }
        }

        #endregion

        #region LoadBurryingModes

        /// <summary>
        /// Charge les modes d'enfouissement filtré.
        /// </summary>
        /// <param name="burryingModeFilter">Filtre pour le chargement des modes d'enfouissement et des objets liés</param>
        /// <returns>Collection de modes d'enfouissement chargés.</returns>
        public BurryingModeCollection LoadBurryingModes(BurryingModeFilter burryingModeFilter, BusinessResult businessResult)
        {
            // Created first so that an early return after a failed threshold read still hands back
            // an empty, non-null collection.
            var burryingModeCollection = new BurryingModeCollection();
            // Stays 0 unless a threshold is read below; the value is passed to CompleteQuery and
            // SaveLastEntityId in every case.
            var thresholdValue = 0;
           
            ParameterHelper.CheckNullParameter(burryingModeFilter, "burryingModeFilter");
            SyncSqlQueryService.CheckSyncNullParameter(burryingModeFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.ForSyncLoad));
            // The current sync action later decides, in ReadBurryingMode, whether only the Id or
            // the whole row is read.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

            // The session receives businessResult and the burying-mode exception handler type; its
            // work is completed only when businessResult reports success at the end.
            using (var session = new DataAccessSession<SqlDataExceptionHandlerBurryingMode>(null, businessResult))
            {
                using (var command = session.CreateSqlCommand(GetLoadBurryingModesQuery(burryingModeFilter)))
                {
                    // A threshold is read for any load with the ForSyncLoad flag and for loads
                    // that ask to respect it; other loads keep thresholdValue at 0.
                    if (burryingModeFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.ForSyncLoad) ||
                        burryingModeFilter.RespectThreshold)
                    {
                        // The threshold read reports into a separate result that is merged
                        // afterwards, so its outcome joins businessResult and a failure ends the
                        // load with the empty collection.
                        var businessResult2 = new BusinessResult();

                        thresholdValue = Lanlavik.PV.Common.Threshold.ThresholdService.GetThresholdValue(
                                Lanlavik.PV.Common.Threshold.ThresholdConcept.BurryingMode,
                                session.Connection, businessResult2);
                        businessResult.Merge(businessResult2);

                        if (!businessResult.IsSuccess)
                        {
                            return burryingModeCollection;
                        }
                    }

                    // With DataKinds None the @DomainId placeholder is bound to the Lanlavik
                    // domain, reading national modes; any other value binds the current domain.
                    if (burryingModeFilter.DataKinds == DataKinds.None)
                    {
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@DomainId"));
                    }
                    else
                    {
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    }

                    // The id table is bound under the same condition that
                    // GetLoadBurryingModesQuery uses to add its @Ids clause, so query text and
                    // parameters stay in step.
                    if (burryingModeFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.ForSyncLoad) &&
                        burryingModeFilter.SyncFilter.IdsToLoad != null && burryingModeFilter.SyncFilter.IdsToLoad.Any())
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", burryingModeFilter.SyncFilter.IdsToLoad));
                    }

                    // The command text still holds the @SELECT, @FROM and @WHERE markers here;
                    // CompleteQuery receives it with the table name, key column and threshold
                    // before it is executed.
                    SqlQueryService.CompleteQuery(command, "PV.BurryingMode", "Id", thresholdValue);

                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Any load with the ForSyncLoad flag keeps every row; otherwise a row
                            // is kept while RespectThreshold is false or the count before adding
                            // is at most thresholdValue. With a threshold of 3, rows one to four
                            // are added (counts 0 to 3) and the fifth clears the collection and
                            // records HasTooManyItems as an Error.
                            if ((burryingModeFilter.FilterInfoLevels == FilterInfoLevels.ForSyncLoad ||
                                 (burryingModeFilter.RespectThreshold == false ||
                                  burryingModeCollection.Count <= thresholdValue)) ||
                                burryingModeFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.ForSyncLoad))
                            {
                                burryingModeCollection.Add(ReadBurryingMode(syncAction, reader));
                            }
                            else if (burryingModeFilter.FilterInfoLevels != FilterInfoLevels.ForSyncLoad)
                            {
                                //Le nombre de ligne max est atteint
                                burryingModeCollection.Clear();
                                 businessResult.Violations.Add(BusinessErrorKindsPV.Rule.HasTooManyItems,
                                    BusinessViolationLevel.Error);
                            }
                        }

                        // Only an exact ForSyncLoad level, not a combined flag value, stores the
                        // last loaded entity Id together with the threshold for the sync service.
                        if (burryingModeFilter.FilterInfoLevels == FilterInfoLevels.ForSyncLoad)
                        {
                            SyncSqlQueryService.SaveLastEntityId<BurryingMode, Guid>(burryingModeCollection,
                                (BurryingMode item) => item.Id, thresholdValue);
                        }
                    }
                }

                // Without success the session is disposed uncompleted, but the collection built so
                // far is still returned.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return burryingModeCollection;
        }

        /// <summary>
        /// Charge un mode d'enfouissement depuis un DataReader
        /// </summary>
        /// <param name="syncAction">Synchronization action</param>
        /// <param name="reader">Data reader providing one line</param>
        /// <returns>Mode d'enfouissement chargé depuis le DataReader</returns>
        private static BurryingMode ReadBurryingMode(SyncAction syncAction, DataAccessReaderResult reader)
        {
            // Builds one entity from the reader's current row.
            var burryingMode = new BurryingMode();
            // The Id is read through the sync helper for every sync action, including Delete.
            burryingMode.Id = SyncSqlQueryService.GetEntityId<Guid>(reader, "Id");

            // For a Delete sync action only the Id is filled; Name, NationalId and IsVisible keep
            // their default values.
            if (syncAction != SyncAction.Delete)
            {
                burryingMode.NationalId = SqlQueryService.GetNullableGuidFromDataReader(reader, "NationalId");
                burryingMode.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                // IsVisible is read with the small-int reader, while the add and update methods
                // write it as an int parameter.
                burryingMode.IsVisible = SqlQueryService.GetSmallIntFromDataReader(reader, "IsVisible");
            }

            return burryingMode;
        }

        /// <summary>
        /// Recupère la requete pour charger les modes d'enfouissement
        /// </summary>
        /// <returns>Requete permettant le chargement des modes d'enfouissement</returns>
        private static string GetLoadBurryingModesQuery(BurryingModeFilter burryingModeFilter)
        {
           // The base query always filters on @DomainId, so every caller must bind that parameter;
           // LoadBurryingModes binds it to the Lanlavik or the current domain.
           var query =
                                        @"@SELECT 
                                                    PV.BurryingMode.Id,
                                                    PV.BurryingMode.Name,
                                                    PV.BurryingMode.NationalId,
                                                    PV.BurryingMode.IsVisible
                                            @FROM PV.BurryingMode 
                                            @WHERE PV.BurryingMode.DomainId = @DomainId ";

            // Visible-only filtering applies when DefaultFilterSettings exists and asks for it,
            // but not when the level is exactly ForSyncLoad, so such a sync load also returns
            // hidden modes.
            if (burryingModeFilter.DefaultFilterSettings != null &&
               burryingModeFilter.DefaultFilterSettings.DisplayOnlyVisibleInList && burryingModeFilter.FilterInfoLevels != FilterInfoLevels.ForSyncLoad)
            {
                query += " AND PV.BurryingMode.IsVisible = 1 ";
            }

            // The id restriction is added only for a sync load with a non-empty IdsToLoad; a null
            // or empty list loads every mode of the bound domain.
            if ((burryingModeFilter.FilterInfoLevels & FilterInfoLevels.ForSyncLoad) == FilterInfoLevels.ForSyncLoad && burryingModeFilter.SyncFilter.IdsToLoad != null && burryingModeFilter.SyncFilter.IdsToLoad.Any())
            {
                query += " and PV.BurryingMode.Id in (select Id from @Ids)";
            }


            query += " ; ";

            return query;
        }

        #endregion

        #region UpdateBurryingModes

        /// <summary>
        /// Met à jour des modes d'enfouissement en base.
        /// </summary>
        /// <param name="burryingModeFilter">Filtre pour le chargement des modes d'enfouissement et des objets liés</param>
        /// <param name="burryingModes">Modes d'enfouissement à mettre à jour en base.</param>
        public void UpdateBurryingModes(BurryingModeFilter burryingModeFilter, BurryingModeCollection burryingModes,
            BusinessResult businessResult)
        {
            // Same guards as the add method: a null collection or filter is rejected before any
            // connection is opened.
            ParameterHelper.CheckNullParameter(burryingModes, "burryingModes");
            ParameterHelper.CheckNullParameter(burryingModeFilter, "burryingModeFilter");
            SyncSqlQueryService.CheckSyncNullParameter((burryingModeFilter.FilterInfoLevels &
                                                        FilterInfoLevels.ForSyncLoad) == FilterInfoLevels.ForSyncLoad);

            // Without a caller-supplied result a local one is used, so the caller cannot see
            // update violations.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // All updates of this call share one new transaction, committed only if no violation
            // was recorded.
            using (TransactionScope transactionScope =
                TransactionScopeHelper.GetNewTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
            {
                using (Connect dbConnection = new Connect())
                {
                    dbConnection.Open();

					// The WHERE clause matches both Id and DomainId, so a mode stored under
					// another domain, including a national one, is not changed by this statement.
					string query =    @"UPDATE PV.BurryingMode
                                                SET 
                                                    Name = @Name,
                                                    NationalId = @NationalId,
                                                    IsVisible = @IsVisible
                                                WHERE Id = @BurryingModeId AND DomainId = @DomainId;";

                    foreach (BurryingMode burryingMode in burryingModes)
                    {
                        if (burryingMode != null)
                        {
                            try
                            {
                                using (SqlCommand sqlCommand = dbConnection.CreateSqlCommand(query))
                                {
                                    sqlCommand.Parameters.Clear();
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@BurryingModeId", burryingMode.Id));
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@NationalId", burryingMode.NationalId));
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", burryingMode.Name, false));
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsVisible", Convert.ToInt32(burryingMode.IsVisible)));
                                    SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCommand);
                                    // Unlike the insert, the statement runs through
                                    // ExecuteUpdateQuery, which also receives businessResult, so
                                    // any violation it records prevents the commit below.
                                    SqlQueryService.ExecuteUpdateQuery(sqlCommand, businessResult);
                                }
                            }
                            catch (SqlException sqlException)
                            {
                                // A SqlException becomes violations for this mode and ends the
                                // loop; modes after it are not updated.
                                new SqlDataExceptionHandlerBurryingMode().Analyze(sqlException, burryingMode, businessResult);
                                break;
                            }
                        }
                    }

                    // Any violation, including one present before the call, rolls back every
                    // update of this call.
                    if (!businessResult.HasViolations())
                    {
                        transactionScope.Complete();
                    }
                }
            }
        }

        #endregion

        #region DeleteBurryingModes

        /// <summary>
        /// Deletes or hides the given ids in one new transaction; burryingModeIds is modified in
        /// place, because national ids are removed from it during the first step.
        /// </summary>
        public void DeleteBurryingModes(BurryingModeFilter burryingModeFilter, List<Guid> burryingModeIds, BusinessResult businessResult)
        {
            // Null id list or filter is rejected before any work; the sync check again receives
            // whether ForSyncLoad is set.
            ParameterHelper.CheckNullParameter(burryingModeIds, "burryingModeIds");
            ParameterHelper.CheckNullParameter(burryingModeFilter, "burryingModeFilter");
            SyncSqlQueryService.CheckSyncNullParameter((burryingModeFilter.FilterInfoLevels &
                                                        FilterInfoLevels.ForSyncLoad) == FilterInfoLevels.ForSyncLoad);

            // These lists are filled step by step below; usedBurryingModes is reused for two
            // different sets, first for national ids and then for referenced ids.
            List<Guid> nationalBurryingModes        = null;
            List<Guid> unusedNationalBurryingModes  = null;
            List<Guid> usedBurryingModes            = null;
            List<Guid> unusedBurryingModesList      = null;
            BurryingMode burryingModeFound      = null;

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // An empty id list does nothing: no connection, no transaction and no violation.
            if (burryingModeIds.Count > 0)
            {
                using (TransactionScope transactionScope =
                    TransactionScopeHelper.GetNewTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
                {
                    using (Connect dbConnection = new Connect())
                    {
                        // The try covers every step, so a SqlException anywhere skips the commit
                        // and the whole deletion is rolled back when the scope is disposed.
                        try
                        {
                            dbConnection.Open();

                            #region récupère les modes d'enfouissement nationaux utilisés
                            // Finds which requested ids exist in the current domain or in the
                            // Lanlavik domain, returning each row's DomainId for the split below.
                            string queryGetNationalBurryingMode =
                                                                @"  SELECT Id, DomainId
                                                                FROM PV.BurryingMode
                                                                WHERE (PV.BurryingMode.DomainId = @DomainId OR PV.BurryingMode.DomainId = @LanlavikDomainId) 
                                                                AND PV.BurryingMode.Id IN (SELECT Id FROM @burryingModeIds);";

                            using (SqlCommand sqlCommand = dbConnection.CreateSqlCommand(queryGetNationalBurryingMode))
                            {
                                sqlCommand.Parameters.Clear();
                                sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                                // The ids are sent as a table-valued parameter, so the whole list
                                // is checked in one query.
                                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@burryingModeIds", burryingModeIds));
                                nationalBurryingModes = new List<Guid>();

                                using (SqlDataReader dataReader = sqlCommand.ExecuteReader())
                                {
                                    while (dataReader.Read())
                                    {
                                        var domainId = SqlQueryService.GetIntFromDataReader(dataReader, "DomainId");
                                        var _burryingModeId = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");

                                        // A row in the Lanlavik domain is treated as national: its
                                        // id is recorded once and removed from burryingModeIds, so
                                        // the later hide and delete steps handle only non-national
                                        // ids.
                                        if (domainId == PVContextService.GetLanlavikDomain(out BusinessResult outBusinessResult))
                                        {
                                            if (nationalBurryingModes.Contains(_burryingModeId) == false)
                                            {
                                                nationalBurryingModes.Add(_burryingModeId);
                                            }
                                            if (burryingModeIds.Contains(_burryingModeId))
                                            {
                                                burryingModeIds.Remove(_burryingModeId);
                                            }
                                        }
                                    }
                                }
                            }
                            #endregion 

                            #region vérifie quels modes d'enfouissement nationaux sont encore utilisés
                            // National handling runs only when at least one requested id belongs
                            // to the Lanlavik domain.
                            if (EnumerableHelper.IsNotNullOrEmpty(nationalBurryingModes))
                            {
                                // Lists the national ids that some row of the current domain still
                                // points to through NationalId; these ids are collected in
                                // unusedNationalBurryingModes.
                                string query =          @"   SELECT NationalId
                                                                            FROM PV.BurryingMode
                                                                            WHERE PV.BurryingMode.NationalId IN (SELECT Id FROM @nationalBurryingModeIds)
                                                                            AND PV.BurryingMode.DomainId = @DomainId;";

                                using (SqlCommand sqlCommand = dbConnection.CreateSqlCommand(query))
                                {
                                    sqlCommand.Parameters.Clear();
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@nationalBurryingModeIds", nationalBurryingModes));
                                    unusedNationalBurryingModes = new List<Guid>();

                                    using (SqlDataReader dataReader = sqlCommand.ExecuteReader())
                                    {
                                        while (dataReader.Read())
                                        {
                                            var nationalId = SqlQueryService.GetGuidFromDataReader(dataReader, "NationalId");

                                            if (!unusedNationalBurryingModes.Contains(nationalId))
                                                unusedNationalBurryingModes.Add(nationalId);
                                        }
                                    }
                                }

                                // Except keeps the national ids that no current-domain row
                                // references. For example, requested national ids A and B with a
                                // local row whose NationalId is A put A in the referenced list and
                                // B here, so only B is deleted.
                                usedBurryingModes = nationalBurryingModes.Except(unusedNationalBurryingModes).ToList();

                                if(usedBurryingModes.Count > 0)
                                {
                                    // Deletes those national ids from the current or the Lanlavik
                                    // domain; the table parameter named
                                    // @unusedNationalBurryingModes is bound to usedBurryingModes.
                                    query =             @"   DELETE BurryingMode 
                                                                            FROM PV.BurryingMode 
                                                                            WHERE (PV.BurryingMode.DomainId = @DomainId OR PV.BurryingMode.DomainId = @LanlavikDomainId) 
                                                                            AND PV.BurryingMode.Id IN (SELECT Id FROM @unusedNationalBurryingModes);";
                                    using (SqlCommand sqlCommand = dbConnection.CreateSqlCommand(query))
                                    {
                                        sqlCommand.Parameters.Clear();
                                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                        sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@unusedNationalBurryingModes", usedBurryingModes));
                                        SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCommand);

                                        sqlCommand.ExecuteNonQuery();
                                    }
                                }

                            }
                            #endregion

                            #region delete burryingModes

                            // Runs only if ids remain after national ones were removed; if every
                            // requested id was national, this step is skipped.
                            if (EnumerableHelper.IsNotNullOrEmpty(burryingModeIds))
                            {
                                #region get used burryingModes
                                // UNION returns each remaining id referenced by an operation or an
                                // action of the current domain; an id used in both tables comes
                                // back once.
                                string query                = @"SELECT BurryingModeId
                                                                FROM PV.Operation
                                                                WHERE PV.Operation.BurryingModeId IN (SELECT Id FROM @burryingModeIds)
                                                                AND PV.Operation.DomainId = @DomainId

                                                                UNION

                                                                SELECT BurryingModeId
                                                                FROM PV.Action
                                                                WHERE PV.Action.BurryingModeId IN (SELECT Id FROM @burryingModeIds)
                                                                AND PV.Action.DomainId = @DomainId";
                                using (SqlCommand sqlCommand = dbConnection.CreateSqlCommand(query))
                                {
                                    sqlCommand.Parameters.Clear();
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@burryingModeIds", burryingModeIds));
                                    usedBurryingModes = new List<Guid>();

                                    using (SqlDataReader dataReader = sqlCommand.ExecuteReader())
                                    {
                                        while (dataReader.Read())
                                        {
                                            // A new entity carrying only the Id serves as the key
                                            // into businessResult.EntitiesRef for its violation.
                                            burryingModeFound = new BurryingMode();
                                            burryingModeFound.Id = SqlQueryService.GetGuidFromDataReader(dataReader, "BurryingModeId");
                                            // Each referenced id gets a UsingError on its entity
                                            // reference with level None; the final commit check
                                            // ignores this kind, so a referenced mode does not
                                            // block the rest of the deletion.
                                            businessResult.EntitiesRef[burryingModeFound].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.None);

                                            if (usedBurryingModes.Contains(burryingModeFound.Id) == false)
                                            {
                                                usedBurryingModes.Add(burryingModeFound.Id);
                                            }
                                        }
                                    }

                                    // Referenced modes are kept but hidden by setting IsVisible to
                                    // 0, and only for rows of the current domain.
                                    if (usedBurryingModes.Count > 0)
                                    {
                                        //désactive les modes d'enfouissement utilisés
                                        query =         @"UPDATE PV.BurryingMode
                                                                                                        SET PV.BurryingMode.IsVisible = 0
                                                                                                        WHERE PV.BurryingMode.Id IN (SELECT Id FROM @usedBurryingModes)
                                                                                                        AND PV.BurryingMode.DomainId = @DomainId;";
                                        using (SqlCommand SqlCommandUpdate = dbConnection.CreateSqlCommand(query))
                                        {
                                            SqlCommandUpdate.Parameters.Clear();
                                            SqlCommandUpdate.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@usedBurryingModes", usedBurryingModes));
                                            SqlCommandUpdate.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                            SyncSqlQueryService.UseContextInQuery(SyncConcept, SqlCommandUpdate);

                                            SqlCommandUpdate.ExecuteNonQuery();
                                        }
                                    }
                                }
                                #endregion

                                #region deletes unused burryingModes
                                // Ids not referenced anywhere are deleted. For example, remaining
                                // ids C, D and E with C used by an operation leave C hidden and
                                // delete D and E.
                                unusedBurryingModesList = burryingModeIds.Except(usedBurryingModes).ToList();

                                if (unusedBurryingModesList.Count > 0)
                                {
                                    // The DomainId condition limits this delete to rows of the
                                    // current domain.
                                    query =     @"DELETE BurryingMode 
                                                                FROM PV.BurryingMode 
                                                                WHERE PV.BurryingMode.Id IN (SELECT Id FROM @unusedBurryingModesList)
                                                                AND PV.BurryingMode.DomainId = @DomainId;";
                                    using (SqlCommand sqlCommand = dbConnection.CreateSqlCommand(query))
                                    {
                                        sqlCommand.Parameters.Clear();
                                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@unusedBurryingModesList", unusedBurryingModesList));
                                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                        SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCommand);

                                        sqlCommand.ExecuteNonQuery();
                                    }
                                }
                                #endregion
                            }
                            #endregion

                            // The transaction commits when businessResult holds no violation other
                            // than UsingError, which includes violations present before the call.
                            if (businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count == 0)
                            {
                                transactionScope.Complete();
                            }
                        }
                        catch (SqlException sqlException)
                        {
                            // The handler records the database error on businessResult; the scope
                            // is left without Complete, so every change of this call is rolled
                            // back, and the exception is not rethrown here.
                            new SqlDataExceptionHandlerBurryingMode().Analyze(sqlException, businessResult);
                        }
                    }
                }
            }
        }
        #endregion
    }
}
