/*
 * Reads and writes the sale report printing settings row that PV.SaleReportPrintingSettings holds
 * for a domain, a document and either one third or no third. The public LoadSettings and
 * SaveSettings overloads store the document id in a field and then hand over to the base class.
 * The database overrides read the id from that field rather than from their parameters, so the
 * field must be set before they run, and one instance carries one document id at a time. Saving is
 * an update followed, when no row matched, by an insert, and deletion by third goes to the shared
 * base helper.
 */
namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    using System;
    using System.Data;
    using Lanlavik.Data;
    using Lanlavik.Data.SqlClient;
    using Lanlavik.Progiciel.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Settings;

    /// <summary>
    /// DalService Settings For SaleReport.
    /// </summary>
    public class SaleReportPrintingSettingsDalService : SettingsBaseDalService
    {
        /// <summary>
        /// Document id shared between the public entry points and the database overrides; it is
        /// Guid.Empty until LoadSettings or SaveSettings sets it, and each later call overwrites
        /// it.
        /// </summary>
        private Guid _documentId = Guid.Empty;

        /// <summary>
        /// Loads  Settings.
        /// </summary>
        /// <param name="level">Context level.</param>
        /// <param name="documentId">Document Id.</param>
        /// <param name="connect">Connection parameters.</param>
        /// <param name="businessResult">Business results.</param>
        /// <returns>Settings.</returns>
        public SettingsBase LoadSettings(PVContextLevel level, Guid documentId, Connect connect, out BusinessResult businessResult)
        {
            // Must be stored before the base call, because LoadDataBaseSettings builds its
            // @DocumentId filter from this field and not from an argument.
            this._documentId = documentId;

            return base.LoadSettings(level, connect, out businessResult);
        }

        /// <summary>
        /// Saves settings.
        /// </summary>
        /// <param name="settings">Settings to save.</param>
        /// <param name="level">Context level.</param>
        /// <param name="documentId">Document Id.</param>
        /// <param name="businessResult">Business results.</param>
        public void SaveSettings(SettingsBase settings, PVContextLevel level, Guid documentId, out BusinessResult businessResult)
        {
            this._documentId = documentId;
            // Same ordering as in LoadSettings: SaveDataBaseSettings reads the document id from
            // the field for both its update and its insert.
            base.SaveSettings(settings, level, out businessResult);
        }

        /// <summary>
        /// Loads settings from database.
        /// </summary>
        /// <param name="level">Context level.</param>
        /// <param name="thirdId">Third Id.</param>
        /// <param name="domainId">Domain Id.</param>
        /// <param name="connect">Connection parameters.</param>
        /// <param name="businessResult">Business results.</param>
        /// <returns>Settings.</returns>
        public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, Connect connect, out BusinessResult businessResult)
        {
            // The same BusinessResult is handed to the session below, and its IsSuccess later
            // decides whether the session is completed.
            businessResult = new BusinessResult();
            // Stays null when no row matches, so callers get null rather than an empty settings
            // object.
            SaleReportPrintingSettings result = null;

            using (var session = new DataAccessSession<SqlDataExceptionHandlerSaleReportPrintingSettings>(connect, businessResult))
            {
                var query = @"SELECT Id,
                                        PeriodKindId,
                                        StartingDate,
                                        EndingDate
                                FROM PV.SaleReportPrintingSettings
                                WHERE DomainId = @DomainId
                                AND DocumentId = @DocumentId";

                // Only a client-level request with a third id reads that third's row; any other
                // level, or a missing third id, reads the shared row whose ThirdId is NULL. For
                // example, level Client with a null thirdId still reads the NULL-third row.
                if (level == PVContextLevel.Client && thirdId.HasValue)
                {
                    query += " AND ThirdId = @ThirdId;";
                }
                else
                {
                    query += " AND ThirdId IS NULL;";
                }

                using (var command = session.CreateSqlCommand(query))
                {
                    command.SetParam("@DomainId", domainId);
                    command.SetParam("@DocumentId", this._documentId);

                    // Same condition as the filter above, so @ThirdId is added exactly when the
                    // query text references it.
                    if (level == PVContextLevel.Client && thirdId.HasValue)
                    {
                        command.SetParam("@ThirdId", thirdId.Value);
                    }

                    using (var reader = command.ExecuteReader())
                    {
                        // Each matching row replaces result, so if several rows share the key, the
                        // last one read is returned.
                        while (reader.Read())
                        {
                            result = new SaleReportPrintingSettings();
                            (result as SettingsBase).SettingsId = reader.GetGuidValue("Id");
                            result.PeriodKindId = reader.GetValue<int>("PeriodKindId");
                            // Both dates may be NULL in the table and are read as nullable values.
                            result.StartingDate = reader.GetNullableValue<DateTime>("StartingDate");
                            result.EndingDate = reader.GetNullableValue<DateTime>("EndingDate");
                            // DocumentId is not selected; it is copied from the same field that
                            // filtered the query.
                            result.DocumentId = this._documentId;
                        }
                    }
                }

                // The session is completed only when nothing has reported a failure on
                // businessResult.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Saves settings to database.
        /// </summary>
        /// <param name="level">Context level.</param>
        /// <param name="thirdId">Third Id.</param>
        /// <param name="domainId">Domain Id.</param>
        /// <param name="settings">Settings to save.</param>
        /// <param name="connect">Connection parameters.</param>
        /// <param name="businessResult">Business results.</param>
        public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            // Direct cast: any other SettingsBase type throws InvalidCastException before the
            // session opens.
            SaleReportPrintingSettings saleReportSettings = (SaleReportPrintingSettings)settings;

            using (var session = new DataAccessSession<SqlDataExceptionHandlerSaleReportPrintingSettings>(connect, businessResult))
            {
                string query = @"UPDATE PV.SaleReportPrintingSettings
                                    SET PeriodKindId = @PeriodKindId
                                        ,StartingDate = @StartingDate
                                        ,EndingDate = @EndingDate
                                    WHERE DomainId = @DomainId
                                    AND DocumentId = @DocumentId";

                // Unlike loading, the level is not checked here: a null or Guid.Empty third id
                // targets the NULL-third row, and any other value targets that third's row.
                if (GuidHelper.IsNullOrEmpty(thirdId))
                {
                    query += " AND ThirdId IS NULL;";
                }
                else
                {
                    query += " AND ThirdId = @ThirdId;";
                }

                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", this._documentId));
                    command.Parameters.Add(SqlQueryService.CreateDateParameter("@StartingDate", saleReportSettings.StartingDate));
                    command.Parameters.Add(SqlQueryService.CreateDateParameter("@EndingDate", saleReportSettings.EndingDate));
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@PeriodKindId", saleReportSettings.PeriodKindId));

                    // Mirrors the condition above, so @ThirdId exists only when the WHERE clause
                    // uses it.
                    if (!GuidHelper.IsNullOrEmpty(thirdId))
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", thirdId.Value));
                    }

                    // A CommandResult of zero from the update leads to an insert of a new row for
                    // this key. For example, the first save for a new document updates nothing and
                    // falls through to the INSERT.
                    if (command.ExecuteNonQuery().CommandResult == 0)
                    {
                        query = @"INSERT INTO PV.SaleReportPrintingSettings(Id, ThirdId, PeriodKindId, DomainId, DocumentId, StartingDate, EndingDate)
                                    VALUES (@Id, @ThirdId, @PeriodKindId, @DomainId, @DocumentId, @StartingDate, @EndingDate);";

                        using (var commandInsert = session.CreateSqlCommand(query))
                        {
                            commandInsert.Parameters.Clear();
                            // The new row's key comes from the settings object's SettingsId, so
                            // that object must already hold the id to be stored.
                            commandInsert.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", saleReportSettings.SettingsId));
                            commandInsert.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                            // The nullable parameter lets a null or empty third id store a null ThirdId,
                            // matching the IS NULL filter used on update.
                            commandInsert.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", GuidHelper.IsNullOrEmpty(thirdId) ? (Guid?)null : thirdId));
                            commandInsert.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", this._documentId));
                            commandInsert.Parameters.Add(SqlQueryService.CreateDateParameter("@StartingDate", saleReportSettings.StartingDate));
                            commandInsert.Parameters.Add(SqlQueryService.CreateDateParameter("@EndingDate", saleReportSettings.EndingDate));
                            commandInsert.Parameters.Add(SqlQueryService.CreateIntParameter("@PeriodKindId", saleReportSettings.PeriodKindId));

                            commandInsert.ExecuteNonQuery();
                        }
                    }
                }

                // The update and any insert share this session and are completed together through
                // this one call.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Delete a setting(s).
        /// </summary>
        /// <param name="thirdIds">Third ids.</param>
        /// <param name="connect">Connection to DB.</param>
        /// <param name="businessResult">Result.</param>
        public override void Delete(System.Collections.Generic.List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {
            // Deletion for a list of thirds is delegated to the generic base helper, which is
            // given the entity type, its exception handler and the table name.
            this.DeleteSettings<SaleReportPrintingSettings, SqlDataExceptionHandlerSaleReportPrintingSettings>(thirdIds, "PV.SaleReportPrintingSettings", connect, businessResult);
        }
    }
}
