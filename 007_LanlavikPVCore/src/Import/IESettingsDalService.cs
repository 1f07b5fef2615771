/*
 * Loads and saves the settings of one task, kept in PV.IESettings with its PV.IEFileSettings and
 * PV.IEFTPSettings side rows, together with the task's chosen concepts and intra-plot options. The
 * public LoadSettings and SaveSettings overloads first store the task id in _taskId, and the
 * overridden database methods read it from there. Loading runs one joined query inside a
 * transaction scope and fills only the transport parameters that match the row's transport kind.
 * It then reads the concept choices, whose query also supplies the concept settings id used to
 * read the intra-plot options. Saving updates the settings and file rows, inserts both when
 * nothing was updated, and then rewrites the chosen concepts and merges the intra-plot options.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// Supplies the overridable LoadDataBaseSettings, SaveDataBaseSettings and Delete of
    /// SettingsBaseDalService for these settings. Every SqlException caught here is passed to
    /// SqlDataExceptionHandlerIESettings.Analyze, which records it on the BusinessResult, so
    /// callers check that result rather than catching exceptions.
    /// </summary>
    public class IESettingsDalService : SettingsBaseDalService
    {

        /// <summary>
        /// Task whose settings the database methods read or write. Each LoadSettings or
        /// SaveSettings call overwrites it, so those methods always see the task of the most recent
        /// such call on this instance.
        /// </summary>
        private Guid _taskId = Guid.Empty;

        /// <summary>
        /// Task-aware entry point for loading. The overridden LoadDataBaseSettings has no task
        /// parameter, so the id is handed over through _taskId before delegating to the inherited
        /// LoadSettings overload.
        /// </summary>
        public SettingsBase LoadSettings(PVContextLevel level, Guid taskId, Connect connect, out BusinessResult businessResult)
        {
            _taskId = taskId;
            return LoadSettings(level, connect, out businessResult);
        }

        /// <summary>
        /// Returns the IESettings row for _taskId in the given domain, or null when no row matches
        /// or a SqlException was caught. The concept choices and intra-plot options are attached
        /// only after the transaction scope has closed, and only when a row was found.
        /// </summary>
        public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, Connect connect, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(_taskId, "_taskId");
            businessResult = new BusinessResult();
            IESettings iESettings = null;
            // Scope option comes from connect, so the read can join a transaction the caller
            // already holds. The scope is completed only when no violation was recorded.
            using (var transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                Connect connectLocal = null;
                try
                {
                    // Connection used for every command in this scope; the finally block passes it
                    // back together with connect to DalHelper.DisposeConnectLocal.
                    connectLocal = DalHelper.GetConnectLocal(connect);
                    // Both joins are LEFT OUTER, so a settings row is returned even without a file
                    // or FTP row, in which case that side's columns come back NULL. Each join also
                    // filters on @DomainId. FTP path and name are aliased ftpFilePath and
                    // ftpFileName so they do not clash with the file table's FilePath and
                    // FileName.
                    string query = @"SELECT PV.IESettings.Id as SettingsId,
                                        PV.IESettings.TransportKindId as TransportKindId,
                                        PV.IESettings.RecipientId as RecipientId,
                                        PV.IESettings.IsFileMissingError as IsFileMissingError, 
                                        PV.IESettings.RecipientLogError as RecipientLogError, 
                                        PV.IESettings.RecipientLogSuccess as RecipientLogSuccess, 
                                        PV.IESettings.LaunchingId as LaunchingId,
                                        PV.IEFileSettings.FilePath as FilePath,
                                        PV.IEFileSettings.FileName as FileName,
                                        PV.IEFTPSettings.Login,
                                        PV.IEFTPSettings.Password,
                                        PV.IEFTPSettings.Host,
                                        PV.IEFTPSettings.Port,
                                        PV.IEFTPSettings.FilePath as ftpFilePath,
                                        PV.IEFTPSettings.FileName as ftpFileName,
                                        PV.IEFileSettings.IESettingsId as IEFileSettingsId,
                                        PV.IEFTPSettings.IESettingsId as IEFTPSettingsId,
                                        PV.IEFTPSettings.IsArchiveDisabled
                                        FROM PV.IESettings
                                        LEFT OUTER JOIN PV.IEFileSettings ON (PV.IEFileSettings.IESettingsId = PV.IESettings.Id AND PV.IEFileSettings.DomainId = @DomainId)
                                        LEFT OUTER JOIN PV.IEFTPSettings ON (PV.IEFTPSettings.IESettingsId = PV.IESettings.Id AND PV.IEFTPSettings.DomainId = @DomainId)
                                        WHERE PV.IESettings.DomainId = @DomainId 
                                        AND PV.IESettings.IEId = @TaskId ";
                    // Third-specific rows are read only when the level is Third and a third id is
                    // given. Any other combination reads the row whose ThirdId is NULL. For
                    // example, level Third with thirdId null falls back to that row.
                    if (level == PVContextLevel.Third && thirdId.HasValue)
                    {
                        query += " AND PV.IESettings.ThirdId = @ThirdId ";
                    }
                    else
                    {
                        query += " AND PV.IESettings.ThirdId IS NULL ";
                    }
                    // Terminates the statement after whichever ThirdId clause was appended.
                    query += ";";
                    using (var sqlCommand = connectLocal.CreateSqlCommand(query))
                    {
                        sqlCommand.Parameters.Clear();
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@TaskId", _taskId));
                        // Must test the same condition as the query text above; otherwise @ThirdId
                        // would be missing from the SQL or added without being used.
                        if (level == PVContextLevel.Third && thirdId.HasValue)
                        {
                            sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId.Value));
                        }

                        using (SqlDataReader dataReader = sqlCommand.ExecuteReader())
                        {
                            // A new IESettings is built for every row read, so if several rows
                            // match, the object from the last row is the one returned.
                            while (dataReader.Read())
                            {
                                iESettings = new IESettings();
                                iESettings.SettingsId = SqlQueryService.GetGuidFromDataReader(dataReader, "SettingsId");
                                iESettings.RecipientThird = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "RecipientId");
                                // Stored as a smallint; only the value 1 maps to true, so 0 or 2
                                // both give false.
                                iESettings.IsFileMissingError = (SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsFileMissingError") == 1);
                                iESettings.RecipientLogError = SqlQueryService.GetStringFromDataReader(dataReader, "RecipientLogError");
                                iESettings.RecipientLogSuccess = SqlQueryService.GetStringFromDataReader(dataReader, "RecipientLogSuccess");
                                iESettings.LaunchingThirdId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "LaunchingId");
                                // Non-null side-table keys show whether the file row and the FTP
                                // row were joined; they decide which parameter objects are built
                                // below.
                                Guid? settingsId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "IEFileSettingsId");
                                Guid? settingsId2 = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "IEFTPSettingsId");
                                iESettings.TransportKindId = SqlQueryService.GetIntFromDataReader(dataReader, "TransportKindId");
                                // FileTransportParameters is created only when a file row exists;
                                // otherwise it stays at its default.
                                if (!GuidHelper.IsNullOrEmpty(settingsId))
                                {
                                    iESettings.FileTransportParameters = new FileTransportParameters();
                                    iESettings.FileTransportParameters.FilePath = SqlQueryService.GetStringFromDataReader(dataReader, "FilePath");
                                    iESettings.FileTransportParameters.FileName = SqlQueryService.GetStringFromDataReader(dataReader, "FileName");
                                }

                                // A joined FTP row is read only for transport kinds 2 and 4,
                                // through SetFTPParameters and SetSFTPParameters respectively.
                                // With any other kind its columns are ignored even if present.
                                if (!GuidHelper.IsNullOrEmpty(settingsId2))
                                {
                                    if (iESettings.TransportKindId == 2)
                                    {
                                        SetFTPParameters(iESettings, dataReader);
                                    }
                                    else if (iESettings.TransportKindId == 4)
                                    {
                                        SetSFTPParameters(iESettings, dataReader);
                                    }
                                }
                            }
                        }
                    }

                    // Nothing in this read adds violations, so the scope is normally completed
                    // here.
                    if (!businessResult.HasViolations())
                    {
                        transactionScope.Complete();
                    }
                }
                catch (SqlException exception)
                {
                    // Returning from inside the using block disposes the scope without Complete,
                    // so System.Transactions rolls it back. The caller receives null with the SQL
                    // error recorded on businessResult.
                    new SqlDataExceptionHandlerIESettings().Analyze(exception, businessResult);
                    return null;
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            // Runs on the caller's connect after the scope above has ended. The concept settings
            // id produced by the choice query feeds the intra-plot lookup, so these two calls must
            // keep this order.
            if (iESettings != null)
            {
                // Only .Value is taken; violations on the returned result are not copied into
                // businessResult.
                iESettings.IEChoiceDatas = LoadIEChoiceDatas(_taskId, thirdId, domainId, connect, out Guid conceptSettingsId).Value;
                iESettings.ConceptSettingsId = conceptSettingsId;
                iESettings.IntraPlotSetting = LoadIntraPlotSettings(conceptSettingsId, domainId, connect).Value;
            }
            return iESettings;
        }

        /// <summary>
        /// Fills SFTPTransportParameters from the joined FTP columns and sets the kind to 4.
        /// </summary>
        private static void SetSFTPParameters(IESettings settings, SqlDataReader dataReader)
        {
            settings.SFTPTransportParameters = new SFTPTransportParameters();
            settings.TransportKindId = 4;
            settings.SFTPTransportParameters.Login = SqlQueryService.GetStringFromDataReader(dataReader, "Login");
            settings.SFTPTransportParameters.Password = SqlQueryService.GetStringFromDataReader(dataReader, "Password");
            settings.SFTPTransportParameters.Port = SqlQueryService.GetIntFromDataReader(dataReader, "Port");
            settings.SFTPTransportParameters.Host = SqlQueryService.GetStringFromDataReader(dataReader, "Host");
            // IsArchiveDisabled is assigned only when the column is not NULL, so a NULL leaves the
            // property at its default; a stored 1 gives true and any other value false.
            if (SqlQueryService.GetNullableSmallIntFromDataReader(dataReader, "IsArchiveDisabled") != null)
                settings.SFTPTransportParameters.IsArchiveDisabled = SqlQueryService.GetNullableSmallIntFromDataReader(dataReader, "IsArchiveDisabled") == 1;

            // Adds a trailing slash to the host when it lacks one, for example "files" becomes
            // "files/" while "files/" is kept as is. A null host is left null.
            if (settings.SFTPTransportParameters.Host != null && !settings.SFTPTransportParameters.Host.EndsWith("/", StringComparison.CurrentCultureIgnoreCase))
            {
                settings.SFTPTransportParameters.Host += "/";
            }
            // Only the path sits in the nested FileTransportParameters; the file name is set
            // directly on the SFTP parameters.
            settings.SFTPTransportParameters.FileTransportParameters = new FileTransportParameters();
            settings.SFTPTransportParameters.FileName = SqlQueryService.GetStringFromDataReader(dataReader, "ftpFileName");
            settings.SFTPTransportParameters.FileTransportParameters.FilePath = SqlQueryService.GetStringFromDataReader(dataReader, "ftpFilePath");

        }
        /// <summary>
        /// Twin of SetSFTPParameters for kind 2. It fills FTPTransportParameters from the same
        /// columns and stores the Host column as ServerAdress.
        /// </summary>
        private static void SetFTPParameters(IESettings settings, SqlDataReader dataReader)
        {
            settings.FTPTransportParameters = new FTPTransportParameters();
            settings.TransportKindId = 2;
            settings.FTPTransportParameters.Login = SqlQueryService.GetStringFromDataReader(dataReader, "Login");
            settings.FTPTransportParameters.Password = SqlQueryService.GetStringFromDataReader(dataReader, "Password");
            settings.FTPTransportParameters.Port = SqlQueryService.GetIntFromDataReader(dataReader, "Port");
            settings.FTPTransportParameters.ServerAdress = SqlQueryService.GetStringFromDataReader(dataReader, "Host");
            if (SqlQueryService.GetNullableSmallIntFromDataReader(dataReader, "IsArchiveDisabled") != null)
                settings.FTPTransportParameters.IsArchiveDisabled = SqlQueryService.GetNullableSmallIntFromDataReader(dataReader, "IsArchiveDisabled") == 1;

            // Same trailing-slash rule as the SFTP host, for example "srv" becomes "srv/".
            if (settings.FTPTransportParameters.ServerAdress != null && !settings.FTPTransportParameters.ServerAdress.EndsWith("/", StringComparison.CurrentCultureIgnoreCase))
            {
                settings.FTPTransportParameters.ServerAdress += "/";
            }
            settings.FTPTransportParameters.FileTransportParameters = new FileTransportParameters();
            settings.FTPTransportParameters.FileName = SqlQueryService.GetStringFromDataReader(dataReader, "ftpFileName");
            settings.FTPTransportParameters.FileTransportParameters.FilePath = SqlQueryService.GetStringFromDataReader(dataReader, "ftpFilePath");

        }

        /// <summary>
        /// Reads the option kind and fertilizer supply for one concept settings id. When no row
        /// exists, an IntraPlotSettings with default values is still returned as the result's
        /// Value.
        /// </summary>
        private static BusinessResult<IntraPlotSettings> LoadIntraPlotSettings(Guid conceptSettingsId, int domainId, Connect connect)
        {
            var businessResult = new BusinessResult<IntraPlotSettings>();
            const string query = @"  SELECT  IntraPlotoptionKindId, FertilizerSupplyId
                                            FROM    PV.IEConceptSettingsDataSource
                                            WHERE   DomainId = @DomainId
                                                        AND IEConceptSettingsId = @IEConceptSettingsId;";
            // DataAccessSession binds the command to connect and reports SQL errors into
            // businessResult. Complete is called only when the result is still successful.
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                using (var sqlCommand = dataAccessSession.CreateSqlCommand(query))
                {
                    sqlCommand.SetParam("@DomainId", domainId);
                    sqlCommand.SetParam("@IEConceptSettingsId", conceptSettingsId);

                    using (DataAccessReaderResult dataReader = sqlCommand.ExecuteReader())
                    {
                        var intraPlotSettings = new IntraPlotSettings();
                        // Only the first row is read; the query filters on DomainId and concept
                        // settings id.
                        if (dataReader.Read())
                        {
                            intraPlotSettings.IntraPlotOptionKind = dataReader.GetEnumValue<IntraPlotDataKinds>("IntraPlotoptionKindId");
                            intraPlotSettings.FertilizerSupplyId = dataReader.GetGuidValue("FertilizerSupplyId");
                        }
                        businessResult.Value = intraPlotSettings;
                    }
                    if (businessResult.IsSuccess)
                    {
                        dataAccessSession.Complete();
                    }
                }
                return businessResult;
            }

        }

        /// <summary>
        /// Lists every concept of the task in IE_Concept.IEOrder order, each flagged with whether
        /// it is chosen in the task's concept settings. The concept settings id is returned through
        /// settingConceptId.
        /// </summary>
        private static BusinessResult<List<ChoiceConcept>> LoadIEChoiceDatas(Guid taskId, Guid? thirdId, int domainId, Connect connect,
            out Guid settingConceptId)
        {
            var businessResult = new BusinessResult<List<ChoiceConcept>>();
            // Stays Guid.Empty when the query returns no rows.
            settingConceptId = Guid.Empty;
            var ieChoiceDatas = new List<ChoiceConcept>();
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<ChoiceConcept>>(connect, businessResult))
            {
                // IsChosen is 0 when no IEConceptSettings row matched, and otherwise 1 only if an
                // IEConceptSettingsData row exists for that concept. For example, with settings
                // present and data rows for concepts A and C out of A, B and C, the rows give 1,
                // 0, 1.
                var query = @"SELECT IE_Concept.ConceptId, IEConceptSettings.Id,
                                                        (CASE                                                              
                                                             WHEN IEConceptSettings.Id IS NULL
                                                             THEN 0
                                                             ELSE(
                                                             CASE WHEN IEConceptSettingsData.ConceptId IS NULL                                                             
                                                             THEN  0                                                             
                                                             ELSE  1
                                                           END)END) as IsChosen                                                              
                                                             FROM PV.IE_Concept                                                         
                                                             LEFT OUTER JOIN PV.IEConceptSettings 
                                                         On (IEConceptSettings.IETaskPVId = IE_Concept.IEId ";
                // The ThirdId filter sits inside the ON clause, not in WHERE, so concepts of the
                // task are still listed when no settings row matches for this third; they then
                // come back with IsChosen 0.
                if (thirdId.HasValue)
                {
                    query += " AND PV.IEConceptSettings.ThirdId = @ThirdId ";
                }
                else
                {
                    query += " AND PV.IEConceptSettings.ThirdId IS NULL ";
                }
                // Closes the join condition with the domain filter, then attaches each concept's
                // data row. WHERE keeps only concepts of @TaskId.
                query += @"AND IEConceptSettings.DomainId = @DomainId)                                                        LEFT OUTER JOIN PV.IEConceptSettingsData
                                                         ON IEConceptSettingsData.IEConceptSettingsId = IEConceptSettings.Id
                                                         AND IEConceptSettingsData.ConceptId = IE_Concept.ConceptId 
                                                   WHERE IE_Concept.IEId = @TaskId   
                                                   ORDER BY IE_Concept.IEOrder; ";
                using (var sqlCommand = dataAccessSession.CreateSqlCommand(query))
                {
                    sqlCommand.SetParam("@DomainId", domainId);
                    sqlCommand.SetParam("@TaskId", taskId);
                    if (thirdId.HasValue)
                    {
                        // Added only when thirdId has a value, matching the clause appended to the
                        // query above.
                        sqlCommand.SetParam("@ThirdId", thirdId);
                    }

                    using (var dataReader = sqlCommand.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            var ieChoiceData = new ChoiceConcept();
                            // Reassigned on every row, so the value returned is the one from the
                            // last row read.
                            settingConceptId = dataReader.GetGuidValue("Id");
                            // ConceptId is cast straight to the Concept enum; no check is made
                            // that the number is a defined member.
                            ieChoiceData.IEConcept = (Concept)dataReader.GetValue<int>("ConceptId");
                            ieChoiceData.IsChosen = dataReader.GetValue<int>("IsChosen") != 0;
                            ieChoiceDatas.Add(ieChoiceData);
                        }
                        dataReader.Close();
                    }
                }
                if (businessResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
                // The list is assigned even when the session recorded a failure, so it may hold
                // only the rows read before the error.
                businessResult.Value = ieChoiceDatas;
                return businessResult;
            }
        }

        /// <summary>
        /// Task-aware entry point for saving. It stores taskId in _taskId, which
        /// SaveDataBaseSettings and its INSERT read for the IEId column.
        /// </summary>
        public void SaveSettings(PVContextLevel level, Guid taskId, Guid? thirdId, int domainId, SettingsBase settings, Connect connect, out BusinessResult businessResult)
        {
            _taskId = taskId;
            SaveDataBaseSettings(level, thirdId, domainId, settings, connect, out businessResult);
        }

        /// <summary>
        /// Updates the settings and file rows, or inserts both when the update touched no row, all
        /// inside one transaction scope. Concept choices and intra-plot options are then written in
        /// their own sessions, after that scope has closed.
        /// </summary>
        public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Connect connect, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(_taskId, "_taskId");
            businessResult = new BusinessResult();
            // settings must be an IESettings; any other SettingsBase makes this cast throw
            // InvalidCastException.
            IESettings iESettings = (IESettings)settings;
            Connect connectLocal = null;
            int rowsAffected = 0;
            using (var transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                connectLocal = DalHelper.GetConnectLocal(connect);
                try
                {
                    // Both UPDATE statements run as one batch keyed by SettingsId and DomainId.
                    // ThirdId is overwritten with the thirdId argument, and the level argument
                    // plays no part in the SQL.
                    var query = @"UPDATE PV.IEFileSettings 
                                            SET FilePath = @FilePath,  
                                                FileName = @FileName 
                                        WHERE DomainId = @DomainId 
                                            AND IEFileSettings.IESettingsId  = @SettingId; 

                                        UPDATE PV.IESettings 
                                            SET TransportKindId = @TransportKindId, 
                                                RecipientId = @RecipientId, 
                                                ThirdId = @ThirdId, 
                                                IsFileMissingError = @IsFileMissingError, 
                                                RecipientLogError = @RecipientLogError, 
                                                RecipientLogSuccess = @RecipientLogSuccess,
                                                LaunchingId = @LaunchingId
                                        WHERE DomainId = @DomainId 
                                            AND IESettings.Id = @SettingId;";

                    using (var sqlCommand = connectLocal.CreateSqlCommand(query))
                    {
                        sqlCommand.Parameters.Clear();
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        // Adds @FilePath and @FileName for the current transport kind before the
                        // other parameters, so both statements in the batch find them.
                        AddFileParameters(sqlCommand, iESettings);

                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@SettingId", iESettings.SettingsId));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@TransportKindId", iESettings.TransportKindId));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@RecipientId", iESettings.RecipientThird));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateShortWithBoolParameter("@IsFileMissingError", iESettings.IsFileMissingError));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@RecipientLogError", iESettings.RecipientLogError));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@RecipientLogSuccess", iESettings.RecipientLogSuccess));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@LaunchingId", iESettings.LaunchingThirdId));
                        try
                        {
                            // ExecuteNonQuery returns the rows affected across both UPDATE
                            // statements. A caught SqlException leaves the value at 0.
                            rowsAffected = sqlCommand.ExecuteNonQuery();
                        }
                        catch (SqlException exception)
                        {
                            new SqlDataExceptionHandlerIESettings().Analyze(exception, businessResult);
                        }
                    }

                    // Zero rows affected means neither row exists yet, so both are inserted under
                    // the id already held in iESettings.SettingsId. When the UPDATE failed,
                    // rowsAffected is also 0, so the INSERT is attempted and its error is added to
                    // the same businessResult.
                    if (rowsAffected == 0)
                    {
                        query = @"INSERT INTO PV.IESettings(Id,ThirdId,RecipientId,DomainId,IEId,TransportKindId,IsFileMissingError,RecipientLogError,RecipientLogSuccess, LaunchingId)
                                                VALUES(@Id,@ThirdId,@RecipientId,@DomainId,@IEId,@TransportKindId,@IsFileMissingError,@RecipientLogError,@RecipientLogSuccess, @LaunchingId);
                                            INSERT INTO PV.IEFileSettings(IESettingsId,DomainId,FilePath,FileName)
                                                VALUES(@Id,@DomainId,@FilePath,@FileName);";

                        using (var sqlCommand = connectLocal.CreateSqlCommand(query))
                        {
                            sqlCommand.Parameters.Clear();
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", iESettings.SettingsId));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@RecipientId", iESettings.RecipientThird));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                            // IEId is taken from _taskId; it is written only on insert, since the
                            // UPDATE leaves it unchanged.
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@IEId", _taskId));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@TransportKindId", iESettings.TransportKindId));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateShortWithBoolParameter("@IsFileMissingError", iESettings.IsFileMissingError));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@RecipientLogError", iESettings.RecipientLogError));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@RecipientLogSuccess", iESettings.RecipientLogSuccess));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@LaunchingId", iESettings.LaunchingThirdId));

                            // The INSERT statement references @FilePath and @FileName for every kind.
                            AddFileParameters(sqlCommand, iESettings);
                            try
                            {
                                sqlCommand.ExecuteNonQuery();
                            }
                            catch (SqlException exception)
                            {
                                new SqlDataExceptionHandlerIESettings().Analyze(exception, businessResult);
                            }
                        }
                    }

                    // Any violation recorded by either statement leaves the scope uncompleted, so
                    // disposing it rolls back the update or insert.
                    if (!businessResult.HasViolations())
                    {
                        transactionScope.Complete();
                    }
                }
                catch (SqlException exception)
                {
                    new SqlDataExceptionHandlerIESettings().Analyze(exception, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            // Choices are written only when the settings carry both a choice list and a concept
            // settings id; these come from a prior load.
            if (iESettings.IEChoiceDatas != null && !GuidHelper.IsNullOrEmpty(iESettings.ConceptSettingsId))
            {
                SaveIEChoiceDatas(iESettings.IEChoiceDatas, iESettings.ConceptSettingsId, domainId, connect);
            }
            // Options of kind None are not written, so an existing stored option is left unchanged
            // rather than reset.
            if (iESettings.IntraPlotSetting != null && iESettings.IntraPlotSetting.IntraPlotOptionKind != IntraPlotDataKinds.None &&
                !GuidHelper.IsNullOrEmpty(iESettings.ConceptSettingsId))
            {
                SaveIEOptionSettings(iESettings.ConceptSettingsId, iESettings.IntraPlotSetting, domainId, connect);
            }
        }

        /// <summary>
        /// Adds @FilePath and @FileName from the parameters of the settings' transport kind.
        /// </summary>
        private static void AddFileParameters(SqlCommand sqlCommand, IESettings iESettings)
        {
            // Kind 1 takes the path and name from the file parameters, kind 4 from the
            // SFTP parameters, and every other kind takes them from the FTP parameters.
            if (iESettings.TransportKindId == 1)
            {
                // Paths of 200 characters or more are stored as an empty string rather than
                // truncated, so a 199-character path is kept and a 200-character path becomes "".
                if (iESettings.FileTransportParameters.FilePath.Length < 200)
                {
                    sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@FilePath", iESettings.FileTransportParameters.FilePath));
                }
                else
                {
                    sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@FilePath", string.Empty));
                }
                sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@FileName", iESettings.FileTransportParameters.FileName));
            }
            else if (iESettings.TransportKindId == 4)
            {
                sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@FilePath", iESettings.SFTPTransportParameters.FileTransportParameters.FilePath));
                sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@FileName", iESettings.SFTPTransportParameters.FileName));
            }
            else
            {
                // Covers kind 2 and every kind other than 1 and 4, so FTPTransportParameters must
                // be set for those kinds or this line throws NullReferenceException.
                sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@FilePath", iESettings.FTPTransportParameters.FileTransportParameters.FilePath));
                sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@FileName", iESettings.FTPTransportParameters.FileName));
            }
        }

        /// <summary>
        /// Upserts the option kind and fertilizer supply for one concept settings id. It uses its
        /// own BusinessResult, so failures are not reported to the caller.
        /// </summary>
        private static void SaveIEOptionSettings(Guid conceptSettingsId, IntraPlotSettings intraPlotSettings,
            int domainId, Connect connect)
        {
            var businessResult = new BusinessResult();
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<IntraPlotSettings>>(connect, businessResult))
            {
                // Matches on concept settings id and domain, updating the row when one exists and
                // inserting it otherwise. HOLDLOCK keeps the key range locked for the statement,
                // so two concurrent merges cannot both take the insert branch.
                var query = @"MERGE    INTO PV.IEConceptSettingsDataSource WITH (HOLDLOCK) AS TARGET
                                                                USING ( VALUES(@IEConceptSettingsId, @IntraPlotOptionKindId, @FertilizerSupplyId, @DomainId)) AS V(IEConceptSettingsId, IntraPlotOptionKindId, FertilizerSupplyId, DomainId)
                                                                ON TARGET.IEConceptSettingsId = V.IEConceptSettingsId
                                                                    AND TARGET.DomainId = V.DomainId
                                                                WHEN MATCHED THEN
                                                                    UPDATE SET  TARGET.FertilizerSupplyId = V.FertilizerSupplyId,
			                                                                    TARGET.IntraPlotOptionKindId = V.IntraPlotOptionKindId
                                                                WHEN NOT MATCHED BY TARGET THEN
                                                                    INSERT (IEConceptSettingsId, DomainId, IntraPlotOptionKindId, FertilizerSupplyId)
                                                                    VALUES (V.IEConceptSettingsId, V.DomainId, V.IntraPlotOptionKindId, V.FertilizerSupplyId);";
                using (var sqlCommand = dataAccessSession.CreateSqlCommand(query))
                {
                    sqlCommand.ClearParams();
                    sqlCommand.SetParam("@DomainId", domainId);
                    sqlCommand.SetParam("@IEConceptSettingsId", conceptSettingsId);
                    // The enum's numeric value is passed as an invariant-culture string, for
                    // example a kind numbered 2 is sent as "2".
                    sqlCommand.SetParam("@IntraPlotOptionKindId", EnumHelper.GetNumericValue(intraPlotSettings.IntraPlotOptionKind).ToString(CultureInfo.InvariantCulture));
                    sqlCommand.SetParam("@FertilizerSupplyId", intraPlotSettings.FertilizerSupplyId);
                    sqlCommand.ExecuteNonQuery();
                }
                if (businessResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                }

            }
        }

        /// <summary>
        /// Replaces the stored choices for one concept settings id: every existing data row is
        /// deleted, then one row is inserted per chosen concept. An empty list or one with nothing
        /// chosen leaves no rows.
        /// </summary>
        private static BusinessResult SaveIEChoiceDatas(List<ChoiceConcept> iEChoiceDatas,
            Guid conceptSettingsId, int domainId, Connect connect)
        {
            var businessResult = new BusinessResult();
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<ChoiceConcept>>(connect, businessResult))
            {
                var query = @"DELETE FROM PV.IEConceptSettingsData
                                                              WHERE DomainId = @DomainId 
                                                                AND IEConceptSettingsData.IEConceptSettingsId  = @ConceptSettingId;
                                                                 ";
                const string query2 = @"INSERT INTO PV.IEConceptSettingsData
                                                                (IEConceptSettingsId, ConceptId, DomainId)
                                                              VALUES (@ConceptSettingId,@ConceptId,@DomainId)";
                // The DELETE runs first, so chosen concepts already stored are inserted again
                // rather than duplicated.
                using (var sqlCommand = dataAccessSession.CreateSqlCommand(query))
                {
                    sqlCommand.SetParam("@DomainId", domainId);
                    sqlCommand.SetParam("@ConceptSettingId", conceptSettingsId);
                    sqlCommand.ExecuteNonQuery();

                    using (var sqlCommand2 = dataAccessSession.CreateSqlCommand(query2))
                    {
                        // Only IsChosen entries are written; unchosen concepts are represented by
                        // the absence of a row. For example, three concepts with two chosen give
                        // one DELETE followed by two INSERTs.
                        foreach (ChoiceConcept iEChoice in iEChoiceDatas.Where(item => item.IsChosen))
                        {
                            // Each loop pass reuses the same command, so parameters are cleared
                            // first to avoid adding them twice.
                            sqlCommand2.ClearParams();
                            sqlCommand2.SetParam("@DomainId", domainId);
                            sqlCommand2.SetParam("@ConceptSettingId", conceptSettingsId);
                            sqlCommand2.SetParam("@ConceptId", (int)iEChoice.IEConcept);
                            sqlCommand2.ExecuteNonQuery();
                        }
                    }
                }
                // Complete is reached only if no statement reported a failure into businessResult.
                if (businessResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
                return businessResult;
            }
        }

        /// <summary>
        /// Removes the file-settings rows and then the settings rows for the given third ids,
        /// within one transaction scope. The scope is completed only if no violation was recorded.
        /// </summary>
        public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(thirdIds, "thirdIds");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");
            ParameterHelper.CheckNullParameter(connect, "connect");

            using (var transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                Connect connectLocal = DalHelper.GetConnectLocal(connect);
                try
                {
                    // Runs before the settings rows are deleted, because it finds the file rows by
                    // joining to PV.IESettings on ThirdId; once those rows are gone, this join
                    // would match nothing.
                    var query = @"DELETE PV.IEFileSettings
                                                FROM PV.IEFileSettings
                                                INNER JOIN PV.IESettings ON (PV.IESettings.Id = PV.IEFileSettings.IESettingsId AND PV.IESettings.DomainId = PV.IEFileSettings.DomainId)
                                                WHERE PV.IESettings.DomainId = @DomainId
                                                AND PV.IESettings.ThirdId IN (Select id FROM @thirdIds);";
                    using (SqlCommand sqlCommand = connectLocal.CreateSqlCommand(query))
                    {
                        sqlCommand.Parameters.Clear();
                        // @DomainId comes from CreateDomainIdParameter, which takes no argument,
                        // rather than from a domainId passed into Delete.
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // The third ids are sent as one table-valued parameter, read in SQL as the
                        // id column of @thirdIds.
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", thirdIds));
                        sqlCommand.ExecuteNonQuery();
                    }
                    // Shares connectLocal, and therefore this transaction scope, with the file-row
                    // delete above.
                    DeleteSettings<IESettings, SqlDataExceptionHandlerIESettings>(thirdIds, "PV.IESettings", connectLocal, businessResult);

                }
                catch (SqlException exception)
                {
                    new SqlDataExceptionHandlerIESettings().Analyze(exception, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
                // Checked after the connection is released; any violation, including one recorded
                // by DeleteSettings, leaves the scope uncompleted so both deletes roll back
                // together.
                if (!businessResult.HasViolations())
                {
                    transactionScope.Complete();
                }
            }
        }
    }
}
