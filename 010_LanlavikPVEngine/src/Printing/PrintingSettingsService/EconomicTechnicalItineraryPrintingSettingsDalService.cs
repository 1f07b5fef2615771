/*
 * Loads, saves and deletes the print settings of the economic technical itinerary report in the
 * SQL table PV.EconomicTechnicalItineraryPrintingSettings, one row per domain, optional third
 * party and document. The two public overloads taking a documentId store it in the private
 * _documentId field and then call the base-class overloads without it. The database methods read
 * that field to filter and to write DocumentId, so it must be set before them; if it never is,
 * Guid.Empty is used. Each database method runs inside a TransactionScope and a local connection
 * derived from the caller's Connect. SQL errors become violations in a BusinessResult instead of
 * escaping.
 */
namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    using System;
    using System.Collections.Generic;
    using System.Transactions;
    using Lanlavik.Data;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Economic;
    using Lanlavik.PV.Common.Settings;
    using Microsoft.Data.SqlClient;
    using Progiciel.Data;

    /// <summary>
    /// Settings data-access service for one report kind; shares the per-call document id through
    /// the _documentId field, so one instance holds the document of its most recent LoadSettings or
    /// SaveSettings call.
    /// </summary>
    public class EconomicTechnicalItineraryPrintingSettingsDalService : SettingsBaseDalService
    {
        /// <summary>
        /// Document filter for every query and value for DocumentId on insert; it stays Guid.Empty
        /// until one of the two overloads below assigns it.
        /// </summary>
        private Guid _documentId = Guid.Empty;

        #region IPVDocumentSettingsLib Membres

        /// <summary>
        /// Records documentId, then hands off to the base LoadSettings overload, which has no
        /// document parameter.
        /// </summary>
        public SettingsBase LoadSettings(PVContextLevel level, Guid documentId, Connect connect, out BusinessResult businessResult)
        {
            // Affecter le DocumentId au champ Privé.
            _documentId = documentId;
            return LoadSettings(level, connect, out businessResult);
        }

        /// <summary>
        /// Records documentId, then hands off to the base SaveSettings overload; the stored id is
        /// what the UPDATE and INSERT below use.
        /// </summary>
        public void SaveSettings(SettingsBase settings, PVContextLevel level, Guid documentId, out BusinessResult businessResult)
        {
            // Affecter le DocumentId au champ Privé.
            _documentId = documentId;
            SaveSettings(settings, level, out businessResult);
        }

        #endregion IPVDocumentSettingsLib Membres

        #region DAL

        /// <summary>
        /// Deletes the rows of this table for the given third-party ids through the shared
        /// DeleteSettings helper, passing the table name and the matching exception handler type.
        /// </summary>
        public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {
            DeleteSettings<EconomicTechnicalItineraryPrintingSettings, SqlDataExceptionHandler<EconomicTechnicalItineraryPrintingSettings>>(thirdIds, "PV.EconomicTechnicalItineraryPrintingSettings", connect, businessResult);
        }

        #region DataBase

        /// <summary>
        /// Returns the settings row for domainId, document _documentId and either the given third
        /// party or the domain-wide row; returns null if no row matches or a SqlException occurs,
        /// with the error recorded in businessResult.
        /// </summary>
        public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            EconomicTechnicalItineraryPrintingSettings settings = null;
            Connect connectLocal = null;

            // The scope option comes from the caller's connection, so this read can join an
            // ambient transaction or open its own.
            using (TransactionScope trans = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    // Conversion de la connexion DAL en instance gérée par les DAO de ADO.NET (Progiciel.Data.Connect).
                    connectLocal = DalHelper.GetConnectLocal(connect);


                    // The base query always filters on DomainId; the third-party and document
                    // conditions are appended below.
                    string query = @"SELECT
                                            Id,
                                            PeriodKindId,
                                            ThirdId,
                                            StartingDate,
                                            EndingDate,
                                            IsPlannedAction,
                                            IsRealizedAction,
                                            AmountKindId,
                                            DisplayCost,
                                            DecimalFormatId
                                    FROM
                                            PV.EconomicTechnicalItineraryPrintingSettings
                                    WHERE
                                            DomainId = @DomainId ";
                    // Only a Third-level call with a value reads a third party's row; a
                    // Third-level call with a null thirdId, or any other level, reads the row
                    // whose ThirdId is NULL. Example: level Third with thirdId G gives "DomainId =
                    // @DomainId AND ThirdId = @ThirdId AND DocumentId = @DocumentId".
                    if(level == PVContextLevel.Third && thirdId.HasValue)
                    {
                        query += @" AND ThirdId = @ThirdId ";
                    }
                    else
                    {
                        query += @" AND ThirdId IS NULL ";
                    }
                    query += @" AND  DocumentId = @DocumentId ";

                    using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();

                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        // The document filter comes from the field set by the LoadSettings
                        // overload, not from a parameter of this method.
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));
                        if(level == PVContextLevel.Third && thirdId.HasValue)
                        {
                            // @ThirdId is added only when the query text holds that placeholder,
                            // following the same condition as above.
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId.Value));
                        }

                        using (var drd = command.ExecuteReader())
                        {
                            // Each row read replaces the previous object, so if several rows
                            // match, the last one returned wins; with no rows settings stays null.
                            while (drd.Read())
                            {
                                settings = new EconomicTechnicalItineraryPrintingSettings();
                                settings.SettingsId = SqlQueryService.GetGuidFromDataReader(drd, "Id");
                                settings.DocumentId = _documentId;
                                settings.PeriodKindId = SqlQueryService.GetIntFromDataReader(drd, "PeriodKindId");
                                settings.StartingDate = SqlQueryService.GetNullableDateFromDataReader(drd, "StartingDate");
                                settings.EndingDate = SqlQueryService.GetNullableDateFromDataReader(drd, "EndingDate");
                                settings.IsPlannedAction = SqlQueryService.GetSmallIntFromDataReader(drd, "IsPlannedAction");
                                settings.IsRealizedAction = SqlQueryService.GetSmallIntFromDataReader(drd, "IsRealizedAction");
                                settings.AmountKindId = SqlQueryService.GetIntFromDataReader(drd, "AmountKindId");
                                settings.DisplayCost = SqlQueryService.GetSmallIntFromDataReader(drd, "DisplayCost");
                                // The stored integer is cast straight to the enum without a range
                                // check.
                                settings.DecimalFormatId = (DecimalFormatEconomicPrinting)SqlQueryService.GetIntFromDataReader(drd, "DecimalFormatId");
                                // ThirdId is filled only for a third-level read; a domain-wide row
                                // leaves it at the object's default.
                                if (level == PVContextLevel.Third && thirdId.HasValue)
                                {
                                    settings.ThirdId = SqlQueryService.GetGuidFromDataReader(drd, "ThirdId");
                                }
                            }
                        }
                    }
                    // The scope commits only when no violation was recorded; otherwise disposing
                    // it rolls back or dooms the ambient transaction.
                    if (!businessResult.HasViolations())
                    {
                        trans.Complete();
                    } 
                }
                catch (SqlException e)
                {
                    // Gestion des erreurs levées par l'ORM.
                    SqlDataExceptionHandler<EconomicTechnicalItineraryPrintingSettings> sqlDataExceptionHandler =
                        new SqlDataExceptionHandler<EconomicTechnicalItineraryPrintingSettings>();
                    sqlDataExceptionHandler.Analyze(e, businessResult);
                    // On a SQL error the caller gets null and must look at businessResult to tell
                    // it from the "no row" case.
                    return null;
                }
                finally
                {
                    // Fermeture de la connexion locale si besoin.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            // Null here means no matching row for this domain, third party and document.
            return settings;
        }

        /// <summary>
        /// Upserts the settings: an UPDATE keyed on domain, third party and document, followed by
        /// an INSERT when the UPDATE touched no row. Violations from any step are collected in
        /// businessResult.
        /// </summary>
        public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            // The cast throws InvalidCastException if settings is of another SettingsBase type.
            EconomicTechnicalItineraryPrintingSettings printingSettings = (EconomicTechnicalItineraryPrintingSettings)settings;

            // Nombre de ligne matchée par les critéres de recherche.
            int result = 0;

            // Création d'une couche Transaction / Connexion.
            Connect connectLocal = null;
            using (TransactionScope trans = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                // Conversion de la connexion DAL en instance gérée par les DAO de ADO.NET (Progiciel.Data.Connect).
                connectLocal = DalHelper.GetConnectLocal(connect);
                try
                {
                    string commandText = 
                        @"UPDATE PV.EconomicTechnicalItineraryPrintingSettings
                              SET   PeriodKindId = @PeriodKindId,
                                    StartingDate = @StartingDate,
                                    EndingDate = @EndingDate,
                                    IsPlannedAction = @IsPlannedAction,
                                    IsRealizedAction = @IsRealizedAction,
                                    AmountKindId = @AmountKindId,
                                    DisplayCost = @DisplayCost,
                                    DecimalFormatId = @DecimalFormatId
                              WHERE DomainId = @DomainId ";
                    // Unlike the load, the third-party condition here depends only on
                    // thirdId.HasValue and not on level, so a non-null thirdId targets that third
                    // party's row at any level.
                    if(!thirdId.HasValue)
                    {
                        commandText += " AND ThirdId IS NULL ";
                    }
                    else
                    {
                        commandText += " AND ThirdId = @ThirdId ";
                    }
                    commandText += " AND  DocumentId = @DocumentId; ";

                    using (SqlCommand command = connectLocal.CreateSqlCommand(commandText))
                    {
                        command.Parameters.Clear();

                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        // @ThirdId is always added; when thirdId is null the query text uses IS
                        // NULL and does not reference it.
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@PeriodKindId", printingSettings.PeriodKindId));
                        command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", printingSettings.StartingDate));
                        command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", printingSettings.EndingDate));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsPlannedAction", printingSettings.IsPlannedAction));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsRealizedAction", printingSettings.IsRealizedAction));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@AmountKindId", printingSettings.AmountKindId));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@DisplayCost", printingSettings.DisplayCost));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DecimalFormatId", (int)printingSettings.DecimalFormatId));

                        try
                        {
                            // ExecuteNonQuery returns the number of updated rows; 0 means no row
                            // exists yet for this key.
                            result = command.ExecuteNonQuery();
                        }
                        catch (SqlException e)
                        {
                            // Gestion des erreurs levées par l'ORM.
                            SqlDataExceptionHandler<EconomicTechnicalItineraryPrintingSettings> sqlDataExceptionHandler =
                                new SqlDataExceptionHandler<EconomicTechnicalItineraryPrintingSettings>();
                            // A failed UPDATE leaves result at 0, so the INSERT below is still
                            // attempted; both errors end up in businessResult.
                            sqlDataExceptionHandler.Analyze(e, businessResult);
                        }
                    }

                    // Si la ligne des settings n'existe pas dans la BDD.
                    if (result == 0)
                    {
                        // Inserts a new row with the same key values and columns the UPDATE used.
                        commandText =
                            @"INSERT INTO PV.EconomicTechnicalItineraryPrintingSettings(Id, ThirdId, DomainId, DocumentId, PeriodKindId, StartingDate, EndingDate, IsPlannedAction, IsRealizedAction, AmountKindId, DisplayCost, DecimalFormatId)
                                        VALUES(@Id, @ThirdId, @DomainId, @DocumentId, @PeriodKindId, @StartingDate, @EndingDate, @IsPlannedAction, @IsRealizedAction, @AmountKindId, @DisplayCost, @DecimalFormatId);";

                        using (SqlCommand command = connectLocal.CreateSqlCommand(commandText))
                        {
                            command.Parameters.Clear();

                            // The new row's primary key is the SettingsId already held by the
                            // settings object.
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", printingSettings.SettingsId));
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                            // The document id for the new row comes from the _documentId field,
                            // the same one the UPDATE and the loads filter on.
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@PeriodKindId", printingSettings.PeriodKindId));
                            command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", printingSettings.StartingDate));
                            command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", printingSettings.EndingDate));
                            command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsPlannedAction", printingSettings.IsPlannedAction));
                            command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsRealizedAction", printingSettings.IsRealizedAction));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@AmountKindId", printingSettings.AmountKindId));
                            command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@DisplayCost", printingSettings.DisplayCost));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@DecimalFormatId", (int)printingSettings.DecimalFormatId));

                            try
                            {
                                command.ExecuteNonQuery();
                            }
                            catch (SqlException e)
                            {
                                // Gestion des erreurs levées par l'ORM.
                                SqlDataExceptionHandler<EconomicTechnicalItineraryPrintingSettings> sqlDataExceptionHandler =
                                    new SqlDataExceptionHandler<EconomicTechnicalItineraryPrintingSettings>();
                                sqlDataExceptionHandler.Analyze(e, businessResult);
                            }
                        }

                    }
                    // Commits the UPDATE or INSERT only when neither recorded a violation;
                    // otherwise the scope's disposal leaves nothing written.
                    if (!businessResult.HasViolations())
                    {
                        trans.Complete();
                    }
                    
                }
                catch (SqlException e)
                {
                    // Gestion des erreurs levées par l'ORM.
                    SqlDataExceptionHandler<EconomicTechnicalItineraryPrintingSettings> sqlDataExceptionHandler =
                        new SqlDataExceptionHandler<EconomicTechnicalItineraryPrintingSettings>();
                    // Catches SQL errors not handled by the inner catches and records them; the
                    // transaction is then not completed.
                    sqlDataExceptionHandler.Analyze(e, businessResult);
                }
                finally
                {
                    // Fermeture de la connexion locale si besoin.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }

        #endregion DataBase

        #endregion DAL
    }
}
