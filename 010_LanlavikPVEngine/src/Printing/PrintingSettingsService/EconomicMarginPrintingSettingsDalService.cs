/*
 * Reads and writes the economic-margin printing settings held in
 * PV.EconomicMarginPrintingSettings, where a row is keyed by domain, an optional third party and a
 * document. LoadSettings and SaveSettings store the document id in a field and then call the base
 * class, whose calls take no document id; the overridden database methods read that field to scope
 * their SQL. Each database method opens a TransactionScope, gets a local connection from the
 * caller's Connect, records SqlExceptions in a BusinessResult and completes the scope only when no
 * violation was recorded. The all-levels load and save are driven by the current SyncAction and
 * the SyncConcept exposed here.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System.Transactions;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.ServiceModel;

#endregion

namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    /// <summary>
    /// Implémentation de la classe de service d'accès aux settings EconomicMarginPrinting avec SQL Server.
    /// </summary>
    public class EconomicMarginPrintingSettingsDalService : SettingsBaseDalService
    {
        #region Champs
        /// <summary>
        /// Id du document courant
        /// </summary>
        private Guid _documentId = Guid.Empty;
        #endregion

        #region Propriétés
        /// <summary>
        /// Gets la synchro concept de l'entité
        /// </summary>        
        public static SyncConcept SyncConcept { get { return SyncConcept.PrintingEconomicMargin; } }
        #endregion

        #region Méthodes
        /// <summary>
        /// Implémentation de la méthode pour charger les settings d'une entité.
        /// </summary>
        /// <param name="level">Définit le niveau de la persistance des droits</param>
        /// <param name="documentId">Id du document</param>
        /// <param name="connect">Objet connect</param>
        /// <param name="businessResult">Résultat de l'action</param>
        /// <returns>Objet EconomicMarginPrintingSettings</returns>
#pragma warning disable CA1725 //naming convention
        public SettingsBase LoadSettings(PVContextLevel level, Guid documentId, Connect connect, out BusinessResult businessResult)
        {
            // The base call has no document parameter, so the id is passed through _documentId for
            // LoadDataBaseSettings to read. The field keeps this value after the call, so later
            // calls on the same instance reuse it until it is set again.
            _documentId = documentId;
            // Whatever the base returns, including null when no row matched, is handed back
            // unchanged.
            return base.LoadSettings(level, connect, out businessResult);
        }
        /// <summary>
        /// Implémentation de la méthode pour sauver les settings d'une entité.
        /// </summary>
        /// <param name="settings">Objet EconomicMarginPrintingSettings</param>
        /// <param name="level">Définit le niveau de la persistance des droits</param>
        /// <param name="documentId">Id du document</param>
        /// <param name="businessResult">Résultat de l'action</param>
        public void SaveSettings(SettingsBase settings, PVContextLevel level, Guid documentId, out BusinessResult businessResult)
        {
            // Same hand-off as in LoadSettings: SaveDataBaseSettings takes its DocumentId from
            // this field, not from the settings object.
            _documentId = documentId;
            // The settings object is passed on as is; SaveDataBaseSettings casts it to
            // EconomicMarginPrintingSettings, so any other SettingsBase subtype makes that cast
            // throw InvalidCastException.
            base.SaveSettings(settings, level, out businessResult);
        }
        /// <summary>
        /// Implémentation de la méthode pour charger les settings d'une entité dans la base de données.
        /// </summary>
        /// <param name="level">Définit le niveau de la persistance des droits</param>
        /// <param name="thirdId">Id Tiers</param>
        /// <param name="domainId">ID du domaine</param>
        /// <param name="connect">Objet connect</param>
        /// <param name="businessResult">Résultat de l'action</param>
        /// <returns>Objet EconomicMarginPrintingSettings</returns>
        public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, Connect connect, out BusinessResult businessResult)
        {
            // A fresh result is created on every call, so violations from earlier calls are never
            // carried over.
            businessResult = new BusinessResult();
            // Stays null when no row matches, which is what the method returns in that case.
            EconomicMarginPrintingSettings settings = null;
            // Kept outside the try so the finally block can pass it to DisposeConnectLocal even
            // when GetConnectLocal or the query fails.
            Connect connectLocal = null;
            using TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect));
            // Only SqlException is caught below; any other exception leaves the method after the
            // finally runs, and the scope is disposed without Complete.
            try
            {
                connectLocal = DalHelper.GetConnectLocal(connect);
                string sqlQuery =   "SELECT\r\n" +
                                    "      Id,\r\n" +
                                    "      AmountKindId,\r\n" +
                                    "      DecimalFormatId\r\n" +
                                    "FROM\r\n" +
                                    "      PV.EconomicMarginPrintingSettings\r\n" +
                                    "WHERE\r\n" +
                                    "      DomainId = @DomainId ";

                // A third-party row is looked up only at Client level with a thirdId. Any other
                // level, or a null thirdId, reads the shared row whose ThirdId is NULL. For
                // example, level Client with thirdId null reads the shared row.
                if (level == PVContextLevel.Client && thirdId != null)
                {
                    sqlQuery += " AND ThirdId = @ThirdId ";
                }
                else
                {
                    sqlQuery += " AND ThirdId IS NULL ";
                }

                // The document filter always applies, using _documentId as set by LoadSettings.
                sqlQuery += " AND  DocumentId = @DocumentId ";

                using (SqlCommand command = connectLocal.CreateSqlCommand(sqlQuery))
                {
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                    // The document comes from the field, not from a parameter of this method.
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));

                    // This must match the condition used to build the SQL text, so that @ThirdId
                    // is supplied exactly when the query refers to it.
                    if (level == PVContextLevel.Client && thirdId != null)
                    {
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId.Value));
                    }
                    using (SqlDataReader dataReader = command.ExecuteReader())
                    {
                        // If several rows match, each one replaces the previous object, so the
                        // last row read is returned.
                        while (dataReader.Read())
                        {
                            settings = new EconomicMarginPrintingSettings();
                            settings.SettingsId = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                            // The row's own DocumentId is not selected; the object is stamped with
                            // the id it was filtered on.
                            settings.DocumentId = _documentId;
                            settings.AmountKindId = SqlQueryService.GetIntFromDataReader(dataReader, "AmountKindId");
                            // ThirdId is set only on the client-level path; for shared rows it
                            // keeps its default value.
                            if (level == PVContextLevel.Client && thirdId != null)
                            {
                                settings.ThirdId = thirdId.Value;
                            }

                            // The stored integer is cast straight to the enum with no range check,
                            // so a value with no named member is kept as is.
                            settings.DecimalFormatId = (Lanlavik.PV.Common.Economic.DecimalFormatEconomicPrinting)SqlQueryService.GetIntFromDataReader(dataReader, "DecimalFormatId");                           
                        }
                    }
                }
                // TransactionScope commits only when Complete is called before disposal; otherwise
                // disposal rolls back the ambient transaction.
                if (!businessResult.HasViolations())
                {
                    ts.Complete();
                }
            }
            catch (SqlException sqlEx)
            {
                // The SQL error is turned into violations on businessResult, and null is returned
                // instead of a partial object.
                new SqlDataExceptionHandler<EconomicMarginPrintingSettings>().Analyze(sqlEx, businessResult);
                return null;
            }
            finally
            {
                // Releases the local connection; how it treats a connection owned by the caller's
                // Connect is decided inside DalHelper.
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }
            return settings;
        }
        /// <summary>
        /// Implémentation de la méthode pour sauver les settings d'une entité dans la base de données.
        /// </summary>
        /// <param name="level">Définit le niveau de la persistance des droits</param>
        /// <param name="thirdId">Id Tiers</param>
        /// <param name="domainId">ID du domaine</param>
        /// <param name="settings">Objet EconomicMarginPrintingSettings</param>
        /// <param name="connect">Objet connect</param>
        /// <param name="businessResult">Résultat de l'action</param>
#pragma warning restore CA1725 //naming convention
        public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            // Direct cast: a settings object of another type throws InvalidCastException here,
            // before any SQL runs.
            EconomicMarginPrintingSettings settingsEx = (EconomicMarginPrintingSettings)settings;
            Connect connectLocal = null;
            // Stays 0 when the UPDATE matches no row or throws, and either case leads to the
            // INSERT below.
            int rowAffected = 0;
            using TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect));
            // Unlike in the load methods, the connection is obtained before the try block.
            connectLocal = DalHelper.GetConnectLocal(connect);
            try
            {
                string sqlQuery = "UPDATE PV.EconomicMarginPrintingSettings\r\n" +
                                  "      SET   AmountKindId = @AmountKindId,\r\n" +
                                  "            DecimalFormatId = @DecimalFormatId\r\n" +
                                  "      WHERE DomainId = @DomainId ";

                // Unlike the load, the row is chosen only by whether thirdId has a value; level is
                // not consulted here.
                if (!thirdId.HasValue)
                {
                    sqlQuery += " AND ThirdId IS NULL ";
                }
                else
                {
                    sqlQuery += " AND ThirdId = @ThirdId ";
                }

                // The UPDATE targets the row for this domain, third-party level and _documentId;
                // it never matches on the row Id.
                sqlQuery += " AND  DocumentId = @DocumentId; ";

                using (SqlCommand command = connectLocal.CreateSqlCommand(sqlQuery))
                {
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                    // @ThirdId is added whether or not the query text uses it; when thirdId is
                    // null the query tests ThirdId IS NULL instead.
                    command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@AmountKindId", settingsEx.AmountKindId));
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@DecimalFormatId", (int)settingsEx.DecimalFormatId));

                    try
                    {
                        // The returned row count decides between update and insert: 1 keeps the
                        // updated row, 0 goes on to insert a new one.
                        rowAffected = command.ExecuteNonQuery();
                    }
                    catch (SqlException sqlEx)
                    {
                        // The error is recorded but not rethrown, so rowAffected stays 0 and the
                        // INSERT is still attempted.
                        new SqlDataExceptionHandler<EconomicMarginPrintingSettings>().Analyze(sqlEx, businessResult);
                    }
                }
                // Works as an upsert. For example, with no stored row for domain 5, no third party
                // and document D, the UPDATE affects 0 rows and a row is inserted with the
                // settings' SettingsId, a NULL ThirdId, domain 5 and document D.
                if (rowAffected == 0)
                {
                    sqlQuery = "INSERT INTO PV.EconomicMarginPrintingSettings(Id, ThirdId, DomainId, DocumentId, AmountKindId, DecimalFormatId)\r\n" +
                               "                VALUES(@Id, @ThirdId, @DomainId, @DocumentId, @AmountKindId, @DecimalFormatId);";
                    using (SqlCommand command = connectLocal.CreateSqlCommand(sqlQuery))
                    {
                        command.Parameters.Clear();
                        // The INSERT uses the settings' own SettingsId and, like the UPDATE,
                        // _documentId.
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", settingsEx.SettingsId));
                        // A null thirdId is written as a NULL ThirdId, which is the shared row the
                        // load finds at non-client levels.
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@AmountKindId", settingsEx.AmountKindId));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DecimalFormatId", (int)settingsEx.DecimalFormatId));

                        try
                        {
                            command.ExecuteNonQuery();
                        }
                        catch (SqlException sqlEx)
                        {
                            // An insert failure, such as a key conflict on Id, is recorded and
                            // stops the scope from being completed.
                            new SqlDataExceptionHandler<EconomicMarginPrintingSettings>().Analyze(sqlEx, businessResult);
                        }
                    }
                }
                // Any violation from either statement means the transaction is rolled back, so a
                // failed UPDATE followed by a successful INSERT still leaves nothing saved.
                if (!businessResult.HasViolations())
                {
                    ts.Complete();
                }
            }
            catch (SqlException sqlEx)
            {
                new SqlDataExceptionHandler<EconomicMarginPrintingSettings>().Analyze(sqlEx, businessResult);
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }
        }
        /// <summary>
        /// Implémentation de la méthode pour charger les settings pour tous les niveaux dans la base de données.
        /// </summary>
        /// <param name="filterBase">Filtre utilisé pour récupérer les paramètres de toutes les entités</param>
        /// <param name="thirdId">Id du tiers</param>
        /// <param name="connect">Objet connect</param>
        /// <param name="businessResult">Résultat de l'action</param>
        /// <returns>Liste d'objet EconomicMarginPrintingSettings</returns>
        public override SettingsBaseCollection LoadAllClientLevelsSettings(FilterBase filterBase, Guid? thirdId, Connect connect, out BusinessResult businessResult)
        {
            //contrôles des filtres
            ParameterHelper.CheckNullParameter(filterBase, "filterBase");
            // The check receives only a boolean saying whether the filter level is
            // PrintingEconomicMargin.
            SyncSqlQueryService.CheckSyncNullParameter(filterBase.FilterInfoLevels == FilterInfoLevels.PrintingEconomicMargin);

            businessResult = new BusinessResult();
            SettingsBaseCollection res = new SettingsBaseCollection();
            EconomicMarginPrintingSettings settings = null;
            Connect connectLocal = null;
            // The domain comes from the ambient service context, not from a parameter.
            int domainId = ServiceContext.Current.DomainId;
            // Read once before the query; it selects the sync special case below.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();
            using TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect));
            try
            {
                connectLocal = DalHelper.GetConnectLocal(connect);
                // The @SELECT, @FROM and @WHERE markers are part of the text handed to
                // SqlQueryService.CompleteQuery before the command runs.
                string sqlQuery =   "@SELECT\r\n" +
                                    "       PV.EconomicMarginPrintingSettings.Id,\r\n" +
                                    "       PV.EconomicMarginPrintingSettings.DocumentId,\r\n" +
                                    "       PV.EconomicMarginPrintingSettings.AmountKindId,\r\n" +
                                    "       PV.EconomicMarginPrintingSettings.ThirdId,\r\n" +
                                    "       PV.EconomicMarginPrintingSettings.DecimalFormatId\r\n" +
                                    "   @FROM\r\n" +
                                    "       PV.EconomicMarginPrintingSettings\r\n" +
                                    "   @WHERE\r\n" +
                                    "       PV.EconomicMarginPrintingSettings.DomainId = @DomainId\r\n" +
                                    "       AND\r\n" +
                                    "       (PV.EconomicMarginPrintingSettings.ThirdId = @ThirdId\r\n" +
                                    "       OR\r\n" +
                                    "       PV.EconomicMarginPrintingSettings.ThirdId IS NULL) ; ";

                using (SqlCommand command = connectLocal.CreateSqlCommand(sqlQuery))
                {
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                    // Both null and Guid.Empty send a NULL @ThirdId. With the default ANSI_NULLS
                    // setting, ThirdId = NULL is never true, so only the shared rows with ThirdId
                    // IS NULL are returned.
                    if (thirdId != null && thirdId != Guid.Empty)
                    {
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId.Value));
                    }
                    else
                    {
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));
                    }

                    //contrôle que l'on récupère bien tous les EconomicMarginPrintingSettings
                    if (filterBase.FilterInfoLevels == FilterInfoLevels.PrintingEconomicMargin)
                    {
                        //cas particulier (test de synchro): traiter le différentiel des paramètres impression marge dans la table PV.EconomicMarginPrintingSettings
                        if (syncAction == SyncAction.Added)
                        {
                            // For an Added sync the last-added entity id in the current sync
                            // context is reset to the empty Guid's string before CompleteQuery
                            // runs.
                            SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId = Guid.Empty.ToString();
                        }
                        if (syncAction == SyncAction.Updated)
                        {
                            // For an Updated sync the last-updated entity id is reset in the same
                            // way.
                            SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId = Guid.Empty.ToString();
                        }
                    }

                    // Runs after the parameters and sync context are set and before ExecuteReader,
                    // with the table name and its key column.
                    SqlQueryService.CompleteQuery(command, "PV.EconomicMarginPrintingSettings", "Id");

                    using (SqlDataReader dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            settings = new EconomicMarginPrintingSettings();
                            settings.SettingsId = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                            // Unlike LoadDataBaseSettings, the document is read from each row,
                            // because rows for many documents can come back.
                            settings.DocumentId = SqlQueryService.GetGuidFromDataReader(dataReader, "DocumentId");
                            settings.AmountKindId = SqlQueryService.GetIntFromDataReader(dataReader, "AmountKindId");
                            settings.DecimalFormatId = (Lanlavik.PV.Common.Economic.DecimalFormatEconomicPrinting)SqlQueryService.GetIntFromDataReader(dataReader, "DecimalFormatId");                          
                            // The thirdId parameter is reused for each row's value; the query
                            // already has its own copy of the original filter value.
                            thirdId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "ThirdId");
                            // A NULL or empty ThirdId leaves settings.ThirdId at its default,
                            // which marks a shared row.
                            if (thirdId != null && thirdId != Guid.Empty)
                            {
                                settings.ThirdId = thirdId.Value;
                            }
                            // Every row becomes its own object, so the collection is empty, not
                            // null, when nothing matches.
                            res.Add(settings);
                        }
                    }
                }
                if (!businessResult.HasViolations())
                {
                    ts.Complete();
                }
            }
            catch (SqlException sqlEx)
            {
                new SqlDataExceptionHandler<EconomicMarginPrintingSettings>().Analyze(sqlEx, businessResult);
                // On a SQL error null is returned instead of the collection, with the error
                // recorded on businessResult.
                return null;
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }
            return res;
        }
        /// <summary>
        /// Implémentation de la méthode pour sauver les settings de tous les niveaux de client dans la base de données.
        /// </summary>
        /// <param name="settingsBases">Liste d'objet EconomicMarginPrintingSettings</param>
        /// <param name="connect">Objet connect </param>
        /// <param name="businessResult">Résultat de l'action</param>
        public override void SaveAllClientLevelsSettings(SettingsBaseCollection settingsBases, Connect connect, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(settingsBases, "settingsBases");
            businessResult = new BusinessResult();
            Connect connectLocal = null;
            // Only the Updated and Added actions do any work; for any other action both loops are
            // skipped and the empty transaction is completed.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();
            using TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect));
            try
            {
                connectLocal = DalHelper.GetConnectLocal(connect);
                if (syncAction == SyncAction.Updated)
                {
#pragma warning disable CA1062 // Valider les arguments des méthodes publiques
                    // The foreach casts each element to EconomicMarginPrintingSettings, so an
                    // element of another type throws InvalidCastException.
                    foreach (EconomicMarginPrintingSettings settings in settingsBases)
#pragma warning restore CA1062
                    {
                        // Null entries are skipped without a violation.
                        if (settings == null)
                        {
                            continue;
                        }
                        // A failure is caught per item, so the loop goes on to the remaining
                        // items, but the recorded violation still stops the final Complete.
                        try
                        {
                            // The row is matched by domain, document and third-party level, not by
                            // Id. DocumentId is set to the same value it is filtered on, so it
                            // does not change.
                            String sqlQuery = "UPDATE PV.EconomicMarginPrintingSettings\r\n" +
                                              "                               SET\r\n" +
                                              "                                 AmountKindId = @AmountKindId,\r\n" +
                                              "                                 DocumentId = @DocumentId,\r\n" +
                                              "                                 DecimalFormatId = @DecimalFormatId\r\n" +
                                              "                             WHERE\r\n" +
                                              "                                 DomainId = @DomainId \r\n" +
                                              "                                 AND\r\n" +
                                              "                                 DocumentId = @DocumentId ";

                            // Settings whose ThirdId GuidHelper.IsNullOrEmpty treats as unset
                            // update the shared row; any other ThirdId updates that third party's
                            // row.
                            if (!GuidHelper.IsNullOrEmpty(settings.ThirdId))
                            {
                                sqlQuery += " AND PV.EconomicMarginPrintingSettings.ThirdId = @ThirdId ; ";
                            }
                            else
                            {
                                sqlQuery += " AND PV.EconomicMarginPrintingSettings.ThirdId IS NULL ; ";
                            }

                            using SqlCommand command = connectLocal.CreateSqlCommand(sqlQuery);
                            // The domain parameter comes from
                            // SqlQueryService.CreateDomainIdParameter, not from the settings
                            // object.
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                            // @ThirdId is added only when the query text refers to it, following
                            // the same test as the WHERE clause above.
                            if (!GuidHelper.IsNullOrEmpty(settings.ThirdId))
                            {
                                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", settings.ThirdId));
                            }

                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", settings.DocumentId));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@AmountKindId", settings.AmountKindId));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@DecimalFormatId", (int)settings.DecimalFormatId));

                            // Attaches the sync context to the command for this entity's
                            // SyncConcept before it runs.
                            SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                            // The affected-row count is ignored, so an item with no matching row
                            // is not reported and no row is inserted for it.
                            command.ExecuteNonQuery();
                        }
                        catch (SqlException sqlEx)
                        {
                            new SqlDataExceptionHandler<EconomicMarginPrintingSettings>().Analyze(sqlEx, businessResult);
                        }
                    }
                }

                // Uses a separate if rather than else, so for a given SyncAction at most one of
                // the two loops runs.
                if (syncAction == SyncAction.Added)
                {
                    foreach (EconomicMarginPrintingSettings settings in settingsBases)
                    {
                        if (settings == null)
                        {
                            continue;
                        }
                        try
                        {
                            String sqlQuery = "INSERT INTO PV.EconomicMarginPrintingSettings(\r\n" +
                                              "                                    Id,\r\n" +
                                              "                                    ThirdId,\r\n" +
                                              "                                    DomainId,\r\n" +
                                              "                                    DocumentId,\r\n" +
                                              "                                    AmountKindId,\r\n" +
                                              "                                    DecimalFormatId)\r\n" +
                                              "                            VALUES(\r\n" +
                                              "                                    @Id,\r\n" +
                                              "                                    @ThirdId,\r\n" +
                                              "                                    @DomainId,\r\n" +
                                              "                                    @DocumentId,\r\n" +
                                              "                                    @AmountKindId,\r\n" +
                                              "                                    @DecimalFormatId);";
                            using (SqlCommand command = connectLocal.CreateSqlCommand(sqlQuery))
                            {
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                // Inserts use the object's own SettingsId as the row Id, unlike
                                // the update, which ignores it.
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", settings.SettingsId));
                                // An unset or empty ThirdId is stored as NULL, so the row is read
                                // back as a shared row.
                                if (!GuidHelper.IsNullOrEmpty(settings.ThirdId))
                                {
                                    command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", settings.ThirdId));
                                }
                                else
                                {
                                    command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));
                                }
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", settings.DocumentId));
                                command.Parameters.Add(SqlQueryService.CreateIntParameter("@AmountKindId", settings.AmountKindId));
                                command.Parameters.Add(SqlQueryService.CreateIntParameter("@DecimalFormatId", (int)settings.DecimalFormatId));

                                SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                                // A duplicate key or other SQL error here is recorded by the catch
                                // below, and the loop moves on to the next item.
                                command.ExecuteNonQuery();
                            }
                        }
                        catch (SqlException sqlEx)
                        {
                            new SqlDataExceptionHandler<EconomicMarginPrintingSettings>().Analyze(sqlEx, businessResult);
                        }
                    }
                }
                // All items share one scope: one failing item rolls back every insert or update
                // made in this call.
                if (!businessResult.HasViolations())
                {
                    ts.Complete();
                }
            }
            catch (SqlException sqlEx)
            {
                // Catches SQL errors thrown outside the per-item handlers, for example while
                // getting the local connection.
                new SqlDataExceptionHandler<EconomicMarginPrintingSettings>().Analyze(sqlEx, businessResult);
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }
        }
        /// <summary>
        /// Implémentation de la méthode pour supprimer les settings de tous les niveaux de client dans la base de données.
        /// </summary>
        /// <param name="thirdIds">Liste de GUID des tiers</param> 
        /// <param name="connect">Objet connect</param>
        /// <param name="businessResult">Résultat de l'action</param>
        public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {
            // Deletion is done by the base class's generic DeleteSettings for the given
            // third-party ids on this table, using the same SQL error handler type as the other
            // methods.
            base.DeleteSettings<EconomicMarginPrintingSettings, SqlDataExceptionHandler<EconomicMarginPrintingSettings>>(thirdIds, "PV.EconomicMarginPrintingSettings", connect, businessResult);
        }

        #endregion
    }
}
