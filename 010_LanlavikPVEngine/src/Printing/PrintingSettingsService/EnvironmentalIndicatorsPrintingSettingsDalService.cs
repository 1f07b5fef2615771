/*
 * Reads and writes per-document environmental-indicators printing settings in
 * PV.EnvironmentalIndicatorsPrintingSettings, keyed by domain, optional third and document. Each
 * row carries two small-int display options. LoadSettings and SaveSettings store the document key
 * in a field before calling the base class, and the database methods read that field because they
 * take no document argument. Loading maps the matching row onto a new settings object, and saving
 * runs an UPDATE, then inserts a row when nothing was updated. Each database method works inside
 * its own transaction scope and records SQL errors as violations on a new BusinessResult.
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


namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    public class EnvironmentalIndicatorsPrintingSettingsDalService : SettingsBaseDalService
    {


        #region Member Variables

        /// <summary>
        /// Document key read by the load and save queries. Every public LoadSettings or
        /// SaveSettings call replaces it, and it is Guid.Empty before the first one.
        /// </summary>
        private Guid _documentId = Guid.Empty;


        #endregion // Member Variables


        #region Public Methodes
        /// <summary>
        /// The key is stored before the base load runs, since the base signature has no document
        /// parameter.
        /// </summary>
        public SettingsBase LoadSettings(PVContextLevel level, Guid documentId, Connect connect, out BusinessResult businessResult)
        {
            _documentId = documentId;

            return base.LoadSettings(level, connect, out businessResult);
        }

        /// <summary>
        /// Sets the key before the base save so the save targets this document rather than the one
        /// from the previous call.
        /// </summary>
        public void SaveSettings(SettingsBase settings, PVContextLevel level, Guid documentId, out BusinessResult businessResult)
        {
            _documentId = documentId;

            base.SaveSettings(settings, level, out businessResult);
        }

        /// <summary>
        /// Deletes the rows of the listed thirds through the base helper, naming this table and
        /// this type's SQL error handler.
        /// </summary>
        public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {
            base.DeleteSettings<
                EnvironmentalIndicatorsPrintingSettings, SqlDataExceptionHandler<EnvironmentalIndicatorsPrintingSettings>>
                (thirdIds, "PV.EnvironmentalIndicatorsPrintingSettings", connect, businessResult);
        }

        /// <summary>
        /// Client-level bulk loading is not offered here, and any call throws
        /// NotImplementedException.
        /// </summary>
        public override SettingsBaseCollection LoadAllClientLevelsSettings(FilterBase filterBase, Guid? thirdId, Connect connect, out BusinessResult businessResult)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Client-level bulk saving is not offered here, and any call throws
        /// NotImplementedException.
        /// </summary>
        public override void SaveAllClientLevelsSettings(SettingsBaseCollection settingsBases, Connect connect, out BusinessResult businessResult)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gives the matching row as settings, or null when none matches or a SqlException is
        /// caught. businessResult is a new instance on every call.
        /// </summary>
        public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            EnvironmentalIndicatorsPrintingSettings settings = null;
            Connect connectLocal = null;

            // The scope follows the caller's connection option and rolls back unless Complete is
            // reached with no violations.
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    string sqlCommand = @"SELECT
                                            Id,
                                            ThirdId,
                                            NDisplayOnly,
                                            AdditionalInfos
                                    FROM
                                            PV.EnvironmentalIndicatorsPrintingSettings
                                    WHERE
                                            DomainId = @DomainId ";

                    // A third id is used only at third level. Level Third without an id, and every
                    // other level, read the row whose ThirdId is NULL.
                    if (level == PVContextLevel.Third && thirdId.HasValue)
                    {
                        sqlCommand += " AND ThirdId = @ThirdId ";
                    }
                    else
                    {
                        sqlCommand += " AND ThirdId IS NULL ";
                    }

                    sqlCommand += " AND  DocumentId = @DocumentId ";

                    using (SqlCommand command = connectLocal.CreateSqlCommand(sqlCommand))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateIntParameter(@"@DomainId", domainId));
                        // The document filter is always bound to _documentId.
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));

                        // Mirrors the WHERE-clause condition, so @ThirdId exists exactly when the
                        // query names it.
                        if (level == PVContextLevel.Third && thirdId.HasValue)
                        {
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter(@"@ThirdId", thirdId.Value));
                        }

                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            // Every row read replaces settings, so with several matches the last
                            // one wins. With none, null is returned.
                            while (reader.Read())
                            {
                                settings = new EnvironmentalIndicatorsPrintingSettings();
                                settings.SettingsId = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                                settings.DocumentId = _documentId;
                                // Both display options are read as small ints from their columns.
                                settings.IsNDisplayOnly = SqlQueryService.GetSmallIntFromDataReader(reader, "NDisplayOnly");
                                settings.IsAdditionalInfosDisplay = SqlQueryService.GetSmallIntFromDataReader(reader, "AdditionalInfos");

                                // The third id is filled in only for third-level reads.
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
                    var exceptionHandler = new SqlDataExceptionHandler<EnvironmentalIndicatorsPrintingSettings>();
                    exceptionHandler.Analyze(ex, businessResult);

                    // On a SQL error the scope is not completed, and null is returned with the
                    // violations recorded.
                    return null;
                }
                finally
                {
                    // Runs on every exit, including the early return, releasing what
                    // GetConnectLocal supplied.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            return settings;

        }

        /// <summary>
        /// Upserts the row for domain, third and document: an UPDATE first, then an INSERT if no
        /// row was updated.
        /// </summary>
        public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            // Throws InvalidCastException when settings is not of this type.
            EnvironmentalIndicatorsPrintingSettings idPrintingSettings = (EnvironmentalIndicatorsPrintingSettings)settings;

            Connect connectLocal = null;
            int nbRow = 0;

            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                connectLocal = DalHelper.GetConnectLocal(connect);


                try
                {
                    string sqlCommand =
                                    @"UPDATE PV.EnvironmentalIndicatorsPrintingSettings
                              SET   NDisplayOnly = @NDisplayOnly,
                                    AdditionalInfos = @AdditionalInfos
                              WHERE DomainId = @DomainId ";

                    // Here the third filter depends only on whether thirdId has a value; level is
                    // not checked, unlike in the load.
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
                        // Always bound, because the INSERT uses it. With a null thirdId the UPDATE
                        // tests IS NULL and leaves this parameter unused.
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                        // The UPDATE and the INSERT both use the stored key, so both name the
                        // same document.
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@NDisplayOnly", idPrintingSettings.IsNDisplayOnly));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@AdditionalInfos", idPrintingSettings.IsAdditionalInfosDisplay));

                        try
                        {
                            // nbRow is the number of rows updated, e.g. 1 for an existing row and
                            // 0 for a first save.
                            nbRow = command.ExecuteNonQuery();
                        }
                        catch (SqlException ex)
                        {
                            // The error is recorded without rethrowing, so nbRow remains 0 and the
                            // INSERT is still tried. The violation later blocks Complete.
                            var exceptionHandler = new SqlDataExceptionHandler<EnvironmentalIndicatorsPrintingSettings>();
                            exceptionHandler.Analyze(ex, businessResult);
                        }
                    }


                    // Example: with no stored row the UPDATE returns 0, and a row is inserted. On
                    // the next save the UPDATE returns 1, and this is skipped.
                    if (nbRow == 0)
                    {
                        sqlCommand =
                                @"INSERT INTO PV.EnvironmentalIndicatorsPrintingSettings(Id, ThirdId, DomainId, DocumentId, NDisplayOnly, AdditionalInfos)
                                        VALUES(@Id, @ThirdId, @DomainId, @DocumentId, @NDisplayOnly, @AdditionalInfos);";

                        using (SqlCommand command = connectLocal.CreateSqlCommand(sqlCommand))
                        {
                            command.Parameters.Clear();

                            // The inserted row's key is the settings object's SettingsId.
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", idPrintingSettings.SettingsId));
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));
                            command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@NDisplayOnly", idPrintingSettings.IsNDisplayOnly));
                            command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@AdditionalInfos", idPrintingSettings.IsAdditionalInfosDisplay));
                            try
                            {
                                command.ExecuteNonQuery();
                            }
                            catch (SqlException ex)
                            {
                                var exceptionHandler = new SqlDataExceptionHandler<EnvironmentalIndicatorsPrintingSettings>();
                                exceptionHandler.Analyze(ex, businessResult);
                            }
                        }
                    }

                    // Any violation from the UPDATE or INSERT keeps the scope uncompleted, so
                    // neither change is kept.
                    if (!businessResult.HasViolations())
                    {
                        transactionScope.Complete();
                    }

                }
                catch (SqlException ex)
                {
                    // Records SQL errors not already handled by the inner catches.
                    var exceptionHandler = new SqlDataExceptionHandler<EnvironmentalIndicatorsPrintingSettings>();
                    exceptionHandler.Analyze(ex, businessResult);
                }
                finally
                {
                    // Releases the local connection on every path out of the method.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }
        #endregion
    }
}
