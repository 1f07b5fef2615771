/*
 * Reads and writes per-document comparison-operations printing settings in the
 * PV.ComparisonOperationPrintingSettings table, with one row per domain, optional third and
 * document. The public LoadSettings and SaveSettings overloads store the document key in a field
 * and then hand off to the base class. The two database methods take no document argument and read
 * that field instead, so the key must be set before they run. Loading maps the matching row onto a
 * new settings object, and saving tries an UPDATE, then an INSERT when no row changed. Each
 * database method runs in its own transaction scope and records SQL errors as violations on a
 * BusinessResult.
 */
using System;
using System.Transactions;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic;


namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    public class ComparisonOperationsPrintingSettingsDalService : SettingsBaseDalService
    {
        #region Member Varaibles

        /// <summary>
        /// Document key shared by the load and save queries. Each public LoadSettings or
        /// SaveSettings call overwrites it, so an instance holds one document at a time. It stays
        /// Guid.Empty until the first such call.
        /// </summary>
        private Guid _documentId = Guid.Empty;

        #endregion // Member Varaibles



        #region Public Methodes

        /// <summary>
        /// Stores the document key first and then defers to the base load, whose signature carries
        /// no document.
        /// </summary>
        public SettingsBase LoadSettings(PVContextLevel level, Guid documentId, Connect connect, out BusinessResult businessResult)
        {
            _documentId = documentId;

            return base.LoadSettings(level, connect, out businessResult);
        }

        /// <summary>
        /// Follows the same order as LoadSettings. If the key were set after the base save, that
        /// save would use whatever key the previous call left behind.
        /// </summary>
        public void SaveSettings(SettingsBase settings, PVContextLevel level, Guid documentId, out BusinessResult businessResult)
        {
            _documentId = documentId;

            base.SaveSettings(settings, level, out businessResult);
        }

        /// <summary>
        /// Removes the rows of the given thirds through the shared base helper, passing this
        /// service's table name and its SQL error handler type.
        /// </summary>
        public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {
            base.DeleteSettings<
                ComparisonOperationsPrintingSettings, SqlDataExceptionHandler<ComparisonOperationsPrintingSettings>>
                (thirdIds, "PV.ComparisonOperationPrintingSettings", connect, businessResult);
        }

        /// <summary>
        /// Client-level bulk loading is not supported by this service, and any call throws
        /// NotImplementedException.
        /// </summary>
        public override SettingsBaseCollection LoadAllClientLevelsSettings(FilterBase filterBase, Guid? thirdId, Connect connect, out BusinessResult businessResult)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Client-level bulk saving is not supported either, and any call throws
        /// NotImplementedException.
        /// </summary>
        public override void SaveAllClientLevelsSettings(SettingsBaseCollection settingsBases, Connect connect, out BusinessResult businessResult)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns the matching row as settings, or null when no row matches or a SqlException
        /// occurs. businessResult is always a new instance, assigned before any work.
        /// </summary>
        public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            ComparisonOperationsPrintingSettings settings = null;
            Connect connectLocal = null;

            // The scope option is derived from the caller's connection. Disposing the scope
            // without Complete rolls back, which happens on any violation or error.
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    string sqlCommand = @"SELECT
                                            Id,
                                            PeriodKindId,
                                            ThirdId,
                                            StartingDate,
                                            EndingDate,
                                            AmountKindId,
                                            DecimalFormatId
                                    FROM
                                            PV.ComparisonOperationPrintingSettings
                                    WHERE
                                            DomainId = @DomainId ";

                    // Only a third-level request that carries a third id filters on that third.
                    // Every other case, including level Third with a null id, reads the row stored
                    // with no third.
                    if (level == PVContextLevel.Third && thirdId.HasValue)
                    {
                        sqlCommand += " AND ThirdId = @ThirdId ";
                    }
                    else
                    {
                        sqlCommand += " AND ThirdId IS NULL ";
                    }

                    // The query is always narrowed to the document key held in _documentId.
                    sqlCommand += " AND  DocumentId = @DocumentId ";

                    using (SqlCommand command = connectLocal.CreateSqlCommand(sqlCommand))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateIntParameter(@"@DomainId", domainId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));

                        // @ThirdId is added only under the same condition that put it into the
                        // WHERE clause.
                        if (level == PVContextLevel.Third && thirdId.HasValue)
                        {
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter(@"@ThirdId", thirdId.Value));
                        }

                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            // Each row read overwrites settings, so if several rows match, the
                            // last one read is returned. When no row matches, settings stays null.
                            while (reader.Read())
                            {
                                settings = new ComparisonOperationsPrintingSettings();
                                settings.SettingsId = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                                settings.DocumentId = _documentId;
                                settings.PeriodKindId = SqlQueryService.GetIntFromDataReader(reader, "PeriodKindId");
                                settings.StartingDate = SqlQueryService.GetNullableDateFromDataReader(reader, "StartingDate", DateTimeKind.Unspecified);
                                settings.EndingDate = SqlQueryService.GetNullableDateFromDataReader(reader, "EndingDate", DateTimeKind.Unspecified);
                                settings.AmountKindId = SqlQueryService.GetIntFromDataReader(reader, "AmountKindId");
                                // The stored int is cast straight to the enum. A value with no
                                // named member is kept as that number.
                                settings.DecimalFormatId = (DecimalFormatEconomicPrinting)SqlQueryService.GetIntFromDataReader(reader, "DecimalFormatId");

                                // ThirdId is copied only for third-level reads; otherwise the
                                // object keeps its default.
                                if (level == PVContextLevel.Third && thirdId.HasValue)
                                {
                                    settings.ThirdId = SqlQueryService.GetGuidFromDataReader(reader, "ThirdId");
                                }
                            }
                        }
                    }

                    if (!businessResult.HasViolations())
                    {
                        transactionScope.Complete();
                    }
                }
                catch (SqlException ex)
                {
                    var exceptionHandler = new SqlDataExceptionHandler<ComparisonOperationsPrintingSettings>();
                    exceptionHandler.Analyze(ex, businessResult);

                    // The scope is left without Complete, and the caller gets null along with the
                    // violations in businessResult.
                    return null;
                }
                finally
                {
                    // Runs on every exit, including the early return, and pairs with the
                    // GetConnectLocal call above.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            return settings;
        }

        /// <summary>
        /// Upserts the row keyed by domain, third and document: it runs an UPDATE, then an INSERT
        /// when the UPDATE changed no row.
        /// </summary>
        public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            // The cast throws InvalidCastException when settings is of another type.
            ComparisonOperationsPrintingSettings comparisonOperationsPrintingSettings = (ComparisonOperationsPrintingSettings)settings;

            Connect connectLocal = null;
            int nbRow = 0;

            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                connectLocal = DalHelper.GetConnectLocal(connect);

                try
                {
                    string sqlCommand =
                                    @"UPDATE PV.ComparisonOperationPrintingSettings
                              SET   PeriodKindId = @PeriodKindId,
                                    StartingDate = @StartingDate,
                                    EndingDate = @EndingDate,
                                    AmountKindId = @AmountKindId,
                                    DecimalFormatId = @DecimalFormatId
                              WHERE DomainId = @DomainId ";

                    // Unlike the load, the third filter here depends only on whether thirdId has a
                    // value, not on level.
                    if (!thirdId.HasValue)
                    {
                        sqlCommand += " AND ThirdId IS NULL ";
                    }
                    else
                    {
                        sqlCommand += " AND ThirdId = @ThirdId ";
                    }

                    sqlCommand += " AND  DocumentId = @DocumentId; ";

                    using (SqlCommand command = connectLocal.CreateSqlCommand(sqlCommand))
                    {
                        command.Parameters.Clear();

                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        // Always added because the INSERT needs it too. When thirdId is null, the
                        // UPDATE uses IS NULL and ignores this parameter.
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                        // The UPDATE filters on the stored document key, and the INSERT below
                        // uses the same key, so the insert writes a row for the same document.
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@PeriodKindId", comparisonOperationsPrintingSettings.PeriodKindId));
                        command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", comparisonOperationsPrintingSettings.StartingDate));
                        command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", comparisonOperationsPrintingSettings.EndingDate));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@AmountKindId", comparisonOperationsPrintingSettings.AmountKindId));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DecimalFormatId", (int)comparisonOperationsPrintingSettings.DecimalFormatId));

                        try
                        {
                            // nbRow counts the updated rows: 1 when a matching row exists and 0
                            // when none does.
                            nbRow = command.ExecuteNonQuery();
                        }
                        catch (SqlException ex)
                        {
                            // The failure is recorded but not rethrown, so nbRow stays 0 and the
                            // INSERT below is still attempted. The recorded violation then stops
                            // the scope from completing.
                            var exceptionHandler = new SqlDataExceptionHandler<ComparisonOperationsPrintingSettings>();
                            exceptionHandler.Analyze(ex, businessResult);
                        }
                    }

                    // Example: the first save for a domain and document updates 0 rows, so this
                    // branch inserts one. A later save updates 1 row and skips it.
                    if (nbRow == 0)
                    {
                        sqlCommand =
                                @"INSERT INTO PV.ComparisonOperationPrintingSettings(Id, ThirdId, DomainId, DocumentId, PeriodKindId, StartingDate, EndingDate, AmountKindId, DecimalFormatId)
                                        VALUES(@Id, @ThirdId, @DomainId, @DocumentId, @PeriodKindId, @StartingDate, @EndingDate,  @AmountKindId, @DecimalFormatId);";

                        using (SqlCommand command = connectLocal.CreateSqlCommand(sqlCommand))
                        {
                            command.Parameters.Clear();

                            // The new row takes its primary key from the settings object's
                            // SettingsId.
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", comparisonOperationsPrintingSettings.SettingsId));
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@PeriodKindId", comparisonOperationsPrintingSettings.PeriodKindId));
                            command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", comparisonOperationsPrintingSettings.StartingDate));
                            command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", comparisonOperationsPrintingSettings.EndingDate));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@AmountKindId", comparisonOperationsPrintingSettings.AmountKindId));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@DecimalFormatId", (int)comparisonOperationsPrintingSettings.DecimalFormatId));
                            try
                            {
                                command.ExecuteNonQuery();
                            }
                            catch (SqlException ex)
                            {
                                var exceptionHandler = new SqlDataExceptionHandler<ComparisonOperationsPrintingSettings>();
                                exceptionHandler.Analyze(ex, businessResult);
                            }
                        }
                    }

                    // A violation from either statement leaves the scope uncompleted, so the
                    // UPDATE and INSERT roll back together.
                    if (!businessResult.HasViolations())
                    {
                        transactionScope.Complete();
                    }
                }
                catch (SqlException ex)
                {
                    // Records SQL errors that escape the two inner handlers.
                    var exceptionHandler = new SqlDataExceptionHandler<ComparisonOperationsPrintingSettings>();
                    exceptionHandler.Analyze(ex, businessResult);
                }
                finally
                {
                    // Releases the local connection on every path.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }
        #endregion
    }
}
