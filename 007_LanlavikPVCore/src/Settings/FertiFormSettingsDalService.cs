/*
 * Reads and writes PV.FertiFormSettings rows. Each row holds a PlotCountByBlock and an
 * ActionCountByBlock for a domain, either for the domain as a whole (ThirdId NULL) or for one
 * third. Each of the five methods has the same shape: open a TransactionScope, take a connection,
 * run parameterised SQL, and pass any SqlException to SqlDataExceptionHandlerFertiFormSettings,
 * which records it in a BusinessResult. Complete is called only when that result has no
 * violations, so a recorded error leaves the work uncommitted. The single-row load and save pick
 * either the domain-level row or a third's row, while the collection load and save handle several
 * rows, steered by the current sync action and by SyncConcept.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Transactions;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// Overrides the load, save and delete members of SettingsBaseDalService for FertiFormSettings.
    /// It holds no instance state, so its methods share nothing but the database and whatever
    /// transaction their scopes join.
    /// </summary>
    public class FertiFormSettingsDalService : SettingsBaseDalService
    {
        /// <summary>
        /// Sync concept passed to SyncSqlQueryService.UseContextInQuery by both write branches of
        /// SaveAllClientLevelsSettings; being expression-bodied, every read yields PFertiForm.
        /// </summary>
        public static SyncConcept SyncConcept => SyncConcept.PFertiForm;
        /// <summary>
        /// Returns the one settings row for the domain, either the third's row or the domain-level
        /// row. It returns null when no row matches or when a SqlException was caught; in the
        /// second case businessResult holds what the handler found, so callers must check it to
        /// tell an error from an absent row.
        /// </summary>
        public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            FertiFormSettings resultFertiFormSettings = null;

            Connect localConnect = null;

            // The scope option is derived from the caller's Connect. The local connection taken
            // inside the try is released in finally by DisposeConnectLocal, which receives both
            // the local and the caller's connection.
            using (var scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    localConnect = DalHelper.GetConnectLocal(connect);

                    string query = @"  SELECT
                                                        PV.FertiFormSettings.Id,
                                                        PV.FertiFormSettings.PlotCountByBlock,
                                                        PV.FertiFormSettings.ActionCountByBlock
                                                    FROM PV.FertiFormSettings
                                                    WHERE PV.FertiFormSettings.DomainId = @DomainId";

                    // The third's own row is selected only for Client level with a thirdId. Any
                    // other combination falls back to the domain-level row whose ThirdId is NULL,
                    // for instance Client level with a null thirdId, or another level with a
                    // thirdId.
                    if (level == PVContextLevel.Client && thirdId.HasValue)
                    {
                        query += " AND PV.FertiFormSettings.ThirdId = @ThirdId";
                    }
                    else
                    {
                        query += " AND PV.FertiFormSettings.ThirdId IS NULL;";
                    }

                    using (SqlCommand sqlCmd = localConnect.CreateSqlCommand(query))
                    {
                        sqlCmd.Parameters.Clear();

                        sqlCmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));

                        // Must repeat the condition used for the query text, so that @ThirdId is
                        // bound exactly when the query refers to it.
                        if (level == PVContextLevel.Client && thirdId.HasValue)
                        {
                            sqlCmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId.Value));
                        }

                        using (var dataReader = sqlCmd.ExecuteReader())
                        {
                            // Each row replaces the previously built object, so if several rows
                            // match the filter the last one read is returned; with no rows the
                            // result stays null.
                            while (dataReader.Read())
                            {
                                resultFertiFormSettings = new FertiFormSettings();
                                resultFertiFormSettings.SettingsId = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                                resultFertiFormSettings.PlotCountByBlock = SqlQueryService.GetIntFromDataReader(dataReader, "PlotCountByBlock");
                                resultFertiFormSettings.ActionCountByBlock = SqlQueryService.GetIntFromDataReader(dataReader, "ActionCountByBlock");
                            }
                        }
                    }

                    // Without Complete the scope rolls back on dispose; if it joined an outer
                    // transaction, that outer transaction is doomed as well.
                    if (!businessResult.HasViolations())
                    {
                        scope.Complete();
                    }
                }
                catch (SqlException e)
                {
                    var sqlDataExceptionHandler = new SqlDataExceptionHandlerFertiFormSettings();
                    sqlDataExceptionHandler.Analyze(e, businessResult);
                    // Returning inside the using disposes the scope without Complete, and the
                    // finally block still releases the local connection.
                    return null;
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(localConnect, connect);
                }
            }
            return resultFertiFormSettings;
        }

        /// <summary>
        /// Upserts one settings row: an UPDATE keyed on domain and third (ThirdId IS NULL when no
        /// thirdId is given), then an INSERT with the object's SettingsId when the update touched
        /// nothing. Unlike the load, level is never read here, so a thirdId given with any level
        /// writes that third's row.
        /// </summary>
        public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            // The cast throws InvalidCastException for any other SettingsBase subtype.
            FertiFormSettings fertiFormSettings = (FertiFormSettings)settings;

            Connect localConnect = null;

            int numberOfRowUpdated = 0;

            using (var scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                localConnect = DalHelper.GetConnectLocal(connect);
                {
                    try
                    {
                        string query = @" UPDATE PV.FertiFormSettings
                                            SET PV.FertiFormSettings.PlotCountByBlock = @PlotCountByBlock,
											PV.FertiFormSettings.ActionCountByBlock = @ActionCountByBlock
                                            WHERE DomainId = @DomainId ";

                        if (!thirdId.HasValue)
                        {
                            query += " AND ThirdId IS NULL;";
                        }
                        else
                        {
                            query += " AND ThirdId = @ThirdId;";
                        }

                        using (SqlCommand sqlCmd = localConnect.CreateSqlCommand(query))
                        {
                            sqlCmd.Parameters.Clear();
                            // @ThirdId is bound even when the query ends with ThirdId IS NULL; in
                            // that case the text simply does not reference it.
                            sqlCmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                            sqlCmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                            sqlCmd.Parameters.Add(SqlQueryService.CreateIntParameter("@PlotCountByBlock", fertiFormSettings.PlotCountByBlock));
                            sqlCmd.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionCountByBlock", fertiFormSettings.ActionCountByBlock));

                            try
                            {
                                numberOfRowUpdated = sqlCmd.ExecuteNonQuery();
                            }
                            catch (SqlException e)
                            {
                                new SqlDataExceptionHandlerFertiFormSettings().Analyze(e, businessResult);
                            }
                        }
                        // Zero means no row matched, for example the first save for a domain and a
                        // new third. A SqlException from the update is caught above and also
                        // leaves the count at 0, so the insert is still attempted and both errors
                        // end up in businessResult.
                        if (numberOfRowUpdated == 0)
                        {
                            // Insertion d'un nouveau paramètrage car aucune ligne mise a jour
                            query = @"INSERT INTO PV.FertiFormSettings ( 
                                                PV.FertiFormSettings.Id,
                                                PV.FertiFormSettings.ThirdId,
                                                PV.FertiFormSettings.DomainId,
                                                PV.FertiFormSettings.PlotCountByBlock,
                                                PV.FertiFormSettings.ActionCountByBlock)
                                        VALUES( 
                                                @Id,
                                                @ThirdId,
                                                @DomainId,
                                                @PlotCountByBlock,
                                                @ActionCountByBlock);";
                            using (SqlCommand sqlCmd = localConnect.CreateSqlCommand(query))
                            {
                                sqlCmd.Parameters.Clear();
                                // A new row takes the caller's SettingsId as its key, while the
                                // update path never writes Id, so an existing row keeps its own.
                                sqlCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", fertiFormSettings.SettingsId));
                                sqlCmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                                sqlCmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                                sqlCmd.Parameters.Add(SqlQueryService.CreateIntParameter("@PlotCountByBlock", fertiFormSettings.PlotCountByBlock));
                                sqlCmd.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionCountByBlock", fertiFormSettings.ActionCountByBlock));

                                try
                                {
                                    sqlCmd.ExecuteNonQuery();
                                }
                                catch (SqlException e)
                                {
                                    new SqlDataExceptionHandlerFertiFormSettings().Analyze(e, businessResult);
                                }
                            }
                        }

                        // A violation recorded by either statement keeps the scope from
                        // completing, so the upsert is not committed.
                        if (!businessResult.HasViolations())
                        {
                            scope.Complete();
                        }
                    }
                    catch (SqlException e)
                    {
                        var sqlDataExceptionHandler = new SqlDataExceptionHandlerFertiFormSettings();
                        sqlDataExceptionHandler.Analyze(e, businessResult);
                    }
                    finally
                    {
                        DalHelper.DisposeConnectLocal(localConnect, connect);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the listed thirds' rows within the domain supplied by CreateDomainIdParameter.
        /// Unlike the other methods, it requires a non-null connect and uses it directly, always
        /// opens its scope with TransactionScopeOption.Required, and adds to the caller's
        /// businessResult instead of creating a new one.
        /// </summary>
        public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(thirdIds, "thirdIds");

            ParameterHelper.CheckNullParameter(businessResult, "businessResult");

            ParameterHelper.CheckNullParameter(connect, "connect");

            // The check below reads the caller's businessResult, so a violation already present on
            // entry also prevents Complete and the delete is rolled back.
            using (var scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.Required))
            {
                try
                {
                    // A NULL ThirdId never satisfies IN, so the domain-level row is never removed
                    // here; an empty list deletes nothing.
                    string query = @"  DELETE PV.FertiFormSettings 
                                                    WHERE PV.FertiFormSettings.DomainId = @DomainId
                                                    AND PV.FertiFormSettings.ThirdId IN (Select id FROM @thirdIds);";

                    using (SqlCommand sqlCommand = connect.CreateSqlCommand(query))
                    {
                        sqlCommand.Parameters.Clear();
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // All ids travel as one table-valued parameter, which the subquery reads
                        // through its id column.
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", thirdIds));
                        sqlCommand.ExecuteNonQuery();
                    }

                    if (!businessResult.HasViolations())
                    {
                        scope.Complete();
                    }
                }
                catch (SqlException e)
                {
                    SqlDataExceptionHandlerFertiFormSettings sqlDataExceptionHandler = new SqlDataExceptionHandlerFertiFormSettings();

                    sqlDataExceptionHandler.Analyze(e, businessResult);
                }
            }
        }

        /// <summary>
        /// Returns every row of the current ServiceContext domain whose ThirdId is the given third
        /// or NULL. A caller passing a third can therefore receive both that third's row and the
        /// domain-level row, and must tell them apart by ThirdId. An empty collection means no
        /// match, while null means a SqlException was caught and recorded.
        /// </summary>
        public override SettingsBaseCollection LoadAllClientLevelsSettings(FilterBase filterBase, Guid? thirdId, Connect connect, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(filterBase, "filterBase");

            SyncSqlQueryService.CheckSyncNullParameter(filterBase.FilterInfoLevels == FilterInfoLevels.DataBaseSettingsOnly);

            businessResult = new BusinessResult();

            SettingsBaseCollection fertiFormClientSettingsCollection = new SettingsBaseCollection();

            FertiFormSettings resultFertiFormSettings = null;

            Connect localConnect = null;

            // Here the domain comes from the service context, not from a parameter as in
            // LoadDataBaseSettings.
            int domainId = ServiceContext.Current.DomainId;

            // Read once before the query is built; it decides below which last-entity id is reset.
            var syncAction = SyncSqlQueryService.GetSyncAction();

            using (var scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    localConnect = DalHelper.GetConnectLocal(connect);

                    // The @SELECT, @FROM and @WHERE markers are left for
                    // SqlQueryService.CompleteQuery, which receives the table name and key column
                    // and processes the command before it runs, so these markers must be kept.
                    string query = @"  @SELECT
                                                        PV.FertiFormSettings.Id,
                                                        PV.FertiFormSettings.PlotCountByBlock,
                                                        PV.FertiFormSettings.ActionCountByBlock,
                                                        PV.FertiFormSettings.ThirdId
                                                    @FROM
                                                        PV.FertiFormSettings
                                                    @WHERE
                                                        PV.FertiFormSettings.DomainId = @DomainId
                                                        AND
                                                        (PV.FertiFormSettings.ThirdId = @ThirdId
                                                        OR
                                                        PV.FertiFormSettings.ThirdId IS NULL) ; ";

                    using (var sqlCmd = localConnect.CreateSqlCommand(query))
                    {
                        sqlCmd.Parameters.Clear();
                        sqlCmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));

                        // A null or empty Guid binds @ThirdId through the one-argument overload,
                        // without a value; the IS NULL branch of the filter still selects the
                        // domain-level row.
                        if (thirdId.HasValue && thirdId.HasValue && thirdId.Value != Guid.Empty)
                        {
                            sqlCmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId.Value));
                        }
                        else
                        {
                            sqlCmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId"));
                        }

                        // Bypass filtre de synchro
                        if (filterBase.FilterInfoLevels == FilterInfoLevels.DataBaseSettingsOnly)
                        {
                            // Only the last-entity id of the action in progress is reset to the
                            // empty Guid string, and this happens before CompleteQuery processes
                            // the command.
                            if (syncAction == SyncAction.Added)
                            {
                                SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId = Guid.Empty.ToString();
                            }

                            if (syncAction == SyncAction.Updated)
                            {
                                SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId = Guid.Empty.ToString();
                            }
                        }

                        // Runs after every parameter is bound and the sync context is adjusted,
                        // and before ExecuteReader, so it works on the finished parameter set.
                        SqlQueryService.CompleteQuery(sqlCmd, "PV.FertiFormSettings", "Id");

                        using (SqlDataReader dataReader = sqlCmd.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                resultFertiFormSettings = new FertiFormSettings();
                                // The key is read through SyncSqlQueryService.GetEntityId rather
                                // than the plain Guid reader used in LoadDataBaseSettings.
                                resultFertiFormSettings.SettingsId = SyncSqlQueryService.GetEntityId<Guid>(dataReader, "Id");
                                resultFertiFormSettings.PlotCountByBlock = SqlQueryService.GetIntFromDataReader(dataReader, "PlotCountByBlock");
                                resultFertiFormSettings.ActionCountByBlock = SqlQueryService.GetIntFromDataReader(dataReader, "ActionCountByBlock");

                                // The thirdId argument is reused as a per-row variable; its
                                // original value is no longer needed once the parameters are
                                // bound.
                                thirdId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "ThirdId");

                                // A NULL or empty ThirdId leaves the property as the new object
                                // holds it, so a domain-level row is added without a third.
                                if (thirdId.HasValue && thirdId.HasValue && thirdId.Value != Guid.Empty)
                                {
                                    resultFertiFormSettings.ThirdId = thirdId.Value;
                                }

                                fertiFormClientSettingsCollection.Add(resultFertiFormSettings);
                            }
                        }
                    }

                    if (!businessResult.HasViolations())
                    {
                        scope.Complete();
                    }
                }
                catch (SqlException e)
                {
                    var sqlDataExceptionHandler = new SqlDataExceptionHandlerFertiFormSettings();
                    sqlDataExceptionHandler.Analyze(e, businessResult);
                    return null;
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(localConnect, connect);
                }
            }
            return fertiFormClientSettingsCollection;

        }

        /// <summary>
        /// Writes each FertiFormSettings in the collection according to the current sync action:
        /// Updated runs one UPDATE per item and Added one INSERT per item. Any other action writes
        /// nothing, yet the scope still completes. There is no upsert here, so an update that
        /// matches no row is not followed by an insert.
        /// </summary>
        public override void SaveAllClientLevelsSettings(SettingsBaseCollection settingsBases, Connect connect, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(settingsBases, "settingsBases");

            businessResult = new BusinessResult();

            Connect localConnect = null;

            var syncAction = SyncSqlQueryService.GetSyncAction();

            using (var scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    localConnect = DalHelper.GetConnectLocal(connect);

                    if (syncAction == SyncAction.Updated)
                    {
                        // OfType drops items of other types as well as null entries.
                        foreach (FertiFormSettings clientSetting in settingsBases.OfType<FertiFormSettings>())
                        {
                            if (clientSetting != null)
                            {
                                // Errors are caught per item, so later items are still attempted.
                                // A violation that Analyze records for any item keeps the scope
                                // from completing, which rolls back the whole batch.
                                try
                                {
                                    string query = @" UPDATE PV.FertiFormSettings
                                                            SET PV.FertiFormSettings.PlotCountByBlock = @PlotCountByBlock,
											                PV.FertiFormSettings.ActionCountByBlock = @ActionCountByBlock
                                                            WHERE DomainId = @DomainId ";

                                    // A null or empty ThirdId targets the domain-level row. The
                                    // same test below decides whether @ThirdId is bound, which
                                    // keeps the text and the parameters in step.
                                    if (!GuidHelper.IsNullOrEmpty(clientSetting.ThirdId))
                                    {
                                        query += " AND ThirdId = @ThirdId ; ";
                                    }
                                    else
                                    {
                                        query += " AND ThirdId IS NULL ; ";
                                    }

                                    using (SqlCommand sqlCmd = localConnect.CreateSqlCommand(query))
                                    {
                                        sqlCmd.Parameters.Clear();
                                        sqlCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                        if (!GuidHelper.IsNullOrEmpty(clientSetting.ThirdId))
                                        {
                                            sqlCmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", clientSetting.ThirdId));
                                        }

                                        sqlCmd.Parameters.Add(SqlQueryService.CreateIntParameter("@PlotCountByBlock", clientSetting.PlotCountByBlock));
                                        sqlCmd.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionCountByBlock", clientSetting.ActionCountByBlock));

                                        // Applied after all value parameters are bound and just
                                        // before execution, with SyncConcept naming this data.
                                        SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCmd);

                                        sqlCmd.ExecuteNonQuery();
                                    }
                                }
                                catch (SqlException e)
                                {
                                    new SqlDataExceptionHandlerFertiFormSettings().Analyze(e, businessResult);
                                }
                            }
                        }
                    }
                    else if (syncAction == SyncAction.Added)
                    {
                        foreach (FertiFormSettings clientSetting in settingsBases.OfType<FertiFormSettings>())
                        {
                            if (clientSetting != null)
                            {
                                try
                                {
                                    string query = @"INSERT INTO PV.FertiFormSettings ( 
                                                                        PV.FertiFormSettings.Id,
                                                                        PV.FertiFormSettings.ThirdId,
                                                                        PV.FertiFormSettings.DomainId,
                                                                        PV.FertiFormSettings.PlotCountByBlock,
                                                                        PV.FertiFormSettings.ActionCountByBlock)
                                                                VALUES( 
                                                                        @Id,
                                                                        @ThirdId,
                                                                        @DomainId,
                                                                        @PlotCountByBlock,
                                                                        @ActionCountByBlock);";

                                    using (SqlCommand sqlCmd = localConnect.CreateSqlCommand(query))
                                    {
                                        sqlCmd.Parameters.Clear();
                                        sqlCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                        // The INSERT always names @ThirdId, so a null or empty
                                        // ThirdId is still bound, through the one-argument
                                        // overload without a value.
                                        if (!GuidHelper.IsNullOrEmpty(clientSetting.ThirdId))
                                        {
                                            sqlCmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", clientSetting.ThirdId));
                                        }
                                        else
                                        {
                                            sqlCmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId"));
                                        }

                                        // The new row's key is the item's own SettingsId.
                                        sqlCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", clientSetting.SettingsId));
                                        sqlCmd.Parameters.Add(SqlQueryService.CreateIntParameter("@PlotCountByBlock", clientSetting.PlotCountByBlock));
                                        sqlCmd.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionCountByBlock", clientSetting.ActionCountByBlock));

                                        SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCmd);

                                        sqlCmd.ExecuteNonQuery();
                                    }
                                }
                                catch (SqlException e)
                                {
                                    new SqlDataExceptionHandlerFertiFormSettings().Analyze(e, businessResult);
                                }
                            }
                        }
                    }
                    // With an empty collection, or an action other than Added or Updated, nothing
                    // has run and the scope completes.
                    if (!businessResult.HasViolations())
                    {
                        scope.Complete();
                    }
                }
                catch (SqlException e)
                {
                    // Only a SqlException raised outside the per-item try blocks reaches here, and
                    // the scope is then disposed without Complete.
                    var sqlDataExceptionHandler = new SqlDataExceptionHandlerFertiFormSettings();
                    sqlDataExceptionHandler.Analyze(e, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(localConnect, connect);
                }
            }
        }

    }
}
