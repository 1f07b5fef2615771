/*
 * Reads and writes rows of the PV.PlotFilterSettings table. Each row holds one domain's
 * plot-filter flags and filter date, either for one ThirdId or, with ThirdId NULL, as a shared
 * row. LoadDataBaseSettings and SaveDataBaseSettings work on a single row, and the save tries an
 * UPDATE first and inserts only when no row was touched. LoadAllClientLevelsSettings and
 * SaveAllClientLevelsSettings read the SyncAction from SyncSqlQueryService and pass their commands
 * to its helpers. Every method records a caught SqlException in a BusinessResult instead of
 * rethrowing it, and completes its transaction scope only when that result holds no violation.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// Overrides the SettingsBaseDalService members for plot-filter settings and keeps no instance
    /// state, so each call builds its own commands and its own transaction scope.
    /// </summary>
    public class PlotFilterSettingsDalService : SettingsBaseDalService
    {
        #region Methods

        #region Public

        /// <summary>
        /// Sync concept of this service, passed to SyncSqlQueryService.UseContextInQuery before
        /// each write in SaveAllClientLevelsSettings.
        /// </summary>
        public static SyncConcept SyncConcept => SyncConcept.SettingPlotFilter;

        public override SettingsBase? LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, Lanlavik.Progiciel.Data.Connect connect, out BusinessResult businessResult)
        {
            businessResult = new();
            // Stays null until a row is read. If several rows match, each one replaces the
            // previous object, so the last row read is returned.
            PlotFilterSettings? plotFilterSetting = null;
            Lanlavik.Progiciel.Data.Connect? connectLocal = null;

            // The scope option is derived from the caller's connect through DalHelper. The using
            // declaration disposes the scope when the method exits, so a return from the catch
            // block leaves the scope uncompleted.
            using var currentTransactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect));
            {
                try
                {
                    // Obtained inside the try, so the finally block hands it back to DalHelper
                    // together with the caller's connect on every exit path.
                    connectLocal = DalHelper.GetConnectLocal(connect);
                    string query = @"SELECT 
                                                            PV.PlotFilterSettings.Id,
                                                            PV.PlotFilterSettings.IsDateToday,
                                                            PV.PlotFilterSettings.FilterDate,
                                                            PV.PlotFilterSettings.IsMainPlotVisible,
                                                            PV.PlotFilterSettings.IsSecondaryPlotVisible,
                                                            PV.PlotFilterSettings.IsUndersownPlotVisible,
                                                            PV.PlotFilterSettings.IsTraceVisible
                                                        FROM PV.PlotFilterSettings
                                                        WHERE PV.PlotFilterSettings.DomainId = @DomainId";
                    // The same condition guards the @ThirdId parameter below, so that parameter is
                    // added only when the query text refers to it.
                    if (level == PVContextLevel.Client && thirdId.HasValue)
                    {
                        query += " AND PV.PlotFilterSettings.ThirdId = @ThirdId";
                    }
                    else ///siteuser  
                    {
                        query += " AND PV.PlotFilterSettings.ThirdId IS NULL;";
                    }

                    using var command = connectLocal.CreateSqlCommand(query);
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                    if (level == PVContextLevel.Client && thirdId.HasValue)
                    {
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId.Value));
                    }

                    using var dataReader = command.ExecuteReader();
                    while (dataReader.Read())
                    {
                        // A fresh object is created for each row. The small-integer flag columns
                        // are read into the settings properties, and FilterDate may stay null.
                        plotFilterSetting = new();
                        plotFilterSetting.SettingsId = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                        plotFilterSetting.DateToday = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsDateToday");
                        plotFilterSetting.FilterDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "FilterDate");
                        plotFilterSetting.IsMainPlotVisible = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsMainPlotVisible");
                        plotFilterSetting.IsSecondaryPlotVisible = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsSecondaryPlotVisible");
                        plotFilterSetting.IsUndersownPlotVisible = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsUndersownPlotVisible");
                        plotFilterSetting.IsTraceVisible = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsTraceVisible");

                    }
                    if (!businessResult.HasViolations())
                    {
                        currentTransactionScope.Complete();
                    }
                }
                catch (Microsoft.Data.SqlClient.SqlException sqlEx)
                {
                    // SQL errors are translated into businessResult through the handler typed on
                    // PlotFilterSettings, and null is returned instead of a partly filled object.
                    // The finally block still releases connectLocal.
                    var sqlDataExceptionHandler = new SqlDataExceptionHandler<PlotFilterSettings>();
                    sqlDataExceptionHandler.Analyze(sqlEx, businessResult);
                    return null;
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
            return plotFilterSetting;
        }
        /// <summary>
        /// Writes the row for domainId and thirdId. An UPDATE keyed on DomainId plus ThirdId, or
        /// ThirdId IS NULL when thirdId has no value, runs first, and the INSERT runs only when the
        /// UPDATE reports zero affected rows. Unlike LoadDataBaseSettings, the level argument does
        /// not choose the row; only the presence of thirdId does. Example: with thirdId null and an
        /// existing shared row for domain 3, one row is updated and nothing is inserted; with no
        /// such row the UPDATE returns 0 and a new row is inserted under settings.SettingsId.
        /// </summary>
        public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Progiciel.Data.Connect connect, out Lanlavik.Data.BusinessResult businessResult)
        {
            businessResult = new Lanlavik.Data.BusinessResult();
            // The cast throws InvalidCastException when settings is not a PlotFilterSettings,
            // before any scope or connection is opened.
            var plotFilterSetting = (PlotFilterSettings)settings;
            Progiciel.Data.Connect? connectLocal = null;
            // Starts at 0, so an UPDATE whose exception is caught below also leads into the INSERT
            // branch.
            int numberOfRowsAffected = 0;
            string query;
            using var currentTransactionScope = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect));
            {
                // Obtained before the try, so the finally block that releases it covers the update
                // and the insert but not this call itself.
                connectLocal = DalHelper.GetConnectLocal(connect);
                try
                {
                    query = @"   UPDATE PV.PlotFilterSettings
                                                    SET 
                                                        PV.PlotFilterSettings.IsDateToday = @IsDateToday,
                                                        PV.PlotFilterSettings.FilterDate = @FilterDate,
                                                        PV.PlotFilterSettings.IsMainPlotVisible = @IsMainPlotVisible,
                                                        PV.PlotFilterSettings.IsSecondaryPlotVisible = @IsSecondaryPlotVisible,
                                                        PV.PlotFilterSettings.IsUndersownPlotVisible = @IsUndersownPlotVisible,
                                                        PV.PlotFilterSettings.IsTraceVisible = @IsTraceVisible
                                                    WHERE DomainId = @DomainId ";
                    if (!thirdId.HasValue)
                    {
                        query += " AND ThirdId IS NULL;";
                    }
                    else
                    {
                        query += " AND ThirdId = @ThirdId;";
                    }
                    using (var command = connectLocal.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        // Each flag property is cast to int for its parameter, the counterpart of
                        // the small-integer read in LoadDataBaseSettings.
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsDateToday", (int)plotFilterSetting.DateToday));
                        command.Parameters.Add(SqlQueryService.CreateDateParameter("@FilterDate", plotFilterSetting.FilterDate));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsMainPlotVisible", (int)plotFilterSetting.IsMainPlotVisible));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsTraceVisible", (int)plotFilterSetting.IsTraceVisible));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsSecondaryPlotVisible", (int)plotFilterSetting.IsSecondaryPlotVisible));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsUndersownPlotVisible", (int)plotFilterSetting.IsUndersownPlotVisible));

                        try
                        {
                            // The returned count decides whether the INSERT below runs.
                            numberOfRowsAffected = command.ExecuteNonQuery();
                        }
                        catch (Microsoft.Data.SqlClient.SqlException sqlEx)
                        {
                            // Recorded rather than rethrown, so execution still reaches the
                            // zero-row check. The recorded violation then keeps the scope from
                            // completing.
                            var sqlDataExceptionHandler = new SqlDataExceptionHandler<PlotFilterSettings>();
                            sqlDataExceptionHandler.Analyze(sqlEx, businessResult);
                        }
                    }
                    // Zero rows means the UPDATE matched no row for this DomainId and ThirdId
                    // pair, or it failed, so a new row is created.
                    if (numberOfRowsAffected == 0)
                    {
                        query = @"INSERT INTO PV.PlotFilterSettings( 
                                                        PV.PlotFilterSettings.Id,
                                                        PV.PlotFilterSettings.ThirdId,
                                                        PV.PlotFilterSettings.DomainId,
                                                        PV.PlotFilterSettings.IsDateToday,
                                                        PV.PlotFilterSettings.FilterDate,
                                                        PV.PlotFilterSettings.IsMainPlotVisible,
                                                        PV.PlotFilterSettings.IsSecondaryPlotVisible,
                                                        PV.PlotFilterSettings.IsUndersownPlotVisible,
                                                        PV.PlotFilterSettings.IsTraceVisible)
                                                    VALUES( 
                                                        @Id,
                                                        @ThirdId,
                                                        @DomainId,
                                                        @IsDateToday,
                                                        @FilterDate,
                                                        @IsMainPlotVisible,
                                                        @IsSecondaryPlotVisible,
                                                        @IsUndersownPlotVisible,   
                                                        @IsTraceVisible);";

                        using var command = connectLocal.CreateSqlCommand(query);
                        command.Parameters.Clear();
                        // The new row's Id comes from settings.SettingsId, the same identifier
                        // LoadDataBaseSettings reads back into SettingsId.
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", settings.SettingsId));
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsDateToday", (int)plotFilterSetting.DateToday));
                        command.Parameters.Add(SqlQueryService.CreateDateParameter("@FilterDate", plotFilterSetting.FilterDate));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsMainPlotVisible", (int)plotFilterSetting.IsMainPlotVisible));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsSecondaryPlotVisible", (int)plotFilterSetting.IsSecondaryPlotVisible));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsUndersownPlotVisible", (int)plotFilterSetting.IsUndersownPlotVisible));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsTraceVisible", (int)plotFilterSetting.IsTraceVisible));

                        try
                        {
                            command.ExecuteNonQuery();
                        }
                        catch (Microsoft.Data.SqlClient.SqlException sqlEx)
                        {
                            var sqlDataExceptionHandler = new SqlDataExceptionHandler<PlotFilterSettings>();
                            sqlDataExceptionHandler.Analyze(sqlEx, businessResult);
                        }
                    }

                    // Any violation recorded by the update or the insert leaves the scope
                    // uncompleted when it is disposed.
                    if (!businessResult.HasViolations())
                    {
                        currentTransactionScope.Complete();
                    }
                }
                catch (Microsoft.Data.SqlClient.SqlException sqlEx)
                {
                    // Records, in the same way, SQL errors raised outside the two inner handlers.
                    var sqlDataExceptionHandler = new SqlDataExceptionHandler<PlotFilterSettings>();
                    sqlDataExceptionHandler.Analyze(sqlEx, businessResult);
                }
                finally
                {
                    // Releases connectLocal through DalHelper together with the caller's connect,
                    // including when an exception other than SqlException escapes.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }
        /// <summary>
        /// Deletes the rows of the current domain whose ThirdId appears in thirdIds. Rows with a
        /// NULL ThirdId never match the IN list, and an empty list deletes nothing. The method
        /// works directly on the caller's connect and adds errors to the caller's businessResult
        /// rather than creating a new one.
        /// </summary>
        public override void Delete(List<Guid> thirdIds, Progiciel.Data.Connect connect, Lanlavik.Data.BusinessResult businessResult)
        {
            // All three arguments are checked before the scope is opened.
            ParameterHelper.CheckNullParameter(thirdIds, "thirdIds");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");
            ParameterHelper.CheckNullParameter(connect, "connect");

            // Uses TransactionScopeOption.Required directly, instead of deriving the option from
            // connect as the other methods do.
            using var currentTransactionScope = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(System.Transactions.TransactionScopeOption.Required);
            try
            {
                string query = @" DELETE PV.PlotFilterSettings 
                                  WHERE PV.PlotFilterSettings.DomainId = @DomainId
                                  AND PV.PlotFilterSettings.ThirdId IN (Select id FROM @thirdIds);";

                using (var command = connect.CreateSqlCommand(query))
                {
                    command.Parameters.Clear();
                    // The domain parameter is created here without an argument, whereas the load
                    // and save methods pass domainId explicitly.
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // thirdIds is sent as a table-valued Guid parameter, and the IN clause selects
                    // from its id column.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", thirdIds));
                    command.ExecuteNonQuery();
                }
                // Because businessResult comes from the caller, a violation it already held before
                // this call also keeps the scope from completing.
                if (!businessResult.HasViolations())
                {
                    currentTransactionScope.Complete();
                }
            }
            catch (Microsoft.Data.SqlClient.SqlException sqlEx)
            {
                // There is no finally block because this method neither obtains nor releases a
                // local connection.
                var sqlDataExceptionHandler = new SqlDataExceptionHandler<PlotFilterSettings>();
                sqlDataExceptionHandler.Analyze(sqlEx, businessResult);
            }
        }

        /// <summary>
        /// Returns, for the domain in ServiceContext.Current, the shared row with a NULL ThirdId
        /// together with any rows whose ThirdId equals thirdId. The Id of each row is read through
        /// SyncSqlQueryService. The method returns an empty collection when nothing matches and
        /// null on an SqlException.
        /// </summary>
        public override SettingsBaseCollection? LoadAllClientLevelsSettings(FilterBase filterBase, Guid? thirdId, Progiciel.Data.Connect connect, out Lanlavik.Data.BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(filterBase, "filterBase");
            // filterBase must be non-null. Whether its FilterInfoLevels equals ByContextId is
            // passed to the sync parameter check.
            SyncSqlQueryService.CheckSyncNullParameter(filterBase.FilterInfoLevels == FilterInfoLevels.ByContextId);

            businessResult = new Lanlavik.Data.BusinessResult();
            SettingsBaseCollection? plotFilterSettings = new();
            PlotFilterSettings? plotFilterSetting = null;
            Progiciel.Data.Connect? connectLocal = null;

            // The domain comes from the service context, because this method has no domainId
            // argument.
            int domainId = ServiceContext.Current.DomainId;

            // Read once at the start. It decides which last-entity id of the sync context is reset
            // below.
            SyncAction actionType = SyncSqlQueryService.GetSyncAction();

            using var currentTransactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect));
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    // The text keeps the @SELECT, @FROM and @WHERE markers and is passed to
                    // SqlQueryService.CompleteQuery, with the table name and the Id key column,
                    // before it runs.
                    string query = @"@SELECT 
                                                            PV.PlotFilterSettings.Id,
                                                            PV.PlotFilterSettings.IsDateToday,
                                                            PV.PlotFilterSettings.FilterDate,
                                                            PV.PlotFilterSettings.IsMainPlotVisible,
                                                            PV.PlotFilterSettings.IsSecondaryPlotVisible,
                                                            PV.PlotFilterSettings.IsUndersownPlotVisible,
                                                            PV.PlotFilterSettings.IsTraceVisible,
                                                            PV.PlotFilterSettings.ThirdId
                                                        @FROM
                                                            PV.PlotFilterSettings
                                                        @WHERE
                                                            PV.PlotFilterSettings.DomainId = @DomainId
                                                            AND
                                                            (PV.PlotFilterSettings.ThirdId = @ThirdId
                                                            OR
                                                            PV.PlotFilterSettings.ThirdId IS NULL) ; ";

                    using (var command = connectLocal.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        // A null Guid and an empty Guid both take the overload without a value, so
                        // an empty Guid is treated like a missing thirdId.
                        if (thirdId != null && thirdId != Guid.Empty)
                        {
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId.Value));
                        }
                        else
                        {
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId"));
                        }

                        // Only for ByContextId filtering, the sync context's last added or last
                        // updated entity id is set to the empty-Guid string, depending on the
                        // action read at the start. Other actions leave both ids untouched.
                        if (filterBase.FilterInfoLevels == FilterInfoLevels.ByContextId)
                        {
                            if (actionType == SyncAction.Insert)
                            {
                                SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId = Guid.Empty.ToString();
                            }

                            if (actionType == SyncAction.Update)
                            {
                                SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId = Guid.Empty.ToString();
                            }
                        }   

                        // Must run after all parameters are added and before ExecuteReader,
                        // because it receives the finished command.
                        SqlQueryService.CompleteQuery(command, "PV.PlotFilterSettings", "Id");
                        using var dataReader = command.ExecuteReader();
                        while (dataReader.Read())
                        {
                            plotFilterSetting = new();
                            // The Id goes through SyncSqlQueryService.GetEntityId rather than the
                            // plain Guid reader used in LoadDataBaseSettings.
                            plotFilterSetting.SettingsId = SyncSqlQueryService.GetEntityId<Guid>(dataReader, "Id");
                            plotFilterSetting.DateToday = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsDateToday");
                            plotFilterSetting.FilterDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "FilterDate");
                            plotFilterSetting.IsMainPlotVisible = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsMainPlotVisible");
                            plotFilterSetting.IsSecondaryPlotVisible = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsSecondaryPlotVisible");
                            plotFilterSetting.IsUndersownPlotVisible = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsUndersownPlotVisible");
                            plotFilterSetting.IsTraceVisible = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsTraceVisible");
                            // The thirdId argument is reused per row. A NULL or empty ThirdId is
                            // not assigned, so the shared row keeps the ThirdId that a new
                            // PlotFilterSettings starts with.
                            thirdId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "ThirdId");
                            if (thirdId != null && thirdId != Guid.Empty)
                            {
                                plotFilterSetting.ThirdId = thirdId.Value;
                            }

                            // Each row becomes its own entry, so a caller with a thirdId can
                            // receive both the shared row and its own row.
                            plotFilterSettings.Add(plotFilterSetting);
                        }
                    }


                    if (!businessResult.HasViolations())
                    {
                        currentTransactionScope.Complete();
                    }
                }
                catch (Microsoft.Data.SqlClient.SqlException sqlEx)
                {
                    var sqlDataExceptionHandler = new SqlDataExceptionHandler<PlotFilterSettings>();
                    sqlDataExceptionHandler.Analyze(sqlEx, businessResult);
                    // Null signals failure here, distinct from the empty collection returned when
                    // no row matches.
                    return null;
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
            return plotFilterSettings;
        }

        /// <summary>
        /// Writes each non-null setting in settingsBases as an UPDATE or an INSERT, chosen once
        /// from the sync action. For any other action nothing is written and the scope is still
        /// completed. Each element gets its own command and SqlException handler, so one failing
        /// element does not stop the others, yet any recorded violation keeps the whole scope from
        /// completing.
        /// </summary>
        public override void SaveAllClientLevelsSettings(SettingsBaseCollection settingsBases, Progiciel.Data.Connect connect, out Lanlavik.Data.BusinessResult businessResult)
        {
            // Only the collection itself is checked; null elements are skipped inside the loops.
            ParameterHelper.CheckNullParameter(settingsBases, "settingsBases");

            businessResult = new Lanlavik.Data.BusinessResult();
            Progiciel.Data.Connect? connectLocal = null;

            SyncAction actionType = SyncSqlQueryService.GetSyncAction();

            using var currentTransactionScope = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect));
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);


                    if (actionType == SyncAction.Update)
                    {
                        // The foreach casts each element to PlotFilterSettings, so an element of
                        // another settings type throws InvalidCastException, which the
                        // SqlException handlers do not catch.
                        foreach (PlotFilterSettings plotFilterSetting in settingsBases)
                        {
                            if (plotFilterSetting != null)
                            {
                                try
                                {
                                    string query = @"   UPDATE PV.PlotFilterSettings
                                                                    SET 
                                                                        PV.PlotFilterSettings.IsDateToday = @IsDateToday,
                                                                        PV.PlotFilterSettings.FilterDate = @FilterDate,
                                                                        PV.PlotFilterSettings.IsMainPlotVisible = @IsMainPlotVisible,
                                                                        PV.PlotFilterSettings.IsSecondaryPlotVisible = @IsSecondaryPlotVisible,
                                                                        PV.PlotFilterSettings.IsUndersownPlotVisible = @IsUndersownPlotVisible,
                                                                        PV.PlotFilterSettings.IsTraceVisible = @IsTraceVisible
                                                                    WHERE DomainId = @DomainId ";
                                    // A null or empty ThirdId targets the shared row through
                                    // ThirdId IS NULL, and the matching check below adds @ThirdId
                                    // only when the text uses it. Example: ThirdId Guid.Empty
                                    // gives "WHERE DomainId = @DomainId AND ThirdId IS NULL ; ".
                                    if (!Lanlavik.GuidHelper.IsNullOrEmpty(plotFilterSetting.ThirdId))
                                    {
                                        query += " AND ThirdId = @ThirdId ; ";
                                    }
                                    else
                                    {
                                        query += " AND ThirdId IS NULL ; ";
                                    }

                                    using var command = connectLocal.CreateSqlCommand(query);
                                    command.Parameters.Clear();
                                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    if (!Lanlavik.GuidHelper.IsNullOrEmpty(plotFilterSetting.ThirdId))
                                    {
                                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", plotFilterSetting.ThirdId));
                                    }
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsDateToday", (int)plotFilterSetting.DateToday));
                                    command.Parameters.Add(SqlQueryService.CreateDateParameter("@FilterDate", plotFilterSetting.FilterDate));
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsMainPlotVisible", (int)plotFilterSetting.IsMainPlotVisible));
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsSecondaryPlotVisible", (int)plotFilterSetting.IsSecondaryPlotVisible));
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsUndersownPlotVisible", (int)plotFilterSetting.IsUndersownPlotVisible));
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsTraceVisible", (int)plotFilterSetting.IsTraceVisible));

                                    // The command is passed with SyncConcept to the sync service
                                    // before it runs. Unlike SaveDataBaseSettings, the
                                    // affected-row count is ignored here, so an UPDATE that
                                    // matches no row creates none.
                                    SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                                    command.ExecuteNonQuery();
                                }
                                catch (Microsoft.Data.SqlClient.SqlException sqlEx)
                                {
                                    // Recorded per element, so the loop moves on to the next
                                    // setting.
                                    var sqlDataExceptionHandler = new SqlDataExceptionHandler<PlotFilterSettings>();
                                    sqlDataExceptionHandler.Analyze(sqlEx, businessResult);
                                }
                            }

                        }
                    }
                    else if (actionType == SyncAction.Insert)
                    {
                        // Each setting becomes a new row, with its own SettingsId as Id.
                        foreach (PlotFilterSettings plotFilterSetting in settingsBases)
                        {
                            if (plotFilterSetting != null)
                            {
                                try
                                {
                                    string query = @"INSERT INTO PV.PlotFilterSettings( 
                                                                        PV.PlotFilterSettings.Id,
                                                                        PV.PlotFilterSettings.ThirdId,
                                                                        PV.PlotFilterSettings.DomainId,
                                                                        PV.PlotFilterSettings.IsDateToday,
                                                                        PV.PlotFilterSettings.FilterDate,
                                                                        PV.PlotFilterSettings.IsMainPlotVisible,
                                                                        PV.PlotFilterSettings.IsSecondaryPlotVisible,
                                                                        PV.PlotFilterSettings.IsUndersownPlotVisible, 
                                                                        PV.PlotFilterSettings.IsTraceVisible)
                                                                    VALUES( 
                                                                        @Id,
                                                                        @ThirdId,
                                                                        @DomainId,
                                                                        @IsDateToday,
                                                                        @FilterDate,
                                                                        @IsMainPlotVisible,
                                                                        @IsSecondaryPlotVisible,
                                                                        @IsUndersownPlotVisible,
                                                                        @IsTraceVisible);";

                                    using var command = connectLocal.CreateSqlCommand(query);
                                    command.Parameters.Clear();
                                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", plotFilterSetting.SettingsId));
                                    // @ThirdId is added in both branches because the INSERT text
                                    // always names it; a null or empty ThirdId takes the overload
                                    // without a value.
                                    if (!Lanlavik.GuidHelper.IsNullOrEmpty(plotFilterSetting.ThirdId))
                                    {
                                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", plotFilterSetting.ThirdId));
                                    }
                                    else
                                    {
                                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId"));
                                    }
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsDateToday", (int)plotFilterSetting.DateToday));
                                    command.Parameters.Add(SqlQueryService.CreateDateParameter("@FilterDate", plotFilterSetting.FilterDate));
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsMainPlotVisible", (int)plotFilterSetting.IsMainPlotVisible));
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsSecondaryPlotVisible", (int)plotFilterSetting.IsSecondaryPlotVisible));
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsUndersownPlotVisible", (int)plotFilterSetting.IsUndersownPlotVisible));
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsTraceVisible", (int)plotFilterSetting.IsTraceVisible));

                                    // As in the update branch, the command is passed with
                                    // SyncConcept to the sync service before execution.
                                    SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                                    command.ExecuteNonQuery();
                                }
                                catch (Microsoft.Data.SqlClient.SqlException sqlEx)
                                {
                                    // Recorded per element, so the remaining settings are still
                                    // attempted.
                                    var sqlDataExceptionHandler = new SqlDataExceptionHandler<PlotFilterSettings>();
                                    sqlDataExceptionHandler.Analyze(sqlEx, businessResult);
                                }
                            }

                        }
                    }
                    // Completes only when no element recorded a violation, so a single failure
                    // leaves every write of this call in an uncompleted scope.
                    if (!businessResult.HasViolations())
                    {
                        currentTransactionScope.Complete();
                    }
                }
                catch (Microsoft.Data.SqlClient.SqlException sqlEx)
                {
                    // Records, in the same way, SQL errors raised outside the per-element
                    // handlers.
                    var sqlDataExceptionHandler = new SqlDataExceptionHandler<PlotFilterSettings>();
                    sqlDataExceptionHandler.Analyze(sqlEx, businessResult);
                }
                finally
                {
                    // Runs on every exit, including exceptions other than SqlException, and hands
                    // connectLocal back with the caller's connect.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }
        #endregion
        #endregion
    }
}
