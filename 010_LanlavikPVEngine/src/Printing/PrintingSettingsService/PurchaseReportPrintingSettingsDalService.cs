/*
 * Reads and writes the purchase-report printing settings row in PV.PurchaseReportPrintingSettings,
 * keyed by domain, optional third and document. The public LoadSettings and SaveSettings overloads
 * store the document id in _documentId and then hand off to the SettingsBaseDalService base
 * methods. The LoadDataBaseSettings and SaveDataBaseSettings overrides read that field instead of
 * taking a document parameter, so they act on whichever document was set last. Saving is an
 * upsert: an UPDATE runs first, and an INSERT follows when no row was changed. Each database call
 * runs in a TransactionScope that is completed only when the BusinessResult holds no violations.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Transactions;

namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    /// <summary>
    /// Settings data-access service for purchase report printing; it is stateful through
    /// _documentId, so one instance carries the document context between a public call and the
    /// overrides it reaches.
    /// </summary>
    public class PurchaseReportPrintingSettingsDalService : SettingsBaseDalService
    {
        #region PROPERTY

        /// <summary>
        /// Identifies this settings kind for synchronisation as
        /// SyncConcept.PurchaseReportPrintingSettings.
        /// </summary>
        public static SyncConcept SyncConcept => SyncConcept.PurchaseReportPrintingSettings;

        #endregion

        #region MEMBER
        /// <summary>
        /// Document whose settings the database overrides select and write; set only by the public
        /// LoadSettings and SaveSettings overloads and read by LoadDataBaseSettings and
        /// SaveDataBaseSettings. If the overrides are called directly, they use whatever value was
        /// stored last.
        /// </summary>
        private Guid _documentId = Guid.Empty;
        #endregion

        #region CONSTRUCTOR
        #endregion

        #region INTERFACE IDocumentSettingsDalService


        /// <summary>
        /// Charge les paramètres pour un document donné
        /// </summary>
        /// <param name="level"></param>
        /// <param name="documentId"></param>
        /// <param name="connect"></param>
        /// <returns></returns>
        public BusinessResult<PurchaseReportPrintingSettings> LoadSettings(PVContextLevel level, Guid documentId, Connect connect)
        {
            // Typed wrapper over the untyped overload: the returned SettingsBase is cast, and its
            // messages are merged into the typed result. A null result stays null through the
            // cast, but any other SettingsBase subtype would throw InvalidCastException.
            BusinessResult businessResult;
            var printingSettingsBase = new BusinessResult<PurchaseReportPrintingSettings>
            {
                Value = (PurchaseReportPrintingSettings)LoadSettings(level, documentId, connect, out businessResult)
            };
            // Copies the violations gathered by the inner load into the typed result, so callers
            // only need to inspect one object.
            printingSettingsBase.Merge(businessResult);
            return printingSettingsBase;
        }

        /// <summary>
        /// Charge les paramètres pour un document donné
        /// </summary>
        /// <param name="level"></param>
        /// <param name="documentId"></param>
        /// <param name="connect"></param>
        /// <param name="businessResult"></param>
        /// <returns></returns>
        public SettingsBase LoadSettings(PVContextLevel level, Guid documentId, Connect connect, out BusinessResult businessResult)
        {
            // Must be assigned before the base call, because the database overrides reached from
            // it filter on _documentId rather than on a parameter.
            _documentId = documentId;
            return base.LoadSettings(level, connect, out businessResult);
        }

        /// <summary>
        /// Sauvegarde les paramètres pour un document donné
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="level"></param>
        /// <param name="documentId"></param>
        /// <returns></returns>
        public BusinessResult SaveSettings(SettingsBase settings, PVContextLevel level, Guid documentId)
        {
            // Convenience form that turns the out parameter of the other overload into a return
            // value.
            BusinessResult businessResult;
            SaveSettings(settings, level, documentId, out businessResult);
            return businessResult;
        }

        /// <summary>
        /// Sauvegarde les paramètres pour un document donné
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="level"></param>
        /// <param name="documentId"></param>
        /// <param name="businessResult"></param>
        public void SaveSettings(SettingsBase settings, PVContextLevel level, Guid documentId, out BusinessResult businessResult)
        {
            // Same ordering as in the load path: the document id is stored first so that the
            // UPDATE and INSERT in SaveDataBaseSettings target this document.
            _documentId = documentId;
            base.SaveSettings(settings, level, out businessResult);
        }
        #endregion

        #region METHODES SURCHARGEES

        public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {
            // Passes the third ids, the table name and the SQL exception handler type to the base
            // DeleteSettings helper, which gets the typed entity and error analysis from the
            // generic arguments.
            DeleteSettings<PurchaseReportPrintingSettings, SqlDataExceptionHandler<PurchaseReportPrintingSettings>>(thirdIds, "PV.PurchaseReportPrintingSettings", connect, businessResult);
        }

        /// <summary>
        /// Chargement des settings pour tous les niveaux clients
        /// </summary>
        /// <param name="filterBase"></param>
        /// <param name="thirdId"></param>
        /// <param name="connect"></param>
        /// <param name="businessResult"></param>
        /// <returns></returns>
        public override SettingsBaseCollection LoadAllClientLevelsSettings(FilterBase filterBase, Guid? thirdId, Connect connect, out BusinessResult businessResult)
        {
            // These settings have no client-level variants here: the result is an empty collection
            // with an empty BusinessResult.
            businessResult = new BusinessResult();
            return new SettingsBaseCollection();
        }

        /// <summary>
        /// Enregistrement des settings pour tous les niveaux clients
        /// </summary>
        /// <param name="settingsBases"></param>
        /// <param name="connect"></param>
        /// <param name="businessResult"></param>
        public override void SaveAllClientLevelsSettings(SettingsBaseCollection settingsBases, Connect connect, out BusinessResult businessResult)
        {
            // Nothing is written; the out result is a fresh, empty BusinessResult.
            businessResult = new BusinessResult();
        }

        /// <summary>
        /// Charger les paramétres pour un niveau en base de données.
        /// </summary>
        /// <param name="thirdId"></param>
        /// <param name="domainId"></param>
        /// <param name="businessResult"></param>
        /// <returns></returns>
        public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            // Forwards to the overload that takes a param argument, passing null for it, and
            // merges that result's violations into the out result.
            BusinessResult<SettingsBase> result = LoadDataBaseSettings(level, null, thirdId, domainId, connect);
            businessResult.Merge(result);
            return result.Value;
        }

        /// <summary>
        /// Chargement des paramètres pour un niveau en base de données
        /// </summary>
        /// <param name="level"></param>
        /// <param name="thirdId"></param>
        /// <param name="domainId"></param>
        /// <param name="connect"></param>
        /// <returns></returns>
        public override BusinessResult<SettingsBase> LoadDataBaseSettings(PVContextLevel level, object param, Guid? thirdId, int domainId, Connect connect)
        {
            // Value stays null unless a matching row is read, so callers receive null when no
            // settings exist for the domain, third and document.
            BusinessResult<SettingsBase> businessResult = new BusinessResult<SettingsBase>();
            PurchaseReportPrintingSettings purchaseReportPrintingSettings = null;
            Connect connectLocal = null;
            // The scope option depends on the caller's connect. If the scope is disposed without
            // Complete, the transaction rolls back.
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);
                    string query = @"SELECT
                                            Id,
                                            PeriodKindId,
                                            ThirdId,
                                            StartingDate,
                                            EndingDate
                                    FROM
                                            PV.PurchaseReportPrintingSettings
                                    WHERE
                                            DomainId = @DomainId ";

                    // Picks the third filter. For example, with level THIRD and thirdId set, the
                    // query matches ThirdId = @ThirdId. With level THIRD but no thirdId, or with
                    // any other level, it matches rows whose ThirdId IS NULL.
                    if (level == PVContextLevel.THIRD && thirdId.HasValue)
                    {
                        query += " AND ThirdId = @ThirdId ";
                    }
                    else
                    {
                        query += " AND ThirdId IS NULL ";
                    }

                    // The document filter is always applied, so settings are never shared across
                    // documents.
                    query += " AND  DocumentId = @DocumentId ";

                    using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));

                        // Same condition as the WHERE clause, so @ThirdId is added only when the
                        // query references it.
                        if (level == PVContextLevel.THIRD && thirdId.HasValue)
                        {
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId.Value));
                        }

                        using (SqlDataReader dataReader = command.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                // A new object is built for each row, so if several rows match,
                                // the last one read is returned.
                                purchaseReportPrintingSettings = new PurchaseReportPrintingSettings();
                                purchaseReportPrintingSettings.SettingsId = SqlQueryService.GetGuidFromDataReader(dataReader, @"Id");
                                // DocumentId is not selected from the table; it is set from
                                // _documentId, which the WHERE clause already matched.
                                purchaseReportPrintingSettings.DocumentId = _documentId;
                                purchaseReportPrintingSettings.PeriodKindId = SqlQueryService.GetIntFromDataReader(dataReader, "PeriodKindId");
                                // Dates are read with DateTimeKind.Unspecified, and either column
                                // may be NULL.
                                purchaseReportPrintingSettings.StartingDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, @"StartingDate", DateTimeKind.Unspecified);
                                purchaseReportPrintingSettings.EndingDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, @"EndingDate", DateTimeKind.Unspecified);

                                // ThirdId is filled only on the third-level path; on the other
                                // path the rows have a NULL ThirdId, so the property is left at
                                // its default.
                                if (level == PVContextLevel.THIRD && thirdId.HasValue)
                                {
                                    purchaseReportPrintingSettings.ThirdId = SqlQueryService.GetGuidFromDataReader(dataReader, @"ThirdId");
                                }
                            }
                        }
                    }

                    // Completes the transaction only if no violation was recorded; nothing in the
                    // read loop adds one.
                    if (!businessResult.HasViolations())
                    {
                        scope.Complete();
                    }
                }
                catch (SqlException ex)
                {
                    (new SqlDataExceptionHandler<PurchaseReportPrintingSettings>()).Analyze(ex, businessResult);
                    // Returning from inside the using block disposes the scope without Complete,
                    // and Value remains null; the finally block still releases the connection.
                    return businessResult;
                }
                finally
                {
                    // Placed in finally so the local connection is handed back on success, after a
                    // handled SqlException and on any other exception.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            businessResult.Value = purchaseReportPrintingSettings;
            return businessResult;
        }

        /// <summary>
        /// Out-parameter form of the save; it just assigns the result of the returning overload.
        /// </summary>
        public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Connect connect, out BusinessResult businessResult)
        {
            businessResult = SaveDataBaseSettings(level, thirdId, domainId, settings, connect);
        }

        /// <summary>
        /// Enregistrement des paramètres pour un niveau en base de données
        /// </summary>
        /// <param name="thirdId"></param>
        /// <param name="domainId"></param>
        /// <param name="settings"></param>
        /// <param name="connect"></param>
        /// <returns></returns>
        public override BusinessResult SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Connect connect)
        {
            BusinessResult businessResult = new BusinessResult();
            // The cast throws InvalidCastException for any other settings type. A null settings
            // object gets through the cast but fails later, when its properties are read for the
            // parameters.
            PurchaseReportPrintingSettings purchaseReportPrintingSettings = (PurchaseReportPrintingSettings)settings;
            Connect connectLocal = null;
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                connectLocal = DalHelper.GetConnectLocal(connect);
                try
                {
                    int nbLine = 0;
                    string query = @"UPDATE PV.PurchaseReportPrintingSettings
                              SET   PeriodKindId = @PeriodKindId,
                                    StartingDate = @StartingDate,
                                    EndingDate = @EndingDate
                              WHERE DomainId = @DomainId ";

                    // Unlike the load, this filter depends only on thirdId and not on level. Any
                    // non-null thirdId targets that third's row, and a null thirdId targets the
                    // row with ThirdId IS NULL.
                    if (!thirdId.HasValue)
                    {
                        query += " AND ThirdId IS NULL ";
                    }
                    else
                    {
                        query += " AND ThirdId = @ThirdId ";
                    }

                    // The UPDATE is scoped to the current document, so other documents' rows for
                    // the same domain and third are untouched.
                    query += " AND  DocumentId = @DocumentId; ";

                    using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();

                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        // @ThirdId is always added, even when the query uses ThirdId IS NULL and
                        // never refers to it.
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@PeriodKindId", purchaseReportPrintingSettings.PeriodKindId));
                        command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", purchaseReportPrintingSettings.StartingDate));
                        command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", purchaseReportPrintingSettings.EndingDate));

                        try
                        {
                            // nbLine receives the number of rows the UPDATE changed; it decides
                            // below whether an INSERT is needed.
                            nbLine = command.ExecuteNonQuery();
                        }
                        catch (SqlException ex)
                        {
                            (new SqlDataExceptionHandler<PurchaseReportPrintingSettings>()).Analyze(ex, businessResult);
                        }
                    }

                    // A count of zero means no row exists for this domain, third and document, so
                    // one is inserted with the settings' SettingsId as Id. If the UPDATE raised a
                    // SqlException, nbLine is still 0, so the INSERT is attempted as well, but the
                    // recorded violation keeps the scope from completing.
                    if (nbLine == 0)
                    {
                        query = @"INSERT INTO PV.PurchaseReportPrintingSettings(Id, ThirdId, DomainId, DocumentId, PeriodKindId, StartingDate, EndingDate)
                                        VALUES(@Id, @ThirdId, @DomainId, @DocumentId, @PeriodKindId, @StartingDate, @EndingDate);";

                        using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", purchaseReportPrintingSettings.SettingsId));
                            // The nullable parameter lets the inserted row carry a NULL ThirdId
                            // when no third is given, matching the IS NULL filter that the UPDATE
                            // and the load use.
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                            // The INSERT takes DocumentId from _documentId, like the UPDATE, so a
                            // later UPDATE finds this row.
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@PeriodKindId", purchaseReportPrintingSettings.PeriodKindId));
                            command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", purchaseReportPrintingSettings.StartingDate));
                            command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", purchaseReportPrintingSettings.EndingDate));

                            try
                            {
                                // SQL errors from the INSERT, such as a duplicate Id, are analysed
                                // into businessResult rather than thrown.
                                command.ExecuteNonQuery();
                            }
                            catch (SqlException ex)
                            {
                                (new SqlDataExceptionHandler<PurchaseReportPrintingSettings>()).Analyze(ex, businessResult);
                            }
                        }
                    }

                    // Any violation recorded by the UPDATE or the INSERT leaves the scope
                    // uncompleted, so both writes roll back together.
                    if (!businessResult.HasViolations())
                    {
                        scope.Complete();
                    }
                }
                catch (SqlException ex)
                {
                    (new SqlDataExceptionHandler<PurchaseReportPrintingSettings>()).Analyze(ex, businessResult);
                }
                finally
                {
                    // Runs whether the save succeeded or not, so the connection obtained before
                    // the try is always passed to DisposeConnectLocal.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            // Errors are reported only through the returned BusinessResult; callers must check it
            // for violations.
            return businessResult;
        }

        #endregion
    }
}
