/*
 * Stores and reads the IsProvisional flag of PV.PERPrintingSettings per domain, document and
 * third, with a NULL ThirdId for the row not tied to a cultivator. The public SaveSettings and
 * LoadSettings overloads put the document in _documentId before delegating to the base class, and
 * LoadDataBaseSettings and SaveDataBaseSettings read it from there. The two overrides manage their
 * own TransactionScope and local connection through DalHelper and bind parameters through
 * SqlQueryService. They pass each caught SqlException to SqlDataExceptionHandler.Analyze with the
 * business result, and complete the scope only when that result has no violations. Saving updates
 * first and inserts when no row was updated.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Settings;
using System;
using System.Collections.Generic;
using System.Transactions;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System.Data.Common;

namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    /// <summary>
    /// Service d'accès aux données pour les paramètres d'impressions du PER.
    /// </summary>
    public class PERPrintingSettingsDalService : SettingsBaseDalService
    {
        /// <summary>
        /// Document used by every query of this instance; written by the public overloads and read
        /// by the overrides, so it keeps the last value set and is Guid.Empty before any call.
        /// </summary>
        private Guid _documentId = Guid.Empty;
        /// <summary>
        /// Chargement des paramètres stockés dans la structure PERPrintingSettings.
        /// </summary>
        /// <param name="level">Niveau de chargement.</param>
        /// <param name="documentId">Identifiant du document.</param>
        /// <param name="connect">Connexion vers les données.</param>
        /// <param name="businessResult">Résultat du métier de l'opération.</param>
        public SettingsBase LoadSettings(PVContextLevel level, Guid documentId, Progiciel.Data.Connect connect, out BusinessResult businessResult)
        {
            _documentId = documentId;
            return base.LoadSettings(level, connect, out businessResult);
        }

        /// <summary>
        /// Enregistrement des paramètres stockés dans la structure PERPrintingSettings.
        /// </summary>
        /// <param name="settings">Paramètres PER à sauvegarder.</param>
        /// <param name="level">Niveau d'enregistrement.</param>
        /// <param name="documentId">Identifiant du document.</param>
        /// <param name="businessResult">Résultat du métier de l'opération.</param>
        public void SaveSettings(SettingsBase settings, PVContextLevel level, Guid documentId, out BusinessResult businessResult)
        {
            _documentId = documentId;
            base.SaveSettings(settings, level, out businessResult);
        }

        /// <param name="thirdIds">La liste d'Id des agriculteurs.</param>
        /// <param name="connect">La connexion vers la base de données.</param>
        /// <param name="businessResult">Le résultat de l'opération.</param>
        public override void Delete(List<Guid> thirdIds, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            // Deletion uses the base DeleteSettings with this table name and the PER settings
            // type.
            base.DeleteSettings<PERPrintingSettings, Common.DalTools.SqlDataExceptionHandler<PERPrintingSettings>>(thirdIds, "PV.PERPrintingSettings", connect, businessResult);
        }

        /// <summary>
        /// Always throws NotSupportedException, as does SaveAllClientLevelsSettings below.
        /// </summary>
        public override SettingsBaseCollection LoadAllClientLevelsSettings(FilterBase filterBase, Guid? thirdId, Progiciel.Data.Connect connect, out BusinessResult businessResult)
        {
            throw new NotSupportedException();
        }

        public override void SaveAllClientLevelsSettings(SettingsBaseCollection settingsBases, Progiciel.Data.Connect connect, out BusinessResult businessResult)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the PER settings for the domain and document, filtered on the third at the
        /// Cultivator level with a thirdId and on the ThirdId IS NULL row otherwise. Null comes
        /// back when no row matches or when a SqlException was caught.
        /// </summary>
        public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, Progiciel.Data.Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            PERPrintingSettings perPrintingSettings = null;

            Progiciel.Data.Connect connectLocal = null;
            // Unless Complete is reached, disposing the TransactionScope rolls back what ran
            // inside it; the scope option is derived from the caller's connect by DalHelper.
            using (TransactionScope transactionScope = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    // Taken inside the try, so the finally block hands it to
                    // DalHelper.DisposeConnectLocal together with the caller's connect even when
                    // the query fails.
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    string query = @"SELECT
                                            Id,
                                            ThirdId,
                                            IsProvisional
                                    FROM
                                            PV.PERPrintingSettings
                                    WHERE
                                            DomainId = @DomainId ";

                    // The same condition guards the query text, the @ThirdId parameter and the
                    // ThirdId read below, so they stay in step: level Cultivator with a thirdId
                    // gives AND ThirdId = @ThirdId, while any other level gives AND ThirdId IS
                    // NULL even when a thirdId is passed.
                    if (level == PVContextLevel.Cultivator && thirdId.HasValue)
                    {
                        query += " AND ThirdId = @ThirdId ";
                    }
                    else
                    {
                        query += " AND ThirdId IS NULL ";
                    }

                    query += " AND  DocumentId = @DocumentId ";

                    using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                    {
                        // Clearing first makes the command carry only the parameters added below.
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));

                        if (level == PVContextLevel.Cultivator && thirdId.HasValue)
                        {
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", thirdId.Value));
                        }
                        using (SqlDataReader dataReader = command.ExecuteReader())
                        {
                            // Each row overwrites the previous object, so with several matches the
                            // last row read wins.
                            while (dataReader.Read())
                            {
                                perPrintingSettings = new PERPrintingSettings();
                                perPrintingSettings.SettingsId = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                                perPrintingSettings.DocumentId = _documentId;
                                perPrintingSettings.IsProvisional = SqlQueryService.GetBoolFromDataReader(dataReader, "IsProvisional");

                                // ThirdId is filled only when the row was filtered by third; for
                                // the NULL-third row it is left unset.
                                if (level == PVContextLevel.Cultivator && thirdId.HasValue)
                                {
                                    perPrintingSettings.ThirdId = SqlQueryService.GetGuidFromDataReader(dataReader, "ThirdId");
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
                    // The exception is analysed into businessResult and null is returned; the
                    // scope is left uncompleted and the finally block still releases the local
                    // connection.
                    var sqlException = new SqlDataExceptionHandler<PERPrintingSettings>();
                    sqlException.Analyze(ex, businessResult);
                    return null;
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            return perPrintingSettings;
        }

        /// <summary>
        /// Upsert of one row: the update is tried first and, when it changes no row, an insert
        /// using the settings' SettingsId as Id follows. Both run in one TransactionScope that is
        /// completed only when businessResult has no violations.
        /// </summary>
        public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Progiciel.Data.Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            PERPrintingSettings perPrintingSettings = (PERPrintingSettings)settings;
            int rowsCount = 0;
            Progiciel.Data.Connect connectLocal = null;
            using (TransactionScope transactionScope = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                // Obtained before the try, so the finally that disposes it covers only what
                // follows.
                connectLocal = DalHelper.GetConnectLocal(connect);
                try
                {
                    string query = @"UPDATE PV.PERPrintingSettings
                              SET   IsProvisional = @IsProvisional
                              WHERE DomainId = @DomainId ";

                    // As in the Canada GAP service, the update filters on ThirdId whenever a third
                    // is supplied, whatever the level.
                    if (!thirdId.HasValue)
                    {
                        query += " AND ThirdId IS NULL ";
                    }
                    else
                    {
                        query += $" AND ThirdId = @ThirdId ";
                    }

                    query += " AND  DocumentId = @DocumentId; ";

                    using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        // @ThirdId is bound on every call through the nullable helper, also when
                        // the query text uses ThirdId IS NULL and does not refer to it.
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsProvisional", perPrintingSettings.IsProvisional));
                        // Errors are caught per command: a failed update leaves rowsCount at 0, so
                        // the insert below is still tried. Each failure is recorded in
                        // businessResult, which then keeps the scope from completing.
                        try
                        {
                            rowsCount = command.ExecuteNonQuery();
                        }
                        catch (SqlException ex)
                        {
                            var sqlException = new SqlDataExceptionHandler<PERPrintingSettings>();
                            sqlException.Analyze(ex, businessResult);
                        }
                    }
                    // Zero affected rows, for example on the first save for this domain, third and
                    // document, leads to the insert.
                    if (rowsCount == 0)
                    {
                        query = @"INSERT INTO PV.PERPrintingSettings(Id, ThirdId, DomainId, DocumentId, IsProvisional)
                                        VALUES(@Id, @ThirdId, @DomainId, @DocumentId, @IsProvisional);";

                        using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", perPrintingSettings.SettingsId));
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                            // The insert takes DocumentId from the field set by SaveSettings,
                            // like the update.
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));
                            command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsProvisional", perPrintingSettings.IsProvisional));
                            try
                            {
                                command.ExecuteNonQuery();
                            }
                            catch (SqlException ex)
                            {
                                var sqlException = new SqlDataExceptionHandler<PERPrintingSettings>();
                                sqlException.Analyze(ex, businessResult);
                            }
                        }
                    }

                    // A violation recorded by either command leaves the scope uncompleted, so
                    // neither the update nor the insert is committed.
                    if (!businessResult.HasViolations())
                    {
                        transactionScope.Complete();
                    }
                }
                catch (SqlException ex)
                {
                    // Catches SqlExceptions raised outside the per-command handlers, such as while
                    // creating a command, and records them the same way; the scope is not
                    // completed on this path.
                    var sqlException = new SqlDataExceptionHandler<PERPrintingSettings>();
                    sqlException.Analyze(ex, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }
    }
}
