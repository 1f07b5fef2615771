/*
 * Saves and deletes import/export (IE) parameters in SQL tables scoped to the current domain, with
 * the shared Lanlavik domain also covered by some queries. Saving updates the IESettings row,
 * which must already exist, and for the FTP and TaskPVSetting rows it runs an update first and
 * inserts a row when that update affects none. All of these statements share one data session,
 * committed only when the BusinessResult is still successful. Scheduling loads the domain's
 * scheduled task entries, reuses the Id of the entry for this IE, deletes that entry and adds it
 * back only when auto launch is on. Deletion removes scheduled entries per IE, then runs one batch
 * that deletes child rows before the rows they join through and returns the InstanceRightIds of
 * the removed TaskPV rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Data.Task;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Common.Task;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Progiciel.Task;

namespace Lanlavik.PV.Core.Import
{
    public partial class IEDalService
    {
        /// <summary>
        /// Runs up to five statements in one session: the IESettings update, the FTP/SFTP update
        /// unless the filter level is Storage, the TaskPVSetting update, then the FTP and
        /// TaskPVSetting inserts where the matching update touched zero rows. The IESettings row is
        /// only updated, never inserted, so it must already exist with ThirdId NULL in the current
        /// domain. The same result object is handed to the session, and the commit at the end
        /// depends on its state.
        /// </summary>
        public static BusinessResult SaveIEPlanificationParameters(IEParametersBase ieParameters, FilterBase ieFilter, ConnectBase connect)
        {
            BusinessResult result = new BusinessResult();

            // The WHERE targets only the domain-wide row for this IE (ThirdId IS NULL), so rows
            // tied to a specific third are left alone. IEId and DomainId are set to the same
            // values they are filtered on, so they stay unchanged.
            string sqlUpdateIESettingsQuery = @"UPDATE PV.IESettings
                                             SET TransportKindId = @TransportKindId,
                                                 DomainId = @DomainId,
                                                 IEId = @IEId,
                                                 LaunchingId = @LaunchingThirdId,
                                                 IsFileMissingError = @IsFileMissingError,
                                                 RecipientLogError = @RecipientLogError,
                                                 RecipientLogSuccess = @RecipientLogSuccess
                                             WHERE PV.IESettings.IEId = @IEId
                                              AND PV.IESettings.ThirdId IS NULL
                                              AND PV.IESettings.DomainId = @DomainId;";

            // One column set serves both FTP and SFTP. The transport kind decides which parameter
            // block supplies the values, and the row is found by settings Id plus domain.
            string sqlUpdateFtpParsQuery = @"UPDATE PV.IEFTPSettings
                                              SET IESettingsId = @Id,
                                                  DomainId = @DomainId,
                                                  Login = @Login,
                                                  Password = @Password,
                                                  Host = @Host,
                                                  Port = @Port,
                                                  FileName = @FileName,
                                                  FilePath = @FilePath,
                                                  IsArchiveDisabled = @IsArchiveDisabled
                                              WHERE PV.IEFTPSettings.IESettingsId = @Id
                                                AND PV.IEFTPSettings.DomainId = @DomainId;";

            // Touches only the ThirdId NULL row for this IE and domain. Its affected-row count
            // decides further down whether a TaskPVSetting row has to be inserted.
            string sqlUpdateTaskPvSettingQuery = @"UPDATE PV.TaskPVSetting
                                                SET TaskPVId = @IEId,
                                                    TaskPVExecutionModeCode = @ExecutionModeCode,
                                                    IsAvailable = @IsAvailable,
                                                    DomainId = @DomainId
                                                WHERE PV.TaskPVSetting.TaskPVId = @IEId
                                                AND PV.TaskPVSetting.ThirdId IS NULL
                                                AND PV.TaskPVSetting.DomainId = @DomainId;";

            // Zero in either counter means the matching update found no row, which triggers the
            // insert further down. The first counter holds the FTP update's count, not the
            // IESettings one. It stays 0 at Storage level, but the FTP insert checks the same
            // level, so no row is inserted then.
            int updateCountIESettingsChanges = 0;
            int updateCountTaskPVSettingChanges = 0;

            // Lists the same columns as the FTP update, so a row is stored the same way whether it
            // is inserted or updated.
            string sqlInsertFtpIntoIeQuery = @"INSERT INTO PV.IEFTPSettings (IESettingsId, DomainId, Login, Password, Host, Port, FilePath, FileName, IsArchiveDisabled)
                                              VALUES (@Id, @DomainId, @Login, @Password, @Host, @Port, @FilePath, @FileName, @IsArchiveDisabled);";

            // The row Id is not taken from the caller. A new Guid is generated at insert time.
            string sqlInsertTaskPVSetting = @"INSERT INTO PV.TaskPVSetting (Id, TaskPVId, TaskPVExecutionModeCode, IsAvailable, DomainId)
                                                VALUES(@TaskSettingId, @IEId, @ExecutionModeCode, @IsAvailable, @DomainId);";

            // Every command below runs in this one session. session.Complete is reached only at
            // the end and only when result.IsSuccess holds.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                using (DataAccessCommand syncCommand = session.CreateSqlCommand(sqlUpdateIESettingsQuery))
                {
                    syncCommand.SetParam("@Id", ieParameters.IESettings.SettingsId);
                    syncCommand.SetParam("@TransportKindId", ieParameters.IESettings.TransportKindId);
                    // No IESettings filter. The save is carried out directly in the root directory
                    syncCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    syncCommand.SetParam("@IEId", ieParameters.Id);
                    syncCommand.SetParam("@LaunchingThirdId", ieParameters.IESettings.LaunchingThirdId);
                    // The flag is sent as the integer 1 or 0, not as a bool.
                    if (ieParameters.IESettings.IsFileMissingError)
                    {
                        syncCommand.SetParam("@IsFileMissingError", 1);
                    }
                    else
                    {
                        syncCommand.SetParam("@IsFileMissingError", 0);
                    }
                    syncCommand.SetParam("@RecipientLogError", ieParameters.IESettings.RecipientLogError);
                    syncCommand.SetParam("@RecipientLogSuccess", ieParameters.IESettings.RecipientLogSuccess);

                    // The affected-row count of this update is not read. When no IESettings row
                    // matches, execution simply continues.
                    DataAccessNonQueryResult queryDataResult = syncCommand.ExecuteNonQuery();
                }

                // Save of the SettingsFTP
                if (ieFilter.FilterInfoLevels != FilterInfoLevels.Storage)
                {
                    // Both blocks are read whatever the transport kind. Either may be null, in
                    // which case the null-conditional reads below send nulls for login, host, path
                    // and file name.
                    FTPTransportParameters fTPTransportParameters = ieParameters.IESettings.FTPTransportParameters;
                    SFTPTransportParameters sFTPTransportParameters = ieParameters.IESettings.SFTPTransportParameters;

                    using (DataAccessCommand syncCommand = session.CreateSqlCommand(sqlUpdateFtpParsQuery))
                    {
                        syncCommand.SetParam("@Id", ieParameters.IESettings.SettingsId);
                        syncCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        // Only SFTP takes this branch. Any other TransportKindId, plain FTP
                        // included, is stored from the FTP block.
                        if (ieParameters.IESettings.TransportKindId == (int)TransportKind.SFTP)
                        {
                            syncCommand.SetParam("@Login", sFTPTransportParameters?.Login);
                            syncCommand.SetParam("@Password", sFTPTransportParameters?.Password);
                            syncCommand.SetParam("@Host", sFTPTransportParameters?.Host);
                            // A missing block or a port of 0 or less falls back to 22. For
                            // example, Port = 0 is stored as 22, and Port = 2121 is stored
                            // unchanged. The plain FTP branch below falls back to the FTP default
                            // of 21 instead.
                            syncCommand.SetParam("@Port", sFTPTransportParameters != null && sFTPTransportParameters.Port > 0 ? sFTPTransportParameters.Port : 22);
                            syncCommand.SetParam("@FilePath", sFTPTransportParameters?.FileTransportParameters?.FilePath);
                            syncCommand.SetParam("@FileName", sFTPTransportParameters?.FileName);
                            // Parses as (x ?? false) ? 1 : 0. A null block or a false flag gives
                            // 0, and only true gives 1.
                            syncCommand.SetParam("@IsArchiveDisabled", sFTPTransportParameters?.IsArchiveDisabled ?? false ? 1 : 0);
                        }
                        else
                        {
                            syncCommand.SetParam("@Login", fTPTransportParameters?.Login);
                            syncCommand.SetParam("@Password", fTPTransportParameters?.Password);
                            // The FTP block supplies the host through ServerAdress, where SFTP
                            // uses Host.
                            syncCommand.SetParam("@Host", fTPTransportParameters?.ServerAdress);
                            syncCommand.SetParam("@Port", fTPTransportParameters != null && fTPTransportParameters.Port > 0 ? fTPTransportParameters.Port : 21);
                            syncCommand.SetParam("@FilePath", fTPTransportParameters?.FileTransportParameters?.FilePath);
                            syncCommand.SetParam("@FileName", fTPTransportParameters?.FileName);
                            syncCommand.SetParam("@IsArchiveDisabled", fTPTransportParameters?.IsArchiveDisabled ?? false ? 1 : 0);
                        }
                        // This count alone decides whether the FTP insert below runs.
                        updateCountIESettingsChanges = syncCommand.ExecuteNonQuery().CommandResult;
                    }
                }

                // Association with the corresponding TaskPV
                using (DataAccessCommand syncCommand = session.CreateSqlCommand(sqlUpdateTaskPvSettingQuery))
                {
                    syncCommand.SetParam("@IEId", ieParameters.Id);
                    // SCHED requires both a non-Storage filter level and IsAutoLaunch. For
                    // example, Storage level with IsAutoLaunch true still stores MANUAL.
                    if (ieFilter.FilterInfoLevels != FilterInfoLevels.Storage && ieParameters.IsAutoLaunch)
                        syncCommand.SetParam("@ExecutionModeCode", "SCHED");
                    else syncCommand.SetParam("@ExecutionModeCode", "MANUAL");

                    // The setting is marked available on every save.
                    syncCommand.SetParam("@IsAvailable", 1);
                    syncCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    updateCountTaskPVSettingChanges = syncCommand.ExecuteNonQuery().CommandResult;
                }

                // Save INSERT INTO
                if (ieFilter.FilterInfoLevels != FilterInfoLevels.Storage && updateCountIESettingsChanges == 0)
                {
                    // Reached only when the FTP update ran and matched no row. The same
                    // transport-kind choice and null handling as the update apply here.
                    FTPTransportParameters fTPTransportParameters = ieParameters.IESettings.FTPTransportParameters;
                    SFTPTransportParameters sFTPTransportParameters = ieParameters.IESettings.SFTPTransportParameters;

                    using (DataAccessCommand syncCommand = session.CreateSqlCommand(sqlInsertFtpIntoIeQuery))
                    {
                        syncCommand.SetParam("@Id", ieParameters.IESettings.SettingsId);
                        syncCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        if (ieParameters.IESettings.TransportKindId == (int)TransportKind.SFTP)
                        {
                            syncCommand.SetParam("@Login", sFTPTransportParameters?.Login);
                            syncCommand.SetParam("@Password", sFTPTransportParameters?.Password);
                            syncCommand.SetParam("@Host", sFTPTransportParameters?.Host);
                            // Same port fallback as the update: 22 for SFTP and 21 for FTP when
                            // the block is missing or the port is 0 or less.
                            syncCommand.SetParam("@Port", sFTPTransportParameters != null && sFTPTransportParameters.Port > 0 ? sFTPTransportParameters.Port : 22);
                            syncCommand.SetParam("@FilePath", sFTPTransportParameters?.FileTransportParameters?.FilePath);
                            syncCommand.SetParam("@FileName", sFTPTransportParameters?.FileName);
                            syncCommand.SetParam("@IsArchiveDisabled", sFTPTransportParameters?.IsArchiveDisabled ?? false ? 1 : 0);
                        }
                        else
                        {
                            syncCommand.SetParam("@Login", fTPTransportParameters?.Login);
                            syncCommand.SetParam("@Password", fTPTransportParameters?.Password);
                            syncCommand.SetParam("@Host", fTPTransportParameters?.ServerAdress);
                            syncCommand.SetParam("@Port", fTPTransportParameters != null && fTPTransportParameters.Port > 0 ? fTPTransportParameters.Port : 21);
                            syncCommand.SetParam("@FilePath", fTPTransportParameters?.FileTransportParameters?.FilePath);
                            syncCommand.SetParam("@FileName", fTPTransportParameters?.FileName);
                            syncCommand.SetParam("@IsArchiveDisabled", fTPTransportParameters?.IsArchiveDisabled ?? false ? 1 : 0);
                        }
                        // The row takes the settings Id, so the next save finds it through the FTP
                        // update instead of inserting again.
                        syncCommand.ExecuteNonQuery();
                    }
                }

                // Insert into TaskPvSetting
                if (updateCountTaskPVSettingChanges == 0)
                {
                    using (DataAccessCommand syncCommand = session.CreateSqlCommand(sqlInsertTaskPVSetting))
                    {
                        // Each insert gets a fresh Guid as the row Id. Later saves match on
                        // TaskPVId, domain and ThirdId NULL, not on this Id.
                        syncCommand.SetParam("@TaskSettingId", Guid.NewGuid());
                        syncCommand.SetParam("@IEId", ieParameters.Id);
                        // Same SCHED/MANUAL rule as the update, so both paths store the same mode
                        // for the same input.
                        if (ieFilter.FilterInfoLevels != FilterInfoLevels.Storage && ieParameters.IsAutoLaunch)
                            syncCommand.SetParam("@ExecutionModeCode", "SCHED");
                        else syncCommand.SetParam("@ExecutionModeCode", "MANUAL");

                        syncCommand.SetParam("@IsAvailable", 1);
                        syncCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        syncCommand.ExecuteNonQuery();
                    }
                }
                if (result.IsSuccess)
                {
                    // This is the only Complete call in the method. When any statement has turned
                    // the result unsuccessful, it is skipped.
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Builds a ScheduledTaskSetting for this IE in the current domain and looks up an existing
        /// entry with the same TaskId to reuse its Id. It then deletes that entry and adds the
        /// setting back only when IsAutoLaunch is true and no violation has been merged so far, so
        /// switching auto launch off removes the entry without re-adding it. Every helper's result
        /// is merged into the returned one.
        /// </summary>
        private static BusinessResult SaveScheduledIESettings(IEParametersBase ieParameters, string clientId, ConnectBase connect)
        {
            BusinessResult result = new BusinessResult();

            // A null clientId falls back to the ProviderClientId of the installed licence.
            clientId = clientId ?? ServiceContext.Current.InstalledLicence.ProviderClientId;

            ScheduledTaskSetting scheduledTaskSetting = new ScheduledTaskSetting();
            scheduledTaskSetting.DomainId = SqlQueryService.GetCurrentDomainId();
            scheduledTaskSetting.TaskId = ieParameters.Id;

            // The Token is set only when a launching third is given, in the form
            // "UserId=<guid>;ClientId=<id>". The user id is read before the lookup result is
            // merged. When no third row matches it is Guid.Empty, and that value still goes into
            // the token.
            if (ieParameters.IESettings.LaunchingThirdId != null)
            {
                BusinessResult<Guid> userIdResult = GetUserIdFromThirdId(ieParameters.IESettings.LaunchingThirdId.Value, null);
                Guid userId = userIdResult.Value;
                result.Merge(userIdResult);
                scheduledTaskSetting.Token = "UserId=" + userId + ";ClientId=" + clientId;
            }

            // Loads the domain's scheduled task entries. The direct cast throws
            // InvalidCastException when connect is a ConnectBase that is not a
            // Lanlavik.Progiciel.Data.Connect.
            var scheduledTaskListResult = TaskManagerHelper.LoadScheduledTaskSettings(scheduledTaskSetting.DomainId, Guid.Empty, String.Empty, (Lanlavik.Progiciel.Data.Connect)connect);
            result.Merge(scheduledTaskListResult);
            if (scheduledTaskListResult != null && scheduledTaskListResult.Value != null)
            {
                // FirstOrDefault yields Guid.Empty when no entry has this TaskId. When several
                // match, the first one is taken.
                scheduledTaskSetting.Id = scheduledTaskListResult.Value.Where(x => x.TaskId == scheduledTaskSetting.TaskId).Select(x => x.Id).FirstOrDefault();
            }
            
            // Mirrors auto launch, although a setting with auto launch off is never re-added
            // below.
            scheduledTaskSetting.IsDisabled = !ieParameters.IsAutoLaunch;
            // Formatted with the invariant culture. For example, Language "fr" and Country "FR"
            // give "/IP.Localization.Language=fr-FR".
            scheduledTaskSetting.LaunchingParameters = String.Format(CultureInfo.InvariantCulture,
                "/IP.Localization.Language={0}-{1}",
                ServiceContext.Current.InstalledLicence.Language,
                ServiceContext.Current.InstalledLicence.Country);
            scheduledTaskSetting.LaunchingCommand = ".\\PV.Application.exe";          
            // Keeps only the time of day from ScheduleTaskSettingHour and puts it on today's date.
            // A value whose time is 06:30 gives today at 06:30, whatever its own date part.
            scheduledTaskSetting.BeginDate = DateTime.Today.Date + ieParameters.ScheduleTaskSettingHour.TimeOfDay;
            // All seven days are set, so the entry recurs every day at BeginDate's time.
            scheduledTaskSetting.DaysOfWeek = DaysOfWeek.Sunday | DaysOfWeek.Monday | DaysOfWeek.Tuesday | DaysOfWeek.Wednesday |
                DaysOfWeek.Thursday | DaysOfWeek.Friday | DaysOfWeek.Saturday;

            // Runs whether or not auto launch is on. When no entry was found, the Id passed here
            // is Guid.Empty.
            BusinessResult deleteScheduledTaskResult = TaskManagerHelper.DeleteScheduledTaskSetting(scheduledTaskSetting.Id, (Lanlavik.Progiciel.Data.Connect)connect);
            result.Merge(deleteScheduledTaskResult);

            bool taskIsScheduled = ieParameters.IsAutoLaunch;

            // A violation from the user lookup, the load or the delete stops the add.
            if (!result.HasViolations() && taskIsScheduled)
            {
                // A new Id is created only when no existing entry was found, so an existing entry
                // keeps its Id when re-added.
                if (GuidHelper.IsNullOrEmpty(scheduledTaskSetting.Id))
                {
                    scheduledTaskSetting.Id = Guid.NewGuid();
                }

                BusinessResult addScheduledTaskResult = TaskManagerHelper.AddScheduledTaskSetting(scheduledTaskSetting, TaskPriority.Normal, (Lanlavik.Progiciel.Data.Connect)connect);
                result.Merge(addScheduledTaskResult);
            }

            return result;
        }

        /// <summary>
        /// Returns the UserId of a third found in the current domain or in the shared Lanlavik
        /// domain. When no row matches or the column is NULL, the value is Guid.Empty, not an
        /// error. Callers must check for Guid.Empty themselves.
        /// </summary>
        public static BusinessResult<Guid> GetUserIdFromThirdId(Guid thirdId, ConnectBase connect)
        {
            Guid userId;

            BusinessResult<Guid> result = new BusinessResult<Guid>();

            const string sqlQuery = @"SELECT PV.Third.UserId
                                                            FROM PV.Third
                                                            WHERE PV.Third.Id = @ThirdId
                                                            AND (PV.Third.DomainId = @DomainId OR PV.Third.DomainId = @LanlavikDomainId)";

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                using (DataAccessCommand syncCommand = session.CreateSqlCommand(sqlQuery))
                {
                    syncCommand.SetParam("@ThirdId", thirdId);
                    syncCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    syncCommand.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());

                    using (DataAccessScalarResult queryDataResult = syncCommand.ExecuteScalar())
                    {
                        // ExecuteScalar reads the first column of the first row. If the same third
                        // Id exists in both the current and the shared domain, whichever row comes
                        // first supplies the UserId.
                        userId = queryDataResult.CommandResultAsGuid ?? Guid.Empty;
                    }
                }

                if (result.IsSuccess)
                {
                    // Value is assigned only on success, inside the same check that completes the
                    // session.
                    result.Value = userId;
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Maps a concept to a fixed threshold. SaleOrder gives 5, Third gives 10 and
        /// DelivreTitreRestaurent gives 50. PurchaseOrder, Sheet, SupplyOrder and any concept not
        /// listed all get the initial 100.
        /// </summary>
        private static int GetIEThreshold(Concept concept)
        {
            int threshold = 100;
            switch (concept)
            {
                case Concept.PurchaseOrder:
                    threshold = 100;
                    break;
                case Concept.SaleOrder:
                    threshold = 5;
                    break;
                case Concept.Sheet:
                    threshold = 100;
                    break;
                case Concept.SupplyOrder:
                    threshold = 100;
                    break;
                case Concept.Third:
                    threshold = 10;
                    break;
                case Concept.DelivreTitreRestaurent:
                    threshold = 50;
                    break;
            }

            return threshold;
        }


        /// <summary>
        /// Clears an IE's selected concepts, concepts, variables, thresholds and concept keys in
        /// one batch, for the current domain only; the shared domain is not filtered on here. The
        /// session completes when no violation was recorded. DeleteAssociationsFromSelectedIE is
        /// then called with the same connect after the session has closed.
        /// </summary>
        private static BusinessResult DeleteImportedData(Guid ieId, ConnectBase connect)
        {
            BusinessResult result = new BusinessResult();

            // IEThreshold is matched on IETaskPVId, while the other tables here use IEId. The same
            // id value fills both.
            string sqlQuery =
@"    DELETE  FROM PV.IE_SelectedConcept 
                                                    WHERE   IEId = @IEId
                                                        AND DomainId = @DomainId ; 

                                            DELETE  FROM PV.IE_Concept 
                                                    WHERE   IEId = @IEId
                                                        AND DomainId = @DomainId ; 

                                            DELETE  FROM PV.IE_Variable 
                                                    WHERE   IEId = @IEId
                                                        AND DomainId = @DomainId ; 

                                            DELETE  FROM PV.IEThreshold 
                                                    WHERE   IETaskPVId = @IEId
                                                        AND DomainId = @DomainId ;
 
                                            DELETE  FROM  PV.IE_IEConceptKey
                                                    WHERE   IEId = @IEId
                                                        AND DomainId = @DomainId ;";

            // Uses the import-parameters exception handler, a different handler from the save
            // method's SqlDataExceptionHandler<object>.
            using (DataAccessSession<SqlDataExceptionHandlerImportParameters> session = new DataAccessSession<SqlDataExceptionHandlerImportParameters>(connect, result))
            {
                using (DataAccessCommand dataAccessCommand = session.CreateSqlCommand(sqlQuery))
                {
                    dataAccessCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    dataAccessCommand.SetParam("@IEId", ieId);

                    dataAccessCommand.ExecuteNonQuery();
                }

                if (!result.HasViolations())
                {
                    session.Complete();
                }
            }

            // Runs even when the batch above recorded violations, and its result is merged into
            // the same one.
            result.Merge(DeleteAssociationsFromSelectedIE(ieId, connect));

            return result;
        }

        /// <summary>
        /// Deletes IEs and their dependent rows. Scheduled task settings are deleted first, one per
        /// id. Only when none of those deletes adds a violation does one batch delete the rest, and
        /// it returns the InstanceRightId of every TaskPV row removed. An empty list skips the
        /// loop, gives the batch an empty table to join, and returns an empty set.
        /// </summary>
        public static BusinessResult<HashSet<Guid>> DeleteImportsParameters(List<Guid> ieIds, ConnectBase connect)
        {
            BusinessResult<HashSet<Guid>> result = new BusinessResult<HashSet<Guid>>();

            // A HashSet, so a right id output by several deleted TaskPV rows is stored once.
            HashSet<Guid> instanceRightId = new HashSet<Guid>();

            foreach (Guid ieId in ieIds)
            {
                // Scheduled settings are deleted by the IE id itself, outside the session opened
                // below.
                result.Merge(TaskManagerHelper.DeleteScheduledTaskSetting(ieId, null));
            }

            // A single violation from the scheduled deletes skips the whole batch, and the result
            // is returned without a Value.
            if (!result.HasViolations())
            {
                using (DataAccessSession<SqlDataExceptionHandlerImportParameters> session = new DataAccessSession<SqlDataExceptionHandlerImportParameters>(connect, result))
                {
                    // Children are deleted ahead of the rows they join through. For example,
                    // IEFTPSettings and IEFileSettings find their rows via IESettings, so they
                    // must run before IESettings is deleted or they would match nothing. The same
                    // holds for item variables before items, settings data before concept
                    // settings, and the three log kinds before TaskPVLog before TaskPVInstance.
                    // Most statements limit rows to the current or shared domain, but the concept
                    // settings, log, instance, queue, setting and task-domain deletes filter by id
                    // only.
                    string sqlQuery =
@"DELETE PV.IEFormatTxtCsv FROM PV.IEFormatTxtCsv
                                                    INNER JOIN @IEIds IEIds ON PV.IEFormatTxtCsv.IEId = IEIds.Id
                                                    WHERE PV.IEFormatTxtCsv.DomainId IN (@DomainId, @LanlavikDomainId);

                                                    DELETE PV.IEFTPSettings FROM PV.IEFTPSettings
                                                    INNER JOIN PV.IESettings ON PV.IESettings.Id = PV.IEFTPSettings.IESettingsId
                                                        AND PV.IESettings.DomainId = PV.IEFTPSettings.DomainId
                                                    INNER JOIN @IEIds IEIds ON PV.IESettings.IEId = IEIds.Id 
                                                    WHERE PV.IESettings.DomainId IN (@DomainId, @LanlavikDomainId);

                                                    DELETE PV.IEFileSettings FROM PV.IEFileSettings
                                                    INNER JOIN PV.IESettings ON PV.IESettings.Id = PV.IEFileSettings.IESettingsId
                                                        AND PV.IESettings.DomainId = PV.IEFileSettings.DomainId
                                                    INNER JOIN @IEIds IEIds ON PV.IESettings.IEId = IEIds.Id 
                                                    WHERE PV.IESettings.DomainId IN (@DomainId, @LanlavikDomainId);
               
                                                    DELETE PV.IESettings FROM PV.IESettings
                                                    INNER JOIN @IEIds IEIds ON PV.IESettings.IEId = IEIds.Id 
                                                    WHERE PV.IESettings.DomainId IN (@DomainId, @LanlavikDomainId);

                                                    DELETE PV.IEThreshold FROM PV.IEThreshold
                                                    INNER JOIN @IEIds IEIds ON PV.IEThreshold.IETaskPVId = IEIds.Id
                                                    WHERE PV.IEThreshold.DomainId IN (@DomainId, @LanlavikDomainId);

                                                    DELETE PV.IE_Concept FROM PV.IE_Concept
                                                    INNER JOIN @IEIds IEIds ON PV.IE_Concept.IEId = IEIds.Id
                                                    AND PV.IE_Concept.DomainId IN (@DomainId, @LanlavikDomainId);

                                                    DELETE PV.IE_IEConceptKey FROM PV.IE_IEConceptKey
                                                    INNER JOIN @IEIds IEIds ON PV.IE_IEConceptKey.IEId = IEIds.Id
                                                    WHERE PV.IE_IEConceptKey.DomainId IN (@DomainId, @LanlavikDomainId);

                                                    DELETE  PV.IE_SelectedConcept FROM PV.IE_SelectedConcept
                                                    INNER JOIN @IEIds IEIds ON PV.IE_SelectedConcept.IEId = IEIds.Id
                                                    WHERE PV.IE_SelectedConcept.DomainId IN (@DomainId, @LanlavikDomainId);

                                                    DELETE PV.IE_Variable FROM PV.IE_Variable
                                                    INNER JOIN @IEIds IEIds ON PV.IE_Variable.IEId = IEIds.Id
                                                    WHERE PV.IE_Variable.DomainId IN (@DomainId, @LanlavikDomainId);

                                                    DELETE PV.IEAssociatedItem_Variable FROM PV.IEAssociatedItem_Variable                                                            
                                                    INNER JOIN PV.IEAssociatedItem IEAssociatedItem ON IEAssociatedItem.Id = PV.IEAssociatedItem_Variable.IEAssociatedItemId
                                                        AND IEAssociatedItem.DomainId = PV.IEAssociatedItem_Variable.DomainId
                                                    INNER JOIN @IEIds IEIds ON IEAssociatedItem.IEId = IEIds.Id
                                                    WHERE PV.IEAssociatedItem_Variable.DomainId IN (@DomainId, @LanlavikDomainId);

                                                    DELETE PV.IEAssociatedItem FROM PV.IEAssociatedItem
                                                    INNER JOIN @IEIds IEIds ON IEAssociatedItem.IEId = IEIds.Id
                                                    WHERE PV.IEAssociatedItem.DomainId IN (@DomainId, @LanlavikDomainId);
			
                                                    DELETE PV.IEConceptSettingsData FROM PV.IEConceptSettingsData
                                                    INNER JOIN PV.IEConceptSettings ON PV.IEConceptSettingsData.IEConceptSettingsId = PV.IEConceptSettings.Id
                                                        AND PV.IEConceptSettingsData.DomainId = PV.IEConceptSettings.DomainId
                                                    INNER JOIN @IEIds IEIds ON PV.IEConceptSettings.IETaskPVId = IEIds.Id;
    
                                                    DELETE PV.IEConceptSettings FROM PV.IEConceptSettings
                                                    INNER JOIN @IEIds IEIds ON PV.IEConceptSettings.IETaskPVId = IEIds.Id;

                                                    DELETE PV.IE FROM PV.IE
                                                    INNER JOIN @IEIds IEIds ON PV.IE.Id = IEIds.Id
                                                    WHERE PV.IE.DomainId IN (@DomainId, @LanlavikDomainId);

                                                    DELETE PV.TaskPVBusinessLog FROM PV.TaskPVBusinessLog
                                                    INNER JOIN PV.TaskPVLog ON PV.TaskPVLog.Id = PV.TaskPVBusinessLog.TaskPVLogId
                                                        AND PV.TaskPVLog.DomainId = PV.TaskPVBusinessLog.DomainId
                                                    INNER JOIN PV.TaskPVInstance ON PV.TaskPVInstance.Id = PV.TaskPVLog.TaskPVInstanceId
                                                        AND PV.TaskPVInstance.DomainId = PV.TaskPVLog.DomainId
                                                    INNER JOIN @IEIds IEIds ON IEIds.Id = PV.TaskPVInstance.TaskPVId;

                                                    DELETE PV.TaskPVBusinessSyntheticLog FROM PV.TaskPVBusinessSyntheticLog
                                                    INNER JOIN PV.TaskPVLog ON PV.TaskPVLog.Id = PV.TaskPVBusinessSyntheticLog.TaskPVLogId
                                                        AND PV.TaskPVLog.DomainId = PV.TaskPVBusinessSyntheticLog.DomainId
                                                    INNER JOIN PV.TaskPVInstance ON PV.TaskPVInstance.Id = PV.TaskPVLog.TaskPVInstanceId
                                                        AND PV.TaskPVInstance.DomainId = PV.TaskPVLog.DomainId
                                                    INNER JOIN @IEIds IEIds ON IEIds.Id = PV.TaskPVInstance.TaskPVId;

                                                    DELETE PV.TaskPVTechnicalLog FROM PV.TaskPVTechnicalLog
                                                    INNER JOIN PV.TaskPVLog ON PV.TaskPVLog.Id = PV.TaskPVTechnicalLog.TaskPVLogId
                                                        AND PV.TaskPVLog.DomainId = PV.TaskPVTechnicalLog.DomainId
                                                    INNER JOIN PV.TaskPVInstance ON PV.TaskPVInstance.Id = PV.TaskPVLog.TaskPVInstanceId
                                                        AND PV.TaskPVInstance.DomainId = PV.TaskPVLog.DomainId
                                                    INNER JOIN @IEIds IEIds ON IEIds.Id = PV.TaskPVInstance.TaskPVId;

                                                    DELETE PV.TaskPVLog FROM PV.TaskPVLog
                                                    INNER JOIN PV.TaskPVInstance ON PV.TaskPVInstance.Id = PV.TaskPVLog.TaskPVInstanceId
                                                        AND PV.TaskPVInstance.DomainId = PV.TaskPVLog.DomainId
                                                    INNER JOIN @IEIds IEIds ON IEIds.Id = PV.TaskPVInstance.TaskPVId;

                                                    DELETE PV.TaskPVInstance FROM PV.TaskPVInstance
                                                    INNER JOIN @IEIds IEIds ON IEIds.Id = PV.TaskPVInstance.TaskPVId;

                                                    DELETE IP.TaskQueue
                                                    FROM IP.TaskQueue
                                                        INNER JOIN @IEIds IEIds ON IEIds.Id = IP.TaskQueue.TaskId;

                                                    DELETE  PV.TaskPVSetting 
                                                    WHERE   PV.TaskPVSetting.TaskPVId IN (SELECT Id FROM @IEIds);

                                                    DELETE IP.TaskDomain FROM IP.TaskDomain
                                                    INNER JOIN @IEIds IEIds ON IEIds.Id = IP.TaskDomain.TaskId;

                                                    DELETE IP.Task 
                                                    FROM IP.Task
                                                        INNER JOIN @IEIds IEIds ON IEIds.Id = IP.Task.Id
                                                        LEFT JOIN PV.IE ie ON ie.Id = IEIds.Id
                                                    WHERE ie.Id IS NULL OR ie.DomainId IN (@DomainId, @LanlavikDomainId);

                                                    DELETE PV.TaskPV OUTPUT deleted.InstanceRightId
                                                    FROM PV.TaskPV 
                                                    INNER JOIN @IEIds IEIds ON IEIds.Id = PV.TaskPV.Id
                                                    WHERE PV.TaskPV.DomainId IN (@DomainId, @LanlavikDomainId);";

                    using (DataAccessCommand dataAccessCommand = session.CreateSqlCommand(sqlQuery))
                    {
                        dataAccessCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        dataAccessCommand.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                        // The ids go in as a Guid table parameter named @IEIds, which every
                        // statement in the batch joins or selects from.
                        dataAccessCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@IEIds", ieIds));

                        // ExecuteReader is used instead of a non-query so that the OUTPUT rows of
                        // the last statement can be read. The column is read by the name
                        // InstanceRightId through nameof.
                        using (DataAccessReaderResult queryDataResult = dataAccessCommand.ExecuteReader())
                        {
                            while (queryDataResult.Read())
                            {
                                instanceRightId.Add(queryDataResult.GetGuidValue(nameof(TaskPV.InstanceRightId)));
                            }
                        }
                    }

                    // The set is returned and the session completed only when reading produced no
                    // violation. Otherwise Value stays unset and Complete is skipped.
                    if (!result.HasViolations())
                    {
                        result.Value = instanceRightId;
                        session.Complete();
                    }
                }
            }

            return result;
        }
    }
}
