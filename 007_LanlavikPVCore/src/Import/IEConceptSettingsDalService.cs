/*
 * Reads, saves and deletes the import/export default path for one domain, at either a site (third)
 * level or the company level where ThirdId is NULL, together with the last launched task id stored
 * per concept. Load joins the path row to the matching concept row and builds one
 * IESelectedConceptSettings. Save upserts the path row and then, unless the concept is Default,
 * upserts the concept row; each upsert runs an UPDATE and then an INSERT when no row was touched.
 * Load and Save run inside a DataAccessSession that commits only while the business result stays
 * clean. Delete opens its own transaction scope and records SQL errors as violations on the
 * caller's result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Microsoft.Data.SqlClient;
using System.Transactions;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// Classe d'accès base de données des données d'import PI - Export PV
    /// </summary>
    public class IEConceptSettingsDalService : SettingsBaseDalService
    {
        #region Public methods

        /// <summary>
        /// Charge les informations de paramétrage import / Export
        /// </summary>
        /// <param name="level">Niveau de profil courant</param>
        /// <param name="param">Concept souhaité</param>
        /// <param name="thirdId">Identifiant du tier ou site courant</param>
        /// <param name="domainId">Identifiant du domaine courant</param>
        /// <param name="connect">La connection courante.</param>
        /// <returns>Résultat du métier</returns>
        public override BusinessResult<SettingsBase> LoadDataBaseSettings(PVContextLevel level, object param, Guid? thirdId, int domainId, Connect connect)
        {
            // Création d'un objet résultat
            BusinessResult<SettingsBase> objBusinessResult = new BusinessResult<SettingsBase>();
            // Création de l'objet résultat à retourner
            IESelectedConceptSettings objIeSelectedConceptSettingsVal = null;

            // The session is given objBusinessResult so that SQL errors raised inside it land on
            // the returned result; nothing is committed unless Complete is called before disposal.
            using (DataAccessSession<SqlDataExceptionHandler<IESelectedConceptSettings>> objSession = new DataAccessSession<SqlDataExceptionHandler<IESelectedConceptSettings>>(connect, objBusinessResult))
            {

                // Requête de séléction du chemin de l'export / import
                string strReqSelectFichier = @"SELECT PV.ImportDefaultPathSettings.Id as Id,
                                                                    Path as Path,
                                                                    PV.IEConceptSettings.IETaskPVId,
                                                                    PV.IEConceptSettings.Id as IEConceptSettingsId
                                                                    FROM PV.ImportDefaultPathSettings
                                                                    LEFT OUTER JOIN PV.IEConceptSettings 
                                                                                ON (PV.IEConceptSettings.DomainId=@DomainId 
                                                                                AND (PV.IEConceptSettings.ThirdId = PV.ImportDefaultPathSettings.ThirdId OR (PV.IEConceptSettings.ThirdId IS NULL AND PV.ImportDefaultPathSettings.ThirdId IS NULL)) 
                                                                                AND PV.IEConceptSettings.ConceptId = @Concept) 
                                                                    WHERE PV.ImportDefaultPathSettings.DomainId = @DomainId";

                // The site filter needs both conditions: a Site level with a null thirdId, or any
                // other level, reads the company row instead.
                if (level == PVContextLevel.Site && thirdId != null)
                {
                    strReqSelectFichier += " AND PV.ImportDefaultPathSettings.ThirdId = @ThirdId";
                }
                else
                {
                    // Without a site, the company-wide row is read, whose ThirdId is NULL.
                    strReqSelectFichier += " AND PV.ImportDefaultPathSettings.ThirdId IS NULL;";
                }

                // The join keeps a concept row only when its ThirdId equals the path row's ThirdId
                // or both are NULL, so the concept settings always come from the same level as the
                // path.
                using (DataAccessCommand objCmd = objSession.CreateSqlCommand(strReqSelectFichier))
                {
                    // Passage des paramètres
                    objCmd.SetParam("@DomainId", domainId);
                    // @ThirdId is set in both branches, even when the query text chosen above does
                    // not use it.
                    objCmd.SetParam("@ThirdId", thirdId);
                    // The concept is turned into its database id by parsing the enum's string
                    // value as an integer, so param must be a Concept whose string value is
                    // integer text, otherwise the cast or the parse throws.
                    objCmd.SetParam("@Concept", int.Parse(EnumHelperPV.StringValueOf((Concept)param), CultureInfo.CurrentCulture));
                    // Lecture du résultat
                    using (DataAccessReaderResult objResult = objCmd.ExecuteReader())
                    {
                        // Each row replaces the object built by the previous one, so with several
                        // rows the last one wins; with no row Value stays null.
                        while (objResult.Read())
                        {
                            // Création de l'objet résultat
                            objIeSelectedConceptSettingsVal = new IESelectedConceptSettings();

                            // Chargement de l'id
                            objIeSelectedConceptSettingsVal.SettingsId = objResult.GetGuidValue("Id");

                            // This column comes from the LEFT OUTER JOIN, so it is empty when no
                            // IEConceptSettings row exists yet for this concept at this level.
                            objIeSelectedConceptSettingsVal.IEConceptSettingsId = objResult.GetGuidValue("IEConceptSettingsId");

                            // Chargement de la valeur du chemin d'import Export     
                            objIeSelectedConceptSettingsVal.Path = objResult.GetStringValue("Path");

                            // Read as nullable because there may be no concept row or no task
                            // launched yet; in that case LastLaunchId keeps whatever the new
                            // object already holds.
                            Guid? lastLaunchId = objResult.GetNullableValue<Guid>("IETaskPVId");

                            if (lastLaunchId != null)
                            {
                                objIeSelectedConceptSettingsVal.LastLaunchId = (Guid)lastLaunchId;
                            }
                        }
                    }
                }
                // On failure the session is disposed without Complete, yet Value is still assigned
                // below, with whatever object the loop last built.
                if (objBusinessResult.IsSuccess)
                    objSession.Complete();
            }
            // Affectation de l'objet à la propriété ValueObject
            objBusinessResult.Value = objIeSelectedConceptSettingsVal;
            // Retour du résultat
            return objBusinessResult;
        }

        /// <summary>
        /// Sauve les informations de paramétrage import / export
        /// </summary>
        /// <param name="level">Niveau de profil courant</param>
        /// <param name="thirdId">Identifiant du tier ou site courant</param>
        /// <param name="domainId">Identifiant du domaine courant</param>
        /// <param name="settings">Objet à sauvegarder</param>
        /// <param name="connect">La connection courante.</param>
        /// <returns>Résultat du métier</returns>
        public override BusinessResult SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Connect connect)
        {
            // Récupération du résultat du métier
            BusinessResult objBusinessResult = new BusinessResult();
            // settings must be an IESelectedConceptSettings, otherwise the cast throws before any
            // SQL runs.
            IESelectedConceptSettings objIeSelectedConceptSettingsVal = (IESelectedConceptSettings)settings;
            // Affected-row count of each UPDATE; zero means the row does not exist yet and must be
            // inserted.
            int intNbEnreg = 0;

            using (DataAccessSession<SqlDataExceptionHandler<IESelectedConceptSettings>> objSession =
                new DataAccessSession<SqlDataExceptionHandler<IESelectedConceptSettings>>(connect, objBusinessResult))
            {
                // Requête de mise a jour des données le chemin de l'export / import
                string strReqSqlUpdFichier = @"UPDATE PV.ImportDefaultPathSettings
                                              SET Path = @Path
                                              WHERE DomainId = @DomainId ";

                // In SQL "ThirdId = NULL" never matches, so the company-level row has to be
                // targeted with IS NULL.
                if (thirdId == null)
                {
                    strReqSqlUpdFichier += " AND ThirdId IS NULL;";
                }
                else
                {
                    strReqSqlUpdFichier += " AND ThirdId = @ThirdId;";
                }

                using (DataAccessCommand objCmd = objSession.CreateSqlCommand(strReqSqlUpdFichier))
                {
                    // Passage des paramètres
                    objCmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    objCmd.SetParam("@ThirdId", thirdId);
                    objCmd.SetParam("@Path", objIeSelectedConceptSettingsVal.Path);

                    // CommandResult holds the number of rows touched by the UPDATE.
                    intNbEnreg = objCmd.ExecuteNonQuery().CommandResult;
                }

                // Upsert example: the first save for a site updates 0 rows and inserts one keyed
                // on SettingsId; the next save updates 1 row and skips the insert.
                if (intNbEnreg == 0)
                {
                    // Requête d'insertion des données
                    strReqSqlUpdFichier = @"INSERT INTO PV.ImportDefaultPathSettings(Id, ThirdId, DomainId, Path)
                                        			VALUES(@Id, @ThirdId, @DomainId, @Path);";

                    using (DataAccessCommand objCmd = objSession.CreateSqlCommand(strReqSqlUpdFichier))
                    {
                        // Passage des paramètres
                        objCmd.SetParam("@Id", objIeSelectedConceptSettingsVal.SettingsId);
                        objCmd.SetParam("@DomainId", domainId);
                        objCmd.SetParam("@ThirdId", thirdId);
                        objCmd.SetParam("@Path", objIeSelectedConceptSettingsVal.Path);
                        // Exécution de la requête
                        objCmd.ExecuteNonQuery();
                    }
                }
                // The Default concept has no concept row, so for it only the path is saved.
                if (objIeSelectedConceptSettingsVal.ConceptId != Concept.Default)
                {
                    // Same update-then-insert pattern, keyed on concept, domain and third.
                    strReqSqlUpdFichier = @"UPDATE PV.IEConceptSettings 
                                                                    SET IETaskPVId = @IETaskPVId
                                                                    WHERE ConceptId=@ConceptId And DomainId=@DomainId";

                    // Same NULL handling as for the path row.
                    if (thirdId == null)
                    {
                        strReqSqlUpdFichier += " And ThirdId IS NULL;";
                    }
                    else
                    {
                        strReqSqlUpdFichier += " And ThirdId=@ThirdId;";
                    }

                    using (DataAccessCommand objCmd = objSession.CreateSqlCommand(strReqSqlUpdFichier))
                    {
                        // Passage des paramètres
                        objCmd.SetParam("@DomainId", domainId);
                        objCmd.SetParam("@ThirdId", thirdId);
                        // Stores the last launched task id for this concept.
                        objCmd.SetParam("@IETaskPVId", objIeSelectedConceptSettingsVal.LastLaunchId);
                        objCmd.SetParam("@ConceptId", int.Parse(EnumHelperPV.StringValueOf(objIeSelectedConceptSettingsVal.ConceptId), CultureInfo.CurrentCulture));
                        // The counter is reused and now reflects the concept UPDATE only.
                        intNbEnreg = objCmd.ExecuteNonQuery().CommandResult;
                    }
                    if (intNbEnreg == 0)
                    {
                        // Requête d'insertion des données
                        strReqSqlUpdFichier = @"INSERT INTO PV.IEConceptSettings (Id, ThirdId, DomainId,ConceptId,IETaskPVId)
                                                                   VALUES(@Id, @ThirdId, @DomainId, @ConceptId, @IETaskPVId)";

                        using (DataAccessCommand objCmd = objSession.CreateSqlCommand(strReqSqlUpdFichier))
                        {
                            // Passage des paramètres
                            objCmd.SetParam("@Id", objIeSelectedConceptSettingsVal.IEConceptSettingsId);
                            objCmd.SetParam("@DomainId", domainId);
                            objCmd.SetParam("@ThirdId", thirdId);
                            objCmd.SetParam("@IETaskPVId", objIeSelectedConceptSettingsVal.LastLaunchId);
                            objCmd.SetParam("@ConceptId", int.Parse(EnumHelperPV.StringValueOf(objIeSelectedConceptSettingsVal.ConceptId), CultureInfo.CurrentCulture));
                            // Exécution de la requête
                            objCmd.ExecuteNonQuery();
                        }
                    }
                }
                // Both upserts commit together or not at all: any violation leaves the session
                // uncompleted, so disposal rolls them back.
                if (!objBusinessResult.HasViolations())
                    objSession.Complete();
            }

            // Retour du résultat
            return objBusinessResult;
        }

        /// <summary>
        /// Suppression des éléments du paramétrage
        /// </summary>
        /// <param name="thirdIds">Identifiant du tiers ou du site</param>
        /// <param name="connect">Connection courante</param>
        /// <param name="businessResult">résultat du métier</param>
        public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {
            // Arguments are checked before any transaction is opened.
            ParameterHelper.CheckNullParameter(thirdIds, "thirdIds");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");
            ParameterHelper.CheckNullParameter(connect, "connect");

            string strRequest;

            // RequiresNew runs the deletes in a transaction of their own, so they commit or roll
            // back independently of any ambient transaction held by the caller.
            using (TransactionScope objTransactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                try
                {
                    // Request for deleting
                    strRequest = @" DELETE PV.ImportDefaultPathSettings 
                                  WHERE PV.ImportDefaultPathSettings.DomainId = @DomainId
                                  AND PV.ImportDefaultPathSettings.ThirdId IN (Select id FROM @thirdIds);
                                  DELETE FROM PV.IEConceptSettingsData 
                                  WHERE PV.IEConceptSettingsData.IEConceptSettingsId IN (SELECT PV.IEConceptSettings.Id FROM PV.IEConceptSettings 
                                  WHERE  PV.IEConceptSettings.DomainId = @DomainId
                                  AND PV.IEConceptSettings.ThirdId IN (Select id FROM @thirdIds));

                                  DELETE PV.IEConceptSettingsDataSource
                                  FROM PV.IEConceptSettings IECS
                                  JOIN PV.IEConceptSettingsDataSource IECSD ON IECSD.IEConceptSettingsId = IECS.Id AND IECSD.DomainId = IECS.DomainId
                                  Where IECS.ThirdId IN (SELECT Id FROM @thirdIds) AND IECS.DomainId = @DomainId; 

                                  DELETE FROM PV.IEConceptSettings 
                                  WHERE  PV.IEConceptSettings.DomainId = @DomainId
                                  AND PV.IEConceptSettings.ThirdId IN (Select id FROM @thirdIds); ";

                    // Unlike Load and Save, this command is built straight on the connection, so
                    // errors are handled by the catch below instead of by a session.
                    using (SqlCommand objCmd = connect.CreateSqlCommand(strRequest))
                    {

                        objCmd.Parameters.Clear();

                        // The domain comes from the current context, not from an argument.
                        objCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        // All third ids travel in one table-valued parameter, so a single round
                        // trip covers the whole list.
                        objCmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", thirdIds));

                        // Execution de la requete
                        objCmd.ExecuteNonQuery();
                    }
                    // The scope is completed only when businessResult has no violations, including
                    // any the caller put there before this call, which rolls back all four
                    // deletes.
                    if (!businessResult.HasViolations())
                        objTransactionScope.Complete();
                }
                catch (SqlException ex)
                {
                    // Only SqlException is caught: the handler turns it into violations on
                    // businessResult, and because Complete was not reached the scope rolls back on
                    // disposal. Other exceptions propagate to the caller.
                    SqlDataExceptionHandler<IESelectedConceptSettings> sqlHandler = new SqlDataExceptionHandler<IESelectedConceptSettings>();
                    // Analyse Exception de type SqlException et construit businessResult en fonction
                    sqlHandler.Analyze(ex, businessResult);
                }
            }
        }
        #endregion

        /// <summary>
        /// Reads nothing from the database: it returns null with a new, empty business result.
        /// </summary>
        public override SettingsBaseCollection LoadAllClientLevelsSettings(FilterBase filterBase, Guid? thirdId, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            return null;
        }
        /// <summary>
        /// Saves nothing: the settings are ignored and only a new, empty business result is
        /// returned.
        /// </summary>
        public override void SaveAllClientLevelsSettings(SettingsBaseCollection settingsBases, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
        }
    }
}
