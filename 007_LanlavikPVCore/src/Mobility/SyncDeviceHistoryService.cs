/*
 * Stores and maintains the PV.SyncDeviceHistory rows for device synchronisations, limited to the
 * current domain. It inserts them, links them to task instances, updates their identity, progress
 * label, percent and status, reads them back, clears their stored files and deletes them with
 * their dependent rows. Each method builds a BusinessResult and runs its SQL either in a
 * TransactionScope over a Connect or through a DataAccessSession. SqlException is turned into
 * violations by SqlDataExceptionHandler instead of being rethrown. Deletion runs DeleteHistory,
 * which builds a filter, collects ids with two selects and deletes everything in one scope, then
 * marks the collected queue tasks failed after that scope. CleanHistory chooses at most six stale
 * histories, deletes them two at a time, and reports the result through TraceHistory.
 */
using Lanlavik.Data;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Task;
using Microsoft.Data.SqlClient;
using Lanlavik.IC.Common.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.Data.SqlClient;
using Lanlavik.Progiciel.Task;

namespace Lanlavik.PV.Core.Mobility
{
    /// <summary>
    /// Service over PV.SyncDeviceHistory. Nearly every statement filters on the current DomainId,
    /// bound either with CreateDomainIdParameter or with SqlQueryService.GetCurrentDomainId.
    /// Callers learn about failures from the returned or out BusinessResult, not from exceptions.
    /// </summary>
    public class SyncDeviceHistoryService : ServiceBase, ISyncDeviceHistoryService
    {
        /// <summary>
        /// Loads the histories that match either the task instance id or the history id, so a
        /// caller can pass one real id and one that matches nothing. The LEFT JOIN to PV.TaskPVLog
        /// yields one row per matching log. A history with two logs for its task instance therefore
        /// appears twice, and a history with no log appears once with a null TaskPVLogId.
        /// </summary>
        public BusinessResult<SyncDeviceHistoryCollection> LoadSyncParameters(Guid taskPVInstanceId, Guid syncDeviceHistoryId)
        {
            SyncDeviceHistoryCollection collection = null;
            BusinessResult<SyncDeviceHistoryCollection> businessResult = new BusinessResult<SyncDeviceHistoryCollection>();
            using (DataAccessSession<SqlDataExceptionHandler<SyncDeviceHistoryCollection>> dal = new DataAccessSession<SqlDataExceptionHandler<SyncDeviceHistoryCollection>>(businessResult))
            {
                // The file flags are computed in SQL, so the large file columns are never read.
                // ISNULL(DATALENGTH(col), -1) gives -1 only for a NULL column, so a NULL file
                // gives 0 and any stored value, even an empty one, gives 1. HasXMLFileOut is 1
                // when some PCFormatConcept row of the same history and domain has PCFormatXML,
                // and -1 otherwise. The mapping below tests for == 1, so -1 becomes false.
                string queryCommandSelect = @"SELECT  PV.SyncDeviceHistory.Id, 
                                                PV.SyncDeviceHistory.ThirdId, 
                                                FarmGroupId, 
                                                PV.TaskPVLog.Id AS TaskPVLogId,
                                                PV.SyncDeviceHistory.TaskPVInstanceId, 
                                                ContextId,
                                                OriginId,
                                                SyncDate, 
                                                DeviceName,
                                                SyncDeviceKindId,
                                                CASE ISNULL(DATALENGTH(JsonFileIn), -1) WHEN -1 THEN 0 ELSE 1 END AS HasJSONFileIn,
                                                CASE ISNULL(DATALENGTH(XmlFileIn), -1) WHEN -1 THEN 0 ELSE 1 END AS HasXMLFileIn,
                                                CASE WHEN EXISTS (SELECT 1 
                                                                    FROM PV.SyncDeviceHistoryPCFormatConcept
                                                                    WHERE (PCFormatXML IS NOT NULL)
                                                                    AND SyncDeviceHistoryId = PV.SyncDeviceHistory.Id
                                                                    AND DomainId = @DomainId) 
                                                THEN 1 
                                                ELSE -1
                                                END as HasXMLFileOut
                                            FROM PV.SyncDeviceHistory
                                            LEFT JOIN PV.TaskPVLog ON PV.TaskPVLog.TaskPVInstanceId = PV.SyncDeviceHistory.TaskPVInstanceId
                                                AND PV.TaskPVLog.DomainId = PV.SyncDeviceHistory.DomainId
                                            WHERE PV.SyncDeviceHistory.DomainId = @DomainId
                                                AND (PV.SyncDeviceHistory.TaskPVInstanceId = @TaskPVInstanceId
                                                OR PV.SyncDeviceHistory.Id = @SyncDeviceHistoryId)";

                using (var cmd = dal.CreateSqlCommand(queryCommandSelect))
                {
                    // The single @DomainId value serves the EXISTS subquery and the outer WHERE,
                    // so the out-file flag only looks at concept rows in the caller's domain.
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.SetParam("@TaskPVInstanceId", taskPVInstanceId);
                    cmd.SetParam("@SyncDeviceHistoryId", syncDeviceHistoryId);

                    using (var result = cmd.ExecuteReader())
                    {
                        // The collection is created only once the reader is open. If the command
                        // fails earlier, it stays null, but it is only published below when the
                        // result is a success.
                        collection = new SyncDeviceHistoryCollection();
                        while (result.Read())
                        {
                            // SyncDeviceKindId is turned into its invariant text form and handed
                            // to EnumHelper.GetValueOfEnum, so the enum is matched on the digits
                            // of the stored id. FarmGroupId is mapped to FolderId. ContextId,
                            // OriginId and TaskPVLogId are read as nullable, while ThirdId and
                            // TaskPVInstanceId are read as plain Guids.
                            var history = new SyncDeviceHistory
                            {
                                Id = result.GetGuidValue("Id"),
                                ThirdId = result.GetGuidValue("ThirdId"),
                                FolderId = result.GetGuidValue("FarmGroupId"),
                                ContextId = result.GetNullableValue<Guid>("ContextId"),
                                OriginId = result.GetNullableValue<Guid>("OriginId"),
                                TaskPVLogId = result.GetNullableValue<Guid>("TaskPVLogId"),
                                TaskPVInstanceId = result.GetGuidValue("TaskPVInstanceId"),
                                SyncDate = result.GetValue<DateTime>("SyncDate"),
                                DeviceName = result.GetStringValue("DeviceName"),
                                HasJSONFileIn = result.GetValue<int>("HasJSONFileIn") == 1,
                                HasXMLFileIn = result.GetValue<int>("HasXMLFileIn") == 1,
                                HasXMLFileOut = result.GetValue<int>("HasXMLFileOut") == 1,
                                DeviceSyncKind = EnumHelper.GetValueOfEnum<DeviceSyncKind>(result.GetValue<int>("SyncDeviceKindId").ToString(CultureInfo.InvariantCulture))
                            };

                            collection.Add(history);
                        }
                    }
                }

                // Value is assigned and the session completed only on success. On failure the
                // caller gets a result whose Value is still the type's default.
                if (businessResult.IsSuccess)
                {
                    dal.Complete();
                    businessResult.Value = collection;
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Sets HasBeenDisplay on one history. The EXISTS subquery looks at the same row (same Id
        /// and DomainId), so the flag becomes 1 exactly when that row's SyncDeviceKindId is 1, and
        /// 0 for any other kind. If no row matches, nothing is updated and the result is still a
        /// success. The outcome is returned through the out parameter.
        /// </summary>
        public void UpdateHasBeenDisplay(Guid syncId, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            // The scope asks for RequiresNew, so this update commits or rolls back apart from any
            // ambient transaction of the caller.
            using (TransactionScope tx = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            using (Connect connect = new Connect())
            {
                connect.Open();

                string query = @"UPDATE PV.SyncDeviceHistory
                                            SET 
                                                HasBeenDisplay = CASE WHEN EXISTS (SELECT PV.SyncDeviceHistory.SyncDeviceKindId 
                                                                                    FROM PV.SyncDeviceHistory
                                                                                    WHERE Id = @SyncId
                                                                                            AND DomainId = @DomainId
                                                                                            AND SyncDeviceKindId = 1) 
                                                                    THEN 1 
                                                                    ELSE 0
                                                                 END
                                                WHERE 
                                                        DomainId = @DomainId
                                                        AND Id = @SyncId;";

                try
                {
                    using (SqlCommand command = connect.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SyncId", syncId));

                        command.ExecuteNonQuery();
                    }
                    // Complete is reached only when ExecuteNonQuery did not throw. After a caught
                    // SqlException the scope is disposed uncompleted and the update is rolled
                    // back.
                    tx.Complete();
                }
                catch (SqlException sqlEx)
                {
                    var sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                    sqlDataExceptionHandler.Analyze(sqlEx, businessResult);
                }
            }
        }

        /// <summary>
        /// Hands both id lists to SyncDeviceDAL.LoadHistories, which works on the session's
        /// connection and writes its errors into the same businessResult. The session is completed
        /// only when that result stayed successful.
        /// </summary>
        public BusinessResult<List<SyncDeviceHistory>> LoadHistories(List<Guid> sdhIds, List<Guid> thirdIds)
        {
            BusinessResult<List<SyncDeviceHistory>> businessResult = new BusinessResult<List<SyncDeviceHistory>>();

            using (DataAccessSession<DataAccessExceptionHandler> dal = new DataAccessSession<DataAccessExceptionHandler>(businessResult))
            {
                SyncDeviceDAL syncDeviceDAL = new SyncDeviceDAL(dal.Connection, businessResult);
                businessResult.Value = syncDeviceDAL.LoadHistories(sdhIds, thirdIds);
                if (businessResult.IsSuccess)
                {
                    dal.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Passes an empty history-id list, so only the third ids are given to the DAL as a filter.
        /// </summary>
        public BusinessResult<List<SyncDeviceHistory>> LoadHistoriesFromThirdIds(List<Guid> thirdIds)
        {
            return LoadHistories(new List<Guid>(), thirdIds);
        }

        /// <summary>
        /// Inserts a bare history row with HasBeenDisplay 0 and CurrentStatusId set from
        /// TaskPVTechnicalLogState.Undetermined. It writes no task instance and no file columns;
        /// UpdateHistory and the static AddHistory cover those. Unlike most methods here, it opens
        /// a plain TransactionScope instead of going through TransactionScopeHelper.
        /// </summary>
        public BusinessResult<SyncDeviceHistory> AddHistory(SyncDeviceHistory deviceHistory)
        {
            ParameterHelper.CheckNullParameter(deviceHistory, nameof(deviceHistory));
            BusinessResult<SyncDeviceHistory> businessResult = new BusinessResult<SyncDeviceHistory>();
            using (TransactionScope tx = new TransactionScope(TransactionScopeOption.RequiresNew))
            using (Connect connect = new Connect())
            {
                connect.Open();

                try
                {
                    string commandText = @"INSERT INTO PV.SyncDeviceHistory (Id, FarmGroupId, ThirdId, SyncDeviceKindId, DomainId , SyncDate ,DeviceName ,HasBeenDisplay, CurrentStatusId, ContextId, OriginId)
                                VALUES (@Id, @FarmGroupId, @ThirdId, @SyncDeviceKindId, @DomainId, @SyncDate, @DeviceName, 0, @CurrentStatusId, @ContextId, @OriginId);";

                    using (SqlCommand command = connect.CreateSqlCommand(commandText))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", deviceHistory.Id));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", deviceHistory.FolderId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", deviceHistory.ThirdId));
                        // The kind id is taken from the enum's string value
                        // (EnumHelperPV.StringValueOf) and parsed as an invariant int, so each
                        // DeviceSyncKind member must carry a numeric string value. Otherwise
                        // Convert.ToInt32 throws a FormatException, which the SqlException catch
                        // does not handle.
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@SyncDeviceKindId", Convert.ToInt32(EnumHelperPV.StringValueOf(deviceHistory.DeviceSyncKind), CultureInfo.InvariantCulture)));
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateDateParameter("@SyncDate", deviceHistory.SyncDate));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@DeviceName", deviceHistory.DeviceName));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@CurrentStatusId", EnumHelper.GetNumericValue(TaskPVTechnicalLogState.Undetermined)));
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ContextId", deviceHistory.ContextId));
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@OriginId", deviceHistory.OriginId));

                        command.ExecuteNonQuery();

                        // Complete sits right after the insert inside the try, so a SqlException
                        // skips it and the insert is rolled back when the scope is disposed.
                        tx.Complete();
                    }
                }
                catch (SqlException sqlException)
                {
                    var sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                    sqlDataExceptionHandler.Analyze(sqlException, businessResult);
                }
            }

            // Value is the object passed in, whether or not the insert succeeded, so callers must
            // check IsSuccess before trusting that the row exists.
            businessResult.Value = deviceHistory;

            return businessResult;
        }

        /// <summary>
        /// Inserts a file-based history linked to a task instance, storing the JSON payload and,
        /// when given, the origin payload as gzip-compressed bytes. The kind is always
        /// DeviceSyncKind.File, whatever deviceHistory.DeviceSyncKind holds. OriginId and
        /// CurrentStatusId are not written. jSONData and deviceHistory are checked for null before
        /// any connection is opened.
        /// </summary>
        public static void AddHistory(SyncDeviceHistory deviceHistory, Guid taskPVInstanceId, string jSONData, string originInData, out BusinessResult businessResult)
        {
            string eventName,CommaMore,atOrigin;
            byte[] streamIn, OriginIn;
            // The three SQL fragments start as null. string.Format renders a null argument as
            // empty text, so without origin data the optional column and value simply vanish from
            // the statement.
            atOrigin = null;
            CommaMore = null;
            eventName = null;
            businessResult = new BusinessResult();
            ParameterHelper.CheckNullParameter(jSONData, "JSONData");
            ParameterHelper.CheckNullParameter(deviceHistory, nameof(deviceHistory));

            using (TransactionScope tx = new TransactionScope(TransactionScopeOption.RequiresNew))
            using (Connect connect = new Connect())
            {
                connect.Open();
                // The origin column is added only for non-empty originInData, and the same test
                // guards the parameter below. The two checks must stay in step, or the statement
                // would name @OriginFileIn without a value, or carry a parameter it never uses.
                if (!string.IsNullOrEmpty(originInData))
                {
                    atOrigin = "OriginFileIn";
                    CommaMore = ",";
                    eventName = "@";
                }

                // Worked trace with origin data: {0} is ",", {1} is "@" and {2} is "OriginFileIn".
                // The columns end "JsonFileIn, OriginFileIn, TaskPVInstanceId" and the values
                // "@streamIn , @OriginFileIn ,@TaskPVInstanceId". Without origin data all three
                // are empty and the lists become "JsonFileIn , TaskPVInstanceId" and "@streamIn
                // ,@TaskPVInstanceId".
                string commandText = string.Format(CultureInfo.InvariantCulture, @"INSERT INTO PV.SyncDeviceHistory (Id ,ThirdId, SyncDeviceKindId, FarmGroupId, ContextId, DomainId, SyncDate, DeviceName, HasBeenDisplay, JsonFileIn{0} {2}, TaskPVInstanceId)
                                VALUES (@Id, @ThirdId, @SyncDeviceKindId, @FarmGroupId, @ContextId, @DomainId, @SyncDate, @DeviceName, 0 , @streamIn {0} {1}{2} ,@TaskPVInstanceId);", CommaMore, eventName, atOrigin);

                streamIn = SerializerHelper.GetStreamInBytes(jSONData);
                // Both byte arrays are produced before the try, whether or not originInData was
                // supplied. OriginIn is only sent when the origin column is part of the statement.
                OriginIn = SerializerHelper.GetStreamInBytes(originInData);

                try
                {
                    using (SqlCommand command = connect.CreateSqlCommand(commandText))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", deviceHistory.Id));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", deviceHistory.ThirdId));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@SyncDeviceKindId", int.Parse(EnumHelper.GetDataValue(DeviceSyncKind.File), CultureInfo.InvariantCulture)));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", deviceHistory.FolderId));
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ContextId", deviceHistory.ContextId));
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateDateParameter("@SyncDate", deviceHistory.SyncDate));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@DeviceName", deviceHistory.DeviceName));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@TaskPVInstanceId", taskPVInstanceId));
                        // The JSON column receives the GZipHelper-compressed bytes, not the raw
                        // serialized text, so anything reading JsonFileIn gets compressed data.
                        command.Parameters.Add(new SqlParameter("@streamIn", GZipHelper.Compress(streamIn)));
                        if (!string.IsNullOrEmpty(originInData))
                        {
                            // The parameter name is built as "@" + atOrigin, which gives
                            // "@OriginFileIn". That matches the placeholder formed from {1}{2} in
                            // the VALUES list, so renaming the column fragment renames both at
                            // once.
                            command.Parameters.Add(new SqlParameter("@" + atOrigin, GZipHelper.Compress(OriginIn)));
                        }

                        command.ExecuteNonQuery();

                        tx.Complete();
                    }
                }
                catch (SqlException sqlException)
                {
                    var sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                    sqlDataExceptionHandler.Analyze(sqlException, businessResult);
                }
            }
        }

        /// <summary>
        /// Links a history to its task instance and overwrites ContextId and OriginId with the
        /// values passed, including null ones. The row is matched on Id and DomainId. If nothing
        /// matches, no error is recorded.
        /// </summary>
        public BusinessResult UpdateHistory(Guid syncDeviceHistoryId, Guid taskPVInstanceId, Guid? contextId, Guid? originId)
        {
            ParameterHelper.CheckNullParameter(syncDeviceHistoryId, "syncDeviceHistoryId");
            BusinessResult businessResult = new BusinessResult();
            using (TransactionScope tx = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            using (Connect connect = new Connect())
            {
                connect.Open();

                string commandText = @"UPDATE PV.SyncDeviceHistory
                                            SET TaskPVInstanceId = @taskPVInstanceId,
                                                ContextId = @ContextId,
                                                OriginId = @OriginId
                                            WHERE DomainId = @DomainId
                                                AND Id = @SyncDeviceHistoryId;";

                try
                {
                    using (SqlCommand command = connect.CreateSqlCommand(commandText))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SyncDeviceHistoryId", syncDeviceHistoryId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@taskPVInstanceId", taskPVInstanceId));
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ContextId", contextId));
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@OriginId", originId));

                        command.ExecuteNonQuery();

                        tx.Complete();
                    }
                }
                catch (SqlException sqlException)
                {
                    var sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                    sqlDataExceptionHandler.Analyze(sqlException, businessResult);
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Same update as UpdateHistory without touching TaskPVInstanceId: only the two identity
        /// columns are overwritten.
        /// </summary>
        public BusinessResult UpdateIdentityHistory(Guid syncDeviceHistoryId, Guid? contextId, Guid? originId)
        {
            ParameterHelper.CheckNullParameter(syncDeviceHistoryId, "syncDeviceHistoryId");
            BusinessResult businessResult = new BusinessResult();
            using (TransactionScope tx = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            using (Connect connect = new Connect())
            {
                connect.Open();

                string commandText = @"UPDATE PV.SyncDeviceHistory
                                            SET ContextId = @ContextId,
                                                OriginId = @OriginId
                                            WHERE DomainId = @DomainId
                                                AND Id = @SyncDeviceHistoryId;";

                try
                {
                    using (SqlCommand command = connect.CreateSqlCommand(commandText))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ContextId", contextId));
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@OriginId", originId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SyncDeviceHistoryId", syncDeviceHistoryId));

                        command.ExecuteNonQuery();

                        tx.Complete();
                    }
                }
                catch (SqlException sqlException)
                {
                    var sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                    sqlDataExceptionHandler.Analyze(sqlException, businessResult);
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Converts the SyncConcept to its resource string with EnumHelper.GetResourceString and
        /// delegates, so the stored label is that resource text, not the enum name.
        /// </summary>
        public BusinessResult UpdateSyncStateOnServer(Guid syncDeviceHistoryId, SyncConcept syncStateName, int syncStatePercent)
        {
            return UpdateSyncStateOnServer(syncDeviceHistoryId, EnumHelper.GetResourceString(syncStateName), syncStatePercent);
        }

        /// <summary>
        /// Met à jour l'étape en cours du traitement de synchronisation
        /// </summary>
        public static BusinessResult UpdateCurrentSyncLabel(Guid syncDeviceHistoryId, string currentSyncLabel)
        {
            ParameterHelper.CheckNullParameter(syncDeviceHistoryId, "syncDeviceHistoryId");

            BusinessResult businessResult = new BusinessResult();

            // Only the label changes here. CurrentSyncStatePercent keeps its last value, whereas
            // UpdateSyncStateOnServer writes both together.
            string commandText = @"   UPDATE PV.SyncDeviceHistory
                                SET CurrentSyncLabel = @CurrentSyncLabel
                                WHERE DomainId = @DomainId
                                AND Id = @SyncDeviceHistoryId;";

            // The session is created with a null first argument plus the result, and completed
            // only when businessResult is still a success after the update.
            using (DataAccessSession<SqlDataExceptionHandler<SyncDeviceHistory>> dal = new DataAccessSession<SqlDataExceptionHandler<SyncDeviceHistory>>(null, businessResult))
            {
                using (var cmd = dal.CreateSqlCommand(commandText))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SyncDeviceHistoryId", syncDeviceHistoryId));
                    cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@CurrentSyncLabel", currentSyncLabel));
                    cmd.ExecuteNonQuery();
                }

                if (businessResult.IsSuccess)
                {
                    dal.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Writes the label and the percent in one statement, so readers such as
        /// GetSyncStateOnServer never see one updated without the other. The percent is stored as
        /// given, with no range check here.
        /// </summary>
        public BusinessResult UpdateSyncStateOnServer(Guid syncDeviceHistoryId, string syncStateName, int syncStatePercent)
        {
            ParameterHelper.CheckNullParameter(syncDeviceHistoryId, "syncDeviceHistoryId");

            BusinessResult businessResult = new BusinessResult();

            using (TransactionScope tx = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            using (Connect connect = new Connect())
            {
                connect.Open();

                string commandText = @"UPDATE PV.SyncDeviceHistory
                                            SET CurrentSyncLabel = @CurrentSyncLabel,
                                                CurrentSyncStatePercent = @CurrentSyncStatePercent
                                            WHERE DomainId = @DomainId
                                                AND Id = @SyncDeviceHistoryId;";

                try
                {
                    using (SqlCommand command = connect.CreateSqlCommand(commandText))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SyncDeviceHistoryId", syncDeviceHistoryId));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@CurrentSyncLabel", syncStateName));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@CurrentSyncStatePercent", syncStatePercent));

                        command.ExecuteNonQuery();

                        tx.Complete();
                    }
                }
                catch (SqlException sqlException)
                {
                    var sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                    sqlDataExceptionHandler.Analyze(sqlException, businessResult);
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Reads the current label, percent and queue status of one history. Both joins are LEFT
        /// OUTER, so a history with no task instance or no queue row still returns its label and
        /// percent with a null StatusId. When no history matches, the outputs keep their preset
        /// values (empty strings and 0) and the result is still a success.
        /// </summary>
        public BusinessResult GetSyncStateOnServer(Guid syncDeviceHistoryId, out string syncStateName, out int syncStatePercent, out string statusId)
        {
            ParameterHelper.CheckNullParameter(syncDeviceHistoryId, "syncDeviceHistoryId");

            BusinessResult businessResult = new BusinessResult();

            // The outputs are assigned before any database work, so they are defined even when a
            // SqlException is caught.
            syncStateName = string.Empty;
            syncStatePercent = 0;
            statusId = string.Empty;
            using (TransactionScope tx = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            using (Connect connect = new Connect())
            {
                connect.Open();

                string commandText = @" SELECT PV.SyncDeviceHistory.CurrentSyncLabel AS CurrentSyncLabel
                                            , PV.SyncDeviceHistory.CurrentSyncStatePercent AS CurrentSyncStatePercent
                                            , IP.TaskQueue.StatusId AS StatusId
                                            FROM PV.SyncDeviceHistory
                                            LEFT OUTER JOIN PV.TaskPVInstance 
                                            ON ((PV.TaskPVInstance.Id = PV.SyncDeviceHistory.TaskPVInstanceId)
                                            AND (PV.TaskPVInstance.DomainId = PV.SyncDeviceHistory.DomainId))
                                            LEFT OUTER JOIN IP.TaskQueue
                                            ON ((PV.TaskPVInstance.TaskQueueId = IP.TaskQueue.Id) 
                                            AND (PV.SyncDeviceHistory.DomainId = IP.TaskQueue.DomainId))
                                            WHERE PV.SyncDeviceHistory.DomainId = @DomainId
                                            AND PV.SyncDeviceHistory.Id = @SyncDeviceHistoryId;";

                try
                {
                    using (SqlCommand command = connect.CreateSqlCommand(commandText))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SyncDeviceHistoryId", syncDeviceHistoryId));

                        using (var reader = command.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                syncStateName = SqlQueryService.GetStringFromDataReader(reader, "CurrentSyncLabel");
                                syncStatePercent = SqlQueryService.GetIntFromDataReader(reader, "CurrentSyncStatePercent");
                                statusId = SqlQueryService.GetStringFromDataReader(reader, "StatusId");
                            }
                        }

                        // The read-only scope is completed only when the read finished without a
                        // SqlException.
                        tx.Complete();
                    }
                }
                catch (SqlException sqlException)
                {
                    var sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                    sqlDataExceptionHandler.Analyze(sqlException, businessResult);
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Public entry that deletes the selected histories together with their task instances,
        /// then fails their queue tasks. It passes a null connection and writes into a fresh result
        /// returned through the out parameter.
        /// </summary>
        public void DeleteHistory(SyncDeleteMode syncDeleteMode, bool keepComplete, List<Guid> idsToDelete, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            DeleteHistory(syncDeleteMode, keepComplete, idsToDelete, null, businessResult);
        }

        /// <summary>
        /// Same selection as DeleteHistory, but with deleteSyncDeviceHistory false. The history
        /// rows and their dependent data are kept, while the linked task instances are still
        /// deleted and their queue tasks marked failed.
        /// </summary>
        public void DeleteSyncTask(SyncDeleteMode syncDeleteMode, bool keepComplete, List<Guid> idsToDelete, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            DeleteHistory(syncDeleteMode, keepComplete, idsToDelete, null, businessResult, false);
        }

        /// <summary>
        /// Internal entry for callers that already hold a Connect. DalHelper then derives the scope
        /// option and the local connection from it instead of opening a new one.
        /// </summary>
        internal static void DeleteHistory(SyncDeleteMode syncDeleteMode, bool keepComplete, List<Guid> idsToDelete, Connect connect, BusinessResult br)
        {
            DeleteHistory(syncDeleteMode, keepComplete, idsToDelete, connect, br, true);
        }

        /// <summary>
        /// Shared deletion path. It builds the WHERE fragment, collects queue task ids, history ids
        /// and task instance ids, deletes within one scope, and then fails the queue tasks. The id
        /// lists are filled by the helper methods through their list arguments.
        /// </summary>
        private static void DeleteHistory(SyncDeleteMode syncDeleteMode, bool keepComplete, List<Guid> idsToDelete, Connect connect, BusinessResult br, bool deleteSyncDeviceHistory)
        {
            ParameterHelper.CheckNullParameter(syncDeleteMode, nameof(syncDeleteMode));

            // Only SyncDeleteMode.All may come with a null idsToDelete, because only its filters
            // never reference @idsToDelete. The binders add the table parameter only when the list
            // is not null.
            if (syncDeleteMode != SyncDeleteMode.All)
            {
                ParameterHelper.CheckNullParameter(idsToDelete, nameof(idsToDelete));
            }

            // Declared outside the scope so that FailTasksOnDeleteHistory, which runs after the
            // scope is disposed, can still see the ids collected inside it.
            List<Guid> taskQueueIds = new List<Guid>();

            // DalHelper chooses the scope option from the caller's connection and supplies
            // connectLocal. The finally block gives both back to DisposeConnectLocal, whatever
            // happened in the try.
            using (TransactionScope tx = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                Connect connectLocal = DalHelper.GetConnectLocal(connect);
                try
                {
                    var syncDeviceHistoryIds = new List<Guid>();
                    var taskPVInstanceIds = new List<Guid>();
                    var testHistoryQuery = BuildHistoryFilterQuery(syncDeleteMode, keepComplete);

                    // Modes BySyncDeviceHistoryId, ByMobilityFolderId and ByThirdId always build a
                    // filter. All with keepComplete builds a status filter. All without
                    // keepComplete builds a filter that selects every history of the current
                    // domain. Any other mode selects nothing and deletes
                    // nothing.
                    if (testHistoryQuery.IsNotNullOrEmpty())
                    {
                        // Préparation de la liste des taches à failer
                        var query = @"SELECT PV.TaskPVInstance.TaskQueueId AS TaskQueueId FROM PV.SyncDeviceHistory
                                                    INNER JOIN PV.TaskPVInstance ON PV.TaskPVInstance.Id = PV.SyncDeviceHistory.TaskPVInstanceId" + testHistoryQuery;
                        // The INNER JOIN to PV.TaskPVInstance means histories without a task
                        // instance add no queue task id.
                        GetTaskQueueIdsToDelete(idsToDelete, taskQueueIds, connectLocal, query);

                        // Préparation des ids à supprimer
                        var testHistoryQueryBis = @" SELECT PV.SyncDeviceHistory.Id AS SyncDeviceHistoryId, PV.SyncDeviceHistory.TaskPVInstanceId AS TaskPVInstanceId
                                                   FROM PV.SyncDeviceHistory 
                                                   WHERE PV.SyncDeviceHistory.Id IN (SELECT PV.SyncDeviceHistory.Id FROM PV.SyncDeviceHistory " + testHistoryQuery + ");";
                        // The second select reuses the same filter through an IN subquery and
                        // returns each matching history id with its TaskPVInstanceId. That is why
                        // the two lists filled here line up row by row.
                        GetHistoryAndTaskInstanceIdsToDelete(idsToDelete, connectLocal, syncDeviceHistoryIds, taskPVInstanceIds, testHistoryQueryBis);
                    }

                    // When deleteSyncDeviceHistory is false a null history list is passed, so
                    // DeleteHistoryAndTaskInstance skips all history-side deletes and removes only
                    // the task instances. With an empty filter both lists are empty and nothing is
                    // deleted.
                    DeleteHistoryAndTaskInstance(br, connectLocal, deleteSyncDeviceHistory ? syncDeviceHistoryIds : null, taskPVInstanceIds);

                    // Any violation merged during the deletes leaves the scope uncompleted, so
                    // every delete made through this scope is rolled back together.
                    if (!br.HasViolations())
                    {
                        tx.Complete();
                    }
                }
                catch (SqlException sqlException)
                {
                    var sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                    sqlDataExceptionHandler.Analyze(sqlException, br);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
            // Runs after the scope is disposed, whether or not the scope completed or a
            // SqlException was caught. The queue tasks collected in the first select are therefore
            // marked failed even when the deletion was rolled back. It receives the caller's
            // connect, which may be null.
            FailTasksOnDeleteHistory(connect, br, taskQueueIds);
        }

        /// <summary>
        /// Returns the WHERE fragment shared by both selection queries. Each fragment starts with a
        /// space so it can be appended straight after a FROM or JOIN. keepComplete is only read for
        /// ByThirdId and All, and BySyncDeviceHistoryId and ByMobilityFolderId ignore it.
        /// </summary>
        private static string BuildHistoryFilterQuery(SyncDeleteMode syncDeleteMode, bool keepComplete)
        {
            string testHistoryQuery = string.Empty;
            switch (syncDeleteMode)
            {
                // Matches on the history Id against the @idsToDelete table parameter.
                case SyncDeleteMode.BySyncDeviceHistoryId:
                    testHistoryQuery = @" WHERE PV.SyncDeviceHistory.DomainId = @DomainId 
                                                         AND PV.SyncDeviceHistory.Id IN (select id FROM @idsToDelete) ";
                    break;
                // Matches FarmGroupId, the column mapped to FolderId, against @idsToDelete.
                case SyncDeleteMode.ByMobilityFolderId:
                    testHistoryQuery = @" WHERE PV.SyncDeviceHistory.DomainId = @DomainId 
                                                         AND FarmGroupId IN (select id FROM @idsToDelete) ";
                    break;
                case SyncDeleteMode.ByThirdId:
                    // With keepComplete, a third's history is chosen when its CurrentStatusId
                    // equals one of the five bound status values, or when the status, percent,
                    // EndingDate and label are all NULL. A row with any other status value, or
                    // with a NULL status but some progress column set, is kept.
                    if (keepComplete)
                    {
                        testHistoryQuery = @" WHERE (
                                                                    PV.SyncDeviceHistory.CurrentStatusId = @UndefinedStatusId
                                                                    OR PV.SyncDeviceHistory.CurrentStatusId = @ErrorStatusId
                                                                    OR PV.SyncDeviceHistory.CurrentStatusId = @WarningStatusId
                                                                    OR PV.SyncDeviceHistory.CurrentStatusId = @WaitingStatusId
                                                                    OR PV.SyncDeviceHistory.CurrentStatusId = @RunningStatusId
                                                                    OR (PV.SyncDeviceHistory.CurrentStatusId IS NULL
                                                                        AND PV.SyncDeviceHistory.CurrentSyncStatePercent IS NULL
                                                                        AND PV.SyncDeviceHistory.EndingDate IS NULL
                                                                        AND PV.SyncDeviceHistory.CurrentSyncLabel IS NULL)
                                                                  )                                                                
                                                                AND PV.SyncDeviceHistory.DomainId = @DomainId 
                                                                AND ThirdId IN (select id FROM @idsToDelete) ";
                    }
                    else
                    {
                        testHistoryQuery = @" WHERE PV.SyncDeviceHistory.DomainId = @DomainId 
                                                             AND ThirdId IN (select id FROM @idsToDelete) ";
                    }
                    break;
                case SyncDeleteMode.All:
                    if (keepComplete)
                    {
                        // Like the other filters this one is limited to the current domain.
                        testHistoryQuery = @" WHERE (
                                                                    PV.SyncDeviceHistory.CurrentStatusId = @UndefinedStatusId
                                                                    OR PV.SyncDeviceHistory.CurrentStatusId = @ErrorStatusId
                                                                    OR PV.SyncDeviceHistory.CurrentStatusId = @WarningStatusId
                                                                    OR PV.SyncDeviceHistory.CurrentStatusId = @WaitingStatusId
                                                                    OR PV.SyncDeviceHistory.CurrentStatusId = @RunningStatusId
                                                                    OR (PV.SyncDeviceHistory.CurrentStatusId IS NULL
                                                                        AND PV.SyncDeviceHistory.CurrentSyncStatePercent IS NULL
                                                                        AND PV.SyncDeviceHistory.EndingDate IS NULL
                                                                        AND PV.SyncDeviceHistory.CurrentSyncLabel IS NULL)
                                                            )
                                                                AND PV.SyncDeviceHistory.DomainId = @DomainId ";
                    }
                    else
                    {
                        testHistoryQuery = @" WHERE PV.SyncDeviceHistory.DomainId = @DomainId ";
                    }
                    break;
            }

            return testHistoryQuery;
        }

        /// <summary>
        /// Runs the queue-task select and appends each TaskQueueId to the caller's list. All five
        /// status parameters are bound with fixed integers in every mode, so one binder serves
        /// every filter fragment. Fragments that do not reference them simply leave them unused.
        /// </summary>
        private static void GetTaskQueueIdsToDelete(List<Guid> idsToDelete, List<Guid> taskQueueIds, Connect connect, string query)
        {
            using (SqlCommand command = connect.CreateSqlCommand(query))
            {
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                if (idsToDelete != null)
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@idsToDelete", idsToDelete));
                }
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@UndefinedStatusId", 0));
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@ErrorStatusId", 1));
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@WarningStatusId", 3));
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@WaitingStatusId", 4));
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@RunningStatusId", 5));

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Rows are appended as read, with no de-duplication. Histories sharing one
                        // task instance add the same queue id more than once.
                        taskQueueIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "TaskQueueId"));
                    }
                }
            }
        }

        /// <summary>
        /// Runs the id select and fills the two output lists in parallel, binding the same
        /// parameter set as GetTaskQueueIdsToDelete, because both queries embed the same filter
        /// fragment.
        /// </summary>
        private static void GetHistoryAndTaskInstanceIdsToDelete(List<Guid> idsToDelete, Connect connect, List<Guid> syncDeviceHistoryIds, List<Guid> taskPVInstanceIds, string query)
        {
            using (SqlCommand command = connect.CreateSqlCommand(query))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                if (idsToDelete != null)
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@idsToDelete", idsToDelete));
                }
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@UndefinedStatusId", 0));
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@ErrorStatusId", 1));
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@WarningStatusId", 3));
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@WaitingStatusId", 4));
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@RunningStatusId", 5));

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Both lists grow by one entry per row, so index i in each refers to the
                        // same history. taskPVInstanceIds can hold repeats when several histories
                        // share one instance.
                        syncDeviceHistoryIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "SyncDeviceHistoryId"));
                        taskPVInstanceIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "TaskPVInstanceId"));
                    }
                }
            }
        }

        /// <summary>
        /// Deletes a history's dependent data before the history rows themselves: conflicted entity
        /// ids, switched ids, PCFormat entities, PCFormat concepts and JsonOut, then the histories.
        /// Each step runs only while br is still a success, so the first failure stops the
        /// remaining history steps.
        /// </summary>
        private static void DeleteHistoryAndTaskInstance(BusinessResult br, Connect connectLocal, List<Guid> syncDeviceHistoryIds, List<Guid> taskPVInstanceIds)
        {
            if (syncDeviceHistoryIds.IsNotNullOrEmpty())
            {
                if (br.IsSuccess)
                {
                    br.Merge(SyncPCFormatService.DeleteSyncDeviceConflictedEntityIds(syncDeviceHistoryIds, connectLocal));
                }

                if (br.IsSuccess)
                {
                    br.Merge(DeleteSyncDeviceSwitchedIds(new HashSet<Guid>(syncDeviceHistoryIds), connectLocal));
                }

                if (br.IsSuccess)
                {
                    br.Merge(SyncPCFormatService.DeleteSyncDeviceHistoryPCFormatEntity(syncDeviceHistoryIds, connectLocal));
                }

                if (br.IsSuccess)
                {
                    br.Merge(SyncPCFormatService.DeleteSyncDeviceHistoryPCFormatConcept(syncDeviceHistoryIds, connectLocal));
                }

                if (br.IsSuccess)
                {
                    SyncDeviceDAL syncDeviceDAL = new SyncDeviceDAL(connectLocal, br);
                    // The DAL was built with br, so its errors land in br directly and no Merge is
                    // needed.
                    syncDeviceDAL.DeleteJsonOut(syncDeviceHistoryIds);
                }

                if (br.IsSuccess)
                {
                    br.Merge(SyncPCFormatService.DeleteSyncDeviceHistory(syncDeviceHistoryIds, connectLocal));
                }
            }

            // The task instance delete is not guarded by br.IsSuccess. It runs even after a
            // history step failed, in which case the uncompleted scope in DeleteHistory rolls it
            // back.
            if (taskPVInstanceIds.IsNotNullOrEmpty())
            {
                br.Merge(Lanlavik.PV.Common.Task.TaskPVInstanceDalService.DeleteTaskPVInstances(taskPVInstanceIds, connectLocal));
            }
        }

        /// <summary>
        /// Marks the collected queue tasks failed through
        /// TaskManagerService.UpdateQueueTasksStatus. Empty Guids are filtered out first, so a
        /// queue id read as empty is never sent. The outcome is merged into br, adding to whatever
        /// the deletion already recorded.
        /// </summary>
        private static void FailTasksOnDeleteHistory(Connect connect, BusinessResult br, List<Guid> taskQueueIds)
        {
            if (taskQueueIds.IsNullOrEmpty())
            {
                return;
            }

            BusinessResult tempBr = new BusinessResult();
            TaskManagerService tms = new TaskManagerService();
            tempBr.Merge(tms.UpdateQueueTasksStatus(taskQueueIds.Where(item => !item.IsNullOrEmpty()), Lanlavik.Data.Task.QueueTaskStatus.Failed, null, connect));
            br.Merge(tempBr);
        }

        /// <summary>
        /// Answers whether PV.TaskPVBusinessLog has no row for this log in the current domain. The
        /// SQL returns 1 when a row exists, which sets the stored answer to false. Trace: one
        /// business log row gives scalar 1 and Value false, while no rows gives 0 and Value stays
        /// true.
        /// </summary>
        public BusinessResult<bool> IsTaskPVBusinessLogEmpty(Guid taskPVLogId)
        {
            ParameterHelper.CheckNullParameter(taskPVLogId, "taskPVLogId");

            BusinessResult<bool> businessResult = new BusinessResult<bool>();

            // Starts as true, so a failed query still reports true. Callers must check IsSuccess
            // before relying on Value.
            bool hasBusinessEntity = true;

            using (TransactionScope tx = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            using (Connect connect = new Connect())
            {
                connect.Open();

                string commandText = @"IF EXISTS (SELECT
                                                        TaskPVLogId
                                                FROM
                                                        PV.TaskPVBusinessLog 
                                                WHERE
                                                        TaskPVLogId = @TaskPVLogId 
                                                        AND
                                                        DomainId = @DomainId)
                                            SELECT 1
                                            ELSE
                                            SELECT 0; ";

                try
                {
                    using (SqlCommand command = connect.CreateSqlCommand(commandText))
                    {
                        command.Parameters.Clear();

                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@TaskPVLogId", taskPVLogId));

                        // The IF/ELSE always selects exactly one int, so the cast of ExecuteScalar
                        // to int does not meet a null result.
                        if ((int)command.ExecuteScalar() == 1)
                        {
                            hasBusinessEntity = false;
                        }

                        tx.Complete();
                    }
                }
                catch (SqlException sqlException)
                {
                    var sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                    sqlDataExceptionHandler.Analyze(sqlException, businessResult);
                }
            }

            businessResult.Value = hasBusinessEntity;

            return businessResult;
        }

        /// <summary>
        /// Sets CurrentStatusId on one history chosen by id, or, when syncDeviceHistoryId is null
        /// or empty, on every history of the task instance. In that fallback,
        /// taskPVInstanceId.Value throws InvalidOperationException if it is null too.
        /// </summary>
        public BusinessResult UpdateCurrentStatusId(Guid? syncDeviceHistoryId, Guid? taskPVInstanceId, int currentStatusId)
        {
            ParameterHelper.CheckNullParameter(currentStatusId, nameof(currentStatusId));

            BusinessResult businessResult = new BusinessResult();

            using (TransactionScope tx = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            using (Connect connect = new Connect())
            {
                connect.Open();

                string commandText = @"UPDATE     PV.SyncDeviceHistory
                                     SET        CurrentStatusId = @CurrentStatusId ";
                // Only the BusinessError status also stamps EndingDate, with local DateTime.Now.
                // Trace for that status with a history id: "SET CurrentStatusId = @CurrentStatusId
                // ,EndingDate = @EndingDate WHERE Id = @SyncDeviceHistoryId AND DomainId =
                // @DomainId".
                if (currentStatusId == (int)TaskPVTechnicalLogState.BusinessError)
                {
                    commandText += " ,EndingDate = @EndingDate ";
                }
                if (!syncDeviceHistoryId.IsNullOrEmpty())
                {
                    commandText += " WHERE Id = @SyncDeviceHistoryId ";
                }
                else
                {
                    commandText += " WHERE TaskPVInstanceId = @TaskPVInstanceId ";
                }
                commandText += " AND DomainId = @DomainId ";

                try
                {
                    using (SqlCommand command = connect.CreateSqlCommand(commandText))
                    {
                        command.Parameters.Clear();

                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@CurrentStatusId", currentStatusId));
                        // The parameter branches repeat the tests used to build the SQL text, so
                        // each placeholder in the statement gets exactly one value.
                        if (currentStatusId == (int)TaskPVTechnicalLogState.BusinessError)
                        {
                            command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", DateTime.Now));
                        }
                        if (!syncDeviceHistoryId.IsNullOrEmpty())
                        {
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SyncDeviceHistoryId", syncDeviceHistoryId.Value));
                        }
                        else
                        {
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@TaskPVInstanceId", taskPVInstanceId.Value));
                        }

                        SqlQueryService.ExecuteUpdateQuery(command, businessResult);
                    }
                }
                catch (SqlException sqlException)
                {
                    var sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                    sqlDataExceptionHandler.Analyze(sqlException, businessResult);
                }

                // Completion sits outside the try and depends only on HasViolations. A caught
                // SqlException blocks the commit only through the violations that Analyze
                // recorded.
                if (!businessResult.HasViolations())
                {
                    tx.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Instance entry with no connection, so the static overload obtains its own through
        /// DalHelper.
        /// </summary>
        public BusinessResult DeleteFile(List<Guid> syncDeviceHistoryIds, SyncFileKind syncFileKind, SyncMobilityDirection syncMobilityDirection)
        {
            return DeleteFile(syncDeviceHistoryIds, syncFileKind, syncMobilityDirection, null);
        }

        /// <summary>
        /// Sets the file columns chosen by the kind and direction flags to NULL on the listed
        /// histories of the current domain. The flags are combined with HasFlag, so one call can
        /// clear several columns. The scope is completed only without violations.
        /// </summary>
        public static BusinessResult DeleteFile(List<Guid> syncDeviceHistoryIds, SyncFileKind syncFileKind, SyncMobilityDirection syncMobilityDirection, Connect connect)
        {
            ParameterHelper.CheckNullParameter(syncDeviceHistoryIds, "syncDeviceHistoryIds");
            ParameterHelper.CheckNullParameter(syncFileKind, "syncFileKind");
            ParameterHelper.CheckNullParameter(syncMobilityDirection, "syncMobilityDirection");

            BusinessResult businessResult = new BusinessResult();

            using (TransactionScope tx = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                Connect connectLocal = DalHelper.GetConnectLocal(connect);
                try
                {
                    var commandText = GetDeleteFileQuery(syncFileKind, syncMobilityDirection);

                    using (var command = connectLocal.CreateSqlCommand(commandText))
                    {
                        command.Parameters.AddRange(GetDeleteFileSqlParameters(syncDeviceHistoryIds));
                        SqlQueryService.ExecuteUpdateQuery(command, businessResult);
                    }
                    if (!businessResult.HasViolations())
                    {
                        tx.Complete();
                    }
                }
                catch (SqlException sqlException)
                {
                    var sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                    sqlDataExceptionHandler.Analyze(sqlException, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Builds the SET list from the flags. XML columns come first, and JSON columns follow with
        /// a leading comma. Traces: XML with DeviceToServer gives "XMLFileIn = NULL". XML|JSON with
        /// ServerToDevice gives "XMLFileOut = NULL , JsonFileOut = NULL". JSON with both directions
        /// gives "JsonFileIn = NULL , JsonFileOut = NULL".
        /// </summary>
        private static string GetDeleteFileQuery(SyncFileKind syncFileKind, SyncMobilityDirection syncMobilityDirection)
        {
            string query = @"UPDATE PV.SyncDeviceHistory 
                                SET ";

            if (syncFileKind.HasFlag(SyncFileKind.XML))
            {
                if (syncMobilityDirection.HasFlag(SyncMobilityDirection.DeviceToServer))
                {
                    query += "XMLFileIn = NULL ";

                    if (syncMobilityDirection.HasFlag(SyncMobilityDirection.ServerToDevice))
                    {
                        query += ", XMLFileOut = NULL ";
                    }
                }
                else if (syncMobilityDirection.HasFlag(SyncMobilityDirection.ServerToDevice))
                {
                    query += "XMLFileOut = NULL ";
                }

                if (syncFileKind.HasFlag(SyncFileKind.JSON))
                {
                    if (syncMobilityDirection.HasFlag(SyncMobilityDirection.DeviceToServer))
                    {
                        query += ", JsonFileIn = NULL ";
                    }
                    if (syncMobilityDirection.HasFlag(SyncMobilityDirection.ServerToDevice))
                    {
                        query += ", JsonFileOut = NULL";
                    }
                }
            }
            else if (syncFileKind.HasFlag(SyncFileKind.JSON))
            {
                if (syncMobilityDirection.HasFlag(SyncMobilityDirection.DeviceToServer))
                {
                    query += "JsonFileIn = NULL ";
                    if (syncMobilityDirection.HasFlag(SyncMobilityDirection.ServerToDevice))
                    {
                        query += ", JsonFileOut = NULL ";
                    }
                }
                else if (syncMobilityDirection.HasFlag(SyncMobilityDirection.ServerToDevice))
                {
                    query += "JsonFileOut = NULL ";
                }
            }

            query += @" WHERE PV.SyncDeviceHistory.Id IN (SELECT Id FROM @SyncDeviceHistoryIds)
                                                                AND PV.SyncDeviceHistory.DomainId = @DomainId;";

            return query;
        }

        private static SqlParameter[] GetDeleteFileSqlParameters(List<Guid> syncDeviceHistoryIds)
        {
            return new SqlParameter[] { SqlQueryService.CreateDomainIdParameter(), SqlQueryService.CreateGuidTableParameter("@SyncDeviceHistoryIds", syncDeviceHistoryIds) };
        }

        /// <summary>
        /// nettoie les historiques qui ne seront pas utiles : 
        ///     - les vieux
        /// </summary>
        public BusinessResult CleanHistory()
        {
            BusinessResult businessResult = new BusinessResult();

            List<Guid> sdhIds;
            using (DataAccessSession<SqlDataExceptionHandler<SyncDeviceHistory>> session 
                = new DataAccessSession<SqlDataExceptionHandler<SyncDeviceHistory>>(null, businessResult))
            {
                // The current third drives the deletion order below. If it cannot be read, or is
                // empty, the session is completed and the method returns with nothing deleted and
                // no trace.
                Guid currentThirdId 
                    = PVContextService.GetCurrentThird(session.Connection as Connect, businessResult);
                if (!businessResult.IsSuccess || currentThirdId.IsNullOrEmpty())
                {
                    session.Complete();
                    return businessResult;
                }

                // ROW_NUMBER ranks histories within each (ThirdId, ContextId, SyncDeviceKindId)
                // group, newest first. A row is a candidate when it is past the second newest in
                // its group or older than seven days. The ORDER BY scores 2 for the current third
                // plus 1 for a kind equal to @SyncDeviceKindId, highest score first and oldest
                // first within a score. Example: the current third's row of that kind scores 3 and
                // goes before another third's row of the same kind, which scores 1.
                string queryCommandSelect = @"
select top 6 SDH.Id as SyncDeviceHistoryId -- 6 à supprimer
from (
    select *, ROW_NUMBER() over (partition by ThirdId, ContextId, SyncDeviceKindId order by SyncDate desc) AS ThirdRank
    from PV.SyncDeviceHistory SDH
    where SDH.DomainId = @DomainId 
    ) SDH
where 
    ThirdRank > 2 -- on garde les 2 plus récentes
    or SyncDate < dateadd(day, -7, getdate())  -- mais pas trop vieilles
order by 
    (
        case when SDH.ThirdId = @ThirdId then 2 else 0 end
        + case when SDH.SyncDeviceKindId = @SyncDeviceKindId then 1 else 0 end 
    ) desc, 
    SyncDate asc
";

                // The TOP 6 ids are read into a list inside the session. The deletions below run
                // after the session is closed, each with its own DeleteHistory call.
                sdhIds = SqlQueryService.ExecuteReader<Guid>(
                    queryCommandSelect,
                    "SyncDeviceHistoryId",
                    session.Connection,
                    businessResult,
                    SqlQueryService.CreateDomainIdParameter(),
                    SqlQueryService.CreateGuidParameter("@ThirdId", currentThirdId),
                    SqlQueryService.CreateIntParameter("@SyncDeviceKindId", 2));
            }

            Stopwatch watch = Stopwatch.StartNew();
            // Six ids give three calls of two ids each. Every call gets its own result, merged
            // into businessResult, and the loop keeps going after a failed batch, so earlier and
            // later batches are not undone by it.
            foreach (var ids in sdhIds.Batch(2))
            {
                this.DeleteHistory(SyncDeleteMode.BySyncDeviceHistoryId, false, ids.ToList(), out var br);
                businessResult.Merge(br);
            }

            watch.Stop();
            // Tracing happens only when every batch succeeded.
            if (!businessResult.IsSuccess)
            {
                return businessResult;
            }

            TraceHistory(businessResult, watch.Elapsed, sdhIds.Count);
            return businessResult;
        }

        /// <summary>
        /// Must equal the TOP 6 in CleanHistory's select. TraceHistory counts what is left only
        /// when a full batch was deleted, because a shorter list means the select found fewer
        /// candidates than the limit.
        /// </summary>
        const int REMAINING_TO_CLEAN = 6;

        /// <summary>
        /// Records a trace event with the remaining candidate count, the deletion time in seconds
        /// and the number deleted. All values are formatted with the invariant culture.
        /// </summary>
        private static void TraceHistory(
            BusinessResult businessResult,
            TimeSpan deleteDuration,
            int deletedCount)
        {
            int remainingsToDelete = 0;
            // RemainingsToDelete is reported as 0 whenever fewer than six were deleted, without
            // querying.
            if (deletedCount == REMAINING_TO_CLEAN)
            {
                using (DataAccessSession<SqlDataExceptionHandler<object>> session
                    = new DataAccessSession<SqlDataExceptionHandler<object>>(null, businessResult))
                {
                    // Counts the same candidates as the CleanHistory select: same domain, rank
                    // above 2 or older than seven days. The partition lists its columns in a
                    // different order, which groups the same rows.
                    string sql = @"
SELECT COUNT(*)
FROM (
    SELECT *, ROW_NUMBER() OVER (PARTITION BY ThirdId, SyncDeviceKindId, ContextId ORDER BY SyncDate DESC) AS ThirdRank
    FROM PV.SyncDeviceHistory SDH
    WHERE SDH.DomainId = @DomainId ) SDH
WHERE ThirdRank > 2 OR SyncDate < dateadd(day, -7, getdate())
";
                    using (var cmd = session.CreateSqlCommand(sql))
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        remainingsToDelete = cmd.ExecuteScalar().CommandResultAsInt.Value;
                    }

                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            TraceEventParameters traceEventParameters = new TraceEventParameters();
            traceEventParameters.SetProperty(
                "RemainingsToDelete",
                remainingsToDelete.ToString(CultureInfo.InvariantCulture));
            traceEventParameters.SetProperty(
                "DeleteDuration",
                deleteDuration.TotalSeconds.ToString(CultureInfo.InvariantCulture));
            traceEventParameters.SetProperty(
                "DeletedCount",
                deletedCount.ToString(CultureInfo.InvariantCulture));

            // The event name is fixed, so every CleanHistory run reports under the same key.
            Lanlavik.Diagnostics.Trace.TrackEvent("Lanlavik.PV.Core.Mobility.SyncDeviceHistoryService.CleanHistory", traceEventParameters);
        }

        #region HttpPost

        /// <summary>
        /// Maps task instance ids to the ids of their histories. The ids go in as one table-valued
        /// parameter. The HashSet collapses duplicates, and Value is set as soon as the reader
        /// opens, so no match gives an empty set.
        /// </summary>
        public BusinessResult<HashSet<Guid>> LoadSyncDeviceHistoryIdsFromTaskPVInstanceIds(IEnumerable<Guid> taskPVInstanceIds)
        {
            BusinessResult<HashSet<Guid>> businessResult = new BusinessResult<HashSet<Guid>>();

            string commandText = @"  SELECT Id AS SyncDeviceHistoryId
                                                FROM PV.SyncDeviceHistory 
                                                WHERE TaskPVInstanceId IN (SELECT Id FROM @TaskPVInstanceIds);";

            using (DataAccessSession<SqlDataExceptionHandler<SyncDeviceHistory>> dal = new DataAccessSession<SqlDataExceptionHandler<SyncDeviceHistory>>(null, businessResult))
            {
                using (var cmd = dal.CreateSqlCommand(commandText))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@TaskPVInstanceIds", taskPVInstanceIds));

                    using (var result = cmd.ExecuteReader())
                    {
                        businessResult.Value = new HashSet<Guid>();
                        while (result.Read())
                        {
                            businessResult.Value.Add(result.GetGuidValue("SyncDeviceHistoryId"));
                        }
                    }
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Resolves the target histories from the filter, then clears each stored payload whose
        /// kind and direction pair appears in the filter, all in one session. The session is
        /// completed only when every step left businessResult successful.
        /// </summary>
        public BusinessResult DeleteData(SyncDeviceHistoryFilter syncDeviceHistoryFilter)
        {
            BusinessResult businessResult = new BusinessResult();

            IEnumerable<Guid> syncDeviceHistoryIds = GetSyncDeviceHistoryIds(syncDeviceHistoryFilter, businessResult);

            if (businessResult.IsSuccess)
            {
                using (DataAccessSession<DataAccessExceptionHandler> dal = new DataAccessSession<DataAccessExceptionHandler>(businessResult))
                {
                    SyncDeviceDAL syncDeviceDAL = new SyncDeviceDAL(dal.Connection, businessResult);

                    if (syncDeviceHistoryFilter.SyncFileKinds.Contains(SyncFileKind.XML)
                        && syncDeviceHistoryFilter.SyncMobilityDirections.Contains(SyncMobilityDirection.DeviceToServer))
                    {
                        syncDeviceDAL.DeleteXMLIn(syncDeviceHistoryIds);
                    }

                    if (syncDeviceHistoryFilter.SyncFileKinds.Contains(SyncFileKind.XML)
                        && syncDeviceHistoryFilter.SyncMobilityDirections.Contains(SyncMobilityDirection.IdentityToServer))
                    {
                        // XML combined with IdentityToServer clears the origin payload
                        // (DeleteOriginFileIn), not the XML input column.
                        syncDeviceDAL.DeleteOriginFileIn(syncDeviceHistoryIds);
                    }

                    if (syncDeviceHistoryFilter.SyncFileKinds.Contains(SyncFileKind.XML)
                        && syncDeviceHistoryFilter.SyncMobilityDirections.Contains(SyncMobilityDirection.ServerToDevice))
                    {
                        // The XML sent to the device is removed as PCFormat rows (conflicted
                        // entities, entities and concepts) through DeleteXMLOut, not through a
                        // column of SyncDeviceDAL.
                        DeleteXMLOut(syncDeviceHistoryIds, dal.Connection, businessResult);
                    }

                    if (syncDeviceHistoryFilter.SyncFileKinds.Contains(SyncFileKind.JSON)
                        && syncDeviceHistoryFilter.SyncMobilityDirections.Contains(SyncMobilityDirection.DeviceToServer))
                    {
                        syncDeviceDAL.DeleteJsonIn(syncDeviceHistoryIds);
                    }

                    if (syncDeviceHistoryFilter.SyncFileKinds.Contains(SyncFileKind.JSON)
                        && syncDeviceHistoryFilter.SyncMobilityDirections.Contains(SyncMobilityDirection.ServerToDevice))
                    {
                        syncDeviceDAL.DeleteJsonOut(syncDeviceHistoryIds);
                    }

                    if (businessResult.IsSuccess)
                    {
                        dal.Complete();
                    }
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Runs the three PCFormat deletes on the session's connection cast to Connect, merging
        /// each result. The calls are not gated on success, so later deletes still run after an
        /// earlier one failed.
        /// </summary>
        private static void DeleteXMLOut(IEnumerable<Guid> syncDeviceHistoryIds, ConnectBase connection, BusinessResult br)
        {
            br.Merge(SyncPCFormatService.DeleteSyncDeviceConflictedEntityIds(syncDeviceHistoryIds.ToList(), (Connect)connection));
            br.Merge(SyncPCFormatService.DeleteSyncDeviceHistoryPCFormatEntity(syncDeviceHistoryIds.ToList(), (Connect)connection));
            br.Merge(SyncPCFormatService.DeleteSyncDeviceHistoryPCFormatConcept(syncDeviceHistoryIds.ToList(), (Connect)connection));
        }

        /// <summary>
        /// Explicit history ids take priority. Task instance ids are used only when no history id
        /// was given, and their lookup result is used only if br is still successful.
        /// </summary>
        private IEnumerable<Guid> GetSyncDeviceHistoryIds(SyncDeviceHistoryFilter syncDeviceHistoryFilter, BusinessResult br)
        {
            IEnumerable<Guid> syncDeviceHistoryIds = null;

            if (syncDeviceHistoryFilter.SyncDeviceHistoryIds.Count != 0)
            {
                syncDeviceHistoryIds = syncDeviceHistoryFilter.SyncDeviceHistoryIds;
            }
            else if (syncDeviceHistoryFilter.TaskPVInstanceIds.Count != 0)
            {
                BusinessResult<HashSet<Guid>> syncDeviceHistories = LoadSyncDeviceHistoryIdsFromTaskPVInstanceIds(syncDeviceHistoryFilter.TaskPVInstanceIds);
                br.Merge(syncDeviceHistories);

                if (br.IsSuccess)
                {
                    syncDeviceHistoryIds = syncDeviceHistories.Value;
                }
            }

            return syncDeviceHistoryIds;
        }
        #endregion

        /// <summary>
        /// Returns the latest SyncDate of a history with the given status, matched on ContextId
        /// when it is non-empty and on OriginId otherwise. Value stays null when no row matches.
        /// </summary>
        public BusinessResult<DateTime?> GetLastSyncDate(Guid? contextId, Guid? originId, TaskPVTechnicalLogState syncStatus)
        {
            ParameterHelper.CheckNullAllParameters(contextId, nameof(contextId), originId, nameof(originId));
            ParameterHelper.CheckNullParameter(syncStatus, nameof(syncStatus));

            BusinessResult<DateTime?> businessResult = new BusinessResult<DateTime?>();

            string query = @"   SELECT TOP 1 SyncDate
                                FROM PV.SyncDeviceHistory
                                WHERE DomainId = @DomainId
                                AND CurrentStatusId = @SyncStatusId
                                AND {0}
                                ORDER BY SyncDate DESC;";

            // {0} is replaced by the single identity condition, so the statement references only
            // the parameter bound below. The two branches must use the same test.
            if (!contextId.IsNullOrEmpty())
            {
                query = string.Format(CultureInfo.CurrentCulture, query, "ContextId = @ContextId");
            }
            else
            {
                query = string.Format(CultureInfo.CurrentCulture, query, "OriginId = @OriginId");
            }

            using (DataAccessSession<SqlDataExceptionHandlerSyncDeviceHistory> dal = new DataAccessSession<SqlDataExceptionHandlerSyncDeviceHistory>(businessResult))
            {
                using (var cmd = dal.CreateSqlCommand(query))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.SetParam("@SyncStatusId", EnumHelper.GetNumericValue(syncStatus));
                    if (!contextId.IsNullOrEmpty())
                    {
                        cmd.SetParam("@ContextId", contextId.Value);
                    }
                    else
                    {
                        cmd.SetParam("@OriginId", originId.Value);
                    }
                    using (var result = cmd.ExecuteReader())
                    {
                        if (result.Read())
                        {
                            businessResult.Value = result.GetNullableValue<DateTime>("SyncDate");
                        }
                    }
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Delegates to SyncDeviceDAL.IsFirstSmartSync on a new session and completes it only on
        /// success.
        /// </summary>
        public static BusinessResult<bool> IsFirstSmartSync(Guid taskPVInstanceId)
        {
            BusinessResult<bool> businessResult = new BusinessResult<bool>();

            using (DataAccessSession<DataAccessExceptionHandler> dal = new DataAccessSession<DataAccessExceptionHandler>(businessResult))
            {
                SyncDeviceDAL syncDeviceDAL = new SyncDeviceDAL(dal.Connection, businessResult);
                businessResult.Value = syncDeviceDAL.IsFirstSmartSync(taskPVInstanceId);

                if (businessResult.IsSuccess)
                {
                    dal.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Retourne si le contenu d'un XML en entrée contient <LastSyncServerVersions />
        /// </summary>
        /// <returns>Si XMLFileIn contient <LastSyncServerVersions /></returns>
        public BusinessResult<bool> HasLastSyncServerVersionsInXmlFileIn(Guid syncDeviceHistoryId)
        {
            ParameterHelper.CheckNullParameter(syncDeviceHistoryId, "syncDeviceHistoryId");

            BusinessResult<bool> businessResult = new BusinessResult<bool>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> dal = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                string query = @"SELECT XMLFileIn
                                     FROM PV.SyncDeviceHistory
                                     WHERE PV.SyncDeviceHistory.Id = @Id AND PV.SyncDeviceHistory.DomainId = @DomainId ; ";

                using (var cmd = dal.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", syncDeviceHistoryId));
                    using (var result = cmd.ExecuteReader())
                    {
                        if (result.Read())
                        {
                            string stringXML = result.GetStringValue("XMLFileIn");
                            // The test is a plain substring search for the exact text
                            // "<LastSyncServerVersions />". A NULL or empty column gives false,
                            // and so does any other spelling of the element. When no row is found,
                            // Value stays false.
                            businessResult.Value = !string.IsNullOrEmpty(stringXML) && stringXML.Contains("<LastSyncServerVersions />");
                        }
                    }
                }
                if (!businessResult.HasViolations())
                {
                    dal.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Retourne le partitionning des éléments du JsonOut pour une sdh ids
        /// </summary>
        /// <returns>Le partitionning</returns>
        public BusinessResult<Dictionary<string, List<int>>> GetJsonOutPartionning(Guid sdhId)
        {
            var businessResult = new BusinessResult<Dictionary<string, List<int>>>();

            using (DataAccessSession<DataAccessExceptionHandler> dal = new DataAccessSession<DataAccessExceptionHandler>(businessResult))
            {
                SyncDeviceDAL syncDeviceDAL = new SyncDeviceDAL(dal.Connection, businessResult);
                businessResult.Value = syncDeviceDAL.GetJsonOutPartionning(sdhId);
                if (businessResult.IsSuccess)
                {
                    dal.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// All the work is done by SmartSyncStreamDeleter for this task instance, and its BR is
        /// returned as the outcome.
        /// </summary>
        public BusinessResult DeleteSmartSyncStream(Guid taskPVInstanceId)
        {
            var ssd = new SmartSyncStreamDeleter(taskPVInstanceId);
            ssd.Delete();
            return ssd.BR;
        }

        public BusinessResult DeleteSyncDeviceSwitchedIds(HashSet<Guid> syncDeviceHistoryIds)
        {
            return DeleteSyncDeviceSwitchedIds(syncDeviceHistoryIds, null);
        }

        /// <summary>
        /// The session is built on the connection passed in, null from the public overload and the
        /// caller's connection from DeleteHistoryAndTaskInstance. It is completed only when the DAL
        /// recorded no failure.
        /// </summary>
        internal static BusinessResult DeleteSyncDeviceSwitchedIds(HashSet<Guid> syncDeviceHistoryIds, ConnectBase connect)
        {
            BusinessResult businessResult = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandler<object>> dal = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                SyncDeviceDAL syncDeviceDAL = new SyncDeviceDAL(dal.Connection, businessResult);
                syncDeviceDAL.DeleteSyncDeviceSwitchedIds(syncDeviceHistoryIds);

                if (businessResult.IsSuccess)
                {
                    dal.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Delegates to the DAL with the task instance id, on its own session, completed only on
        /// success.
        /// </summary>
        public static BusinessResult<string> GetSyncHistoryCurrentSyncLabel(Guid taskPVInstanceId)
        {
            BusinessResult<string> businessResult = new BusinessResult<string>();

            using (DataAccessSession<DataAccessExceptionHandler> dal = new DataAccessSession<DataAccessExceptionHandler>(businessResult))
            {
                SyncDeviceDAL syncDeviceDAL = new SyncDeviceDAL(dal.Connection, businessResult);
                businessResult.Value = syncDeviceDAL.GetSyncHistoryCurrentSyncLabel(taskPVInstanceId);

                if (businessResult.IsSuccess)
                {
                    dal.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Returns the DAL's label and nullable percent pair for the task instance's history, with
        /// the same session and completion handling as GetSyncHistoryCurrentSyncLabel.
        /// </summary>
        public static BusinessResult<Tuple<string, int?>> GetSyncHistoryState(Guid taskPVInstanceId)
        {
            BusinessResult<Tuple<string, int?>> businessResult = new BusinessResult<Tuple<string, int?>>();

            using (DataAccessSession<DataAccessExceptionHandler> dal = new DataAccessSession<DataAccessExceptionHandler>(businessResult))
            {
                SyncDeviceDAL syncDeviceDAL = new SyncDeviceDAL(dal.Connection, businessResult);
                businessResult.Value = syncDeviceDAL.GetSyncHistoryState(taskPVInstanceId);

                if (businessResult.IsSuccess)
                {
                    dal.Complete();
                }
            }

            return businessResult;
        }

    }
}
