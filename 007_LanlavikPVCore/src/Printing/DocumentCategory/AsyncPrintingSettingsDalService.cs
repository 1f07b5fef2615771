/*
 * Reads and writes the asynchronous printing settings rows of the current domain in
 * PV.AsyncPrintingSettings, along with their concept rows and the scheduled task that launches the
 * printing run. Add and Update change three stores in order: first the task through the task
 * manager, then the settings row inside a DataAccessSession, then the concepts through
 * AsyncPrintingSettingsConceptDalService. Delete removes the rows first and the task afterwards.
 * When Load finds a row with no scheduled task, it creates a task and saves the row back through
 * Update. UpdateLastSucceededExecution stamps a UTC time, and GetFarmIdsToReport uses such a stamp
 * to find farms with later successful syncs.
 */
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Data.Task;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Printing.Document;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Core.Printing.Document;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Progiciel.Task;
using Lanlavik.PV.Common;
using System;
using System.Collections.Generic;
using Lanlavik.Data.Internal;

namespace Lanlavik.PV.Core.Printing.DocumentCategory
{
    /// <summary>
    /// Holds no state except the priority constant. Each method opens its own DataAccessSession on
    /// the connect it receives.
    /// </summary>
    public static class AsyncPrintingSettingsDalService
    {
        /// <summary>
        /// Priority given to every task built by CreateScheduledTaskSetting and registered in
        /// GetScheduledTaskSettings, and used for irregularities in Update. Add passes
        /// TaskPriority.Lowest directly, which is the same value.
        /// </summary>
        private const TaskPriority _taskPriority = TaskPriority.Lowest;

        public static BusinessResult<AsyncPrintingSettings> Load(Guid? asyncPrintingSettingsId = null,
                                                                Guid? documentCategoryId = null,
                                                                Guid? scheduledTaskSettingId = null,
                                                                ConnectBase connect = null)
        {
            var businessResult = new BusinessResult<AsyncPrintingSettings>();

            Guid? scheduledTaskSettingsId = default;

            string selectQuery = @"   SELECT APS.Id,
                                    APS.DomainId,
                                    APS.DocumentCategoryId,
                                    APS.LastSucceededExecution,
                                    APS.ScheduledTaskSettingsId,
	                                STS.BeginDate
                                FROM PV.AsyncPrintingSettings APS
                                LEFT JOIN IP.ScheduledTaskSetting STS on STS.Id = APS.ScheduledTaskSettingsId AND STS.DomainId = APS.DomainId
                                WHERE APS.DomainId = @DomainId ";

            // Each optional condition is appended under the same GuidHelper test that sets its
            // parameter below, so the SQL text and the parameter list always match.
            if (!GuidHelper.IsNullOrEmpty(asyncPrintingSettingsId))
            {
                selectQuery += " AND APS.Id = @AsyncPrintingSettingsId ";
            }
            if (!GuidHelper.IsNullOrEmpty(documentCategoryId))
            {
                selectQuery += " AND DocumentCategoryId = @DocumentCategoryId ";
            }
            if (!GuidHelper.IsNullOrEmpty(scheduledTaskSettingId))
            {
                selectQuery += " AND APS.ScheduledTaskSettingsId = @ScheduledTaskSettingId ";
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandlerAsyncPrintingSettings>(connect, businessResult))
            {
                using (var command = session.CreateSqlCommand(selectQuery))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    if (!GuidHelper.IsNullOrEmpty(asyncPrintingSettingsId))
                    {
                        command.SetParam("@AsyncPrintingSettingsId", asyncPrintingSettingsId);
                    }
                    if (!GuidHelper.IsNullOrEmpty(documentCategoryId))
                    {
                        command.SetParam("@DocumentCategoryId", documentCategoryId);
                    }
                    if (!GuidHelper.IsNullOrEmpty(scheduledTaskSettingId))
                    {
                        command.SetParam("@ScheduledTaskSettingId", scheduledTaskSettingId);
                    }

                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            businessResult.Value = new AsyncPrintingSettings();
                            businessResult.Value.Id = reader.GetGuidValue("Id");
                            businessResult.Value.DocumentCategoryId = reader.GetGuidValue("DocumentCategoryId");
                            businessResult.Value.LastSucceededExecution = reader.GetValue<DateTime>("LastSucceededExecution");
                            // Kept outside the entity because, after the session, it decides
                            // whether a task must be created and saved back.
                            scheduledTaskSettingsId = reader.GetNullableValue<Guid>("ScheduledTaskSettingsId");
                            var scheduledTaskSettingsLaunhTime = reader.GetNullableValue<DateTime>("BeginDate");

                            // BeginDate comes through the LEFT JOIN and is null when no task row
                            // matches. LaunchTime then falls back to 01:00 on the current date,
                            // because a string holding only a time parses to today's date.
                            if (scheduledTaskSettingsLaunhTime != null)
                            {
                                businessResult.Value.LaunchTime = scheduledTaskSettingsLaunhTime.Value;
                            }
                            else
                            {
                                businessResult.Value.LaunchTime = Convert.ToDateTime("1:00", System.Globalization.CultureInfo.InvariantCulture);
                            }
                        }
                    }
                }

                // The session is completed only while the result it was given at creation is still
                // successful. Every method here follows this pattern.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            if (businessResult.IsSuccess && businessResult.Value is not null)
            {
                // A failed concept load is merged but does not stop the task step, and in that
                // case Concepts is left unset.
                var asyncPrintingSettingsConceptsLoadResult = AsyncPrintingSettingsConceptDalService.Load(businessResult.Value.Id, connect);
                businessResult.Merge(asyncPrintingSettingsConceptsLoadResult);

                if (asyncPrintingSettingsConceptsLoadResult.IsSuccess)
                {
                    businessResult.Value.Concepts = asyncPrintingSettingsConceptsLoadResult.Value;
                }

                // The task's value is assigned even when its result failed, because
                // GetScheduledTaskSettings fills Value whenever the lookup gives nothing.
                var scheduledTaskSettingsLoadResult = GetScheduledTaskSettings(scheduledTaskSettingsId, connect);
                businessResult.Merge(scheduledTaskSettingsLoadResult);

                businessResult.Value.ScheduledTaskSetting = scheduledTaskSettingsLoadResult.Value;

                // For a row with no linked task, Update writes the new task's id into
                // ScheduledTaskSettingsId and also rewrites the concept rows from Concepts.
                if (scheduledTaskSettingsId == null)
                {
                    businessResult.Merge(Update(businessResult.Value, connect));
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Returns the stored task for a known id. When the id is null, or the lookup yields no
        /// value, it builds a task with DateTime.MinValue as begin date and planning inactive, then
        /// registers it through TaskManagerHelper. A known but missing id is reused for the new
        /// task, while a null id gets a fresh Guid.
        /// </summary>
        private static BusinessResult<ScheduledTaskSetting> GetScheduledTaskSettings(Guid? scheduledTaskSettingsId, ConnectBase connect)
        {
            var businessResult = new BusinessResult<ScheduledTaskSetting>();

            if (scheduledTaskSettingsId != null)
            {
                businessResult = TaskPVDalService.LoadScheduledTaskSetting(scheduledTaskSettingsId.Value, connect);
            }

            if (businessResult.Value is null)
            {
                businessResult.Value = CreateScheduledTaskSetting(default, false, scheduledTaskSettingsId);
                businessResult.Merge(TaskManagerHelper.AddScheduledTaskSetting(businessResult.Value, _taskPriority, null));
            }

            return businessResult;
        }

        /// <summary>
        /// Builds an unsaved task that runs on all days of the week, launched by the application
        /// executable and disabled when isPlanificationActive is false. The token uses the id
        /// parameter as passed, so with a null id the task gets a new Guid while the token ends in
        /// "Id=" with nothing after it.
        /// </summary>
        public static ScheduledTaskSetting CreateScheduledTaskSetting(DateTime beginDate, bool isPlanificationActive, Guid? scheduledTaskSettingId = default)
        {
            var scheduledTaskSetting = new ScheduledTaskSetting
            {
                Id = scheduledTaskSettingId != null ? scheduledTaskSettingId.GetValueOrDefault() : Guid.NewGuid(),
                DomainId = ServiceContext.Current.DomainId,
                TaskId = new Guid("FCA0BEE3-28A0-4F55-BBBF-9D2DB79E7B14"),
                Token = $"{nameof(ServiceContext.Current.UserId)}={ServiceContext.Current.UserId};ClientId={ServiceContext.Current.InstalledLicence.ProviderClientId};Id={scheduledTaskSettingId}",
                LaunchingCommand = ".\\PV.Application.exe",
                BeginDate = beginDate,
                DaysOfWeek = DaysOfWeek.All,
                IsDisabled = !isPlanificationActive,
                Priority = _taskPriority
            };

            return scheduledTaskSetting;
        }

        /// <summary>
        /// The task is registered first, and any violation returns before the insert, so no row
        /// points at a refused task. The row stores the task's id, or null when
        /// ScheduledTaskSetting is null. Concepts are added only if everything before succeeded.
        /// </summary>
        public static BusinessResult Add(AsyncPrintingSettings asyncPrintingSettings, ConnectBase connect = null)
        {
            ParameterHelper.CheckNullParameter(asyncPrintingSettings, "Paramétrage des éditions asynchrones");

            var result = new TaskManagerService().AddScheduledTaskSetting(asyncPrintingSettings.ScheduledTaskSetting, irregularityToShowPriority: TaskPriority.Lowest);
            if (result.HasViolations())
            {
                return result;
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandlerAsyncPrintingSettings>(connect, result))
            {
                string insertQuery = $@"INSERT INTO PV.AsyncPrintingSettings
                                                (Id, DomainId, DocumentCategoryId, LastSucceededExecution, ScheduledTaskSettingsId)
                                            VALUES
                                                (@Id, @DomainId, @DocumentCategoryId, @LastSucceededExecution, @ScheduledTaskSettingsId);";

                using (var command = session.CreateSqlCommand(insertQuery))
                {
                    command.SetParam("@Id", asyncPrintingSettings.Id);
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@DocumentCategoryId", asyncPrintingSettings.DocumentCategoryId);
                    command.SetParam("@LastSucceededExecution", asyncPrintingSettings.LastSucceededExecution);
                    command.SetParam("@ScheduledTaskSettingsId", asyncPrintingSettings.ScheduledTaskSetting?.Id);

                    command.ExecuteNonQuery();
                }
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            if (result.IsSuccess)
            {
                foreach (var asyncPrintingSettingsConcept in asyncPrintingSettings.Concepts)
                {
                    // Results of concept inserts are merged, so their failures reach the caller.
                    result.Merge(AsyncPrintingSettingsConceptDalService.Add(asyncPrintingSettingsConcept, connect));
                }
            }

            return result;
        }

        /// <summary>
        /// Follows the same order as Add: violations from the task update stop the method before
        /// any SQL. ScheduledTaskSetting must be set because its Id is read directly. Concepts are
        /// replaced rather than merged: all concept rows of the settings id are deleted, then each
        /// entry is added, so an empty list leaves none.
        /// </summary>
        public static BusinessResult Update(AsyncPrintingSettings asyncPrintingSettings, ConnectBase connect = null)
        {
            ParameterHelper.CheckNullParameter(asyncPrintingSettings, "Paramétrage des éditions asynchrones");

            var result = new TaskManagerService().UpdateScheduledTaskSetting(asyncPrintingSettings.ScheduledTaskSetting, irregularityToShowPriority: _taskPriority);
            if (result.HasViolations())
            {
                return result;
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandlerAsyncPrintingSettings>(connect, result))
            {
                string updateQuery = $@"UPDATE PV.AsyncPrintingSettings
                                            SET DomainId = @DomainId
                                              ,DocumentCategoryId = @DocumentCategoryId
                                              ,LastSucceededExecution = @LastSucceededExecution
                                              ,ScheduledTaskSettingsId = @ScheduledTaskSettingsId
                                         WHERE Id=@Id;";

                using (var command = session.CreateSqlCommand(updateQuery))
                {
                    command.SetParam("@Id", asyncPrintingSettings.Id);
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@DocumentCategoryId", asyncPrintingSettings.DocumentCategoryId);
                    command.SetParam("@LastSucceededExecution", asyncPrintingSettings.LastSucceededExecution);
                    command.SetParam("@ScheduledTaskSettingsId", asyncPrintingSettings.ScheduledTaskSetting.Id);

                    command.ExecuteNonQuery();
                }
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            if (result.IsSuccess)
            {
                result.Merge(AsyncPrintingSettingsConceptDalService.Delete(asyncPrintingSettings.Id, connect));

                foreach (var asyncPrintingSettingsConcept in asyncPrintingSettings.Concepts)
                {
                    result.Merge(AsyncPrintingSettingsConceptDalService.Add(asyncPrintingSettingsConcept, connect));
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the same DateTime.UtcNow value it writes, so the caller holds exactly what was
        /// stored. GetFarmIdsToReport reads this value as UTC.
        /// </summary>
        public static BusinessResult<DateTime> UpdateLastSucceededExecution(Guid asyncPrintingSettingsId, ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(asyncPrintingSettingsId, "Id du Paramétrage des éditions asynchrones");

            var result = new BusinessResult<DateTime>();

            using (var session = new DataAccessSession<SqlDataExceptionHandlerAsyncPrintingSettings>(connect, result))
            {
                string updateQuery = $@"UPDATE PV.AsyncPrintingSettings
                                            SET LastSucceededExecution = @LastSucceededExecution
                                         WHERE Id=@Id;";

                using (var command = session.CreateSqlCommand(updateQuery))
                {
                    result.Value = DateTime.UtcNow;

                    command.SetParam("@Id", asyncPrintingSettingsId);
                    command.SetParam("@LastSucceededExecution", result.Value);

                    command.ExecuteNonQuery();
                }
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        public static BusinessResult Delete(AsyncPrintingSettings asyncPrintingSettings, ConnectBase connect = null)
        {
            ParameterHelper.CheckNullParameter(asyncPrintingSettings, "Paramétrage des éditions asynchrones");

            var result = new BusinessResult();

            using (var session = new DataAccessSession<SqlDataExceptionHandlerAsyncPrintingSettings>(connect, result))
            {
                string deleteQuery = $@"
                    DELETE PV.AsyncPrintingSettings_Concept WHERE AsyncPrintingSettingsId=@Id;
                    DELETE PV.AsyncPrintingSettings WHERE Id=@Id;
                ";

                using (var command = session.CreateSqlCommand(deleteQuery))
                {
                    command.SetParam("@Id", asyncPrintingSettings.Id);

                    command.ExecuteNonQuery();
                }
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            result.Merge(new TaskManagerService().DeleteScheduledTaskSetting(asyncPrintingSettings.ScheduledTaskSetting.Id));

            return result;
        }

        /// <summary>
        /// Returns the distinct farm ids of farm groups whose device syncs are linked to succeeded
        /// queue entries queued after lastSucceededExecution, limited to the two client kinds in
        /// the filter and to the current domain.
        /// </summary>
        public static BusinessResult<List<Guid>> GetFarmIdsToReport(DateTime lastSucceededExecution, ConnectBase connect)
        {
            var businessResult = new BusinessResult<List<Guid>>();

            string selectQuery = @"   SELECT DISTINCT F.FarmId
                                FROM PV.SyncDeviceHistory SDH 
                                INNER JOIN PV.FarmGroup FG ON FG.Id = SDH.FarmGroupId AND FG.DomainId = SDH.DomainId 
                                INNER JOIN PV.Farm F ON FG.Id = F.FarmGroupId AND FG.DomainId = F.DomainId 
                                LEFT JOIN PV.TaskPVInstance TPVI ON TPVI.Id = SDH.TaskPVInstanceId AND TPVI.DomainId = SDH.DomainId
                                LEFT JOIN IP.TaskQueue TQ ON TQ.Id = TPVI.TaskQueueId AND TPVI.DomainId = SDH.DomainId 
                                WHERE TQ.StatusId = 'Succeeded' 
                                AND (OrganismClientKindId = 3 -- MobileOnly et MobileOnlyOAD
                                OR OrganismClientKindId = 2)
                                AND QueueingTime > @LastSucceededExecution
                                AND F.DomainId = @DomainId";

            using (var session = new DataAccessSession<SqlDataExceptionHandlerAsyncPrintingSettings>(connect, businessResult))
            {
                using (var command = session.CreateSqlCommand(selectQuery))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    // The input is read as UTC, as UpdateLastSucceededExecution stores it, and is
                    // converted to local time before it is compared with QueueingTime. Example: on
                    // a server at UTC+1, 10:00 UTC is compared as 11:00.
                    command.SetParam("@LastSucceededExecution", TimeZoneInfo.ConvertTimeFromUtc(lastSucceededExecution, TimeZoneInfo.Local));

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The list is created on the first row, so Value stays null rather
                            // than empty when nothing matches.
                            if (businessResult.Value is null)
                            {
                                businessResult.Value = new List<Guid>();
                            }

                            businessResult.Value.Add(reader.GetGuidValue("FarmId"));
                        }
                    }
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }
    }
}
