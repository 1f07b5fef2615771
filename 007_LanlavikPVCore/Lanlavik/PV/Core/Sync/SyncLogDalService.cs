/*
 * Writes synchronisation logs to a tempdb table and reads them back, always filtered on the
 * current domain. Reads return a list of logs, a list of sync ids, one log as support text, or the
 * SQL ids of the session. Every public method opens its own DataAccessSession on a fresh
 * BusinessResult. After its commands run, each method calls Complete only when that result still
 * reports success. The guarded CREATE batch runs before every save and every read, so no set-up
 * call is needed and a missing table comes back empty on next use. ReadSyncLog maps a row for both
 * log loaders, and FormatSyncLog turns one log into text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Sync
{
    /// <summary>
    /// Accès aux données des logs de synchronisation.
    /// The logs are kept in tempdb (the sync managers give the database users their tempdb right before
    /// saving them), in one table shared by every domain of the instance, each row carrying its domain.
    /// Whether logs are saved at all is the debug parameter TRACE_SYNCLOG (read by the sync managers).
    /// </summary>
    public static class SyncLogDalService
    {
        /// <summary>The debug parameter that turns the saving of sync logs on ("1") or off.</summary>
        private const string SyncLogDebugParameterCode = "TRACE_SYNCLOG";

        /// <summary>
        /// OBJECT_ID guards the CREATE, so this batch can run before every save and read without
        /// failing when the table exists. Its nullability must match ReadSyncLog, which reads
        /// HostName, FinishingDate, Message and StackTrace as possibly null and the rest as
        /// required. tempdb is rebuilt when the SQL Server instance restarts, so the logs vanish
        /// then and this batch recreates the table empty.
        /// </summary>
        private const string CreateTableIfMissingQuery = @"
            IF OBJECT_ID('tempdb.dbo.PVSyncLog') IS NULL
            CREATE TABLE tempdb.dbo.PVSyncLog (
                DomainId INT NOT NULL,
                SyncId UNIQUEIDENTIFIER NOT NULL,
                ContextId UNIQUEIDENTIFIER NOT NULL,
                ThirdId UNIQUEIDENTIFIER NOT NULL,
                HostName NVARCHAR(256) NULL,
                SyncLogKindId INT NOT NULL,
                StartingDate DATETIME2 NOT NULL,
                FinishingDate DATETIME2 NULL,
                Message NVARCHAR(MAX) NULL,
                StackTrace NVARCHAR(MAX) NULL);";

        /// <summary>
        /// Supprime la table des logs de synchronisation (those of every domain).
        /// </summary>
        public static BusinessResult DeleteSyncLogTable()
        {
            // The session below is built on this result, and its IsSuccess after the drop decides
            // whether Complete is called.
            BusinessResult businessResult = new BusinessResult();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                // The existence test makes the drop a no-op when the table is already gone, so a
                // second call is not an error. The drop removes the logs of every domain, not only
                // the current one.
                using (DataAccessCommand command = session.CreateSqlCommand("IF OBJECT_ID('tempdb.dbo.PVSyncLog') IS NOT NULL DROP TABLE tempdb.dbo.PVSyncLog;"))
                {
                    command.ExecuteNonQuery();
                }

                // When the result holds a failure, Complete is skipped and the session is disposed
                // uncompleted.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Enregistre les logs de synchronisation du domaine courant, the table being created on the first save.
        /// </summary>
        public static BusinessResult SaveLogs(List<SyncLog> syncLogs)
        {
            // A null list is rejected before any session opens. An empty list still creates the
            // table and completes.
            ParameterHelper.CheckNullParameter(syncLogs, nameof(syncLogs));
            BusinessResult businessResult = new BusinessResult();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<SyncLog>>(businessResult))
            {
                // The table must exist before the first INSERT. Running the guarded create in the
                // same session means the first save on an instance needs no separate set-up step.
                using (DataAccessCommand command = session.CreateSqlCommand(CreateTableIfMissingQuery))
                {
                    command.ExecuteNonQuery();
                }

                // The same parameterised statement is used for every log. DomainId comes from the
                // domain parameter helper, not from the SyncLog, so every row is stamped with the
                // current domain whatever the log holds.
                const string insertQuery = @"
                    INSERT INTO tempdb.dbo.PVSyncLog (DomainId, SyncId, ContextId, ThirdId, HostName, SyncLogKindId, StartingDate, FinishingDate, Message, StackTrace)
                    VALUES (@DomainId, @SyncId, @ContextId, @ThirdId, @HostName, @SyncLogKindId, @StartingDate, @FinishingDate, @Message, @StackTrace);";

                foreach (SyncLog syncLog in syncLogs)
                {
                    // This is checked at the top of each pass, so no row is written after a failed
                    // insert. With three logs where the second insert fails, only the first is
                    // written and Complete is then skipped.
                    if (!businessResult.IsSuccess)
                    {
                        break;
                    }

                    // A fresh command per log keeps each log's parameter set separate. Every
                    // placeholder of insertQuery gets exactly one named parameter below.
                    using (DataAccessCommand command = session.CreateSqlCommand(insertQuery))
                    {
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SyncId", syncLog.SyncId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ContextId", syncLog.ContextId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", syncLog.ThirdId));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@HostName", syncLog.HostName, true));
                        // The enum is stored as its integer value and ReadSyncLog casts it back.
                        // Renumbering SyncLogKind would therefore misread logs already saved.
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@SyncLogKindId", (int)syncLog.SyncLogKind));
                        command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", syncLog.StartingDate));
                        command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@FinishingDate", syncLog.FinishingDate));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@Message", syncLog.Message, true));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@StackTrace", syncLog.StackTrace, true));
                        command.ExecuteNonQuery();
                    }
                }

                // Reached only when the table creation and every insert succeeded.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Charge les logs d'une synchronisation du domaine courant, in the order they started.
        /// </summary>
        public static BusinessResult<List<SyncLog>> LoadSyncLogs(Guid syncLogId)
        {
            // Value starts as an empty list, so a sync with no logs, or a table just created,
            // yields an empty list rather than null.
            BusinessResult<List<SyncLog>> businessResult = new BusinessResult<List<SyncLog>> { Value = new List<SyncLog>() };
            // The guarded create is prepended so the SELECT cannot fail on a missing table, for
            // instance after an instance restart. The DomainId filter keeps other domains' logs
            // out of the shared table, and ORDER BY StartingDate returns the sync's logs in the
            // order they began.
            string query = CreateTableIfMissingQuery + @"
                SELECT SyncId, ContextId, ThirdId, HostName, SyncLogKindId, StartingDate, FinishingDate, Message, StackTrace
                FROM tempdb.dbo.PVSyncLog
                WHERE DomainId = @DomainId AND SyncId = @SyncId
                ORDER BY StartingDate;";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<SyncLog>>(businessResult))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SyncId", syncLogId));
                    // Each row is mapped by ReadSyncLog, which reads columns by name, so the
                    // SELECT list must keep those column names.
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            businessResult.Value.Add(ReadSyncLog(reader));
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

        /// <summary>
        /// Charge les identifiants des synchronisations loguées du domaine courant, those of one third when one is given.
        /// </summary>
        public static BusinessResult<List<Guid>> GetSyncLogIds(Guid? thirdId)
        {
            // The list starts empty, so a domain with no logs, or a third with none, returns no
            // ids rather than null.
            BusinessResult<List<Guid>> businessResult = new BusinessResult<List<Guid>> { Value = new List<Guid>() };
            string query = CreateTableIfMissingQuery + @"
                SELECT SyncId
                FROM tempdb.dbo.PVSyncLog
                WHERE DomainId = @DomainId";
            // Only a fixed fragment is appended, and the matching @ThirdId parameter is added
            // under the same condition further down. The two must stay in step, or the query names
            // an undeclared variable.
            if (thirdId.HasValue)
            {
                query += " AND ThirdId = @ThirdId";
            }
            // GROUP BY returns each SyncId once, and ORDER BY MIN(StartingDate) sorts syncs by
            // their earliest log. A sync with logs starting at 10:05 and 10:20 comes after one
            // whose first log started at 10:01, whenever its later logs ran.
            query += @"
                GROUP BY SyncId
                ORDER BY MIN(StartingDate);";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    if (thirdId.HasValue)
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", thirdId.Value));
                    }
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            businessResult.Value.Add(reader.GetValue<Guid>("SyncId"));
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

        /// <summary>
        /// Active ou désactive les logs de synchronisation : sets the debug parameter TRACE_SYNCLOG of every
        /// debug settings of the domain (client and thirds) to "1" or "0".
        /// </summary>
        public static BusinessResult ActivateAllSyncLogs(bool isActivated)
        {
            BusinessResult businessResult = new BusinessResult();
            // This only updates rows that exist. A debug setting of the domain with no
            // TRACE_SYNCLOG row is not created, and rows of other domains are untouched.
            const string query = @"
                UPDATE PV.DbgParamSettings_DbgParamKind
                SET Value = @Value
                WHERE DomainId = @DomainId AND DebugParamsSettingsKindCode = @DebugParamsSettingsKindCode;";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    // The value is written as text: "1" turns the saving on and "0" turns it off.
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Value", isActivated ? "1" : "0"));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@DebugParamsSettingsKindCode", SyncLogDebugParameterCode));
                    command.ExecuteNonQuery();
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Charge, pour le support, les informations de la dernière synchronisation d'un périphérique (smartphone) du tiers :
        /// one "Name: value" line per field of its log, empty when the third has none.
        /// </summary>
        public static BusinessResult<string> LoadLastSmartSyncInfos(Guid thirdId)
        {
            // Starts as an empty string, which is what the caller gets when the third has no
            // Peripheral log in the current domain.
            BusinessResult<string> businessResult = new BusinessResult<string> { Value = string.Empty };
            // TOP 1 with ORDER BY StartingDate DESC picks the latest-started log. The
            // SyncLogKindId filter drops the third's logs of any other kind.
            string query = CreateTableIfMissingQuery + @"
                SELECT TOP 1 SyncId, ContextId, ThirdId, HostName, SyncLogKindId, StartingDate, FinishingDate, Message, StackTrace
                FROM tempdb.dbo.PVSyncLog
                WHERE DomainId = @DomainId AND ThirdId = @ThirdId AND SyncLogKindId = @SyncLogKindId
                ORDER BY StartingDate DESC;";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<SyncLog>>(businessResult))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", thirdId));
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@SyncLogKindId", (int)SyncLogKind.Peripheral));
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        // At most one row comes back. It is mapped by the shared ReadSyncLog and
                        // turned into text by FormatSyncLog.
                        if (reader.Read())
                        {
                            businessResult.Value = FormatSyncLog(ReadSyncLog(reader));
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

        /// <summary>
        /// Charge les ids de la session et de la transaction SQL en cours, pour le suivi des logs.
        /// </summary>
        public static BusinessResult<SQLInfos> LoadSQLInfos()
        {
            BusinessResult<SQLInfos> businessResult = new BusinessResult<SQLInfos>();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                // @@SPID is a smallint and CURRENT_TRANSACTION_ID() a bigint, which is why they
                // are read as short and long. Both describe the connection this session runs on.
                using (DataAccessCommand command = session.CreateSqlCommand("SELECT @@SPID AS SessionId, CURRENT_TRANSACTION_ID() AS TransactionId;"))
                {
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        // A SELECT without FROM returns exactly one row, so this Read normally
                        // succeeds once.
                        if (reader.Read())
                        {
                            businessResult.Value = new SQLInfos
                            {
                                SessionId = reader.GetValue<short>("SessionId"),
                                TransactionId = reader.GetValue<long>("TransactionId")
                            };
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

        /// <summary>
        /// The text of one log for the support: one "Name: value" line per field, dates in the invariant round-trip form.
        /// </summary>
        public static string FormatSyncLog(SyncLog syncLog)
        {
            // A null log is rejected. Null text fields and a null FinishingDate are accepted and
            // print as an empty value after their label, because string.Format renders a null
            // argument as an empty string.
            ParameterHelper.CheckNullParameter(syncLog, nameof(syncLog));
            var text = new StringBuilder();
            text.AppendLine(string.Format(CultureInfo.InvariantCulture, "SyncId: {0}", syncLog.SyncId));
            text.AppendLine(string.Format(CultureInfo.InvariantCulture, "ContextId: {0}", syncLog.ContextId));
            text.AppendLine(string.Format(CultureInfo.InvariantCulture, "ThirdId: {0}", syncLog.ThirdId));
            text.AppendLine(string.Format(CultureInfo.InvariantCulture, "HostName: {0}", syncLog.HostName));
            text.AppendLine(string.Format(CultureInfo.InvariantCulture, "SyncLogKind: {0}", syncLog.SyncLogKind));
            // The "o" format gives the round-trip ISO 8601 form, which is the same on every
            // machine culture.
            text.AppendLine(string.Format(CultureInfo.InvariantCulture, "StartingDate: {0:o}", syncLog.StartingDate));
            text.AppendLine(string.Format(CultureInfo.InvariantCulture, "FinishingDate: {0:o}", syncLog.FinishingDate));
            text.AppendLine(string.Format(CultureInfo.InvariantCulture, "Message: {0}", syncLog.Message));
            // Append is used rather than AppendLine, so the text ends with the stack trace and no
            // trailing line break.
            text.Append(string.Format(CultureInfo.InvariantCulture, "StackTrace: {0}", syncLog.StackTrace));
            return text.ToString();
        }

        /// <summary>
        /// Shared by LoadSyncLogs and LoadLastSmartSyncInfos. It reads columns by name and never
        /// reads DomainId, which neither SELECT returns. SyncLogKindId is cast to the enum without
        /// a range check, so an unknown number becomes an unnamed SyncLogKind value rather than an
        /// error.
        /// </summary>
        private static SyncLog ReadSyncLog(DataAccessReaderResult reader)
        {
            return new SyncLog
            {
                SyncId = reader.GetValue<Guid>("SyncId"),
                ContextId = reader.GetValue<Guid>("ContextId"),
                ThirdId = reader.GetValue<Guid>("ThirdId"),
                HostName = reader.GetStringValue("HostName"),
                SyncLogKind = (SyncLogKind)reader.GetValue<int>("SyncLogKindId"),
                StartingDate = reader.GetValue<DateTime>("StartingDate"),
                FinishingDate = reader.GetNullableValue<DateTime>("FinishingDate"),
                Message = reader.GetStringValue("Message"),
                StackTrace = reader.GetStringValue("StackTrace")
            };
        }
    }
}
