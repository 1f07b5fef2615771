/*
 * Loads and saves the printing settings in PV.NFluxDeclarationPrintingSettings (period kind, start
 * and end dates) for one document and domain, and for either one third party or the row with a
 * NULL ThirdId. The public LoadSettings and SaveSettings store the document id in a field and then
 * call the inherited overloads, and the overridden database methods read that field. Those methods
 * get a local connection from DalHelper and run plain SqlCommands inside a TransactionScope. They
 * pass each SqlException to SqlDataExceptionHandler, which records it in the BusinessResult, and
 * complete the scope only when no violation was recorded. Saving runs an update and inserts when
 * it changed no row.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    /// <summary>
    /// An instance keeps the current document in _documentId between calls, so each LoadSettings or
    /// SaveSettings call replaces the id that later database calls use.
    /// </summary>
    public class NFluxDeclarationPrintingSettingsDalService : SettingsBaseDalService
    {
        #region Fields

        /// <summary>
        /// Document whose row the queries select, update and insert; set by the public LoadSettings
        /// and SaveSettings.
        /// </summary>
        private Guid _documentId = Guid.Empty;

        #endregion Fields

        /// <summary>
        /// Charge les paramètres qui sont stockés dans la base donnée
        /// </summary>
        /// <param name="level">Niveau de paramétrage</param>
        /// <param name="documentId">Id du document </param>
        /// <param name="connect">Connexion</param>
        /// <returns>Paramètres</returns>
        public SettingsBase LoadSettings(PVContextLevel level, Guid documentId, Connect connect, out BusinessResult businessResult)
        {
            // Stored before the inherited load runs, because LoadDataBaseSettings filters on this
            // field rather than on a parameter.
            _documentId = documentId;
            return this.LoadSettings(level, connect, out businessResult);
        }

        /// <summary>
        /// Sauvegarde les paramètres dans la base donnée
        /// </summary>
        /// <param name="settings">Paramètres que l'on souhaite stocker</param>
        /// <param name="level">Niveau de paramétrage</param>
        /// <param name="documentId">Id du document </param>
        /// <param name="connect">Connexion</param>
        /// <param name="businessResult">Liste des étentuels incohérences</param>
        public void SaveSettings(SettingsBase settings, PVContextLevel level, Guid documentId, out BusinessResult businessResult)
        {
            // Must be set before the inherited save, since SaveDataBaseSettings binds @DocumentId
            // from this field for both the update and the insert.
            _documentId = documentId;
            this.SaveSettings(settings, level, out businessResult);
        }

        /// <summary>
        /// Supprime l'ensemble des paramètres chargés en base pour les tiers donnés
        /// </summary>
        /// <param name="thirdIds">Idenfitiants des tiers dont on doit supprimer les paramètres</param>
        /// <param name="connect">Connexion</param>
        /// <param name="businessResult">Liste des éventuels erreurs</param>
        public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {
            // Deleting by third party is left to the inherited DeleteSettings, with the generic
            // SqlDataExceptionHandler for this settings type and the table name.
            this.DeleteSettings<NFluxDeclarationPrintingSettings, SqlDataExceptionHandler<NFluxDeclarationPrintingSettings>>(thirdIds, "PV.NFluxDeclarationPrintingSettings", connect, businessResult);
        }

        #region DataBase

        /// <summary>
        /// Charge les paramètres Base un niveau donné
        /// </summary>
        /// <param name="level">Niveau</param>
        /// <param name="thirdId">Tier</param>
        /// <param name="domainId">Domaine</param>
        /// <param name="connect">Connexion</param>
        /// <param name="businessResult">Liste des erreurs obtenues lors du chargement</param>
        /// <returns>Paramètres chargés</returns>
        public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            // Declared outside the try so the finally block can pass it to DisposeConnectLocal
            // together with the caller's connect, even when the read fails.
            Connect localConnect = null;
            SqlCommand sqlCommand;
            NFluxDeclarationPrintingSettings settings = null;

            // The scope option is derived from the caller's connect by DalHelper; a scope that is
            // disposed without Complete does not commit.
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    localConnect = DalHelper.GetConnectLocal(connect);

                    string selectCommand = @"SELECT
                                            Id,
                                            PeriodKindId,
                                            ThirdId,
                                            StartingDate,
                                            EndingDate
                                    FROM
                                            PV.NFluxDeclarationPrintingSettings
                                    WHERE
                                            DomainId = @DomainId ";

                    // Only a Third-level load that also has a third id reads that third party's
                    // row; every other level, and Third with a null id, reads the row whose
                    // ThirdId is NULL.
                    if (level == PVContextLevel.Third && thirdId.HasValue)
                    {
                        selectCommand += " AND ThirdId = @ThirdId ";
                    }
                    else
                    {
                        selectCommand += " AND ThirdId IS NULL ";
                    }

                    // The DocumentId filter is appended after the ThirdId clause; the leading
                    // spaces keep the appended keywords separate from the text before them.
                    selectCommand += " AND  DocumentId = @DocumentId ";

                    using (sqlCommand = localConnect.CreateSqlCommand(selectCommand))
                    {
                        sqlCommand.Parameters.Clear();
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));

                        if (level == PVContextLevel.Third && thirdId.HasValue)
                        {
                            // Added under the same test as the query text, so @ThirdId exists
                            // exactly when the text references it.
                            sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId.Value));
                        }

                        using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
                        {
                            // Each row builds a new settings object, so the last matching row
                            // wins; with no row, settings stays null and null is returned.
                            while (sqlDataReader.Read())
                            {
                                settings = new();
                                settings.SettingsId = SqlQueryService.GetGuidFromDataReader(sqlDataReader, "Id");
                                settings.DocumentId = this._documentId;
                                settings.PeriodKindId = SqlQueryService.GetIntFromDataReader(sqlDataReader, "PeriodKindId");
                                settings.StartingDate = SqlQueryService.GetNullableDateFromDataReader(sqlDataReader, "StartingDate");
                                settings.EndingDate = SqlQueryService.GetNullableDateFromDataReader(sqlDataReader, "EndingDate");

                                // ThirdId is copied only when a third party's row was requested;
                                // for the row with a NULL ThirdId, settings.ThirdId is left unset.
                                if (level == PVContextLevel.Third && thirdId.HasValue)
                                {
                                    settings.ThirdId = SqlQueryService.GetGuidFromDataReader(sqlDataReader, "ThirdId");
                                }
                            }
                        }
                    }

                    // The scope is completed only when businessResult holds no violation.
                    if (!businessResult.HasViolations())
                    {
                        scope.Complete();
                    }
                }
                catch (SqlException exception)
                {
                    // A SqlException anywhere in the read is recorded in businessResult and null
                    // is returned; the finally block still releases the local connection, and the
                    // scope is disposed without Complete.
                    new SqlDataExceptionHandler<NFluxDeclarationPrintingSettings>().Analyze(exception, businessResult);
                    return null;

                }
                finally
                {
                    DalHelper.DisposeConnectLocal(localConnect, connect);
                }
            }

            return settings;
        }

        /// <summary>
        /// Sauvegarde les paramètres Base pour un niveau et un tier donné
        /// </summary>
        /// <param name="level">Niveau</param>
        /// <param name="thirdId">Tier</param>
        /// <param name="domainId">Domaine</param>
        /// <param name="settings">Paramètres à sauvegarder</param>
        /// <param name="connect">Connexion</param>
        /// <param name="businessResult">businessResult</param>
        public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            NFluxDeclarationPrintingSettings nFluxDeclarationPrintingSettings = (NFluxDeclarationPrintingSettings)settings;
            Connect localConnect = null;
            // Starts at zero, so a failed update whose exception is caught below leaves it at zero
            // and the insert is attempted next.
            int rowUpdated = 0;

            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                // Taken before entering the try, so the catch and finally below cover only what
                // follows.
                localConnect = DalHelper.GetConnectLocal(connect);

                try
                {
                    String updateCommand = @"UPDATE PV.NFluxDeclarationPrintingSettings
                              SET   PeriodKindId = @PeriodKindId,
                                    StartingDate = @StartingDate,
                                    EndingDate = @EndingDate
                              WHERE DomainId = @DomainId ";

                    // The target row depends on thirdId alone; level is not checked here, unlike
                    // in the load.
                    if (!thirdId.HasValue)
                    {
                        updateCommand += " AND ThirdId IS NULL ";
                    }
                    else
                    {
                        updateCommand += " AND ThirdId = @ThirdId ";
                    }

                    updateCommand += " AND  DocumentId = @DocumentId; ";

                    using (SqlCommand sqlCommand = localConnect.CreateSqlCommand(updateCommand))
                    {
                        sqlCommand.Parameters.Clear();
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        // Always bound, also when the text uses IS NULL and does not reference
                        // @ThirdId.
                        sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@PeriodKindId", nFluxDeclarationPrintingSettings.PeriodKindId));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", nFluxDeclarationPrintingSettings.StartingDate));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", nFluxDeclarationPrintingSettings.EndingDate));

                        // An update failure is caught here and recorded in businessResult without
                        // leaving the method; rowUpdated then stays 0 and the insert is attempted.
                        try
                        {
                            rowUpdated = sqlCommand.ExecuteNonQuery();
                        }
                        catch (SqlException exception)
                        {
                            new SqlDataExceptionHandler<NFluxDeclarationPrintingSettings>().Analyze(exception, businessResult);
                        }
                    }

                    // Update-then-insert: zero rows updated means no row exists yet for this
                    // domain, third party and document, so one is created with the settings'
                    // SettingsId as Id. Example: a first save inserts, and a second save with the
                    // same keys updates one row and skips this block.
                    if (rowUpdated == 0)
                    {
                        updateCommand = @"INSERT INTO PV.NFluxDeclarationPrintingSettings(Id, ThirdId, DomainId, DocumentId, PeriodKindId, StartingDate, EndingDate)
                                        VALUES(@Id, @ThirdId, @DomainId, @DocumentId, @PeriodKindId, @StartingDate, @EndingDate);";

                        using (SqlCommand sqlCommand = localConnect.CreateSqlCommand(updateCommand))
                        {
                            sqlCommand.Parameters.Clear();
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", nFluxDeclarationPrintingSettings.SettingsId));
                            // Bound through the nullable-Guid helper with thirdId as it is, so one
                            // INSERT text serves both the third-party row and the row without one.
                            sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                            // The insert takes DocumentId from _documentId, like the update, so
                            // the row is inserted under the document the update searched for.
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@PeriodKindId", nFluxDeclarationPrintingSettings.PeriodKindId));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", nFluxDeclarationPrintingSettings.StartingDate));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", nFluxDeclarationPrintingSettings.EndingDate));

                            try
                            {
                                // An insert failure is also caught locally and recorded in
                                // businessResult, so control still reaches the completion check
                                // below.
                                sqlCommand.ExecuteNonQuery();
                            }
                            catch (SqlException exception)
                            {
                                new SqlDataExceptionHandler<NFluxDeclarationPrintingSettings>().Analyze(exception, businessResult);
                            }
                        }
                    }

                    // A violation recorded by either inner catch keeps the scope from completing,
                    // so a failed update followed by a successful insert still leaves the scope
                    // uncompleted.
                    if (!businessResult.HasViolations())
                    {
                        scope.Complete();
                    }
                }
                catch (SqlException exception)
                {
                    // Handles SqlExceptions raised outside the two inner try blocks; the scope is
                    // then not completed.
                    new SqlDataExceptionHandler<NFluxDeclarationPrintingSettings>().Analyze(exception, businessResult);
                }
                finally
                {
                    // Runs on success and on a caught SqlException alike, handing both the local
                    // and the caller's connection to DalHelper.
                    DalHelper.DisposeConnectLocal(localConnect, connect);
                }
            }
        }

        #endregion DataBase
    }
}
