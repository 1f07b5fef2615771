/*
 * Reads and writes the action print settings in PV.ActionPrintingSettings, one row per domain,
 * optional third party and document type. The public LoadSettings and SaveSettings overloads store
 * the document id in _documentId and then hand over to the base service. LoadDataBaseSettings and
 * SaveDataBaseSettings read that field to filter and fill rows, so it must be set before either
 * runs. Saving is an update followed by an insert when no row matched, all inside a transaction
 * scope. SqlException instances are caught and passed with the BusinessResult to
 * SqlDataExceptionHandler.Analyze.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Economic;
using Lanlavik.Progiciel.Data;
using System.Transactions;
using Lanlavik.PV.Common.DalTools;
using Microsoft.Data.SqlClient;


namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    /// <summary>
    /// Supplies the SQL for action print settings to the load, save and delete flow of
    /// SettingsBaseDalService, and adds a document type id that the base signatures do not carry.
    /// </summary>
    public class ActionPrintingSettingsDalService : SettingsBaseDalService
    {
        #region Public Methods

        /// <summary>
        /// Permet de charger les réglages de paramétrages d'impression.
        /// </summary>
        /// <param name="level">Niveau de paramétrage</param>
        /// <param name="documentId">Identifiant du type de document</param>
        /// <param name="connect">Objet Connect</param>
        /// <param name="businessResult">Résultat d'opération</param>
        /// <returns>Les réglages de paramétrage d'impression</returns>

        public SettingsBase LoadSettings(PVContextLevel level, Guid documentId, Connect connect, out BusinessResult businessResult)
        {
            // Set before the base call because the database methods below read _documentId rather
            // than a parameter, and the value then stays on the instance.
            _documentId = documentId;
            return base.LoadSettings(level, connect, out businessResult);
        }

        /// <summary>
        /// Permet d'enregistrer les réglages de paramétrages d'impression.
        /// </summary>
        /// <param name="settings">réglages de paramétrage</param>
        /// <param name="level">Niveau de paramétrage</param>
        /// <param name="documentId">Identifiant du type de document</param>
        /// <param name="businessResult">Résultat d'opération</param>

        public void SaveSettings(SettingsBase settings, PVContextLevel level, Guid documentId, out BusinessResult businessResult)
        {
            // Same order as in LoadSettings: the document id must be in place before the base save
            // runs, since SaveDataBaseSettings reads it from the field.
            _documentId = documentId;
            base.SaveSettings(settings, level, out businessResult);
        }

        public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {
            // Removes the rows of the given third ids through the base helper, with the same
            // handler type as load and save; no document id is passed, so any document filter is
            // left to the base method.
            base.DeleteSettings<ActionPrintingSettings, SqlDataExceptionHandler<ActionPrintingSettings>>(thirdIds, "PV.ActionPrintingSettings", connect, businessResult);
        }

        ///<inheritdoc/>
        public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, Int32 domainId, Connect connect, out BusinessResult businessResult)
        {
            // Created fresh so the caller can test HasViolations even on success; the method
            // returns null when no row matches.
            businessResult = new BusinessResult();
            ActionPrintingSettings actionprintingSettings = null;
            Connect connectLocal = null;

            // The scope option is derived from the caller's connect, and nothing is committed
            // unless ts.Complete is reached.
            using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    // Gets the connection to use from the caller's connect; the finally block
                    // releases it with DisposeConnectLocal on the same pair.
                    connectLocal = DalHelper.GetConnectLocal(connect);
                    string sqlSelect = @"SELECT
                                            Id,
                                            ThirdId,
                                            AmountKindId,
                                            DisplayCost,
                                            DecimalFormatId
                                    FROM
                                            PV.ActionPrintingSettings
                                    WHERE
                                            DomainId = @DomainId ";
                    // Client level with a third id reads that third party's own row; every other
                    // case reads the shared row whose ThirdId is NULL. For example, level Client
                    // with thirdId null still gets ThirdId IS NULL.
                    if (level == PVContextLevel.Client && thirdId.HasValue)
                    {
                        sqlSelect += @" AND ThirdId = @ThirdId ";
                    }
                    else
                    {
                        sqlSelect += @" AND ThirdId IS NULL ";
                    }
                    sqlSelect += @" AND  DocumentId = @DocumentId ";
                    using (SqlCommand sqlCommand = connectLocal.CreateSqlCommand(sqlSelect))
                    {
                        sqlCommand.Parameters.Clear();
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));
                        // @ThirdId is added under the same condition that put it into the query
                        // text, so the parameters match the SQL.
                        if (level == PVContextLevel.Client && thirdId.HasValue)
                        {
                            sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId.Value));
                        }
                        using (SqlDataReader sqlReader = sqlCommand.ExecuteReader())
                        {
                            // Each row read replaces the previous object, so if several rows
                            // match, the last one read is returned.
                            while (sqlReader.Read())
                            {
                                actionprintingSettings = new ActionPrintingSettings();
                                actionprintingSettings.SettingsId = SqlQueryService.GetGuidFromDataReader(sqlReader, "Id");
                                // DocumentId is not part of the SELECT list; it is copied from the
                                // field that filtered the query.
                                actionprintingSettings.DocumentId = _documentId;
                                actionprintingSettings.AmountKindId = SqlQueryService.GetIntFromDataReader(sqlReader, "AmountKindId");
                                actionprintingSettings.DisplayCost = SqlQueryService.GetSmallIntFromDataReader(sqlReader, "DisplayCost");
                                // The stored int is cast straight to the enum, so a value with no
                                // matching member still yields an enum value instead of an error.
                                actionprintingSettings.DecimalFormatId = (DecimalFormatEconomicPrinting)SqlQueryService.GetIntFromDataReader(sqlReader, "DecimalFormatId");
                                // ThirdId is filled only for a client's own row; the shared row
                                // keeps the object's default.
                                if (level == PVContextLevel.Client && thirdId.HasValue)
                                {
                                    actionprintingSettings.ThirdId = SqlQueryService.GetGuidFromDataReader(sqlReader, "ThirdId");
                                }
                            }
                        }
                    }
                    // Commits only when no violation was recorded; otherwise the scope rolls back
                    // when disposed.
                    if (!businessResult.HasViolations())
                    {
                        //Total success --> Validation de la transaction
                        ts.Complete();
                    }
                }
                catch (SqlException exception)
                {
                    // The error goes into businessResult and null is returned without Complete, so
                    // the scope rolls back.
                    new SqlDataExceptionHandler<ActionPrintingSettings>().Analyze(exception, businessResult);
                    return null;
                }
                finally
                {
                    // Runs after success and after a caught SqlException alike.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            return actionprintingSettings;
        }

        ///<inheritdoc/>
        public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, Int32 domainId, SettingsBase settings, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            // Any other SettingsBase type makes this cast throw InvalidCastException, which none
            // of the catch blocks handle.
            ActionPrintingSettings actionPrintingSettings = (ActionPrintingSettings)settings;
            Connect connectLocal = null;
            // Row count of the UPDATE; it stays 0 when no row matched or the UPDATE threw, and 0
            // is what triggers the INSERT.
            int response = 0;
            using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                connectLocal = DalHelper.GetConnectLocal(connect);
                try
                {
                    string sqlUpdate = @"UPDATE PV.ActionPrintingSettings
                              SET   
                                    AmountKindId = @AmountKindId,
                                    DisplayCost = @DisplayCost,
                                    DecimalFormatId = @DecimalFormatId
                              WHERE DomainId = @DomainId ";

                    // Unlike the load, this filter depends only on thirdId and not on level: a
                    // value targets that third party's row, null targets the shared row.
                    if (!thirdId.HasValue)
                    {
                        sqlUpdate += @" AND ThirdId IS NULL ";
                    }
                    else
                    {
                        sqlUpdate += @" AND ThirdId = @ThirdId ";
                    }
                    sqlUpdate += @" AND  DocumentId = @DocumentId; ";

                    using (SqlCommand updateCommand = connectLocal.CreateSqlCommand(sqlUpdate))
                    {
                        updateCommand.Parameters.Clear();
                        updateCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        // Added in both cases; when thirdId is null the text uses IS NULL and this
                        // parameter is not referenced.
                        updateCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                        updateCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));
                        updateCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@AmountKindId", actionPrintingSettings.AmountKindId));
                        updateCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@DisplayCost", actionPrintingSettings.DisplayCost));
                        updateCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DecimalFormatId", (int)actionPrintingSettings.DecimalFormatId));

                        try
                        {
                            response = updateCommand.ExecuteNonQuery();
                        }
                        catch (SqlException exception)
                        {
                            // Caught here so execution reaches the INSERT check with response
                            // still 0.
                            new SqlDataExceptionHandler<ActionPrintingSettings>().Analyze(exception, businessResult);
                        }
                    }

                    // Example: the first save for a domain and document updates 0 rows, so a new
                    // row is inserted; a later save updates 1 row and skips this block.
                    if (response == 0)
                    {
                        sqlUpdate = @"INSERT INTO PV.ActionPrintingSettings(Id, ThirdId, DomainId, DocumentId, AmountKindId, DisplayCost, DecimalFormatId)
                                        VALUES(@Id, @ThirdId, @DomainId, @DocumentId, @AmountKindId, @DisplayCost, @DecimalFormatId);";

                        using (SqlCommand insertCommand = connectLocal.CreateSqlCommand(sqlUpdate))
                        {
                            insertCommand.Parameters.Clear();
                            // The new row's Id is taken from the settings object, so its
                            // SettingsId must hold the id wanted for the row.
                            insertCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", actionPrintingSettings.SettingsId));
                            insertCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                            insertCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                            // The document id is _documentId, as in the UPDATE and the SELECT,
                            // so the inserted row is found again by the next load.
                            insertCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));
                            insertCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@AmountKindId", actionPrintingSettings.AmountKindId));
                            insertCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@DisplayCost", actionPrintingSettings.DisplayCost));
                            insertCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DecimalFormatId", (int)actionPrintingSettings.DecimalFormatId));

                            try
                            {
                                insertCommand.ExecuteNonQuery();
                            }
                            catch (SqlException exception)
                            {
                                // A failed INSERT is recorded in businessResult the same way as a
                                // failed UPDATE.
                                new SqlDataExceptionHandler<ActionPrintingSettings>().Analyze(exception, businessResult);
                            }
                        }
                    }
                    // If Analyze recorded a violation for either command, Complete is skipped and
                    // both statements roll back together.
                    if (!businessResult.HasViolations())
                    {
                        //Total success --> Validation de la transaction
                        ts.Complete();
                    }
                }
                catch (SqlException exception)
                {
                    // Handles a SqlException raised outside the two command executions, for
                    // example while creating a command; Complete is then never reached.
                    new SqlDataExceptionHandler<ActionPrintingSettings>().Analyze(exception, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }

        #endregion

        #region private properties
        /// <summary>
        /// Document type id read by both database methods; it is Guid.Empty until a public
        /// LoadSettings or SaveSettings call sets it.
        /// </summary>
        private Guid _documentId = Guid.Empty;
        #endregion

    }
}
