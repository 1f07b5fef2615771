/*
 * Stores ongoing-work print settings in PV.OngoingWorkPrintingSettings, one row per domain,
 * optional third and document. The documentId overloads of LoadSettings and SaveSettings keep the
 * document id in _documentId, and LoadDataBaseSettings and SaveDataBaseSettings read it from
 * there. Loading builds a SELECT filtered by domain, third and document. Saving tries an UPDATE
 * first and inserts only when no row was updated. Both database methods work inside a
 * TransactionScope on a local connection taken from the passed Connect, complete the scope only
 * when the BusinessResult has no violations, and release the local connection in a finally block.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Transactions;

namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    public class OngoingWorkPrintingSettingsDalService : SettingsBaseDalService
    {
        /// <summary>
        /// Per-instance state starting at Guid.Empty; the database methods use whatever value the
        /// most recent documentId overload stored.
        /// </summary>
        private Guid _documentId = Guid.Empty;

        /// <summary>
        /// Hides rather than overrides the base LoadSettings, so only calls made through this type
        /// set the document id before delegating.
        /// </summary>
        public new SettingsBase LoadSettings(PVContextLevel level, Guid documentId, Connect connect, out BusinessResult businessResult)
        {
            _documentId = documentId;
            return base.LoadSettings(level, connect, out businessResult);
        }

        public void SaveSettings(SettingsBase settings, PVContextLevel level, Guid documentId, out BusinessResult businessResult)
        {
            _documentId = documentId;
            base.SaveSettings(settings, level, out businessResult);
        }

        public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {
            // Hands the third ids and this table's name to the base helper; _documentId is not
            // passed to it.
            base.DeleteSettings<OngoingWorkPrintingSettings, SqlDataExceptionHandler<OngoingWorkPrintingSettings>>(thirdIds, "PV.OngoingWorkPrintingSettings", connect, businessResult);
        }

        public override SettingsBaseCollection LoadAllClientLevelsSettings(Common.BusinessFilter.FilterBase filterBase, Guid? thirdId, Connect connect, out BusinessResult businessResult)
        {
            throw new NotImplementedException();
        }

        public override void SaveAllClientLevelsSettings(SettingsBaseCollection settingsBases, Connect connect, out BusinessResult businessResult)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns null when no row matches or when a SqlException is caught. In the exception
        /// case, SqlDataExceptionHandler records the error in businessResult and the scope is not
        /// completed.
        /// </summary>
        public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            OngoingWorkPrintingSettings ongoingWorkPrintingSettings = null;
            Connect connectLocal = null;

            // The scope option is derived from the passed Connect by DalHelper, so how this read
            // relates to a caller's transaction is decided there.
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    string sql = @"SELECT
                                            Id,
                                            PeriodKindId,
                                            ThirdId,
                                            StartingDate,
                                            EndingDate,
                                            OperationId
                                    FROM
                                            PV.OngoingWorkPrintingSettings
                                    WHERE
                                            DomainId = @DomainId ";

                    // Only OnThird with a non-null thirdId filters on that third; any other
                    // combination reads the domain-level row whose ThirdId is NULL.
                    if (level is PVContextLevel.OnThird && thirdId != null)
                    {
                        sql += " AND ThirdId = @ThirdId ";
                    }
                    else
                    {
                        sql += " AND ThirdId IS NULL ";
                    }

                    sql += " AND  DocumentId = @DocumentId ";

                    using (var command = connectLocal.CreateSqlCommand(sql))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));

                        // Bound only in the OnThird branch, matching the SQL built above; the
                        // other variant has no @ThirdId to bind.
                        if (level is PVContextLevel.OnThird && thirdId != null)
                        {
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", (Guid)thirdId));
                        }

                        // The using declaration keeps the reader open until the end of the command
                        // block, so the reader is disposed before the command.
                        using var sqlDataReader = command.ExecuteReader();

                        // Each row overwrites the result, so if more than one row matched, the
                        // last row read is returned.
                        while (sqlDataReader.Read())
                        {
                            ongoingWorkPrintingSettings = new OngoingWorkPrintingSettings
                            {
                                SettingsId = SqlQueryService.GetGuidFromDataReader(sqlDataReader, "Id"),
                                DocumentId = _documentId,
                                PeriodKindId = SqlQueryService.GetIntFromDataReader(sqlDataReader, "PeriodKindId"),
                                StartingDate = SqlQueryService.GetNullableDateFromDataReader(sqlDataReader, "StartingDate", DateTimeKind.Unspecified),
                                EndingDate = SqlQueryService.GetNullableDateFromDataReader(sqlDataReader, "EndingDate", DateTimeKind.Unspecified),
                                OperationId = SqlQueryService.GetNullableGuidFromDataReader(sqlDataReader, "OperationId"),
                            };

                            // ThirdId is copied from the row only for the third-level query; for
                            // the domain-level query it keeps the object's default.
                            if (level is PVContextLevel.OnThird && thirdId != null)
                            {
                                ongoingWorkPrintingSettings.ThirdId = SqlQueryService.GetGuidFromDataReader(sqlDataReader, "ThirdId");
                            }
                        }
                    }

                    // Uses HasViolations rather than IsSuccess; the scope is left uncompleted if
                    // any violation was recorded during the read.
                    if (!businessResult.HasViolations())
                    {
                        transactionScope.Complete();
                    }
                }
                catch (SqlException ex)
                {
                    new SqlDataExceptionHandler<OngoingWorkPrintingSettings>().Analyze(ex, businessResult);
                    return null;
                }
                finally
                {
                    // Runs on every path, including the early return from the catch, and passes
                    // the local connection back to DalHelper together with the original Connect.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            return ongoingWorkPrintingSettings;
        }

        /// <summary>
        /// The row is identified by domain, document and thirdId, with a null thirdId selecting the
        /// ThirdId IS NULL row; level is not consulted, unlike loading. For example, a first save
        /// for domain 5 with no third updates zero rows and falls through to the INSERT below. A
        /// second save with the same key then updates that row.
        /// </summary>
        public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            OngoingWorkPrintingSettings ongoingWorkPrintingSettings = (OngoingWorkPrintingSettings)settings;
            Connect connectLocal = null;
            int rowsAffected = 0;
            string sql;

            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                connectLocal = DalHelper.GetConnectLocal(connect);

                try
                {
                    sql = @"UPDATE PV.OngoingWorkPrintingSettings
                              SET   PeriodKindId = @PeriodKindId,
                                    StartingDate = @StartingDate,
                                    EndingDate = @EndingDate,
                                    OperationId = @OperationId
                              WHERE DomainId = @DomainId ";
                    // A null thirdId needs IS NULL because ThirdId = NULL never matches in SQL.
                    // @ThirdId is still bound below even when the text does not reference it.
                    if (thirdId == null)
                    {
                        sql += " AND ThirdId IS NULL ";
                    }
                    else
                    {
                        sql += " AND ThirdId = @ThirdId ";
                    }
                    sql += " AND  DocumentId = @DocumentId; ";

                    using (var command = connectLocal.CreateSqlCommand(sql))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@PeriodKindId", ongoingWorkPrintingSettings.PeriodKindId));
                        command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", ongoingWorkPrintingSettings.StartingDate));
                        command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", ongoingWorkPrintingSettings.EndingDate));
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@OperationId", ongoingWorkPrintingSettings.OperationId));

                        try
                        {
                            // ExecuteNonQuery returns the number of updated rows, and that count
                            // decides below whether an insert is needed.
                            rowsAffected = command.ExecuteNonQuery();
                        }
                        catch (SqlException ex)
                        {
                            // The exception is recorded in businessResult instead of propagating,
                            // so the outer catch does not see it.
                            new SqlDataExceptionHandler<OngoingWorkPrintingSettings>().Analyze(ex, businessResult);
                        }
                    }

                    // Zero updated rows is taken to mean no row exists yet for this domain, third
                    // and document, so one is inserted with the same values.
                    if (rowsAffected == 0)
                    {
                        // Id comes from SettingsId and DocumentId from _documentId, so the insert
                        // uses the same document id as the update filter.
                        sql = @"INSERT INTO PV.OngoingWorkPrintingSettings(Id, ThirdId, DomainId, DocumentId, PeriodKindId, StartingDate, EndingDate, OperationId)
                                        VALUES(@Id, @ThirdId, @DomainId, @DocumentId, @PeriodKindId, @StartingDate, @EndingDate, @OperationId);";

                        using (var command = connectLocal.CreateSqlCommand(sql))
                        {
                            command.Parameters.Clear();
                            // The stored Id is whatever SettingsId the settings object carries,
                            // not a generated value.
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", ongoingWorkPrintingSettings.SettingsId));
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@PeriodKindId", ongoingWorkPrintingSettings.PeriodKindId));
                            command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", ongoingWorkPrintingSettings.StartingDate));
                            command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", ongoingWorkPrintingSettings.EndingDate));
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@OperationId", ongoingWorkPrintingSettings.OperationId));

                            try
                            {
                                command.ExecuteNonQuery();
                            }
                            catch (SqlException ex)
                            {
                                new SqlDataExceptionHandler<OngoingWorkPrintingSettings>().Analyze(ex, businessResult);
                            }
                        }
                    }

                    // The UPDATE and any INSERT share this one scope, so they commit together only
                    // when no violation was recorded; otherwise the scope is disposed without
                    // Complete.
                    if (!businessResult.HasViolations())
                    {
                        transactionScope.Complete();
                    }
                }
                catch (SqlException ex)
                {
                    // Catches SqlExceptions not already caught by the inner handlers around the
                    // two statements and records them in businessResult.
                    new SqlDataExceptionHandler<OngoingWorkPrintingSettings>().Analyze(ex, businessResult);
                }
                finally
                {
                    // The local connection was obtained before the try, so this release runs for
                    // every outcome once the try has been entered.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }
    }
}
