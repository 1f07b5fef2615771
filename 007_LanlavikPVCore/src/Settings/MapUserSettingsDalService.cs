/*
 * Reads and writes map display settings in the PV.MapUserSettings table, one row per domain and
 * optional third party, either for a single context or for whole sets of client-level rows during
 * synchronisation. Each of the five data methods opens a TransactionScope, runs parameterised SQL
 * on a connection, and calls Complete only when the BusinessResult holds no violations, so any
 * recorded error rolls the work back. SqlExceptions are not rethrown: they are passed with the
 * BusinessResult to SqlDataExceptionHandlerMapSettings.Analyze, and the two load methods then
 * return null. The column mapping is the same in every method, and the static SyncConcept is
 * handed to the sync query context when client-level settings are saved.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Transactions;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// Service d'accès aux données de paramètres de la carte
    /// </summary>

    internal class MapUserSettingsDalService : SettingsBaseDalService
    {
        #region public static Properties

        /// <summary>
        /// Concept de synchronisation
        /// </summary>
        public static SyncConcept SyncConcept
        {
            // Always the MapUserSettings concept; SaveAllClientLevelsSettings passes it to
            // SyncSqlQueryService.UseContextInQuery before running each update or insert.
            get { return SyncConcept.MapUserSettings; }
        }

        #endregion public static Properties

        #region public Methods

        /// <summary>
        /// Lire les paramètres de carte dans la base de données
        /// </summary>
        /// <param name="level">Niveau de paramétrage</param>
        /// <param name="thirdId">Identifiant d'un tiers</param>
        /// <param name="domainId">Identifiant de domaine</param>
        /// <param name="connect">connect</param>
        /// <param name="businessResult">businessResult</param>
        /// <returns>les paramètres de la carte</returns>
        public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, Connect connect, out BusinessResult businessResult)
        {
            // Spécifie le résultat de l'exécution de la méthode
            businessResult = new BusinessResult();

            // Objet à renvoyer avec les paramètres selon le niveau du contexte, retourne null si non trouvé dans la base de données
            MapUserSettings mapUserSettings = null;

            // Declared outside the try so the finally block can hand it back even when
            // GetConnectLocal or the query fails; it is still null if GetConnectLocal never
            // returned.
            Connect localConnect = null;

            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    // The connection used for the query comes from the caller's connect, and
                    // DisposeConnectLocal in the finally block receives both values so it can tell
                    // them apart.
                    localConnect = DalHelper.GetConnectLocal(connect);

                    // The query ends at the DomainId filter on purpose: one of two ThirdId clauses
                    // is appended next, and the parameters added below must match whichever clause
                    // was chosen.
                    string settingsSqlQuery = "\r\nSELECT\r\n    Id as Id,\r\n    IsZoomBarVisible as IsZoomBarVisible,\r\n    IsCompassVisible as IsCompassVisible,\r\n    IsScaleBarVisible as IsScaleBarVisible,\r\n    IsGridVisible as IsGridVisible,\r\n    GridSize as GridSize,\r\n    IsPointVisible as IsPointVisible,\r\n    DisplayPointKindId as DisplayPointKindId,\r\n    IsLabelVisible as IsLabelVisible,\r\n    DisplayLabelKindId as DisplayLabelKindId,\r\n    IsTraceVisible as IsTraceVisible,\r\n    DisplayTraceKind as DisplayTraceKind, \r\n    CopyToDestSheetActivated as CopyToDestSheetActivated,\r\n    SoftRender as SoftRender,\r\n    LabelGeometriesVisibility\r\nFROM PV.MapUserSettings\r\nWHERE DomainId = @DomainId";
                    // The third-party row is used only when the level is ThirdUser and an id is
                    // given. Example: level ThirdUser with thirdId null, or any other level with a
                    // thirdId, both read the domain-level row whose ThirdId IS NULL.
                    if (level == PVContextLevel.ThirdUser && thirdId != null)
                    {
                        settingsSqlQuery += " AND ThirdId = @ThirdId";
                    }
                    else
                    {
                        settingsSqlQuery += " AND ThirdId IS NULL;";
                    }
                    // The command is created from the finished text, so the SQL must not be
                    // changed after this point.
                    using (SqlCommand sqlCommand = localConnect.CreateSqlCommand(settingsSqlQuery))
                    {
                        sqlCommand.Parameters.Clear();
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));

                        if (level == PVContextLevel.ThirdUser && thirdId!=null)
                        {
                            sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId.Value));
                        }
                        using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
                        {
                            // There is no single-row guard: each row read replaces the previous
                            // object, so if several rows match, the last one read is returned, and
                            // if none match, mapUserSettings stays null.
                            while (sqlDataReader.Read())
                            {
                                mapUserSettings = new MapUserSettings();
                                // SettingsId carries the row's primary key, which
                                // SaveDataBaseSettings later writes as @Id when it has to insert.
                                mapUserSettings.SettingsId = SqlQueryService.GetGuidFromDataReader(sqlDataReader, "Id");
                                // The four visibility flags and IsPointVisible and IsLabelVisible
                                // stay small-integer values rather than booleans, and the save
                                // methods write them back with an int cast.
                                mapUserSettings.IsZoomBarVisible = SqlQueryService.GetSmallIntFromDataReader(sqlDataReader, "IsZoomBarVisible");
                                mapUserSettings.IsCompassVisible = SqlQueryService.GetSmallIntFromDataReader(sqlDataReader, "IsCompassVisible");
                                mapUserSettings.IsScaleBarVisible = SqlQueryService.GetSmallIntFromDataReader(sqlDataReader, "IsScaleBarVisible");
                                mapUserSettings.IsGridVisible = SqlQueryService.GetSmallIntFromDataReader(sqlDataReader, "IsGridVisible");
                                // GridSize is read as a full int, unlike the flags around it.
                                mapUserSettings.GridSize = SqlQueryService.GetIntFromDataReader(sqlDataReader, "GridSize");
                                mapUserSettings.IsPointVisible = SqlQueryService.GetSmallIntFromDataReader(sqlDataReader, "IsPointVisible");
                                // The stored point kind id is turned into invariant-culture text
                                // and converted to the enum from that text; the save methods run
                                // the reverse path, so the enum's string value must be numeric
                                // text.
                                mapUserSettings.PointKind = EnumHelperPV.EnumValueOf<Lanlavik.PV.Common.Map.DisplayPointKind> (SqlQueryService.GetIntFromDataReader(sqlDataReader, "DisplayPointKindId").ToString(CultureInfo.InvariantCulture));
                                mapUserSettings.IsLabelVisible = SqlQueryService.GetSmallIntFromDataReader(sqlDataReader, "IsLabelVisible");
                                mapUserSettings.LabelKind = EnumHelperPV.EnumValueOf<Lanlavik.PV.Common.Map.DisplayLabelKind> (SqlQueryService.GetIntFromDataReader(sqlDataReader, "DisplayLabelKindId").ToString(CultureInfo.InvariantCulture));
                                // Any non-zero value becomes true. Example: a stored 2 reads as
                                // true and is written back as 1 by the save methods.
                                mapUserSettings.IsTraceVisible = SqlQueryService.GetSmallIntFromDataReader(sqlDataReader, "IsTraceVisible") != 0;
                                // Unlike the point and label kinds, the trace kind is stored as
                                // text and converted directly from the column string.
                                mapUserSettings.DisplayTraceKind = EnumHelperPV.EnumValueOf<Lanlavik.PV.Common.Map.DisplayTraceKind> (SqlQueryService.GetStringFromDataReader(sqlDataReader, "DisplayTraceKind"));
                                mapUserSettings.CopyToDestinationSheetActivated = SqlQueryService.GetSmallIntFromDataReader(sqlDataReader, "CopyToDestSheetActivated") != 0;
                                mapUserSettings.SoftRender = SqlQueryService.GetSmallIntFromDataReader(sqlDataReader, "SoftRender") != 0;
                                // The small integer is cast straight to LabelGeometriesKind, and
                                // such a cast does not check that the number is a defined member.
                                mapUserSettings.LabelGeometriesVisibility = (Lanlavik.PV.Common.Map.LabelGeometriesKind)SqlQueryService.GetSmallIntFromDataReader(sqlDataReader, "LabelGeometriesVisibility");
                            }
                        }
                    }

                    // Nothing in this try block adds violations to the new businessResult, so in
                    // practice the scope is completed whenever the read finishes without an
                    // exception.
                    if (!businessResult.HasViolations())
                    {
                        scope.Complete();
                    }
                }
                catch (SqlException exception)
                {
                    // A fresh handler is created for each exception, and Analyze is given the same
                    // businessResult the caller receives through the out parameter.
                    SqlDataExceptionHandlerMapSettings exceptionHandler = new SqlDataExceptionHandlerMapSettings();
                    exceptionHandler.Analyze(exception, businessResult);

                    // Returning null here, with violations recorded, lets a caller tell a failure
                    // apart from "no row found", which also returns null but with no violations.
                    return null;
                }
                finally
                {
                    // Runs on success, on the early return above and on any other exception, so
                    // the local connection is always passed back together with the caller's
                    // connect.
                    DalHelper.DisposeConnectLocal(localConnect, connect);
                }
            }

            // Null when no row matched the domain and ThirdId filter.
            return mapUserSettings;
        }

        /// <summary>
        /// Enregistrer les paramètres de carte dans la base de données
        /// </summary>
        /// <param name="level">Niveau de paramétrage</param>
        /// <param name="thirdId">Identifiant d'un tiers</param>
        /// <param name="domainId">Identifiant de domaine</param>
        /// <param name="settings">Paramètres à enregistrer</param>
        /// <param name="connect">Contexte d'appel</param>
        /// <param name="businessResult">Résultat d'exécution de la méthode</param>
        public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Connect connect, out BusinessResult businessResult)
        {
            // Spécifie le résultat de l'exécution de la méthode
            businessResult = new BusinessResult();

            // The argument must be a MapUserSettings; any other type fails this cast before any
            // database work is done.
            MapUserSettings mapUserSettings = (MapUserSettings)settings;
            Connect localConnect = null;
            // Holds the number of rows the update touched; it stays 0 if the update matched
            // nothing or threw, and either case leads to the insert.
            int nb = 0;

            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                // Here the connection is obtained before the try block, so the finally block below
                // only covers the work done after it succeeds.
                localConnect = DalHelper.GetConnectLocal(connect);

                try
                {
                    // Pour commencer on effectue une mise à jour
                    string updateSqlQuery = "\r\nUPDATE PV.MapUserSettings\r\nSET IsZoomBarVisible = @IsZoomBarVisible,\r\n    IsCompassVisible = @IsCompassVisible,\r\n    IsScaleBarVisible = @IsScaleBarVisible,\r\n    IsGridVisible = @IsGridVisible,\r\n    GridSize = @GridSize,\r\n    IsPointVisible = @IsPointVisible,\r\n    DisplayPointKindId = @DisplayPointKindId,\r\n    IsLabelVisible = @IsLabelVisible,\r\n    DisplayLabelKindId = @DisplayLabelKindId,\r\n    IsTraceVisible = @IsTraceVisible,\r\n    DisplayTraceKind = @DisplayTraceKind,\r\n    CopyToDestSheetActivated = @CopyToDestSheetActivated,\r\n    SoftRender = @SoftRender,\r\n    LabelGeometriesVisibility = @LabelGeometriesVisibility\r\nWHERE DomainId = @DomainId ";
                    // Unlike LoadDataBaseSettings, the row is chosen from thirdId alone and the
                    // level is not consulted: a null thirdId always targets the domain-level row.
                    if (thirdId==null)
                    {
                        updateSqlQuery += " AND ThirdId IS NULL;";
                    }
                    else
                    {
                        updateSqlQuery += " AND ThirdId = @ThirdId;";
                    }
                    // The update always runs first, and the insert runs only if it changed
                    // nothing, so a row is written whether or not it already exists.
                    using (SqlCommand sqlCommand = localConnect.CreateSqlCommand(updateSqlQuery))
                    {
                        sqlCommand.Parameters.Clear();
                        // @ThirdId is added in both branches, including when the query text uses
                        // ThirdId IS NULL.
                        sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsZoomBarVisible", (int)mapUserSettings.IsZoomBarVisible));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsCompassVisible", (int)mapUserSettings.IsCompassVisible));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsScaleBarVisible", (int)mapUserSettings.IsScaleBarVisible));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsGridVisible", (int)mapUserSettings.IsGridVisible));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@GridSize", (int)mapUserSettings.GridSize));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsPointVisible", (int)mapUserSettings.IsPointVisible));
                        // StringValueOf must yield numeric text for the point kind, because
                        // Convert.ToInt32 parses it with the invariant culture; this reverses the
                        // conversion in the load methods.
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DisplayPointKindId", Convert.ToInt32(EnumHelperPV.StringValueOf(mapUserSettings.PointKind), CultureInfo.InvariantCulture)));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsLabelVisible", (int)mapUserSettings.IsLabelVisible));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DisplayLabelKindId", Convert.ToInt32(EnumHelperPV.StringValueOf(mapUserSettings.LabelKind), CultureInfo.InvariantCulture)));
                        // The three boolean settings are stored as 1 or 0 in small-integer
                        // columns, matching the != 0 test used when reading.
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsTraceVisible", mapUserSettings.IsTraceVisible ? 1 : 0));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@DisplayTraceKind", EnumHelperPV.StringValueOf(mapUserSettings.DisplayTraceKind), false));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@CopyToDestSheetActivated", mapUserSettings.CopyToDestinationSheetActivated ? 1 : 0));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@SoftRender", mapUserSettings.SoftRender ? 1 : 0));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@LabelGeometriesVisibility", (int)mapUserSettings.LabelGeometriesVisibility));

                        try
                        {
                            // Example: if a row exists for this domain and third party, nb becomes
                            // 1 and the insert is skipped; if none exists, nb is 0.
                            nb = sqlCommand.ExecuteNonQuery();
                        }
                        catch (SqlException exception)
                        {
                            // Ce catch n'impacte pas le résultat de la transaction car la violation est présent dans businessResult
                            SqlDataExceptionHandlerMapSettings exceptionHandler = new SqlDataExceptionHandlerMapSettings();
                            // The exception is recorded but not rethrown, so execution goes on to
                            // the nb test; because nb is still 0 at that point, the insert is also
                            // attempted.
                            exceptionHandler.Analyze(exception, businessResult);
                        }
                    }

                    // On effectue une création uniquement si aucun paramètre n'as été récupéré en base
                    if (nb == 0)
                    {

                        // The insert uses the same parameter set as the update plus @Id, taken
                        // from mapUserSettings.SettingsId, so the object's id becomes the new
                        // row's key.
                        string insertSqlQuery = "\r\nINSERT INTO PV.MapUserSettings (\r\n    Id,ThirdId,DomainId,IsZoomBarVisible,IsCompassVisible,\r\n    IsScaleBarVisible,IsGridVisible,GridSize,IsPointVisible,\r\n    DisplayPointKindId,IsLabelVisible,DisplayLabelKindId,IsTraceVisible,DisplayTraceKind,CopyToDestSheetActivated,SoftRender,\r\n    LabelGeometriesVisibility)\r\nVALUES (\r\n    @Id,@ThirdId,@DomainId,@IsZoomBarVisible,@IsCompassVisible,\r\n    @IsScaleBarVisible,@IsGridVisible,@GridSize,@IsPointVisible,\r\n    @DisplayPointKindId,@IsLabelVisible,@DisplayLabelKindId,@IsTraceVisible,@DisplayTraceKind, @CopyToDestSheetActivated,@SoftRender,\r\n    @LabelGeometriesVisibility);";
                        using (SqlCommand sqlCommand = localConnect.CreateSqlCommand(insertSqlQuery))
                        {
                            sqlCommand.Parameters.Clear();
                            // The new row's key comes from the settings object, so that id must
                            // already be set before saving.
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", mapUserSettings.SettingsId));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsZoomBarVisible", (int)mapUserSettings.IsZoomBarVisible));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsCompassVisible", (int)mapUserSettings.IsCompassVisible));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsScaleBarVisible", (int)mapUserSettings.IsScaleBarVisible));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsGridVisible", (int)mapUserSettings.IsGridVisible));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@GridSize", (int)mapUserSettings.GridSize));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsPointVisible", (int)mapUserSettings.IsPointVisible));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DisplayPointKindId", Convert.ToInt32(EnumHelperPV.StringValueOf(mapUserSettings.PointKind), CultureInfo.InvariantCulture)));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsLabelVisible", (int)mapUserSettings.IsLabelVisible));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DisplayLabelKindId", Convert.ToInt32(EnumHelperPV.StringValueOf(mapUserSettings.LabelKind), CultureInfo.InvariantCulture)));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsTraceVisible", mapUserSettings.IsTraceVisible ? 1 : 0));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@DisplayTraceKind", EnumHelperPV.StringValueOf(mapUserSettings.DisplayTraceKind), false));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@CopyToDestSheetActivated", mapUserSettings.CopyToDestinationSheetActivated ? 1 : 0));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@SoftRender", mapUserSettings.SoftRender ? 1 : 0));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@LabelGeometriesVisibility", (int)mapUserSettings.LabelGeometriesVisibility));

                            try
                            {
                                // The affected-row count is not read here, since the insert is the
                                // last step before the violation check.
                                sqlCommand.ExecuteNonQuery();
                            }
                            catch (SqlException exception)
                            {
                                // Ce catch n'impacte pas le résultat de la transaction car la violation est présent dans businessResult
                                SqlDataExceptionHandlerMapSettings exceptionHandler = new SqlDataExceptionHandlerMapSettings();
                                // A failed insert is recorded in the same businessResult as the
                                // update, so the check below sees errors from either statement.
                                exceptionHandler.Analyze(exception, businessResult);
                            }
                        }
                    }

                    // Les deux requêtes ont été exécutées dans la même connexion, le résultat est commun
                    // Si il y a au moins une violation sur les deux, on annule la transaction sur les deux
                    if (!businessResult.HasViolations())
                    {
                        // Completing commits both statements together; if either recorded a
                        // violation, neither is kept.
                        scope.Complete();
                    }
                }
                catch (SqlException exception)
                {
                    // This outer handler catches only SqlExceptions raised outside the two inner
                    // try blocks, and the method then ends with businessResult carrying the
                    // violation.
                    SqlDataExceptionHandlerMapSettings exceptionHandler = new SqlDataExceptionHandlerMapSettings();
                    exceptionHandler.Analyze(exception, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(localConnect, connect);

                }
            }
        }

        /// <summary>
        /// Suppression des paramétrages MapUserSettings
        /// </summary>
        /// <param name="thirdIds">Listes des tiers à prendre en compte pour la suppression</param>
        /// <param name="connect">Contexte de la connexion</param>
        /// <param name="businessResult">Résultat de la méthode</param>
        public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {
            // All three arguments are checked before the scope is opened, so no transaction exists
            // yet if one of them is rejected.
            ParameterHelper.CheckNullParameter(thirdIds, "thirdIds");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");
            ParameterHelper.CheckNullParameter(connect, "connect");

            // The option is fixed to Required rather than derived from connect, so this scope
            // joins an ambient transaction if one exists and creates a new one otherwise; the
            // command runs directly on the caller's connect.
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.Required))
            {
                try
                {
                    // Only rows of the current domain that belong to one of the given third
                    // parties are removed; domain-level rows with a null ThirdId never match the
                    // IN list.
                    string mapUserSettingsSqlQuery = " DELETE PV.MapUserSettings \r\n                                  WHERE PV.MapUserSettings.DomainId = @DomainId\r\n                                  AND PV.MapUserSettings.ThirdId IN (Select id FROM @thirdIds);";

                    using (SqlCommand mapUserSettingsSqlCommand = connect.CreateSqlCommand(mapUserSettingsSqlQuery))
                    {
                        mapUserSettingsSqlCommand.Parameters.Clear();
                        // The domain value comes from CreateDomainIdParameter, not from an
                        // argument of this method.
                        mapUserSettingsSqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // The ids are sent as one table-valued parameter. Example: an empty list
                        // matches nothing and deletes no rows, yet the scope still completes.
                        mapUserSettingsSqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", thirdIds));

                        // The number of deleted rows is not checked; deleting zero rows is not an
                        // error.
                        mapUserSettingsSqlCommand.ExecuteNonQuery();
                    }

                    // businessResult is supplied by the caller rather than created here, so
                    // violations recorded before this call also stop Complete and roll back the
                    // delete.
                    if (!businessResult.HasViolations())
                    {
                        scope.Complete();
                    }
                }
                catch (SqlException exception)
                {
                    // The exception is recorded in the caller's businessResult; there is no
                    // finally block because this method uses connect directly and opens no local
                    // connection.
                    SqlDataExceptionHandlerMapSettings exceptionHandler = new SqlDataExceptionHandlerMapSettings();
                    exceptionHandler.Analyze(exception, businessResult);
                }
            }
        }

        /// <summary>
        /// Lire les paramètres de carte des clients dans la base de données
        /// </summary>
        /// <param name="filterBase">Filtre pour la requête</param>
        /// <param name="thirdId">Tiers à prendre en compte (null si tous les tiers sont à retourner)</param>
        /// <param name="connect">connect</param>
        /// <param name="businessResult">businessResult</param>
        /// <returns>les paramètres de la carte</returns>
        public override SettingsBaseCollection LoadAllClientLevelsSettings(FilterBase filterBase, Guid? thirdId, Connect connect, out BusinessResult businessResult)
        {
            // The filter must be present before its FilterInfoLevels property is read on the next
            // line.
            ParameterHelper.CheckNullParameter(filterBase, "filterBase");
            // Given only whether the filter asks for the full server list; this check runs before
            // businessResult is created.
            SyncSqlQueryService.CheckSyncNullParameter(filterBase.FilterInfoLevels == FilterInfoLevels.FullServerList);

            // Spécifie le résultat de l'exécution de la méthode
            businessResult = new BusinessResult();

            // Liste des paramètres retournés
            SettingsBaseCollection listSettings = new SettingsBaseCollection();

            // Objet à renvoyer avec les paramètres selon le niveau du contexte, retourne null si non trouvé dans la base de données
            MapUserSettings mapUserSettings = null;

            Connect localConnect = null;

            // The domain comes from the current service context, since this method takes no
            // domainId argument.
            int domainId = ServiceContext.Current.DomainId;

            // Read once before the scope; it decides which sync context id is reset below.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    localConnect = DalHelper.GetConnectLocal(connect);

                    string settingsSqlQuery = "\r\n@SELECT\r\n    PV.MapUserSettings.Id,\r\n    PV.MapUserSettings.IsZoomBarVisible,\r\n    PV.MapUserSettings.IsCompassVisible,\r\n    PV.MapUserSettings.IsScaleBarVisible,\r\n    PV.MapUserSettings.IsGridVisible,\r\n    PV.MapUserSettings.GridSize,\r\n    PV.MapUserSettings.IsPointVisible,\r\n    PV.MapUserSettings.DisplayPointKindId,\r\n    PV.MapUserSettings.IsLabelVisible,\r\n    PV.MapUserSettings.DisplayLabelKindId,\r\n    PV.MapUserSettings.IsTraceVisible,\r\n    PV.MapUserSettings.DisplayTraceKind, \r\n    PV.MapUserSettings.CopyToDestSheetActivated,\r\n    PV.MapUserSettings.SoftRender,\r\n    PV.MapUserSettings.ThirdId,\r\n    PV.MapUserSettings.LabelGeometriesVisibility\r\n@FROM\r\n    PV.MapUserSettings\r\n@WHERE\r\n    PV.MapUserSettings.DomainId = @DomainId\r\n    AND\r\n    (PV.MapUserSettings.ThirdId = @ThirdId\r\n    OR\r\n    PV.MapUserSettings.ThirdId IS NULL) ; ";


                    using (SqlCommand sqlCommand = localConnect.CreateSqlCommand(settingsSqlQuery))
                    {
                        sqlCommand.Parameters.Clear();
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));

                        // Guid.Empty is treated like null here, so both give the same query.
                        if (thirdId.HasValue && thirdId.Value != Guid.Empty)
                        {
                            sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId.Value));
                        }
                        else
                        {
                            // With a null @ThirdId, the test ThirdId = @ThirdId matches no row
                            // under standard SQL null comparison, so only the domain-level rows
                            // with ThirdId IS NULL come back.
                            sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));
                        }

                        // Pour la synchronisation 
                        if (filterBase.FilterInfoLevels == FilterInfoLevels.FullServerList)
                        {
                            if (syncAction == SyncAction.Add)
                            {
                                // Sets the last added id to the empty Guid's text before the query
                                // is completed; which of the two ids is set depends only on
                                // syncAction.
                                SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId = Guid.Empty.ToString();
                            }
                            if (syncAction == SyncAction.Update)
                            {
                                SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId = Guid.Empty.ToString();
                            }
                        }
                        // Must come after all parameters and sync context changes, since it
                        // receives the finished command together with the table name and key
                        // column.
                        SqlQueryService.CompleteQuery(sqlCommand, "PV.MapUserSettings", "Id");

                        using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
                        {
                            // Each row becomes its own object in listSettings, so the domain-level
                            // row and the third party's row can both be returned.
                            while (sqlDataReader.Read())
                            {
                                mapUserSettings = new MapUserSettings();
                                // The id is read through SyncSqlQueryService.GetEntityId rather
                                // than the plain Guid reader used in LoadDataBaseSettings.
                                mapUserSettings.SettingsId = SyncSqlQueryService.GetEntityId<Guid>(sqlDataReader, "Id");
                                mapUserSettings.IsZoomBarVisible = SqlQueryService.GetSmallIntFromDataReader(sqlDataReader, "IsZoomBarVisible");
                                mapUserSettings.IsCompassVisible = SqlQueryService.GetSmallIntFromDataReader(sqlDataReader, "IsCompassVisible");
                                mapUserSettings.IsScaleBarVisible = SqlQueryService.GetSmallIntFromDataReader(sqlDataReader, "IsScaleBarVisible");
                                mapUserSettings.IsGridVisible = SqlQueryService.GetSmallIntFromDataReader(sqlDataReader, "IsGridVisible");
                                mapUserSettings.GridSize = SqlQueryService.GetIntFromDataReader(sqlDataReader, "GridSize");
                                mapUserSettings.IsPointVisible = SqlQueryService.GetSmallIntFromDataReader(sqlDataReader, "IsPointVisible");
                                mapUserSettings.PointKind = EnumHelperPV.EnumValueOf<Lanlavik.PV.Common.Map.DisplayPointKind> (SqlQueryService.GetIntFromDataReader(sqlDataReader, "DisplayPointKindId").ToString(CultureInfo.InvariantCulture));
                                mapUserSettings.IsLabelVisible = SqlQueryService.GetSmallIntFromDataReader(sqlDataReader, "IsLabelVisible");
                                mapUserSettings.LabelKind = EnumHelperPV.EnumValueOf<Lanlavik.PV.Common.Map.DisplayLabelKind> (SqlQueryService.GetIntFromDataReader(sqlDataReader, "DisplayLabelKindId").ToString(CultureInfo.InvariantCulture));
                                mapUserSettings.IsTraceVisible = SqlQueryService.GetSmallIntFromDataReader(sqlDataReader, "IsTraceVisible") != 0;
                                mapUserSettings.DisplayTraceKind = EnumHelperPV.EnumValueOf<Lanlavik.PV.Common.Map.DisplayTraceKind> (SqlQueryService.GetStringFromDataReader(sqlDataReader, "DisplayTraceKind"));
                                mapUserSettings.CopyToDestinationSheetActivated = SqlQueryService.GetSmallIntFromDataReader(sqlDataReader, "CopyToDestSheetActivated") != 0;
                                mapUserSettings.SoftRender = SqlQueryService.GetSmallIntFromDataReader(sqlDataReader, "SoftRender") != 0;
                                mapUserSettings.LabelGeometriesVisibility = (Lanlavik.PV.Common.Map.LabelGeometriesKind)SqlQueryService.GetSmallIntFromDataReader(sqlDataReader, "LabelGeometriesVisibility");

                                // The thirdId argument is reused to hold each row's ThirdId; the
                                // command already holds its parameter, so the query is unaffected.
                                thirdId = SqlQueryService.GetNullableGuidFromDataReader(sqlDataReader, "ThirdId");
                                if (thirdId.HasValue)
                                {
                                    // A null or empty ThirdId leaves the object's ThirdId unset,
                                    // so domain-level rows are told apart by that property alone.
                                    if (thirdId.Value != Guid.Empty)
                                    {
                                        mapUserSettings.ThirdId = thirdId.Value;
                                    }
                                }

                                // Rows are added in the order the reader returns them.
                                listSettings.Add(mapUserSettings);
                            }
                        }
                    }

                    // As in LoadDataBaseSettings, nothing in this try block adds violations, so
                    // the scope is completed whenever the read succeeds.
                    if (!businessResult.HasViolations())
                    {
                        scope.Complete();
                    }
                }
                catch (SqlException exception)
                {
                    // The handler records the failure in the same businessResult that the caller
                    // receives.
                    SqlDataExceptionHandlerMapSettings exceptionHandler = new SqlDataExceptionHandlerMapSettings();
                    exceptionHandler.Analyze(exception, businessResult);

                    // Any settings already read into listSettings are discarded; the caller gets
                    // null together with the recorded violations.
                    return null;
                }
                finally
                {
                    // Also runs on the null return above, so the local connection is always handed
                    // back.
                    DalHelper.DisposeConnectLocal(localConnect, connect);
                }
            }

            // An empty collection, not null, means the query succeeded but no row matched.
            return listSettings;
        }

        /// <summary>
        /// Enregistrer les paramètres des clients de carte dans la base de données
        /// </summary>
        /// <param name="settingsBases">Paramètres de carte à enregistrer</param>
        /// <param name="connect">Contexte d'appel</param>
        /// <param name="businessResult">Résultat d'exécution de la méthode</param>
        public override void SaveAllClientLevelsSettings(SettingsBaseCollection settingsBases, Connect connect, out BusinessResult businessResult)
        {
            // The collection must be present; its items may still be null and are skipped below.
            ParameterHelper.CheckNullParameter(settingsBases, "settingsBases");

            // Spécifie le résultat de l'exécution de la méthode
            businessResult = new BusinessResult();

            Connect localConnect = null;

            // The action decides the write: Update rows are updated, Add rows are inserted, and
            // any other action writes nothing while the scope still completes.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    localConnect = DalHelper.GetConnectLocal(connect);

                    // Each action runs its own loop, so a collection is either entirely updated or
                    // entirely inserted, never a mix.
                    if (syncAction == SyncAction.Update)
                    {
                        // The foreach casts each item to MapUserSettings, so the collection must
                        // hold only that type or null items.
                        foreach (MapUserSettings settings in settingsBases)
                        {
                            // Null items are skipped without recording a violation.
                            if (settings != null)
                            {
                                // Each setting has its own try block, so one failed update does
                                // not stop the others from running, though it still blocks the
                                // commit later.
                                try
                                {
                                    string settingsSqlQuery = "\r\nUPDATE PV.MapUserSettings\r\nSET IsZoomBarVisible = @IsZoomBarVisible,\r\n    IsCompassVisible = @IsCompassVisible,\r\n    IsScaleBarVisible = @IsScaleBarVisible,\r\n    IsGridVisible = @IsGridVisible,\r\n    GridSize = @GridSize,\r\n    IsPointVisible = @IsPointVisible,\r\n    DisplayPointKindId = @DisplayPointKindId,\r\n    IsLabelVisible = @IsLabelVisible,\r\n    DisplayLabelKindId = @DisplayLabelKindId,\r\n    IsTraceVisible = @IsTraceVisible,\r\n    DisplayTraceKind = @DisplayTraceKind,\r\n    CopyToDestSheetActivated = @CopyToDestSheetActivated,\r\n    SoftRender = @SoftRender,\r\n    LabelGeometriesVisibility = @LabelGeometriesVisibility\r\nWHERE DomainId = @DomainId ";
                                    // Settings with a null or empty ThirdId update the
                                    // domain-level row; the others update their third party's row.
                                    if (!GuidHelper.IsNullOrEmpty(settings.ThirdId))
                                    {
                                        settingsSqlQuery += " AND ThirdId = @ThirdId ; ";
                                    }
                                    else
                                    {
                                        settingsSqlQuery += " AND ThirdId IS NULL ; ";
                                    }
                                    using (SqlCommand settingsSqlCommand = localConnect.CreateSqlCommand(settingsSqlQuery))
                                    {
                                        settingsSqlCommand.Parameters.Clear();
                                        // The domain parameter comes from CreateDomainIdParameter,
                                        // not from the settings object.
                                        settingsSqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                        if (!GuidHelper.IsNullOrEmpty(settings.ThirdId))
                                        {
                                            settingsSqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", settings.ThirdId));
                                        }
                                        settingsSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsZoomBarVisible", (int)settings.IsZoomBarVisible));
                                        settingsSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsCompassVisible", (int)settings.IsCompassVisible));
                                        settingsSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsScaleBarVisible", (int)settings.IsScaleBarVisible));
                                        settingsSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsGridVisible", (int)settings.IsGridVisible));
                                        settingsSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@GridSize", (int)settings.GridSize));
                                        settingsSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsPointVisible", (int)settings.IsPointVisible));
                                        settingsSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DisplayPointKindId", Convert.ToInt32(EnumHelperPV.StringValueOf(settings.PointKind), CultureInfo.InvariantCulture)));
                                        settingsSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsLabelVisible", (int)settings.IsLabelVisible));
                                        settingsSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DisplayLabelKindId", Convert.ToInt32(EnumHelperPV.StringValueOf(settings.LabelKind), CultureInfo.InvariantCulture)));
                                        settingsSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsTraceVisible", settings.IsTraceVisible ? 1 : 0));
                                        settingsSqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@DisplayTraceKind", EnumHelperPV.StringValueOf(settings.DisplayTraceKind), false));
                                        settingsSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@CopyToDestSheetActivated", settings.CopyToDestinationSheetActivated ? 1 : 0));
                                        settingsSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@SoftRender", settings.SoftRender ? 1 : 0));
                                        settingsSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@LabelGeometriesVisibility", (int)settings.LabelGeometriesVisibility));

                                        // Called after every parameter is added and just before
                                        // execution, with this class's SyncConcept.
                                        SyncSqlQueryService.UseContextInQuery(SyncConcept, settingsSqlCommand);

                                        // Rows are matched by domain and ThirdId, not by
                                        // SettingsId, and the affected count is not read, so a
                                        // setting with no matching row is not inserted, unlike in
                                        // SaveDataBaseSettings.
                                        settingsSqlCommand.ExecuteNonQuery();
                                    }
                                }
                                catch (SqlException exception)
                                {
                                    // Ce catch n'impacte pas le résultat de la transaction car la violation est présent dans businessResult
                                    SqlDataExceptionHandlerMapSettings exceptionHandler = new SqlDataExceptionHandlerMapSettings();
                                    // The violation stays in businessResult and later prevents
                                    // Complete for the whole batch.
                                    exceptionHandler.Analyze(exception, businessResult);

                                    // Moves on to the next setting once the failure has been
                                    // recorded.
                                    continue;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Only the Add action inserts; any other value that is not Update skips
                        // both loops.
                        if (syncAction == SyncAction.Add)
                        {
                            foreach (MapUserSettings settings in settingsBases)
                            {
                                if (settings != null)
                                {
                                    try
                                    {
                                        // Every item is inserted as a new row keyed by its
                                        // SettingsId, with no update attempted first.
                                        string settingsSqlQuery = "\r\nINSERT INTO PV.MapUserSettings(\r\n    Id, ThirdId, DomainId, IsZoomBarVisible, IsCompassVisible, \r\n    IsScaleBarVisible, IsGridVisible, GridSize, IsPointVisible, DisplayPointKindId,\r\n    IsLabelVisible, DisplayLabelKindId, IsTraceVisible, DisplayTraceKind, CopyToDestSheetActivated,\r\n    SoftRender, LabelGeometriesVisibility)\r\nVALUES(\r\n    @Id, @ThirdId, @DomainId, @IsZoomBarVisible, @IsCompassVisible,\r\n    @IsScaleBarVisible, @IsGridVisible, @GridSize, @IsPointVisible, @DisplayPointKindId,\r\n    @IsLabelVisible, @DisplayLabelKindId, @IsTraceVisible, @DisplayTraceKind, @CopyToDestSheetActivated,\r\n    @SoftRender, @LabelGeometriesVisibility);";
                                        using (SqlCommand settingsSqlCommand = localConnect.CreateSqlCommand(settingsSqlQuery))
                                        {
                                            settingsSqlCommand.Parameters.Clear();
                                            // Here the domain parameter is added before ThirdId
                                            // and Id, but SQL parameters are matched by name, so
                                            // the order does not matter.
                                            settingsSqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                            if (!GuidHelper.IsNullOrEmpty(settings.ThirdId))
                                            {
                                                settingsSqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", settings.ThirdId));
                                            }
                                            else
                                            {
                                                // Settings with a null or empty ThirdId are inserted
                                                // as domain-level rows with a null ThirdId.
                                                settingsSqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));
                                            }
                                            // The row key comes from the settings object, so each
                                            // item must already carry its id.
                                            settingsSqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", settings.SettingsId));
                                            settingsSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsZoomBarVisible", (int)settings.IsZoomBarVisible));
                                            settingsSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsCompassVisible", (int)settings.IsCompassVisible));
                                            settingsSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsScaleBarVisible", (int)settings.IsScaleBarVisible));
                                            settingsSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsGridVisible", (int)settings.IsGridVisible));
                                            settingsSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@GridSize", (int)settings.GridSize));
                                            settingsSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsPointVisible", (int)settings.IsPointVisible));
                                            settingsSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DisplayPointKindId", Convert.ToInt32(EnumHelperPV.StringValueOf(settings.PointKind), CultureInfo.InvariantCulture)));
                                            settingsSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsLabelVisible", (int)settings.IsLabelVisible));
                                            settingsSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DisplayLabelKindId", Convert.ToInt32(EnumHelperPV.StringValueOf(settings.LabelKind), CultureInfo.InvariantCulture)));
                                            settingsSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsTraceVisible", settings.IsTraceVisible ? 1 : 0));
                                            settingsSqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@DisplayTraceKind", EnumHelperPV.StringValueOf(settings.DisplayTraceKind), false));
                                            settingsSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@CopyToDestSheetActivated", settings.CopyToDestinationSheetActivated ? 1 : 0));
                                            settingsSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@SoftRender", settings.SoftRender ? 1 : 0));
                                            settingsSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@LabelGeometriesVisibility", (int)settings.LabelGeometriesVisibility));

                                            // As in the update loop, the sync context is attached
                                            // after the parameters and before execution.
                                            SyncSqlQueryService.UseContextInQuery(SyncConcept, settingsSqlCommand);

                                            // Example: if the second of three inserts fails, the
                                            // first and third still run, but the violation from
                                            // the second prevents Complete, so none of the three
                                            // rows is kept.
                                            settingsSqlCommand.ExecuteNonQuery();
                                        }
                                    }
                                    catch (SqlException exception)
                                    {
                                        // Ce catch n'impacte pas le résultat de la transaction car la violation est présent dans businessResult
                                        SqlDataExceptionHandlerMapSettings exceptionHandler = new SqlDataExceptionHandlerMapSettings();
                                        // The failure is recorded and the loop goes on to the next
                                        // setting.
                                        exceptionHandler.Analyze(exception, businessResult);
                                    }
                                }
                            }
                        }
                    }

                    // Les requêtes ont été exécutées dans la même connexion, le résultat est commun
                    // Si il y a au moins une violation, on annule la transaction
                    if (!businessResult.HasViolations())
                    {
                        // One violation from any item, in either loop, rolls back every write made
                        // in this call.
                        scope.Complete();
                    }
                }
                catch (SqlException exception)
                {
                    // This handler catches SqlExceptions raised outside the per-item try blocks.
                    SqlDataExceptionHandlerMapSettings exceptionHandler = new SqlDataExceptionHandlerMapSettings();
                    exceptionHandler.Analyze(exception, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(localConnect, connect);
                }
            }
        }

        #endregion public Methods
    }
}
