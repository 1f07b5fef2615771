/*
 * Reads and writes debug parameter preferences. Each set is stored as a header row in
 * PV.DebugParamsSettings, keyed by domain and optionally a third, plus value rows in
 * PV.DbgParamSettings_DbgParamKind. Load finds the header id first, then reads its value rows
 * joined to the kind table for code and localized description. Save inserts the header only when
 * the level has none, then deletes the header's value rows and reinserts one per item, so the
 * stored set matches the object's items. Delete removes value rows before headers for a list of
 * thirds, and two static helpers set values to 0 or switch one parameter on. The three instance
 * methods each run in a TransactionScope that is completed only when the business result holds no
 * violation, and catch SqlException into that result.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.Parcels.Plot;
using System;
using System.Collections.Generic;

using Microsoft.Data.SqlClient;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data.SqlClient;
using System.Transactions;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    ///  Service d'accès bdd pour le traitement des Préférences (ici, debugParamsSettings)
    /// </summary>
    public class DebugParamsSettingsDalService : SettingsBaseDalService
    {
        /// <summary>
        ///  Chargement des paramètres de préférence
        /// </summary>
        /// <param name="connect">objet connexion</param>
        /// <param name="thirdId">identifiant du Tiers ou null</param>
        /// <param name="businessResult">Objet résultat contenant les éventuelles anomalies</param>
        /// <returns>Objet DebugParamsSettings</returns>
        public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, Connect connect, out BusinessResult businessResult)
        {
            //  GARDES EN ENTREE
            ParameterHelper.CheckNullParameter(level, nameof(level));
            ParameterHelper.CheckNullParameter(domainId, nameof(domainId));

            // A fresh result is created for every call, so violations from earlier calls cannot
            // leak into this one; after a null return it is the only way the caller can tell a SQL
            // failure apart.
            businessResult = new BusinessResult();

            // Résultat du chargement
            DebugParamsSettings result = null;
            // Stays null until the first value row is read, so a header with no value rows is
            // returned with DebugParamsItems null rather than an empty collection.
            DebugParamsItemCollection debugParamsItems = null;

            // Connect interne
            Connect connectLocal = null;

            // The scope option is derived from the caller's connect, so this read can take part in
            // a transaction the caller already holds; the scope ends with the using block and
            // counts as completed only if Complete was reached.
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    #region Traitement de la connexion
                    // Every command below is created on connectLocal; the finally block hands it
                    // back to DisposeConnectLocal together with connect, so it is released even
                    // when a query throws.
                    connectLocal = DalHelper.GetConnectLocal(connect);
                    #endregion


                    #region Chargement de l'identifiant
                    // Finds the header row for the domain; the ThirdId filter appended next
                    // decides whether a third-level or a domain-wide row is matched.
                    String loadDebugParamsettingsIdQuery = "SELECT \r\n" +
                                                        "                                                        PV.DebugParamsSettings.Id" + Constants.LF +
                                                        "                                                        FROM PV.DebugParamsSettings" + Constants.LF +
                                                        "                                                        WHERE PV.DebugParamsSettings.DomainId = @DomainId";

                    // A third-level request without a thirdId falls through to the ThirdId IS NULL
                    // branch, so level Third with thirdId null reads the domain-wide row, like any
                    // other level.
                    if (level == PVContextLevel.Third && thirdId.HasValue)
                    {
                        loadDebugParamsettingsIdQuery += " AND PV.DebugParamsSettings.ThirdId = @ThirdId";
                    }
                    else
                    {
                        loadDebugParamsettingsIdQuery += " AND PV.DebugParamsSettings.ThirdId IS NULL;";
                    }

                    // Reads every value row of the found header, joined to the kind table for its
                    // Code and localized text; the reader later asks for a column named
                    // Description, so the resource expression built here must produce that name.
                    // Value rows whose kind code is missing from the kind table are not returned
                    // by the inner join.
                    String loadDebugParamsettingsQuery = "SELECT \r\n" +
                                                         "                                                        DPSK.Code, " + SqlQueryService.GetResourceString("DPSK.NameResourceId", "Description") + ",                                                                    " + Constants.LF +
                                                         "                                                        Value" + Constants.LF +
                                                         "                                                        FROM PV.DbgParamSettings_DbgParamKind DPS_DPK" + Constants.LF +
                                                         "                                                        INNER JOIN PV_System.DebugParamsSettingsKind DPSK on DPSK.Code = DPS_DPK.DebugParamsSettingsKindCode                                                        " + Constants.LF +
                                                         "                                                        WHERE DPS_DPK.DomainId = @DomainId\r\n" +
                                                         "                                                        AND DPS_DPK.DebugParamsSettingsId = @DebugParamsSettingsId" + Constants.LF +
                                                         "                                                        ";

                    using (SqlCommand cmdGetDebugParamsSettingsId = connectLocal.CreateSqlCommand(loadDebugParamsettingsIdQuery))
                    {
                        cmdGetDebugParamsSettingsId.Parameters.Clear();
                        cmdGetDebugParamsSettingsId.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));

                        // Same condition as when the query text was built, so @ThirdId is supplied
                        // exactly when the query references it.
                        if (level == PVContextLevel.Third && thirdId.HasValue)
                        {
                            cmdGetDebugParamsSettingsId.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId.Value));
                        }

                        using (SqlDataReader reader = cmdGetDebugParamsSettingsId.ExecuteReader())
                        {
                            // Only the first row is read; if none matches, result stays null and
                            // the value query is skipped, so the method returns null for a domain
                            // or third with no stored settings.
                            if (reader.Read())
                            {
                                result = new DebugParamsSettings();
                                // This id is the key the second query reads the value rows by.
                                result.SettingsId = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                            }
                        }

                        #endregion

                        #region Chargement des préférences liées id

                        if (result is not null)
                        {
                            using (SqlCommand cmd = connectLocal.CreateSqlCommand(loadDebugParamsettingsQuery))
                            {
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@DebugParamsSettingsId", result.SettingsId));

                                using (SqlDataReader reader = cmd.ExecuteReader())
                                {
                                    // Each row becomes one item: Code gives ParameterKey, Value
                                    // gives ParameterValue and the localized text gives
                                    // Description, kept in the order the rows arrive.
                                    while (reader.Read())
                                    {
                                        if (debugParamsItems == null)
                                        {
                                            debugParamsItems = new DebugParamsItemCollection();
                                        }

                                        var debugParamsItem = new DebugParamsItem();
                                        debugParamsItem.Description = SqlQueryService.GetStringFromDataReader(reader, "Description");
                                        debugParamsItem.ParameterKey = SqlQueryService.GetStringFromDataReader(reader, "Code");
                                        debugParamsItem.ParameterValue = SqlQueryService.GetStringFromDataReader(reader, "Value");

                                        debugParamsItems.Add(debugParamsItem);
                                    }
                                }
                            }

                            result.DebugParamsItems = debugParamsItems;
                        }
                    }
                    #endregion

                    #region Traitements finaux
                    // The transaction scope is completed only when no violation was recorded on
                    // businessResult.
                    if (!businessResult.HasViolations())
                    {
                        scope.Complete();
                    }
                    #endregion
                }
                #region Traitement des exceptions
                catch (SqlException ex)
                {
                    // A SqlException is turned into violations on businessResult and the method
                    // returns null with the scope not completed, so callers must check
                    // businessResult to tell a failure from a domain with no settings.
                    SqlDataExceptionHandlerDebugParamsSettings sqlExceptionHandler = new SqlDataExceptionHandlerDebugParamsSettings();
                    sqlExceptionHandler.Analyze(ex, businessResult);
                    return null;
                }
                #endregion
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            // Null here means no header row was found; otherwise result carries the header's
            // SettingsId and its items, possibly null.
            return result;
        }

        /// <summary>
        ///  Enregistrement des paramètres de préférence
        /// </summary>
        /// <param name="level">niveau d'enregistrement (client, tiers, utilisateur)</param>
        /// <param name="thirdId">identifiant du Tiers, quand le niveau d'enregistrement est un tiers uniquement</param>
        /// <param name="settings">Objet de préférence</param>
        /// <param name="connect">objet connexion</param>
        /// <param name="businessResult">Objet résultat contenant les éventuelles anomalies</param>
        public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Connect connect, out BusinessResult businessResult)
        {
            //  GARDES EN ENTREE
            ParameterHelper.CheckNullParameter(level, nameof(level));
            // domainId is an int, so this null check cannot fail; the writes below use this
            // argument.
            ParameterHelper.CheckNullParameter(domainId, nameof(domainId));
            // settings is then cast to DebugParamsSettings, so any other SettingsBase subtype
            // throws InvalidCastException before a transaction scope is opened or any SQL runs.
            ParameterHelper.CheckNullParameter(settings, nameof(settings));

            // This instance is replaced through the out parameter of
            // ContextLevelAlreadyHasSettings, so once that check has run, the violation test at
            // the end looks at the result it returned.
            businessResult = new BusinessResult();

            // Requetes utilisés pour l'écriture du paramétrage
            string saveParamSettingsQuery = string.Empty;
            string insertQuery = string.Empty;
            string deleteParamSettings = string.Empty;

            // Objet des préférences contenues dans l'objet de base
            DebugParamsSettings debugParamSettings = (DebugParamsSettings)settings;

            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                #region Traitement de la connexion
                Connect connectLocal = DalHelper.GetConnectLocal(connect);
                #endregion

                try
                {
                    #region Sauvegarde des préférences

                    // Inserts the header row with the SettingsId already held by the settings
                    // object, so the caller supplies the id that the value rows will reference.
                    saveParamSettingsQuery = "  -- Insertion de la préférence en elle-même." + Constants.LF +
                                                "                                            INSERT INTO PV.DebugParamsSettings " + Constants.LF +
                                                "                                            (Id" + Constants.LF +
                                                "                                            , ThirdId" + Constants.LF +
                                                "                                            , DomainId)" + Constants.LF +
                                                "                                            VALUES " + Constants.LF +
                                                "                                            (@Id" + Constants.LF +
                                                "                                            , @ThirdId" + Constants.LF +
                                                "                                            , @DomainId);";

                    // Removes all existing value rows of this header in the domain, so the inserts
                    // that follow replace the stored set instead of adding to it.
                    deleteParamSettings = "DELETE FROM PV.DbgParamSettings_DbgParamKind" + Constants.LF +
                                                                           "\t\t\t\t\t\t\t\t\t\t\t\t\t   WHERE DomainId = @DomainId" + Constants.LF +
                                                "                                                        AND DebugParamsSettingsId=@DebugParamsSettingsId;";

                    // One execution per item; a row is read back by Load only if its kind code
                    // exists in the kind table joined there.
                    insertQuery = "  INSERT INTO PV.DbgParamSettings_DbgParamKind " + Constants.LF +
                                                            "                                                            (DebugParamsSettingsId" + Constants.LF +
                                                            "                                                            , DebugParamsSettingsKindCode" + Constants.LF +
                                                            "                                                            , DomainId" + Constants.LF +
                                                            "                                                            , Value)" + Constants.LF +
                                                            "                                                            VALUES " + Constants.LF +
                                                            "                                                            (@DebugParamsSettingsId" + Constants.LF +
                                                            "                                                            , @DebugParamsSettingsKindCode" + Constants.LF +
                                                            "                                                            , @DomainId" + Constants.LF +
                                                            "                                                            , @Value);";
                    #region Sauvegarde de la préférence
                    // Si la préférence existe déja on ne l'insère pas (car on update car on supprime les lignes); 
                    if (!ContextLevelAlreadyHasSettings(level, "PV.DebugParamsSettings", out businessResult))
                    {
                        // The header is inserted only when ContextLevelAlreadyHasSettings reports
                        // none for this level and table; that check is given only the level and
                        // the table name, and when it reports existing settings the header is
                        // reused and only its value rows are rewritten.
                        using (SqlCommand cmdSavePreferenceSettings = connectLocal.CreateSqlCommand(saveParamSettingsQuery))
                        {
                            cmdSavePreferenceSettings.Parameters.Clear();
                            cmdSavePreferenceSettings.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", debugParamSettings.SettingsId));
                            // A null thirdId is handed as is to CreateNullableGuidParameter; Load
                            // finds domain-wide rows through its ThirdId IS NULL filter.
                            cmdSavePreferenceSettings.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                            // Domain comes from the domainId argument, the domain the load reads.
                            cmdSavePreferenceSettings.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));

                            cmdSavePreferenceSettings.ExecuteNonQuery();
                        }
                    }
                    #endregion

                    #region Suppression obligatoire des lignes pour le domainID
                    // Runs on every save, whether or not the header was just inserted; for a
                    // header inserted in this call there is nothing to delete.
                    using (SqlCommand cmdDeleteDbgParamsSettingsKind = connectLocal.CreateSqlCommand(deleteParamSettings))
                    {
                        cmdDeleteDbgParamsSettingsKind.Parameters.Clear();
                        cmdDeleteDbgParamsSettingsKind.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        cmdDeleteDbgParamsSettingsKind.Parameters.Add(SqlQueryService.CreateGuidParameter("@DebugParamsSettingsId", debugParamSettings.SettingsId));

                        cmdDeleteDbgParamsSettingsKind.ExecuteNonQuery();
                    }
                    #endregion


                    // A null DebugParamsItems, as Load returns for an empty set, is treated
                    // as an empty list.
                    foreach (DebugParamsItem debugParamsItem in debugParamSettings.DebugParamsItems ?? new DebugParamsItemCollection())
                    {
                        #region Sauvegarde des valeurs liés à une préférence
                        // A new command per item, all under the same transaction scope; for
                        // example two items give one delete followed by two inserts.
                        using (SqlCommand cmdDebugParam = connectLocal.CreateSqlCommand(insertQuery))
                        {
                            cmdDebugParam.Parameters.Clear();
                            cmdDebugParam.Parameters.Add(SqlQueryService.CreateGuidParameter("@DebugParamsSettingsId", debugParamSettings.SettingsId));
                            cmdDebugParam.Parameters.Add(SqlQueryService.CreateStringParameter("@DebugParamsSettingsKindCode", debugParamsItem.ParameterKey,false));
                            cmdDebugParam.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                            cmdDebugParam.Parameters.Add(SqlQueryService.CreateStringParameter("@Value", debugParamsItem.ParameterValue, false));

                            cmdDebugParam.ExecuteNonQuery();
                        }
                    }
                    #endregion
                    #endregion

                    #region Traitements finaux
                    // Completes only when businessResult, as returned by
                    // ContextLevelAlreadyHasSettings, holds no violation; otherwise the header,
                    // delete and inserts are not completed by this scope.
                    if (!businessResult.HasViolations())
                    {
                        scope.Complete();
                    }
                    #endregion
                }
                #region Traitement des exceptions
                catch (SqlException ex)
                {
                    // SQL errors become violations on businessResult and the method returns
                    // without completing the scope; the caller learns of the failure only through
                    // that result.
                    SqlDataExceptionHandlerDebugParamsSettings sqlExceptionHandlerDebugParamsSettings = new SqlDataExceptionHandlerDebugParamsSettings();
                    sqlExceptionHandlerDebugParamsSettings.Analyze(ex, businessResult);
                    return;
                }
                #endregion
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }

        /// <summary>
        /// Removes the debug settings of several thirds in the current domain; connect is used
        /// directly and must not be null, and violations are added to the caller's businessResult
        /// rather than to a new one.
        /// </summary>
        public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {

             //  GARDES EN ENTREE
            ParameterHelper.CheckNullParameter(thirdIds, nameof(thirdIds));
            ParameterHelper.CheckNullParameter(businessResult, nameof(businessResult));
            ParameterHelper.CheckNullParameter(connect, nameof(connect));     

            #region Suppression des settings

            // RequiresNew gives this deletion its own transaction, separate from any transaction
            // the caller has open, so it commits or is abandoned on its own.
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                try
                {
                    #region Suppression des lignes dans la table de valeurs de préférences
                    // Value rows are deleted first, found through the header ids of the given
                    // thirds; deleting the headers first would leave this subquery nothing to
                    // match and the value rows would remain.
                    string deleteDebugParamCmdText=" DELETE FROM PV.DbgParamSettings_DbgParamKind" + Constants.LF +
                                            "                                            WHERE DebugParamsSettingsId IN (SELECT Id" + Constants.LF +
                                            "                                                    FROM PV.DebugParamsSettings " + Constants.LF +
                                            "                                                    WHERE PV.DebugParamsSettings.DomainId = @DomainId" + Constants.LF +
                                            "                                                    AND PV.DebugParamsSettings.ThirdId IN (Select id FROM @thirdIds)" + Constants.LF +
                                            "                                                and PV.DbgParamSettings_DbgParamKind.DomainId=@DomainId" + Constants.LF +
                                            "                                                );";
                    using (SqlCommand cmdDeleteDbgParamsSettingsKind = connect.CreateSqlCommand(deleteDebugParamCmdText))
                    {
                        cmdDeleteDbgParamsSettingsKind.Parameters.Clear();
                        // The domain comes from CreateDomainIdParameter with no argument, not from
                        // a domain id given by the caller.
                        cmdDeleteDbgParamsSettingsKind.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // The thirds are sent as one table-valued parameter read with SELECT id
                        // FROM @thirdIds; an empty list matches no rows and deletes nothing.
                        cmdDeleteDbgParamsSettingsKind.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", thirdIds));

                        cmdDeleteDbgParamsSettingsKind.ExecuteNonQuery();
                    }
                    #endregion

                    #region Suppression des lignes dans la table DebugParamsSettings
                    // Then removes the header rows for the same thirds and domain; domain-wide
                    // headers have ThirdId NULL, which never satisfies IN, so they are kept.
                    string deleteDbgSettingCmdText = " DELETE PV.DebugParamsSettings " + Constants.LF +
                                                                        "                                  WHERE PV.DebugParamsSettings.DomainId = @DomainId" + Constants.LF +
                                                                        "                                  AND PV.DebugParamsSettings.ThirdId IN (Select id FROM @thirdIds);";
                    using (SqlCommand cmdDeleteDbgParamsSettings = connect.CreateSqlCommand(deleteDbgSettingCmdText))
                    {
                        cmdDeleteDbgParamsSettings.Parameters.Clear();
                        cmdDeleteDbgParamsSettings.Parameters.Add(SqlQueryService.CreateDomainIdParameter());                        
                        cmdDeleteDbgParamsSettings.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", thirdIds));

                        cmdDeleteDbgParamsSettings.ExecuteNonQuery();
                    }
                    #endregion
                    // Checks the caller's businessResult, so a violation it already carried before
                    // this call also prevents completion.
                    if (!businessResult.HasViolations())
                    {
                        scope.Complete();
                    }
                }
                catch (SqlException ex)
                {
                    // SQL errors are analyzed into the caller's businessResult and the method
                    // returns without completing the scope.
                    SqlDataExceptionHandler<PlotFilterSettings> sqlExceptionHandler = new SqlDataExceptionHandler<PlotFilterSettings>();
                    sqlExceptionHandler.Analyze(ex, businessResult);

                    return;
                }
                #endregion
            }
        }

        //Methode pour Reset tous les paramètres de débogage á 0
        public static void ResetDebugParamsSettings(BusinessResult businessResult)
        {
            //Setter toutes les valeurs á Value = 0
            string resetDebugParamsCmdText = @"UPDATE DebogageSettings
                            SET DebogageSettings.Value = 0
                            FROM PV.DbgParamSettings_DbgParamKind DebogageSettings";

            // The UPDATE has no WHERE clause, so every value row of every domain and every header
            // is set to 0; the session is bound to the caller's businessResult.
            using (DataAccessSession<DataAccessExceptionHandler> dataAccessSession = new DataAccessSession<DataAccessExceptionHandler>(businessResult))
            {
                using (DataAccessCommand cmdResetDebugParamsSettings = dataAccessSession.CreateSqlCommand(resetDebugParamsCmdText))
                {
                    cmdResetDebugParamsSettings.ExecuteNonQuery();
                }

                // The session is completed only while businessResult reports success, so a result
                // that had already failed on entry also prevents completion.
                if (businessResult.IsSuccess)
                    dataAccessSession.Complete();
            }
        }

        //Methode pour activer le param 'TMC_SYNCHRO'
        public static BusinessResult ActiveTMCSynchroDebugParam()
        {
            // A new result for each call, returned to the caller, who checks IsSuccess to learn
            // whether the update was completed.
            BusinessResult businessResult = new();

            // Sets Value to 1 on the existing TMC_SYNCHRO rows of the domain, for every header
            // whether third-level or domain-wide; no row is inserted, so a header without that row
            // stays without it.
            string setDebugParamCmdText = @"
UPDATE DebogageSettings
SET DebogageSettings.Value = 1
FROM PV.DbgParamSettings_DbgParamKind DebogageSettings
WHERE DomainId = @LanlavikDomainId AND DebugParamsSettingsKindCode = @DebugParamsSettingsKindCode ;";

            using (DataAccessSession<DataAccessExceptionHandler> dataAccessSession = new DataAccessSession<DataAccessExceptionHandler>(businessResult))
            {
                using (DataAccessCommand cmdSetDebugParams = dataAccessSession.CreateSqlCommand(setDebugParamCmdText))
                {
                    cmdSetDebugParams.Parameters.Clear();
                    // The domain is the one given by CreateLanlavikDomainIdParameter, not a
                    // caller-supplied domain.
                    cmdSetDebugParams.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    // The kind code is fixed, so this helper can only switch on that one
                    // parameter.
                    cmdSetDebugParams.Parameters.Add(SqlQueryService.CreateStringParameter("@DebugParamsSettingsKindCode", "TMC_SYNCHRO", false));
                    cmdSetDebugParams.ExecuteNonQuery();
                }

                // Same rule as the reset: the session is completed only while businessResult
                // reports success.
                if (businessResult.IsSuccess)
                    dataAccessSession.Complete();
            }

            return businessResult;
        }
    }
}
